/*
 * Sends the total-station setup to the instrument as an asynchronous workflow command whose cancel
 * option is both disabled and hidden. OnStart clears any earlier error and shows a wait message,
 * OnExecute stores an error string when the send fails, and OnFinish turns that error into a
 * Retry/Ignore prompt. Retry exposes the user's choice after the command finishes.
 */
using Brimeto.Notelib;
using Brimeto.SCS900.Framework.Workflow;
using Brimeto.SCS900.Resources;
using Brimeto.SCS900.UI;

namespace Brimeto.SCS900.Driver.Instrument
{
    public class SendScratchpadDataCommand : AsynchronousCommand
    {
        private bool m_retry;
        private NLSmartString m_errorString;

        public bool Retry
        {
            get => this.m_retry;
        }

        public override bool IsCancelEnabled
        {
            get => false;
        }

        public override bool HideCancelButton
        {
            get => true;
        }

        public SendScratchpadDataCommand(
          WorkflowPanelTask task)
          : base(task)
        {
            this.m_retry = false;
        }

        protected override bool OnStart()
        {
            // Clearing here keeps a failure from an earlier run from triggering the prompt when
            // this run succeeds.
            this.m_errorString = null;
            this.UpdateWaitMessageBox(SCS900Strings.Wait_SendStationDataToInstrument);
            return true;
        }

        protected override bool OnExecute()
        {
            if (!InstrumentsInterface.TheInstruments.SendTsSetupToInstrument())
            {
                this.m_errorString = SCS900Strings.Err_FailedToWriteScratchpadIgnore;
                return false;
            }
            return true;
        }

        protected override bool OnFinish()
        {
            if (this.m_errorString != null && this.m_errorString == SCS900Strings.Err_FailedToWriteScratchpadIgnore)
            {
                if (this.ShowYesNoMessage(this.m_errorString, SCS900Strings.Btn_Retry, SCS900Strings.Btn_Ignore) == MessageBoxResultType.Yes)
                    this.m_retry = true;
                // Returns false after either answer, so a failed send never finishes normally;
                // only Retry distinguishes the two choices.
                return false;
            }
            return true;
        }

        protected override bool OnCancel()
        {
            return true;
        }
    }
}
