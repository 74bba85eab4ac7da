/*
 * A workflow panel sets up a total station on a point with no known control point, from a typed
 * northing, easting and elevation plus a point name, code, instrument height and a yes/no choice
 * to save the spot as a control point. OnCreatePanel prefills the controls from the last values
 * held in TsNoCtrlPtSetupArgs. OnValidateData checks the entries and writes them back into those
 * same args. OnAction reads only the args, so it works with whatever was last stored there: it
 * places the station and a virtual backsight, writes station records, copies the setup into
 * TsSetupArgs, sends it to the instrument with retries and builds a report group. Two bitmap
 * buttons run sub-workflows that overwrite the elevation or instrument height field.
 */
using System;
using System.Windows.Forms;
using Brimeto.SCS900;
using Brimeto.Notelib;
using Brimeto.SCS900.Resources;
using Brimeto.SCS900.UI;
using Brimeto.SCS900.Framework.Workflow;
using Brimeto.SCS900.Framework.WorkflowArgs;
using Brimeto.SCS900.Framework.Position;
using Brimeto.SCS900.Framework.Data;
using Brimeto.SCS900.Driver.Instrument;
using Brimeto.SCS900.Framework.Converter;

/// <summary>
/// eCoordinate enter at total station panel
/// </summary>
internal class NoControlPointSetupPanel : WorkflowPanelTask
{
    private IGCEditableTextControl                  m_editableControlNorthingValue  = null;
    private IGCEditableTextControl                  m_editableControlEastingValue   = null;
    private IGCEditableTextControl                  m_editableControlElevationValue = null;
    private IGCEditableTextControl                  m_editableControlStationNameValue   = null;
    private IGCEditableTextControl                  m_editableControlStationCodeValue   = null;
    /// <summary>
    /// Info line shown at the top of the panel, above the coordinate fields.
    /// </summary>
    private IGCStaticTextControl                    m_staticText                    = null;
    private IGCEditableTextControl                  m_editableControlInstrumentHeightValue = null;
    private IGCComboBoxControl                      m_comboboxSaveAsControlPtValue      = null;
    /// <summary>
    /// Open button attached to the instrument height field; its click runs the benchmark height
    /// workflow and refills that field.
    /// </summary>
    private IGCBitmapButtonControl                  m_benchmarkButton                   = null;
    /// <summary>
    /// Details button attached to the elevation field; its click runs MeasureInstrumentHeight,
    /// which overwrites both the elevation and the instrument height fields.
    /// </summary>
    private IGCBitmapButtonControl                  m_TSHeightSetupButton               = null;

    public override NLSmartString TaskName
    {
        get { return SCS900Strings.Workflow_Ts_Setup_NoData; }
    }

    public NoControlPointSetupPanel(IWorkflowArgs args)
        : base(args)
    {
    }

    /// <summary>
    /// Builds the controls and adds them in display order: info text, the two plan coordinates,
    /// elevation, name, code, instrument height, then the save choice. Each field is prefilled from
    /// TsNoCtrlPtSetupArgs, so reopening the panel shows the last stored setup. Always returns
    /// true.
    /// </summary>
    protected override bool OnCreatePanel(IGCExpandablePanel panel, IGCUIFactory UIFactory)
    {
        m_staticText = UIFactory.CreateStaticTextControl();
        m_staticText.StaticText = SCS900Strings.Info_Ts_AimToNorth;
        panel.AddControl(m_staticText);
        m_editableControlNorthingValue = UIFactory.CreateEditableTextControl(true);
        m_editableControlNorthingValue.LabelText = SCS900Strings.Lbl_Northing;
        m_editableControlNorthingValue.ValueWidthType = UIControlWidthType.Narrow;
        // Numeric fields show the stored value with its unit, while the name and code fields
        // further down use the raw Value.
        m_editableControlNorthingValue.ValueText = TsNoCtrlPtSetupArgs.LastStationNorthing.ValueWithUnit;

        m_editableControlEastingValue = UIFactory.CreateEditableTextControl(true);
        m_editableControlEastingValue.LabelText = SCS900Strings.Lbl_Easting;
        m_editableControlEastingValue.ValueWidthType = UIControlWidthType.Narrow;
        m_editableControlEastingValue.ValueText = TsNoCtrlPtSetupArgs.LastStationEasting.ValueWithUnit;

        m_editableControlElevationValue = UIFactory.CreateEditableTextControl(true);//elevation required
        m_editableControlElevationValue.LabelText = SCS900Strings.Lbl_Elevation;
        m_editableControlElevationValue.ValueWidthType = UIControlWidthType.Narrow;
        m_editableControlElevationValue.ValueText = TsNoCtrlPtSetupArgs.LastStationElev.ValueWithUnit;
        m_TSHeightSetupButton = UIFactory.CreateBitmapButtonControl(UIBitmapButton.Details);
        m_editableControlElevationValue.AddBitmapButton(m_TSHeightSetupButton);
        m_TSHeightSetupButton.Click += new EventHandler(m_TSHeightSetupButton_Click);

        // A NORTHEAST order lists northing before easting; any other order value lists easting
        // first. The report in OnAction follows the same rule.
        if (OpenWOWorkflowArgs.CoordinateOrder.IntValue == (int)COORDINATE_ORDER_TYPE.NORTHEAST)
        {
            panel.AddControl(m_editableControlNorthingValue);
            panel.AddControl(m_editableControlEastingValue);
        }
        else
        {
            panel.AddControl(m_editableControlEastingValue);
            panel.AddControl(m_editableControlNorthingValue);
        }

        panel.AddControl(m_editableControlElevationValue);

        m_editableControlStationNameValue = UIFactory.CreateEditableTextControl();
        m_editableControlStationNameValue.LabelText = SCS900Strings.Lbl_PointName;
        m_editableControlStationNameValue.ValueWidthType = UIControlWidthType.Narrow;
        m_editableControlStationNameValue.ValueText = TsNoCtrlPtSetupArgs.LastStationName.Value;

        m_editableControlStationCodeValue = UIFactory.CreateEditableTextControl();
        m_editableControlStationCodeValue.LabelText = SCS900Strings.Lbl_PointCode;
        m_editableControlStationCodeValue.ValueWidthType = UIControlWidthType.Narrow;
        m_editableControlStationCodeValue.ValueText = TsNoCtrlPtSetupArgs.LastStationCode.Value;

        panel.AddControl(m_editableControlStationNameValue);
        panel.AddControl(m_editableControlStationCodeValue);

        m_editableControlInstrumentHeightValue = UIFactory.CreateEditableTextControl(true);
        m_editableControlInstrumentHeightValue.ValueWidthType = UIControlWidthType.Narrow;
        m_editableControlInstrumentHeightValue.LabelText = SCS900Strings.Lbl_InstrumentHeight;
        m_editableControlInstrumentHeightValue.ValueText = TsNoCtrlPtSetupArgs.LastInstrumentHeight.ValueWithUnit;//prefiled with last setup value

        m_benchmarkButton = UIFactory.CreateBitmapButtonControl(UIBitmapButton.Open, false);
        m_benchmarkButton.Click += new EventHandler(m_benchmarkButton_Click);
        m_editableControlInstrumentHeightValue.AddBitmapButton(m_benchmarkButton);
        panel.AddControl(m_editableControlInstrumentHeightValue);

        // The combo holds exactly two items, Yes and No. OnValidateData treats any selection other
        // than Yes as false.
        m_comboboxSaveAsControlPtValue = UIFactory.CreateComboBoxControl();
        m_comboboxSaveAsControlPtValue.LabelText = SCS900Strings.Lbl_SaveAsControlPoint;
        m_comboboxSaveAsControlPtValue.WidthType = UIControlWidthType.Wide;
        m_comboboxSaveAsControlPtValue.AddItem(SCS900Strings.Value_Yes);
        m_comboboxSaveAsControlPtValue.AddItem(SCS900Strings.Value_No);

        // Preselects the item that matches the stored flag, so an untouched combo keeps the
        // previous choice.
        if (TsNoCtrlPtSetupArgs.SaveLocationAsControlPt.BoolValue == true)
        {
            m_comboboxSaveAsControlPtValue.SelectedItem = SCS900Strings.Value_Yes;
        }
        else
            m_comboboxSaveAsControlPtValue.SelectedItem = SCS900Strings.Value_No;

        panel.AddControl(m_comboboxSaveAsControlPtValue);

        return true;
    }

    /// <summary>
    /// Checks run in a fixed order and stop at the first failure, with errorMsg left null on
    /// success. Because the coordinates are stored before the name is checked, a rejected or empty
    /// name still leaves the new northing, easting and elevation in the args.
    /// </summary>
    protected override bool OnValidateData(out NLSmartString errorMsg)
    {
        errorMsg = null;

        // If any one of the three coordinate fields is empty, the step fails before anything is
        // stored.
        if (m_editableControlNorthingValue.ValueText.IsEmpty() || m_editableControlEastingValue.ValueText.IsEmpty() || m_editableControlElevationValue.ValueText.IsEmpty())
        {
            errorMsg = SCS900Strings.Err_NotAValidValue;
            return false;
        }

        SetParamValue(TsNoCtrlPtSetupArgs.LastStationNorthing, m_editableControlNorthingValue.ValueText);
        SetParamValue(TsNoCtrlPtSetupArgs.LastStationElev,     m_editableControlElevationValue.ValueText);
        SetParamValue(TsNoCtrlPtSetupArgs.LastStationEasting,  m_editableControlEastingValue.ValueText);

        if (m_editableControlStationNameValue.ValueText.IsEmpty())
        {
            errorMsg = SCS900Strings.Err_NotAValidValue;
            return false;
        }

        // The name must pass the instrument's own point-name rules. The error text comes from the
        // instrument interface rather than from a fixed string.
        if (!InstrumentsInterface.TheInstruments.IsValidPointName(m_editableControlStationNameValue.ValueText.ToString(), false))
        {
            errorMsg = InstrumentsInterface.TheInstruments.InvalidNameMsg(SCS900Strings.Substring_Point);
            return false;
        }
        else
        {
            SetParamValue(TsNoCtrlPtSetupArgs.LastStationName, m_editableControlStationNameValue.ValueText);
        }

        // Code and instrument height are stored without an emptiness check, unlike the coordinates
        // and the name.
        SetParamValue(TsNoCtrlPtSetupArgs.LastStationCode, m_editableControlStationCodeValue.ValueText);
        SetParamValue(TsNoCtrlPtSetupArgs.LastInstrumentHeight, m_editableControlInstrumentHeightValue.ValueText);

        if (m_comboboxSaveAsControlPtValue.SelectedItem == SCS900Strings.Value_Yes)
        {
            SetBoolParamValue(TsNoCtrlPtSetupArgs.SaveLocationAsControlPt, true);
        }
        else
        {
            SetBoolParamValue(TsNoCtrlPtSetupArgs.SaveLocationAsControlPt, false);
        }

        return true;
    }

    /// <summary>
    /// Stores the typed instrument height and runs the scale factor workflow. If that workflow
    /// completes, the returned value is written into the elevation field and the height field is
    /// refilled from TsSetupArgs.MeasureBenchmarkHI. If storing the height throws, an
    /// invalid-number error is shown and nothing else happens.
    /// </summary>
    protected void MeasureInstrumentHeight()
    {
        try
        {
            SetParamValue(TsNoCtrlPtSetupArgs.LastInstrumentHeight, m_editableControlInstrumentHeightValue.ValueText);
        }
        catch (Exception ex)
        {
            ShowErrorMessage(SCS900Strings.Err_InvalidNumber);
            return;
        }
       
        InstrumentsInterface instruments = InstrumentsInterface.TheInstruments;

        // The instrument's height is updated before the sub-workflow runs. A cancelled or failed
        // workflow therefore leaves the new height on the instrument but the fields unchanged.
        instruments.InstrumentHeight = TsNoCtrlPtSetupArgs.LastInstrumentHeight.DoubleValue;
        IWorkflow workflow = WorkflowManager.Instance.CreateWorkflow(WORKFLOW_TYPE.TS_SCALE_FACTOR);

        if (!ExecuteWorkflow(workflow))
            return;

        // The result is read from the workflow's data under the Cmd_Ts_SetScaleFactor key and
        // unboxed as a double. It is formatted with the vertical display format and units before
        // it replaces the elevation text.
        double newUsedHI = (double)workflow.Args.GetData(SCS900Strings.Cmd_Ts_SetScaleFactor);
        IDoubleFormatter doubleEditor = Formatters.Instance.GetDoubleFormatter(DoubleFormatTypes.MeasDisplayFormatVertical);

        m_editableControlElevationValue.ValueText = doubleEditor.ToString(newUsedHI, true, true);
        m_editableControlInstrumentHeightValue.ValueText = TsSetupArgs.MeasureBenchmarkHI.ValueWithUnit;
    }
   
    /// <summary>
    /// Resets the instrument's station data, then defines a station at the stored coordinates and a
    /// backsight 100 units away on the northing axis. It writes the station record, optionally adds
    /// a control point and mirrors everything into TsSetupArgs. It then sends the setup to the
    /// instrument and publishes a report group. Returns false only when the control point cannot be
    /// created.
    /// </summary>
    protected override bool OnAction()
    {
        InstrumentsInterface theInstrument = InstrumentsInterface.TheInstruments;           

        theInstrument.ResetStationData();

        // NLLocation takes easting, northing, elevation as x, y, z; later lines rely on this when
        // copying x to LastStationE and y to LastStationN.
        NLLocation StationLocation = new NLLocation(TsNoCtrlPtSetupArgs.LastStationEasting.DoubleValue, TsNoCtrlPtSetupArgs.LastStationNorthing.DoubleValue, TsNoCtrlPtSetupArgs.LastStationElev.DoubleValue);//has elev
        NLLocation BacksightLocation;
        // The backsight keeps the station's easting and elevation and shifts only the northing.
        // For example, a station at N 5000 gives a backsight at N 4900 when GridCoord is 2 or 4,
        // and at N 5100 for any other value.
        if (OpenWOWorkflowArgs.GridCoord.IntValue == 2 || OpenWOWorkflowArgs.GridCoord.IntValue == 4)
        {
            BacksightLocation = new NLLocation(TsNoCtrlPtSetupArgs.LastStationEasting.DoubleValue, TsNoCtrlPtSetupArgs.LastStationNorthing.DoubleValue - 100, TsNoCtrlPtSetupArgs.LastStationElev.DoubleValue);
        }
        else
        {
            BacksightLocation = new NLLocation(TsNoCtrlPtSetupArgs.LastStationEasting.DoubleValue, TsNoCtrlPtSetupArgs.LastStationNorthing.DoubleValue + 100, TsNoCtrlPtSetupArgs.LastStationElev.DoubleValue);
        }

        // Instrument height is set before the station and backsight are passed to the instrument.
        InstrumentsInterface.TheInstruments.InstrumentHeight = TsNoCtrlPtSetupArgs.LastInstrumentHeight.DoubleValue;
        
        theInstrument.SetStationAndBacksight(StationLocation, BacksightLocation,
            TsNoCtrlPtSetupArgs.LastStationName.StringValue, SCS900Strings.Ref_Virtual_Pt_Name);

        InstrumentsInterface.TheInstruments.SetHAToBacksight(InstrumentsInterface.TheInstruments.CurrentStation, NLConstants.NL_MISSING_DOUBLE, true);
        InstrumentsInterface.TheInstruments.GenerateTsScaleFactorFromProjection(StationLocation);
        // The shot data carries only the current UTC time, since no measurement is taken for this
        // kind of setup.
        TSShotData shotData = new TSShotData();
        shotData.m_shotTimeInUTC = DateTime.UtcNow;
        TsDeviceData deviceData = new TsDeviceData(shotData);
        InstrumentsInterface.TheInstruments.SetAtStationData(jobPointRecType.Station, jobPointSubType.NoTSTestSetup,
           TsNoCtrlPtSetupArgs.LastStationName.StringValue, TsNoCtrlPtSetupArgs.LastStationCode.StringValue, StationLocation, deviceData);
        InstrumentsInterface.TheInstruments.WriteStationDataRecord(false, false);

        // This runs after the station record is written. If creating the control point fails, the
        // method returns false with that record already in place and without updating TsSetupArgs
        // or reporting.
        if (TsNoCtrlPtSetupArgs.SaveLocationAsControlPt.BoolValue)
        {
            IGCPoint controlPoint;
            controlPoint = InstrumentsInterface.m_theShapeObjectDB.AppendControlPoint(StationLocation, TsNoCtrlPtSetupArgs.LastStationName.StringValue,
                TsNoCtrlPtSetupArgs.LastStationCode.StringValue);
            if (controlPoint == null)
            {
                ShowErrorMessage(SCS900Strings.Err_FailedToCreatePt);
                return false;
            }
        }

        // The setup is copied into the general TsSetupArgs. The reference point is recorded under
        // the virtual point name with the computed backsight coordinates.
        SetParamValue(TsSetupArgs.LastStationPt, TsNoCtrlPtSetupArgs.LastStationName.Value);
        SetParamValue(TsSetupArgs.LastStationPtCode, TsNoCtrlPtSetupArgs.LastStationCode.Value);
        SetDoubleParamValue(TsSetupArgs.LastStationE, StationLocation.x);
        SetDoubleParamValue(TsSetupArgs.LastStationN, StationLocation.y);
        SetDoubleParamValue(TsSetupArgs.LastStationZ, StationLocation.z);
        SetParamValue(TsSetupArgs.LastRefPt, NLSmartString.FromFixedText( SCS900Strings.Ref_Virtual_Pt_Name));
        SetDoubleParamValue(TsSetupArgs.LastReferenceE, BacksightLocation.x);
        SetDoubleParamValue(TsSetupArgs.LastReferenceN, BacksightLocation.y);
        SetDoubleParamValue(TsSetupArgs.LastReferenceZ, BacksightLocation.z);
        SetDoubleParamValue(TsSetupArgs.LastHI,
            TsNoCtrlPtSetupArgs.LastInstrumentHeight.DoubleValue );
        SetParamValue(TsSetupArgs.LastSetupTsSerialNumber, NLSmartString.FromFixedText(InstrumentsInterface.TheInstruments.GetInstrumentSerialNumber()));
        SetParamValue(TsSetupArgs.LastSetupSiteName, OpenWOWorkflowArgs.SelectedSite.Value);

        // Each attempt builds a new send command and runs it to completion. Success sets result
        // and ends the loop; otherwise another attempt is made only while the command reports
        // Retry. If every attempt fails, result stays false.
        bool result = false;
        bool retry;

        do
        {
            SendScratchpadDataCommand sendTsInfoCommand = new SendScratchpadDataCommand(this);
            RunCommandUntilFinish(sendTsInfoCommand);

            if (sendTsInfoCommand.IsSuccess)
            {
                result = true;
                break;
            }

            retry = sendTsInfoCommand.Retry;
        }
        while (retry);

        // The report lists the station name, then precision rows set to the missing-value marker,
        // then the instrument type, coordinates, height and scale factor.
        ReportGroupItem groupItem = new ReportGroupItem();

        groupItem.AddItem(SCS900Strings.Lbl_InstrumentPt, TsNoCtrlPtSetupArgs.LastStationName.Value);
        groupItem.AddItem(SCS900Strings.Log_Precision_Horz, NLConstants.NL_MISSING_SMARTSTRING);
        groupItem.AddItem(SCS900Strings.Log_Precision_HA, NLConstants.NL_MISSING_SMARTSTRING);
        groupItem.AddItem(SCS900Strings.Log_Precision_Dx, NLConstants.NL_MISSING_SMARTSTRING);
        groupItem.AddItem(SCS900Strings.Log_Precision_Dy, NLConstants.NL_MISSING_SMARTSTRING);
        groupItem.AddItem(SCS900Strings.Log_Precision_Dz, NLConstants.NL_MISSING_SMARTSTRING);
        groupItem.AddItem(SCS900Strings.Log_InstrumentType, NLSmartString.FromFixedText(InstrumentsInterface.TheInstruments.GetInstrumentName()));
        if (OpenWOWorkflowArgs.CoordinateOrder.IntValue == (int)COORDINATE_ORDER_TYPE.NORTHEAST)
        {
            groupItem.AddItem(SCS900Strings.Lbl_Northing, Formatters.Instance.GetDoubleFormatter(DoubleFormatTypes.MeasDisplayFormatNorthing).ToString(StationLocation.y, false, true));
            groupItem.AddItem(SCS900Strings.Lbl_Easting, Formatters.Instance.GetDoubleFormatter(DoubleFormatTypes.MeasDisplayFormatEasting).ToString(StationLocation.x, false, true));

        }
        else
        {
            groupItem.AddItem(SCS900Strings.Lbl_Easting, Formatters.Instance.GetDoubleFormatter(DoubleFormatTypes.MeasDisplayFormatEasting).ToString(StationLocation.x, false, true));
            groupItem.AddItem(SCS900Strings.Lbl_Northing, Formatters.Instance.GetDoubleFormatter(DoubleFormatTypes.MeasDisplayFormatNorthing).ToString(StationLocation.y, false, true));
        }
        groupItem.AddItem(SCS900Strings.Lbl_Elevation, Formatters.Instance.GetDoubleFormatter(DoubleFormatTypes.MeasDisplayFormatVertical).ToString(StationLocation.z, false, true));
        // The height reported here is read back from the instrument interface, not from the args.
        groupItem.AddItem(SCS900Strings.Lbl_InstrumentVerticalHeight, Formatters.Instance.GetDoubleFormatter(DoubleFormatTypes.MeasDisplayFormatVertical).ToString(InstrumentsInterface.TheInstruments.InstrumentHeight, false, true));
       
        // The same scale factor value is shown under a computed label when ApplyScaleFactor is
        // false and under an entered label when it is true.
        if (AtmosphericCorrectionsArgs.ApplyScaleFactor.BoolValue == false)
        {
            groupItem.AddItem(SCS900Strings.Lbl_ScaleFactorComputed, Formatters.Instance.GetDoubleFormatter(DoubleFormatTypes.DoubleDefaultEditFormat).ToString(InstrumentsInterface.TheInstruments.GetScaleFactor(),false,false,6));
        }
        else
        {
            groupItem.AddItem(SCS900Strings.Lbl_ScaleFactorEntered, Formatters.Instance.GetDoubleFormatter(DoubleFormatTypes.DoubleDefaultEditFormat).ToString(InstrumentsInterface.TheInstruments.GetScaleFactor(),false,false,6));
        }

        // The write-to-instrument row is added only when no send attempt succeeded.
        if (!result)
        {
            groupItem.AddItem(SCS900Strings.Lbl_WriteToInstrument, SCS900Strings.Btn_No);
        }

        // The report group is handed on through the workflow args under the global setup group
        // key.
        Args.SetData(SCS900Strings.Pcl_Report_GroupSetup_Global, groupItem);

        // This runs and the method returns true even when sending to the instrument failed.
        InstrumentsInterface.TheInstruments.SendInvalidData();
        return true;
    }
    /// <summary>
    /// Needs a non-empty elevation, which is stored before the benchmark workflow runs. If that
    /// workflow completes, the height field is refilled from TsSetupArgs.LastHI; otherwise the
    /// field keeps its text.
    /// </summary>
    private void m_benchmarkButton_Click(object sender, EventArgs e)
    {
        if (m_editableControlElevationValue.ValueText.IsEmpty())
        {
            ShowErrorMessage(SCS900Strings.Err_NotAValidValue);
            return;
        }
        SetParamValue(TsNoCtrlPtSetupArgs.LastStationElev, m_editableControlElevationValue.ValueText);
        IWorkflow workflow = WorkflowManager.Instance.CreateWorkflow(WORKFLOW_TYPE.TS_SETUP_MEASUREBH);

        if (!ExecuteWorkflow(workflow))
            return;

        {
            m_editableControlInstrumentHeightValue.ValueText = TsSetupArgs.LastHI.ValueWithUnit;
        }

    }
    /// <summary>
    /// Handler for the Details button on the elevation field; it hands straight over to
    /// MeasureInstrumentHeight.
    /// </summary>
    private void m_TSHeightSetupButton_Click(object sender, EventArgs e)
    {
        MeasureInstrumentHeight();
    }
}
