/*
 * Holds the model behind the dynamic grids: rows of typed cells, each giving the text it shows
 * and, when editable, reading typed text. A DynamicGridDataTable keeps its rows in a list, plus a
 * DataTable of strings with one data row per row at the same index. When a row is added, it is
 * linked to the table and to its data row and writes its cell texts into it. Each cell goes in the
 * column whose name matches its header text, or else the column at the cell's position in the row.
 * An accepted SetText or SetValue calls Changed, which refreshes the row into the DataTable. After
 * an accepted SetText, the cell's change handler runs if the value changed, and gets the cell's
 * row and column index.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows.Forms;
using Brimeto.Notelib;
using Brimeto.SCS900.Framework.Converter;
using Brimeto.SCS900.Framework.Utilities;
using Brimeto.SCS900.Resources;

namespace Brimeto.SCS900.UI
{
   /// <summary>
   /// Handlers get the cell and its current row and column index; both are -1 for a cell not in a
   /// row.
   /// </summary>
   public delegate void DataGridDoubleTextBoxValueChangedEventHandler(DataGridDoubleTextBoxCell cell, int rowIndex, int colIndex);
   public delegate void DataGridTextBoxValueChangedEventHandler(DataGridTextBoxCell cell, int rowIndex, int colIndex);
   public delegate void DataGridTextBoxValueValidator(DataGridTextBoxCell cell, int rowIndex, int colIndex);
   public delegate void DataGridComboBoxSelectItemChangedEventHandler(DataGridComboBoxCell cell, int rowIndex, int colIndex);
   /// <summary>
   /// Returns the combo items to exclude from choice; null and null entries are allowed.
   /// </summary>
   public delegate IEnumerable<EntryItem<int>> DataGridGetDisabledItemsHandler(DataGridComboBoxCell cell, int rowIndex, int colIndex);

   /// <summary>A cell of a dynamic grid row: the text it shows and, when editable, the reading of typed text.</summary>
   public interface IDataGridDynamicCell
   {
      NLSmartString HeaderText { get; }
      NLSmartString Text { get; }
      bool IsReadOnly { get; set; }
      /// <summary>Takes typed text; throws FormatException (or the validator's exception) when it is refused.</summary>
      void SetText(string text);
   }

   public abstract class DataGridDynamicCell : IDataGridDynamicCell
   {
      /// <summary>
      /// Set when the cell is added to a row. While it is null, RowIndex and ColumnIndex give -1
      /// and Changed does nothing.
      /// </summary>
      internal BaseDynamicGridRow m_row;

      protected DataGridDynamicCell(NLSmartString headerText)
      {
         HeaderText = headerText;
      }

      public NLSmartString HeaderText { get; }
      public abstract NLSmartString Text { get; }
      public virtual bool IsReadOnly { get; set; }

      /// <summary>
      /// Cells that do not override this refuse all typed text.
      /// </summary>
      public virtual void SetText(string text)
      {
         throw new InvalidOperationException();
      }

      /// <summary>
      /// Looked up on each call, so the index follows the row when rows before it are removed.
      /// </summary>
      protected int RowIndex => m_row == null ? -1 : m_row.RowIndex;
      protected int ColumnIndex => m_row == null ? -1 : m_row.ColumnOf(this);

      /// <summary>
      /// Writes the row's cell texts into its DataTable row, unless the row has no table row yet or
      /// the table is frozen.
      /// </summary>
      protected void Changed()
      {
         if (m_row != null)
            m_row.Refresh();
      }
   }

   public class DataGridReadonlyCell : DataGridDynamicCell
   {
      private NLSmartString m_text;

      public DataGridReadonlyCell(NLSmartString text, NLSmartString headerText)
         : base(headerText)
      {
         m_text = text;
         IsReadOnly = true;
      }

      /// <summary>
      /// A null text shows as empty.
      /// </summary>
      public override NLSmartString Text => m_text ?? NLSmartString.Empty;

      internal void SetValue(NLSmartString text)
      {
         m_text = text;
         Changed();
      }
   }

   public class DataGridBitmapControlCell : DataGridReadonlyCell
   {
      public DataGridBitmapControlCell(NLSmartString text, NLSmartBitmap bitmap, NLSmartString headerText)
         : base(text, headerText)
      {
         Bitmap = bitmap;
      }

      public NLSmartBitmap Bitmap { get; }
   }

   public class DataGridTextBoxCell : DataGridDynamicCell
   {
      private string m_value;
      private readonly DataGridTextBoxValueChangedEventHandler m_changed;
      private readonly DataGridTextBoxValueValidator m_validator;

      public DataGridTextBoxCell(string value, DataGridTextBoxValueChangedEventHandler changed, DataGridTextBoxValueValidator validator, NLSmartString headerText)
         : base(headerText)
      {
         // A null value is stored as empty; the starting value is neither trimmed nor validated.
         m_value = value ?? string.Empty;
         m_changed = changed;
         m_validator = validator;
         IsEmptyStringValueAllowed = true;
      }

      public bool IsEmptyStringValueAllowed { get; set; }
      public string Value => m_value;
      public override NLSmartString Text => NLSmartString.FromFixedText(m_value);

      /// <summary>The text being edited (the value while it is checked by the validator).</summary>
      public NLSmartString GetEditableSmartString()
      {
         return Text;
      }

      /// <summary>
      /// The trimmed text is stored before Validate so the validator can read it. On failure the
      /// old value is restored and the exception rethrown, so the cell is unchanged. The handler
      /// runs only when the trimmed text differs; for example, old "A" and typed " A " give no
      /// callback.
      /// </summary>
      public override void SetText(string text)
      {
         string old = m_value;
         m_value = (text ?? string.Empty).Trim();
         try
         {
            Validate();
         }
         catch
         {
            m_value = old;
            throw;
         }
         Changed();
         if (old != m_value)
            m_changed?.Invoke(this, RowIndex, ColumnIndex);
      }

      /// <summary>
      /// Sets the value without trimming, validation or change callback, then refreshes the table
      /// row.
      /// </summary>
      internal void SetValue(string value)
      {
         m_value = value ?? string.Empty;
         Changed();
      }

      /// <summary>
      /// Throws FormatException for empty text when empty is not allowed; the validator may throw
      /// to refuse the value, and ErrorText then shows its message.
      /// </summary>
      internal void Validate()
      {
         if (m_value.Length == 0 && !IsEmptyStringValueAllowed)
            throw new FormatException();
         m_validator?.Invoke(this, RowIndex, ColumnIndex);
      }
   }

   public class DataGridDoubleTextBoxCell : DataGridDynamicCell
   {
      /// <summary>
      /// Sentinel shown as an empty cell and stored for empty input.
      /// </summary>
      public const double MissingValue = NLConstants.NL_MISSING_DOUBLE;
      private readonly IDoubleFormatter m_formatter;
      private readonly DataGridDoubleTextBoxValueChangedEventHandler m_changed;

      public DataGridDoubleTextBoxCell(double value, IDoubleFormatter formatter, DataGridDoubleTextBoxValueChangedEventHandler changed, NLSmartString headerText)
         : base(headerText)
      {
         Value = value;
         m_formatter = formatter;
         m_changed = changed;
      }

      public double Value { get; private set; }
      /// <summary>
      /// Defaults to false, unlike the text cell, so blank input is refused unless this is enabled.
      /// </summary>
      public bool IsEmptyStringValueAllowed { get; set; }

      public override NLSmartString Text => Value == MissingValue ? NLSmartString.Empty : m_formatter.ToString(Value);

      /// <summary>Reads typed text with the cell's formatter; empty text is the missing value when allowed.</summary>
      public override void SetText(string text)
      {
         double value;
         // Whitespace-only text counts as empty.
         if (string.IsNullOrWhiteSpace(text))
         {
            if (!IsEmptyStringValueAllowed)
               throw new FormatException();
            value = MissingValue;
         }
         else
         {
            // Any exception from the formatter propagates before Value is assigned, so a refused
            // text leaves the value unchanged.
            value = m_formatter.FromString(text);
         }
         // The handler runs only for a different value, but the row is refreshed in every case so
         // the table shows the formatted text.
         bool changed = value != Value;
         Value = value;
         Changed();
         if (changed)
            m_changed?.Invoke(this, RowIndex, ColumnIndex);
      }

      internal void SetValue(double value)
      {
         Value = value;
         Changed();
      }
   }

   public class DataGridComboBoxCell : DataGridDynamicCell
   {
      private readonly DataGridComboBoxSelectItemChangedEventHandler m_changed;
      private readonly DataGridGetDisabledItemsHandler m_disabled;

      public DataGridComboBoxCell(EntryItem<int> value, EntryItemList<int> items, DataGridComboBoxSelectItemChangedEventHandler changed,
         DataGridGetDisabledItemsHandler disabled, bool editable, NLSmartString headerText)
         : base(headerText)
      {
         CurrentValue = value;
         Items = items;
         m_changed = changed;
         m_disabled = disabled;
         // A non-editable combo cell is read-only, so the grid does not open it.
         IsReadOnly = !editable;
      }

      public EntryItem<int> CurrentValue { get; private set; }
      public EntryItemList<int> Items { get; }
      public override NLSmartString Text => CurrentValue == null ? NLSmartString.Empty : CurrentValue.ToSmartString();

      /// <summary>The items the user may choose: all but the disabled ones.</summary>
      public IEnumerable<EntryItem<int>> EnabledItems
      {
         get
         {
            // The disabled items are asked for on each read with the cell's current position; a
            // null result or null entries disable nothing.
            IEnumerable<EntryItem<int>> disabled = m_disabled == null ? null : m_disabled(this, RowIndex, ColumnIndex);
            List<EntryItem<int>> off = disabled == null ? new List<EntryItem<int>>() : disabled.Where(i => i != null).ToList();
            return Items.Where(i => !off.Contains(i));
         }
      }

      public override void SetText(string text)
      {
         // Matches on item text, the same text the grid's combo box lists; only enabled items
         // count, and with equal texts the first wins.
         EntryItem<int> item = EnabledItems.FirstOrDefault(i => i.ToString() == text);
         if (item == null)
            throw new FormatException(text);
         bool changed = item != CurrentValue;
         CurrentValue = item;
         Changed();
         if (changed)
            m_changed?.Invoke(this, RowIndex, ColumnIndex);
      }
   }

   public interface IDynamicGridRow
   {
      IDataGridDynamicCell[] Cells { get; }
      IDataGridDynamicCell GetCellByHeaderText(NLSmartString headerText);
      IDataGridDynamicCell GetCellByColumnIndex(int colIndex);
   }

   /// <summary>A row of a dynamic grid: typed cells, each placed in the column of its header text
   /// (or, when the table has no such column, in the column of its position).</summary>
   public class BaseDynamicGridRow : IDynamicGridRow
   {
      /// <summary>
      /// Cells in the order added; this position is the column for a cell whose header names no
      /// DataTable column.
      /// </summary>
      private readonly List<DataGridDynamicCell> m_cells = new List<DataGridDynamicCell>();
      internal DynamicGridDataTable m_table;
      internal DataRow m_dataRow;

      /// <summary>
      /// Returns a copy, so changing the array leaves the row's cells unchanged.
      /// </summary>
      public IDataGridDynamicCell[] Cells => m_cells.ToArray<IDataGridDynamicCell>();

      internal int RowIndex => m_table == null ? -1 : m_table.IndexOf(this);

      internal int ColumnOf(IDataGridDynamicCell cell)
      {
         // Example: with columns "Name" and "Height", a cell with header "Height" goes to column
         // 1, while a third-added cell with header "Note" goes to column 2.
         int index = m_table == null ? -1 : m_table.DataTable.Columns.IndexOf(cell.HeaderText.ToString());
         return index >= 0 ? index : m_cells.IndexOf((DataGridDynamicCell)cell);
      }

      public IDataGridDynamicCell GetCellByHeaderText(NLSmartString headerText)
      {
         // First cell whose header equals the given one; null when none does.
         return m_cells.FirstOrDefault(c => c.HeaderText == headerText);
      }

      public IDataGridDynamicCell GetCellByColumnIndex(int colIndex)
      {
         // A cell placed by position can map to the same column as a cell placed by header; the
         // earlier cell is then returned.
         return m_cells.FirstOrDefault(c => ColumnOf(c) == colIndex);
      }

      /// <summary>Writes the texts of the cells into the table's data row.</summary>
      internal void Refresh()
      {
         // Before the row is added to a table, and while the table is frozen, nothing is written.
         if (m_dataRow == null || m_table.m_frozen)
            return;
         foreach (DataGridDynamicCell cell in m_cells)
         {
            int col = ColumnOf(cell);
            // Cells whose column lies outside the table are not written, so they are not shown.
            if (col >= 0 && col < m_dataRow.Table.Columns.Count)
               m_dataRow[col] = cell.Text.ToString();
         }
      }

      private T Add<T>(T cell) where T : DataGridDynamicCell
      {
         // The row is set before Refresh so the new cell's column can be found.
         cell.m_row = this;
         m_cells.Add(cell);
         Refresh();
         return cell;
      }

      public DataGridReadonlyCell AddReadonlyCell(NLSmartString text, NLSmartString headerText)
      {
         return Add(new DataGridReadonlyCell(text, headerText));
      }

      /// <summary>
      /// Updates the read-only cell with this header, or adds one when there is none.
      /// </summary>
      public void SetReadonlyCellValue(NLSmartString text, NLSmartString headerText)
      {
         DataGridReadonlyCell cell = GetCellByHeaderText(headerText) as DataGridReadonlyCell;
         if (cell == null)
            AddReadonlyCell(text, headerText);
         else
            cell.SetValue(text);
      }

      public DataGridBitmapControlCell AddBitmapControlCell(NLSmartString text, NLSmartBitmap bitmap, NLSmartString headerText)
      {
         return Add(new DataGridBitmapControlCell(text, bitmap, headerText));
      }

      public DataGridTextBoxCell AddTextCell(string text, DataGridTextBoxValueChangedEventHandler changed, DataGridTextBoxValueValidator validator, NLSmartString headerText)
      {
         return Add(new DataGridTextBoxCell(text, changed, validator, headerText));
      }

      public string GetTextCellValue(NLSmartString headerText)
      {
         DataGridTextBoxCell cell = GetCellByHeaderText(headerText) as DataGridTextBoxCell;
         return cell == null ? string.Empty : cell.Value;
      }

      /// <summary>
      /// Does nothing when the row has no text cell with this header.
      /// </summary>
      public void SetTextCellValue(string text, NLSmartString headerText)
      {
         (GetCellByHeaderText(headerText) as DataGridTextBoxCell)?.SetValue(text);
      }

      public DataGridDoubleTextBoxCell AddDoubleCell(double value, IDoubleFormatter formatter, NLSmartString headerText)
      {
         return AddDoubleCell(value, formatter, null, headerText);
      }

      public DataGridDoubleTextBoxCell AddDoubleCell(double value, IDoubleFormatter formatter, DataGridDoubleTextBoxValueChangedEventHandler changed, NLSmartString headerText)
      {
         return Add(new DataGridDoubleTextBoxCell(value, formatter, changed, headerText));
      }

      public double GetDoubleCellValue(NLSmartString headerText)
      {
         DataGridDoubleTextBoxCell cell = GetCellByHeaderText(headerText) as DataGridDoubleTextBoxCell;
         // A missing cell reads as the missing-value sentinel.
         return cell == null ? DataGridDoubleTextBoxCell.MissingValue : cell.Value;
      }

      public void SetDoubleCellValue(NLSmartString headerText, double value)
      {
         (GetCellByHeaderText(headerText) as DataGridDoubleTextBoxCell)?.SetValue(value);
      }

      public DataGridComboBoxCell AddComboBoxCell(EntryItem<int> value, EntryItemList<int> items, DataGridComboBoxSelectItemChangedEventHandler changed,
         DataGridGetDisabledItemsHandler disabled, bool editable, NLSmartString headerText)
      {
         return Add(new DataGridComboBoxCell(value, items, changed, disabled, editable, headerText));
      }
   }

   /// <summary>The data of a dynamic grid: the rows and the DataTable of their texts that the grid shows.</summary>
   public abstract class DynamicGridDataTable
   {
      /// <summary>
      /// Kept in the same order as DataTable.Rows: rows are added and removed at the same index in
      /// both, and a row's position doubles as its DataTable index.
      /// </summary>
      private readonly List<IDynamicGridRow> m_rows = new List<IDynamicGridRow>();
      /// <summary>
      /// Set by the grid while a typed value is checked; while set, rows do not write their texts.
      /// </summary>
      internal bool m_frozen;

      protected DynamicGridDataTable(int columnCount, string tableName)
      {
         DataTable = new DataTable(tableName);
         // Uses the first columnCount default names as string columns; fewer names give fewer
         // columns.
         foreach (NLSmartString header in DefaultColumnNames.Take(columnCount))
            DataTable.Columns.Add(header.ToString(), typeof(string));
      }

      public DataTable DataTable { get; }
      public abstract IEnumerable<NLSmartString> DefaultColumnNames { get; }
      public IEnumerable<IDynamicGridRow> DynamicGridRows => m_rows;

      public IDynamicGridRow GetRowAt(int index)
      {
         // Throws for an index outside the row list.
         return m_rows[index];
      }

      internal int IndexOf(IDynamicGridRow row)
      {
         return m_rows.IndexOf(row);
      }

      protected void AddRow(IDynamicGridRow row)
      {
         m_rows.Add(row);
         // The data row is filled before it is added to the DataTable, so it appears with its
         // texts. A row that is not a BaseDynamicGridRow gets an empty data row.
         DataRow dataRow = DataTable.NewRow();
         BaseDynamicGridRow gridRow = row as BaseDynamicGridRow;
         if (gridRow != null)
         {
            gridRow.m_table = this;
            gridRow.m_dataRow = dataRow;
            gridRow.Refresh();
         }
         DataTable.Rows.Add(dataRow);
      }

      protected void RemoveRowAt(int index)
      {
         m_rows.RemoveAt(index);
         DataTable.Rows.RemoveAt(index);
      }

      public virtual NLSmartBitmap GetCellBitmap(int rowNum, int colNum)
      {
         // Null when the cell at that position is not a bitmap cell; derived tables may override
         // this.
         DataGridBitmapControlCell cell = GetRowAt(rowNum).GetCellByColumnIndex(colNum) as DataGridBitmapControlCell;
         return cell == null ? null : cell.Bitmap;
      }

      /// <summary>The message of a refused value: the validator's message, or "not a valid value" for unreadable text.</summary>
      internal static NLSmartString ErrorText(Exception ex)
      {
         // Only an exception of exactly type FormatException gives the generic text; any other
         // type, derived ones included, shows its own message.
         return ex.GetType() == typeof(FormatException) ? SCS900Strings.Err_NotAValidValue : NLSmartString.FromFixedText(ex.Message);
      }

      /// <summary>Checks every editable text cell; gives the first refused cell.</summary>
      public virtual bool ValidateData(out NLSmartString errorMsg, out DataGridCell errorCell)
      {
         // Only editable text cells are checked here; number and combo cells are checked when
         // their text is typed. The first refused cell stops the check.
         for (int r = 0; r < m_rows.Count; r++)
         {
            foreach (IDataGridDynamicCell cell in m_rows[r].Cells)
            {
               DataGridTextBoxCell text = cell as DataGridTextBoxCell;
               if (text == null || text.IsReadOnly)
                  continue;
               try
               {
                  text.Validate();
               }
               catch (Exception ex)
               {
                  errorMsg = ErrorText(ex);
                  errorCell = new DataGridCell(r, text.m_row.ColumnOf(text));
                  return false;
               }
            }
         }
         errorMsg = null;
         // Row and column -1 mark that no cell was refused.
         errorCell = new DataGridCell(-1, -1);
         return true;
      }
   }

   /// <summary>A dynamic grid table of elements: each element is shown as one row.</summary>
   public abstract class BaseElementTable<T> : DynamicGridDataTable
   {
      protected BaseElementTable(int columnCount, string tableName)
         : base(columnCount, tableName)
      {
      }

      /// <summary>
      /// Builds a list from GetElement of each row in row order, so later changes to the rows do
      /// not change it.
      /// </summary>
      public IEnumerable<T> Elements => DynamicGridRows.Select(GetElement).ToList();

      protected abstract T GetElement(IDynamicGridRow gridRow);
      protected abstract IDynamicGridRow CreateElementRow(T element);

      public void AddElement(T element)
      {
         AddRow(CreateElementRow(element));
      }

      public void DeleteElementAt(int index)
      {
         RemoveRowAt(index);
      }

      public void RemoveAll()
      {
         // Removes the first row until none are left, keeping the row list and the DataTable in
         // step.
         while (DataTable.Rows.Count > 0)
            RemoveRowAt(0);
      }
   }
}
