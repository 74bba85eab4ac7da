/*
 * Edits the horizontal, vertical and angle tolerances for instrument setup and stores them in the
 * workflow's setup settings. The panel is seeded from the last saved values. Validation writes all
 * three back only when none is empty. The accept action then sets the ready flag, so the stored
 * values are always written before the flag is raised.
 */
using Brimeto.Notelib;
using Brimeto.SCS900.Framework;
using Brimeto.SCS900.Framework.Converter;
using Brimeto.SCS900.Framework.Workflow;
using Brimeto.SCS900.Resources;
using Brimeto.SCS900.UI;

internal class SetupTolerancesTask : WorkflowPanelTask
{
    private IGCEditableTextControl horizontalToleranceControl;
    private IGCEditableTextControl verticalToleranceControl;
    private IGCEditableTextControl angleToleranceControl;

    public override NLSmartString TaskName
    {
        get
        {
            // While the horizontal tolerance is invalid, the title is the plain label. Otherwise
            // it appends the horizontal and angle tolerances; the vertical tolerance is never
            // shown in the title.
            if (!WorkflowArgs.TsSetupSettingsArgs.LastSetupHTol.IsValid)
            {
                return SCS900Strings.Lbl_SetupTolerances;
            }

            NLSmartString tolerances = SCS900Strings.Value_GpsPrecToleranceFormat(
                WorkflowArgs.TsSetupSettingsArgs.LastSetupHTol.ValueWithUnit,
                WorkflowArgs.TsSetupSettingsArgs.LastSetupAngleTol.ValueWithUnit);
            return SCS900Strings.ValueLabelWithValueFormat(SCS900Strings.Lbl_SetupTolerances, tolerances);
        }
    }

    public SetupTolerancesTask(IWorkflowArgs args) : base(args)
    {
    }

    protected override bool OnCreatePanel(IGCExpandablePanel panel, IGCUIFactory UIFactory)
    {
        horizontalToleranceControl = UIFactory.CreateEditableTextControl(true);
        verticalToleranceControl = UIFactory.CreateEditableTextControl(true);
        angleToleranceControl = UIFactory.CreateEditableTextControl(true);

        panel.AddControl(horizontalToleranceControl);
        panel.AddControl(verticalToleranceControl);
        panel.AddControl(angleToleranceControl);

        horizontalToleranceControl.LabelText = SCS900Strings.Lbl_HorizontalTolerance;
        horizontalToleranceControl.ValueText = WorkflowArgs.TsSetupSettingsArgs.LastSetupHTol.ValueWithUnit;

        verticalToleranceControl.LabelText = SCS900Strings.Lbl_VerticalTolerance;
        verticalToleranceControl.ValueText = WorkflowArgs.TsSetupSettingsArgs.LastSetupVTol.ValueWithUnit;

        angleToleranceControl.LabelText = SCS900Strings.Lbl_AngleTolerance;
        // The angle tolerance goes through the AngleTolerance double formatter instead of
        // ValueWithUnit, unlike the two distance fields.
        angleToleranceControl.ValueText = Formatters.Instance
            .GetDoubleFormatter(DoubleFormatTypes.AngleTolerance)
            .ToString(WorkflowArgs.TsSetupSettingsArgs.LastSetupAngleTol.DoubleValue, true);

        return true;
    }

    protected override bool OnValidateData(out NLSmartString errorMsg)
    {
        errorMsg = null;

        // If any field is empty, the task returns an error and none of the three settings is
        // changed.
        if (horizontalToleranceControl.ValueText.IsEmpty()
            || verticalToleranceControl.ValueText.IsEmpty()
            || angleToleranceControl.ValueText.IsEmpty())
        {
            errorMsg = SCS900Strings.Err_NotAValidValue;
            return false;
        }

        SetParamValue(WorkflowArgs.TsSetupSettingsArgs.LastSetupHTol, horizontalToleranceControl.ValueText);
        SetParamValue(WorkflowArgs.TsSetupSettingsArgs.LastSetupVTol, verticalToleranceControl.ValueText);
        SetParamValue(WorkflowArgs.TsSetupSettingsArgs.LastSetupAngleTol, angleToleranceControl.ValueText);
        return true;
    }

    protected override bool OnAction()
    {
        // Runs only after validation has stored the values, so the ready flag follows the saved
        // tolerances.
        SetBoolParamValue(WorkflowArgs.TsSetupSettingsArgs.LastToleranceSettingReady, true);
        return true;
    }
}
