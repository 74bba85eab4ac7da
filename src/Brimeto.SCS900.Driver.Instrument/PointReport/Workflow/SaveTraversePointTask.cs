/*
 * Shows the adjusted points of a traverse report in a grid so the user can mark which ones to
 * save, then appends the marked points as control points to the shape object database.
 * OnCreatePanel builds a message label and a grid bound to pointTable, then FillData reads the
 * report from workflow data, drops repeated point names and adds the rest to the table. OnAction
 * checks every marked point's name against the database. On the first clash it stops, so nothing
 * is written until no marked name is already taken. If no point is marked, it asks the user to
 * confirm before finishing.
 */
using System.Collections.Generic;
using System.Windows.Forms;

using Brimeto.Notelib;
using Brimeto.SCS900.Driver.Instrument;
using Brimeto.SCS900.Framework.Data;
using Brimeto.SCS900.Framework.Workflow;

using Brimeto.SCS900.UI;
using Brimeto.SCS900.Resources;

#region SaveTraversePointTask
class SaveTraversePointTask : WorkflowPanelTask
{
    #region Variables

    private IGCStaticTextControl messageText;
    private IGCDynamicDataGrid gridPanel;
    private TraverseResultPointTable pointTable;
    private List<TraverseResultPoint> selectedPoints;

    #endregion

    #region Properties

    public override NLSmartString TaskName
    {
        get
        {
            return SCS900Strings.Task_SavePoints;
        }          
    }

    protected DynamicGridDataTable GridDataSource
    {
        get
        {
            return pointTable;
        }
    }

    #endregion

    #region Private

    #region Methods

    private void CreateDataTable()
    {
        // The table is created once, in the constructor, so it already exists when OnCreatePanel
        // binds it to the grid.
        pointTable = new TraverseResultPointTable( StringDecoder.Decode( "", 59462 ) );
    }//end CreateDataTable

    /// <summary>
    /// Points match by PointName only, so two points with the same name but different coordinates
    /// count as one; the loop scans the whole list even after a match.
    /// </summary>
    private bool ContainsPoint( TraverseResultPoint point )
    {
        bool found = false;
        foreach( TraverseResultPoint selected in selectedPoints )
        {
            if( selected.PointName == point.PointName )
                found = true;
        }
        return found;
    }//end ContainsPoint

    /// <summary>
    /// The first point with a given name is kept. For example, adjusted points A, B, A give
    /// selectedPoints A, B.
    /// </summary>
    private void AddUniquePoint( TraverseResultPoint point )
    {
        if( !ContainsPoint( point ) )
            selectedPoints.Add( point );
    }//end AddUniquePoint

    private void FillData()
    {
        // The workflow data must hold a TraverseReport_Formatted under this key; otherwise the
        // cast gives null and the loop below throws.
        TraverseReport_Formatted report = GetData( WorkflowDataKeys.TraverseReportKey ) as TraverseReport_Formatted;
        selectedPoints.Clear();
        foreach( TraverseResultPoint point in report.AdjustedPoints )
        {
            AddUniquePoint( point );
        }
        foreach( TraverseResultPoint point in selectedPoints )
        {
            pointTable.AddElement( point );
        }
    }//end FillData

    #endregion

    #endregion

    #region Public

    #region Methods

    public SaveTraversePointTask( IWorkflowArgs parameters )
        : base( parameters )
    {
        CreateDataTable();
    }//end SaveTraversePointTask          

    protected override bool OnCreatePanel( IGCExpandablePanel panel, IGCUIFactory UIFactory )
    {
        // Cancel and Back are hidden, so the only ways out of this panel are the action and the
        // workflow's own handling.
        ShowCancelButton( false );
        ShowBackButton( false );
        selectedPoints = new List<TraverseResultPoint>();
        messageText = UIFactory.CreateStaticTextControl();
        messageText.StaticText = SCS900Strings.Lbl_SelectPointsToSave;
        messageText.IsMultiLine = true;
        messageText.HasBorder = false;
        panel.AddControl( messageText );
        gridPanel = UIFactory.CreateDynamicDataGrid();
        // The grid is bound to the table before FillData runs, so the rows added there show up in
        // the grid.
        gridPanel.SetDataTable( GridDataSource );
        panel.AddControl( gridPanel );
        panel.SetMainControl( gridPanel, false );
        // FillData needs selectedPoints, which is created a few lines above.
        FillData();
        return true;
    }//end OnCreatePanel

    protected override bool OnAction()
    {
        // rowNum counts every row and is the table index used for SetRowText and SetFocusToCell;
        // rowSelectedNum counts only marked rows. For example, with row 0 unmarked and row 1
        // marked and taken, rowNum is 1 at the clash.
        int rowSelectedNum = 0;
        int rowNum = 0;
        foreach( TraverseResultPoint point in pointTable.Elements )
        {
            if( point.SaveIt == true )
            {
                IShapeObjectDB shapeDB = InstrumentsInterface.m_theShapeObjectDB;
                if( shapeDB.GetPointByName( point.PointName ) != null )
                {
                    // The message shows the clashing name and a suggested free one. The suggestion
                    // is also written into that row and cell 1 is focused. Returning false keeps
                    // the panel open, and the next press rechecks from the first row.
                    ShowErrorMessage( SCS900Strings.Err_Next_PointFormat( NLSmartString.FromFixedText( point.PointName ), NLSmartString.FromFixedText( shapeDB.GetNextAvailablePointName( point.PointName ) ) ) );
                    pointTable.SetRowText( rowNum, shapeDB.GetNextAvailablePointName( point.PointName ) );
                    gridPanel.SetFocusToCell( rowNum, 1 );
                    return false;
                }
                rowSelectedNum++;
            }
            rowNum++;
        }
        // Zero marked points is allowed only if the user answers Yes.
        if (rowSelectedNum == 0)
        {
            // Ask if the user really wants to continue without saving any point
            if (ShowYesNoMessage(SCS900Strings.Lbl_NoPointsSelectedToSave) == MessageBoxResultType.No)
                return false;
        }
        
        // The second pass runs only after every marked name has passed the check, so a clash never
        // leaves some points saved and others not.
        foreach( TraverseResultPoint point in pointTable.Elements )
        {
            if( point.SaveIt == true )
            {
                InstrumentsInterface.m_theShapeObjectDB.AppendControlPoint( new NLLocation( point.X, point.Y, point.Z ), point.PointName, point.PointCode );
            }
        }
        return true;
    }//end OnAction

    protected override void OnDestroyPanel()
    {
        // Unbinds the table from the grid when the panel is torn down.
        gridPanel.ResetDataTable();
    }//end OnDestroyPanel

    protected override bool OnValidateData( out NLSmartString errorMsg )
    {
        // Validation is left to the grid, which is given IsAcceptingData.
        if( !gridPanel.ValidateData( out errorMsg, IsAcceptingData ) )
            return false;

        return true;
    }//end OnValidateData

    #endregion

    #endregion

}//end SaveTraversePointTask
#endregion
