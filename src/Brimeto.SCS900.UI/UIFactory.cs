/*
 * Creates the task controls, shows message boxes, and runs panel workflows in one main window that
 * is recreated if it was disposed. ShowWorkflow pushes a view and pumps window messages until the
 * workflow finishes. Each StateChanged makes the view rebuild the task's panel if the task
 * changed, then set its buttons and wait message. Workflows started from a task stack up: when the
 * inner one ends, the outer view shows its panel again, and when the last ends the main window
 * gets its menu back.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Windows.Forms;
using Brimeto.Notelib;
using Brimeto.SCS900.Framework.Workflow;

namespace Brimeto.SCS900.UI
{
   /// <summary>Makes the task controls, shows message boxes and runs workflows in the main window.</summary>
   public class UIFactory : IGCUIFactory, IWorkflowHost
   {
      private readonly Stack<WorkflowView> m_views = new Stack<WorkflowView>();
      private MainForm m_mainForm;

      public IGCForm GetMainForm()
      {
         // A disposed window is replaced, so callers never get a closed form.
         if (m_mainForm == null || m_mainForm.IsDisposed)
            m_mainForm = new MainForm();
         return m_mainForm;
      }

      public IGCForm GetActiveForm()
      {
         return GetMainForm();
      }

      public MessageBoxResultType ShowMessageBox(NLSmartString title, NLSmartString text, MessageBoxType type)
      {
         MessageBoxButtons buttons = type == MessageBoxType.YesNo ? MessageBoxButtons.YesNo : type == MessageBoxType.OkCancel ? MessageBoxButtons.OKCancel : MessageBoxButtons.OK;
         // The box is owned by the main window only while it is visible.
         IWin32Window owner = m_mainForm != null && m_mainForm.Visible ? m_mainForm : null;
         switch (MessageBox.Show(owner, GCControl.Text(text), GCControl.Text(title), buttons))
         {
            case DialogResult.Yes: return MessageBoxResultType.Yes;
            case DialogResult.No: return MessageBoxResultType.No;
            case DialogResult.OK: return MessageBoxResultType.OK;
            // Cancel and any other result, such as a closed box, count as Cancel.
            default: return MessageBoxResultType.Cancel;
         }
      }

      public IGCEditableTextControl CreateEditableTextControl(bool blnNegSignNeeded = false) => new GCEditableTextControl();
      public IGCStaticTextControl CreateStaticTextControl() => new GCStaticTextControl();
      public IGCBitmapButtonControl CreateBitmapButtonControl(UIBitmapButton type, bool blnScreenButton = true) => new GCBitmapButtonControl(type, blnScreenButton);
      public IGCComboBoxControl CreateComboBoxControl() => new GCComboBoxControl();
      public IGCCompoundControl CreateCompoundControl() => new GCCompoundControl();
      public IGCCheckBoxGroupControl CreateCheckBoxGroupControl() => new GCCheckBoxGroupControl();
      public IGCRadioButtonGroupControl CreateRadioButtonGroupControl() => new GCRadioButtonGroupControl();
      public IGCButtonGroupControl CreateButtonGroupControl() => new GCButtonGroupControl();
      public IGCClickableTextControl CreateClickableTextControl() => new GCClickableTextControl();
      public IGCBitmapControl CreateBitmapControl() => new GCBitmapControl();
      public IGCReportControl CreateReportControl() => new GCReportControl();
      public IGCDataGrid CreateDataGrid() => new GCDataGrid();
      public IGCDynamicDataGrid CreateDynamicDataGrid() => new GCDynamicDataGrid();

      /// <summary>Shows the workflow in the main window until it ends; a workflow run from a task shows on top
      /// of it and the task comes back after.</summary>
      public void ShowWorkflow(PanelBasedWorkflow workflow, IGCForm owner)
      {
         MainForm form = (MainForm)GetMainForm();
         if (form.InvokeRequired)
         {
            // Invoke waits, so a caller on another thread is blocked until the workflow has
            // finished on the UI thread.
            form.Invoke(new Action(() => ShowWorkflow(workflow, owner)));
            return;
         }
         WorkflowView view = new WorkflowView(this, form, workflow);
         m_views.Push(view);
         EventHandler changed = (s, e) => view.Update();
         workflow.StateChanged += changed;
         try
         {
            view.Update();
            // This local message loop keeps the window working while the call stays here until the
            // workflow ends.
            while (!workflow.IsFinished)
            {
               if (form.IsDisposed)
               {
                  // A closed window cancels the workflow so the loop can end.
                  workflow.Cancel();
                  break;
               }
               Application.DoEvents();
               if (!workflow.IsFinished)
                  Thread.Sleep(10);
            }
         }
         finally
         {
            // Unsubscribing first keeps state changes during teardown from updating a view that is
            // closing.
            workflow.StateChanged -= changed;
            m_views.Pop();
            view.Close();
            if (m_views.Count > 0)
               m_views.Peek().Update();
            else if (!form.IsDisposed)
               form.CloseTaskPanel();
         }
      }

      private class WorkflowView
      {
         private readonly UIFactory m_factory;
         private readonly MainForm m_form;
         private readonly PanelBasedWorkflow m_workflow;
         private WorkflowPanelTask m_task;
         private ExpandablePanel m_panel;
         private bool m_creating;

         public WorkflowView(UIFactory factory, MainForm form, PanelBasedWorkflow workflow)
         {
            m_factory = factory;
            m_form = form;
            m_workflow = workflow;
         }

         /// <summary>Shows the current task's panel (made anew when the task changed) and its buttons.</summary>
         public void Update()
         {
            WorkflowPanelTask task = m_workflow.CurrentTask;
            // Updates that come while CreatePanel runs are dropped, because the panel is not ready
            // to show yet.
            if (m_workflow.IsFinished || task == null || m_form.IsDisposed || m_creating)
               return;   // a task that sets its buttons while it makes its panel is shown once the panel is made
            if (task != m_task || m_panel == null)
            {
               // The old task's panel is destroyed before the new task builds its own.
               Close();
               m_task = task;
               m_panel = new ExpandablePanel();
               m_creating = true;
               task.CreatePanel(m_panel, m_factory);
               m_creating = false;
            }
            m_panel.Title = task.TaskName;
            m_form.ShowTaskPanel(m_panel, OnButton);
            bool final = m_workflow.IsFinalTask;
            // The button is hidden when OkButtonVisible is false. On the final task, or when the
            // task has action text, it shows the workflow's action text or "Accept"; otherwise it
            // shows "Next".
            string next = !task.OkButtonVisible ? null : final || task.ActionButtonText != null ? GCControl.Text(m_workflow.ActionButtonText ?? NLSmartString.FromFixedText("Accept")) : "Next";
            string cancel = task.CancelButtonVisible ? GCControl.Text(m_workflow.CancelButtonText ?? NLSmartString.FromFixedText("Cancel")) : null;
            // Only the final task marks the button as Accept, and the function key button is
            // always shown.
            m_form.SetTaskButtons(task.BackButtonVisible, next, final, cancel, true);
            m_form.SetWaitMessage(m_workflow.WaitMessage == null ? null : m_workflow.WaitMessage.ToString());
         }

         public void Close()
         {
            if (m_panel == null)
               return;
            // The task's teardown runs while its controls still exist; clearing m_panel makes the
            // next Update build a new panel.
            m_task.DestroyPanel();
            m_panel.Dispose();
            m_panel = null;
         }

         private void OnButton(TaskButton button)
         {
            switch (button)
            {
               case TaskButton.Back: m_workflow.Back(); break;
               case TaskButton.Cancel: m_workflow.Cancel(); break;
               case TaskButton.FunctionKey: m_workflow.FunctionKey(); break;
               // Accept and Next both move the workflow on with Next.
               default: m_workflow.Next(); break;
            }
         }
      }
   }
}
