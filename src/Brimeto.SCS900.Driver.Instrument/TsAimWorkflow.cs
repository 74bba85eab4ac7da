/*
 * Turns the instrument toward an aim location with a workflow of one task. A single
 * TakeMeasurementPanelTask, built from this workflow's args, is both the initial and the final
 * task, so the work runs through its post command.
 */
using System.Windows.Forms;
using Brimeto.Notelib;
using Brimeto.SCS900.Driver.Instrument;
using Brimeto.SCS900.Framework;
using Brimeto.SCS900.Framework.Workflow;
using Brimeto.SCS900.UI;
using Brimeto.SCS900.Resources;
using Brimeto.SCS900.Framework.WorkflowArgs;

namespace Brimeto.SCS900.Driver.Instrument
{
    ///<summary> This workflow is used to turn the instrument to an aim location. </summary>


    public class TsAimWorkflow : TSBaseWorkflow
    {
        public override NLSmartString WorkflowName {
            get { return SCS900Strings.Task_TurnInstrumentTo; }
        }

        public override bool IsTransparentWindow {
            get { return true; }
        }

        public TsAimWorkflow(IWorkflowArgs args) : base(args)
        {
            // The task takes the aim location from these args when its command starts, so the
            // location must already be in them.
            TakeMeasurementPanelTask oRepositionInstrumentTask = new TakeMeasurementPanelTask(this.Args);

            this.AddInitialTask(oRepositionInstrumentTask);


            //Add the Final task
            this.SetFinalTask(oRepositionInstrumentTask);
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
            // Accepting returns true without calling the base class, while init and cancel go to
            // the base.
            return true;
        }

    }
}
