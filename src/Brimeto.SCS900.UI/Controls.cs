/*
 * Implements the task screen's controls on Windows Forms, each behind an IGC interface. GCControl
 * is a self-sizing one-row FlowLayoutPanel whose static helpers turn smart strings, width types
 * and font types into text, pixel widths and fonts. GCLabeledControl puts an optional fixed-width
 * label before a value control, and the editable text, clickable text and combo box controls wrap
 * a TextBox, Button or ComboBox in it. The combo box keeps its items beside their displayed
 * strings and shows and inserts controls tied to item indexes; static text wraps to the nearest
 * ancestor that does not size to its content.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using Brimeto.Notelib;

namespace Brimeto.SCS900.UI
{
   /// <summary>Base of the task controls: a row of Windows Forms controls that sizes itself.</summary>
   public class GCControl : FlowLayoutPanel, IGCUIControl
   {
      /// <summary>
      /// Holds the requested visibility apart from Visible, which reads false whenever a parent is
      /// hidden; VisibleInLayout reports the request and also sets Visible.
      /// </summary>
      private bool m_visibleInLayout = true;

      public GCControl()
      {
         // Grows and shrinks with its children, and with wrapping off they stay on one line
         // however narrow the parent is.
         AutoSize = true;
         AutoSizeMode = AutoSizeMode.GrowAndShrink;
         WrapContents = false;
         Margin = new Padding(3);
      }

      public object ApplicationData { get; set; }

      public bool VisibleInLayout
      {
         get { return m_visibleInLayout; }
         set { m_visibleInLayout = value; Visible = value; }
      }

      /// <summary>
      /// PerformLayout recomputes sizes first; Invalidate(true) then repaints the children as well
      /// as the row itself.
      /// </summary>
      public virtual void RefreshDisplay()
      {
         PerformLayout();
         Invalidate(true);
      }

      /// <summary>
      /// Null gives the empty string, so the result can go straight into a Text property.
      /// </summary>
      internal static string Text(NLSmartString text)
      {
         return text == null ? string.Empty : text.ToString();
      }

      /// <summary>
      /// Maps width types to fixed pixel widths, several types sharing one: Medium and UCW_1_3 both
      /// give 120, and any type not listed, NORMAL included, gives 160.
      /// </summary>
      internal static int WidthOf(UIControlWidthType type)
      {
         switch (type)
         {
            case UIControlWidthType.Narrow: return 70;
            case UIControlWidthType.Medium: case UIControlWidthType.UCW_1_3: return 120;
            case UIControlWidthType.Wide: case UIControlWidthType.PercentOfRemander: return 220;
            case UIControlWidthType.Long: case UIControlWidthType.UCW_2_3: return 260;
            case UIControlWidthType.Double: return 300;
            case UIControlWidthType.Full: case UIControlWidthType.Maximum: case UIControlWidthType.UseAllSpace:
            case UIControlWidthType.FULLWIDTH_BOTH_COLUMN: return 400;
            case UIControlWidthType.LabeledControlWidth: return 180;
            default: return 160;
         }
      }

      /// <summary>
      /// Title types get 12 pt bold and header types 10 pt bold in the default family, each call
      /// making a new Font; every other type shares SystemFonts.DefaultFont.
      /// </summary>
      internal static Font FontOf(UIFontType type)
      {
         switch (type)
         {
            case UIFontType.Title: case UIFontType.TaskTitle: return new Font(SystemFonts.DefaultFont.FontFamily, 12f, FontStyle.Bold);
            case UIFontType.SectionHeader: case UIFontType.SmallTitle: return new Font(SystemFonts.DefaultFont.FontFamily, 10f, FontStyle.Bold);
            default: return SystemFonts.DefaultFont;
         }
      }
   }

   /// <summary>A label at the left and a value control at its right.</summary>
   public class GCLabeledControl : GCControl, IGCLabeledControl
   {
      /// <summary>
      /// Fixed at 160 pixels rather than sized to its text, so the value controls of labeled rows
      /// start at the same offset; hidden until LabelText is given text.
      /// </summary>
      private readonly Label m_label = new Label { AutoSize = false, Width = 160, TextAlign = ContentAlignment.MiddleLeft, Visible = false };
      private UIControlWidthType m_widthType = UIControlWidthType.NORMAL;
      /// <summary>
      /// The control that shows the value; derived classes cast it back to the TextBox, Button or
      /// ComboBox they passed in.
      /// </summary>
      protected readonly Control m_value;

      protected GCLabeledControl(Control value)
      {
         m_value = value;
         m_value.Width = WidthOf(m_widthType);
         // Added first so the flow places the label left of the value.
         Controls.Add(m_label);
         Controls.Add(m_value);
      }

      public NLSmartString LabelText
      {
         get { return NLSmartString.FromFixedText(m_label.Text); }
         // An empty or null label hides the label, so the value starts at the row's left edge.
         set { m_label.Text = Text(value); m_label.Visible = m_label.Text.Length > 0; }
      }

      public UIControlWidthType ValueWidthType
      {
         get { return m_widthType; }
         // The new width applies at once.
         set { m_widthType = value; m_value.Width = WidthOf(value); }
      }
   }

   public class GCEditableTextControl : GCLabeledControl, IGCEditableTextControl
   {
      /// <summary>
      /// True only while ValueText writes the box, so text set by code is not taken as a user edit.
      /// </summary>
      private bool m_setting;
      /// <summary>
      /// Set by user typing and cleared by EndEdit, so ValueEdited fires once for each run of
      /// edits.
      /// </summary>
      private bool m_edited;
      private EventHandler m_textChanged;

      public GCEditableTextControl()
         : base(new TextBox())
      {
         m_value.TextChanged += (s, e) =>
         {
            if (m_setting)
               return;
            m_edited = true;
            m_textChanged?.Invoke(this, e);
         };
         // Leaving the box and pressing Enter both end an edit: Enter followed by a focus change
         // raises ValueEdited once, since the first call clears m_edited.
         m_value.Leave += (s, e) => EndEdit();
         m_value.KeyDown += (s, e) => { if (e.KeyCode == Keys.Enter) EndEdit(); };
      }

      /// <summary>
      /// Explicit, so only callers holding the IGCEditableTextControl interface reach this event;
      /// it reports user typing and skips text set through ValueText.
      /// </summary>
      event EventHandler IGCEditableTextControl.TextChanged
      {
         add { m_textChanged += value; }
         remove { m_textChanged -= value; }
      }

      public event EventHandler ValueEdited;

      public NLSmartString ValueText
      {
         get { return NLSmartString.FromFixedText(m_value.Text); }
         set
         {
            m_setting = true;
            m_value.Text = Text(value);
            m_setting = false;
         }
      }

      /// <summary>
      /// Appended to the row after the value control; the button must be a Control, or the cast
      /// throws InvalidCastException.
      /// </summary>
      public void AddBitmapButton(IGCBitmapButtonControl button)
      {
         Controls.Add((Control)button);
      }

      /// <summary>
      /// Does nothing unless the user changed the text since the last call.
      /// </summary>
      private void EndEdit()
      {
         if (!m_edited)
            return;
         m_edited = false;
         ValueEdited?.Invoke(this, EventArgs.Empty);
      }
   }

   /// <summary>A value that is changed on another screen: clicking it raises ButtonClicked.</summary>
   public class GCClickableTextControl : GCLabeledControl, IGCClickableTextControl
   {
      public GCClickableTextControl()
         : base(new Button { TextAlign = ContentAlignment.MiddleLeft, Height = 26 })
      {
         // Forwards the button's click with this control, not the inner Button, as sender.
         m_value.Click += (s, e) => ButtonClicked?.Invoke(this, e);
      }

      public event EventHandler ButtonClicked;

      public NLSmartString ValueText
      {
         get { return NLSmartString.FromFixedText(m_value.Text); }
         set { m_value.Text = Text(value); }
      }
   }

   public class GCComboBoxControl : GCLabeledControl, IGCComboBoxControl
   {
      private readonly ComboBox m_combo;
      /// <summary>
      /// Parallel to m_combo.Items: the object at an index here is shown as the string at the same
      /// index there.
      /// </summary>
      private readonly List<object> m_items = new List<object>();
      /// <summary>
      /// Controls tied to an item index, shown only while that index is selected.
      /// </summary>
      private readonly Dictionary<int, IGCUIControl[]> m_attached = new Dictionary<int, IGCUIControl[]>();

      public GCComboBoxControl()
         : base(new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList })
      {
         m_combo = (ComboBox)m_value;
         // Attached controls follow every index change, before the text check, so they update even
         // when no event is raised. The event fires only for text that differs from the last one,
         // and a choice made before the control has a parent still becomes the last text: choosing
         // B before the control is placed and choosing B again afterwards raises nothing.
         m_combo.SelectedIndexChanged += (s, e) =>
         {
            ShowAttachedControls();
            string text = m_combo.SelectedIndex < 0 ? null : m_combo.Items[m_combo.SelectedIndex].ToString();
            if (text == null || text == m_selectedText)
               return;
            m_selectedText = text;
            if (Parent != null) // a choice made while the task builds its panel is no change
               OnSelectedItemChanged?.Invoke(this, e);
         };
      }

      /// <summary>The item last selected: emptying the list and selecting the same item again is no change.</summary>
      private string m_selectedText;

      public event EventHandler OnSelectedItemChanged;

      /// <summary>
      /// Another name for ValueWidthType.
      /// </summary>
      public UIControlWidthType WidthType
      {
         get { return ValueWidthType; }
         set { ValueWidthType = value; }
      }

      public bool AutoPopupInTask { get; set; }

      public bool FavoriteEnabled { get; set; }

      public IEnumerable<object> Items => m_items;

      public int SelectedIndex
      {
         get { return m_combo.SelectedIndex; }
         // An index at or past the end clears the selection instead of reaching the ComboBox.
         set { m_combo.SelectedIndex = value < m_items.Count ? value : -1; }
      }

      public object SelectedItem
      {
         // Returns the stored object, not its displayed string.
         get { return m_combo.SelectedIndex < 0 ? null : m_items[m_combo.SelectedIndex]; }
         // Matched through IndexOf; a value found neither by equality nor by text clears the
         // selection.
         set { SelectedIndex = IndexOf(m_items, value); }
      }

      /// <summary>The item equal to value, else the first with the same text.</summary>
      internal static int IndexOf(List<object> items, object value)
      {
         // Equality wins over text: among items A1 and A2 that both read "5 m", a value equal to
         // A2 picks A2 even though A1 comes first. A null value that no item equals gives -1
         // without the text search.
         int index = items.FindIndex(i => Equals(i, value));
         return index >= 0 || value == null ? index : items.FindIndex(i => i.ToSmartString().ToString() == value.ToSmartString().ToString());
      }

      public int AddItem(object item)
      {
         return AddItem(item, false, false);
      }

      /// <summary>Adds an item; keepAtTop puts it first in the list.</summary>
      public int AddItem(object item, bool keepAtTop, bool favorite)
      {
         // keepAtTop inserts at 0 and moves the existing items down by one; the object and its
         // text go in at the same index so the two lists stay parallel, and the returned index is
         // 0 or the old count.
         int index = keepAtTop ? 0 : m_items.Count;
         m_items.Insert(index, item);
         m_combo.Items.Insert(index, item.ToSmartString().ToString());
         return index;
      }

      public void RemoveAll()
      {
         // Both lists are cleared together to stay parallel; the attached controls and their
         // indexes are kept.
         m_items.Clear();
         m_combo.Items.Clear();
      }

      public void OpenComboBox()
      {
         // Dropping down needs the window handle, so a call before the handle exists is skipped;
         // OnHandleCreated can open the list later.
         if (m_combo.IsHandleCreated)
            m_combo.DroppedDown = true;
      }

      /// <summary>The controls are shown only while the item at index is selected.</summary>
      public void AttachControls(int index, params IGCUIControl[] controls)
      {
         // Replaces any controls already tied to this index, shows or hides them for the current
         // selection, and places them if the combo box is in a panel; otherwise OnParentChanged
         // places them later.
         m_attached[index] = controls;
         ShowAttachedControls();
         PlaceAttachedControls();
      }

      protected override void OnParentChanged(EventArgs e)
      {
         base.OnParentChanged(e);
         PlaceAttachedControls();
      }

      /// <summary>The attached controls stand under the combo box in its panel.</summary>
      private void PlaceAttachedControls()
      {
         // Each attached control not yet in the panel goes in directly after the combo box: with
         // the combo box at child index 2 and two controls attached, they land at 3 and 4.
         // Controls already in the panel keep their place, and each must be a Control or the cast
         // throws.
         if (Parent == null)
            return;
         int at = Parent.Controls.GetChildIndex(this);
         foreach (IGCUIControl[] controls in m_attached.Values)
            foreach (Control c in controls)
               if (c.Parent != Parent)
               {
                  Parent.Controls.Add(c);
                  Parent.Controls.SetChildIndex(c, ++at);
               }
      }

      public void SetSelectedIndexAndRefresh(int index)
      {
         // ShowAttachedControls is called again because assigning the index the combo box already
         // has raises no SelectedIndexChanged.
         SelectedIndex = index;
         ShowAttachedControls();
         RefreshDisplay();
      }

      private void ShowAttachedControls()
      {
         // Hides every group whose index is not selected, then shows the selected group, so a
         // control attached to two indexes stays visible when either is selected. With no
         // selection (-1), every group is hidden unless some are attached at -1.
         foreach (KeyValuePair<int, IGCUIControl[]> pair in m_attached)
            if (pair.Key != m_combo.SelectedIndex)
               foreach (IGCUIControl c in pair.Value)
                  c.VisibleInLayout = false;
         IGCUIControl[] shown;
         if (m_attached.TryGetValue(m_combo.SelectedIndex, out shown))
            foreach (IGCUIControl c in shown)
               c.VisibleInLayout = true;
      }

      protected override void OnHandleCreated(EventArgs e)
      {
         base.OnHandleCreated(e);
         // Only with more than one item to choose from; BeginInvoke posts the call, so the list
         // opens after handle creation returns rather than inside it.
         if (AutoPopupInTask && m_items.Count > 1)
            BeginInvoke(new Action(OpenComboBox));
      }
   }

   public class GCStaticTextControl : GCControl, IGCStaticTextControl
   {
      private readonly Label m_label = new Label { AutoSize = true };
      private UIFontType m_fontType = UIFontType.Standard;
      private bool m_multiLine;
      /// <summary>
      /// Percent of the wrap width, used only from 1 to 99; 0, or 100 and above, keep the full
      /// width.
      /// </summary>
      private int m_autoWidth;
      private Control m_host;   // the control whose width multi-line text wraps at: its resizing rewraps the text

      public GCStaticTextControl()
      {
         Controls.Add(m_label);
      }

      public NLSmartString StaticText
      {
         get { return NLSmartString.FromFixedText(m_label.Text); }
         set { m_label.Text = Text(value); }
      }

      public UIFontType TextFontType
      {
         get { return m_fontType; }
         // Each change builds a new font for the title and header types.
         set { m_fontType = value; m_label.Font = FontOf(value); }
      }

      /// <summary>Multi-line text wraps at the width of the panel (or AutoWidth percent of it).</summary>
      public bool IsMultiLine
      {
         get { return m_multiLine; }
         set { m_multiLine = value; FitWidth(); }
      }

      public bool HasBorder
      {
         get { return m_label.BorderStyle != BorderStyle.None; }
         set { m_label.BorderStyle = value ? BorderStyle.FixedSingle : BorderStyle.None; }
      }

      public int AutoWidth
      {
         get { return m_autoWidth; }
         set { m_autoWidth = value; FitWidth(); }
      }

      public Color TextColor
      {
         get { return m_label.ForeColor; }
         set { m_label.ForeColor = value; }
      }

      protected override void OnParentChanged(EventArgs e)
      {
         base.OnParentChanged(e);
         // A new parent can mean a new host to wrap at, so the width and the Resize hook are
         // redone.
         FitWidth();
      }

      private void OnParentResize(object sender, EventArgs e)
      {
         FitWidth();
      }

      /// <summary>
      /// Multi-line example: a host 500 pixels wide with AutoWidth 50 gives (500 - 30) * 50 / 100 =
      /// 235 pixels; a host narrower than 100 pixels, or no host, counts as 400.
      /// </summary>
      private void FitWidth()
      {
         Control host = Parent;   // a row that sizes to its content (a compound control's side) gives no width: the panel's
         while (host != null && host.AutoSize && host.Parent != null)
            host = host.Parent;
         // Moves the Resize hook from the old host to the new one, so at most one host is hooked;
         // this runs for single-line text too, keeping the host current if IsMultiLine turns on
         // later.
         if (host != m_host)
         {
            if (m_host != null)
               m_host.Resize -= OnParentResize;
            m_host = host;
            if (host != null)
               host.Resize += OnParentResize;
         }
         if (!m_multiLine)
         {
            // No size limit, so single-line text grows to its full length.
            m_label.MaximumSize = Size.Empty;
            return;
         }
         int width = host == null || host.ClientSize.Width < 100 ? 400 : host.ClientSize.Width - 30;
         if (m_autoWidth > 0 && m_autoWidth < 100)
            width = width * m_autoWidth / 100;
         // Height 0 leaves the height unbounded, so the auto-sized label wraps at the width and
         // grows downward.
         m_label.MaximumSize = new Size(width, 0);
      }
   }

   public class GCBitmapButtonControl : Button, IGCBitmapButtonControl
   {
      private bool m_visibleInLayout = true;

      public GCBitmapButtonControl(UIBitmapButton type, bool screenButton)
      {
         // The blank 16 by 16 bitmap is exposed through Image, which hides Button.Image, and the
         // button shows the caption made by CaptionOf; screen buttons get a larger minimum size
         // than buttons inside a row.
         ButtonType = type;
         Image = new NLSmartBitmap(new Bitmap(16, 16));
         Text = CaptionOf(type);
         AutoSize = true;
         MinimumSize = screenButton ? new Size(80, 30) : new Size(30, 24);
      }

      public new NLSmartBitmap Image { get; }

      public UIBitmapButton ButtonType { get; }

      public object ApplicationData { get; set; }

      public bool VisibleInLayout
      {
         get { return m_visibleInLayout; }
         set { m_visibleInLayout = value; Visible = value; }
      }

      public void RefreshDisplay()
      {
         Invalidate();
      }

      /// <summary>The caption of a button type: "MeasureForesightBtnUp" gives "Measure Foresight".</summary>
      public static string CaptionOf(UIBitmapButton type)
      {
         // Strips one trailing suffix; where both BtnUp and Up could match, the earlier-starting
         // BtnUp is removed.
         string name = Regex.Replace(type.ToString(), "(BtnUp|BtnStateB|Up|_BUTTON|32)$", "");
         name = Regex.Replace(name, "^Btn", "");
         // Spaces go only between a lowercase and an uppercase letter, so runs of capitals stay
         // joined: "GPSStatus" is unchanged.
         name = Regex.Replace(name, "(?<=[a-z])(?=[A-Z])", " ");
         // A name of two or more characters with no lowercase letters is recapitalized:
         // "OK_BUTTON" gives "OK" and then "Ok", and "ZOOM_IN" gives "Zoom_in".
         return name.Length > 1 && name.ToUpperInvariant() == name ? name.Substring(0, 1) + name.Substring(1).ToLowerInvariant() : name;
      }
   }

   public class GCCheckBoxGroupControl : GCControl, IGCCheckBoxGroupControl
   {
      private readonly List<CheckBox> m_boxes = new List<CheckBox>();

      public GCCheckBoxGroupControl()
      {
         FlowDirection = FlowDirection.TopDown;
      }

      public event ItemClickEventHandler ItemClick;

      public int AddCheckBox(NLSmartString text)
      {
         CheckBox box = new CheckBox { Text = Text(text), AutoSize = true };
         int index = m_boxes.Count;
         // The captured index is the checkbox's position in m_boxes, which ItemClick reports.
         box.Click += (s, e) => ItemClick?.Invoke(index);
         m_boxes.Add(box);
         Controls.Add(box);
         return index;
      }

      public void SetChecked(int index, bool isChecked)
      {
         // The index must be one returned by AddCheckBox, or the list throws
         // ArgumentOutOfRangeException.
         m_boxes[index].Checked = isChecked;
      }

      public bool IsChecked(int index)
      {
         return m_boxes[index].Checked;
      }
   }

   public class GCRadioButtonGroupControl : GCControl, IGCRadioButtonGroupControl
   {
      private readonly List<RadioButton> m_buttons = new List<RadioButton>();
      private readonly List<object> m_items = new List<object>();

      public GCRadioButtonGroupControl()
      {
         FlowDirection = FlowDirection.TopDown;
      }

      public event ItemClickEventHandler ItemClick;

      public int AddRadioButton(object item)
      {
         // The first button added starts checked, so the group has a selection from the start;
         // buttons in one container exclude each other.
         RadioButton button = new RadioButton { Text = item.ToSmartString().ToString(), AutoSize = true, Checked = m_buttons.Count == 0 };
         int index = m_buttons.Count;
         button.Click += (s, e) => ItemClick?.Invoke(index);
         m_buttons.Add(button);
         m_items.Add(item);
         Controls.Add(button);
         return index;
      }

      public object SelectedItem
      {
         get
         {
            // The item of the first checked button, or null when none is checked.
            int index = m_buttons.FindIndex(b => b.Checked);
            return index < 0 ? null : m_items[index];
         }
         set
         {
            // Uses the combo box's matching rule; a value with no match unchecks every button.
            int index = GCComboBoxControl.IndexOf(m_items, value);
            for (int i = 0; i < m_buttons.Count; i++)
               m_buttons[i].Checked = i == index;
         }
      }
   }

   public class GCButtonGroupControl : GCControl, IGCButtonGroupControl
   {
      public void AddButton(NLSmartString text, EventHandler click)
      {
         Button button = new Button { Text = Text(text), AutoSize = true, MinimumSize = new Size(80, 30) };
         // Each button keeps the handler passed for it; the group offers no way to remove it.
         button.Click += click;
         Controls.Add(button);
      }
   }

   public class GCBitmapControl : GCControl, IGCBitmapControl
   {
      private readonly PictureBox m_picture = new PictureBox { SizeMode = PictureBoxSizeMode.AutoSize };
      private readonly ToolTip m_toolTip = new ToolTip();

      public GCBitmapControl()
      {
         Controls.Add(m_picture);
      }

      public void SetBitmap(NLSmartBitmap bitmap, bool autoSize = true, string toolTip = "")
      {
         // With autoSize the picture takes the image's size; without it, the image zooms inside
         // the picture's current size and keeps its aspect ratio. A null bitmap clears the
         // picture.
         m_picture.SizeMode = autoSize ? PictureBoxSizeMode.AutoSize : PictureBoxSizeMode.Zoom;
         m_picture.Image = bitmap == null ? null : bitmap.Bitmap;
         m_toolTip.SetToolTip(m_picture, toolTip);
      }
   }

   /// <summary>A row with controls at its left and at its right, and an optional line under it.</summary>
   public class GCCompoundControl : TableLayoutPanel, IGCCompoundControl
   {
      private readonly FlowLayoutPanel m_left = new FlowLayoutPanel { AutoSize = true, WrapContents = false, Anchor = AnchorStyles.Left };
      /// <summary>
      /// Flows right to left, so the first control added on the right side sits at the far right.
      /// </summary>
      private readonly FlowLayoutPanel m_right = new FlowLayoutPanel { AutoSize = true, WrapContents = false, Anchor = AnchorStyles.Right, FlowDirection = FlowDirection.RightToLeft };
      private bool m_visibleInLayout = true;
      private bool m_divider;

      public GCCompoundControl()
      {
         AutoSize = true;
         ColumnCount = 2;
         // The left column takes all the width the right column leaves; the right column sizes to
         // its controls.
         ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100f));
         ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
         Controls.Add(m_left, 0, 0);
         Controls.Add(m_right, 1, 0);
         Anchor = AnchorStyles.Left | AnchorStyles.Right;
      }

      public object ApplicationData { get; set; }

      public bool VisibleInLayout
      {
         get { return m_visibleInLayout; }
         set { m_visibleInLayout = value; Visible = value; }
      }

      public bool ShouldShowDivider
      {
         get { return m_divider; }
         // The 3-pixel bottom padding keeps the divider, drawn 2 pixels above the bottom edge,
         // clear of the two side panels; Invalidate repaints with or without the line.
         set { m_divider = value; Padding = new Padding(0, 0, 0, value ? 3 : 0); Invalidate(); }
      }

      public void AddLeftControl(IGCUIControl control)
      {
         m_left.Controls.Add((Control)control);
      }

      public void AddRightControl(IGCUIControl control)
      {
         m_right.Controls.Add((Control)control);
      }

      public void RemoveAllControls()
      {
         // Children are removed from both sides without being disposed.
         m_left.Controls.Clear();
         m_right.Controls.Clear();
      }

      public void RefreshDisplay()
      {
         PerformLayout();
         Invalidate(true);
      }

      protected override void OnPaint(PaintEventArgs e)
      {
         base.OnPaint(e);
         // Drawn after the base paint, so the line lies over the background across the full width.
         if (m_divider)
            e.Graphics.DrawLine(Pens.Gray, 0, Height - 2, Width, Height - 2);
      }
   }
}
