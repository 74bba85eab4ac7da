/*
 * Acts as an instrument command that waits on its own thread for the given time, or until its
 * cancel event is signalled, then reports success and a found target.
 */
using Brimeto.Notelib;

namespace Brimeto.SCS900.Driver.Instrument
{
    public class TimedFakeCommand : ThreadedInstrumentCommand
    {
        private int sleepTime;
        private int SleepTime {
            get { return sleepTime; }
            set { sleepTime = value; }
        }

        protected override void CommandThread() {
            this.CancelEvent.WaitOne(this.SleepTime, false);
            this.CompletedSuccessfully = true;
        }

        /// <summary>
        /// SleepTime is set before RunThread, so the thread reads the requested wait.
        /// </summary>
        public TimedFakeCommand(int sleepTime) {
            this.SleepTime = sleepTime;
            this.RunThread(null);
        }

        public override bool IsSearchTargetFound() {
            return true;
        }
    }
}
