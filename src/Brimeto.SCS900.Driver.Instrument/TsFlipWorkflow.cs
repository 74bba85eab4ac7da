using Brimeto.Notelib;
using Brimeto.SCS900.Framework;
using Brimeto.SCS900.UI;
using Brimeto.SCS900.Framework.Workflow;
using Brimeto.SCS900.Resources;

using ThreadState = System.Threading.ThreadState;

namespace Brimeto.SCS900.Driver.Instrument
{
    /// <summary>
    /// Workflow for instrument Face 1 and Face 2 SightOns
    /// </summary>
    public class TsFlipWorkflow : TSBaseWorkflow
    {
        public override NLSmartString WorkflowName
        {
            get
            {
                return SCS900Strings.Task_TurnInstrumentTo;
            }
        }

        /// <summary>
        /// Display the workflow in a transparent window or not.
        /// </summary>
        public override bool IsTransparentWindow
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Constructor of the TsFlipWorkflow class.
        /// </summary>
        public TsFlipWorkflow(IWorkflowArgs args)
            : base(args)
        {
            // One task serves as both the initial and the final task, so the flip is a single
            // step.
            TurnInstrumentPanelTask task = new TurnInstrumentPanelTask(Args);
            AddInitialTask(task);
            SetFinalTask(task);
        }

        protected override bool OnInit()
        {
            return base.OnInit();
        }

        protected override bool OnWorkflowCancel()
        {
            return base.OnWorkflowCancel();
        }

        /// <summary>
        /// Accept returns true without calling the base implementation, so any accept handling in
        /// the base class is skipped.
        /// </summary>
        protected override bool OnWorkflowAccept()
        {
            return true;
        }
    }
}
