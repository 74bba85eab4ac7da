using System;
using System.Collections.Generic;
using System.Data;

using Brimeto.Notelib;
using Brimeto.SCS900.Driver;
using Brimeto.SCS900.Driver.Instrument;
using Brimeto.SCS900.Framework;
using Brimeto.SCS900.Framework.Data;
using Brimeto.SCS900.Framework.Workflow;
using Brimeto.SCS900.Resources;
using Brimeto.SCS900.Framework.Converter;

using UI = Brimeto.SCS900.UI;
using Framework = Brimeto.SCS900.Framework;
using Position = Brimeto.SCS900.Framework.Position;

// create panel for get the set up data
internal class TsSetupTask
    : WorkflowPanelTask
{
    #region Private fields
    // marker for a value that is not available
    private const double InvalidValue = -9.99e+27;

    // user interface control
    private UI.IGCCompoundControl m_gcCompoundControl;

    // the icon for warming
    private UI.IGCBitmapControl m_gcBitmap;

    // the text for warning
    private UI.IGCStaticTextControl m_gcStaticTxt;
    
    // User interface control to show the results
    private UI.IGCDataGrid m_gcResultGrid;

    // User interface control the show the Add-Settings-Report buttons
    private UI.IGCButtonGroupControl m_gcButtonGroup;

    // The data table to hold all the results
    private DataTable m_dtResult;

    // User interface control to show the option  of overwriting the elevation
    private UI.IGCCheckBoxGroupControl m_gcCheckbox;

    // The boolean state if the computed values are in tolerance or not
    private bool m_bVDInTolerance;
    private bool m_bGridInTolerance;
    private UI.IGCUIFactory m_uiFactory;

    /// <summary> true : the option to overwrite the elevation is not shown </summary>
    protected bool isGridEnabled;

    private bool m_bLastStationSetupInTolerance;
    #endregion
    #region Properties

    public override NLSmartString TaskName
    {
        get
        {
            return SCS900Strings.Workflow_Ts_DataSetup;
        }
    }

    protected virtual bool ShowsHahdOnly
    {
        get
        {
            return true;
        }
    }
    #endregion

    /// <summary> constructor </summary>
    public TsSetupTask(Brimeto.SCS900.Framework.Workflow.IWorkflowArgs args)
        : base(args)
    {
        CreateDataTable();
    }

    /// <summary>
    /// Overwrite the OnCreatePanel to create the panel which will be called by the workflow engine.
    /// *** This method is a must for the IGCPanelTask interface, this function is called by Workflow to create the children user interface for this task.
    /// </summary>
    /// <param name="panel">The parent user interface control, user control should add child UI control to this panel</param>
    /// <param name="UIFactory">The user interface factory to create UI controls</param>
    /// <returns>If the function succeeds, the result is true, otherwise the result is false</returns>
    protected override bool OnCreatePanel(Brimeto.SCS900.UI.IGCExpandablePanel panel, UI.IGCUIFactory UIFactory)
    {
        m_bVDInTolerance = false;
        m_bGridInTolerance = false;
        m_uiFactory = UIFactory;

        // Create the compound control holding the warning icon and text
        m_gcCompoundControl = UIFactory.CreateCompoundControl();

        // Create the bitmap control for the warning icon
        m_gcBitmap = UIFactory.CreateBitmapControl();
        m_gcBitmap.SetBitmap(m_bVDInTolerance ? Brimeto.SCS900.Resources.SCS900Bitmaps.In_Tolerance : 
                                        Brimeto.SCS900.Resources.SCS900Bitmaps.Out_Of_Tolerance , true, "");

        // Create the text control to show the warning text
        m_gcStaticTxt = UIFactory.CreateStaticTextControl();
        m_gcStaticTxt.HasBorder = false;
        m_gcStaticTxt.IsMultiLine = true;
        m_gcStaticTxt.StaticText = SCS900Strings.Info_AddRefPtFormat(SCS900Strings.Btn_AddPoint);
        m_gcStaticTxt.AutoWidth = 100;

        m_gcCompoundControl.AddLeftControl(m_gcStaticTxt);
        panel.AddControl(m_gcCompoundControl);

        // Add the Add-Settings-Report buttons
        if (ShowsHahdOnly == true)
        {
            m_gcButtonGroup = UIFactory.CreateButtonGroupControl();
            m_gcButtonGroup.AddButton(SCS900Strings.Btn_AddPoint, delegate(object sender, EventArgs e)
            {
                RecordShot();
            });
            m_gcButtonGroup.AddButton(SCS900Strings.Btn_Settings, delegate(object sender, EventArgs e)
            {
                RunSetupWorkflow();
            });
            m_gcButtonGroup.AddButton(SCS900Strings.Btn_Report, delegate(object sender, EventArgs e)
            {
                RunResectionWorkflow();
            });
            panel.AddControl(m_gcButtonGroup);
        }

        // Create the data grid control to show the refreence point information
        m_gcResultGrid = UIFactory.CreateDataGrid();
        m_gcResultGrid.SetSelectedRowOnGridMouseDown = false;
        // Add the columns into data grid
        m_gcResultGrid.AddCheckBoxColumn(SCS900Strings.Col_PointName, "Col_Used", "Col_PointName");
        m_gcResultGrid.AddTextColumn(SCS900Strings.Col_HAError, "Col_HAError");
        m_gcResultGrid.AddTextColumn(SCS900Strings.Col_HDError, "Col_HDError");
        m_gcResultGrid.AddTextColumn(SCS900Strings.Col_VDError, "Col_VDError");
                    
        if (WorkflowArgs.OpenWOWorkflowArgs.CoordinateOrder.IntValue == 1)
        {            
            m_gcResultGrid.AddTextColumn(SCS900Strings.Col_DeltaNorthing, "Col_DeltaNorthing");                
            m_gcResultGrid.AddTextColumn(SCS900Strings.Col_DeltaEasting, "Col_DeltaEasting");
        }
        else
        {
            m_gcResultGrid.AddTextColumn(SCS900Strings.Col_DeltaEasting, "Col_DeltaEasting");
            m_gcResultGrid.AddTextColumn(SCS900Strings.Col_DeltaNorthing, "Col_DeltaNorthing");
        }
        
        m_gcResultGrid.DataSource = m_dtResult;
        m_gcResultGrid.OnCheckBoxClicked += OnResultsCheckBoxClicked;
        
        // Add the instrument display user interface
        panel.AddControl(m_gcResultGrid);

        if (!isGridEnabled)
        {
            // Create the checbox control to be used to overwrite the elevation
            m_gcCheckbox = UIFactory.CreateCheckBoxGroupControl();
            m_gcCheckbox.AddCheckBox(SCS900Strings.Item_OverwriteInstrumentElevation);
            m_gcCheckbox.SetChecked(0, false);
            m_gcCheckbox.ItemClick += OnElevationItemClick; 
            panel.AddControl(m_gcCheckbox);
        }

        return true;
    }


    /// <summary>
    /// Function added to Overwrite Elevation on the Ts Setup page if the throw msg is yes.
    /// If user selects No msg it will un check the the checkbox.
    /// </summary>
    /// <param name="pcItemPosition"></param>
    protected void OnElevationItemClick(int pcItemPosition)
    {
        bool isChecked = m_gcCheckbox.IsChecked(pcItemPosition);
        if (isChecked)
        {
            // Show message to add benchmark elevation
            UI.MessageBoxResultType resultType = this.m_uiFactory.ShowMessageBox(SCS900Strings.Title_Question, SCS900Strings.Info_BenchmarkElevationQuestion, UI.MessageBoxType.YesNo);
            if (resultType != UI.MessageBoxResultType.Yes)
            {
                m_gcCheckbox.SetChecked(pcItemPosition, false);
            }
            this.RefreshPanelDisplay();
        }
        base.SetBoolParamValue(WorkflowArgs.TsSetupArgs.SetElevationBenchmark, m_gcCheckbox.IsChecked(pcItemPosition));
    }
    
    /// <summary>
    /// Overwrite the OnValidateData to validate the data within the UI contrls.
    /// *** This method is a must for the IGCPanelTask interface, this function is called by Workflow to validate the data in the children user interface for this task.
    /// </summary>
    /// <param name="errorMsg">The error message string to return if the verification failed</param>
    /// <returns>If the validation succeed, the result is true, otherwise it's false</returns>
    protected override bool OnValidateData(out Brimeto.Notelib.NLSmartString errorMsg)
    {
        errorMsg = null;

        return true;
    }

    /// <summary>setup settings workflow </summary>
    protected void RunSetupWorkflow()
    {
        // Create a workflow for the setup settings
        IWorkflow workflow = WorkflowManager.Instance.CreateWorkflow(WORKFLOW_TYPE.TS_SETUP_SETTINGS);

        if (!ExecuteWorkflow(workflow))
            return;

        ShowTsSetupTolerances(true);
        RefreshPanelDisplay();
    }

    /// <summary>
    /// Add a reference point shot
    /// </summary>
    protected void RecordShot()
    {
        // Create a workflow to add the reference shot
        IWorkflow workflow = WorkflowManager.Instance.CreateWorkflow(WORKFLOW_TYPE.ADD_POINT);

        workflow.Args.SetData(StringDecoder.Decode("", 60480), m_bLastStationSetupInTolerance);
        workflow.Args.SetData(StringDecoder.Decode("", 58562), false);

        // run the workflow
        bool bExecuted = ExecuteWorkflow(workflow);
        m_bLastStationSetupInTolerance = (bool)workflow.Args.GetData(StringDecoder.Decode("", 60480));

        if (!bExecuted)
            return;

        IGCPoint point = (IGCPoint)workflow.Args.GetData(StringDecoder.Decode("", 57799));
        if (point == null)
            return;

        if (point != null && point.Location.Is1d())
        {
            ShowErrorMessage(SCS900Strings.Err_CannotUse1Dpoint);
            return;
        }

        SetParamValue(WorkflowArgs.TsSetupArgs.LastRefPt, NLSmartString.FromFixedText(point.Name));

        Position.TSShotData shotData = (Position.TSShotData)workflow.Args.GetData(StringDecoder.Decode("", 61661));
        List<Position.TsRepShotData> repShots = new List<Position.TsRepShotData>();
        if (workflow.Args.GetData(StringDecoder.Decode("", 59081)) != null)
        {
            repShots = (List<Position.TsRepShotData>)workflow.Args.GetData(StringDecoder.Decode("", 59081));
        }

        string pointName = WorkflowArgs.TsSetupArgs.LastRefPt.StringValue;
        string description = (string)point[PointAttributes.Description];
        NLLocation location = point.Location;

        ShotPrismInfo prismInfo = new ShotPrismInfo();
        prismInfo.ePrismType = (Position.PrismTypes)WorkflowArgs.ChangeTargetArgs.ChangeTargetType.IntValue;
        if (prismInfo.ePrismType != Position.PrismTypes.Unknown)
        {
            prismInfo.dPrismConstant = InstrumentsInterface.TheInstruments.GetPrismConstant(prismInfo.ePrismType);
            prismInfo.dTargetHeight = InstrumentsInterface.TheInstruments.HR;
            prismInfo.dPrismOffset = 0d;
            if (prismInfo.ePrismType == Position.PrismTypes.Custom)
            {
                prismInfo.sCustomPrismName = WorkflowArgs.ChangeTargetArgs.CustomTargetName.StringValue;
            }
        }

        InstrumentsInterface.TheInstruments.AddShot(pointName, description, location, shotData, InstrumentsInterface.TheInstruments.HR, repShots, prismInfo);

        RecomputeResection();
        RefreshShotRows();
    }

    /// <summary>
    /// Report the information
    /// </summary>
    protected void RunResectionWorkflow()
    {
        // Create a workflow to report the station computation
        IWorkflow workflow = WorkflowManager.Instance.CreateWorkflow(WORKFLOW_TYPE.REP_NO_REP_SHOT_WITH_ADJUST_ATTS);

        // run the workflow
        ExecuteWorkflow(workflow);
    }

    /// <summary> called when clicking next button in setup data page </summary>        
    protected override bool OnAction()
    {
        // Get the result count
        int resultCount = InstrumentsInterface.TheInstruments.GetTsSetupHelper().GetShotUsed();

        // Check the result count
        if (resultCount < 1)
        {
            ShowErrorMessage(SCS900Strings.Err_TsSetup_NeedToMeasure);
            return false;
        }
        else if (m_bVDInTolerance == false)
        {
            // if the setup is not in tolerance,   
            // Jump after showing a warning message so the user knows the setup is not correct 
            if (ShowMessageBox(SCS900Strings.Msg_CompleteTsSetup, UI.MessageBoxType.YesNo) == UI.MessageBoxResultType.Yes)
            {
                return true;
            }
            return false;
        }

        return true;
    }

    /// <summary> create the data table to be used to store the reference point and target information. </summary>
    private void CreateDataTable()
    {
        // Create the data table
        m_dtResult = new DataTable("Setup_DataTable");

        // Create the column and add to the result data table
        m_dtResult.Columns.Add("Col_PointName", typeof(string));
        m_dtResult.Columns.Add("Col_Used", typeof(UI.CheckBoxState));
        m_dtResult.Columns.Add("Col_HAError", typeof(NLSmartString));
        m_dtResult.Columns.Add("Col_HDError", typeof(NLSmartString));
        m_dtResult.Columns.Add("Col_VDError", typeof(NLSmartString));

        if (WorkflowArgs.OpenWOWorkflowArgs.CoordinateOrder.IntValue == 1)
        {
            m_dtResult.Columns.Add("Col_DeltaNorthing", typeof(NLSmartString));
            m_dtResult.Columns.Add("Col_DeltaEasting", typeof(NLSmartString));
        }
        else
        {
            m_dtResult.Columns.Add("Col_DeltaEasting", typeof(NLSmartString));
            m_dtResult.Columns.Add("Col_DeltaNorthing", typeof(NLSmartString));
        }
    }

    /// <summary>
    /// Update the residuals of the shots to show on panel.
    /// </summary>
    protected void RefreshShotRows()
    {
        double dHAError, dHDError, dVDError, dEAstingError, dNorthingError, dDzError;
        NLSmartString strHAError, strVDError, strHDError, strEAstingError, strNorthingError;
        
        int shotCount = InstrumentsInterface.TheInstruments.GetTsSetupHelper().GetShotCount();
        int rowCount = m_dtResult.Rows.Count;

        for (int i = 0; i < shotCount; ++i)
        {
            String strName = InstrumentsInterface.TheInstruments.GetTsSetupHelper().GetShotNameAt(i);

            InstrumentsInterface.TheInstruments.GetTsSetupHelper().GetHAHDVDResidualValues(strName, out dHDError, out dVDError, out dHAError);
            InstrumentsInterface.TheInstruments.GetTsSetupHelper().GetDxDyDzResidualValues(strName, out dEAstingError, out dNorthingError, out dDzError);

            strHAError = Formatters.Instance.GetDoubleFormatter(DoubleFormatTypes.DECIMAL_ANGLE_CONTROL_CONTROL).ToString(dHAError, false, false);
            strHDError = Formatters.Instance.GetDoubleFormatter(DoubleFormatTypes.DECIMAL).ToString(dHDError, false, false);
            strVDError = Formatters.Instance.GetDoubleFormatter(DoubleFormatTypes.DECIMAL_ELEVATION).ToString(dVDError, false, false);
            strNorthingError = Formatters.Instance.GetDoubleFormatter(DoubleFormatTypes.DECIMAL).ToString(dNorthingError, false, false);
            strEAstingError = Formatters.Instance.GetDoubleFormatter(DoubleFormatTypes.DECIMAL).ToString(dEAstingError, false, false);

            if (InstrumentsInterface.TheInstruments.GetTsSetupHelper().IsRefPt(strName))
            {
                strHAError = NLSmartString.FromFixedText("LastSetup_Notavailable");
            }

            if (i < rowCount)
            {
                m_dtResult.Rows[i][0] = strName;
                m_dtResult.Rows[i][1] = InstrumentsInterface.TheInstruments.GetTsSetupHelper().IsShotUsed(i) ? UI.CheckBoxState.CheckBoxChecked : UI.CheckBoxState.CheckBoxUnchecked;
                m_dtResult.Rows[i][2] = strHAError;
                m_dtResult.Rows[i][3] = strHDError;
                m_dtResult.Rows[i][4] = strVDError;
                if (WorkflowArgs.OpenWOWorkflowArgs.CoordinateOrder.IntValue == 1)
                {
                    m_dtResult.Rows[i][5] = strNorthingError;
                    m_dtResult.Rows[i][6] = strEAstingError;
                }
                else
                {
                    m_dtResult.Rows[i][5] = strEAstingError;
                    m_dtResult.Rows[i][6] = strNorthingError;
                }
            }
            else
            {
                if (WorkflowArgs.OpenWOWorkflowArgs.CoordinateOrder.IntValue == 1)
                    m_dtResult.Rows.Add(strName, UI.CheckBoxState.CheckBoxChecked, strHAError, strHDError, strVDError, strNorthingError, strEAstingError);
                else
                    m_dtResult.Rows.Add(strName, UI.CheckBoxState.CheckBoxChecked, strHAError, strHDError, strVDError, strEAstingError, strNorthingError);
            }
        }

        RefreshPanelDisplay();
    }


    /// <summary>
    /// event handler for clicking the UseForCalc check box
    /// </summary>
    private void OnResultsCheckBoxClicked(object sender, UI.DataGridCheckBoxEventArgs e)
    {
        int shotCount = InstrumentsInterface.TheInstruments.GetTsSetupHelper().GetShotCount();

        for (int row = 0; row < shotCount; row++)
        {
            DataRow shotData = m_dtResult.Rows[row];

            if ((e.ColNum == 0) && (e.RowNum == row))
            {
                String strName = (String)shotData[0];
                if (shotData[1].GetType() == typeof(UI.CheckBoxState))
                {
                    if ((UI.CheckBoxState)shotData[1] == UI.CheckBoxState.CheckBoxUnchecked)
                    {
                        InstrumentsInterface.TheInstruments.GetTsSetupHelper().UseShot(strName, false, false, false);

                        if (InstrumentsInterface.TheInstruments.GetTsSetupHelper().IsRefPt(strName))
                        {
                            InstrumentsInterface.TheInstruments.GetTsSetupHelper().SetAngleOffset(InvalidValue, "");
                        }
                    }
                    else
                    {
                        InstrumentsInterface.TheInstruments.GetTsSetupHelper().UseShot(strName, true, true, true);
                    }
                }
                break;
            }
        }

        RecomputeResection();
        this.RefreshShotRows();            
    }

    /// <summary> recomputes the resection and shows the tolerances </summary>
    /// <returns> true, calculation finished successfully</returns>
    /// <remarks> Uses ComputeResection once to compute, but uses ReComputeHAHDVDErrors and ReComputeDxDyDzErrors to recalculate. </remarks>
    protected virtual bool RecomputeResection()
    {
        bool bCheckForReComputation = InstrumentsInterface.TheInstruments.GetTsSetupHelper().CanComputeResection();

        if (bCheckForReComputation)
        {
            bool bShotsExist = InstrumentsInterface.TheInstruments.GetTsSetupHelper().ComputeResection();

            //check for instrument location to be valid
            if (bShotsExist)
            {
                if (InstrumentsInterface.TheInstruments.GetTsSetupHelper().GetInstrumentLoc().IsValid())
                {
                    if (InstrumentsInterface.TheInstruments.GetTsSetupHelper().ReComputeHAHDVDErrors()
                        && InstrumentsInterface.TheInstruments.GetTsSetupHelper().ReComputeDxDyDzErrors())
                    {
                        ShowTsSetupTolerances(true);
                        return true;
                    }
                    else
                    {
                        ShowTsSetupTolerances(false);
                        return false;
                    }
                }
            }
        }

        ShowTsSetupTolerances(false);
        return false;
    }
    
    /// <summary>
    /// Display the tolerances
    /// </summary>
    private void ShowTsSetupTolerances(bool isInTol)
    {            
        if (m_gcCompoundControl != null)
        {
            bool hasUsedShots = false;

            if (InstrumentsInterface.TheInstruments.GetTsSetupHelper().GetShotUsed() < 1)
            {
                m_gcStaticTxt.StaticText = SCS900Strings.Err_TsSetup_NeedToMeasure;
            }
            else
            {
                hasUsedShots = true;

                NLSmartString hDStrErr, vDStrErr, hAStrErr, strEastingErr, strNorthErr;
                double dHA, dHD, dVD, dEsting, dNorthing, dDz;

                if (isInTol)
                {
                    InstrumentsInterface.TheInstruments.GetTsSetupHelper().GetMaxHAHDVDRmsValues(out dHA, out dHD, out dVD);
                    InstrumentsInterface.TheInstruments.GetTsSetupHelper().GetMaxDxDyDzRmsValues(out dEsting, out dNorthing, out dDz);
                }
                else
                {
                    dHA = InvalidValue;
                    dHD = InvalidValue;
                    dVD = InvalidValue;
                    dEsting = InvalidValue;
                    dNorthing = InvalidValue;
                    dDz = InvalidValue;
                }

                hAStrErr = Formatters.Instance.GetDoubleFormatter(DoubleFormatTypes.DECIMAL_ANGLE_CONTROL_CONTROL).ToString(dHA, false, false);
                hDStrErr = Formatters.Instance.GetDoubleFormatter(DoubleFormatTypes.DECIMAL).ToString(dHD, false, false);
                vDStrErr = Formatters.Instance.GetDoubleFormatter(DoubleFormatTypes.DECIMAL_ELEVATION).ToString(dVD, false, false);
                strNorthErr = Formatters.Instance.GetDoubleFormatter(DoubleFormatTypes.DECIMAL).ToString(dNorthing, false, false);
                strEastingErr = Formatters.Instance.GetDoubleFormatter(DoubleFormatTypes.DECIMAL).ToString(dEsting, false, false);

                m_bVDInTolerance = IsSetupInTolerance(dHA, dHD, dVD, false);

                NLSmartString tolerance = m_bVDInTolerance ? SCS900Strings.Info_SetupInTolerance : SCS900Strings.Info_SetupOutOfTolerance;

                if (this.ShowsHahdOnly)
                {
                    m_gcStaticTxt.StaticText = SCS900Strings.Info_HAHDDZFormat(tolerance, hAStrErr, hDStrErr, vDStrErr);
                }
                else
                {
                    m_gcStaticTxt.StaticText = SCS900Strings.Info_HAHD_DeltaXYZFormat(tolerance, hAStrErr, hDStrErr, strEastingErr, strNorthErr, vDStrErr);
                }
            }

            // Update the warning icon 
            if (hasUsedShots)
            {
                if (!m_bGridInTolerance)
                {
                    m_bGridInTolerance = true;
                    m_gcCompoundControl.RemoveAllControls();
                    m_gcCompoundControl.AddLeftControl(m_gcBitmap);
                    m_gcCompoundControl.AddLeftControl(m_gcStaticTxt);
                }
                m_gcBitmap.SetBitmap(m_bVDInTolerance ? Brimeto.SCS900.Resources.SCS900Bitmaps.In_Tolerance : Brimeto.SCS900.Resources.SCS900Bitmaps.Out_Of_Tolerance, true, "");
                m_gcStaticTxt.AutoWidth = 85;
            }
            else
            {
                m_gcCompoundControl.RemoveAllControls();
                m_bGridInTolerance = false;
                m_gcStaticTxt.AutoWidth = 100;
                m_gcCompoundControl.AddLeftControl(m_gcStaticTxt);
            }

            m_gcCompoundControl.RefreshDisplay();
        }

        ApplyBacksight();
    }

    protected virtual void ApplyBacksight()
    {
        // Get the result count
        int resultCount = InstrumentsInterface.TheInstruments.GetTsSetupHelper().GetShotUsed();

        if (resultCount > 0)
        {
            ResectionShot refShot = InstrumentsInterface.TheInstruments.GetTsSetupHelper().GetRefShot();

            if (refShot != null)
            {
                String strName = "";
                double dBackBearing = InvalidValue;

                InstrumentsInterface.TheInstruments.GetTsSetupHelper().GetInstrumentLoc();
                InstrumentsInterface.TheInstruments.GetTsSetupHelper().GetRefTargetLocation(ref dBackBearing, ref strName);
                InstrumentsInterface.TheInstruments.SetStationAndBacksight(WorkflowArgs.TsSetupArgs.LastStationPt.StringValue, strName);
                InstrumentsInterface.TheInstruments.SetHAToBacksight(InstrumentsInterface.TheInstruments.CurrentStation, dBackBearing, false);

                // the backsight is always recorded as RIGHT
                InstrumentsInterface.TheInstruments.SetBacksightCircle(refShot.PositionRawData.ShotData.m_dRawAngleRight);
                return;
            }
        }

        if (InstrumentsInterface.TheInstruments.CurrentStation != null)
        {
            InstrumentsInterface.TheInstruments.CurrentStation.Invalidate();
        }
    }

    /// <summary> Function to check the residues is in tolerance or out of tolerance of ts setup. </summary>        
    private bool IsSetupInTolerance(double dMaxHARMSResidualValue, double dMaxHDRMSResidualValue, double dMaxVDRMSResidualValue, bool bReCalCulateResults)
    {
        // the limits are based on absolute values always.
        if (dMaxHARMSResidualValue != InvalidValue && Math.Abs(dMaxHARMSResidualValue) >= WorkflowArgs.TsSetupSettingsArgs.LastSetupAngleTol.DoubleValue)
            return false;

        if (bReCalCulateResults && dMaxHDRMSResidualValue == InvalidValue && dMaxVDRMSResidualValue == InvalidValue)
            return true;

        if (dMaxHDRMSResidualValue != InvalidValue && Math.Abs(dMaxHDRMSResidualValue) >= WorkflowArgs.TsSetupSettingsArgs.LastSetupHTol.DoubleValue)
            return false;

        if (dMaxVDRMSResidualValue != InvalidValue && Math.Abs(dMaxVDRMSResidualValue) >= WorkflowArgs.TsSetupSettingsArgs.LastSetupVTol.DoubleValue)
            return false;

        return true;
    }
}
