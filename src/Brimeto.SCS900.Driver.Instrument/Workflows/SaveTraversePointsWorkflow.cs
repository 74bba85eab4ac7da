/*
 * Wraps SaveTraversePointTask in a one-panel workflow, using it as both the initial and the final
 * task, with the action button labelled Save. All point checks and database writes happen in that
 * task's OnAction; the cancel and accept overrides here only call PanelBasedWorkflow.
 */
using System;
using System.Windows.Forms;

using Brimeto.Notelib;
using Brimeto.SCS900.Framework.Data;
using Brimeto.SCS900.UI;
using Brimeto.SCS900.Resources;
using Brimeto.SCS900.Framework.Workflow;


namespace Brimeto.SCS900.Driver.Instrument.Workflows
{
    #region SaveTraversePointsWorkflow

    public class SaveTraversePointsWorkflow : PanelBasedWorkflow
    {
        #region Properties

        public override NLSmartString WorkflowName
        {
            get
            {
                return SCS900Strings.Task_SavePoints;
            }
        }

        #endregion

        #region Protected

        #region Methods


        /// <summary>
        /// The empty body replaces the base handling of the right function key, so pressing it does
        /// nothing in this workflow.
        /// </summary>
        protected override void OnRightfunctionKey( object sender, EventArgs args )
        {
            //do nothing, go with default action
        }//end OnRightfunctionKey

        #endregion

        #endregion

        #region Public

        #region Methods

        public SaveTraversePointsWorkflow( IWorkflowArgs args )
            : base( args )
        {
            // The task gets the constructor's args directly and reads the traverse report from
            // workflow data when its panel is created.
            SaveTraversePointTask task = new SaveTraversePointTask( args );
            AddInitialTask( task );
            SetFinalTask( task );
            // The label applies to the action that runs the task's OnAction save step.
            SetActionButtonText( SCS900Strings.Btn_Save );
        }//end SaveTraversePointsWorkflow

        protected override bool OnWorkflowCancel()
        {
            return base.OnWorkflowCancel();
        }//end OnWorkflowCancel

        protected override bool OnWorkflowAccept()
        {
            return base.OnWorkflowAccept();
        }//end OnWorkflowAccept

        #endregion

        #endregion

    }//end SaveTraversePointsWorkflow

    #endregion
}
