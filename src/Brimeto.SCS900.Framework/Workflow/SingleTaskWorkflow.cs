using Brimeto.Notelib;

namespace Brimeto.SCS900.Framework.Workflow
{
   /// <summary>A workflow of one task, which is both its first and its final task.</summary>
   public abstract class SingleTaskWorkflow : PanelBasedWorkflow
   {
      private readonly WorkflowPanelTask m_task;

      protected SingleTaskWorkflow(IWorkflowArgs args, WorkflowPanelTask task)
         : base(args)
      {
         m_task = task;
         AddInitialTask(task);
         SetFinalTask(task);
      }

      public override NLSmartString WorkflowName
      {
         get { return m_task.TaskName; }
      }
   }
}
