/*
 * Builds the total-station setup workflow used when there is no control data, from a single
 * NoControlPointSetupPanel registered as both the initial and the final task, so the workflow
 * begins and ends on that panel.
 */
using Brimeto.Notelib;
using Brimeto.SCS900.Framework.Workflow;
using Brimeto.SCS900.Resources;

namespace Brimeto.SCS900.Driver.Instrument
{
    public class TSNoControlSetupWorkflow : TSBaseWorkflow
    {
        public override NLSmartString WorkflowName
        {
            get => SCS900Strings.Workflow_Ts_Setup_NoData;
        }

        public TSNoControlSetupWorkflow(IWorkflowArgs args)
          : base(args)
        {
            NoControlPointSetupPanel setupPanel = new NoControlPointSetupPanel(this.Args);
            this.AddInitialTask(setupPanel);
            this.SetFinalTask(setupPanel);
        }
    }
}
