/*
 * Switches a driver's debug output on and off from two flag files (one named after the assembly,
 * one shared license flag) plus an optional alsoOn check polled on a timer. Start must run after
 * alsoOn and the callbacks are set, because it creates the flag watchers and the poller only then.
 * Every flag change and every alsoOn change goes to handlePossibleChange, which ORs all sources,
 * prints any change of state and raises onChanged.
 */
using System;
using System.Reflection;
using Crestron.SimplSharp;
using SOLNOTEC.Support;

namespace SOLNOTEC.License
{
	/// <summary>
	/// Drives a driver's debug output from flag files, with an optional
	/// extra condition.
	/// </summary>
	public class SOLNOTECDebugSwitch : IDisposable
	{
		public System.Action<bool> onChanged;
		public System.Action<string, Exception> onException;
		public System.Action<string> onConsole;
		/// <summary>Debug is on when a flag is set OR this returns true.</summary>
		public Func<bool> alsoOn;

		private SOLNOTECLogger _logger = new SOLNOTECLogger();
		private bool _isOn;
		private Assembly _assembly;
		private string _module;
		private string _version = "0";
		private bool _startOn;
		private SOLNOTECFileFlag _flag;
		private SOLNOTECFileFlag _licenseFlag;
		private SOLNOTECPolling _polling;
		/// <summary>
		/// Last alsoOn result; checkCondition acts only when a new result differs, so a poll that
		/// returns the same answer does nothing.
		/// </summary>
		private bool _lastAlsoOn;
		private bool _stopped;
		private object _stateLock = new object();

		public SOLNOTECDebugSwitch(Assembly assembly, string module, bool atStart)
		{
			_assembly = assembly;
			_module = module;
			_startOn = atStart;
			// With atStart true, handlePossibleChange always computes on, so the switch can never
			// turn off.
			isOn = atStart;
			if (isOn)
				startLogger();
		}

		public SOLNOTECLogger Logger
		{
			get { return _logger; }
			private set { _logger = value; }
		}

		/// <summary>Current debug state.</summary>
		public bool isOn
		{
			get { return _isOn; }
			private set { _isOn = value; }
		}

		/// <summary>Driver version, "0" when unavailable.</summary>
		public string driverVersion
		{
			get { return _version; }
			private set { _version = value; }
		}

		/// <summary>Closes the flags and stops the logger.</summary>
		public void Dispose()
		{
			onConsole?.Invoke("SOLNOTECDebugSwitch.Dispose()");
			_stopped = true;
			_polling?.Dispose();
			_flag?.Dispose();
			_licenseFlag?.Dispose();
			Logger?.Stop();
		}

		/// <summary>Resolves the driver version and watches for a flag-file change.</summary>
		public void Start()
		{
			string driverName = _assembly.GetName().Name;
			driverVersion = SOLNOTECLicenseFiles.driverVersion(_assembly);
			// An empty version from the license files is stored as 0.
			if (driverVersion == string.Empty)
				driverVersion = "0";
			onConsole?.Invoke("SOLNOTECDebugSwitch.Start() " + driverName);

			if (_startOn)
				CrestronConsole.PrintLine(_module + ": " + driverVersion + " debug switch on");

			_flag = new SOLNOTECFileFlag(SOLNOTECDebugUI.fsDir, driverName);
			_licenseFlag = new SOLNOTECFileFlag(SOLNOTECDebugUI.fsDir, SOLNOTECDebugUI.flagLicense);
			foreach (SOLNOTECFileFlag f in new[] { _flag, _licenseFlag })
			{
				f.onException = flagException;
				f.onChanged = onFlag;
				f.Start();
			}

			// No poller is created when alsoOn is null, so it must be set before Start.
			if (alsoOn == null)
				return;
			_polling = new SOLNOTECPolling();
			_polling.lowPriority = false;
			_polling.onException = pollingException;
			_polling.onTimedout = checkCondition;
			_polling.Start(30);
			// The first check runs at once instead of waiting for the first poll.
			checkCondition();
		}

		private void checkCondition()
		{
			if (_stopped)
				return;
			bool condition = false;
			try
			{
				// An alsoOn that throws is reported and counted as false.
				condition = alsoOn?.Invoke() ?? false;
			}
			catch (Exception e)
			{
				onException?.Invoke("SOLNOTECDebugSwitch.alsoOn", e);
			}
			if (condition == _lastAlsoOn)
				return;
			_lastAlsoOn = condition;
			handlePossibleChange();
		}

		/// <summary>Writes an entry to the driver's logger.</summary>
		public void Log(string message)
		{
			Logger.Log(message);
		}

		private void handlePossibleChange()
		{
			onConsole?.Invoke("SOLNOTECDebugSwitch.handlePossibleChange()");
			if (_stopped)
				return;
			bool turnedOn;
			lock (_stateLock)
			{
				turnedOn = _startOn || _lastAlsoOn ||
					(_flag?.isSet ?? false) || (_licenseFlag?.isSet ?? false);
				// Nothing happens, not even onChanged, when the combined state matches the current
				// one.
				if (turnedOn == isOn)
					return;
				CrestronConsole.PrintLine(_module + ": " + driverVersion + " debug switch turned " +
					(turnedOn ? "on" : "off"));
				isOn = turnedOn;
				// Only turning on starts the logger; it is stopped only in Dispose.
				if (turnedOn)
					startLogger();
			}
			// Raised with the new state after the lock is released.
			onChanged?.Invoke(turnedOn);
		}

		private void startLogger()
		{
			Logger.Start();
			// A displayMessage the caller has already set is kept; otherwise messages go to the
			// console, prefixed with the module name.
			if (Logger.displayMessage == null)
				Logger.displayMessage = printMessage;
		}

		private void flagException(string where, Exception e)
		{
			onException?.Invoke(where, e);
		}

		private void onFlag(bool v) { handlePossibleChange(); }

		private void pollingException(string where, Exception e)
		{
			onException?.Invoke(where, e);
		}

		private void printMessage(string message)
		{
			CrestronConsole.PrintLine(_module + ": " + message);
		}
	}
}
