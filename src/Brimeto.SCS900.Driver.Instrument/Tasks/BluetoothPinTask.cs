/*
 * Workflow panel task for the Bluetooth PIN step; its panel holds just one multi-line help text,
 * its action does nothing, and its validation passes unconditionally.
 */
using Brimeto.Notelib;
using Brimeto.SCS900.UI;
using Brimeto.SCS900.Resources;
using Brimeto.SCS900.Framework.Workflow;

internal class BluetoothPinTask : WorkflowPanelTask {
	#region Constructor

	public BluetoothPinTask(IWorkflowArgs args)
		: base(args) {
	}

	#endregion
	#region WorkflowPanelTask Members
	public override NLSmartString TaskName { get { return SCS900Strings.Lbl_BluetoothPin; } }
	protected override bool OnCreatePanel(IGCExpandablePanel panel, IGCUIFactory UIFactory) {
		//static
		IGCStaticTextControl control = UIFactory.CreateStaticTextControl();
		control.StaticText = SCS900Strings.Info_TsBtPinHelp;
		control.IsMultiLine = true;
		panel.AddControl(control);
		return true;
	}
	protected override bool OnAction() {
		return true;
	}
	protected override bool OnValidateData(out NLSmartString errorMsg) {
		// Nothing is entered on this panel, so there is never an error message and the check
		// passes.
		errorMsg = null;
		return true;
	}
	#endregion
}
