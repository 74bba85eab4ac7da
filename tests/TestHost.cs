using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Brimeto.Notelib;
using Brimeto.SCS900.Framework.Workflow;
using Brimeto.SCS900.Resources;
using Brimeto.SCS900.UI;
using Xunit;

namespace SCS900.Tests
{
   // Shows each workflow as the user drives it: the next step fills the task's panel, then Next, until the steps run out.
   // It answers Yes to questions, but No to the scratchpad retry.
   public sealed class TestHost : UIFactory, IGCUIFactory, IWorkflowHost
   {
      /// <summary>
      /// One queue serves every ShowWorkflow call, so a workflow shown while a step is running
      /// takes the following steps before that step carries on.
      /// </summary>
      private readonly Queue<Action<Control>> m_steps = new Queue<Action<Control>>();
      public readonly List<string> Messages = new List<string>(), Tasks = new List<string>();
      public ExpandablePanel Shown { get; private set; }   // the panel of the task shown last

      MessageBoxResultType IGCUIFactory.ShowMessageBox(NLSmartString title, NLSmartString text, MessageBoxType type)
      {
         Messages.Add(text.ToString());
         if (type != MessageBoxType.YesNo)
            return MessageBoxResultType.OK;
         // Matched by prefix, so the retry question still gets No when more text follows the
         // scratchpad message.
         return text.ToString().StartsWith(SCS900Strings.Err_FailedToWriteScratchpadIgnore.ToString()) ? MessageBoxResultType.No : MessageBoxResultType.Yes;
      }

      void IWorkflowHost.ShowWorkflow(PanelBasedWorkflow workflow, IGCForm owner)
      {
         WorkflowPanelTask shown = null;
         ExpandablePanel panel = null;
         EventHandler show = (s, e) =>   // as the main window: a task's panel is made once it is current, before its pre-command ends
         {
            // A repeat event for the same task must not rebuild its panel, or the next step would
            // get a fresh empty one.
            if (workflow.IsFinished || workflow.CurrentTask == shown)
               return;
            shown = workflow.CurrentTask;
            Shown = panel = new ExpandablePanel();
            Assert.True(shown.CreatePanel(panel, this));
         };
         workflow.StateChanged += show;
         // Called once by hand for the task already current when the workflow is shown.
         show(null, null);
         while (!workflow.IsFinished && m_steps.Count > 0)
         {
            Tasks.Add(shown.GetType().Name);
            // A refused Next leaves the same task current, so the next step gets the same panel
            // with what was entered before.
            m_steps.Dequeue()(panel);
            workflow.Next();
         }
         // Unhooked so no panels are made for this workflow once this call returns.
         workflow.StateChanged -= show;
      }

      // Runs the workflow through the steps, which must all be used; true when it was accepted.
      public bool Run(IWorkflow workflow, params Action<Control>[] steps) => Run(() => workflow.Execute(this, null), steps);

      // A workflow of the main window's menu, started as the menu starts it.
      public bool Run(WORKFLOW_TYPE type, params Action<Control>[] steps) => Run(() => Brimeto.SCS900.Program.Run(type, this, null), steps);

      private bool Run(Func<bool> start, Action<Control>[] steps)
      {
         foreach (Action<Control> step in steps)
            m_steps.Enqueue(step);
         // Queued before start, because ShowWorkflow takes the steps while start runs; a step left
         // over fails the assert below.
         bool accepted = start();
         Assert.Empty(m_steps);
         return accepted;
      }
   }

   // Finding and filling the controls of a task's panel.
   public static class Panels
   {
      /// <summary>
      /// Depth first, each control before its children; the parent itself is left out.
      /// </summary>
      public static IEnumerable<Control> All(Control parent) => parent.Controls.Cast<Control>().SelectMany(c => new[] { c }.Concat(All(c)));
      public static T[] Find<T>(Control panel) => All(panel).OfType<T>().ToArray();
      public static Action<Control> Pick(string name) => p => Find<ComboBox>(p)[0].SelectedItem = name;
      public static Action<Control> Press(string caption, int times) => p =>
      {
         // First throws when no button has that caption, so the test fails at the step that
         // expected it.
         Button button = Find<Button>(p).First(b => b.Text == caption);
         for (int i = 0; i < times; i++)
            button.PerformClick();
      };

      public static void PickFirst(Control panel)
      {
         foreach (ComboBox list in Find<ComboBox>(panel))
            list.SelectedIndex = 0;
      }

      // Runs what a click posts (the jump to another task) at once: the test thread may not be the one whose queue takes posts.
      public static void Unposted(Action click)
      {
         System.Threading.SynchronizationContext context = System.Threading.SynchronizationContext.Current;
         System.Threading.SynchronizationContext.SetSynchronizationContext(null);
         click();
         // The previous context is put back so posts made later in the test go where they did
         // before.
         System.Threading.SynchronizationContext.SetSynchronizationContext(context);
      }

      public static PanelBasedWorkflow Create(WORKFLOW_TYPE type) => (PanelBasedWorkflow)WorkflowManager.Instance.CreateWorkflow(type);

      // Starts the workflow and shows its first task's panel.
      public static ExpandablePanel Open(PanelBasedWorkflow workflow)
      {
         Assert.True(workflow.Start());
         ExpandablePanel panel = new ExpandablePanel();
         // A plain UIFactory, so message boxes shown here are not recorded as a TestHost would
         // record them.
         Assert.True(workflow.CurrentTask.CreatePanel(panel, new UIFactory()));
         return panel;
      }

      // Next is refused on what was entered, and accepted once mend has put it right.
      public static void RefusedThenAccepted(PanelBasedWorkflow workflow, Action mend)
      {
         workflow.Next();
         Assert.False(workflow.IsFinished);
         mend();
         workflow.Next();
         Assert.True(workflow.Accepted);
      }
   }

   // A task that only keeps its panel and runs an action on Next.
   public class StepTask : WorkflowPanelTask
   {
      public Action Action;
      public IGCExpandablePanel Panel;

      public StepTask(IWorkflowArgs args, bool postCommandOnly = false) : base(args)
      {
         PostCommandOnly = postCommandOnly;
      }

      public override NLSmartString TaskName => NLSmartString.Empty;
      protected override bool OnCreatePanel(IGCExpandablePanel panel, IGCUIFactory factory) { Panel = panel; return true; }
      /// <summary>
      /// Always true, so the task itself never refuses Next.
      /// </summary>
      protected override bool OnAction() { Action?.Invoke(); return true; }
      public void PostCommand(WorkflowCommand command) => SetPostCommand(command);
   }
}
