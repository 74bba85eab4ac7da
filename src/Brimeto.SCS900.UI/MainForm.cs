using System;
using System.Drawing;
using System.Windows.Forms;

namespace Brimeto.SCS900.UI
{
   /// <summary>The main window: the workflow menu, the status line and the area where the running workflow
   /// shows its task panel with Back / Next (Accept) / Cancel and the function-key button.</summary>
   public class MainForm : Form, IGCForm, IGCUIControl
   {
      private readonly FlowLayoutPanel m_menu = new FlowLayoutPanel { Dock = DockStyle.Left, Width = 230, FlowDirection = FlowDirection.TopDown, WrapContents = false, AutoScroll = true };
      private readonly Panel m_taskArea = new Panel { Dock = DockStyle.Fill };
      private readonly FlowLayoutPanel m_buttonBar = new FlowLayoutPanel { Dock = DockStyle.Bottom, Height = 42, FlowDirection = FlowDirection.RightToLeft, Visible = false };
      private readonly Label m_wait = new Label { Dock = DockStyle.Bottom, Height = 24, Visible = false, ForeColor = Color.DarkBlue };
      private readonly StatusStrip m_statusStrip = new StatusStrip();
      private readonly ToolStripStatusLabel m_status = new ToolStripStatusLabel();
      private readonly Button m_back = new Button(), m_next = new Button(), m_cancel = new Button(), m_function = new Button();
      private Action<TaskButton> m_onButton;
      private bool m_visibleInLayout = true;

      public MainForm()
      {
         Text = "SCS900";
         Size = new Size(1000, 680);
         m_statusStrip.Font = SystemFonts.DefaultFont;
         m_statusStrip.Items.Add(m_status);
         foreach (Button b in new[] { m_next, m_cancel, m_back, m_function })
         {
            b.AutoSize = true;
            b.MinimumSize = new Size(90, 32);
            m_buttonBar.Controls.Add(b);
         }
         m_function.Text = "Fn";
         m_back.Click += (s, e) => Press(TaskButton.Back);
         m_next.Click += (s, e) => Press(m_next.Tag is TaskButton ? (TaskButton)m_next.Tag : TaskButton.Next);
         m_cancel.Click += (s, e) => Press(TaskButton.Cancel);
         m_function.Click += (s, e) => Press(TaskButton.FunctionKey);
         Controls.Add(m_taskArea);
         Controls.Add(m_wait);
         Controls.Add(m_buttonBar);
         Controls.Add(m_menu);
         Controls.Add(m_statusStrip);
      }

      public object ApplicationData { get; set; }

      public bool VisibleInLayout
      {
         get { return m_visibleInLayout; }
         set { m_visibleInLayout = value; Visible = value; }
      }

      /// <summary>True while a task panel is shown.</summary>
      public bool IsTaskShown => m_taskArea.Controls.Count > 0;

      public void RefreshDisplay()
      {
         Refresh();
      }

      /// <summary>Adds a menu button; start runs the workflow.</summary>
      public void AddWorkflowButton(string caption, Action start)
      {
         Button button = new Button { Text = caption, Width = 200, Height = 34 };
         button.Click += (s, e) => start();
         m_menu.Controls.Add(button);
      }

      public void SetStatus(string text)
      {
         m_status.Text = text;
      }

      /// <summary>Shows the panel in the task area (the menu is locked meanwhile); onButton gets the button presses.</summary>
      public void ShowTaskPanel(Control panel, Action<TaskButton> onButton)
      {
         if (m_taskArea.Controls.Count == 1 && m_taskArea.Controls[0] == panel)
         {
            m_onButton = onButton;
            return;
         }
         m_taskArea.Controls.Clear();
         panel.Dock = DockStyle.Fill;
         m_taskArea.Controls.Add(panel);
         m_onButton = onButton;
         m_menu.Enabled = false;
         m_buttonBar.Visible = true;
      }

      /// <summary>Sets the buttons: a null text hides the button; accept makes the Next button an Accept button.</summary>
      public void SetTaskButtons(bool back, string nextText, bool accept, string cancelText, bool functionKey)
      {
         m_back.Text = "Back";
         m_back.Visible = back;
         m_next.Text = nextText ?? string.Empty;
         m_next.Tag = accept ? TaskButton.Accept : TaskButton.Next;
         m_next.Visible = nextText != null;
         m_cancel.Text = cancelText ?? string.Empty;
         m_cancel.Visible = cancelText != null;
         m_function.Visible = functionKey;
      }

      /// <summary>Shows a wait message (a command runs): the buttons but Cancel are off. Null hides it.</summary>
      public void SetWaitMessage(string text)
      {
         m_wait.Text = text ?? string.Empty;
         m_wait.Visible = text != null;
         m_back.Enabled = m_next.Enabled = m_function.Enabled = text == null;
      }

      /// <summary>Removes the task panel and gives the menu back.</summary>
      public void CloseTaskPanel()
      {
         m_taskArea.Controls.Clear();
         m_onButton = null;
         m_buttonBar.Visible = false;
         SetWaitMessage(null);
         m_menu.Enabled = true;
      }

      private void Press(TaskButton button)
      {
         m_onButton?.Invoke(button);
      }
   }
}
