/*
 * Runs a two-step total station setup: KnownStationTask comes first and is linked to TsSetupTask,
 * which is the final task. Cancelling asks the user to confirm first. Accepting saves through
 * SaveOnKnownPtSetup with the stored setup task. Cleanup resets the elevation benchmark parameter
 * before the base cleanup runs.
 */
using Brimeto.SCS900.Framework;
using Brimeto.SCS900.Framework.Workflow;
using Brimeto.SCS900.Resources;
using Brimeto.SCS900.UI;

namespace Brimeto.SCS900.Driver.Instrument
{
    public class TSKnownStationSetupWorkflow : TSSetupBaseWorkflow
    {
        private TsSetupTask setupTask;

        #region Properties

        public override Notelib.NLSmartString WorkflowName
        {
            get
            {
                // A LastSetupMethod value of 0 gives the resection title; any other value gives
                // the data setup title.
                if (WorkflowArgs.TsSetupArgs.LastSetupMethod.IntValue == 0)
                    return SCS900Strings.Workflow_Ts_Resection;
                else
                    return SCS900Strings.Workflow_Ts_DataSetup;
            }
        }


        #endregion

        public TSKnownStationSetupWorkflow( IWorkflowArgs args )
            : base( args )
        {
            TsSetupTask knownPtTask = new TsSetupTask( Args );

            KnownStationTask stationTask = new KnownStationTask( Args );
            AddInitialTask( stationTask );
            AddTaskLink( stationTask, knownPtTask );
            SetFinalTask( knownPtTask );
            // Kept so that OnWorkflowAccept can pass the final task to SaveOnKnownPtSetup.
            setupTask = knownPtTask;
        }

        protected override bool OnInit()
        {
            return base.OnInit();
        }

        protected override bool OnWorkflowCancel()
        {
            // Answering No returns false, which keeps the workflow open instead of cancelling.
            if( ShowMessageBox( SCS900Strings.Msg_CanInstrumentSetup, MessageBoxType.YesNo ) == MessageBoxResultType.No )
                return false;

            return base.OnWorkflowCancel();
        }

        protected override bool OnWorkflowAccept()
        {
            return SaveOnKnownPtSetup( null, setupTask );
        }

        protected override void OnCleanUp()
        {
            // The benchmark parameter is reset before base.OnCleanUp runs.
            base.ResetParamValue( WorkflowArgs.TsSetupArgs.SetElevationBenchmark );          
           
            base.OnCleanUp();
        }

    }
}
