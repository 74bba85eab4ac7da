/*
 * Wraps the tolerance-editing task in a standalone workflow whose single task is both its first
 * and its last step. Accepting the workflow always succeeds without calling the base accept
 * handler.
 */
using Brimeto.Notelib;
using Brimeto.SCS900.Framework;
using Brimeto.SCS900.Framework.Converter;
using Brimeto.SCS900.Framework.Workflow;
using Brimeto.SCS900.Resources;
using Brimeto.SCS900.UI;

namespace Brimeto.SCS900.Driver.Instrument
{
    public class TsSetupTolerancesWorkflow : TSBaseWorkflow
    {
        public override NLSmartString WorkflowName
        {
            get
            {
                return SCS900Strings.Workflow_TsSetupTolerance;
            }
        }

        public TsSetupTolerancesWorkflow(IWorkflowArgs args) : base(args)
        {
            var tsSetupTolerancesTask = new SetupTolerancesTask(base.Args);

            // The same instance is used as both initial and final task, so the workflow has
            // exactly one step.
            AddInitialTask(tsSetupTolerancesTask);

            SetFinalTask(tsSetupTolerancesTask);
        }

        protected override bool OnInit()
        {
            return base.OnInit();
        }

        protected override bool OnWorkflowCancel()
        {
            return base.OnWorkflowCancel();
        }

        protected override bool OnWorkflowAccept()
        {
            // Returns true without calling the base accept handler.
            return true;
        }
    }
}
