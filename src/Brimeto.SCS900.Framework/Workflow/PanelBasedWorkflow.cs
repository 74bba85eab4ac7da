/*
 * Runs a workflow as a graph of panel tasks. A subclass builds the graph from initial, ordinary,
 * jump and final links, each optionally guarded by a ConditionChecker that is read again every
 * time it is tested. Start enters the first passing initial task; Next completes the current task
 * and then either accepts on a final task or follows a link; Back returns through a history stack.
 * Tasks that only run a command are clicked through automatically. While a command runs, Next and
 * Back do nothing and Cancel cancels the command, not the workflow.
 */
using System;
using System.Collections.Generic;
using Brimeto.Notelib;
using Brimeto.SCS900.UI;

namespace Brimeto.SCS900.Framework.Workflow
{
   /// <summary>A workflow of panel tasks joined by links with condition checkers. Next follows the first link of the
   /// current task whose checker passes; on a final task Next is Accept: the final command runs, then OnWorkflowAccept.</summary>
   public abstract class PanelBasedWorkflow : WorkflowElement, IWorkflow
   {
      /// <summary>
      /// From is null on initial and final links; Kind is Jump only for links added with that kind.
      /// </summary>
      private class Link
      {
         public WorkflowPanelTask From, To;
         public ConditionChecker Checker;
         public SpecialLink Kind;

         public bool Passes
         {
            // A link with no checker always passes; the checker is called anew on every read, so
            // the answer follows the current data.
            get { return Checker == null || Checker(); }
         }
      }

      private readonly IWorkflowArgs m_args;
      private readonly List<Link> m_initial = new List<Link>();
      private readonly List<Link> m_links = new List<Link>();
      private readonly List<Link> m_finals = new List<Link>();
      private readonly List<WorkflowPanelTask[]> m_wizards = new List<WorkflowPanelTask[]>();
      /// <summary>
      /// Holds the tasks left by Next or GoToTask, newest on top, for Back to return through.
      /// </summary>
      private readonly Stack<WorkflowPanelTask> m_history = new Stack<WorkflowPanelTask>();
      private IGCUIFactory m_uiFactory;
      private NLSmartString m_actionText, m_cancelText;

      protected PanelBasedWorkflow(IWorkflowArgs args)
      {
         m_args = args;
      }

      public override IWorkflowArgs Args
      {
         get { return m_args; }
      }

      public virtual NLSmartString WorkflowName
      {
         get { return CurrentTask != null ? CurrentTask.TaskName : NLSmartString.Empty; }
      }

      protected override NLSmartString MessageTitle
      {
         get { return WorkflowName; }
      }

      public virtual bool IsTransparentWindow
      {
         get { return false; }
      }

      public bool ShouldAllTasksOpenable { get; set; }

      internal bool CancelButtonShown { get; private set; } = true;

      protected void ShowCancelButton(bool show)
      {
         CancelButtonShown = show;
      }

      /// <summary>Raised when the current task, its buttons or the wait message change, and when the workflow ends.</summary>
      public event EventHandler StateChanged;

      public WorkflowPanelTask CurrentTask { get; private set; }
      public bool IsFinished { get; private set; }
      public bool Accepted { get; private set; }
      public bool IsAccepting { get; private set; }

      /// <summary>True while the workflow goes through tasks by itself (a task that only runs its command).</summary>
      public bool IsClickingThrough { get; private set; }

      /// <summary>The text of the running command's wait box; null when no command runs.</summary>
      public NLSmartString WaitMessage { get; internal set; }
      internal WorkflowCommand RunningCommand { get; set; }

      public NLSmartString ActionButtonText
      {
         get
         {
            // The task's own text wins over the workflow's, which stays null unless
            // SetActionButtonText was called.
            if (CurrentTask != null && CurrentTask.ActionButtonText != null)
               return CurrentTask.ActionButtonText;
            return m_actionText;
         }
      }

      public NLSmartString CancelButtonText
      {
         get { return CurrentTask != null && CurrentTask.CancelButtonText != null ? CurrentTask.CancelButtonText : m_cancelText; }
      }

      public bool IsFinalTask
      {
         // Read afresh each time, so a final link's checker can make the same task final or not as
         // its data changes.
         get { return CurrentTask != null && m_finals.Exists(l => l.To == CurrentTask && l.Passes); }
      }

      public override IGCUIFactory GetUIFactory()
      {
         return m_uiFactory;
      }

      #region Building

      protected void AddInitialTask(WorkflowPanelTask task)
      {
         AddInitialTask(null, task);
      }

      protected void AddInitialTask(ConditionChecker checker, WorkflowPanelTask task)
      {
         m_initial.Add(new Link { To = Own(task), Checker = checker });
      }

      protected void AddTaskLink(WorkflowPanelTask from, WorkflowPanelTask to)
      {
         AddTaskLink(from, to, SpecialLink.None);
      }

      protected void AddTaskLink(WorkflowPanelTask from, WorkflowPanelTask to, SpecialLink kind)
      {
         // Jump links carry no checker and are skipped by Next; only GoToTask follows them.
         m_links.Add(new Link { From = Own(from), To = Own(to), Kind = kind });
      }

      protected void AddTaskLink(WorkflowPanelTask from, ConditionChecker checker, WorkflowPanelTask to)
      {
         m_links.Add(new Link { From = Own(from), To = Own(to), Checker = checker });
      }

      protected void SetFinalTask(WorkflowPanelTask task)
      {
         SetFinalTask(task, null);
      }

      protected void SetFinalTask(WorkflowPanelTask task, ConditionChecker checker)
      {
         m_finals.Add(new Link { To = Own(task), Checker = checker });
      }

      /// <summary>A wizard is a sequence of tasks: Next from one of them prefers the link to the task after it.</summary>
      protected void AddWizard(NLSmartString name, params WorkflowPanelTask[] tasks)
      {
         m_wizards.Add(tasks);
      }

      /// <summary>The tasks are shown one after the other; the last one accepts.</summary>
      protected void EnableTabView(WorkflowPanelTask[] tasks, bool unused)
      {
         // For tasks A, B and C: A is initial, A→B and B→C are linked, and C is final. An empty
         // array throws IndexOutOfRangeException.
         AddInitialTask(tasks[0]);
         for (int i = 1; i < tasks.Length; i++)
            AddTaskLink(tasks[i - 1], tasks[i]);
         SetFinalTask(tasks[tasks.Length - 1]);
      }

      protected ConditionChecker CreateConditionChecker(Func<bool> condition)
      {
         return new ConditionChecker(condition);
      }

      /// <summary>The condition, re-read when the params change; with no condition the params must all have values.</summary>
      protected ConditionChecker CreateConditionChecker(Func<bool> condition, Param[] dependsOn)
      {
         // With no condition and an empty dependsOn, TrueForAll returns true, so the checker
         // always passes.
         return () => condition != null ? condition() : Array.TrueForAll(dependsOn, p => p.IsValid);
      }

      protected ConditionChecker CreateConditionChecker(Param[] dependsOn)
      {
         return CreateConditionChecker(null, dependsOn);
      }

      protected void SetActionButtonText(NLSmartString text)
      {
         m_actionText = text;
      }

      protected void SetCancelButtonText(NLSmartString text)
      {
         m_cancelText = text;
      }

      private WorkflowPanelTask Own(WorkflowPanelTask task)
      {
         // Ties the task to this workflow; a task added to two workflows ends up belonging to the
         // last one.
         task.Workflow = this;
         return task;
      }

      #endregion

      #region Overridables

      protected virtual bool OnInit()
      {
         return true;
      }

      protected virtual void OnCleanUp()
      {
      }

      protected virtual bool OnWorkflowAccept()
      {
         return true;
      }

      protected virtual bool OnWorkflowCancel()
      {
         return true;
      }

      protected virtual WorkflowCommand OnCreateFinalCommand(WorkflowPanelTask task)
      {
         return null;
      }

      protected virtual void OnRightfunctionKey(object sender, EventArgs args)
      {
      }

      protected virtual List<IWorkflowStatusItem> CreateStatusItems()
      {
         return null;
      }

      #endregion

      #region Running

      /// <summary>Runs the workflow: shows it through the UI factory (an IWorkflowHost) until it ends. True when accepted.</summary>
      public bool Execute(IGCUIFactory uiFactory, IGCForm owner)
      {
         m_uiFactory = uiFactory;
         // When Start fails, Finish is never called, so OnCleanUp does not run.
         if (!Start())
            return false;
         IWorkflowHost host = uiFactory as IWorkflowHost;
         // Nothing is shown when there is no host, or when starting already finished the workflow
         // by clicking through to acceptance.
         if (!IsFinished && host != null)
            host.ShowWorkflow(this, owner);
         // A host that returns without ending the workflow leaves it unaccepted, without asking
         // OnWorkflowCancel.
         if (!IsFinished)
            Finish(false);
         return Accepted;
      }

      /// <summary>Initializes the workflow and shows its first initial task whose checker passes.</summary>
      public bool Start()
      {
         UIThread.Capture();
         if (!OnInit())
            return false;
         // Initial links are tried in the order they were added; when none passes, the workflow
         // does not start.
         Link first = m_initial.Find(l => l.Passes);
         if (first == null)
            return false;
         Activate(first.To);
         return true;
      }

      /// <summary>The Next button; on a final task it is Accept.</summary>
      public void Next()
      {
         WorkflowPanelTask task = CurrentTask;
         if (task == null || IsFinished || RunningCommand != null)
            return;
         // Stays set across Complete and Accept, and the finally clears it even when they throw.
         IsAccepting = true; // the user moves on with the data entered
         try
         {
            // Complete may refuse, or may itself move the workflow elsewhere; either way this call
            // stops here.
            if (!task.Complete() || CurrentTask != task)
               return;
            // Checked before the links, so a final task that also has outgoing links accepts
            // instead of moving on.
            if (IsFinalTask)
            {
               Accept(task);
               return;
            }
            WorkflowPanelTask next = NextTask(task);
            // When no link passes, the current task simply stays.
            if (next != null)
            {
               m_history.Push(task);
               Activate(next);
            }
         }
         finally
         {
            IsAccepting = false;
         }
      }

      public void Back()
      {
         if (CurrentTask == null || IsFinished || RunningCommand != null || !CurrentTask.Back())
            return;
         // Post-command-only tasks are skipped, since entering them would only rerun their
         // command. After A, P (post-command only) and B, Back from B lands on A. An emptied
         // history cancels the workflow.
         while (m_history.Count > 0)
         {
            WorkflowPanelTask previous = m_history.Pop();
            if (!previous.PostCommandOnly)
            {
               Activate(previous);
               return;
            }
         }
         Cancel();
      }

      public void Cancel()
      {
         if (IsFinished)
            return;
         // While a command runs, Cancel only cancels that command and the workflow stays open.
         if (RunningCommand != null)
         {
            RunningCommand.CancelRun();
            return;
         }
         // The workflow stays open when OnWorkflowCancel returns false.
         if (OnWorkflowCancel())
            Finish(false);
      }

      public void FunctionKey()
      {
         OnRightfunctionKey(this, EventArgs.Empty);
      }

      /// <summary>Goes to the task linked from the current one (a jump link first) whose type is taskType.</summary>
      internal void GoToTask(WorkflowPanelTask from, Type taskType)
      {
         // A jump link to the type wins; otherwise the first passing ordinary link is taken. The
         // type must match exactly, so a subclass of taskType is not taken.
         Link link = m_links.Find(l => l.From == from && l.To.GetType() == taskType && l.Kind == SpecialLink.Jump)
            ?? m_links.Find(l => l.From == from && l.To.GetType() == taskType && l.Passes);
         // Ignored unless from is still the current task.
         if (link == null || IsFinished || CurrentTask != from)
            return;
         m_history.Push(from);
         Activate(link.To);
      }

      private WorkflowPanelTask NextTask(WorkflowPanelTask task)
      {
         List<Link> open = m_links.FindAll(l => l.From == task && l.Kind != SpecialLink.Jump && l.Passes);
         foreach (WorkflowPanelTask[] wizard in m_wizards)
         {
            int i = Array.IndexOf(wizard, task);
            // A wizard's next task wins only when a passing link to it exists; otherwise the first
            // passing link added is taken. With wizard [A, B], and A→X added before A→B, Next from
            // A goes to B.
            if (i >= 0 && i + 1 < wizard.Length && open.Exists(l => l.To == wizard[i + 1]))
               return wizard[i + 1];
         }
         return open.Count > 0 ? open[0].To : null;
      }

      private void Activate(WorkflowPanelTask task)
      {
         // The old task is left before the new one is entered; activating the current task again
         // does not leave it.
         if (CurrentTask != null && CurrentTask != task)
            CurrentTask.Leave();
         CurrentTask = task;
         // When Enter refuses, Back runs with the refused task still current, so that task's own
         // Back can keep it shown.
         if (!task.Enter())
         {
            Back();
            return;
         }
         RaiseStateChanged();
         // Ordinary tasks stop here and wait for the user's buttons.
         if (!task.PostCommandOnly)
            return;
         IsClickingThrough = true;
         try
         {
            // A click-through task runs its command. Success goes to Next, which accepts when the
            // task is final, and failure goes to Back. Next may enter another such task, so
            // several tasks can run in one chain.
            if (task.RunPostCommand())
               Next();
            else
               Back();
         }
         finally
         {
            IsClickingThrough = false;
         }
      }

      private void Accept(WorkflowPanelTask task)
      {
         WorkflowCommand final = OnCreateFinalCommand(task);
         // When the final command returns false, the workflow stays on the task; with no final
         // command, OnWorkflowAccept runs straight away.
         if (final != null && !task.RunCommandUntilFinish(final))
            return;
         // The workflow stays open on the final task when OnWorkflowAccept returns false.
         if (OnWorkflowAccept())
            Finish(true);
      }

      private void Finish(bool accepted)
      {
         if (CurrentTask != null)
            CurrentTask.Leave();
         // The flags are set before OnCleanUp and StateChanged run, so both see IsFinished and the
         // result.
         IsFinished = true;
         Accepted = accepted;
         OnCleanUp();
         RaiseStateChanged();
      }

      internal void RaiseStateChanged()
      {
         // The handler is copied to a local, so a handler removed in the meantime cannot leave a
         // null delegate between the check and the call.
         EventHandler handler = StateChanged;
         if (handler != null)
            handler(this, EventArgs.Empty);
      }

      /// <summary>Runs another workflow on top of this one and comes back; true when it was accepted.</summary>
      public bool ExecuteWorkflow(IWorkflow workflow)
      {
         // Runs the other workflow with this workflow's UI factory and its active form as owner; a
         // null workflow returns false.
         return workflow != null && workflow.Execute(m_uiFactory, m_uiFactory != null ? m_uiFactory.GetActiveForm() : null);
      }

      #endregion
   }
}
