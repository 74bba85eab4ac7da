using Brimeto.SCS900.Resources;
using Brimeto.SCS900.Framework.WorkflowArgs;
using Brimeto.SCS900.Framework.Workflow;
using Brimeto.Notelib;

namespace Brimeto.SCS900.Driver.Instrument
{
	/// ****************************************************************************
	/// <summary>
    /// Workflow for establishing a TS setup at startup.
	/// </summary>
	/// ****************************************************************************
    public class TSSetupWorkflow : TSBaseWorkflow
    {
        #region Public members

		/// <summary>
		/// The name of this workflow.
		/// </summary>
		public override NLSmartString WorkflowName { get { return SCS900Strings.Workflow_StationSetup; } }
		#endregion Public members

        #region Construction

        /// ************************************************************************
        /// <summary>
        /// Initializes an instance of TSSetupWorkflow.
        /// </summary>
        /// ************************************************************************
        public TSSetupWorkflow(IWorkflowArgs args) 
            : base(args)
        {
            SetupMethodTask SetupPosition =
                new SetupMethodTask(base.Args);

            AddInitialTask(SetupPosition);

            SetFinalTask(SetupPosition);
        }

        #endregion

        #region TSBaseWorkflow overrides

        /// ************************************************************************
        /// <summary>
        /// This method is called when the workflow activation is being canceled.
        /// </summary>
        /// ************************************************************************
        protected override bool OnWorkflowCancel()
        {
            return base.OnWorkflowCancel();
        }

        /// ************************************************************************
        /// <summary>
        /// This method is called when the workflow activation is being accepted.
        /// </summary>
        /// ************************************************************************
        protected override bool OnWorkflowAccept()
        {
            return base.OnWorkflowAccept();
        }

        #endregion TSBaseWorkflow overrides
    }
}
