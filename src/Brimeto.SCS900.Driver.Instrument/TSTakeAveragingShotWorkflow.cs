/*
 * Takes one measurement by picking exactly one of three tasks: a simulated shot, an instrument
 * averaging shot or a manual averaging shot. OnInit turns the connection type, the autolock
 * setting and DR mode into two flags. The three predicates turn those flags into mutually
 * exclusive conditions, and the constructor attaches each condition to its task as both its start
 * and its end condition.
 */
using Brimeto.Notelib;
using Brimeto.SCS900.Framework.Workflow;
using Brimeto.SCS900.Framework.WorkflowArgs;
using Brimeto.SCS900.Resources;

namespace Brimeto.SCS900.Driver.Instrument
{
	public class TsTakeAveragingShotWorkflow : TSBaseWorkflow
	{
	    private bool _isSimulateShot = false, _isManualShot = false;

		public override NLSmartString WorkflowName
		{
			get { return SCS900Strings.Task_TakeMeasurement; }
		}

	    public override bool IsTransparentWindow
	    {
	        get 
	        {
                // The window is transparent only when the instrument connection is not manual and
                // averaging autolock is on.
                if (!InstrumentsInterface.TheInstruments.IsManualConnection() && AveragingModeSettingsArgs.AveragingModeUseAutolock.BoolValue)
                    return true;
                else
                    return false;
	        }
	    }

		public TsTakeAveragingShotWorkflow( IWorkflowArgs args ) : base( args )
		{
            WorkflowPanelTask simulateTask = new ManualShotPanelTask(this.Args);
            TSTakeAveragingShotTask averagingTask = new TSTakeAveragingShotTask(this.Args);
            TSTakeManualAveragingShotTask manualTask = new TSTakeManualAveragingShotTask(this.Args);

            // The predicates read fields that OnInit sets. Before OnInit runs, both fields are
            // false, and of the three predicates only IsInstrumentShot is true.
            this.AddInitialTask(CreateConditionChecker(IsFakeShot), simulateTask);
            this.AddInitialTask(CreateConditionChecker(IsInstrumentShot), averagingTask);
            this.AddInitialTask(CreateConditionChecker(IsManualShot), manualTask);

            this.SetFinalTask(simulateTask, CreateConditionChecker(IsFakeShot));
            this.SetFinalTask(averagingTask, CreateConditionChecker(IsInstrumentShot));
            this.SetFinalTask(manualTask, CreateConditionChecker(IsManualShot));
		}

	    protected override bool OnInit()
	    {
	        _isSimulateShot = InstrumentsInterface.TheInstruments.IsManualConnection();
            if (!_isSimulateShot)
            {                
                _isSimulateShot = false;
            }

            bool bChkAutoLock = AveragingModeSettingsArgs.AveragingModeUseAutolock.BoolValue;
            // Manual averaging is chosen unless autolock is on and the instrument is not in DR
            // mode. For example, autolock on, DR off and a manual connection selects the simulated
            // shot.
            if (bChkAutoLock && !InstrumentsInterface.TheInstruments.IsInDRMode)
            {
                _isManualShot = false;
            }
            else
                _isManualShot = true;

	        this.SetActionButtonText(SCS900Strings.Btn_Measure);

	        return base.OnInit();
	    }

        protected bool IsFakeShot()
        {
            return _isSimulateShot && !_isManualShot;
        }

        protected bool IsInstrumentShot()
        {
            return !_isSimulateShot && !_isManualShot;

        }
        protected bool IsManualShot()
        {
            return _isManualShot;
        }

        protected override bool OnWorkflowCancel()
        {
            return base.OnWorkflowCancel();
        }

        protected override bool OnWorkflowAccept()
        {
            return true;
        }
	}
}
