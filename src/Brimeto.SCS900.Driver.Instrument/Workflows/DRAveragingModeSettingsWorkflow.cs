/*
 * Runs the averaging mode settings as a workflow made of one task. That task is both the initial
 * and final step, and accepting always succeeds without calling the base accept logic.
 */
using Brimeto.Notelib;
using Brimeto.SCS900.Framework.Workflow;
using Brimeto.SCS900.Resources;

namespace Brimeto.SCS900.Driver.Instrument.Workflows
{
	public class DRAveragingModeSettingsWorkflow : TSBaseWorkflow
	{
		public override NLSmartString WorkflowName
		{
			get
			{
				return SCS900Strings.Task_AveragingModeSettings;
			}
		}

		public DRAveragingModeSettingsWorkflow(IWorkflowArgs args)
			: base(args)
		{
			// Passing the same instance to both calls makes the workflow end when this task ends.
			DRAveragingModeSettingsTask task = new DRAveragingModeSettingsTask(base.Args);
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

		protected override bool OnWorkflowAccept()
		{
			// Returns true directly, so base.OnWorkflowAccept is not run.
			return true;
		}
	}
}
