/*
 * Shows total-station setup points (the instrument point plus backsight and foresight targets) as
 * rows of a grid table, one row per point. CreateElementRow builds each row from a point, choosing
 * an icon and cells by point type, and hooks the editable height cells back to the point through
 * the two height-changed handlers. The query methods walk the grid rows to find the instrument
 * point, count backsight targets or look up points by name or index. The column header list
 * switches coordinate order on a workflow setting and the height label on IsEditable.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

using Brimeto.Notelib;
using Brimeto.SCS900.Framework.Position;
using Brimeto.SCS900.Framework.WorkflowArgs;
using Brimeto.SCS900.Resources;
using Brimeto.SCS900.UI;

/// <summary>
/// The ten column names yielded by DefaultColumnNames match the 10 passed to the base constructor.
/// </summary>
internal class SetupPointTable : BaseElementTable<ITSSetupPoint>
{
#pragma warning disable 0649
   /// <summary>
   /// Set once in the constructor from SCS900Bitmaps and handed by reference to every row of the
   /// matching point type.
   /// </summary>
   private NLSmartBitmap instrumentBitmap;

   private NLSmartBitmap backsightBitmap;

   private NLSmartBitmap foresightBitmap;
#pragma warning restore 0649

   public NLSmartBitmap InstrumentBitmap => instrumentBitmap;

   public NLSmartBitmap BacksightBitmap => backsightBitmap;

   public NLSmartBitmap ForesightBitmap => foresightBitmap;

   private bool isEditable = true;

   public SetupPointTable(string tableName) : base(10, tableName)
   {
      instrumentBitmap = SCS900Bitmaps.InstrumentPoint;
      backsightBitmap = SCS900Bitmaps.BacksightPoint;
      foresightBitmap = SCS900Bitmaps.ForesightPoint;
   }

   /// <summary>
   /// Disposes the three bitmaps when the table is collected.
   /// </summary>
   ~SetupPointTable()
   {
      instrumentBitmap.Dispose();
      backsightBitmap.Dispose();
      foresightBitmap.Dispose();
   }

   /// <summary>
   /// Changes only the height column's header, target height when true and instrument height when
   /// false. Each row still picks its own height cell by point type.
   /// </summary>
   public bool IsEditable
   {
      get => isEditable;
      set => isEditable = value;
   }

   public override IEnumerable<NLSmartString> DefaultColumnNames
   {
      get
      {
         yield return GridLabels.PointNameColumn;

         yield return GridLabels.PointCodeLabel;

         // A CoordinateOrder of 1 puts Northing before Easting. Any other value puts Easting
         // first.
         if (OpenWOWorkflowArgs.CoordinateOrder.IntValue == 1)
         {
            yield return GridLabels.NorthingColumn;
            yield return GridLabels.EastingColumn;
         }
         else
         {
            yield return GridLabels.EastingColumn;
            yield return GridLabels.NorthingColumn;
         }

         yield return GridLabels.ElevationColumn;

         if (IsEditable)
         {
            yield return GridLabels.TargetHeightLabel;
         }
         else
         {
            yield return GridLabels.InstrumentHeightLabel;
         }

         yield return GridLabels.TargetTypeLabel;

         yield return GridLabels.DrLabel;

         yield return GridLabels.AngleOnlyLabel;

         yield return GridLabels.AutolockLabel;
      }
   }

   /// <summary>
   /// Returns null unless the row is a setup point row and the cell at colNum is a bitmap cell, so
   /// callers get a null for text cells.
   /// </summary>
   public override NLSmartBitmap GetCellBitmap(int rowNum, int colNum)
   {
      if (GetRowAt(rowNum) is SetupPointGridRow row)
      {
         if (row.GetCellByColumnIndex(colNum) is DataGridBitmapControlCell dataGridBitmapControlCell)
         {
            return dataGridBitmapControlCell.Bitmap;
         }
      }

      return null;
   }

   protected override ITSSetupPoint GetElement(IDynamicGridRow gridRow)
   {
      if (gridRow is SetupPointGridRow row)
      {
         return row.SetupPoint;
      }

      return null;
   }

   /// <summary>
   /// Both switches key on PointType: PriorRef is the instrument point, Backsight and Foresight are
   /// targets. Any other type gets the backsight icon and no cells past elevation.
   /// </summary>
   protected override IDynamicGridRow CreateElementRow(ITSSetupPoint element)
   {
      var row = new SetupPointGridRow(element);
      NLSmartBitmap bitmap;
      switch (element.PointType)
      {
         case TSSetupPointType.PriorRef:
            bitmap = instrumentBitmap;
            break;
         case TSSetupPointType.Foresight:
            bitmap = foresightBitmap;
            break;
         default:
            bitmap = backsightBitmap;
            break;
      }
      row.AddPointNameBitmap(element.PointName, bitmap);
      row.AddPointCode(element.PointCode);
      // Passes y before x. The row decides which of the two columns each value fills.
      row.AddCoordinateCells(element.Location.y, element.Location.x);
      row.AddElevation(element.Location.z);
      switch (element.PointType)
      {
         case TSSetupPointType.PriorRef:
            {
               SlopeSetupPoint slopeSetupPoint = element as SlopeSetupPoint;
               row.AddInstrumentHeight(slopeSetupPoint.VerticalHeight, OnInstrumentHeightChanged);
               // The instrument point has no target, so the last four columns get empty read-only
               // cells to keep the row as wide as the target rows.
               row.AddReadonlyCell(NLSmartString.Empty, GridLabels.TargetTypeLabel);
               row.AddReadonlyCell(NLSmartString.Empty, GridLabels.DrLabel);
               row.AddReadonlyCell(NLSmartString.Empty, GridLabels.AngleOnlyLabel);
               row.AddReadonlyCell(NLSmartString.Empty, GridLabels.AutolockLabel);
               break;
            }
         case TSSetupPointType.Backsight:
         case TSSetupPointType.Foresight:
            {
               SetupPoint setupPoint = element as SetupPoint;
               row.AddTargetHeightReadonly(setupPoint.Target.TargetHeight, OnTargetHeightChanged);
               // Both DR measure modes show the missing-value marker for target type and force
               // autolock off. Any other mode reads prism type and autolock from the shot target
               // info.
               if (setupPoint.Target.MeasureMode == MEASUREMODE.DR_STANDARD || setupPoint.Target.MeasureMode == MEASUREMODE.DR_TRACKING)
               {
                  row.AddReadonlyCell(NLConstants.NL_MISSING_SMARTSTRING, GridLabels.TargetTypeLabel);
                  row.SetDrFlag(true);
                  row.SetAngleOnly(setupPoint.Target.IsAngleOnly);
                  row.SetAutolock(false);
               }
               else
               {
                  ShotTargetInfo targetInfo = setupPoint.Target as ShotTargetInfo;
                  // A target without prism info shows PrismTypes.None.
                  row.SetTargetType(targetInfo.ShotPrismInfo == null ? PrismTypes.None : targetInfo.ShotPrismInfo.ePrismType);
                  row.SetDrFlag(false);
                  row.SetAngleOnly(setupPoint.Target.IsAngleOnly);
                  row.SetAutolock(targetInfo.ShouldUseAutolock);
               }
               break;
            }
      }
      return row;
   }

   /// <summary>
   /// Wired to the instrument-height cell. It writes the edited value back as the point's vertical
   /// slope. A row index out of range, or a row that is not a slope setup point, leaves the points
   /// unchanged.
   /// </summary>
   public void OnInstrumentHeightChanged(DataGridDoubleTextBoxCell cell, int rowIndex, int colIndex)
   {
      if (GetElementAt(rowIndex) is SlopeSetupPoint slopeSetupPoint)
      {
         slopeSetupPoint.SetSlope(cell.Value, ShotDirection.Vertical);
      }
   }

   /// <summary>
   /// Wired to the target-height cell. It copies the edited value into the point's target. Rows
   /// that are not SetupPoint rows are ignored.
   /// </summary>
   public void OnTargetHeightChanged(DataGridDoubleTextBoxCell cell, int rowIndex, int colIndex)
   {
      if (GetElementAt(rowIndex) is SetupPoint setupPoint)
      {
         setupPoint.Target.TargetHeight = cell.Value;
      }
   }

   /// <summary>
   /// Always reports success, with no message and the error cell set to (-1, -1).
   /// </summary>
   public override bool ValidateData(out NLSmartString errorMsg, out DataGridCell errorCell)
   {
      errorMsg = null;
      errorCell = new DataGridCell(-1, -1);
      return true;
   }

   /// <summary>
   /// Returns null both for an index outside the data table and for a row that is not a setup point
   /// row.
   /// </summary>
   public string GetPointNameAt(int index)
   {
      if (index >= 0 && index < base.DataTable.Rows.Count)
      {
         if (GetRowAt(index) is SetupPointGridRow row)
         {
            return row.GetPointName();
         }

         return null;
      }

      return null;
   }

   /// <summary>
   /// Stops at the first PriorRef row. It does not check whether there is more than one.
   /// </summary>
   public bool HasInstrumentPoint()
   {
      foreach (IDynamicGridRow dynamicGridRow in base.DynamicGridRows)
      {
         SetupPointGridRow row = dynamicGridRow as SetupPointGridRow;
         if (row != null && row.PointType == TSSetupPointType.PriorRef)
         {
            return true;
         }
      }

      return false;
   }

   /// <summary>
   /// Returns the first PriorRef row's point, or null if there is none or if that point is not a
   /// SlopeSetupPoint.
   /// </summary>
   public SlopeSetupPoint FindInstrumentPoint()
   {
      foreach (IDynamicGridRow dynamicGridRow in base.DynamicGridRows)
      {
         SetupPointGridRow row = dynamicGridRow as SetupPointGridRow;
         if (row != null && row.PointType == TSSetupPointType.PriorRef)
         {
            return row.SetupPoint as SlopeSetupPoint;
         }
      }

      return null;
   }

   /// <summary>
   /// True once any backsight row has a location for which Is1d() returns false. Foresight and
   /// instrument rows are not checked.
   /// </summary>
   public bool HasSingleAxisPoint()
   {
      foreach (IDynamicGridRow dynamicGridRow in base.DynamicGridRows)
      {
         SetupPointGridRow row = dynamicGridRow as SetupPointGridRow;
         if (row != null && row.PointType == TSSetupPointType.Backsight && !row.SetupPoint.Location.Is1d())
         {
            return true;
         }
      }

      return false;
   }

   /// <summary>
   /// Counts only backsight rows. Angle-only targets count only when includeAngleOnly is true.
   /// Example: two backsights, one angle-only, with includeAngleOnly false and minimumCount 2,
   /// gives a count of 1 and returns false.
   /// </summary>
   public bool HasMinimumTargetCount(bool includeAngleOnly, int minimumCount)
   {
      SetupPoint setupPoint = null;
      int count = 0;
      foreach (IDynamicGridRow dynamicGridRow in base.DynamicGridRows)
      {
         SetupPointGridRow row = dynamicGridRow as SetupPointGridRow;
         if (row == null || row.PointType != TSSetupPointType.Backsight)
         {
            continue;
         }

         setupPoint = row.SetupPoint as SetupPoint;
         if (setupPoint != null && (includeAngleOnly || !setupPoint.Target.IsAngleOnly))
         {
            count++;
         }
      }

      return count >= minimumCount;
   }

   /// <summary>
   /// Matches names with a culture-invariant, case-insensitive compare, so "BS1" and "bs1" count as
   /// the same name.
   /// </summary>
   public bool ContainsPointName(string pointName)
   {
      foreach (IDynamicGridRow dynamicGridRow in base.DynamicGridRows)
      {
         SetupPointGridRow row = dynamicGridRow as SetupPointGridRow;
         if (row != null && row.GetPointName().Equals(pointName, StringComparison.InvariantCultureIgnoreCase))
         {
            return true;
         }
      }

      return false;
   }

   /// <summary>
   /// Bounds-checks against the data table's row count before fetching the row, so an out-of-range
   /// index returns null rather than reaching GetRowAt.
   /// </summary>
   public ITSSetupPoint GetElementAt(int index)
   {
      if (index < 0 || index >= base.DataTable.Rows.Count)
      {
         return null;
      }

      return GetElement(base.GetRowAt(index));
   }

   /// <summary>
   /// Returns the first row whose name matches case-insensitively. Later rows with the same name
   /// are never reached.
   /// </summary>
   public ITSSetupPoint GetElementByName(string pointName)
   {
      foreach (IDynamicGridRow dynamicGridRow in base.DynamicGridRows)
      {
         SetupPointGridRow row = dynamicGridRow as SetupPointGridRow;
         if (row != null && row.GetPointName().Equals(pointName, StringComparison.InvariantCultureIgnoreCase))
         {
            return GetElement(row);
         }
      }

      return null;
   }

   /// <summary>
   /// Returns false for an index outside the data table. Otherwise it re-renders that row's cells
   /// from its point and returns true.
   /// </summary>
   public bool RefreshRowAt(int index)
   {
      if (index >= 0 && index < base.DataTable.Rows.Count)
      {
         (base.GetRowAt(index) as SetupPointGridRow).RefreshCells();
         return true;
      }

      return false;
   }
}
