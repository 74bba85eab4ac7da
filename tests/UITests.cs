/*
 * Exercises the UI layer through a small point table and single controls. Typed cell text is
 * parsed and written back to elements and the data table, and validation points at the offending
 * cell. Combo boxes show attached controls per item, and text controls tell typing from
 * assignment. The main window shows workflow tasks while Execute runs. Each test builds its own
 * grids, tables and forms.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Brimeto.Notelib;
using Brimeto.SCS900.Framework.Converter;
using Brimeto.SCS900.Framework.Utilities;
using Brimeto.SCS900.Framework.Workflow;
using Brimeto.SCS900.Framework.WorkflowArgs;
using Brimeto.SCS900.Resources;
using Brimeto.SCS900.UI;
using Xunit;

namespace SCS900.Tests
{
   public class UITests
   {
      /// <summary>
      /// These fixed texts serve as column header names; Other is not among the table's default
      /// columns.
      /// </summary>
      private static readonly NLSmartString Name = NLSmartString.FromFixedText("Name");
      private static readonly NLSmartString Height = NLSmartString.FromFixedText("Height");
      private static readonly NLSmartString Other = NLSmartString.FromFixedText("Other");

      private class Point
      {
         public string Name;
         public double Height;
      }

      /// <summary>
      /// Turns each Point into a grid row of a text cell and a double cell, and reads rows back
      /// into Points by matching cells on their header text.
      /// </summary>
      private class PointTable : BaseElementTable<Point>
      {
         public PointTable() : base(2, "points") { }

         public override IEnumerable<NLSmartString> DefaultColumnNames => new[] { Name, Height };

         protected override Point GetElement(IDynamicGridRow gridRow)
         {
            BaseDynamicGridRow row = (BaseDynamicGridRow)gridRow;
            return new Point { Name = row.GetTextCellValue(Name), Height = row.GetDoubleCellValue(Height) };
         }

         protected override IDynamicGridRow CreateElementRow(Point element)
         {
            BaseDynamicGridRow row = new BaseDynamicGridRow();
            // Refusing an empty name makes a row with a blank name fail ValidateData.
            row.AddTextCell(element.Name, null, null, Name).IsEmptyStringValueAllowed = false;
            row.AddDoubleCell(element.Height, Formatters.Instance.GetDoubleFormatter(DoubleFormatTypes.Distance), element.Name == "I" ? Other : Height);
            return row;
         }
      }

      [Fact]
      public void DoubleCellReadsTypedTextAndRefusesBadText()
      {
         PointTable table = new PointTable();
         table.AddElement(new Point { Name = "P1", Height = 1.5 });
         DataGridDoubleTextBoxCell cell = (DataGridDoubleTextBoxCell)table.GetRowAt(0).GetCellByHeaderText(Height);
         // Setting text parses it with the distance formatter and updates the cell value, the
         // element and column 1 of the data table alike.
         cell.SetText("2.25");
         Assert.Equal(2.25, cell.Value, 6);
         Assert.Equal(2.25, table.Elements.Single().Height, 6);
         Assert.Equal(cell.Text.ToString(), table.DataTable.Rows[0][1]);
         // Unparsable text throws, and so does an empty string while empty strings are refused;
         // either way the last good value of 2.25 stays.
         Assert.Throws<FormatException>(() => cell.SetText("abc"));
         Assert.Throws<FormatException>(() => cell.SetText(""));
         Assert.Equal(2.25, cell.Value, 6);
         cell.IsEmptyStringValueAllowed = true;
         // With empty strings allowed, whitespace text yields MissingValue instead of an
         // exception.
         cell.SetText(" ");
         Assert.Equal(DataGridDoubleTextBoxCell.MissingValue, cell.Value);
      }

      [Fact]
      public void CellWithUnknownHeaderTakesColumnOfItsPosition()
      {
         PointTable table = new PointTable();
         table.AddElement(new Point { Name = "I", Height = 1.5 });
         IDynamicGridRow row = table.GetRowAt(0);
         // The Other cell sits second in its row, so it resolves to column index 1 and its text
         // lands in data table column 1.
         Assert.Same(row.GetCellByHeaderText(Other), row.GetCellByColumnIndex(1));
         Assert.Equal(row.Cells[1].Text.ToString(), table.DataTable.Rows[0][1]);
      }

      [Fact]
      public void ValidateDataGivesTheEmptyNameCell()
      {
         PointTable table = new PointTable();
         table.AddElement(new Point { Name = "P1", Height = 1 });
         table.AddElement(new Point { Name = "", Height = 2 });
         NLSmartString error;
         DataGridCell cell;
         // The second point has an empty name, so validation fails and reports row 1, column 0.
         Assert.False(table.ValidateData(out error, out cell));
         Assert.Equal(1, cell.RowNumber);
         Assert.Equal(0, cell.ColumnNumber);
         table.DeleteElementAt(1);
         Assert.True(table.ValidateData(out error, out cell));
         // the grid refuses an edit still open with the cell's message
         using (Form form = new Form())
         {
            GCDynamicDataGrid grid = new GCDynamicDataGrid { Parent = form };
            grid.SetDataTable(table);
            form.Show();
            // Focusing cell (0, 1) in the shown grid opens its editor, whose text is then set to
            // abc without being committed.
            grid.SetFocusToCell(0, 1);
            grid.EditingControl.Text = "abc";
            Assert.False(grid.ValidateData(out error, true));
            Assert.Equal(SCS900Strings.Err_NotAValidValue.ToString(), error?.ToString());
         }
      }

      [Fact]
      public void ComboShowsAttachedControlsOfSelectedItemOnly()
      {
         EntryItemList<int> items = new EntryItemList<int>();
         items.Add(0, NLSmartString.FromFixedText("Yes"));
         items.Add(1, NLSmartString.FromFixedText("No"));
         IGCComboBoxControl combo = new UIFactory().CreateComboBoxControl();
         foreach (EntryItem<int> item in items)
            combo.AddItem(item);
         IGCStaticTextControl text = new UIFactory().CreateStaticTextControl();
         // The text is attached to item 1, No, so it should be visible only while No is selected.
         combo.AttachControls(1, text);
         combo.SelectedIndex = 0;
         Assert.False(text.VisibleInLayout);
         // Assigning a new smart string with the text No selects the existing item with that text,
         // as the Same check confirms.
         combo.SelectedItem = NLSmartString.FromFixedText("No");
         Assert.Same(items.GetByKey(1), combo.SelectedItem);
         Assert.True(text.VisibleInLayout);
      }

      [Fact]
      public void EditableTextRaisesTextChangedOnlyForTyping()
      {
         GCEditableTextControl edit = new GCEditableTextControl();
         int changed = 0;
         ((IGCEditableTextControl)edit).TextChanged += (s, e) => changed++;
         // Assigning ValueText from code raises no TextChanged, while setting the inner TextBox,
         // as typing does, raises it once and updates ValueText.
         edit.ValueText = NLSmartString.FromFixedText("set");
         Assert.Equal(0, changed);
         edit.Controls.OfType<TextBox>().Single().Text = "typed";
         Assert.Equal(1, changed);
         Assert.Equal("typed", edit.ValueText.ToString());
      }

      [Fact]
      public void MultiLineTextInARowWrapsAtThePanelsWidthOnceThePanelIsPlaced()
      {
         ExpandablePanel panel = new ExpandablePanel();   // a task's panel is filled before the main window places it
         GCCompoundControl row = new GCCompoundControl();
         // The multi-line label inside wraps at a maximum width taken from its panel. The panel
         // has no real width until the 1000-wide form holds it, after which the maximum exceeds
         // 700.
         GCStaticTextControl text = new GCStaticTextControl { IsMultiLine = true, AutoWidth = 85 };
         panel.AddControl(row);
         row.AddLeftControl(text);
         text.StaticText = NLSmartString.FromFixedText("Setup is out of tolerance\nHA: 0.0000°  HD: 42.918  ΔE: 38.387  ΔN: 19.193  ΔZ: 1.400");
         using (Form form = new Form { Width = 1000, Height = 700 })
         {
            form.Controls.Add(panel);
            Assert.True(text.Controls.OfType<Label>().Single().MaximumSize.Width > 700);
         }
      }

      [Fact]
      public void FirmwareVersionsCompare()
      {
         // The leading 4.46 is parsed and the trailing word dropped; text with no version gives
         // null, and comparing with a null version gives Unknown.
         Assert.Equal(new Version(4, 46), VersionedComponentItem.VersionFromString("4.46 build"));
         Assert.Null(VersionedComponentItem.VersionFromString("x"));
         Assert.Equal(VersionCompare.Less, VersionedComponentItem.CompareVersions(new Version(2, 47), new Version(2, 51)));
         Assert.Equal(VersionCompare.Unknown, VersionedComponentItem.CompareVersions(null, new Version(2, 51)));
      }
      private class ClickGrid : GCDataGrid
      {
         /// <summary>
         /// Exposes the protected click handler; DataGridViewCellEventArgs takes the column first,
         /// so the arguments are swapped here.
         /// </summary>
         public void Click(int row, int col) => OnCellClick(new DataGridViewCellEventArgs(col, row));
      }

      [Fact]
      public void CheckBoxColumnTogglesTheRowStateButNotAHiddenBox()
      {
         System.Data.DataTable table = new System.Data.DataTable();
         table.Columns.Add("Name", typeof(string));
         table.Columns.Add("Used", typeof(CheckBoxState));
         table.Rows.Add("P1", CheckBoxState.CheckBoxChecked);
         table.Rows.Add("P2", CheckBoxState.CheckBoxHide);
         // A BindingContext lets the grid bind its DataSource and create rows without a parent
         // form.
         ClickGrid grid = new ClickGrid { BindingContext = new BindingContext() };
         grid.AddCheckBoxColumn(Name, "Used", "Name");
         grid.DataSource = table;
         List<int> clicked = new List<int>();
         // Each click event is recorded as row times ten plus column, so 0 stands for row 0,
         // column 0.
         grid.OnCheckBoxClicked += (s, e) => clicked.Add(e.RowNum * 10 + e.ColNum);
         grid.Click(0, 0);
         grid.Click(1, 0);
         // The click on row 0 flips Checked to Unchecked and raises the event; the hidden box on
         // row 1 neither changes nor raises one.
         Assert.Equal(CheckBoxState.CheckBoxUnchecked, table.Rows[0]["Used"]);
         Assert.Equal(CheckBoxState.CheckBoxHide, table.Rows[1]["Used"]);
         Assert.Equal(new[] { 0 }, clicked);
      }

      private class TwoTasks : PanelBasedWorkflow
      {
         public readonly StepTask First, Last;

         public TwoTasks(IWorkflowArgs args) : base(args)
         {
            First = new StepTask(args);
            Last = new StepTask(args);
            AddInitialTask(First);
            AddTaskLink(First, Last);
            SetFinalTask(Last);
         }
      }

      [Fact]
      public void MainWindowShowsEachTaskUntilTheWorkflowIsAccepted()
      {
         UIFactory factory = new UIFactory();
         MainForm form = (MainForm)factory.GetMainForm();
         // Reading Handle creates the window handle, which BeginInvoke needs before it can queue
         // the two actions.
         IntPtr handle = form.Handle;
         TwoTasks workflow = new TwoTasks(new WorkflowArg());
         bool firstShown = false;
         // The queued actions run while Execute pumps messages. The first records that First is on
         // screen with a panel and moves to Last. The second calls Next on the final task, which
         // accepts the workflow and lets Execute return true.
         form.BeginInvoke(new Action(() => { firstShown = form.IsTaskShown && workflow.First.Panel != null; workflow.Next(); }));
         form.BeginInvoke(new Action(() => workflow.Next()));
         Assert.True(workflow.Execute(factory, form));
         Assert.True(firstShown);
         Assert.NotNull(workflow.Last.Panel);
         Assert.False(form.IsTaskShown);
         form.Dispose();
      }
   }
}
