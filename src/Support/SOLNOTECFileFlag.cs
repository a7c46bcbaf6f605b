/*
 * A flag that is set while the file folder/name exists. Start checks it at once and then every
 * second, and raises onChanged with the new state when it differs from the last one (at first, unset).
 */
using System;
using System.IO;

namespace SOLNOTEC.Support
{
	public class SOLNOTECFileFlag : IDisposable
	{
		public Action<bool> onChanged;
		public Action<string, Exception> onException;
		private readonly string _path;
		private readonly SOLNOTECPolling _polling = new SOLNOTECPolling();
		private bool _last;

		public SOLNOTECFileFlag(string folder, string name)
		{
			_path = Path.Combine(folder, name);
		}

		public bool isSet { get { return File.Exists(_path); } }

		public void Start()
		{
			_polling.onException = (where, e) => onException?.Invoke(where, e);
			_polling.onTimedout = check;
			_polling.Start(1);
			check();
		}

		private void check()
		{
			bool now = isSet;
			if (now == _last)
				return;
			_last = now;
			onChanged?.Invoke(now);
		}

		public void Dispose() { _polling.Dispose(); }
	}
}
