/*
 * A driver's log: while started, each message is handed to displayMessage.
 */
using System;

namespace SOLNOTEC.Support
{
	public class SOLNOTECLogger
	{
		public Action<string> displayMessage;
		private bool _started;

		public void Start() { _started = true; }

		public void Stop() { _started = false; }

		public void Log(string message)
		{
			if (_started)
				displayMessage?.Invoke(message);
		}
	}
}
