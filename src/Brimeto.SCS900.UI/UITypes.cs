/*
 * Defines the vocabulary that task code and a UI implementation share: enums for fonts, widths,
 * bitmap buttons, message boxes and instrument status, a value type for grid check box cells,
 * event delegates, and interfaces for each kind of control. IGCUIFactory creates the controls and
 * returns them typed as these interfaces. Every control interface except the data grid column and
 * the expandable panel extends IGCUIControl, so enabling, visibility, height and thread
 * marshalling work the same way on all of them. ToSmartString turns arbitrary list items into
 * display text.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using Brimeto.Notelib;

namespace Brimeto.SCS900.UI
{
   public enum UIFontType { Standard, Field, UFT_MEDIUM, SmallTitle, SectionHeader, Title, TaskTitle }

   public enum UIControlWidthType
   {
      NORMAL, Narrow, Medium, Wide, Long, Double, Full, Maximum, UseAllSpace, FULLWIDTH_BOTH_COLUMN, UCW_1_3, UCW_2_3,
      LabeledControlWidth, PercentOfRemander, UICONTROL_CALCULATED
   }

   public enum UIBitmapButton
   {
      Null, NoValue, Select, Pick, Add, Settings, Measure, Memo, Open, Details, RightArrow32, EDIT_BUTTON, BtnAdjust, BtnAddPoint,
      BtnRemeasureData, BtnDeletePointData, BtnDeleteData, NetworkBtnUp, DeleteAllBtnUp, HelpBtnUp, AddNewBtnUp,
      MeasureForesightBtnUp, CheckPointUp, EditBtnStateB, DeleteBtnUp
   }

   /// <summary>
   /// The values are distinct powers of two, so they combine with bitwise OR. For example, Prism |
   /// Distance is 8 + 32 = 40. NoStatus, which is 0, is the empty combination and cannot be found
   /// with a HasFlag test.
   /// </summary>
   [Flags]
   public enum TSStatusMode { NoStatus = 0, NoInstrument = 1, NoTarget = 2, Unknown = 4, Prism = 8, Laser = 16, Distance = 32 }

   /// <summary>
   /// The alias members take the value of their target, so BoxTypeOK == OK and OK_Cancel ==
   /// OKCancel == OkCancel. Comparisons work with any spelling, but ToString on such a value is not
   /// guaranteed to return a particular name.
   /// </summary>
   public enum MessageBoxType { OK, YesNo, OkCancel, BoxTypeOK = OK, BoxTypeYesNo = YesNo, OKCancel = OkCancel, OK_Cancel = OkCancel }

   /// <summary>
   /// Yes, YES and ResultYES all hold 2, and No and NO hold 3, so a result matches whichever
   /// spelling a caller tests against.
   /// </summary>
   public enum MessageBoxResultType { OK, Cancel, Yes, No, YES = Yes, NO = No, ResultYES = Yes }

   /// <summary>The value of a check box cell of a grid. A struct, not an enum: Mono's DataTable keeps enum values
   /// as Int32, and the tasks test the cell value's type.</summary>
   public struct CheckBoxState
   {
      /// <summary>
      /// Holds 0, 1 or 2 for unchecked, checked and hide. The constructor is private, so only the
      /// three static fields below produce other values. default(CheckBoxState) also has 0 and
      /// therefore equals CheckBoxUnchecked.
      /// </summary>
      private readonly int m_value;

      private CheckBoxState(int value)
      {
         m_value = value;
      }

      public static readonly CheckBoxState CheckBoxUnchecked = new CheckBoxState(0), CheckBoxChecked = new CheckBoxState(1), CheckBoxHide = new CheckBoxState(2);

      /// <summary>
      /// Equality compares only the stored int. Two separately obtained copies of CheckBoxChecked
      /// are therefore equal.
      /// </summary>
      public static bool operator ==(CheckBoxState a, CheckBoxState b) => a.m_value == b.m_value;
      public static bool operator !=(CheckBoxState a, CheckBoxState b) => a.m_value != b.m_value;
      /// <summary>
      /// Returns false for null and for any object of another type, including a boxed int that
      /// holds the same number. A cell value compares equal only when it really is a CheckBoxState.
      /// </summary>
      public override bool Equals(object obj) => obj is CheckBoxState && ((CheckBoxState)obj).m_value == m_value;
      /// <summary>
      /// The hash is the stored value itself, which keeps it consistent with Equals: equal states
      /// give equal hashes.
      /// </summary>
      public override int GetHashCode() => m_value;
   }

   /// <summary>The buttons of the main window's task area.</summary>
   public enum TaskButton { Back, Next, Accept, Cancel, FunctionKey }

   /// <summary>
   /// The argument is the position of the item within its group. It is the type of the ItemClick
   /// events of the check box and radio button groups.
   /// </summary>
   public delegate void ItemClickEventHandler(int index);
   /// <summary>
   /// Returns the header texts for a data grid. It is the type of
   /// IGCDataGrid.OnGetHeaderTextsWhenCellChanged, which is named for cell changes.
   /// </summary>
   public delegate IEnumerable<NLSmartString> DataGridGetHeaderTextsEventHandler();
   public delegate void DataGridCheckBoxEventHandler(object sender, DataGridCheckBoxEventArgs e);

   /// <summary>
   /// Carries the row and column of a clicked grid check box. Both properties are get-only, so they
   /// are fixed when the arguments object is constructed.
   /// </summary>
   public class DataGridCheckBoxEventArgs : EventArgs
   {
      public DataGridCheckBoxEventArgs(int rowNum, int colNum)
      {
         RowNum = rowNum;
         ColNum = colNum;
      }

      public int RowNum { get; }
      public int ColNum { get; }
   }

   public static class UIExtensions
   {
      /// <summary>The text of a list item as the user sees it.</summary>
      public static NLSmartString ToSmartString(this object item)
      {
         // The as-cast yields null when the item does not implement INLFormattableSmartString, and
         // that null selects the final fallback.
         INLFormattableSmartString formattable = item as INLFormattableSmartString;
         // Resolves in a fixed order. An NLSmartString is returned unchanged. Failing that, an
         // item that formats itself supplies its own text. Anything else goes through
         // NLSmartString.From. Because this is an extension method on object, a null item is
         // allowed and falls through to From.
         return item as NLSmartString ?? (formattable != null ? formattable.ToSmartString() : NLSmartString.From(item));
      }
   }

   public interface IGCUIControl
   {
      object ApplicationData { get; set; }
      bool Enabled { get; set; }
      bool Visible { get; set; }
      bool VisibleInLayout { get; set; }
      int Height { get; set; }
      bool InvokeRequired { get; }
      /// <summary>
      /// Used together with InvokeRequired. The delegate runs with args as its parameters, and its
      /// return value is passed back to the caller as an object.
      /// </summary>
      object Invoke(Delegate method, params object[] args);
      void RefreshDisplay();
   }

   public interface IGCForm
   {
   }

   public interface IGCLabeledControl : IGCUIControl
   {
      NLSmartString LabelText { get; set; }
      UIControlWidthType ValueWidthType { get; set; }
   }

   public interface IGCEditableTextControl : IGCLabeledControl
   {
      NLSmartString ValueText { get; set; }
      event EventHandler TextChanged;
      event EventHandler ValueEdited;
      /// <summary>
      /// Attaches a bitmap button that was created through the factory to the text control. The
      /// caller hands over an existing button object rather than asking the text control to create
      /// one.
      /// </summary>
      void AddBitmapButton(IGCBitmapButtonControl button);
   }

   public interface IGCClickableTextControl : IGCLabeledControl
   {
      NLSmartString ValueText { get; set; }
      event EventHandler ButtonClicked;
   }

   public interface IGCComboBoxControl : IGCUIControl
   {
      NLSmartString LabelText { get; set; }
      UIControlWidthType WidthType { get; set; }
      bool AutoPopupInTask { get; set; }
      bool FavoriteEnabled { get; set; }
      IEnumerable<object> Items { get; }
      object SelectedItem { get; set; }
      int SelectedIndex { get; set; }
      event EventHandler OnSelectedItemChanged;
      int AddItem(object item);
      int AddItem(object item, bool atTop, bool select);
      void RemoveAll();
      void OpenComboBox();
      /// <summary>
      /// Associates the given controls with the item at index. The params array lets a caller pass
      /// any number of controls, including none.
      /// </summary>
      void AttachControls(int index, params IGCUIControl[] controls);
      void SetSelectedIndexAndRefresh(int index);
   }

   public interface IGCStaticTextControl : IGCUIControl
   {
      NLSmartString StaticText { get; set; }
      UIFontType TextFontType { get; set; }
      bool IsMultiLine { get; set; }
      bool HasBorder { get; set; }
      int AutoWidth { get; set; }
      Color TextColor { get; set; }
   }

   public interface IGCBitmapButtonControl : IGCUIControl
   {
      event EventHandler Click;
      NLSmartBitmap Image { get; }
      UIBitmapButton ButtonType { get; }
   }

   public interface IGCCheckBoxGroupControl : IGCUIControl
   {
      event ItemClickEventHandler ItemClick;
      int AddCheckBox(NLSmartString text);
      void SetChecked(int index, bool isChecked);
      bool IsChecked(int index);
   }

   public interface IGCRadioButtonGroupControl : IGCUIControl
   {
      event ItemClickEventHandler ItemClick;
      int AddRadioButton(object item);
      object SelectedItem { get; set; }
   }

   public interface IGCButtonGroupControl : IGCUIControl
   {
      void AddButton(NLSmartString text, EventHandler click);
   }

   public interface IGCBitmapControl : IGCUIControl
   {
      /// <summary>
      /// Optional parameters are compiled into each call site. A call that omits them passes
      /// autoSize true and an empty tool tip string.
      /// </summary>
      void SetBitmap(NLSmartBitmap bitmap, bool autoSize = true, string toolTip = "");
   }

   public interface IGCCompoundControl : IGCUIControl
   {
      bool ShouldShowDivider { get; set; }
      void AddLeftControl(IGCUIControl control);
      void AddRightControl(IGCUIControl control);
      void RemoveAllControls();
   }

   public interface IGCReportControl : IGCUIControl
   {
      void AddReportItem(ReportGroupItem item);
   }

   public interface IGCDataGridColumn
   {
      void SetTempBackBrush(Brush brush);
      void RestoreBackBrush();
   }

   public interface IGCDataGrid : IGCUIControl
   {
      DataTable DataSource { get; set; }
      bool SetSelectedRowOnGridMouseDown { get; set; }
      int CurrentRow { get; }
      int ActivatedRow { get; }
      event DataGridGetHeaderTextsEventHandler OnGetHeaderTextsWhenCellChanged;
      event DataGridCheckBoxEventHandler OnCheckBoxClicked;
      IGCDataGridColumn AddTextColumn(NLSmartString title, string columnName);
      /// <summary>
      /// A check box column is tied to two data columns, one holding the check state and one
      /// holding the text. This differs from text and bitmap columns, which bind a single column.
      /// </summary>
      IGCDataGridColumn AddCheckBoxColumn(NLSmartString title, string checkColumnName, string textColumnName);
      IGCDataGridColumn AddBitmapControlColumn(NLSmartString title, string columnName);
      bool RefreshHeaderTexts(IEnumerable<NLSmartString> texts);
      void EnsureRowVisible(int row);
      void SetSelectedRowColor(int row, Color foreColor, Color backColor, bool select);
      void SetCellForeColor(int row, int col, Color color);
      void SetCellBitmap(int row, int col, NLSmartBitmap bitmap);
      void StartEditingRow(int row);
      void EndEditingRow(int row);
   }

   public interface IGCDynamicDataGrid : IGCUIControl
   {
      void SetDataTable(DynamicGridDataTable table);
      void ResetDataTable();
      void SetFocusToCell(int row, int col);
      /// <summary>
      /// Reports a failure message through the out parameter. isAccepting lets the check depend on
      /// whether the user is accepting the screen.
      /// </summary>
      bool ValidateData(out NLSmartString errorMsg, bool isAccepting);
   }

   public interface IGCExpandablePanel
   {
      bool ShouldHideTitle { get; set; }
      void AddControl(IGCUIControl control);
      void AddControlBefore(IGCUIControl control, IGCUIControl before);
      void RemoveControl(IGCUIControl control);
      void SetMainControl(IGCUIControl control, bool scroll);
   }

   public interface IGCUIFactory
   {
      IGCForm GetMainForm();
      IGCForm GetActiveForm();
      MessageBoxResultType ShowMessageBox(NLSmartString title, NLSmartString text, MessageBoxType type);
      /// <summary>
      /// A call that omits the argument passes false.
      /// </summary>
      IGCEditableTextControl CreateEditableTextControl(bool blnNegSignNeeded = false);
      IGCStaticTextControl CreateStaticTextControl();
      /// <summary>
      /// A call that omits the argument passes true for blnScreenButton.
      /// </summary>
      IGCBitmapButtonControl CreateBitmapButtonControl(UIBitmapButton type, bool blnScreenButton = true);
      IGCComboBoxControl CreateComboBoxControl();
      IGCCompoundControl CreateCompoundControl();
      IGCCheckBoxGroupControl CreateCheckBoxGroupControl();
      IGCRadioButtonGroupControl CreateRadioButtonGroupControl();
      IGCButtonGroupControl CreateButtonGroupControl();
      IGCClickableTextControl CreateClickableTextControl();
      IGCBitmapControl CreateBitmapControl();
      IGCReportControl CreateReportControl();
      IGCDataGrid CreateDataGrid();
      IGCDynamicDataGrid CreateDynamicDataGrid();
   }
}
