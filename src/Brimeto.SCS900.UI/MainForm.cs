using System;
using System.Windows.Forms;

namespace Brimeto.SCS900.UI
{
   /// <summary>The main window: the workflow menu and the status line.</summary>
   public class MainForm : Form
   {
      private readonly FlowLayoutPanel m_menu = new FlowLayoutPanel { Dock = DockStyle.Left, Width = 220, FlowDirection = FlowDirection.TopDown, AutoScroll = true };
      private readonly StatusStrip m_statusStrip = new StatusStrip();
      private readonly ToolStripStatusLabel m_status = new ToolStripStatusLabel();

      public MainForm()
      {
         Text = "SCS900";
         Width = 900;
         Height = 600;
         m_statusStrip.Items.Add(m_status);
         Controls.Add(m_menu);
         Controls.Add(m_statusStrip);
      }

      public void AddWorkflowButton(string caption, Action start)
      {
         Button button = new Button { Text = caption, Width = 200, Height = 32 };
         button.Click += (s, e) => start();
         m_menu.Controls.Add(button);
      }

      public void SetStatus(string text)
      {
         m_status.Text = text;
      }
   }
}
