/*
 * Shows traverse point sets in a grid whose six columns are station, instrument height, backsight
 * point and target height, and foresight point and target height. CreateElementRow builds a
 * TraverseRow for each set. GetElement and GetPointNameAt cast grid rows back to TraverseRow and
 * return null for any other row. The table also holds three point bitmaps, loaded in the
 * constructor and disposed by the finalizer.
 */
using Brimeto.Notelib;
using Brimeto.SCS900.Framework.Position;
using Brimeto.SCS900.Resources;
using Brimeto.SCS900.UI;
using System.Collections.Generic;

internal class TraversePointTable : BaseElementTable<ITSTraversePointSet>
{
    NLSmartBitmap instrumentPointBitmap;
    NLSmartBitmap backsightPointBitmap;
    NLSmartBitmap foresightPointBitmap;
    public NLSmartBitmap InstrumentPointBitmap => instrumentPointBitmap;
    public NLSmartBitmap BacksightPointBitmap => backsightPointBitmap;
    public NLSmartBitmap ForesightPointBitmap => foresightPointBitmap;
    bool isEnabled = true;
    public bool IsEnabled
    {
        get => isEnabled;
        set => isEnabled = value;
    }
    /// <summary>
    /// The 6 passed to the base matches the six names yielded by DefaultColumnNames.
    /// </summary>
    public TraversePointTable(string name)
        : base(6, name)
    {
        instrumentPointBitmap = SCS900Bitmaps.InstrumentPoint;
        backsightPointBitmap = SCS900Bitmaps.BacksightPoint;
        foresightPointBitmap = SCS900Bitmaps.ForesightPoint;
    }
    /// <summary>
    /// Disposes the three bitmaps taken from SCS900Bitmaps in the constructor when the table is
    /// finalized.
    /// </summary>
    ~TraversePointTable()
    {
        instrumentPointBitmap.Dispose();
        backsightPointBitmap.Dispose();
        foresightPointBitmap.Dispose();
    }
    public override IEnumerable<NLSmartString> DefaultColumnNames
    {
        get
        {
            yield return PointLabels.StationPointLabel;
            yield return PointLabels.InstrumentHeightLabel;
            yield return PointLabels.BacksightPointLabel;
            yield return PointLabels.BacksightTargetHeightLabel;
            yield return PointLabels.ForesightPointLabel;
            yield return PointLabels.ForesightTargetHeightLabel;
        }
    }
    /// <summary>
    /// Maps a grid row back to its point set, giving null when the row is not a TraverseRow.
    /// </summary>
    protected override ITSTraversePointSet GetElement(IDynamicGridRow gridRow)
    {
        TraverseRow rowObj = gridRow as TraverseRow;
        if (rowObj != null)
        {
            return rowObj.TraversePoints;
        }
        return null;
    }
    /// <summary>
    /// Gives null for a negative index, an index at or past the DataTable row count, or a
    /// non-TraverseRow row; with three rows, index 3 returns null.
    /// </summary>
    public string GetPointNameAt(int rowIndex)
    {
        if (rowIndex < 0)
            return null;
        if (rowIndex < base.DataTable.Rows.Count)
        {
            TraverseRow row = base.GetRowAt(rowIndex) as TraverseRow;
            if (row != null)
            {
                return row.GetPointName();
            }
        }
        return null;
    }
    protected override IDynamicGridRow CreateElementRow(ITSTraversePointSet element)
    {
        TraverseRow row = new TraverseRow(element);
        // The cell groups are added in the order backsight, station, foresight.
        row.AddBacksightCells();
        row.AddStationCells();
        row.AddForesightCells();
        return row;
    }
}
