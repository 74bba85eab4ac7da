/*
 * A workflow step with no panel content that only runs a command to turn the total station to its
 * other face. The constructor sets PostCommandOnly and installs the command, and the panel,
 * validation and action hooks all succeed without doing anything. On start, the command shows a
 * face 1 or face 2 wait message based on a workflow flag. It then calls Flip unless the instrument
 * connection is manual, and on finish it shows any stored error message.
 */
using Brimeto.Notelib;
using Brimeto.SCS900.Driver.Instrument;
using Brimeto.SCS900.Framework;
using Brimeto.SCS900.UI;
using Brimeto.SCS900.Framework.Workflow;
using Brimeto.SCS900.Resources;

using ThreadState = System.Threading.ThreadState;

internal class TurnInstrumentPanelTask : WorkflowPanelTask
{
    public override NLSmartString TaskName
    {
        get
        {
            return SCS900Strings.Task_TurnInstrumentTo;
        }
    }

    public TurnInstrumentPanelTask(IWorkflowArgs args)
        : base(args)
    {
        PostCommandOnly = true;
        SetPostCommand(new TurnInstrumentCommand(this));
    }

    protected override bool OnCreatePanel(IGCExpandablePanel panel, IGCUIFactory UIFactory)
    {
        return true;
    }

    protected override bool OnValidateData(out NLSmartString errorMsg)
    {
        errorMsg = null;
        return true;
    }

    protected override bool OnAction()
    {
        return true;
    }

    private class TurnInstrumentCommand : AsynchronousCommand
    {
        NLManualResetEvent stopEvent;
        NLSmartString executeMessage;
        TurnInstrumentPanelTask ownerTask;

        public override bool HideCancelButton
        {
            get
            {
                return true;
            }
        }

        public override bool IsCancelEnabled
        {
            get
            {
                return false;
            }
        }

        public TurnInstrumentCommand(TurnInstrumentPanelTask owner)
            : base(owner)
        {
            stopEvent = new NLManualResetEvent(false);
            ownerTask = owner;
        }

        protected override bool OnStart()
        {
            // When the task data holds an event under this key, the command resets and signals
            // that shared event instead of its own, so other code waiting on it sees the reset and
            // the cancel.
            NLManualResetEvent receiveFirstMeasureEvent = ownerTask.GetData("receiveFirstMeasureEvent") as NLManualResetEvent;
            if (receiveFirstMeasureEvent != null)
            {
                stopEvent = receiveFirstMeasureEvent;
            }

            executeMessage = null;

            bool facingSelectedObservationPoint = false;
            // The flag is unboxed only when present, because casting a null to bool would throw; a
            // missing flag means face 1.
            if (Args.GetData(WorkflowDataKey.FACING_SELECTED_OBSERVATION_POINT) != null)
            {
                facingSelectedObservationPoint = (bool)Args.GetData(WorkflowDataKey.FACING_SELECTED_OBSERVATION_POINT);
            }

            if (facingSelectedObservationPoint)
            {
                //If displaying face2 data then show
                UpdateWaitMessageBox(SCS900Strings.Msg_TurnTsToFace2);
            }
            else
            {
                //Show face 1 is default
                UpdateWaitMessageBox(SCS900Strings.Msg_TurnTsToFace1);
            }

            // Clearing the event here means only an OnCancel during this run can leave it
            // signalled.
            stopEvent.Reset();

            return true;
        }

        protected override bool OnExecute()
        {
            // With a manual connection no flip is sent, and the step still reports success.
            if (InstrumentsInterface.TheInstruments.IsManualConnection())
            {
                return true;
            }
            InstrumentsInterface.TheInstruments.Flip();
            return true;
        }

        protected override bool OnFinish()
        {
            // A null message means success, so nothing is shown.
            if (executeMessage != null)
            {
                ShowErrorMessage(executeMessage);
            }
            return true;
        }

        protected override bool OnCancel()
        {
            stopEvent.Set();
            UpdateWaitMessageBox(SCS900Strings.Wait_Cancelling);
            return true;
        }
    }
}
