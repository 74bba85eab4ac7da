/*
 * Stacks a task's controls top to bottom under a title label, inside a scrolling flow. FitControls
 * gives compound controls, grids and the map the flow's width, and gives the control set by
 * SetMainControl the height the other visible controls leave. It runs whenever the flow lays out
 * or resizes, and once more after SetMainControl.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Brimeto.Notelib;

namespace Brimeto.SCS900.UI
{
   /// <summary>The panel of a task: its title and its controls one under the other; the main control
   /// (a grid) fills the height left.</summary>
   public class ExpandablePanel : UserControl, IGCExpandablePanel
   {
      private readonly Label m_title = new Label { Dock = DockStyle.Top, Height = 28, Font = GCControl.FontOf(UIFontType.TaskTitle) };
      private readonly FlowLayoutPanel m_flow = new FlowLayoutPanel { Dock = DockStyle.Fill, FlowDirection = FlowDirection.TopDown, WrapContents = false, AutoScroll = true };
      private Control m_main;
      private bool m_layingOut;

      public ExpandablePanel()
      {
         Dock = DockStyle.Fill;
         Controls.Add(m_flow);
         // The title is added after the flow, so it is docked first and takes the top strip, and
         // the flow fills the rest.
         Controls.Add(m_title);
         m_flow.Layout += (s, e) => FitControls();
         m_flow.Resize += (s, e) => FitControls();
      }

      public NLSmartString Title
      {
         // This returns the text the label shows, wrapped as fixed text, not the smart string that
         // was set.
         get { return NLSmartString.FromFixedText(m_title.Text); }
         set { m_title.Text = GCControl.Text(value); }
      }

      public bool ShouldHideTitle
      {
         get { return !m_title.Visible; }
         set { m_title.Visible = !value; }
      }

      public void AddControl(IGCUIControl control)
      {
         m_flow.Controls.Add((Control)control);
      }

      public void AddControlBefore(IGCUIControl control, IGCUIControl before)
      {
         // The index is read before the add. If before is not in the flow, the new control stays
         // at the end; otherwise it takes before's place and before moves down one.
         int index = m_flow.Controls.IndexOf((Control)before);
         m_flow.Controls.Add((Control)control);
         if (index >= 0)
            m_flow.Controls.SetChildIndex((Control)control, index);
      }

      public void RemoveControl(IGCUIControl control)
      {
         m_flow.Controls.Remove((Control)control);
         // Forgetting the main control keeps FitControls from sizing a control that has left the
         // flow.
         if (control == m_main)
            m_main = null;
      }

      public void SetMainControl(IGCUIControl control, bool scroll)
      {
         m_main = (Control)control;
         m_flow.AutoScroll = scroll;
         FitControls();
      }

      /// <summary>Rows (compound controls, grids) and the map take the panel's width; the main control takes the height left.</summary>
      private void FitControls()
      {
         // Setting a width or height makes the flow lay out again, which calls back here; the flag
         // stops that recursion.
         if (m_layingOut)
            return;
         m_layingOut = true;
         try
         {
            // For example, a client width of 500 gives rows 488 pixels, and a client width of 150
            // still gives 200.
            int width = Math.Max(200, m_flow.ClientSize.Width - 12);
            int used = 0;
            foreach (Control c in m_flow.Controls)
            {
               if (c is GCCompoundControl || c is GCGridBase || c is GCMap)
                  c.Width = width;
               if (c != m_main && c.Visible)
                  used += c.Height + c.Margin.Vertical;
            }
            if (m_main != null)
               m_main.Height = Math.Max(120, m_flow.ClientSize.Height - used - m_main.Margin.Vertical - 4);
         }
         finally
         {
            m_layingOut = false;
         }
      }
   }
}
