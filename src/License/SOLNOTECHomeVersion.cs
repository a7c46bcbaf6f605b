/*
 * Sends the control system's version console command, parses the OS version from the reply and
 * caches it; the version text and major.minor comparisons are answered from that cache. Every read
 * goes through loadOsVersion under one lock, and failed reads are retried within a limit.
 */
using System;
using System.Text.RegularExpressions;
using Crestron.SimplSharp;

namespace SOLNOTEC.License
{
	/// <summary>
	/// Reads the control system's OS version from the console "version" command.
	/// </summary>
	public static class SOLNOTECHomeVersion
	{
		public static Action<string> onConsole;
		public static Action<string, Exception> onException;
		private static readonly object _lock = new object();
		private static string _version = string.Empty;
		private static int _major, _minor;
		private static int _versionAttempts, _lastVersionAttemptTick;

		/// <summary>The OS version text, "" when unavailable.</summary>
		public static string version()
		{
			onConsole?.Invoke("SOLNOTECHomeVersion.version()");
			lock (_lock)
			{
				loadOsVersion();
				return _version;
			}
		}

		/// <summary>True when the OS version is at least major.minor; unknown when unavailable.</summary>
		public static bool atLeast(int major, int minor, bool unknown = false)
		{
			onConsole?.Invoke(string.Format("SOLNOTECHomeVersion.atLeast({0}, {1})", major, minor));
			lock (_lock)
			{
				loadOsVersion();
				if (_version == string.Empty)
					return unknown;
				// Majors are compared first, and minors only when the majors are equal.
				return _major > major || (_major == major && _minor >= minor);
			}
		}

		private static void loadOsVersion()
		{
			if (_version != string.Empty)
				return;
			// After three failed attempts, another is made only once 60000 ms of TickCount have
			// passed since the last one, so a version that cannot be read costs at most one
			// console command per minute.
			if (_versionAttempts >= 3 && Environment.TickCount - _lastVersionAttemptTick < 60000)
				return;
			_versionAttempts++;
			_lastVersionAttemptTick = Environment.TickCount;
			onConsole?.Invoke(string.Format("SOLNOTECHomeVersion.loadOsVersion (attempt {0})", _versionAttempts));
			try
			{
				string output = string.Empty;
				bool ok = CrestronConsole.SendControlSystemCommand("version", ref output);
				Match m = parseVersion(output);
				onConsole?.Invoke(string.Format("version homepage response ok={0} matched={1}", ok, m.Success));
				if (!m.Success)
					return;
				// Group 1 is the full three-part version, and groups 2 and 3 are the major and
				// minor; e.g. 1.5.3 gives major 1 and minor 5, so atLeast(1, 4) is true and
				// atLeast(2, 0) is false. _version is set last, once both numbers have parsed.
				_major = int.Parse(m.Groups[2].Value);
				_minor = int.Parse(m.Groups[3].Value);
				_version = m.Groups[1].Value;
			}
			catch (Exception e)
			{
				onException?.Invoke("SOLNOTECHomeVersion.loadOsVersion", e);
			}
		}

		private static Match parseVersion(string output)
		{
			onConsole?.Invoke("SOLNOTECHomeVersion.parseVersion()");
			Match result = Match.Empty;
			// The plain label is tried first and a variant with a leading control character
			// second, stopping at the first match; no match returns Match.Empty.
			foreach (string lead in new[] { "OS Version:", "\x000eOS Version:" })
			{
				result = Regex.Match(output ?? string.Empty, Regex.Escape(lead) +
					@"\s*((\d+)\.(\d+)\.\d+)");
				if (result.Success)
					break;
			}
			return result;
		}
	}
}
