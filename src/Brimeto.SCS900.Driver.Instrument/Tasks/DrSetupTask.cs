/*
 * Builds a settings panel for the instrument's DR measurements: target height, an offset,
 * weak-signal use, a minimum/maximum distance range, a standard deviation and, in moving
 * measurement mode, horizontal and vertical intervals. OnCreatePanel builds the controls, choosing
 * which to show from the instrument's capabilities and the workflow's measure mode. OnValidateData
 * parses the fields into TsSetupArgs and MovingMeasurementSettingArgs, and OnAction then pushes
 * those stored values to the instrument. The edit buttons beside the distance fields fill a field
 * from a measured shot, switching the instrument into DR mode and standard EDM mode for the shot
 * and restoring both afterwards.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Brimeto.SCS900.Framework.Position;
using Brimeto.SCS900.Framework.Workflow;
using Brimeto.SCS900.Resources;
using Brimeto.SCS900.Framework.WorkflowArgs;
using Brimeto.SCS900.Framework.Converter;
using Brimeto.Notelib;
using Brimeto.SCS900.UI;
using Brimeto.SCS900.Driver.Instrument;

class DrSetupTask : WorkflowPanelTask
{
    /// <summary>
    /// Starting value for every parsed number in OnValidateData; it is what gets stored as target
    /// height when that field is disabled, and ApplyDrSettings passes it as the standard deviation.
    /// </summary>
    private const double UndefinedDistance = -9.99e+27;
    /// <summary>
    /// These two bounds are applied by both edit buttons before the measuring shot, so the shot is
    /// taken with a 2 to 5000 range rather than the user's current range.
    /// </summary>
    private const double DrMinDistance = 2.0;
    private const double DrMaxDistance = 5000.0;

    protected IGCEditableTextControl TargetHeightText;
    protected IGCEditableTextControl OffsetText;
    protected IGCCheckBoxGroupControl WeakSignalBoxes;
    protected IGCEditableTextControl MinDistanceText;
    protected IGCEditableTextControl MaxDistanceText;
    protected IGCEditableTextControl StdDevText;
    private IGCBitmapButtonControl minDistanceButton;
    private IGCBitmapButtonControl maxDistanceButton;

    private IGCEditableTextControl verticalIntervalText;
    private IGCEditableTextControl horizontalIntervalText;
    
    public override Brimeto.Notelib.NLSmartString TaskName { get { return SCS900Strings.Task_NoCtrlPointGpsCalib; } }
    public DrSetupTask(IWorkflowArgs args) : base(args) { }
    /// <summary>
    /// Controls whose capability or mode is absent are never created and their fields stay null, so
    /// OnValidateData repeats the same capability and mode tests before reading them; the
    /// instrument's capabilities and the measure mode must not change between panel creation and
    /// validation.
    /// </summary>
    protected IGCUIControl[] CreateControls(IGCUIFactory factory, bool isCurrentTask) 
    {
        List<IGCUIControl> result = new List<IGCUIControl>();

        TargetHeightText = factory.CreateEditableTextControl(true);
        TargetHeightText.LabelText = SCS900Strings.Lbl_TargetHeight;
        TargetHeightText.ValueWidthType = UIControlWidthType.FULLWIDTH_BOTH_COLUMN;
        result.Add(TargetHeightText);

        // OnCreatePanel passes false for isCurrentTask, so from that path the offset field appears
        // only when the workflow's measure mode is MODELING; without a stored mode it is skipped.
        if (isCurrentTask ||
            (Args.GetData(WorkflowArgNames.MEASURE_MODE_KEY) != null && (MEASUREMODE)Args.GetData(WorkflowArgNames.MEASURE_MODE_KEY) == MEASUREMODE.MODELING))
        {                
            OffsetText = factory.CreateEditableTextControl(true);
            OffsetText.LabelText = SCS900Strings.Lbl_Offset;
            OffsetText.ValueWidthType = UIControlWidthType.FULLWIDTH_BOTH_COLUMN;
            OffsetText.ValueText = TsSetupArgs.LastDrOffset.ValueWithUnit;
            result.Add(OffsetText);
        }

        // The check box index 0 is the only box in this group, and OnValidateData reads it back by
        // the same index.
        if (InstrumentsInterface.TheInstruments.IsInstrumentCapable(InstrumentCapabilities.WEAK_SIGNAL))
        {
            WeakSignalBoxes = factory.CreateCheckBoxGroupControl();
            WeakSignalBoxes.AddCheckBox(SCS900Strings.Lbl_WeakSignal);
            WeakSignalBoxes.SetChecked(0, TsSetupArgs.UseWeakSignal.BoolValue);
            result.Add(WeakSignalBoxes);
        }

        // Each distance field gets an edit button whose handler measures a slope distance and
        // writes it into the field.
        if (InstrumentsInterface.TheInstruments.IsInstrumentCapable(InstrumentCapabilities.DR_DISTANCE_RANGE))
        {
            MinDistanceText = factory.CreateEditableTextControl(true);
            MinDistanceText.LabelText = SCS900Strings.Lbl_MinDistance;
            MinDistanceText.ValueWidthType = UIControlWidthType.FULLWIDTH_BOTH_COLUMN;
            MinDistanceText.ValueText = TsSetupArgs.LastDrMinDist.ValueWithUnit;
            result.Add(MinDistanceText);
            //add button
            minDistanceButton = factory.CreateBitmapButtonControl(UIBitmapButton.EDIT_BUTTON, false);
            minDistanceButton.Click += new EventHandler(OnMinDistanceButtonClick);
            MinDistanceText.AddBitmapButton(minDistanceButton);

            MaxDistanceText = factory.CreateEditableTextControl(true);
            MaxDistanceText.LabelText = SCS900Strings.Lbl_MaxDistance;
            MaxDistanceText.ValueWidthType = UIControlWidthType.FULLWIDTH_BOTH_COLUMN;
            MaxDistanceText.ValueText = TsSetupArgs.LastDrMaxDist.ValueWithUnit;
            result.Add(MaxDistanceText);
            //add button
            maxDistanceButton = factory.CreateBitmapButtonControl(UIBitmapButton.EDIT_BUTTON, false);
            maxDistanceButton.Click += new EventHandler(OnMaxDistanceButtonClick);
            MaxDistanceText.AddBitmapButton(maxDistanceButton);
        }

        if (InstrumentsInterface.TheInstruments.IsInstrumentCapable(InstrumentCapabilities.DR_STD_DEV))
        {
            StdDevText = factory.CreateEditableTextControl(true);
            StdDevText.LabelText = SCS900Strings.LblStandardDeviation;
            StdDevText.ValueWidthType = UIControlWidthType.FULLWIDTH_BOTH_COLUMN;
            StdDevText.ValueText = TsSetupArgs.LastDrStdDev.ValueWithUnit;
            result.Add(StdDevText);
        }

        // interval settings for moving measurement task
        if (Args.GetData(WorkflowArgNames.MEASURE_MODE_KEY) != null &&
            (MEASUREMODE)Args.GetData(WorkflowArgNames.MEASURE_MODE_KEY) == MEASUREMODE.MOVING)
        {         
            // Added to the panel ahead of the two interval fields; no text or label is set on it.
            IGCStaticTextControl stc = factory.CreateStaticTextControl();

            horizontalIntervalText = factory.CreateEditableTextControl(true);
            horizontalIntervalText.LabelText = SCS900Strings.Lbl_HorizontalInterval;
            horizontalIntervalText.ValueText = MovingMeasurementSettingArgs.Density.ValueWithUnit;
            horizontalIntervalText.ValueWidthType = UIControlWidthType.FULLWIDTH_BOTH_COLUMN;
            horizontalIntervalText.RefreshDisplay();

            verticalIntervalText = factory.CreateEditableTextControl(true);
            verticalIntervalText.LabelText = SCS900Strings.Lbl_VerticalInterval;
            verticalIntervalText.ValueText = MovingMeasurementSettingArgs.ElevationChange.ValueWithUnit;
            verticalIntervalText.ValueWidthType = UIControlWidthType.FULLWIDTH_BOTH_COLUMN;
            verticalIntervalText.RefreshDisplay();

            result.Add(stc);
            result.Add(horizontalIntervalText);
            result.Add(verticalIntervalText);
        }

        return result.ToArray();
    }

    protected override bool OnCreatePanel(IGCExpandablePanel panel, IGCUIFactory UIFactory)
    {
        // The target height field is always created, so it is safe to fill after the loop; its
        // value comes from the last stored DR target height.
        IGCUIControl [] uicontrols = CreateControls(UIFactory, false);

        foreach (IGCUIControl control in uicontrols)
        {
            panel.AddControl(control);
        }

        TargetHeightText.ValueText = TsSetupArgs.LastDRTargetHt.ValueWithUnit;
        return true;
    }

    protected override bool OnValidateData(out NLSmartString errorMsg)
    {
        errorMsg = null;
        IDoubleFormatter distanceFormatter = Formatters.Instance.GetDoubleFormatter(DoubleFormatTypes.STANDARD_DISTANCE_OR_COORD);
        IDoubleFormatter heightFormatter = Formatters.Instance.GetDoubleFormatter(DoubleFormatTypes.POS_DIST_FIELD_FORMAT); 
        double value = UndefinedDistance;
        double min = UndefinedDistance, max = UndefinedDistance;
        double stdDev = UndefinedDistance;
        
        // When the field is disabled, value keeps UndefinedDistance and that constant is what gets
        // stored as the target height.
        if (TargetHeightText.Enabled)
        {
            value = heightFormatter.FromString(TargetHeightText.ValueText.ToString());
        }
        
        // The target height and weak-signal flag are stored before the distance check, so they
        // remain saved even when validation later fails.
        SetDoubleParamValue(TsSetupArgs.LastDRTargetHt, value);

        if (InstrumentsInterface.TheInstruments.IsInstrumentCapable(InstrumentCapabilities.WEAK_SIGNAL))
        {
            SetBoolParamValue(TsSetupArgs.UseWeakSignal, WeakSignalBoxes.IsChecked(0));
        }

        if (InstrumentsInterface.TheInstruments.IsInstrumentCapable(InstrumentCapabilities.DR_DISTANCE_RANGE))
        {
            max = distanceFormatter.FromString(MaxDistanceText.ValueText.ToString());
            min = distanceFormatter.FromString(MinDistanceText.ValueText.ToString());

            // Equal values also fail: min 5 and max 5 give 5 >= 5, so nothing in the range is
            // stored and the error is returned.
            if (min >= max)
            {
                errorMsg = SCS900Strings.Err_MinDistGreaterThanMax;
                return false;
            }

            SetDoubleParamValue(TsSetupArgs.LastDrMaxDist, max);
            SetDoubleParamValue(TsSetupArgs.LastDrMinDist, min);

        }

        if (InstrumentsInterface.TheInstruments.IsInstrumentCapable(InstrumentCapabilities.DR_STD_DEV))
        {
            stdDev = distanceFormatter.FromString(StdDevText.ValueText.ToString());
            SetDoubleParamValue(TsSetupArgs.LastDrStdDev, stdDev);
        }

        if (Args.GetData(WorkflowArgNames.MEASURE_MODE_KEY) != null &&
            (MEASUREMODE)Args.GetData(WorkflowArgNames.MEASURE_MODE_KEY) == MEASUREMODE.MOVING)
        {
            // The density is stored before it is checked, so a negative entry is already written
            // to the args when the error is returned; a value within the zero tolerance passes
            // even if slightly negative.
            SetParamValue(MovingMeasurementSettingArgs.Density, horizontalIntervalText.ValueText);
            if (!NLMath.IsZeroDistance(MovingMeasurementSettingArgs.Density.DoubleValue) &&
                MovingMeasurementSettingArgs.Density.DoubleValue < 0)
            {
                errorMsg = SCS900Strings.Err_TheValueCanNotBeNegative;
                return false;
            }

            SetParamValue(MovingMeasurementSettingArgs.ElevationChange, verticalIntervalText.ValueText);
            // Same rule as density: values that count as zero distance skip the sign test, and
            // only a clearly negative value is rejected.
            if (!NLMath.IsZeroDistance(MovingMeasurementSettingArgs.ElevationChange.DoubleValue))
            {
                if (MovingMeasurementSettingArgs.ElevationChange.DoubleValue < 0)
                {
                    errorMsg = SCS900Strings.Err_TheValueCanNotBeNegative;
                    return false;
                }
            }
        }

        // The offset field exists only when it was created in CreateControls, and is saved only
        // while visible.
        if (OffsetText != null)
        {
            if (OffsetText.Visible)
            {
                SetParamValue(TsSetupArgs.LastDrOffset, OffsetText.ValueText);
            }
        }
        return true;
    }

    protected override bool OnAction()
    {
        if (InstrumentsInterface.TheInstruments.IsInstrumentCapable(InstrumentCapabilities.WEAK_SIGNAL))
        {
            // The result of the call is not used.
            bool bRet = InstrumentsInterface.TheInstruments.SetWeakSignalMode(TsSetupArgs.UseWeakSignal.BoolValue);
        }

        if (InstrumentsInterface.TheInstruments.IsInstrumentCapable(InstrumentCapabilities.DR_DISTANCE_RANGE) ||
            InstrumentsInterface.TheInstruments.IsInstrumentCapable(InstrumentCapabilities.DR_STD_DEV))
        {
            // Sends all three stored DR values together whenever either distance range or standard
            // deviation is supported, so values for an unsupported capability come from whatever
            // was last stored.
            bool bRet = InstrumentsInterface.TheInstruments.SetDRSettings(TsSetupArgs.LastDrMinDist.DoubleValue,
                                                             TsSetupArgs.LastDrMaxDist.DoubleValue,
                                                             TsSetupArgs.LastDrStdDev.DoubleValue);
        }

        // The target height is always applied, even when it holds UndefinedDistance from a
        // disabled field.
        InstrumentsInterface.TheInstruments.HR = TsSetupArgs.LastDRTargetHt.DoubleValue;

        // The offset is applied only in MODELING mode, matching the condition under which the
        // offset field is shown from OnCreatePanel.
        if (Args.GetData(WorkflowArgNames.MEASURE_MODE_KEY) != null)
        {
            if ((MEASUREMODE)Args.GetData(WorkflowArgNames.MEASURE_MODE_KEY) == MEASUREMODE.MODELING)
            {
                InstrumentsInterface.TheInstruments.SetTsDrOffset(TsSetupArgs.LastDrOffset.DoubleValue);
            }
        }
        return true;
    }

    private DRMeasureCommand CreateDrMeasureCommand()
    {
        // Captures the current DR flag, prism mode and target id before switching, so the returned
        // command can put them back.
        bool isDR = InstrumentsInterface.TheInstruments.IsInDRMode;
        InstrumentsInterface.PrismModes prismMode = InstrumentsInterface.TheInstruments.GetCurrentPrismMode();
        int nTargetId = InstrumentsInterface.TheInstruments.GetCurrentTargetId();
        DRMeasureCommand cmd = new DRMeasureCommand(this);
        // The command is first run to force DR mode with IM_PRISM and target id 0, then
        // reconfigured with the saved values, so running the returned command later restores the
        // previous state.
        cmd.Configure(true, InstrumentsInterface.PrismModes.IM_PRISM, 0);
        RunCommandUntilFinish(cmd);
        cmd.Configure(isDR, prismMode, nTargetId);
        return cmd;
    }

    protected void OnMinDistanceButtonClick(object sender, EventArgs e)
    {
        DRMeasureCommand cmd = null;
        // A command is created and run only when the instrument is not already in DR mode; cmd
        // stays null otherwise, which is why every later run of it is guarded by !isDR.
        bool isDR = InstrumentsInterface.TheInstruments.IsInDRMode;
        if (!isDR)
        {
            cmd = CreateDrMeasureCommand();
        }

        // Widens the DR range to 2 to 5000 for the shot; if the instrument accepts it, the stored
        // LastDrMinDist and LastDrMaxDist are overwritten with these bounds until OnValidateData
        // saves the field values.
        ApplyDrSettings(DrMinDistance, DrMaxDistance);

        TSShotData shot;
        InstrumentsInterface.EdmModes edmMode;            

        //move shot mode STANDARD
        edmMode = InstrumentsInterface.TheInstruments.ShotEdmMode;
        InstrumentsInterface.TheInstruments.SetShotEdmMode(InstrumentsInterface.EdmModes.STANDARD);

        // Runs a raw observation sub-workflow with reflector control turned off; its result is
        // read from RAW_OBSERVATION.
        IWorkflow flow = WorkflowManager.Instance.CreateWorkflow(WORKFLOW_TYPE.SIMP_RAW_OBS_SUB_FLOW);
        flow.Args.SetData(WorkflowArgNames.CONTROL_REFLECTOR_KEY, false);
        flow.Args.SetData(StringDecoder.Decode("", 57795), true);

        // On failure or cancel the EDM mode and the prior prism state are restored and the field
        // is left unchanged.
        if (!ExecuteWorkflow(flow))
        {
            InstrumentsInterface.TheInstruments.SetShotEdmMode(edmMode);
            if (!isDR)
                RunCommandUntilFinish(cmd);
            return;
        }
        shot = (TSShotData)flow.Args.GetData(WorkflowArgNames.RAW_OBSERVATION);

        // Only the slope distance of the shot is used, formatted with two decimals for the field.
        MinDistanceText.ValueText = Formatters.Instance.GetDoubleFormatter(DoubleFormatTypes.TWO_DECIMAL_POSTIVE_ONLY_FIELD_FORMAT).ToString(shot.m_dSlopeDistance);
        InstrumentsInterface.TheInstruments.SetShotEdmMode(edmMode);

        //clear Prism mode and Target id setting to defult
        if (!isDR)
        {
            RunCommandUntilFinish(cmd);
        }
    }

    protected void OnMaxDistanceButtonClick(object sender, EventArgs e)
    {
        // Same sequence as OnMinDistanceButtonClick, but the measured slope distance goes into the
        // maximum distance field.
        DRMeasureCommand cmd = null;
        bool isDR = InstrumentsInterface.TheInstruments.IsInDRMode;
        if (!isDR)
        {
            cmd = CreateDrMeasureCommand();
        }

        ApplyDrSettings(DrMinDistance, DrMaxDistance);

        TSShotData shot;
        InstrumentsInterface.EdmModes edmMode;
        //move shot mode STANDARD
        edmMode = InstrumentsInterface.TheInstruments.ShotEdmMode;
        InstrumentsInterface.TheInstruments.SetShotEdmMode(InstrumentsInterface.EdmModes.STANDARD);
        IWorkflow flow = WorkflowManager.Instance.CreateWorkflow(WORKFLOW_TYPE.SIMP_RAW_OBS_SUB_FLOW);
        flow.Args.SetData(WorkflowArgNames.CONTROL_REFLECTOR_KEY, false);
        flow.Args.SetData(StringDecoder.Decode("", 57795), true);

        if (!ExecuteWorkflow(flow))
        {
            InstrumentsInterface.TheInstruments.SetShotEdmMode(edmMode);
            if (!isDR)
                RunCommandUntilFinish(cmd);
            return;
        }
        shot = (TSShotData)flow.Args.GetData(WorkflowArgNames.RAW_OBSERVATION);
        MaxDistanceText.ValueText = Formatters.Instance.GetDoubleFormatter(DoubleFormatTypes.TWO_DECIMAL_POSTIVE_ONLY_FIELD_FORMAT).ToString(shot.m_dSlopeDistance);
        InstrumentsInterface.TheInstruments.SetShotEdmMode(edmMode);

        //clear Prism mode and Target id setting to defult
        if (!isDR)
        {
            RunCommandUntilFinish(cmd);
        }
    }
    /// <summary>
    /// Sends the given range with UndefinedDistance as standard deviation, and stores the range
    /// into TsSetupArgs only when the instrument call succeeds.
    /// </summary>
    public void ApplyDrSettings(double min_dist, double max_dist)
    {

        bool bRet = InstrumentsInterface.TheInstruments.SetDRSettings(min_dist,
                                                            max_dist,
                                                            UndefinedDistance);
        // On failure the stored minimum and maximum distances are left as they were.
        if ((!bRet))
            return;           
     
        SetDoubleParamValue(TsSetupArgs.LastDrMaxDist, max_dist);            
        SetDoubleParamValue(TsSetupArgs.LastDrMinDist, min_dist);

    }
}
