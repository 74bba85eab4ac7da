/*
 * Provides the WinForms grids of the program. GCGridBase sets up a read-only grid that selects one
 * whole row, and gives PaintBitmap to draw an image followed by the cell text. GCDataGrid shows a
 * DataTable whose columns are added one by one. Columns are marked as check-box or bitmap columns
 * by their index, while bitmaps and fore colours are stored per cell under Point(column, row). A
 * row selection or scroll asked for before the rows exist is held and applied after data binding.
 * GCDynamicDataGrid binds the DataTable of a DynamicGridDataTable and sends each typed value
 * through the matching dynamic cell's SetText; when the edit ends, the row writes its cell texts
 * back into the bound table.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Brimeto.Notelib;

namespace Brimeto.SCS900.UI
{
   /// <summary>Base of the grids: a read-only DataGridView of one selected row.</summary>
   public class GCGridBase : DataGridView, IGCUIControl
   {
      /// <summary>
      /// Backing field of VisibleInLayout; it starts true, which matches a control that has not
      /// been hidden.
      /// </summary>
      private bool m_visibleInLayout = true;

      /// <summary>
      /// Columns are not generated from the data source, so a bound table shows only the columns
      /// the derived grids add. Users cannot add, delete or resize rows, and one full row is
      /// selected at a time.
      /// </summary>
      public GCGridBase()
      {
         AutoGenerateColumns = false;
         AllowUserToAddRows = false;
         AllowUserToDeleteRows = false;
         AllowUserToResizeRows = false;
         RowHeadersVisible = false;
         MultiSelect = false;
         SelectionMode = DataGridViewSelectionMode.FullRowSelect;
         AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill;
         BackgroundColor = SystemColors.Window;
         Size = new Size(560, 200);
      }

      public object ApplicationData { get; set; }

      public bool VisibleInLayout
      {
         get { return m_visibleInLayout; }
         // The flag and Visible are set together; setting Visible on its own leaves this flag
         // unchanged.
         set { m_visibleInLayout = value; Visible = value; }
      }

      public void RefreshDisplay()
      {
         // Only schedules a repaint; the cells take their values and colours again from the
         // formatting and painting overrides.
         Invalidate();
      }

      /// <summary>
      /// Draws the image 2 pixels in from the left, centred vertically, and starts the text 2
      /// pixels after it. Example: with a cell at X 100 and an image 14 wide, the image is drawn at
      /// x 102 and the text at 118; with no image the text starts at 102. Setting Handled stops the
      /// default painting from drawing over this.
      /// </summary>
      protected void PaintBitmap(DataGridViewCellPaintingEventArgs e, Image image)
      {
         // Only the background, border and selection background are painted, because the content
         // is drawn by hand below.
         e.Paint(e.ClipBounds, DataGridViewPaintParts.Background | DataGridViewPaintParts.Border | DataGridViewPaintParts.SelectionBackground);
         int x = e.CellBounds.X + 2;
         if (image != null)
         {
            e.Graphics.DrawImage(image, x, e.CellBounds.Y + (e.CellBounds.Height - image.Height) / 2);
            x += image.Width + 2;
         }
         // The text colour follows the selection state, so a selected cell uses
         // SelectionForeColor, which OnCellFormatting may have replaced with a row or cell colour.
         Color color = e.State.HasFlag(DataGridViewElementStates.Selected) ? e.CellStyle.SelectionForeColor : e.CellStyle.ForeColor;
         TextRenderer.DrawText(e.Graphics, Convert.ToString(e.FormattedValue), e.CellStyle.Font,
            new Rectangle(x, e.CellBounds.Y, e.CellBounds.Right - x, e.CellBounds.Height), color, TextFormatFlags.VerticalCenter | TextFormatFlags.Left);
         e.Handled = true;
      }
   }

   /// <summary>
   /// Wraps one grid column so that its default back colour can be changed and later put back.
   /// </summary>
   public class GCDataGridColumn : IGCDataGridColumn
   {
      private readonly DataGridViewColumn m_column;
      private Color m_back = Color.Empty;

      public GCDataGridColumn(DataGridViewColumn column)
      {
         m_column = column;
      }

      /// <summary>
      /// The colour in use is saved first so that RestoreBackBrush can return to it; a second call
      /// before a restore saves the colour set by the first call. Only a SolidBrush supplies a
      /// colour; any other brush, or null, gives Gold.
      /// </summary>
      public void SetTempBackBrush(Brush brush)
      {
         m_back = m_column.DefaultCellStyle.BackColor;
         SolidBrush solid = brush as SolidBrush;
         m_column.DefaultCellStyle.BackColor = solid == null ? Color.Gold : solid.Color;
      }

      public void RestoreBackBrush()
      {
         m_column.DefaultCellStyle.BackColor = m_back;
      }
   }

   /// <summary>A grid that shows the columns of a DataTable the task fills.</summary>
   public class GCDataGrid : GCGridBase, IGCDataGrid
   {
      /// <summary>
      /// Maps a grid column index to the name of the DataTable column that holds that column's
      /// CheckBoxState.
      /// </summary>
      private readonly Dictionary<int, string> m_checkColumns = new Dictionary<int, string>();
      /// <summary>
      /// Indexes of the columns whose cells draw a bitmap from m_bitmaps before their text.
      /// </summary>
      private readonly HashSet<int> m_bitmapColumns = new HashSet<int>();
      /// <summary>
      /// Keyed by Point(column, row), so X is the column and Y the row. Entries are kept even for
      /// cells that do not exist yet, so they are drawn once the rows are bound.
      /// </summary>
      private readonly Dictionary<Point, NLSmartBitmap> m_bitmaps = new Dictionary<Point, NLSmartBitmap>();
      /// <summary>
      /// Same key as m_bitmaps; these colours are applied in OnCellFormatting and override the
      /// activated row's fore colour.
      /// </summary>
      private readonly Dictionary<Point, Color> m_cellForeColors = new Dictionary<Point, Color>();
      /// <summary>
      /// Row painted with m_rowFore and m_rowBack; -1 means no row. A mouse press also moves it.
      /// </summary>
      private int m_activated = -1;
      /// <summary>
      /// A row to make current and a row to scroll to, both held until the grid has that many rows;
      /// -1 means nothing is pending.
      /// </summary>
      private int m_pendingSelect = -1, m_pendingVisible = -1;
      private Color m_rowFore, m_rowBack;
      /// <summary>
      /// Depth of nested StartEditingRow calls; layout stays suspended while it is above zero.
      /// </summary>
      private int m_editing;
      private bool m_selectOnMouseDown = true;

      public GCDataGrid()
      {
         ReadOnly = true;
      }

      public event DataGridGetHeaderTextsEventHandler OnGetHeaderTextsWhenCellChanged;
      public event DataGridCheckBoxEventHandler OnCheckBoxClicked;

      /// <summary>
      /// Hides the base property: a source that is not a DataTable reads back as null.
      /// </summary>
      public new DataTable DataSource
      {
         get { return base.DataSource as DataTable; }
         set { base.DataSource = value; }
      }

      /// <summary>When false, a click does not show the clicked row as selected.</summary>
      public bool SetSelectedRowOnGridMouseDown
      {
         get { return m_selectOnMouseDown; }
         set
         {
            m_selectOnMouseDown = value;
            // When false, the selection colours are copied from the normal colours at the time of
            // the call, so a selected row looks unselected.
            DefaultCellStyle.SelectionBackColor = value ? SystemColors.Highlight : DefaultCellStyle.BackColor;
            DefaultCellStyle.SelectionForeColor = value ? SystemColors.HighlightText : DefaultCellStyle.ForeColor;
         }
      }

      /// <summary>
      /// The row of the current cell, or -1 when there is none.
      /// </summary>
      int IGCDataGrid.CurrentRow => base.CurrentCell == null ? -1 : base.CurrentCell.RowIndex;

      public int ActivatedRow => m_activated;

      /// <summary>
      /// The column binds to the DataTable column of the same name. Sorting is off, so grid row
      /// indexes stay equal to DataTable row indexes, which the check-box click and paint code
      /// relies on.
      /// </summary>
      public IGCDataGridColumn AddTextColumn(NLSmartString title, string columnName)
      {
         DataGridViewTextBoxColumn column = new DataGridViewTextBoxColumn
         {
            HeaderText = GCControl.Text(title), DataPropertyName = columnName, Name = columnName, SortMode = DataGridViewColumnSortMode.NotSortable
         };
         Columns.Add(column);
         return new GCDataGridColumn(column);
      }

      /// <summary>A text column with a check box before the text; the check state is the CheckBoxState in checkColumnName.</summary>
      public IGCDataGridColumn AddCheckBoxColumn(NLSmartString title, string checkColumnName, string textColumnName)
      {
         IGCDataGridColumn column = AddTextColumn(title, textColumnName);
         // Columns.Count - 1 is the index just given to the new column; click and paint look up
         // the check state by that index.
         m_checkColumns[Columns.Count - 1] = checkColumnName;
         return column;
      }

      public IGCDataGridColumn AddBitmapControlColumn(NLSmartString title, string columnName)
      {
         IGCDataGridColumn column = AddTextColumn(title, columnName);
         m_bitmapColumns.Add(Columns.Count - 1);
         return column;
      }

      /// <summary>
      /// The bitmap is stored even when the cell is outside the grid; only a cell that exists is
      /// repainted.
      /// </summary>
      public void SetCellBitmap(int row, int col, NLSmartBitmap bitmap)
      {
         m_bitmaps[new Point(col, row)] = bitmap;
         if (row < RowCount && col < ColumnCount)
            InvalidateCell(col, row);
      }

      /// <summary>Sets the column titles in order; true when a title changed.</summary>
      public bool RefreshHeaderTexts(IEnumerable<NLSmartString> texts)
      {
         // A null list changes nothing. Extra titles are ignored and columns without a title keep
         // theirs; for example, 3 titles for 5 columns can change only the first 3.
         if (texts == null)
            return false;
         bool changed = false;
         int i = 0;
         foreach (NLSmartString text in texts)
         {
            if (i >= Columns.Count)
               break;
            string header = GCControl.Text(text);
            if (Columns[i].HeaderText != header)
            {
               Columns[i].HeaderText = header;
               changed = true;
            }
            i++;
         }
         return changed;
      }

      public void EnsureRowVisible(int row)
      {
         // A row the grid does not have yet is kept for ApplyPending. A negative row replaces any
         // pending scroll, and ApplyPending then ignores it.
         if (row >= 0 && row < RowCount)
            FirstDisplayedScrollingRowIndex = row;
         else
            m_pendingVisible = row;
      }

      /// <summary>Colours the row (and only it) and, if select, makes it the current row (once the rows are bound).</summary>
      public void SetSelectedRowColor(int row, Color foreColor, Color backColor, bool select)
      {
         // The colours take effect for this row index in OnCellFormatting, but only when backColor
         // is not Empty.
         m_activated = row;
         m_rowFore = foreColor;
         m_rowBack = backColor;
         // When select is false, any pending selection is dropped.
         m_pendingSelect = select ? row : -1;
         ApplyPending();
         Invalidate();
      }

      public void SetCellForeColor(int row, int col, Color color)
      {
         m_cellForeColors[new Point(col, row)] = color;
         if (row < RowCount && col < ColumnCount)
            InvalidateCell(col, row);
      }

      /// <summary>
      /// Each pending request is carried out once the row exists and is then reset to -1. Making a
      /// row current needs at least one column, because the current cell becomes column 0 of that
      /// row.
      /// </summary>
      private void ApplyPending()
      {
         if (m_pendingSelect >= 0 && m_pendingSelect < RowCount && ColumnCount > 0)
         {
            CurrentCell = this[0, m_pendingSelect];
            m_pendingSelect = -1;
         }
         if (m_pendingVisible >= 0 && m_pendingVisible < RowCount)
         {
            FirstDisplayedScrollingRowIndex = m_pendingVisible;
            m_pendingVisible = -1;
         }
      }

      /// <summary>
      /// Rows exist only after binding, so requests made before it are applied here.
      /// </summary>
      protected override void OnDataBindingComplete(DataGridViewBindingCompleteEventArgs e)
      {
         base.OnDataBindingComplete(e);
         ApplyPending();
      }

      protected override void OnCellFormatting(DataGridViewCellFormattingEventArgs e)
      {
         base.OnCellFormatting(e);
         if (e.Value != null && !(e.Value is string) && e.DesiredType == typeof(string)) // values of interface-typed columns show their text
         {
            e.Value = e.Value.ToString();
            e.FormattingApplied = true;
         }
         Color fore;
         // The activated row gets the same colours whether it is selected or not. A per-cell fore
         // colour is applied afterwards, so it wins over the row colour.
         if (e.RowIndex == m_activated && !m_rowBack.IsEmpty)
         {
            e.CellStyle.ForeColor = e.CellStyle.SelectionForeColor = m_rowFore;
            e.CellStyle.BackColor = e.CellStyle.SelectionBackColor = m_rowBack;
         }
         if (m_cellForeColors.TryGetValue(new Point(e.ColumnIndex, e.RowIndex), out fore))
            e.CellStyle.ForeColor = e.CellStyle.SelectionForeColor = fore;
      }

      public void StartEditingRow(int row)
      {
         // Only the outermost call suspends layout. Example: after two Starts and one End, layout
         // stays suspended; the second End resumes it.
         if (m_editing++ == 0)
            SuspendLayout();
      }

      public void EndEditingRow(int row)
      {
         // Extra End calls do nothing to the count, because it never goes below zero; the row is
         // still repainted.
         if (m_editing > 0 && --m_editing == 0)
            ResumeLayout();
         if (row >= 0 && row < RowCount)
            InvalidateRow(row);
      }

      protected override void OnCellMouseDown(DataGridViewCellMouseEventArgs e)
      {
         // Header presses (row -1) leave the activated row unchanged; a row press moves it but
         // keeps the stored colours.
         if (e.RowIndex >= 0)
            m_activated = e.RowIndex;
         base.OnCellMouseDown(e);
      }

      protected override void OnCurrentCellChanged(EventArgs e)
      {
         base.OnCurrentCellChanged(e);
         // Lets a subscriber give new column titles whenever the current cell moves; the titles
         // are set in column order.
         if (base.CurrentCell != null && OnGetHeaderTextsWhenCellChanged != null)
            RefreshHeaderTexts(OnGetHeaderTextsWhenCellChanged());
      }

      protected override void OnCellClick(DataGridViewCellEventArgs e)
      {
         base.OnCellClick(e);
         string checkColumn;
         DataTable table = DataSource;
         // Toggles only for clicks on a data row in a registered check column; the DataTable row
         // with the same index is used.
         if (e.RowIndex < 0 || table == null || !m_checkColumns.TryGetValue(e.ColumnIndex, out checkColumn) || e.RowIndex >= table.Rows.Count)
            return;
         DataRow row = table.Rows[e.RowIndex];
         // Values that are not a CheckBoxState, and hidden boxes, are left unchanged.
         if (!(row[checkColumn] is CheckBoxState) || (CheckBoxState)row[checkColumn] == CheckBoxState.CheckBoxHide)
            return;
         // Checked becomes Unchecked; any other visible state becomes Checked.
         row[checkColumn] = (CheckBoxState)row[checkColumn] == CheckBoxState.CheckBoxChecked ? CheckBoxState.CheckBoxUnchecked : CheckBoxState.CheckBoxChecked;
         InvalidateCell(e.ColumnIndex, e.RowIndex);
         // Raised after the DataTable value has changed, so handlers read the new state.
         OnCheckBoxClicked?.Invoke(this, new DataGridCheckBoxEventArgs(e.RowIndex, e.ColumnIndex));
      }

      protected override void OnCellPainting(DataGridViewCellPaintingEventArgs e)
      {
         base.OnCellPainting(e);
         if (e.RowIndex < 0 || e.ColumnIndex < 0)
            return;
         NLSmartBitmap bitmap;
         string checkColumn;
         // A column registered both ways is drawn as a bitmap column.
         if (m_bitmapColumns.Contains(e.ColumnIndex))
         {
            m_bitmaps.TryGetValue(new Point(e.ColumnIndex, e.RowIndex), out bitmap);
            PaintBitmap(e, bitmap == null ? null : bitmap.Bitmap);
         }
         else if (m_checkColumns.TryGetValue(e.ColumnIndex, out checkColumn) && DataSource != null && e.RowIndex < DataSource.Rows.Count)
         {
            object state = DataSource.Rows[e.RowIndex][checkColumn];
            // A new 14x14 box is drawn for each paint and disposed afterwards. For a hidden or
            // non-CheckBoxState value the box is left empty, so the text keeps the same indent.
            using (Bitmap box = new Bitmap(14, 14))
            {
               using (Graphics g = Graphics.FromImage(box))
               {
                  if (state is CheckBoxState && (CheckBoxState)state != CheckBoxState.CheckBoxHide)
                     ControlPaint.DrawCheckBox(g, 0, 0, 14, 14, (CheckBoxState)state == CheckBoxState.CheckBoxChecked ? ButtonState.Checked : ButtonState.Normal);
               }
               PaintBitmap(e, box);
            }
         }
      }
   }

   /// <summary>A grid of a DynamicGridDataTable: editable cells take typed text through their dynamic cell.</summary>
   public class GCDynamicDataGrid : GCGridBase, IGCDynamicDataGrid
   {
      private DynamicGridDataTable m_table;
      private NLSmartString m_editError;

      public GCDynamicDataGrid()
      {
         // Each cell is selected on its own, and editing starts on a keystroke or F2.
         SelectionMode = DataGridViewSelectionMode.CellSelect;
         EditMode = DataGridViewEditMode.EditOnKeystrokeOrF2;
      }

      /// <summary>
      /// Adds one text column per DataTable column, named and bound by column name, and binds
      /// afterwards because columns are not generated.
      /// </summary>
      public void SetDataTable(DynamicGridDataTable table)
      {
         m_table = table;
         Columns.Clear();
         foreach (DataColumn column in table.DataTable.Columns)
            Columns.Add(new DataGridViewTextBoxColumn
            {
               HeaderText = column.ColumnName, DataPropertyName = column.ColumnName, Name = column.ColumnName, SortMode = DataGridViewColumnSortMode.NotSortable
            });
         base.DataSource = table.DataTable;
      }

      /// <summary>
      /// The source is unbound before the columns are cleared, and the table reference is dropped
      /// so CellAt returns null.
      /// </summary>
      public void ResetDataTable()
      {
         base.DataSource = null;
         Columns.Clear();
         m_table = null;
      }

      /// <summary>
      /// Positions outside the grid are ignored. BeginEdit(true) opens the editor with its text
      /// selected.
      /// </summary>
      public void SetFocusToCell(int row, int col)
      {
         if (row < 0 || row >= RowCount || col < 0 || col >= ColumnCount)
            return;
         CurrentCell = this[col, row];
         Focus();
         BeginEdit(true);
      }

      /// <summary>Ends the edit in progress and checks the table; on failure the refused cell gets the focus.</summary>
      public bool ValidateData(out NLSmartString errorMsg, bool isAccepting)
      {
         // EndEdit runs OnCellValidating for the cell being edited. If the typed text is refused,
         // the message stored there is returned and the table check is skipped.
         errorMsg = null;
         if (IsCurrentCellInEditMode && !EndEdit())
         {
            errorMsg = m_editError;
            Focus();
            return false;
         }
         if (m_table == null)
            return true;
         // On failure the table reports the first refused cell, and the editor opens on it.
         DataGridCell cell;
         if (m_table.ValidateData(out errorMsg, out cell))
            return true;
         SetFocusToCell(cell.RowNumber, cell.ColumnNumber);
         return false;
      }

      /// <summary>
      /// Maps a grid position to its dynamic cell. Returns null when there is no table, the row is
      /// out of range, or the row has no cell for that column.
      /// </summary>
      private IDataGridDynamicCell CellAt(int row, int col)
      {
         return m_table == null || row < 0 || row >= m_table.DataTable.Rows.Count ? null : m_table.GetRowAt(row).GetCellByColumnIndex(col);
      }

      protected override void OnCellBeginEdit(DataGridViewCellCancelEventArgs e)
      {
         IDataGridDynamicCell cell = CellAt(e.RowIndex, e.ColumnIndex);
         // Editing is cancelled for read-only cells and for positions with no dynamic cell, so
         // only cells that accept text open an editor.
         e.Cancel = cell == null || cell.IsReadOnly;
         base.OnCellBeginEdit(e);
      }

      /// <summary>Combo box cells of the table get a combo box in the grid.</summary>
      protected override void OnDataBindingComplete(DataGridViewBindingCompleteEventArgs e)
      {
         // Each table cell that is a combo box becomes a grid combo box listing the item texts,
         // which are the texts DataGridComboBoxCell.SetText matches. Cells that are already combo
         // boxes are skipped, so binding again does not replace them.
         base.OnDataBindingComplete(e);
         for (int r = 0; r < RowCount; r++)
            for (int c = 0; c < ColumnCount; c++)
            {
               DataGridComboBoxCell combo = CellAt(r, c) as DataGridComboBoxCell;
               if (combo == null || this[c, r] is DataGridViewComboBoxCell)
                  continue;
               DataGridViewComboBoxCell box = new DataGridViewComboBoxCell { FlatStyle = FlatStyle.Flat };
               box.Items.AddRange(combo.Items.Select(i => (object)i.ToString()).ToArray());
               this[c, r] = box;
            }
      }

      protected override void OnCellValidating(DataGridViewCellValidatingEventArgs e)
      {
         m_editError = null;
         base.OnCellValidating(e);
         IDataGridDynamicCell cell = CellAt(e.RowIndex, e.ColumnIndex);
         // Validation also runs when the focus leaves a cell without editing; only an active edit
         // of an editable cell is checked.
         if (cell == null || cell.IsReadOnly || !IsCurrentCellInEditMode)
            return;
         // While frozen, Refresh writes nothing into the DataTable, so the cell's change callbacks
         // do not rewrite the bound row in mid-validation; OnCellEndEdit refreshes the row
         // afterwards. The finally block clears the flag even when SetText throws.
         m_table.m_frozen = true;
         try
         {
            cell.SetText(Convert.ToString(e.FormattedValue));
            Rows[e.RowIndex].ErrorText = string.Empty;
         }
         catch (Exception ex)
         {
            // The message is kept for ValidateData and shown as the row's error text; Cancel keeps
            // the editor open on the refused text.
            m_editError = DynamicGridDataTable.ErrorText(ex);
            Rows[e.RowIndex].ErrorText = m_editError.ToString();
            e.Cancel = true;
         }
         finally
         {
            m_table.m_frozen = false;
         }
      }

      protected override void OnCellEndEdit(DataGridViewCellEventArgs e)
      {
         base.OnCellEndEdit(e);
         // The row writes all its cell texts to the DataTable, so the grid shows each cell's own
         // text, such as a number reformatted by its formatter, rather than the typed text.
         BaseDynamicGridRow row = m_table == null || e.RowIndex >= m_table.DataTable.Rows.Count ? null : m_table.GetRowAt(e.RowIndex) as BaseDynamicGridRow;
         if (row != null)
            row.Refresh();
      }

      protected override void OnCellPainting(DataGridViewCellPaintingEventArgs e)
      {
         base.OnCellPainting(e);
         // Bitmap cells take their image from the table's GetCellBitmap, which derived tables may
         // override.
         if (e.RowIndex >= 0 && e.ColumnIndex >= 0 && CellAt(e.RowIndex, e.ColumnIndex) is DataGridBitmapControlCell)
         {
            NLSmartBitmap bitmap = m_table.GetCellBitmap(e.RowIndex, e.ColumnIndex);
            PaintBitmap(e, bitmap == null ? null : bitmap.Bitmap);
         }
      }
   }
}
