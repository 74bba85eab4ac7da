/*
 * Shows a traverse reduction report as one of four grids, chosen from a combo box: horizontal
 * distances, horizontal adjustments, vertical distances or vertical adjustments. OnCreatePanel
 * takes the formatted traverse report from the workflow arguments, or an empty one, and keeps it
 * in traverseReport. For each report kind, BuildReportTable fills a DataTable from the station
 * reports, and AddGridColumns titles the grid's columns through GetColumnTitle and binds the
 * table. Only the horizontal distance grid goes into the panel at first; OnReportSelectionChanged
 * later swaps the shown grid by removing the grid for the previous key and adding the grid for the
 * new key. The integer keys 0 to 3 in reportTypes tie together the combo items, the selectedReport
 * and previousReport fields, and the grid the handler picks.
 */
using System;
using System.Collections.Generic;
using Brimeto.Notelib;
using Brimeto.SCS900.Framework.Utilities;
using Brimeto.SCS900.Framework.WorkflowArgs;
using Brimeto.SCS900.Driver.Instrument;
using Brimeto.SCS900.UI;
using Brimeto.SCS900.Resources;
using Brimeto.SCS900.Framework.Workflow;
using System.Data;
using Brimeto.SCS900.Framework.Data;
using Brimeto.SCS900.Framework.Application;

class TraverseDistancesPanel : WorkflowPanelTask
{
    public override NLSmartString TaskName
    {
        get
        {
            return SCS900Strings.Task_TraverseDistances;
        }
    }
    /// <summary>
    /// Combo entries shared by all instances. Keys 0 to 3 are added in the same order as the combo
    /// items, so each key also equals its item's index, which OnCreatePanel relies on when it sets
    /// SelectedIndex from selectedReport.
    /// </summary>
    private static readonly EntryItemList<int> reportTypes;
    /// <summary>
    /// Key of the report whose grid is shown, 0 to 3. previousReport holds the key shown before the
    /// last selection change, so the handler knows which grid to remove.
    /// </summary>
    private int selectedReport;
    private int previousReport;
    /// <summary>
    /// One grid and one table per report kind. AddGridColumns binds each grid to the table of the
    /// same kind, and only one grid is in the panel at a time.
    /// </summary>
    private IGCDataGrid horizontalDistanceGrid;
    private IGCDataGrid horizontalAdjustmentsGrid;
    private IGCDataGrid verticalDistanceGrid;
    private IGCDataGrid verticalAdjustmentsGrid;
    private DataTable horizontalDistanceTable;
    private DataTable horizontalAdjustmentsTable;
    private DataTable verticalDistanceTable;
    private DataTable verticalAdjustmentsTable;
    /// <summary>
    /// Source of every table's rows. It must be set before BuildReportTable runs, since that method
    /// reads its StationReports.
    /// </summary>
    private TraverseReport_Formatted traverseReport;
    private IGCComboBoxControl reportComboBox;
    /// <summary>
    /// The panel given to OnCreatePanel, kept so the selection handler can swap grids in it later.
    /// </summary>
    private IGCExpandablePanel expandablePanel;
    static TraverseDistancesPanel()
    {
        reportTypes = new EntryItemList<int>();
        reportTypes.Add(0, SCS900Strings.Txt_HorizontalDistance);
        reportTypes.Add(1, SCS900Strings.Txt_HorizontalAdjustments);
        reportTypes.Add(2, SCS900Strings.Txt_VerticalDistance);
        reportTypes.Add(3, SCS900Strings.Txt_VerticalAdjustments);
    }
    public TraverseDistancesPanel(IWorkflowArgs args)
        : base(args)
    {
    }

    protected override bool OnAction()
    {
        return true;
    }

    /// <summary>
    /// Never fails: it only clears errorMsg and records the key of the current combo item in
    /// selectedReport.
    /// </summary>
    protected override bool OnValidateData(out NLSmartString errorMsg)
    {
        errorMsg = null;
        selectedReport = ((EntryItem<int>)reportComboBox.SelectedItem).Key;
        return true;
    }

    private void OnReportSelectionChanged(object sender, EventArgs args)
    {
        // The old key is saved before the new one is read. With the default grid chosen below, a
        // previous key of 0, or any value outside 1 to 3, maps to the horizontal distance grid.
        previousReport = selectedReport;
        selectedReport = ((EntryItem<int>)reportComboBox.SelectedItem).Key;
        // Reselecting the same report leaves the panel as it is, so the shown grid is never
        // removed and added back.
        if (selectedReport == previousReport)
        {
            return;
        }
        IGCDataGrid previousGrid = horizontalDistanceGrid;
        if (previousReport == 1)
        {
            previousGrid = horizontalAdjustmentsGrid;
        }
        else if (previousReport == 2)
        {
            previousGrid = verticalDistanceGrid;
        }
        else if (previousReport == 3)
        {
            previousGrid = verticalAdjustmentsGrid;
        }
        // Each branch removes the old grid, adds the new one and makes it the main control; a key
        // outside 0 to 3 changes nothing but still refreshes. Example: going from key 1 to key 2
        // removes horizontalAdjustmentsGrid and shows verticalDistanceGrid.
        int report = selectedReport;
        if (report == 0)
        {
            expandablePanel.RemoveControl(previousGrid);
            expandablePanel.AddControl(horizontalDistanceGrid);
            expandablePanel.SetMainControl(horizontalDistanceGrid, false);
        }
        else if (report == 1)
        {
            expandablePanel.RemoveControl(previousGrid);
            expandablePanel.AddControl(horizontalAdjustmentsGrid);
            expandablePanel.SetMainControl(horizontalAdjustmentsGrid, false);
        }
        else if (report == 2)
        {
            expandablePanel.RemoveControl(previousGrid);
            expandablePanel.AddControl(verticalDistanceGrid);
            expandablePanel.SetMainControl(verticalDistanceGrid, false);
        }
        else if (report == 3)
        {
            expandablePanel.RemoveControl(previousGrid);
            expandablePanel.AddControl(verticalAdjustmentsGrid);
            expandablePanel.SetMainControl(verticalAdjustmentsGrid, false);
        }
        base.RefreshPanelDisplay();
    }

    protected override bool OnCreatePanel(IGCExpandablePanel panel, IGCUIFactory UIFactory)
    {
        TraverseReport_Formatted emptyReport;
        // Both keys start at 0. If setting SelectedIndex below raises OnSelectedItemChanged, the
        // handler then sees the same key 0 and returns before touching the grids and
        // expandablePanel, which are only set further down.
        selectedReport = 0;
        previousReport = 0;
        this.reportComboBox = UIFactory.CreateComboBoxControl();
        this.reportComboBox.WidthType = UIControlWidthType.Full;
        this.reportComboBox.OnSelectedItemChanged += new EventHandler(this.OnReportSelectionChanged);
        foreach (EntryItem<int> item in reportTypes)
        {
            this.reportComboBox.AddItem(item);
        }
        this.reportComboBox.SelectedIndex = selectedReport;
        panel.AddControl(this.reportComboBox);
        TraverseReport_Formatted report;
        // If the arguments hold no formatted report, an empty one with an empty station list is
        // used. Every table then gets its columns but no rows, because the loops in
        // BuildReportTable run zero times.
        if ((report = base.Args.GetData(SCS900StationDriverConstants.SB_DATA_ReducedMeasurements) as TraverseReport_Formatted) == null)
        {
            (emptyReport = new TraverseReport_Formatted()).StationReports = new List<StationReport_Formatted>();
            report = emptyReport;
        }
        this.traverseReport = report;
        this.horizontalDistanceGrid = UIFactory.CreateDataGrid();
        this.horizontalAdjustmentsGrid = UIFactory.CreateDataGrid();
        this.verticalDistanceGrid = UIFactory.CreateDataGrid();
        this.verticalAdjustmentsGrid = UIFactory.CreateDataGrid();
        // Tables are built after traverseReport is set and before AddGridColumns, which reads each
        // table's column count and names.
        this.BuildReportTable(TraverseStationReport.HorizontalDistance, out this.horizontalDistanceTable);
        this.BuildReportTable(TraverseStationReport.HorizontalAdjustments, out this.horizontalAdjustmentsTable);
        this.BuildReportTable(TraverseStationReport.VerticalDistance, out this.verticalDistanceTable);
        this.BuildReportTable(TraverseStationReport.VerticalAdjustments, out this.verticalAdjustmentsTable);
        this.AddGridColumns(ref this.horizontalDistanceTable, ref this.horizontalDistanceGrid);
        this.AddGridColumns(ref this.horizontalAdjustmentsTable, ref this.horizontalAdjustmentsGrid);
        this.AddGridColumns(ref this.verticalDistanceTable, ref this.verticalDistanceGrid);
        this.AddGridColumns(ref this.verticalAdjustmentsTable, ref this.verticalAdjustmentsGrid);
        // Only the horizontal distance grid, key 0, is placed at first, matching the initial
        // selectedReport.
        panel.AddControl(this.horizontalDistanceGrid);
        panel.SetMainControl(this.horizontalDistanceGrid, false);
        this.expandablePanel = panel;
        return true;
    }

    /// <summary>
    /// Maps a DataTable column name to its localized heading. The names must match exactly those
    /// added in BuildReportTable, and any other name throws ArgumentOutOfRangeException, so a new
    /// column needs a new case here.
    /// </summary>
    private NLSmartString GetColumnTitle(string columnName)
    {
        switch (columnName)
        {
            case "Station":
                return SCS900Strings.Col_Station_ForTsSetupUse;
            case "ReverseDistHz":
                return SCS900Strings.Lbl_ReverseDistance;
            case "ForwardComponentHz":
                return SCS900Strings.Lbl_ForwardComponent;
            case "ForwardDifferencefromMeanHz":
                return SCS900Strings.Lbl_ForwardDifference;
            case "ReciprocalComponentHz":
                return SCS900Strings.Lbl_ReciprocalComponent;
            case "ReciprocalDifferencefromMeanHz":
                return SCS900Strings.Lbl_ReciprocalDifference;
            case "MeanedForwardDistanceHz":
                return SCS900Strings.Lbl_MeanedForwardDistance;
            case "FromStation":
                return SCS900Strings.Lbl_FromStation;
            case "AzimuthAdjustment":
                return SCS900Strings.Lbl_AzimuthAdjustment;
            case "AzimuthAdjusted":
                return SCS900Strings.Lbl_AdjustedAzimuth;
            case "NorthingAdjustment":
                return SCS900Strings.Lbl_NorthingAdjustment;
            case "AdjustedNorthing":
                return SCS900Strings.Lbl_AdjustedNorthing;
            case "EastingAdjustment":
                return SCS900Strings.Lbl_EastingAdjustment;
            case "AdjustedEasting":
                return SCS900Strings.Lbl_AdjustedEasting;
            case "VerticalAdjustment":
                return SCS900Strings.Lbl_VertAdjustment;
            case "AdjustedVertical":
                return SCS900Strings.Lbl_AdjustedVertical;
        }
        throw new ArgumentOutOfRangeException("Unexpected column name: " + columnName);
    }

    /// <summary>
    /// Adds one text column per table column, in table order, titled through GetColumnTitle and
    /// bound by column name, then sets the table as the grid's source. Tables from BuildReportTable
    /// have seven columns or three; the vertical adjustments table is the three-column one, and any
    /// count other than three takes the branch that reads indices 0 to 6.
    /// </summary>
    private void AddGridColumns(ref DataTable table, ref IGCDataGrid grid)
    {
        int columnCount = table.Columns.Count;
        if (columnCount != 3)
        {
            string column0 = table.Columns[0].ColumnName;
            string column1 = table.Columns[1].ColumnName;
            string column2 = table.Columns[2].ColumnName;
            string column3 = table.Columns[3].ColumnName;
            string column4 = table.Columns[4].ColumnName;
            string column5 = table.Columns[5].ColumnName;
            string column6 = table.Columns[6].ColumnName;
            grid.AddTextColumn(this.GetColumnTitle(column0), column0);
            grid.AddTextColumn(this.GetColumnTitle(column1), column1);
            grid.AddTextColumn(this.GetColumnTitle(column2), column2);
            grid.AddTextColumn(this.GetColumnTitle(column3), column3);
            grid.AddTextColumn(this.GetColumnTitle(column4), column4);
            grid.AddTextColumn(this.GetColumnTitle(column5), column5);
            grid.AddTextColumn(this.GetColumnTitle(column6), column6);
        }
        else
        {
            string column0 = table.Columns[0].ColumnName;
            string column1 = table.Columns[1].ColumnName;
            string column2 = table.Columns[2].ColumnName;
            grid.AddTextColumn(this.GetColumnTitle(column0), column0);
            grid.AddTextColumn(this.GetColumnTitle(column1), column1);
            grid.AddTextColumn(this.GetColumnTitle(column2), column2);
        }
        grid.DataSource = table;
    }

    private void BuildReportTable(TraverseStationReport report, out DataTable table)
    {
        // Each call creates a fresh table named REPORT_NAME; the out parameter hands it to the
        // caller's field.
        table = new DataTable(SCS900StationDriverConstants.REPORT_NAME);
        DataTable dataTable = table;
        switch (report)
        {
            // DataRowCollection.Add with an object array fills columns by position, so each row
            // array must list its values in the same order as the columns added above it.
            case TraverseStationReport.HorizontalDistance:
                dataTable.Columns.Add("Station", typeof(string));
                dataTable.Columns.Add("ReverseDistHz", typeof(INLFormattableSmartString));
                dataTable.Columns.Add("ForwardComponentHz", typeof(INLFormattableSmartString));
                dataTable.Columns.Add("ForwardDifferencefromMeanHz", typeof(INLFormattableSmartString));
                dataTable.Columns.Add("ReciprocalComponentHz", typeof(INLFormattableSmartString));
                dataTable.Columns.Add("ReciprocalDifferencefromMeanHz", typeof(INLFormattableSmartString));
                dataTable.Columns.Add("MeanedForwardDistanceHz", typeof(INLFormattableSmartString));
                foreach (StationReport_Formatted stationReport in this.traverseReport.StationReports)
                {
                    dataTable.Rows.Add(new object[]
                    {
                        stationReport.m_ReducedHDReport.stationName,
                        stationReport.m_ReducedHDReport.reverseDistanceHz,
                        stationReport.m_ReducedHDReport.forwardComponentHz,
                        stationReport.m_ReducedHDReport.forwardDifferencefromMeanHz,
                        stationReport.m_ReducedHDReport.reciprocalComponentHz,
                        stationReport.m_ReducedHDReport.reciprocalDifferencefromMeanHz,
                        stationReport.m_ReducedHDReport.meanedForwardDistanceHz
                    });
                }
                break;
            case TraverseStationReport.HorizontalAdjustments:
                dataTable.Columns.Add("FromStation", typeof(string));
                dataTable.Columns.Add("AzimuthAdjustment", typeof(INLFormattableSmartString));
                dataTable.Columns.Add("AzimuthAdjusted", typeof(INLFormattableSmartString));
                // A CoordinateOrder value of 1 puts the northing columns before the easting
                // columns; any other value puts easting first. The row loop checks the same
                // setting, so each value stays aligned with its column.
                if (OpenWOWorkflowArgs.CoordinateOrder.IntValue == 1)
                {
                    dataTable.Columns.Add("NorthingAdjustment", typeof(INLFormattableSmartString));
                    dataTable.Columns.Add("AdjustedNorthing", typeof(INLFormattableSmartString));
                    dataTable.Columns.Add("EastingAdjustment", typeof(INLFormattableSmartString));
                    dataTable.Columns.Add("AdjustedEasting", typeof(INLFormattableSmartString));
                }
                else
                {
                    dataTable.Columns.Add("EastingAdjustment", typeof(INLFormattableSmartString));
                    dataTable.Columns.Add("AdjustedEasting", typeof(INLFormattableSmartString));
                    dataTable.Columns.Add("NorthingAdjustment", typeof(INLFormattableSmartString));
                    dataTable.Columns.Add("AdjustedNorthing", typeof(INLFormattableSmartString));
                }
                foreach (StationReport_Formatted stationReport in this.traverseReport.StationReports)
                {
                    if (OpenWOWorkflowArgs.CoordinateOrder.IntValue == 1)
                    {
                        // By position, AzimuthAdjusted fills the AzimuthAdjustment column and
                        // AdjustedAzimuth fills the AzimuthAdjusted column.
                        dataTable.Rows.Add(new object[]
                        {
                            stationReport.m_HAdjustment.FromStationName,
                            stationReport.m_HAdjustment.AzimuthAdjusted,
                            stationReport.m_HAdjustment.AdjustedAzimuth,
                            stationReport.m_HAdjustment.NorthingAdjustment,
                            stationReport.m_HAdjustment.AdjustedNorthing,
                            stationReport.m_HAdjustment.EastingAdjustment,
                            stationReport.m_HAdjustment.AdjustedEasting
                        });
                    }
                    else
                    {
                        dataTable.Rows.Add(new object[]
                        {
                            stationReport.m_HAdjustment.FromStationName,
                            stationReport.m_HAdjustment.AzimuthAdjusted,
                            stationReport.m_HAdjustment.AdjustedAzimuth,
                            stationReport.m_HAdjustment.EastingAdjustment,
                            stationReport.m_HAdjustment.AdjustedEasting,
                            stationReport.m_HAdjustment.NorthingAdjustment,
                            stationReport.m_HAdjustment.AdjustedNorthing
                        });
                    }
                }
                break;
            // The vertical values go into the same column names as the horizontal distance table,
            // so GetColumnTitle gives both grids the same headings.
            case TraverseStationReport.VerticalDistance:
                dataTable.Columns.Add("Station", typeof(string));
                dataTable.Columns.Add("ReverseDistHz", typeof(INLFormattableSmartString));
                dataTable.Columns.Add("ForwardComponentHz", typeof(INLFormattableSmartString));
                dataTable.Columns.Add("ForwardDifferencefromMeanHz", typeof(INLFormattableSmartString));
                dataTable.Columns.Add("ReciprocalComponentHz", typeof(INLFormattableSmartString));
                dataTable.Columns.Add("ReciprocalDifferencefromMeanHz", typeof(INLFormattableSmartString));
                dataTable.Columns.Add("MeanedForwardDistanceHz", typeof(INLFormattableSmartString));
                foreach (StationReport_Formatted stationReport in this.traverseReport.StationReports)
                {
                    dataTable.Rows.Add(new object[]
                    {
                        stationReport.m_ReducedVDReport.stationName,
                        stationReport.m_ReducedVDReport.reverseDistanceVt,
                        stationReport.m_ReducedVDReport.forwardComponentVt,
                        stationReport.m_ReducedVDReport.forwardDifferencefromMeanVt,
                        stationReport.m_ReducedVDReport.reciprocalComponentVt,
                        stationReport.m_ReducedVDReport.reciprocalDifferencefromMeanVt,
                        stationReport.m_ReducedVDReport.meanedForwardDistanceVt
                    });
                }
                break;
            // This table has only three columns, which sends it down the three-column branch of
            // AddGridColumns.
            case TraverseStationReport.VerticalAdjustments:
                dataTable.Columns.Add("FromStation", typeof(string));
                dataTable.Columns.Add("VerticalAdjustment", typeof(INLFormattableSmartString));
                dataTable.Columns.Add("AdjustedVertical", typeof(INLFormattableSmartString));
                foreach (StationReport_Formatted stationReport in this.traverseReport.StationReports)
                {
                    dataTable.Rows.Add(new object[]
                    {
                        stationReport.m_VAdjustment.FromStationName,
                        stationReport.m_VAdjustment.verticalAdjustment,
                        stationReport.m_VAdjustment.adjustedVertical
                    });
                }
                break;
        }
    }
}
