/*
 * Workflow panel task for the leveling step, with an empty panel, an action that does nothing, and
 * validation that always passes with a null error message.
 */
using Brimeto.Notelib;
using Brimeto.SCS900.UI;
using Brimeto.SCS900.Resources;
using Brimeto.SCS900.Framework.Workflow;

internal class LevelingTask : WorkflowPanelTask {
	#region Constructor
	public LevelingTask(IWorkflowArgs args)
		: base(args)
	{
	}
	#endregion
	#region WorkflowPanelTask Members
	public override NLSmartString TaskName { get { return SCS900Strings.Task_Ts_Leveling; } }
	/// <summary>
	/// No controls are added before returning true, so the panel stays empty.
	/// </summary>
	protected override bool OnCreatePanel(IGCExpandablePanel panel, IGCUIFactory UIFactory) {
		return true;
	}
	protected override bool OnAction() {
		return true;
	}
	protected override bool OnValidateData(out NLSmartString errorMsg) {
		errorMsg = null;
		return true;
	}
	#endregion
}
