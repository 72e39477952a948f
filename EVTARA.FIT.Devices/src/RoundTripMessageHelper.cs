/*
 * Sends one interface message and blocks until a response handle is signalled, a cancel handle is
 * signalled, or a timeout ends. An interlocked flag lets only one Send run at a time. The response
 * handle is reset before sending, and the code that handles the reply is expected to set it.
 */
using System;
using System.Diagnostics.Contracts;
using System.Threading;
using System.Diagnostics.CodeAnalysis;

namespace EVTARA.FIT.Devices
{
	[Obsolete]
	public class RoundTripMessageHelper
	{
		#region Data members

		private int _isExecuting = 0;

		private ISendInterfaceMessage _msgSender;
		private EventWaitHandle _responseWaitHandle;
		private WaitHandle _cancelWaitHandle;

		private WaitHandle[] _waitHandles;

		private int _defaultWaitTimeOut = 200;

		#endregion Data members

		#region Construction

		public RoundTripMessageHelper(ISendInterfaceMessage msgSender, EventWaitHandle responseWaitHandle, WaitHandle cancelWaitHandle)
		{
			if (msgSender == null)
			{
				throw new ArgumentNullException();
			}

			_msgSender = msgSender;

			if (responseWaitHandle == null)
			{
				throw new ArgumentNullException();
			}

			_responseWaitHandle = responseWaitHandle;
			_cancelWaitHandle = cancelWaitHandle;
			if (_cancelWaitHandle == null)
			{
				// With no cancel handle given, the private event is never set, so only the
				// response or the timeout can end the wait.
				_cancelWaitHandle = new ManualResetEvent(false);
			}

			// The order matters: WaitAny returning index 0 means the response arrived.
			_waitHandles = new WaitHandle[] { _responseWaitHandle, _cancelWaitHandle };
		}

		#endregion // Construction

		public bool Send(WaitTimeOut timeOut, InterfaceMessage msg)
		{
			bool retVal = false;
			bool acquired = false;

			try
			{
				// Allow only one execution.
				if (Interlocked.Exchange(ref _isExecuting, 1) == 0)
				{
					acquired = true;

					// Perform actual wait for a response.
					int ms = 0;
					bool doWait = true;

					// The value 0 equals Never, so no wait happens; -1 waits without limit; any
					// other value is taken as milliseconds, and Default uses 200 ms unless
					// DefaultWaitTimeOut has been changed.
					if (timeOut == WaitTimeOut.Default)
					{
						ms = _defaultWaitTimeOut;
					}
					else if (timeOut == WaitTimeOut.Forever)
					{
						ms = Timeout.Infinite;
					}
					else if (timeOut == WaitTimeOut.Never)
					{
						doWait = false;
					}
					else
					{
						ms = timeOut;
					}

					// The reset happens before sending, so a signal left over from an earlier
					// exchange is not mistaken for this reply.
					_responseWaitHandle.Reset();

					// Send the command message.
					bool isSent = _msgSender.SendInterfaceMessage(msg);


					if (doWait && isSent)
					{
						// For example, with a 500 ms timeout and a reply after 100 ms the result
						// is true; if the cancel handle fires or the time runs out, it is false.
						retVal = WaitHandle.WaitAny(_waitHandles, ms) == 0;
					}
					else
					{
						retVal = isSent;

						// If the caller didn't request it to wait,
						// the execution will be regarded complete immediately.
						_responseWaitHandle.Set();
					}
				}
			}
			finally
			{
				// Release the exclusivity whether it succeeds or not.
				if (acquired)
				{
					Interlocked.Exchange(ref _isExecuting, 0);
				}
			}

			return retVal;
		}

		public bool IsExecuting
		{
			get
			{
				int isExe = 0;
				Interlocked.Exchange(ref isExe, _isExecuting);

				return (isExe > 0);
			}
		}

		public int DefaultWaitTimeOut
		{
			get
			{
				return _defaultWaitTimeOut;
			}
			set
			{
				_defaultWaitTimeOut = value;
			}
		}
	}

}
