/*
 * Shows the traverse as a grid of setups, one row per set with station, backsight and foresight
 * names and heights, and runs the add, remeasure, delete-last and delete-all commands. RefreshData
 * reloads the TraverseSetCollection from the shape database into SetupTableDataSource and marks
 * the last row. OnGetHeaderTexts fires on each cell change, tracks whether the last row is active
 * and rebuilds the buttons through SetMeasureBtn. Add and remeasure hand over to
 * PointNameHeightSetupTask through two workflow data entries: the set to remeasure and its
 * predecessor. An add clears both. The Adjust action validates that the traverse has enough setups
 * and closes on control points.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Brimeto.Notelib;
using Brimeto.SCS900.Driver.Instrument;
using Brimeto.SCS900.Framework.Position;
using Brimeto.SCS900.Framework.Utilities;
using Brimeto.SCS900.Framework.Workflow;
using Brimeto.SCS900.Framework.WorkflowArgs;
using Brimeto.SCS900.Resources;
using Brimeto.SCS900.UI;

internal class TraverseMeasurementTableTask : WorkflowPanelTask
{
    #region UI fields
    private IGCDataGrid SetupTable;

    IGCCompoundControl measurementTableCompoundControl;

    private IGCStaticTextControl traverseMeasurementTableStatText;
    private IGCBitmapButtonControl AdjustBitmapButton;

    private IGCCompoundControl commandMenuCompoundControl;
    private IGCBitmapButtonControl addTraverseMeasurementButton;
    private IGCBitmapButtonControl remeasureTraverseMeasurementButton;
    private IGCBitmapButtonControl deleteTraverseMeasurementButton;
    private IGCBitmapButtonControl deleteAllTraverseMeasurementButton;
    #endregion

    /// <summary>
    /// Row model behind the grid. Its rows follow the order of session.TraversePointSets, which the
    /// remeasure handler relies on when it indexes by CurrentRow.
    /// </summary>
    private TraversePointTable SetupTableDataSource;

    /// <summary>
    /// Taken from the workflow data once, then reloaded from the shape database on every refresh.
    /// </summary>
    protected TraverseSetCollection session;
    protected IGCUIFactory uiFactory;
    internal IGCExpandablePanel expandablePanel;
    /// <summary>
    /// Set by RefreshData when at least one row loads. Only the delete handlers clear it, just
    /// before they refresh.
    /// </summary>
    private bool TraversePointsExisted;

    private bool IsTraverseTransformed;

    /// <summary>
    /// True when the active row, or the row selected after a refresh, is the last one. It controls
    /// whether the delete command is offered.
    /// </summary>
    private bool isLastRowSelected;

    public override NLSmartString TaskName
    {
        get
        {
            return SCS900Strings.Task_TraverseMeasurementTable;
        }
    }

    public TraverseMeasurementTableTask(IWorkflowArgs args)
        : base(args)
    {
        SetActionButtonText(SCS900Strings.Btn_Adjust);
    }

    protected override bool OnCreatePanel(IGCExpandablePanel panel, IGCUIFactory UIFactory)
    {
        panel.ShouldHideTitle = true;

        SetupTable = null;
        // Clears both handover entries, so the setup task opens in add mode unless a remeasure
        // sets them again.
        SetData(StringDecoder.Decode("", 57641), null);
        SetData(StringDecoder.Decode("", 57882), null);
        SetupTableDataSource = new TraversePointTable(StringDecoder.Decode("", 61978));

        // The grid does not exist yet at this point, so RefreshData skips its grid steps. Those
        // steps are repeated below once the grid is bound.
        RefreshData();

        traverseMeasurementTableStatText = UIFactory.CreateStaticTextControl();
        traverseMeasurementTableStatText.StaticText = SCS900Strings.Task_TraverseMeasurementTable;
        traverseMeasurementTableStatText.TextFontType = UIFontType.Standard;

        AdjustBitmapButton = UIFactory.CreateBitmapButtonControl(UIBitmapButton.BtnAdjust, false);
        AdjustBitmapButton.Click += new EventHandler(this.CommandMenu_Click);

        measurementTableCompoundControl = UIFactory.CreateCompoundControl();
        measurementTableCompoundControl.ShouldShowDivider = true;
        measurementTableCompoundControl.AddLeftControl(traverseMeasurementTableStatText);
        measurementTableCompoundControl.AddRightControl(AdjustBitmapButton);
        panel.AddControl(measurementTableCompoundControl);

        addTraverseMeasurementButton = UIFactory.CreateBitmapButtonControl(UIBitmapButton.BtnAddPoint);
        addTraverseMeasurementButton.Click += new EventHandler(this.AddTraverseMeasurementBtn_Click);
        remeasureTraverseMeasurementButton = UIFactory.CreateBitmapButtonControl(UIBitmapButton.BtnRemeasureData);
        remeasureTraverseMeasurementButton.Click += new EventHandler(this.RemeasureTraverseMeasurementBtn_Click);
        deleteTraverseMeasurementButton = UIFactory.CreateBitmapButtonControl(UIBitmapButton.BtnDeletePointData);
        deleteTraverseMeasurementButton.Click += new EventHandler(this.DeleteTraverseMeasurementBtn_Click);
        deleteAllTraverseMeasurementButton = UIFactory.CreateBitmapButtonControl(UIBitmapButton.BtnDeleteData);
        deleteAllTraverseMeasurementButton.Click += new EventHandler(this.DeleteAllTraverseMeasurementBtn_Click);

        commandMenuCompoundControl = UIFactory.CreateCompoundControl();
        panel.AddControl(commandMenuCompoundControl);

        // Mouse down selects a row, and every cell change calls OnGetHeaderTexts, which keeps the
        // command buttons in step with the selection.
        SetupTable = UIFactory.CreateDataGrid();
        SetupTable.SetSelectedRowOnGridMouseDown = true;
        SetupTable.OnGetHeaderTextsWhenCellChanged += OnGetHeaderTexts;

        SetupTable.AddTextColumn(PointLabels.StationPointLabel, PointLabels.StationPointLabel.ToString());
        SetupTable.AddTextColumn(PointLabels.InstrumentHeightLabel, PointLabels.InstrumentHeightLabel.ToString());
        SetupTable.AddTextColumn(PointLabels.BacksightPointLabel, PointLabels.BacksightPointLabel.ToString());
        SetupTable.AddTextColumn(PointLabels.BacksightTargetHeightLabel, PointLabels.BacksightTargetHeightLabel.ToString());
        SetupTable.AddTextColumn(PointLabels.ForesightPointLabel, PointLabels.ForesightPointLabel.ToString());
        SetupTable.AddTextColumn(PointLabels.ForesightTargetHeightLabel, PointLabels.ForesightTargetHeightLabel.ToString());

        SetupTable.DataSource = SetupTableDataSource.DataTable;
        IsTraverseTransformed = true;

        panel.AddControl(SetupTable);

        // Starts with the last row shown and highlighted, because that is the row the delete
        // command acts on.
        if (SetupTableDataSource.DataTable.Rows.Count > 0)
        {
            SetupTable.EnsureRowVisible(SetupTableDataSource.DataTable.Rows.Count - 1);
            SetupTable.SetSelectedRowColor(SetupTableDataSource.DataTable.Rows.Count - 1, Color.Black, Color.Gold, true);
            SetupTable.RefreshHeaderTexts(OnGetHeaderTexts());
            isLastRowSelected = true;
        }

        SetMeasureBtn();

        panel.SetMainControl(SetupTable, false);

        return true;
    }


    #region UI Control

    /// <summary>
    /// Rebuilds the button strip from scratch. Add is always shown; remeasure and delete-all appear
    /// once rows exist; delete appears only when the last row is active. Example: with three rows
    /// and row 1 active, the strip shows add, remeasure and delete-all.
    /// </summary>
    private void SetMeasureBtn()
    {

        commandMenuCompoundControl.RemoveAllControls();

        commandMenuCompoundControl.AddLeftControl(addTraverseMeasurementButton);

        if (TraversePointsExisted)
        {
            commandMenuCompoundControl.AddLeftControl(remeasureTraverseMeasurementButton);


            if (isLastRowSelected)
            {
                commandMenuCompoundControl.AddLeftControl(deleteTraverseMeasurementButton);
            }

            commandMenuCompoundControl.AddRightControl(deleteAllTraverseMeasurementButton);
        }

        commandMenuCompoundControl.RefreshDisplay();
    }

    private void RefreshData()
    {
        // Empties both the row model and the bound grid before reloading, so rows are not added
        // twice.
        this.SetupTableDataSource.RemoveAll();

        if (SetupTable != null)
        {
            this.SetupTable.DataSource.Clear();
        }

        if (this.session == null)
        {
            this.session = GetData(StringDecoder.Decode("", 63060)) as TraverseSetCollection;
        }

        // Reloads from the shape database on each refresh, so changes made there, such as a
        // deactivated set, show up in the grid.
        this.session.LoadTraverseSets(InstrumentsInterface.m_theShapeObjectDB);

        foreach (ITSTraversePointSet pointSet in this.session.TraversePointSets)
        {
            SetupTableDataSource.AddElement(pointSet);
        }

        if (SetupTableDataSource.DataTable.Rows.Count >= 1)
        {
            TraversePointsExisted = true;
        }

        if (SetupTable != null
            && SetupTableDataSource.DataTable.Rows.Count >= 1)
        {
            SetupTable.EnsureRowVisible(SetupTableDataSource.DataTable.Rows.Count - 1);
            SetupTable.SetSelectedRowColor(SetupTableDataSource.DataTable.Rows.Count - 1, Color.Black, Color.Gold, true);
            SetupTable.RefreshHeaderTexts(OnGetHeaderTexts());
            isLastRowSelected = true;
        }
    }

    /// <summary>
    /// Acts as the grid's cell-change callback. It recomputes isLastRowSelected from ActivatedRow,
    /// highlights that row, rebuilds the buttons and returns the default column names.
    /// </summary>
    private IEnumerable<NLSmartString> OnGetHeaderTexts()
    {
        isLastRowSelected = false;

        if (SetupTable.ActivatedRow == (SetupTable.DataSource.Rows.Count - 1))
        {
            isLastRowSelected = true;
        }

        SetupTable.SetSelectedRowColor(SetupTable.ActivatedRow, Color.Black, Color.Gold, true);

        SetMeasureBtn();

        return SetupTableDataSource.DefaultColumnNames;
    }
    #endregion
    #region UI Help Fuctions

    private void AddTraverseMeasurementBtn_Click(object sender, EventArgs events)
    {
        // The predecessor entry is cleared before switching tasks, and the remeasure entry after
        // OnClickToTask returns.
        this.SetData(StringDecoder.Decode("", 57641), null);
        this.OnClickToTask(typeof(PointNameHeightSetupTask));
        this.SetData(StringDecoder.Decode("", 57882), null);
    }

    /// <summary>
    /// Hands over row r as the set to remeasure and row r-1, if it exists, as its predecessor.
    /// Example: selecting row 2 passes sets 2 and 1; selecting row 0 leaves the predecessor null.
    /// </summary>
    private void RemeasureTraverseMeasurementBtn_Click(object sender, EventArgs events)
    {
        SetData(StringDecoder.Decode("", 57641), null);

        // With no selected row, the predecessor entry stays cleared and the setup task is not
        // opened.
        if (SetupTable.CurrentRow < 0)
            return;

        if (SetupTable.CurrentRow - 1 >= 0)
        {
            TraversePointSet previousTraversePointSet = System.Linq.Enumerable.ElementAt<ITSTraversePointSet>(this.session.TraversePointSets, SetupTable.CurrentRow - 1) as TraversePointSet;
            SetData(StringDecoder.Decode("", 57641), previousTraversePointSet);
        }

        TraversePointSet traverseMeasurementForSelectedRow = System.Linq.Enumerable.ElementAt<ITSTraversePointSet>(this.session.TraversePointSets, SetupTable.CurrentRow) as TraversePointSet;

        SetData(StringDecoder.Decode("", 57882), traverseMeasurementForSelectedRow);

        OnClickToTask(typeof(PointNameHeightSetupTask));
    }

    /// <summary>
    /// After confirmation, a new traverse setup group is added in the shape database. A
    /// non-positive id stops the handler before any state changes; otherwise the flags are reset
    /// and the grid is reloaded.
    /// </summary>
    private void DeleteAllTraverseMeasurementBtn_Click(object sender, EventArgs events)
    {
        if (ShowMessageBox(SCS900Strings.Msg_ResumeLastTraverseMeasurement, MessageBoxType.YesNo) !=
            MessageBoxResultType.Yes)
        {
            return;
        }

        int AddTraverseSetupGroupID = InstrumentsInterface.m_theShapeObjectDB.AddTraverseSetupGroup();

        if (AddTraverseSetupGroupID <= 0) return;

        this.TraversePointsExisted = false;
        this.isLastRowSelected = false;

        RefreshData();
        RefreshPanelDisplay();
        OnGetHeaderTexts();
    }

    /// <summary>
    /// Uses the selected row, or the last row when nothing is selected. It returns false for an
    /// empty table or an empty point name. Example: with 4 rows and no selection, firstRow is 3.
    /// </summary>
    private bool GetFirstRow(out int firstRow, out string name)
    {
        firstRow = -1;
        name = string.Empty;

        if (SetupTableDataSource.DataTable.Rows.Count <= 0)
        {
            return false;
        }

        if (SetupTable.CurrentRow >= 0)
        {
            firstRow = SetupTable.CurrentRow;
        }
        else
        {
            if (SetupTableDataSource.DataTable.Rows.Count > 0)
            {
                firstRow = SetupTableDataSource.DataTable.Rows.Count - 1;
            }
        }

        name = SetupTableDataSource.GetPointNameAt(firstRow);


        if (string.IsNullOrEmpty(name))
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// The prompt names the selected row's point, while the session's last set is the one
    /// deactivated. The button is only offered while the last row is active.
    /// </summary>
    private void DeleteTraverseMeasurementBtn_Click(object sender, EventArgs events)
    {
        int iFirstRow;

        string name;

        if (!GetFirstRow(out iFirstRow, out name)) return;

        if (ShowYesNoMessage(SCS900Strings.Warning_RemovePointFormat(NLSmartString.FromFixedText(name))) ==
            MessageBoxResultType.No)
        {
            return;
        }

        bool IsDeactivated = (session.TraversePointSets.Last() as TraversePointSet).DeactivateSetup();

        if (!IsDeactivated) return;

        TraversePointsExisted = false;
        this.isLastRowSelected = false;

        RefreshData();
        RefreshPanelDisplay();
        OnGetHeaderTexts();
    }

    #endregion

    private IActionRunner myActionRunner { get; set; }

    /// <summary>
    /// Offers the same commands as SetMeasureBtn, under the same conditions, as an icon menu, and
    /// disables the grid while the menu runs. The choice comes back through the static
    /// IconHelpArgs.iconType, which is reset to NoValue first so a cancelled menu runs nothing.
    /// </summary>
    private void CommandMenu_Click(object sender, EventArgs events)
    {
        IWorkflow menuWorkflow = null;
        EntryItemList<NLSmartBitmap> entryItemList = null;

        SetupTable.Enabled = false;

        menuWorkflow = WorkflowManager.Instance.CreateWorkflow(WORKFLOW_TYPE.Test);

        entryItemList = new EntryItemList<NLSmartBitmap>(1);

        entryItemList.Add(addTraverseMeasurementButton.Image, SCS900Strings.Lbl_AddTraverseStation, addTraverseMeasurementButton.ButtonType);

        if (TraversePointsExisted)
        {
            entryItemList.Add(remeasureTraverseMeasurementButton.Image,
                              SCS900Strings.Lbl_ReMeasureTraverseStation,
                              remeasureTraverseMeasurementButton.ButtonType);

            if (isLastRowSelected)
            {
                entryItemList.Add(deleteTraverseMeasurementButton.Image,
                                  SCS900Strings.Lbl_DeleteTraversePoints,
                                  deleteTraverseMeasurementButton.ButtonType);
            }

            entryItemList.Add(deleteAllTraverseMeasurementButton.Image,
                  SCS900Strings.Lbl_DeleteAllTraversePoints,
                  deleteAllTraverseMeasurementButton.ButtonType);
        }

        menuWorkflow.Args.SetData(StringDecoder.Decode("", 61491), entryItemList);

        IconHelpArgs.iconType = UIBitmapButton.NoValue;

        this.ExecuteWorkflow(menuWorkflow);

        SetupTable.Enabled = true;

        if (IconHelpArgs.iconType != UIBitmapButton.NoValue)
        {
            myActionRunner = this;
            myActionRunner.PerformAction(() => OnUIBitmapButtonDown(IconHelpArgs.iconType, sender, events), false);
        }
    }
    /// <summary>
    /// Maps the chosen menu icon to its button handler; any other icon is ignored.
    /// </summary>
    private void OnUIBitmapButtonDown(UIBitmapButton button, object sender, EventArgs events)
    {
        switch (button)
        {
            case UIBitmapButton.BtnAddPoint:
                AddTraverseMeasurementBtn_Click(sender, events);
                break;
            case UIBitmapButton.BtnRemeasureData:
                RemeasureTraverseMeasurementBtn_Click(sender, events);
                break;
            case UIBitmapButton.BtnDeletePointData:
                DeleteTraverseMeasurementBtn_Click(sender, events);
                break;
            case UIBitmapButton.BtnDeleteData:
                DeleteAllTraverseMeasurementBtn_Click(sender, events);
                break;
            default:
                break;
        }
    }

    protected override bool OnValidateData(out NLSmartString errorMsg)
    {
        errorMsg = NLSmartString.Empty;

        // The traverse checks run only when data is being accepted and not clicked through. They
        // require at least two setups, and both the station and foresight of the last setup must
        // be matched to control.
        if (!IsClickingThrough && IsAcceptingData)
        {
            if (SetupTableDataSource.DataTable.Rows.Count < 2)
            {
                errorMsg = SCS900Strings.Err_MinTraverseMeasurments;
                return false;
            }
            TraverseRow lastRow = SetupTableDataSource.GetRowAt(SetupTableDataSource.DataTable.Rows.Count - 1) as TraverseRow;

            if (!(lastRow.TraversePoints.StationPoint as TsSetupPoint).ControlMatched
                || !(lastRow.TraversePoints.ForesightPoint as TsSetupPoint).ControlMatched
                )
            {
                errorMsg = SCS900Strings.Err_OpenTraverse;
                return false;
            }
        }
        // Whenever a row exists, the scale factor is derived from the first station's location,
        // even when the checks above were skipped.
        if (SetupTableDataSource.DataTable.Rows.Count >= 1)
        {
            TraverseRow firstRow = SetupTableDataSource.GetRowAt(0) as TraverseRow;

            InstrumentsInterface.TheInstruments.GenerateTsScaleFactorFromProjection((firstRow.TraversePoints.StationPoint as TsSetupPoint).Location);
        }

        return true;
    }

    /// <summary>
    /// All the work happens during validation; the action only reports success.
    /// </summary>
    protected override bool OnAction()
    {
        return true;
    }

}
