/*
 * Runs an instrument command's work on a thread-pool thread. RunThread queues ThreadProc, which
 * calls the subclass's CommandThread, sets m_isFinished, then clears m_bThreadStarted.
 * WaitForFinish polls that flag every millisecond, and Cancel signals CancelEvent and then waits.
 * Subclasses set CompletedSuccessfully and can watch CancelEvent.
 */
using System.Threading;
using Brimeto.Notelib;
namespace Brimeto.SCS900.Driver.Instrument
{
	public abstract class ThreadedInstrumentCommand : InstrumentCommand
	{
		protected NLManualResetEvent CancelEvent;

		protected volatile bool CompletedSuccessfully;

		private volatile bool m_isFinished;

		protected bool m_bThreadStarted;

		protected abstract void CommandThread();

		public ThreadedInstrumentCommand()
		{
			this.CancelEvent = new NLManualResetEvent(false);
			this.CompletedSuccessfully = false;
			this.m_isFinished = false;
		}

		private void ThreadFunc()
		{
			this.CommandThread();
			this.m_isFinished = true;
		}

		/// <summary>
		/// A caller-supplied event replaces the default one, so cancellation can be shared with the
		/// caller. The started flag is set before queuing so that a WaitForFinish right after this
		/// call blocks.
		/// </summary>
		protected void RunThread(NLManualResetEvent cancelEvent)
		{
			if (cancelEvent != null)
			{
				this.CancelEvent = cancelEvent;
			}
			this.m_isFinished = false;
			this.m_bThreadStarted = true;
			System.Threading.ThreadPool.QueueUserWorkItem(new System.Threading.WaitCallback(this.ThreadProc));
		}

		public override bool Cancel()
		{
			this.CancelEvent.Set();
			// Setting the event only requests the stop; the method returns when the worker clears
			// the started flag.
			return this.WaitForFinish();
		}

		public override bool DidFinishSuccessfully()
		{
			return this.CompletedSuccessfully;
		}

		public override bool WaitForFinish()
		{
			// If RunThread was never called the flag is false, so this returns true at once. When
			// a run is in progress it loops until ThreadProc clears the flag.
			while (this.m_bThreadStarted)
			{
				System.Threading.Thread.Sleep(1);
			}
			return true;
		}

		public override bool IsFinished()
		{
			return this.m_isFinished;
		}

		public override bool IsSearchTargetFound()
		{
			return false;
		}

		private void ThreadProc(object state)
		{
			this.ThreadFunc();
			// Cleared after ThreadFunc sets m_isFinished, so IsFinished is already true when
			// WaitForFinish returns.
			this.m_bThreadStarted = false;
		}
	}
}
