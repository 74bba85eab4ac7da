using System.Windows.Forms;
using Brimeto.SCS900.Framework.Position;
using Brimeto.SCS900.Driver.Instrument;
using Brimeto.Notelib;
using Brimeto.SCS900.Framework.Workflow;
using Brimeto.SCS900.Resources;
using Brimeto.SCS900.Framework.WorkflowArgs;
using Brimeto.SCS900.UI;
using Brimeto.SCS900.Framework;


//This task uses an async command to display progress and handle cancellations while the instrument turns
class TakeMeasurementPanelTask : WorkflowPanelTask
{
    /// <summary>
    /// Title shown for this task in the workflow.
    /// </summary>
    public override NLSmartString TaskName {
        get {
            return SCS900Strings.Task_TakeMeasurement;
        }
    }

    /// <summary>
    /// Runs as the task's post command, so the turn happens asynchronously with a wait box that can
    /// be cancelled.
    /// </summary>
    class TakeMeasurementCommand : AsynchronousCommand
    {
        NLManualResetEvent cancelEvent;
        NLSmartString errorMessage;
        NLLocation location;

        ///<summary>
        /// Cancel function will be enabled, since this requires asynchrounus execution.
        /// The cancel function must be supported by the drivers
        ///</summary>
        public override bool IsCancelEnabled {
            get {
                return true;
            }
        }

        /// <summary>
        /// The event starts unsignalled. OnStart resets it for each run.
        /// </summary>
        public TakeMeasurementCommand(TakeMeasurementPanelTask _parent) : base(_parent) {
            cancelEvent = new NLManualResetEvent(false);
        }


        protected override bool OnStart() {
            this.errorMessage = null;
            // The aim location is read only when the args carry one. OnExecute turns the
            // instrument only when location is set.
            if (this.Args.GetData(WorkflowConstants.AIM_LOCATION) != null) {
                location = (NLLocation) this.Args.GetData(WorkflowConstants.AIM_LOCATION);
            }

            // The wait box appears before OnExecute starts turning, so the user can cancel during
            // the turn.
            this.UpdateWaitMessageBox(SCS900Strings.Msg_TurningInstrument);

            // Clears any cancel left signalled by an earlier run, so a new run does not start
            // cancelled.
            cancelEvent.Reset();

            return true;
        }

        ///<summary>
        /// Turns the instrument to the aim location, unless the connection is manual.
        ///</summary>
        protected override bool OnExecute() {

            // With a manual connection the instrument cannot be turned. Returning true lets the
            // workflow continue without turning.
            if (InstrumentsInterface.TheInstruments.IsManualConnection()) {
                return true;
            }

            if (this.location != null)
            {
                InstrumentsInterface.TheInstruments.TurnToLocation(location);
            }

            return true;
        }

        ///<summary>
        /// This method is called once the execute function finishes.
        ///</summary>
        protected override bool OnFinish() {

            if (this.errorMessage != null) {
                this.ShowErrorMessage(this.errorMessage);
            }

            return true;
        }

        protected override bool OnCancel() {
            // Signals the cancel event and switches the wait box text. Stopping the turn itself is
            // left to the driver.
            this.cancelEvent.Set();

            this.UpdateWaitMessageBox(SCS900Strings.Wait_Cancelling);

            return true;
        }
    }


    public TakeMeasurementPanelTask(IWorkflowArgs args) : base(args)
    {
        // The panel has no own controls. With PostCommandOnly only the turn command runs.
        this.PostCommandOnly = true;
        this.SetPostCommand(new TakeMeasurementCommand(this));
    }

    protected override bool OnCreatePanel(IGCExpandablePanel panel, IGCUIFactory UIFactory)
    {
        return true;
    }
    protected override bool OnValidateData(out NLSmartString errorMsg)
    {
        errorMsg = null;
        return (true);
    }

    protected override bool OnAction()
    {
        return true;
    }
}
