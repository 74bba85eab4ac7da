/*
 * Shows the points produced by a station setup in a grid with a save check box on each row, and on
 * finish appends each checked point as a control point to the shape object database. The
 * constructor builds the DataTable columns once. OnCreatePanel clears the table, builds the grid
 * with the same column order and calls ProcessResults, which adds one row for each point summary
 * taken from the workflow data. OnAction then walks the rows by index and pairs each row with the
 * summary at the same position in m_theResults, so the rows and the list must keep the same order.
 */
using System.Collections.Generic;
using System.Data;

using Brimeto.Notelib;
using Brimeto.SCS900.Resources;
using Brimeto.SCS900.Framework.Workflow;
using Brimeto.SCS900.Framework.Converter;
using Brimeto.SCS900.UI;
using Brimeto.SCS900.Framework.WorkflowArgs;
using Brimeto.SCS900.Driver.Instrument;

/// <summary>
/// Displays the results that points are to be saved in the database
/// User selects which points to save and then clicks finish.
/// </summary>
internal class SavePointsTask : WorkflowPanelTask
{
  #region "objects"

  IGCStaticTextControl m_panelTitleControl;
  IGCDataGrid m_thePointResultsGrid;
  System.Data.DataTable m_theDataTable;

  /// <summary>
  /// Point summaries in row order: row i of m_theDataTable describes element i, which OnAction
  /// relies on when saving. This is reset to null each time the panel is created.
  /// </summary>
  List<FileReference> m_theResults = null;

  #endregion

  #region Constants

  /// <summary>
  /// Coordinate order setting value that puts Northing before Easting; any other value puts Easting
  /// first.
  /// </summary>
  const int CoordinateOrderYX = 1;

  /// <summary>
  /// Column names shared by the DataTable and the grid bindings, so a name changed in one place
  /// must change in both.
  /// </summary>
  const string PointNameColumn = "PointName";
  const string SaveColumn = "Save";
  const string PointCodeColumn = "PointCode";
  const string NorthingColumn = "Northing";
  const string EastingColumn = "Easting";
  const string ElevationColumn = "Elevation";

  #endregion Constants

  #region Public Properties

  /// <summary>
  /// Get the task name 
  /// </summary>
  public override NLSmartString TaskName
  {
    get
    {
      return SCS900Strings.Task_SavePoints;
    }

  }

  #endregion Public Properties

  #region Constractor

  /// <summary>
  /// Constractor
  /// </summary>
  public SavePointsTask(IWorkflowArgs args)
    : base(args)
  {
    SetUpDataTable();

  }


  #endregion

  #region GUI
  /// <summary>
  /// Creates panel and its schema.
  /// </summary>
  protected override bool OnCreatePanel(IGCExpandablePanel panel, IGCUIFactory UIFactory)
  {
    ShowCancelButton(false);
    ShowBackButton(false);
    // Clearing the table and the results lets the panel be rebuilt without keeping rows from an
    // earlier pass.
    m_theDataTable.Clear();
    m_theResults = null;
    m_panelTitleControl = UIFactory.CreateStaticTextControl();
    m_panelTitleControl.StaticText = SCS900Strings.Lbl_SelectPointsToSave;
    m_panelTitleControl.IsMultiLine = true;
    m_panelTitleControl.HasBorder = false;
    panel.AddControl(m_panelTitleControl);
    m_thePointResultsGrid = UIFactory.CreateDataGrid();
    m_thePointResultsGrid.SetSelectedRowOnGridMouseDown = false;

    // The check box bound to Save sits beside PointName, so the first visible column carries the
    // selection that OnAction reads back.
    IGCDataGridColumn aPointNameColumn = m_thePointResultsGrid.AddCheckBoxColumn(SCS900Strings.Col_PointName, SaveColumn, PointNameColumn);
    IGCDataGridColumn aPointCodeColumn = m_thePointResultsGrid.AddTextColumn(SCS900Strings.Lbl_PointCode, PointCodeColumn);

    // Grid column order must match the order chosen in SetUpDataTable and ProcessResults; all
    // three read the same coordinate order setting.
    if (Brimeto.SCS900.Framework.WorkflowArgs.OpenWOWorkflowArgs.CoordinateOrder.IntValue == CoordinateOrderYX)
    {
      m_thePointResultsGrid.AddTextColumn(SCS900Strings.Column_Northing, NorthingColumn);
      m_thePointResultsGrid.AddTextColumn(SCS900Strings.Col_Easting, EastingColumn);
    }
    else
    {
      m_thePointResultsGrid.AddTextColumn(SCS900Strings.Col_Easting, EastingColumn);
      m_thePointResultsGrid.AddTextColumn(SCS900Strings.Column_Northing, NorthingColumn);
    }

    m_thePointResultsGrid.AddTextColumn(SCS900Strings.Column_Elevation, ElevationColumn);


    // Set up the data.
    m_thePointResultsGrid.DataSource = m_theDataTable;
    panel.AddControl(m_thePointResultsGrid);
    // Fills the table already bound to the grid. If the station setup is not valid, the grid stays
    // empty.
    ProcessResults();
    return true;
  }

  #endregion GUI

  #region Data

  /// <summary>
  /// Prepare the DataTable to store the information.
  /// </summary>
  private void SetUpDataTable()
  {
    m_theDataTable = new DataTable("Pt Calc Results");

    m_theDataTable.Columns.Add(PointNameColumn, typeof(NLSmartString));
    // Save is at column index 1, which OnAction reads by position as aRow[1].
    m_theDataTable.Columns.Add(SaveColumn, typeof(CheckBoxState));
    m_theDataTable.Columns.Add(PointCodeColumn, typeof(NLSmartString));
    if (Brimeto.SCS900.Framework.WorkflowArgs.OpenWOWorkflowArgs.CoordinateOrder.IntValue == CoordinateOrderYX)
    {
      m_theDataTable.Columns.Add(NorthingColumn, typeof(NLSmartString));
      m_theDataTable.Columns.Add(EastingColumn, typeof(NLSmartString));
    }
    else
    {
      m_theDataTable.Columns.Add(EastingColumn, typeof(NLSmartString));
      m_theDataTable.Columns.Add(NorthingColumn, typeof(NLSmartString));
    }
    m_theDataTable.Columns.Add(ElevationColumn, typeof(NLSmartString));
  }

  /// <summary>
  /// Forms the results in a DataTable.
  /// </summary>
  void ProcessResults()
  {
    // Without a valid station setup, no rows are added and m_theResults stays null.
    if (InstrumentsInterface.TheInstruments.StationSetupValid == false)
      return;

    // The summaries come from the object stored in the workflow data under the save-setup-results
    // key.
    StationMeasurer service = GetData(Constants.NLW_SAVE_SETUP_RESULTS) as StationMeasurer;
    m_theResults = service.GetPointSummaries();


    foreach (FileReference aResult in m_theResults)
    {
      if (Brimeto.SCS900.Framework.WorkflowArgs.OpenWOWorkflowArgs.CoordinateOrder.IntValue == CoordinateOrderYX)
      {

        // Row values are positional and follow the table's column order. The point name cell takes
        // Path, the point code cell takes Name, and every row starts checked. Location.y goes to
        // Northing and Location.x to Easting.
        m_theDataTable.Rows.Add(new object[]
        {  
          NLSmartString.FromFixedText(aResult.Path),
          CheckBoxState.CheckBoxChecked,
          NLSmartString.FromFixedText(aResult.Name),
          Formatters.Instance.GetDoubleFormatter(DoubleFormatTypes.Northing).ToString(aResult.Location.y, false, false),
          Formatters.Instance.GetDoubleFormatter(DoubleFormatTypes.Easting).ToString(aResult.Location.x, false, false),
          Formatters.Instance.GetDoubleFormatter(DoubleFormatTypes.Elevation).ToString(aResult.Location.z, false, false),
        });
      }
      else
      {
        m_theDataTable.Rows.Add(new object[]
        {  
          NLSmartString.FromFixedText(aResult.Path),
          CheckBoxState.CheckBoxChecked,
          NLSmartString.FromFixedText(aResult.Name),
          Formatters.Instance.GetDoubleFormatter(DoubleFormatTypes.Easting).ToString(aResult.Location.x, false, false),
          Formatters.Instance.GetDoubleFormatter(DoubleFormatTypes.Northing).ToString(aResult.Location.y, false, false),
          Formatters.Instance.GetDoubleFormatter(DoubleFormatTypes.Elevation).ToString(aResult.Location.z, false, false),
        });
      }
    }

  }
  #endregion Data

  #region Interface

  /// <summary>
  /// Perform a specified action on finish.
  /// </summary>
  protected override bool OnAction()
  {
    FileReference aResult;
    int aCounter = 0;

    for (int aIndex = 0; aIndex < m_theDataTable.Rows.Count; ++aIndex)
    {
      DataRow aRow = m_theDataTable.Rows[aIndex];

      // Index 1 is the Save column. For example, with three rows and only the second one checked,
      // only m_theResults[1] is appended.
      if ((CheckBoxState)aRow[1] == CheckBoxState.CheckBoxChecked)
      { 
        aResult = m_theResults[aIndex];
        InstrumentsInterface.m_theShapeObjectDB.AppendControlPoint(aResult.Location, aResult.Path, aResult.Name);
        aCounter++;
      }
    }
    // With no checked rows, the user is asked whether to go back. Any answer other than Yes falls
    // through to return true, the same result as after saving.
    if (aCounter == 0)
    {
      if (ShowYesNoMessage(SCS900Strings.Lbl_NoPointsSelectedToSave) == Brimeto.SCS900.UI.MessageBoxResultType.Yes)
      {
        // user selected to return stationSetupTask
        return false;
      }
    }

    return true;
  }

  #endregion Interface
}
