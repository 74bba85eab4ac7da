/*
 * Holds a report's lines as groups and shows them as label/value rows. Each group keeps its lines
 * in order and records which line indexes are highlighted. The control turns each group into an
 * optional title row plus indented line rows, colouring highlighted lines red.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Brimeto.Notelib;

namespace Brimeto.SCS900.UI
{
   /// <summary>A group of a report: a title (with an optional value) and its label/value lines, indented by level.</summary>
   public class ReportGroupItem
   {
      private readonly List<KeyValuePair<NLSmartString, NLSmartString>> m_items = new List<KeyValuePair<NLSmartString, NLSmartString>>();
      private readonly List<int> m_highlighted = new List<int>();

      public ReportGroupItem()
         : this(0, null, null)
      {
      }

      public ReportGroupItem(uint level, NLSmartString title, NLSmartString value)
      {
         Level = level;
         Title = title ?? NLSmartString.Empty;
         Value = value ?? NLSmartString.Empty;
      }

      public uint Level { get; }
      public NLSmartString Title { get; }
      public NLSmartString Value { get; }
      public IList<KeyValuePair<NLSmartString, NLSmartString>> Items => m_items;

      public void AddItem(NLSmartString label, object value)
      {
         // A value that is already a smart string is kept; any other value goes through
         // NLSmartString.From.
         m_items.Add(new KeyValuePair<NLSmartString, NLSmartString>(label ?? NLSmartString.Empty, value as NLSmartString ?? NLSmartString.From(value)));
      }

      /// <summary>Adds a line; highlight marks a value out of tolerance, shown in red.</summary>
      public void AddItem(NLSmartString label, object value, bool highlight)
      {
         if (highlight)
            m_highlighted.Add(m_items.Count);
         AddItem(label, value);
      }

      public bool IsHighlighted(int index)
      {
         return m_highlighted.Contains(index);
      }
   }

   public class GCReportControl : GCControl, IGCReportControl
   {
      public GCReportControl()
      {
         // Each added row goes under the previous one.
         FlowDirection = FlowDirection.TopDown;
      }

      public void AddReportItem(ReportGroupItem item)
      {
         // Each level indents 12 pixels, and lines sit one step deeper than their title; level 2
         // puts the title at 24 and its lines at 36.
         int indent = (int)item.Level * 12;
         // A group with both title and value empty gets no title row.
         if (!item.Title.IsEmpty() || !item.Value.IsEmpty())
            Controls.Add(Line(item.Title, item.Value, indent, GCControl.FontOf(UIFontType.SectionHeader)));
         for (int i = 0; i < item.Items.Count; i++)
         {
            Control row = Line(item.Items[i].Key, item.Items[i].Value, indent + 12, SystemFonts.DefaultFont);
            if (item.IsHighlighted(i))
               row.ForeColor = Color.Red;
            Controls.Add(row);
         }
      }

      private static Control Line(NLSmartString label, NLSmartString value, int indent, Font font)
      {
         FlowLayoutPanel row = new FlowLayoutPanel { AutoSize = true, WrapContents = false, Margin = new Padding(indent, 1, 0, 1) };
         // The label's minimum width shrinks by the indent, so values start at about the same x at
         // every level: at indent 36 the label is at least 184 wide.
         row.Controls.Add(new Label { Text = Text(label), Font = font, AutoSize = true, MinimumSize = new Size(220 - indent, 0) });
         row.Controls.Add(new Label { Text = Text(value), Font = font, AutoSize = true });
         return row;
      }
   }
}
