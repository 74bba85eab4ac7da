using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Brimeto.Notelib;
using Brimeto.SCS900.Resources;
using Brimeto.SCS900.UI;

namespace Brimeto.SCS900.Framework.Workflow
{
   /// <summary>One step of a workflow: fills a panel, checks what was entered (OnValidateData) and does its work (OnAction).</summary>
   public abstract class WorkflowPanelTask : WorkflowElement, IActionRunner
   {
      public enum StatusItemVisible
      {
         Instrument,
         SetupDone,
         MEASURE_MODE,
         None,
         NEITHER_VISIBLE,
         hideAll
      }

      /// <summary>Key of the flag that the shot is the user's own estimate.</summary>
      protected const string KEY_USER_ESTIMATE = "UserEstimate";

      private readonly IWorkflowArgs m_args;
      private WorkflowCommand m_postCommand, m_preCommand;
      private Action m_preCommandDone;
      private IGCExpandablePanel m_panel;
      private bool m_cancelVisible;

      protected WorkflowPanelTask(IWorkflowArgs args)
      {
         m_args = args;
         // Back, OK and Cancel start visible. Refresh starts off, and the button texts stay null
         // until set.
         CancelButtonVisible = BackButtonVisible = OkButtonVisible = true;
      }

      public abstract NLSmartString TaskName { get; }

      public override IWorkflowArgs Args
      {
         get { return m_args; }
      }

      public PanelBasedWorkflow Workflow { get; internal set; }

      protected override NLSmartString MessageTitle
      {
         get { return TaskName; }
      }

      /// <summary>The task shows no panel; it only runs its post command, then the workflow goes on.</summary>
      public bool PostCommandOnly { get; protected set; }

      public NLSmartString ActionButtonText { get; private set; }
      public NLSmartString CancelButtonText { get; private set; }
      public bool BackButtonVisible { get; private set; }
      public bool OkButtonVisible { get; private set; }
      public bool RefreshEnabled { get; private set; }
      public bool TaskNameOnly { get; private set; }
      public bool BackButtonBeside { get; private set; }

      public bool CancelButtonVisible
      {
         // The task's own flag is AND-ed with the workflow's. Once the task is attached, a
         // workflow that hides Cancel hides it on every task.
         get { return m_cancelVisible && (Workflow == null || Workflow.CancelButtonShown); }
         private set { m_cancelVisible = value; }
      }

      public bool IsAcceptingData
      {
         get { return Workflow != null && Workflow.IsAccepting; }
      }

      public bool IsClickingThrough
      {
         get { return Workflow != null && Workflow.IsClickingThrough; }
      }

      public ISafeInvoker SafeInvoker
      {
         // A new invoker on every call; it holds no state.
         get { return new Invoker(); }
      }

      public override IGCUIFactory GetUIFactory()
      {
         // Null until the task is attached to a workflow. Helpers such as CreateComboBoxControl
         // then throw NullReferenceException.
         return Workflow != null ? Workflow.GetUIFactory() : null;
      }

      #region Overridables

      protected abstract bool OnCreatePanel(IGCExpandablePanel panel, IGCUIFactory UIFactory);

      protected virtual bool OnValidateData(out NLSmartString errorMsg)
      {
         errorMsg = null;
         return true;
      }

      protected abstract bool OnAction();

      protected virtual void OnDestroyPanel()
      {
      }

      protected virtual bool OnBack()
      {
         return true;
      }

      protected virtual bool ShouldShowKeyboard
      {
         get { return false; }
      }

      public virtual StatusItemVisible GetStatusItemVisibility()
      {
         return StatusItemVisible.Instrument;
      }

      #endregion

      #region Engine

      /// <summary>The host gives the task its panel; the task fills it.</summary>
      public bool CreatePanel(IGCExpandablePanel panel, IGCUIFactory uiFactory)
      {
         // The panel is kept so that DestroyPanel, ScrollToBottom and RefreshPanelDisplay can
         // reach it.
         m_panel = panel;
         return OnCreatePanel(panel, uiFactory);
      }

      public void DestroyPanel()
      {
         // Only the first call after CreatePanel reaches OnDestroyPanel. The field is cleared
         // before the call, so a nested call returns at once.
         if (m_panel == null)
            return;
         m_panel = null;
         OnDestroyPanel();
      }

      internal bool Enter()
      {
         // Without a pre-command, entering always succeeds. The done callback runs only after the
         // command has succeeded.
         if (m_preCommand == null)
            return true;
         if (!RunCommandUntilFinish(m_preCommand))
            return false;
         if (m_preCommandDone != null)
            m_preCommandDone();
         return true;
      }

      internal void Leave()
      {
         DestroyPanel();
      }

      internal bool Back()
      {
         return OnBack();
      }

      /// <summary>Validates the entered data (showing the error), runs the post command, whose result the action may use, then the action.</summary>
      internal bool Complete()
      {
         NLSmartString error;
         bool valid;
         try
         {
            // A FormatException thrown while validating becomes the standard invalid-value
            // message.
            valid = OnValidateData(out error);
         }
         catch (FormatException)
         {
            // a formatter refused the entered text
            error = SCS900Strings.Err_NotAValidValue;
            valid = false;
         }
         if (!valid)
         {
            // A task may refuse with a null or empty message; then no message box appears.
            if (!NLSmartString.IsNullOrEmpty(error))
               ShowErrorMessage(error);
            return false;
         }
         // Tasks marked PostCommandOnly skip the post command here; RunPostCommand runs it on its
         // own.
         if (!PostCommandOnly && m_postCommand != null && !RunCommandUntilFinish(m_postCommand))
            return false;
         return OnAction();
      }

      internal bool RunPostCommand()
      {
         // True when no post command is set.
         return m_postCommand == null || RunCommandUntilFinish(m_postCommand);
      }

      #endregion

      #region Helpers for the tasks

      protected IGCComboBoxControl CreateComboBoxControl(NLSmartString label)
      {
         IGCComboBoxControl combo = GetUIFactory().CreateComboBoxControl();
         combo.LabelText = label;
         return combo;
      }

      protected void SetPostCommand(WorkflowCommand command)
      {
         m_postCommand = command;
      }

      protected void SetPreCommand(WorkflowCommand command, Action done)
      {
         m_preCommand = command;
         m_preCommandDone = done;
      }

      /// <summary>Runs the command (its OnExecute on a worker thread) and waits for its end; true when it succeeded.</summary>
      public bool RunCommandUntilFinish(WorkflowCommand command)
      {
         return command.RunToEnd();
      }

      public bool ExecuteWorkflow(IWorkflow workflow)
      {
         // Without a workflow, the other workflow is executed directly with null arguments. A null
         // workflow gives false.
         return Workflow != null ? Workflow.ExecuteWorkflow(workflow) : workflow != null && workflow.Execute(null, null);
      }

      public bool ExecuteWorkflow(IWorkflow workflow, Action accepted)
      {
         bool ok = ExecuteWorkflow(workflow);
         // The callback runs only when the workflow was accepted.
         if (ok && accepted != null)
            accepted();
         return ok;
      }

      /// <summary>Goes to the task of that type linked from this one, once the current event is done.</summary>
      protected void OnClickToTask(Type taskType)
      {
         // The workflow is captured now, so a later change of Workflow does not change where the
         // posted call goes.
         PanelBasedWorkflow workflow = Workflow;
         if (workflow != null)
            Post(() => workflow.GoToTask(this, taskType));
      }

      /// <summary>As if the user pressed Next (Accept on a final task), once the current event is done.</summary>
      protected void PostOKEvent()
      {
         PanelBasedWorkflow workflow = Workflow;
         if (workflow != null)
            Post(workflow.Next);
      }

      private static void Post(Action action)
      {
         // With a context, such as a UI message loop, the action runs after the current handler
         // returns. Without one, it runs at once, before Post returns.
         SynchronizationContext context = SynchronizationContext.Current;
         if (context != null)
            context.Post(s => action(), null);
         else
            action();
      }

      /// <summary>As if the user pressed Next (Accept on a final task) now.</summary>
      protected void SendOKEvent()
      {
         // Unlike PostOKEvent, this moves on before returning.
         if (Workflow != null)
            Workflow.Next();
      }

      protected void SetActionButtonText(NLSmartString text)
      {
         ActionButtonText = text;
         RefreshPanelButtons();
      }

      protected void SetCancelButtonText(NLSmartString text)
      {
         CancelButtonText = text;
         RefreshPanelButtons();
      }

      protected void ShowBackButton(bool show)
      {
         BackButtonVisible = show;
         RefreshPanelButtons();
      }

      protected void ShowOkButton(bool show)
      {
         OkButtonVisible = show;
         RefreshPanelButtons();
      }

      protected void ShowCancelButton(bool show)
      {
         CancelButtonVisible = show;
         RefreshPanelButtons();
      }

      /// <summary>The Back button is shown beside the action button.</summary>
      protected void MoveBackButton(bool beside)
      {
         BackButtonBeside = beside;
         RefreshPanelButtons();
      }

      /// <summary>Scrolls the panel (or its scrolling part) to its last control.</summary>
      protected void ScrollToBottom()
      {
         Control panel = m_panel as Control;
         if (panel == null)
            return;
         // Only the panel and its direct children are checked, not deeper controls. Each
         // auto-scrolling one is scrolled to its last control.
         foreach (Control c in new List<Control>(panel.Controls.Cast<Control>()) { panel })
         {
            ScrollableControl s = c as ScrollableControl;
            if (s != null && s.AutoScroll && s.Controls.Count > 0)
               s.ScrollControlIntoView(s.Controls[s.Controls.Count - 1]);
         }
      }

      protected void EnableRefresh(bool enable)
      {
         RefreshEnabled = enable;
      }

      /// <summary>The Refresh button: runs the pre-command again.</summary>
      public void Refresh()
      {
         // The result is not used. The done callback still runs only when the pre-command
         // succeeds.
         Enter();
      }

      protected void UseTaskNameOnly(bool taskNameOnly)
      {
         TaskNameOnly = taskNameOnly;
      }

      /// <summary>"Label: value" once the param has a value, else the label.</summary>
      protected NLSmartString GetDefaultSettingTaskName(NLSmartString label, Param param)
      {
         // A valid param with empty text counts as having no value, so only the label is shown.
         if (!param.IsValid || param.StringValue.Length == 0)
            return label;
         return SCS900Strings.ValueLabelWithValueFormat(label, param.Value);
      }

      protected void RefreshPanelButtons()
      {
         // Changes on a task that is not current raise nothing.
         if (Workflow != null && Workflow.CurrentTask == this)
            Workflow.RaiseStateChanged();
      }

      protected void RefreshPanelDisplay()
      {
         RefreshPanelDisplay(false);
      }

      /// <summary>Redraws the panel (laying it out again first if asked) and the buttons.</summary>
      protected void RefreshPanelDisplay(bool relayout)
      {
         Control panel = m_panel as Control;
         if (panel != null)
         {
            if (relayout)
               panel.PerformLayout();
            panel.Refresh();
         }
         RefreshPanelButtons();
      }

      public void PerformAction(Action action, bool showWait)
      {
         // The action runs at once, on the calling thread.
         action();
      }

      #endregion

      private class Invoker : ISafeInvoker
      {
         public bool InvokeRequired
         {
            get { return UIThread.InvokeRequired; }
         }

         public object Invoke(Delegate method, object[] args)
         {
            // On the UI thread the method is called directly. Otherwise Send blocks until the UI
            // thread has run it, then the result is returned. Exceptions arrive wrapped in
            // TargetInvocationException.
            if (!InvokeRequired)
               return method.DynamicInvoke(args);
            object result = null;
            UIThread.Context.Send(s => result = method.DynamicInvoke(args), null);
            return result;
         }
      }
   }
}
