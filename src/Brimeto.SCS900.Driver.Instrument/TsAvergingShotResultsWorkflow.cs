/*
 * Runs a single averaging-results task as both the first and final step, with no conditions
 * attached. OnInit records whether the instrument connection is manual, and IsFakeShot and
 * IsInstrumentShot report that flag and its opposite.
 */
using Brimeto.Notelib;
using Brimeto.SCS900.Framework.Workflow;
using Brimeto.SCS900.Resources;

namespace Brimeto.SCS900.Driver.Instrument
{
	public class TsAvergingShotResultsWorkflow : TSBaseWorkflow
	{

        private bool _isSimulateShot = false;

		public override NLSmartString WorkflowName
		{
			get { return SCS900Strings.Task_TakeAveragingMeasurements; }
		}

		public TsAvergingShotResultsWorkflow( IWorkflowArgs args ) : base( args )
		{
           // The same task object is registered as initial and as final, so starting and finishing
           // both go through this one task.
           WorkflowPanelTask averagingShotsResultTask = new AveragingShotsResultTask(this.Args);
           this.AddInitialTask(averagingShotsResultTask);
           this.SetFinalTask(averagingShotsResultTask);

		}

	    protected override bool OnInit()
	    {
	        _isSimulateShot = InstrumentsInterface.TheInstruments.IsManualConnection();
            if (!_isSimulateShot)
            {                
                _isSimulateShot = false;
            }
            else
            {
                _isSimulateShot = true;                
            }

	        return base.OnInit();
	    }

	    protected bool IsFakeShot()
	    {	        
               return _isSimulateShot;
	    }

        protected bool IsInstrumentShot()
        {
            return !_isSimulateShot;
        }

        protected override bool OnWorkflowCancel()
        {
            return base.OnWorkflowCancel();
        }

        /// <summary>
        /// Accept returns true without calling the base implementation, unlike cancel.
        /// </summary>
        protected override bool OnWorkflowAccept()
        {
            return true;
        }

	}
}
