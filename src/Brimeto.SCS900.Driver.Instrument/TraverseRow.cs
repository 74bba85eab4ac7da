using Brimeto.SCS900.Resources;
using Brimeto.SCS900.Framework.Utilities;
using Brimeto.SCS900.Framework.Position;
using Brimeto.SCS900.Framework.Converter;
using Brimeto.SCS900.Framework.Workflow;
using Brimeto.SCS900.Framework.WorkflowArgs;
using Brimeto.SCS900.UI;

using Brimeto.Notelib;


/// ************************************************************************
/// <summary>
/// This row of the summary table
/// </summary>
/// ************************************************************************
class TraverseRow :BaseDynamicGridRow
{
	#region Variables
	/// <summary>
	/// Height value shown as the missing marker instead of a number. The comparison is exact, so
	/// only this precise value counts as missing.
	/// </summary>
	private const double MISSING_DOUBLE = -9.99e+27;
	private ITSTraversePointSet _TraversePointSet;
	#endregion

	#region Public properties

	/// <summary>
	/// Retrieves the traverse point set for this row of the summary table.
	/// </summary>
	public ITSTraversePointSet TraversePoints
	{
		get { return _TraversePointSet; }
	}

	#endregion Public properties

    #region Construction
	/// <summary>
	/// Initializes an instance of TraverseRow.
	/// </summary>
	public TraverseRow(ITSTraversePointSet StationPoints)
	{
		_TraversePointSet = StationPoints;
	}
	#endregion

	#region Public methods
	/// ************************************************************************
	/// <summary>
	/// Populate the heights (but not the names) for IN dynamic table based on set.
	/// </summary>
	/// ************************************************************************
	public void FillHeightCells()
	{
        // Add height only
        ITSSetupPoint sta = _TraversePointSet.StationPoint;
        ITSSetupPoint bksgt = _TraversePointSet.BacksightPoint;
        ITSSetupPoint fs = _TraversePointSet.ForesightPoint;
        // This only sets cells that already exist under these labels. Unlike the Add*Cells
        // methods, it writes the height as-is, with no check against MISSING_DOUBLE.
        base.SetDoubleCellValue(PointLabels.InstrumentHeightLabel, sta.Height);
		base.SetDoubleCellValue(PointLabels.BacksightTargetHeightLabel, bksgt.Height);
		base.SetDoubleCellValue(PointLabels.ForesightTargetHeightLabel, fs.Height);
	}

    /// ************************************************************************
    /// <summary>
    /// Populate the station name and height for summary table based on set.
    /// </summary>
    /// ************************************************************************
    public void AddStationCells()
    {
        // Adds the station name and instrument height as read-only cells. Heights are formatted
        // with Meters3_FOOT4 unless they equal MISSING_DOUBLE.
        ITSSetupPoint sta = _TraversePointSet.StationPoint;
        base.AddReadonlyCell(NLSmartString.FromFixedText(sta.PointName),
				PointLabels.StationPointLabel);
        base.AddReadonlyCell(sta.Height != MISSING_DOUBLE ? Formatters.Instance.GetDoubleFormatter(DoubleFormatTypes.Meters3_FOOT4)
            .ToString(sta.Height, false, false) : NLConstants.NL_MISSING_SMARTSTRING,
                    PointLabels.InstrumentHeightLabel);
    }

    /// ************************************************************************
    /// <summary>
    /// Populate the backsight name and height for summary table based on set.
    /// </summary>
    /// ************************************************************************
    public void AddBacksightCells()
    {
        ITSSetupPoint bksgt = _TraversePointSet.BacksightPoint;
        base.AddReadonlyCell(NLSmartString.FromFixedText(bksgt.PointName),
				PointLabels.BacksightPointLabel);
        base.AddReadonlyCell(bksgt.Height != MISSING_DOUBLE ? Formatters.Instance.GetDoubleFormatter(DoubleFormatTypes.Meters3_FOOT4)
            .ToString(bksgt.Height, false, false) : NLConstants.NL_MISSING_SMARTSTRING,
                    PointLabels.BacksightTargetHeightLabel);
    }

    /// ************************************************************************
    /// <summary>
    /// Populate the foresight name and height for summary table based on set.
    /// </summary>
    /// ************************************************************************
    public void AddForesightCells()
    {
        ITSSetupPoint fs = _TraversePointSet.ForesightPoint;
        base.AddReadonlyCell(NLSmartString.FromFixedText(fs.PointName),
				PointLabels.ForesightPointLabel);
        base.AddReadonlyCell(fs.Height != MISSING_DOUBLE ? Formatters.Instance.GetDoubleFormatter(DoubleFormatTypes.Meters3_FOOT4)
            .ToString(fs.Height, false, false) : NLConstants.NL_MISSING_SMARTSTRING,
                    PointLabels.ForesightTargetHeightLabel);
    }

    /// ************************************************************************
    /// <summary>
    /// Retrieves the point name text.
    /// </summary>
    /// ************************************************************************
    public string GetPointName()
    {
        // Only the station name is read. An empty string comes back when no station cell exists or
        // the cell is not a read-only cell.
        DataGridReadonlyCell ptNumCell = GetCellByHeaderText(PointLabels.StationPointLabel) as DataGridReadonlyCell;
        if (ptNumCell != null)
        {
            return ptNumCell.Text.ToString();
        }
        else
        {
            return string.Empty;
        }
    }
    #endregion

}
