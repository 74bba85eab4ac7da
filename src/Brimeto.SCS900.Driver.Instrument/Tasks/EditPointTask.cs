/*
 * Edits an existing setup point by reusing the add-point task's controls. The point is read from
 * workflow data when the panel is created, and it is then used for the task title and the
 * SetupPoint property. Layout depends on the point's runtime type: a slope point shows the
 * instrument height and measure method, and other points show measurement and target controls.
 */
using Brimeto.SCS900.UI;
using Brimeto.SCS900.Framework.Position;
using Brimeto.SCS900.Resources;
using Brimeto.SCS900.Framework.WorkflowArgs;
using Brimeto.Notelib;
using Brimeto.SCS900.Driver.Instrument;

internal class EditPointTask : AddPointTask
{
	private ITSSetupPoint mSetupPoint;

	public override NLSmartString TaskName
	{
		get 
		{ return SCS900Strings.Task_EditPointFormat(NLSmartString.FromFixedText((mSetupPoint == null) ? "" : mSetupPoint.PointName)); }
	}
	public override ITSSetupPoint SetupPoint
	{
		get { return this.mSetupPoint; }
	}
	public EditPointTask(Brimeto.SCS900.Framework.Workflow.IWorkflowArgs args)
        : base(args)
	{
	}
	protected override bool OnCreatePanel(IGCExpandablePanel panel, IGCUIFactory UIFactory)
	{
		// Read again on every panel creation. A missing value, or one that is not an
		// ITSSetupPoint, leaves this null, and TaskName then formats an empty point name.
		this.mSetupPoint = GetData(StringDecoder.Decode("", 58372)) as ITSSetupPoint;
		return base.OnCreatePanel(panel, UIFactory);
	}
	protected override void LayoutPanelControls(IGCExpandablePanel panel)
	{
		// Slope points get the instrument-height layout, filled from their stored slope distance
		// and slope mode.
		SlopeSetupPoint slopePoint = this.mSetupPoint as SlopeSetupPoint;
		if (slopePoint != null)
		{
			panel.AddControl(this.InstrumentInfoText);
			panel.AddControl(this.InstrumentHeightField);
			panel.AddControl(this.MeasureMethodCombo);
			this.ShowInstrumentHeight(slopePoint.SlopeDistance, slopePoint.SlopeMode);
		}
		else
		{
			panel.AddControl(this.MeasurementInfoText);
			panel.AddControl(this.MeasurementCompound);
			panel.AddControl(this.AngleOnlyCheckGroup);
			panel.AddControl(this.MeasureModeCombo);
			// Any point that is not a SlopeSetupPoint is treated as a SetupPoint here, and its
			// Target fills the target controls.
			SetupPoint point = this.mSetupPoint as SetupPoint;
			this.LoadTargetInfo(point.Target);
		}
	}
}
