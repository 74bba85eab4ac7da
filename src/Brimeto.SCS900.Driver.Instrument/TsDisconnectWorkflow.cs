using Brimeto.SCS900.Resources;
using Brimeto.SCS900.Framework.Workflow;
using Brimeto.Notelib;


namespace Brimeto.SCS900.Driver.Instrument
{
    /// <summary>
    /// Workflow for disconnecting from the TS.
    /// </summary>
    public class TsDisconnectWorkflow : TSBaseWorkflow
	{
		/// <summary>
		/// The name of this workflow.
		/// </summary>
        public override NLSmartString WorkflowName { get { return SCS900Strings.Task_ConnectTs; } }

        /// <summary>
        /// This workflow is TransparentWindow.
        /// </summary>
        public override bool IsTransparentWindow { get { return true; } }

        /// <summary>
        /// Initializes an instance of TsDisconnectWorkflow.
        /// </summary>
        public TsDisconnectWorkflow(IWorkflowArgs args)
            : base(args)
		{
			// One task is both initial and final, so this workflow has a single step.
			DisconnectPanelTask disconnectTask = new DisconnectPanelTask(Args);

            AddInitialTask(disconnectTask);

            SetFinalTask(disconnectTask);
		}
    }
}
