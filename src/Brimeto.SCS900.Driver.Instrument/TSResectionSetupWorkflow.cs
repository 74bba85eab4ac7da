namespace Brimeto.SCS900.Driver.Instrument
{
    using System;
    using Brimeto.Notelib;
    using Brimeto.SCS900.Driver;
    using Brimeto.SCS900.Framework;
    using Brimeto.SCS900.Framework.Data;
    using Brimeto.SCS900.Framework.Position;
    using Brimeto.SCS900.Framework.Workflow;
    using Brimeto.SCS900.Resources;
    using Brimeto.SCS900.UI;

    /// <summary>
    /// This is the workflow class for performing Resection setup.
    /// </summary>
    public class TSResectionSetupWorkflow : TSSetupBaseWorkflow
    {
        /// <summary>
        /// Get the name of this workflow.
        /// </summary>
        public override NLSmartString WorkflowName
        {
            get
            {
                return SCS900Strings.Workflow_Ts_Resection;
            }
        }

        private TsDataSetupTask _resectionPointsTask;

        /// <summary>
        /// Initializes a new instance of the TSResectionSetupWorkflow class.
        /// </summary>
        /// <param name="args">The starting configuration for the this workflow.</param>
        public TSResectionSetupWorkflow(IWorkflowArgs args) : base(args)
        {
            // One task serves as both the initial and final task, so the workflow holds a single
            // step, and accept saves from this same task.
            var task = new TsDataSetupTask(Args);

            this.AddInitialTask(task);
            this.SetFinalTask(task);
            _resectionPointsTask = task;
        }

        /// <summary>
        /// Takes actions when the the workflow is initialized.
        /// </summary>
        protected override bool OnInit()
        {
            InstrumentsInterface.TheInstruments.InitializeTsSetupHeper(true);
            InstrumentsInterface.TheInstruments.InstrumentHeight = 0;
            // Clears any earlier station data before a new at-station record is written below, so
            // no previous setup carries into this resection.
            InstrumentsInterface.TheInstruments.ResetStationData();

            // Prepare initial values for the workflow.
            TSShotData shotData = new TSShotData();
            shotData.m_shotTimeInUTC = DateTime.UtcNow;

            // The station starts as a resection placeholder with empty strings and an invalid
            // location until the resection points give real values.
            TsDeviceData tsDeviceData = new TsDeviceData(shotData);
            InstrumentsInterface.TheInstruments.SetAtStationData(jobPointRecType.TS, jobPointSubType.TsResection, string.Empty,
                string.Empty, NLLocation.GetInvalidLoc(), tsDeviceData);
            // Base initialization runs only after the instrument state above is prepared.
            return base.OnInit();
        }

        /// <summary>
        /// Takes action when the used clicked the cancel arrow (top left of the UI).
        /// </summary>
        protected override bool OnWorkflowCancel()
        {
			// Need to return false to prevent the call to PreviousWizardPage
			// to not cause an exception if the sequence of pages is cleared by calling ResetCurrentWizardPageRegister
			if (ShowMessageBox(SCS900Strings.Msg_CanInstrumentSetup, MessageBoxType.OKCancel) == MessageBoxResultType.Cancel)
				return false;

            // Reached only when the user confirms the cancel prompt.
            return base.OnWorkflowCancel();
        }

        /// <summary>
        /// Initiate storing TS properties on workflow completion.
        /// </summary>
        protected override bool OnWorkflowAccept()
        {
            // The save result decides whether the accept goes through.
            return this.SaveResectionSetup(true, null, _resectionPointsTask);
        }

        /// <summary>
        /// This function is called when the task is communicating that's its done.
        /// Reset our parameters used to indicate elevation benchmark usage.
        /// </summary>
        protected override void OnCleanUp()
        {
            // The benchmark flag is reset before base cleanup runs.
            ResetParamValue(WorkflowArgs.TsSetupArgs.SetElevationBenchmark);
            base.OnCleanUp();
        }

    }
}
