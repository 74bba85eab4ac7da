/*
 * Runs a single TsSetupReportTask as both the initial and the final task, so the workflow opens
 * and finishes on that one panel. Its init, cancel and accept overrides only call the
 * TSBaseWorkflow versions.
 */
using System.Windows.Forms;
using Brimeto.SCS900.Framework;
using Brimeto.SCS900.Framework.Data;
using Brimeto.SCS900.Framework.Workflow;
using Brimeto.SCS900.UI;
using Brimeto.SCS900.Resources;

using NL = Brimeto.Notelib;

namespace Brimeto.SCS900.Driver.Instrument
{
    public class TsSetupReportWorkflow : TSBaseWorkflow
    {
        #region Properties

        public override Notelib.NLSmartString WorkflowName
        {
            get
            {
                return SCS900Strings.Workflow_TsSetupReport;
            }//end get
        }
       
        #endregion
        public TsSetupReportWorkflow( IWorkflowArgs args )
            : base( args )
        {
            // The task receives the Args property set up by the base constructor, not the raw
            // constructor parameter.
            TsSetupReportTask setupReportTask = new TsSetupReportTask( Args );
            AddInitialTask( setupReportTask );
            SetFinalTask( setupReportTask );
        }//end TsSetupReportWorkflow        
        
          protected override bool OnInit()
        {
            return base.OnInit();
        }//end OnInit

        protected override bool OnWorkflowCancel()
        {
            return base.OnWorkflowCancel();
        }//end OnWorkflowCancel

        protected override bool OnWorkflowAccept()
        {
            return base.OnWorkflowAccept();
        }//end OnWorkflowAccept
    }
}
