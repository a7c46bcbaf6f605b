/*
 * Calls onTimedout every given number of seconds on a thread of its own until Dispose; an
 * exception thrown there goes to onException. lowPriority runs that thread below normal priority.
 */
using System;
using System.Threading;

namespace SOLNOTEC.Support
{
	public class SOLNOTECPolling : IDisposable
	{
		public Action onTimedout;
		public Action<string, Exception> onException;
		public bool lowPriority = true;
		private readonly ManualResetEvent _stop = new ManualResetEvent(false);

		public void Start(int seconds)
		{
			var thread = new Thread(() =>
			{
				while (!_stop.WaitOne(seconds * 1000))
				{
					try
					{
						onTimedout?.Invoke();
					}
					catch (Exception e)
					{
						onException?.Invoke("SOLNOTECPolling.onTimedout", e);
					}
				}
			});
			thread.IsBackground = true;
			thread.Priority = lowPriority ? ThreadPriority.BelowNormal : ThreadPriority.Normal;
			thread.Start();
		}

		public void Dispose() { _stop.Set(); }
	}
}
