/*
 * Runs a task's command while keeping the UI alive: RunToEnd calls OnStart and OnFinish on the
 * calling thread, runs OnExecute on a background thread, and pumps window messages until that
 * thread ends. The command marks itself as the workflow's running command for the duration and
 * clears that in a finally block. UIThread lets worker code post state changes back to the
 * captured UI context.
 */
using System;
using System.Threading;
using Brimeto.Notelib;
using Brimeto.SCS900.UI;

namespace Brimeto.SCS900.Framework.Workflow
{
   /// <summary>Work a task runs while the workflow waits (for example the final command run on Accept).</summary>
   public abstract class WorkflowCommand : WorkflowElement
   {
      private readonly WorkflowPanelTask m_task;

      protected WorkflowCommand(WorkflowPanelTask task)
      {
         m_task = task;
      }

      public override IWorkflowArgs Args
      {
         get { return m_task.Args; }
      }

      protected PanelBasedWorkflow Workflow
      {
         get { return m_task.Workflow; }
      }

      protected override NLSmartString MessageTitle
      {
         get { return m_task.TaskName; }
      }

      /// <summary>
      /// Both are cleared at the start of each RunToEnd.
      /// </summary>
      public bool IsSuccess { get; protected set; }
      public bool IsCancelled { get; protected set; }

      public virtual bool IsCancelEnabled
      {
         get { return true; }
      }

      public virtual bool HideCancelButton
      {
         get { return false; }
      }

      public override IGCUIFactory GetUIFactory()
      {
         return m_task.GetUIFactory();
      }

      /// <summary>Runs the command to its end; true when it succeeded.</summary>
      internal abstract bool RunToEnd();

      /// <summary>The Cancel button while the command runs.</summary>
      internal abstract void CancelRun();
   }

   /// <summary>A command whose OnExecute runs on a worker thread; OnStart and OnFinish run on the UI thread, which
   /// keeps handling its messages (the wait box) meanwhile.</summary>
   public abstract class AsynchronousCommand : WorkflowCommand
   {
      protected AsynchronousCommand(WorkflowPanelTask task)
         : base(task)
      {
      }

      protected virtual NLSmartString InitMsg
      {
         get { return null; }
      }

      protected abstract bool OnStart();
      protected abstract bool OnExecute();
      protected abstract bool OnFinish();
      protected abstract bool OnCancel();

      protected void UpdateWaitMessageBox(NLSmartString message)
      {
         PanelBasedWorkflow workflow = Workflow;
         if (workflow == null)
            return;
         workflow.WaitMessage = message;
         // Off the UI thread the state change is posted to it; the wait message itself is set at
         // once from the calling thread.
         UIThread.Run(workflow.RaiseStateChanged);
      }

      internal override bool RunToEnd()
      {
         PanelBasedWorkflow workflow = Workflow;
         IsSuccess = IsCancelled = false;
         if (workflow != null)
            workflow.RunningCommand = this;
         try
         {
            UpdateWaitMessageBox(InitMsg);
            // A false OnStart counts as cancelled and skips OnExecute and OnFinish; the finally
            // block still clears the workflow state.
            if (!OnStart())
            {
               IsCancelled = true;
               return false;
            }
            bool ok = false;
            Exception error = null;
            Thread worker = new Thread(() =>
            {
               try { ok = OnExecute(); }
               catch (Exception e) { error = e; }
            });
            worker.IsBackground = true;
            worker.Start();
            // Polls every 20 ms; DoEvents runs only when this thread has a message loop, so the
            // wait box repaints and Cancel can be clicked.
            while (!worker.Join(20))
            {
               if (System.Windows.Forms.Application.MessageLoop)
                  System.Windows.Forms.Application.DoEvents();
            }
            // A worker exception is rethrown here, wrapped, before OnFinish, so OnFinish does not
            // run after a failure.
            if (error != null)
               throw new InvalidOperationException(error.Message, error);
            IsSuccess = ok;
            // OnFinish is left of && so it runs even when OnExecute returned false; it can read
            // IsSuccess, which is set just before.
            return OnFinish() && IsSuccess;
         }
         finally
         {
            if (workflow != null)
            {
               workflow.RunningCommand = null;
               workflow.WaitMessage = null;
               workflow.RaiseStateChanged();
            }
         }
      }

      internal override void CancelRun()
      {
         // Cancel works at most once per run and only signals OnCancel; RunToEnd still waits for
         // the worker to end.
         if (!IsCancelEnabled || IsCancelled)
            return;
         IsCancelled = true;
         OnCancel();
      }
   }

   /// <summary>The thread the workflows run on, to call back onto it from worker threads.</summary>
   internal static class UIThread
   {
      internal static int Id;
      internal static SynchronizationContext Context;

      internal static void Capture()
      {
         // Without a SynchronizationContext nothing is captured, and Run then calls actions inline
         // on whatever thread calls it.
         if (SynchronizationContext.Current == null)
            return;
         Id = Thread.CurrentThread.ManagedThreadId;
         Context = SynchronizationContext.Current;
      }

      internal static bool InvokeRequired
      {
         get { return Context != null && Thread.CurrentThread.ManagedThreadId != Id; }
      }

      internal static void Run(Action action)
      {
         if (InvokeRequired)
            Context.Post(s => action(), null);
         else
            action();
      }
   }
}
