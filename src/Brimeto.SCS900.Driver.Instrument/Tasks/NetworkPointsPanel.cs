using System;
using System.Collections.Generic;
using System.Drawing;

using Brimeto.Notelib;
using Brimeto.SCS900.Driver.Instrument;
using Brimeto.SCS900.Framework.Converter;
using Brimeto.SCS900.Framework.Data;
using Brimeto.SCS900.Framework.Position;
using Brimeto.SCS900.Framework.Utilities;
using Brimeto.SCS900.Framework.Workflow;
using Brimeto.SCS900.Framework.WorkflowArgs;
using Brimeto.SCS900.Resources;
using Brimeto.SCS900.UI;

/// <summary>
/// Task panel that lists the points of a network measurement and the actions on them.
/// </summary>
internal class NetworkPointsPanel : WorkflowPanelTask
{
    /// <summary>
    /// Sentinel meaning "no value". The deltas start at it, and the settings tolerances are
    /// compared with it by exact equality, so it must stay bit-identical to whatever the settings
    /// store for an unset tolerance.
    /// </summary>
    private const double ValueNotSet = -9.99e+27;

    private IGCDataGrid m_gridNetworkPoints;
    private IGCCompoundControl m_compoundHeader;
    private IGCStaticTextControl m_txtTaskName;
    private IGCBitmapButtonControl m_btnReadMeasureSettings;
    private IGCBitmapButtonControl m_btnDeleteAllPoints;
    private IGCBitmapButtonControl m_btnIconHelp;
    private IGCCompoundControl m_compoundButtons;
    private IGCBitmapButtonControl m_btnAddPoint;
    private IGCBitmapButtonControl m_btnMeasureCurrentPoint;
    private IGCBitmapButtonControl m_btnEditPointInformation;
    private IGCBitmapButtonControl m_btnCheckPoint;
    private IGCBitmapButtonControl m_btnDeleteCurrentPoint;
    private SetupPointTable m_dataTable;
    private bool m_fTableDataChanged;

    private IActionRunner m_runner;
    private IActionRunner Runner { get => m_runner; set => m_runner = value; }

#region IWorkflowTask impl
    public override NLSmartString TaskName { get { return NLSmartString.Empty; } }   // No task name specified.
    #endregion

#region Public Methods
    /// <summary>
    /// Class constructor
    /// </summary>
    /// <param name="args">Task arguments</param>
    public NetworkPointsPanel(IWorkflowArgs args)
        : base(args)
    {
    }  // End NetworkPointsPanel.Constructor

    /// <summary>
    /// Override to create the task UI.
    /// </summary>
    /// <param name="panel">Task panel to build.</param>
    /// <param name="UIFactory">UI Factory to use.</param>
    /// <returns>true if task user interface was created, false otherwise.</returns>
    protected override bool OnCreatePanel(IGCExpandablePanel panel, IGCUIFactory UIFactory)
    {
        // Create task controls.
        panel.ShouldHideTitle = true;

        // Create title control.
        m_txtTaskName = UIFactory.CreateStaticTextControl();
        m_txtTaskName.StaticText = SCS900Strings.Task_NetworkMeasurement;
        m_txtTaskName.TextFontType = UIFontType.TaskTitle;

        // read network settings button.
        m_btnReadMeasureSettings = UIFactory.CreateBitmapButtonControl(UIBitmapButton.NetworkBtnUp);
        m_btnReadMeasureSettings.Click += new EventHandler(OnClickEditSettings);

        // delete all points button
        m_btnDeleteAllPoints = UIFactory.CreateBitmapButtonControl(UIBitmapButton.DeleteAllBtnUp);
        m_btnDeleteAllPoints.Click += new EventHandler(OnClickDeleteAllPoints);

        // icon help button
        m_btnIconHelp = UIFactory.CreateBitmapButtonControl(UIBitmapButton.HelpBtnUp, false);
        m_btnIconHelp.Click += new EventHandler(OnClickIconHelp);

        m_compoundHeader = UIFactory.CreateCompoundControl();
        m_compoundHeader.ShouldShowDivider = true;
        m_compoundHeader.AddLeftControl(m_txtTaskName);
        m_compoundHeader.AddRightControl(m_btnIconHelp);
        m_compoundHeader.AddRightControl(m_btnReadMeasureSettings);
        m_compoundHeader.AddRightControl(m_btnDeleteAllPoints);

        panel.AddControl(m_compoundHeader);

        // The workflow args must hold a SetupPointTable here; the grid binding and the row counts
        // below use it without a null check.
        m_dataTable = GetData(WorkflowArgID.TMInstrSetupDB) as SetupPointTable;

        // Create the network grid
        m_gridNetworkPoints = UIFactory.CreateDataGrid();
        m_gridNetworkPoints.SetSelectedRowOnGridMouseDown = true;
        m_gridNetworkPoints.OnGetHeaderTextsWhenCellChanged += new DataGridGetHeaderTextsEventHandler(OnGetGridHeaderText);

        // Point type icon column to display to the user
        IGCDataGridColumn checkStatusColumn = m_gridNetworkPoints.AddBitmapControlColumn(GridLabels.PointNameColumn, GridLabels.PointNameColumn.ToString());

        // Point code column to display to the user
        m_gridNetworkPoints.AddTextColumn(GridLabels.PointCodeLabel, GridLabels.PointCodeLabel.ToString());
        // Column order follows the coordinate order setting. The same test orders the delta lines
        // in the check report.
        if (OpenWOWorkflowArgs.CoordinateOrder.IntValue == (int)CoordinateOrder.NorthingEasting)
        {
            // Point northing column to display to the user
            m_gridNetworkPoints.AddTextColumn(GridLabels.NorthingColumn, GridLabels.NorthingColumn.ToString());

            // Point easting column to display to the user
            m_gridNetworkPoints.AddTextColumn(GridLabels.EastingColumn, GridLabels.EastingColumn.ToString());
        }
        else
        {
            // Point easting column to display to the user
            m_gridNetworkPoints.AddTextColumn(GridLabels.EastingColumn, GridLabels.EastingColumn.ToString());

            // Point northing column to display to the user
            m_gridNetworkPoints.AddTextColumn(GridLabels.NorthingColumn, GridLabels.NorthingColumn.ToString());
        }

        // Point elevation column to display to the user
        m_gridNetworkPoints.AddTextColumn(GridLabels.ElevationColumn, GridLabels.ElevationColumn.ToString());

        // Target columns to display to the user
        m_gridNetworkPoints.AddTextColumn(GridLabels.TargetHeightLabel, GridLabels.TargetHeightLabel.ToString());
        m_gridNetworkPoints.AddTextColumn(GridLabels.TargetTypeLabel, GridLabels.TargetTypeLabel.ToString());
        m_gridNetworkPoints.AddTextColumn(GridLabels.DrLabel, GridLabels.DrLabel.ToString());
        m_gridNetworkPoints.AddTextColumn(GridLabels.AngleOnlyLabel, GridLabels.AngleOnlyLabel.ToString());
        m_gridNetworkPoints.AddTextColumn(GridLabels.AutolockLabel, GridLabels.AutolockLabel.ToString());

        m_gridNetworkPoints.DataSource = m_dataTable.DataTable;

        // Set before the first header refresh further down, which would otherwise get null.
        m_fTableDataChanged = true;
        // Runs after DataSource is bound, because SetCellBitmap addresses rows of the bound table.
        UpdatePointBitmaps();

        panel.AddControl(m_gridNetworkPoints);

        // Create buttons, and attach controls.
        m_btnAddPoint = UIFactory.CreateBitmapButtonControl(UIBitmapButton.AddNewBtnUp);
        m_btnAddPoint.Click += new EventHandler(OnClickAddNewPoint);
        m_btnMeasureCurrentPoint = UIFactory.CreateBitmapButtonControl(UIBitmapButton.MeasureForesightBtnUp);
        m_btnMeasureCurrentPoint.Click += new EventHandler(OnClickMeasureForesightPoint);
        m_btnCheckPoint = UIFactory.CreateBitmapButtonControl(UIBitmapButton.CheckPointUp);
        m_btnCheckPoint.Click += new EventHandler(OnClickCheckPoint);
        m_btnEditPointInformation = UIFactory.CreateBitmapButtonControl(UIBitmapButton.EditBtnStateB);
        m_btnEditPointInformation.Click += new EventHandler(OnClickEditPoint);
        m_btnDeleteCurrentPoint = UIFactory.CreateBitmapButtonControl(UIBitmapButton.DeleteBtnUp);
        m_btnDeleteCurrentPoint.Click += new EventHandler(OnClickDeletePoint);

        m_compoundButtons = UIFactory.CreateCompoundControl();
        m_compoundButtons.AddLeftControl(m_btnAddPoint);
        m_compoundButtons.AddLeftControl(m_btnMeasureCurrentPoint);
        m_compoundButtons.AddRightControl(m_btnDeleteCurrentPoint);
        m_compoundButtons.AddRightControl(m_btnEditPointInformation);
        m_compoundButtons.AddRightControl(m_btnCheckPoint);

        // Select the last point
        if (m_dataTable.DataTable.Rows.Count >= 1)
        {
            // Only reached when there is at least one row, so Count - 1 is a valid index. For
            // example, 5 rows selects index 4.
            m_gridNetworkPoints.EnsureRowVisible(m_dataTable.DataTable.Rows.Count - 1);
            m_gridNetworkPoints.SetSelectedRowColor(m_dataTable.DataTable.Rows.Count - 1, Color.Black, Color.Gold, true);

            //Set the column headers
            m_gridNetworkPoints.RefreshHeaderTexts(OnGetGridHeaderText());
        }

        panel.AddControl(m_compoundButtons);
        panel.SetMainControl(m_gridNetworkPoints, false);

        // Turn on/off the delete all button
        m_btnDeleteAllPoints.Visible = m_dataTable.DataTable.Rows.Count > 0;

        return true;
    }  // End NetworkPointsPanel.CreateUI

    /// <summary>
    /// Handles the grid header text setting at the first time the task is loaded
    /// and when the current cell in the table has changed
    /// </summary>
    /// <returns>IEnumerable of column names</returns>
    private IEnumerable<NLSmartString> OnGetGridHeaderText()
    {
        // Returns null while a delete is in progress (the flag is false then), so header callbacks
        // raised mid-delete do nothing. Callers pass the result straight to RefreshHeaderTexts.
        if (!m_fTableDataChanged)
            return null;

        // Editability is recomputed on every call: true by default, false only when the current
        // row holds the station point.
        m_dataTable.IsEditable = true;

        ITSSetupPoint setupPt = null;
        if (m_gridNetworkPoints.CurrentRow >= 0)
        {
            setupPt = m_dataTable.GetElementAt(m_gridNetworkPoints.CurrentRow);
        }

        if (setupPt != null && m_gridNetworkPoints.CurrentRow >= 0)
        {
            // The instrument point cannot be edited.
            if (setupPt.PointType == TSSetupPointType.Station)
            {
                m_dataTable.IsEditable = false;
            }
        }

        return m_dataTable.DefaultColumnNames;
    }  // End NetworkPointsPanel.OnGetGridHeaderText

    /// <summary>
    /// Override to handle cleanup when our panel is destroyed.
    /// </summary>
    protected override void OnDestroyPanel()
    {
    }  // End NetworkPointsPanel.OnDestroyPanel

    /// <summary>
    /// Called to change to the add point task.
    /// </summary>
    /// <param name="sender">Event sender.</param>
    /// <param name="e">Event arguments.</param>
    private void OnClickAddNewPoint(object sender, EventArgs e)
    {
        OnClickToTask(typeof(AddPointTask));
    }  // End NetworkPointsPanel.OnClickAddNewPoint

    /// <summary>
    /// Called to change to the foresight task.
    /// </summary>
    /// <param name="sender">Event sender.</param>
    /// <param name="e">Event arguments.</param>
    private void OnClickMeasureForesightPoint(object sender, EventArgs e)
    {
        OnClickToTask(typeof(ForesightTask));
    }  // End NetworkPointsPanel.OnClickMeasureForesightPoint

    /// <summary>
    /// Called to check the selected point.
    /// </summary>
    /// <param name="sender">Event sender.</param>
    /// <param name="e">Event arguments.</param>
    private void OnClickCheckPoint(object sender, EventArgs e)
    {
        // Check this station has good orientation before checking the point
        if (!InstrumentsInterface.TheInstruments.StationSetupValid)
        {
            ShowErrorMessage(SCS900Strings.Err_PointCheckNotAvailable);
            return;
        }

        int row;
        string pointName;
        if (!GetSelectedPointName(out row, out pointName))
        {
            return;
        }

        SetupPoint point = m_dataTable.GetElementAt(row) as SetupPoint;
        if (point == null)
        {
            return;
        }

        // Delta Horz Angle.
        double dDeltaHA = ValueNotSet;

        // Delta Vert Angle.
        double dDeltaVA = ValueNotSet;

        // Check the aim when the zenith angle is beyond 180 degrees.
        if (InstrumentsInterface.TheInstruments.HasServo
            && InstrumentsInterface.TheInstruments.MeasureAngles(out dDeltaHA, out dDeltaVA, false)
            && dDeltaVA > Math.PI)
        {
            // Reached only when the instrument has a servo, the angle read succeeded and the
            // zenith is beyond π radians (180°). The aim is checked before turning to the point.
            var checkAimWorkflow = WorkflowManager.Instance.CreateWorkflow(WORKFLOW_TYPE.TPS_SETTINGS_CHECK_AIM_TILT);
            checkAimWorkflow.Args.SetData(StringDecoder.Decode("", 63198), false);
            if (!ExecuteWorkflow(checkAimWorkflow))
            {
                return;
            }
        }

        // Turn the instrument to the point
        var command = new MeasureCommand(this);
        command.TargetPoint = point;
        // Blocks until the turn command ends. A failed or declined turn stops the check without a
        // report.
        RunCommandUntilFinish(command);
        if (!command.IsSuccess)
        {
            return;
        }

        // With autolock on but no lock, a dual EDM echo ends the check. Otherwise the user must
        // press OK, and LockOn only runs after OK because of short-circuit evaluation.
        if (InstrumentsInterface.TheInstruments.IsAutolockOn())
        {
            if (!InstrumentsInterface.TheInstruments.IsLockedOnTarget())
            {
                if (InstrumentsInterface.TheInstruments.GetDualEdmEchoDetectedFlag())
                {
                    ShowInfoMessage(SCS900Strings.Err_UnableToMeasureDualEdmDetected);
                    return;
                }

                if (ShowMessageBox(SCS900Strings.Title_Info, SCS900Strings.Err_TargetNotLockedFormat(SCS900Strings.Btn_OK), MessageBoxType.OkCancel) != MessageBoxResultType.OK || !LockOn())
                {
                    return;
                }
            }
        }

        // Calculated targets measure on the generic prism with EDM (using the Dr offset) unless
        // their mode is Auto. Every other target is handled as a shot target in angle mode.
        if (point.Target is CalculatedTargetInfo)
        {
            // Setup the instrument for the given point
            InstrumentsInterface.TheInstruments.SetCurrentPrismType(PrismTypes.GenericPrism);
            var calculatedTarget = point.Target as CalculatedTargetInfo;

            if (point.Target.MeasureMode == MEASUREMODE.Auto)
                InstrumentsInterface.TheInstruments.SetInstrumentMode(MEASUREMODE.Auto);
            else
                InstrumentsInterface.TheInstruments.SetInstrumentMode(MEASUREMODE.EDM, calculatedTarget.DrOffset);
        }
        else
        {
            var shotTarget = point.Target as ShotTargetInfo;
            // A shot target without prism info falls back to the generic sensor type.
            InstrumentsInterface.TheInstruments.SetCurrentPrismType(shotTarget.ShotPrismInfo != null ? shotTarget.ShotPrismInfo.ePrismType : PrismTypes.GenericSensor);
            InstrumentsInterface.TheInstruments.SetInstrumentMode(MEASUREMODE.Angle);
        }

        // Measure the point
        var workflow = WorkflowManager.Instance.CreateWorkflow(WORKFLOW_TYPE.TPS_SETTINGS_CHECK_POINT_MSREMENT);
        workflow.Args.SetData(SCS900Data.Tag_IsAngleShot, point.Target.IsAngleOnly);
        workflow.Args.SetData(StringDecoder.Decode("", 57795), false);

        if (!ExecuteWorkflow(workflow))
        {
            return;
        }

        var shotData = workflow.Args.GetData(SCS900Data.Tag_TSShotData) as TSShotData;

        // Reset because the face check above may have overwritten both deltas. Any delta still
        // holding ValueNotSet when the report is built was not computed.
        dDeltaHA = ValueNotSet;
        dDeltaVA = ValueNotSet;

        // 3D delta.
        NLLocation location3D = null;

        // With a stored shot, only the angle deltas are computed. location3D stays null, so the
        // report then holds no coordinate lines.
        if (null != point.ShotData)
        {
            // Compare with the stored shot
            double dStoredHA = point.ShotData.m_dAngleRight;
            double dMeasuredHA = shotData.m_dAngleRight;

            // Normalize the angle between 0 - 360.
            NLMath.NormalizeAngles(ref dStoredHA, ref dMeasuredHA);

            // Both angles went through the same normalization, so the subtraction is taken within
            // one range. The sign is stored minus measured.
            dDeltaHA = dStoredHA - dMeasuredHA;
            dDeltaVA = point.ShotData.m_dZenithAngle - shotData.m_dZenithAngle;
        }
        else
        {
            if (!point.Target.IsAngleOnly)
            {
                // shotData is passed by ref so the horizontal and vertical distances are filled in
                // before the station location is derived. Only the success of
                // ShotToStationLocation is used; failure ends the check.
                InstrumentsInterface.TheInstruments.ComputeHdVd(ref shotData);

                NLLocation stationLocation;
                if (!InstrumentsInterface.TheInstruments.ShotToStationLocation(shotData, out stationLocation))
                {
                    return;
                }
            }

            // Now get the HA and VA's
            double dDesignHA = InstrumentsInterface.TheInstruments.ComputeHAToDesign(point.Location);

            // Get horizontal angle.
            double dMeasuredHA = shotData.m_dAngleRight;

            // Normalize the angle between 0 - 360.
            NLMath.NormalizeAngles(ref dDesignHA, ref dMeasuredHA);

            // Compute the delta between the values found
            dDeltaHA = dDesignHA - dMeasuredHA;

            // The vertical delta needs a 3D design point. For 2D points dDeltaVA stays
            // ValueNotSet.
            if (point.Location.Is3d())
            {
                var stationPoint = InstrumentsInterface.TheInstruments.CurrentStation.Location;
                var nextPoint = point.Location;

                // Instrument height and target height are added so the angle runs from the
                // instrument axis to the target, not between ground marks.
                if (stationPoint.IsValid() && nextPoint.IsValid())
                {
                    // get heights above the foot of the prism/instrument
                    stationPoint = new NLLocation(stationPoint.x, stationPoint.y, stationPoint.z + InstrumentsInterface.TheInstruments.InstrumentHeight);
                    nextPoint = new NLLocation(nextPoint.x, nextPoint.y, nextPoint.z + point.Target.TargetHeight);

                    // Get the vertical angle
                    if (stationPoint.VerticalAngle(nextPoint, out dDeltaVA) && dDeltaVA != ValueNotSet)
                    {
                        // Instrument data is in zenith so convert first, then get the delta.
                        dDeltaVA = NLMath.ZenithFromVerticalAngle(dDeltaVA) - shotData.m_dZenithAngle;
                    }
                }
            }

            // Coordinate deltas need a distance, so angle-only targets leave location3D null.
            if (!point.Target.IsAngleOnly)
            {
                var measuredPoint = InstrumentsInterface.TheInstruments.CalculateNextPtFromShot(InstrumentsInterface.TheInstruments.CurrentStation.Location, shotData, point.Target.TargetHeight);
                if (measuredPoint.IsValid() && point.Location.IsValid())
                {
                    // Measured minus design. For example, a measured x of 100.012 against a design
                    // x of 100.000 gives +0.012.
                    location3D = measuredPoint - point.Location;
                }
            }
        }

        // Show the results in dialog
        var report = new Report();

        // Deltas
        var itemCoords = new ReportGroupItem();

        itemCoords.AddItem(SCS900Strings.Lbl_DeltaHA, Formatters.Instance.GetDoubleFormatter(DoubleFormatTypes.Angle).ToString(dDeltaHA));
        itemCoords.AddItem(SCS900Strings.Lbl_DeltaVA, Formatters.Instance.GetDoubleFormatter(DoubleFormatTypes.Angle).ToString(dDeltaVA));
        if (location3D != null)
        {
            if (OpenWOWorkflowArgs.CoordinateOrder.IntValue == (int)CoordinateOrder.NorthingEasting)
            {
                itemCoords.AddItem(SCS900Strings.Lbl_DeltaNorthing_Abbr, Formatters.Instance.GetDoubleFormatter(DoubleFormatTypes.CoordsInventoryMetric3dp).ToString(location3D.y, false, true));
                itemCoords.AddItem(SCS900Strings.Lbl_DeltaEasting_Abbr, Formatters.Instance.GetDoubleFormatter(DoubleFormatTypes.CoordsInventoryMetric3dp).ToString(location3D.x, false, true));
            }
            else
            {
                itemCoords.AddItem(SCS900Strings.Lbl_DeltaEasting_Abbr, Formatters.Instance.GetDoubleFormatter(DoubleFormatTypes.CoordsInventoryMetric3dp).ToString(location3D.x, false, true));
                itemCoords.AddItem(SCS900Strings.Lbl_DeltaNorthing_Abbr, Formatters.Instance.GetDoubleFormatter(DoubleFormatTypes.CoordsInventoryMetric3dp).ToString(location3D.y, false, true));
            }

            itemCoords.AddItem(SCS900Strings.Lbl_DeltaElev_Abbr, Formatters.Instance.GetDoubleFormatter(DoubleFormatTypes.CoordsInventoryMetric3dp).ToString(location3D.z, false, true));
        }

        report.AddGroupItem(itemCoords);

        // The report must be stored before switching to the result task.
        SetData(WorkflowArgID.CPResultReport_Report, report);

        OnClickToTask(typeof(CheckPointResultTask));
    }

    /// <summary>
    /// Called to show the network measurement settings.
    /// </summary>
    /// <param name="sender">Event sender.</param>
    /// <param name="e">Event arguments.</param>
    private void OnClickEditSettings(object sender, EventArgs e)
    {
        ShowNetworkMeasurementSettingsUI();
    }  // End NetworkPointsPanel.OnClickEditSettings

    /// <summary>
    /// Called to change to the edit point task
    /// </summary>
    /// <param name="sender">Event sender.</param>
    /// <param name="e">Event arguments.</param>
    private void OnClickEditPoint(object sender, EventArgs e)
    {
        int row;
        string pointName;
        if (!GetSelectedPointName(out row, out pointName))
        {
            return;
        }

        // Change to the editpoint task
        SetData(StringDecoder.Decode("", 58372), m_dataTable.GetElementAt(row));
        SetData(WDATA.EditIndex, row);
        OnClickToTask(typeof(EditPointTask));
    }

    /// <summary>
    /// Called to delete the selected point
    /// </summary>
    /// <param name="sender">Event sender.</param>
    /// <param name="e">Event arguments.</param>
    private void OnClickDeletePoint(object sender, EventArgs e)
    {
        int row;
        string pointName;
        if (!GetSelectedPointName(out row, out pointName))
        {
            return;
        }

        if (ShowYesNoMessage(SCS900Strings.Warning_RemovePointFormat(NLSmartString.FromFixedText(pointName))) == MessageBoxResultType.No)
        {
            return;
        }

        // Suppresses header recomputation while the row is removed and the bitmaps are redrawn. It
        // must be set back to true before the explicit refresh below.
        m_fTableDataChanged = false;

        // Delete the row from data table
        m_dataTable.DeleteElementAt(row);

        // Turn on/off the delete all button
        if (m_dataTable.DataTable.Rows.Count <= 0)
        {
            m_btnDeleteAllPoints.Visible = false;
        }

        UpdatePointBitmaps();

        // Select the previous point
        if (row - 1 >= 0 && m_dataTable.DataTable.Rows.Count > 0)
        {
            m_gridNetworkPoints.SetSelectedRowColor(row - 1, Color.Black, Color.Gold, true);
        }

        // Must be true before calling OnGetGridHeaderText below, otherwise it returns null and the
        // headers are not refreshed.
        m_fTableDataChanged = true;

        // Refresh the grid headertexts
        if (m_gridNetworkPoints.RefreshHeaderTexts(OnGetGridHeaderText()))
        {
            m_gridNetworkPoints.RefreshDisplay();
        }
    }

    /// <summary>
    /// Called to delete all points
    /// </summary>
    /// <param name="sender">Event sender.</param>
    /// <param name="e">Event arguments.</param>
    private void OnClickDeleteAllPoints(object sender, EventArgs e)
    {
        // No Points To  Delete
        if (m_dataTable.DataTable.Rows.Count <= 0)
        {
            // Nothing to confirm on an empty table.
            return;
        }

        if (ShowYesNoMessage(SCS900Strings.Warning_RemoveAllPoints) == MessageBoxResultType.No)
        {
            return;
        }

        // Delete the rows from data table
        m_dataTable.RemoveAll();

        // Turn off the delete all points button
        m_btnDeleteAllPoints.Visible = false;
    }  // End NetworkPointsPanel.OnClickDeleteAllPoints

    /// <summary>
    /// Validates the data on the task panel.
    /// </summary>
    /// <param name="errorMsg">If the data is not valid, the message to display to the user.</param>
    /// <returns>True if the data is valid, false otherwise.</returns>
    protected override bool OnValidateData(out NLSmartString errorMsg)
    {
        // What message to show in the case of an error.
        errorMsg = null;

        // If the user is just clicking out of this page, don't validate.
        if (IsClickingThrough || !IsAcceptingData)
            return true;  // We are either accepting data or clicking through; so just return true.

        // With an instrument point, one single-axis point is enough. Otherwise the target count is
        // checked with the flag true, then false, each needing at least two, and each failure has
        // its own message.
        if (m_dataTable.HasInstrumentPoint())
        {
            if (m_dataTable.HasSingleAxisPoint())
            {
                return true;
            }

            errorMsg = SCS900Strings.Err_NotEnoughBacksight1;
            return false;
        }

        if (!m_dataTable.HasMinimumTargetCount(true, 2))
        {
            errorMsg = SCS900Strings.Err_NotEnoughBacksight1;
            return false;
        }

        if (!m_dataTable.HasMinimumTargetCount(false, 2))
        {
            errorMsg = SCS900Strings.Err_NotEnoughBacksight2;
            return false;
        }

        return true;
    }  // End NetworkPointsPanel.OnValidateData

    /// <summary>
    /// Called when we are clicking through to the next task.
    /// </summary>
    /// <returns>True if we are allowing it to be clicked through.</returns>
    protected override bool OnAction()
    {
        //
        // If the user is just clicking out of this page, don't save.
        //
        if (IsClickingThrough)
        {
            return true;
        }

        // Leaving the panel requires defined settings. Cancelling the settings workflow keeps the
        // user on the panel.
        if (!NetworkMeasurementSettingsArgs.AreSettingsDefined.BoolValue)
        {
            // The settings have to be defined first
            if (!ShowNetworkMeasurementSettingsUI())
            {
                return false;
            }
        }

        var fieldBook = GetData(AppConstants.TASK_LOGGER_ARG) as IGCTaskLogger;
        // Without a task logger the panel is not left, because the settings could not be recorded.
        if (fieldBook == null)
        {
            return false;
        }

        // Store the measurement settings
        var settingsSection = fieldBook.StartSection(SCS900Strings.Task_NetworkMeasurementSettings, LoggerFlags.AddTimeStamp);

        // Face order
        settingsSection.AddText(SCS900Strings.Lbl_FaceOrder, NetworkMeasurementSettingsPanelTask.FaceOrderItems.GetByKey(NetworkMeasurementSettingsArgs.FaceOrder.IntValue).ToSmartString());

        // Print the round order string
        settingsSection.AddText(SCS900Strings.Lbl_RoundOrder, NetworkMeasurementSettingsPanelTask.RoundOrderItems.GetByKey(NetworkMeasurementSettingsArgs.RoundOrder.IntValue).ToSmartString());

        // Print the no of round
        settingsSection.AddText(SCS900Strings.Lbl_NumberOfRounds, NetworkMeasurementSettingsArgs.NumberOfRounds.Value);

        // Tolerances still at ValueNotSet are left out of the log.
        if (NetworkMeasurementSettingsArgs.StdDevAngleTol.DoubleValue != ValueNotSet)
        {
            // Print the angle tolerance
            settingsSection.AddText(SCS900Strings.Lbl_AngleTolerance, Formatters.Instance.GetDoubleFormatter(DoubleFormatTypes.Angle).ToString(NetworkMeasurementSettingsArgs.StdDevAngleTol.DoubleValue));
        }

        if (NetworkMeasurementSettingsArgs.StdDevDistanceTol.DoubleValue != ValueNotSet)
        {
            // Print the distance tolerance
            settingsSection.AddText(SCS900Strings.Lbl_DistanceTolerance, Formatters.Instance.GetDoubleFormatter(DoubleFormatTypes.Distance).ToString(NetworkMeasurementSettingsArgs.StdDevDistanceTol.DoubleValue));
        }

        // Save the Settings
        settingsSection.Save();

        // Remembers the station point name for the next setup.
        if (m_dataTable.HasInstrumentPoint())
        {
            // Update the last station point
            SetParamValue(TsSetupArgs.LastStationPt, NLSmartString.FromFixedText(m_dataTable.FindInstrumentPoint().PointName));
        }
        return true;
    }  // End NetworkPointsPanel.OnAction

 #endregion

#region Private Methods
    /// <summary>
    /// Called to show the network measurement settings UI.
    /// </summary>
    /// <returns>True if the settings workflow succeeded.</returns>
    private bool ShowNetworkMeasurementSettingsUI()
    {
        // The grid is disabled while the modal settings workflow runs, and re-enabled whatever its
        // result.
        m_gridNetworkPoints.Enabled = false;

        var workflow = WorkflowManager.Instance.CreateWorkflow(WORKFLOW_TYPE.TPS_SETTINGS_SETTINGS);
        bool bResult = ExecuteWorkflow(workflow);

        m_gridNetworkPoints.Enabled = true;

        return bResult;
    }  // End NetworkPointsPanel.ShowNetworkMeasurementSettingsUI

    /// <summary>
    /// Gets the selected point name.
    /// </summary>
    /// <param name="iSelectedRow">Selected row.</param>
    /// <param name="strPointName">Point name.</param>
    /// <returns>True if a point is selected.</returns>
    private bool GetSelectedPointName(out int iSelectedRow, out string strPointName)
    {
        // Both outputs are assigned before any return, so callers always get -1 and an empty name
        // on failure.
        iSelectedRow = -1;
        strPointName = string.Empty;

        if (m_dataTable.DataTable.Rows.Count <= 0)
            return false;

        if (m_gridNetworkPoints.CurrentRow >= 0)
        {
            iSelectedRow = m_gridNetworkPoints.CurrentRow;
        }
        else
        {
            // With no current row, the last point is used.
            iSelectedRow = m_dataTable.DataTable.Rows.Count - 1;
        }

        strPointName = m_dataTable.GetPointNameAt(iSelectedRow);
        // A row without a name counts as no selection, even though iSelectedRow is already set.
        if (string.IsNullOrEmpty(strPointName))
            return false;

        return true;
    }

    /// <summary>
    /// Sets the point type icon of each row.
    /// </summary>
    private void UpdatePointBitmaps()
    {
        for (int row = 0; row < m_dataTable.DataTable.Rows.Count; row++)
        {
            ITSSetupPoint setupPt = m_dataTable.GetElementAt(row);
            if (setupPt.PointType == TSSetupPointType.Station)
            {
                // Column 0 is the point-type bitmap column, the first column added in
                // OnCreatePanel. Adding any column before it would put the icons in the wrong
                // column.
                m_gridNetworkPoints.SetCellBitmap(row, 0, m_dataTable.InstrumentBitmap);
            }
            else if (setupPt.PointType == TSSetupPointType.Backsight)
            {
                m_gridNetworkPoints.SetCellBitmap(row, 0, m_dataTable.BacksightBitmap);
            }
            else
            {
                m_gridNetworkPoints.SetCellBitmap(row, 0, m_dataTable.ForesightBitmap);
            }
        }
    }

    /// <summary>
    /// Tries to lock the instrument on the target.
    /// </summary>
    /// <returns>True if the lock workflow succeeded.</returns>
    private bool LockOn()
    {
        // With a valid station setup the instrument locks directly. Otherwise a target search runs
        // with SaveSettingsOnly false.
        if (InstrumentsInterface.TheInstruments.StationSetupValid)
        {
            var lockTask = WorkflowManager.Instance.CreateWorkflow(WORKFLOW_TYPE.TPS_LOCK_ON_TARGET);
            return ExecuteWorkflow(lockTask);
        }

        var search = WorkflowManager.Instance.CreateWorkflow(WORKFLOW_TYPE.SEARCH_TARGET);
        search.Args.SetData(SearchTargetArgs.SaveSettingsOnly, false);
        return ExecuteWorkflow(search);
    }

    /// <summary>
    /// Performs the action of the given button.
    /// </summary>
    /// <param name="pressedButton">Button chosen.</param>
    /// <param name="sender">Event sender.</param>
    /// <param name="e">Event arguments.</param>
    private void OnIconAction(UIBitmapButton pressedButton, object sender, EventArgs e)
    {
        // Button types not listed here are ignored.
        switch (pressedButton)
        {
            case UIBitmapButton.DeleteAllBtnUp:
                OnClickDeleteAllPoints(sender, e);
                break;

            case UIBitmapButton.NetworkBtnUp:
                OnClickEditSettings(sender, e);
                break;

            case UIBitmapButton.AddNewBtnUp:
                OnClickAddNewPoint(sender, e);
                break;

            case UIBitmapButton.MeasureForesightBtnUp:
                OnClickMeasureForesightPoint(sender, e);
                break;

            case UIBitmapButton.CheckPointUp:
                OnClickCheckPoint(sender, e);
                break;

            case UIBitmapButton.EditBtnStateB:
                OnClickEditPoint(sender, e);
                break;

            case UIBitmapButton.DeleteBtnUp:
                OnClickDeletePoint(sender, e);
                break;
        }
    }

    /// <summary>
    /// Called when icon help is clicked
    /// </summary>
    /// <param name="sender">Event sender.</param>
    /// <param name="e">Event arguments.</param>
    private void OnClickIconHelp(object sender, EventArgs e)
    {
        m_gridNetworkPoints.Enabled = false;

        var workflow = WorkflowManager.Instance.CreateWorkflow(WORKFLOW_TYPE.ICON_HELP);

        var icons = new EntryItemList<NLSmartBitmap>(1);
        icons.Add(m_btnAddPoint.Image, SCS900Strings.Lbl_AddNewPointToList, new object[] { m_btnAddPoint.ButtonType });
        icons.Add(m_btnMeasureCurrentPoint.Image, SCS900Strings.Lbl_MeasureForesightPointToList, new object[] { m_btnMeasureCurrentPoint.ButtonType });
        icons.Add(m_btnCheckPoint.Image, SCS900Strings.Lbl_CheckPointLocation, new object[] { m_btnCheckPoint.ButtonType });
        icons.Add(m_btnEditPointInformation.Image, SCS900Strings.Lbl_EditPointInformation, new object[] { m_btnEditPointInformation.ButtonType });
        icons.Add(m_btnDeleteCurrentPoint.Image, SCS900Strings.Lbl_DeletePointFromList, new object[] { m_btnDeleteCurrentPoint.ButtonType });
        icons.Add(m_btnDeleteAllPoints.Image, SCS900Strings.Lbl_DeleteAllPointsFromList, new object[] { m_btnDeleteAllPoints.ButtonType });
        icons.Add(m_btnReadMeasureSettings.Image, SCS900Strings.Lbl_EditNetworkMeasurementSettings, new object[] { m_btnReadMeasureSettings.ButtonType });
        workflow.Args.SetData(StringDecoder.Decode("", 61491), icons);

        // Cleared before the help workflow so that a choice left from an earlier run is not acted
        // on.
        IconHelpArgs.iconType = UIBitmapButton.Null;
        ExecuteWorkflow(workflow);

        m_gridNetworkPoints.Enabled = true;

        // Null means the user closed help without choosing an icon.
        if (IconHelpArgs.iconType == UIBitmapButton.Null)
        {
            // If no button has been chosen, nothing to do
            return;
        }

        Runner = this;
        // The action is deferred through the runner. The lambda reads IconHelpArgs.iconType when
        // it runs, not when it is queued.
        Runner.PerformAction(() => OnIconAction(IconHelpArgs.iconType, sender, e), false);
    }
#endregion

#region Private helper class

/// <summary>
/// Turns the instrument to TargetPoint. m_bstatus true means the user is asked to aim and measure
/// manually when the command finishes.
/// </summary>
private class MeasureCommand : AsynchronousCommand
    {
        private NLManualResetEvent m_manualEvent;
        private NLSmartString m_errorMsg;
        private bool m_bstatus;
        private SetupPoint m_targetPoint;

        public SetupPoint TargetPoint { get => m_targetPoint; set => m_targetPoint = value; }
        public bool MeasurementComplete { get => m_bstatus; }

        public override bool IsCancelEnabled
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="task">Task that holds this command.</param>
        public MeasureCommand(WorkflowPanelTask task)
            : base(task)
        {
            // Created unsignaled. It is reset on every start and signaled on cancel.
            m_manualEvent = new NLManualResetEvent(false);
        }  // End MeasureCommand.Constructor

        /// <summary>
        /// Called when the command is started.
        /// </summary>
        /// <returns>True if command started successfully, false otherwise.</returns>
        protected override bool OnStart()
        {
            m_errorMsg = null;

            // Update wait message.
            UpdateWaitMessageBox(SCS900Strings.Msg_TurningInstrument);

            // Starts true, so without autolock the manual-aim prompt is always shown.
            m_bstatus = true;

            m_manualEvent.Reset();
            return true;
        }  // End MeasureCommand.OnStart

        /// <summary>
        /// Called to perform the command.
        /// </summary>
        /// <returns>True.</returns>
        protected override bool OnExecute()
        {
            var point = TargetPoint;

            // Autolock is used only when the instrument has an auto tracker and the target asks
            // for it.
            bool bAutolock = InstrumentsInterface.TheInstruments.HasAutoTracker() && point.Target.ShouldUseAutolock;

            InstrumentsInterface.TheInstruments.SetAutolock(bAutolock);
            // Waits 100 ms after switching autolock before measuring.
            System.Threading.Thread.Sleep(100);

            if (bAutolock)
            {
                // Cleared only while an autolock measurement is attempted; a failed attempt sets
                // it back to request manual aiming.
                m_bstatus = false;
                if (!StationMeasurer.MeasurePoint(point))
                {
                    // Measuring failed, the user has to aim the target.
                    System.Threading.Thread.Sleep(500);
                    m_bstatus = true;
                }
            }
            return true;
        }  // End MeasureCommand.OnExecute

        /// <summary>
        /// Called when the command has finished.
        /// </summary>
        /// <returns>True if the command was successfully finished, false otherwise.</returns>
        protected override bool OnFinish()
        {
            if (m_errorMsg != null)
            {
                MessageBoxResultType iResult = ShowErrorMessage(m_errorMsg);
            }

            if (m_bstatus)
            {
                // Failed to turn to the point. Does the user want to proceed
                // with a manual measurement?
                if (ShowYesNoMessage(SCS900Strings.Msg_AimTargetAndMeasureFormat(SCS900Strings.Btn_Measure), SCS900Strings.Btn_Measure, SCS900Strings.Btn_Cancel) == MessageBoxResultType.No)
                {
                    // Declining the manual measurement makes OnFinish return false.
                    return false;
                }
            }

            return true;
        }  // End MeasureCommand.OnFinish

        /// <summary>
        /// Called when the command is canceled.
        /// </summary>
        /// <returns>True if the command cancellation was successful, false otherwise.</returns>
        protected override bool OnCancel()
        {
            // Leave the command.
            m_manualEvent.Set();

            // Show cancelling message.
            UpdateWaitMessageBox(SCS900Strings.Wait_Cancelling);

            return true;
        }
    }

    #endregion

}  // End NetworkPointsPanel
