/*
 * Drives panel-based workflows without a window. Start enters the initial task, and each Next
 * follows the first added link whose checker passes. Next on a final task runs the final command
 * before OnWorkflowAccept. A task can run a nested workflow and read its arguments afterwards, and
 * registered parameters can persist through a settings file under XDG_CONFIG_HOME.
 */
using System;
using System.IO;
using Brimeto.SCS900.Framework.Workflow;
using Brimeto.SCS900.Framework.WorkflowArgs;
using Xunit;

namespace SCS900.Tests
{
   public class WorkflowTests
   {
      /// <summary>
      /// Counts its runs, stores 42 under Result in the workflow data, and succeeds or fails as set
      /// in its constructor.
      /// </summary>
      private class FlagCommand : AsynchronousCommand
      {
         private readonly bool m_result;
         public int Runs;

         public FlagCommand(WorkflowPanelTask task, bool result) : base(task) { m_result = result; }

         protected override bool OnStart() => true;
         protected override bool OnExecute() { Runs++; SetData("Result", 42); return m_result; }
         protected override bool OnFinish() => true;
         protected override bool OnCancel() => true;
      }

      private class TestWorkflow : PanelBasedWorkflow
      {
         public readonly StepTask First, Second, Third;
         public bool GoSecond;
         public FlagCommand Final;
         public bool FinalResult = true;
         public int Accepts;

         public TestWorkflow(IWorkflowArgs args, Param opens = null) : base(args)
         {
            First = new StepTask(args);
            Second = new StepTask(args);
            Third = new StepTask(args);
            AddInitialTask(First);
            // The optional param link is added first, so once it opens it wins over the GoSecond
            // links added after it.
            if (opens != null)
               AddTaskLink(First, CreateConditionChecker(new[] { opens }), Second);
            AddTaskLink(First, CreateConditionChecker(() => GoSecond), Second);
            AddTaskLink(First, CreateConditionChecker(() => !GoSecond), Third);
            // Both branch ends are final, so Next on either one runs the final command.
            SetFinalTask(Second);
            SetFinalTask(Third);
         }

         /// <summary>
         /// The command is kept in Final so tests can read its run count after accepting.
         /// </summary>
         protected override WorkflowCommand OnCreateFinalCommand(WorkflowPanelTask task) => Final = new FlagCommand(task, FinalResult);
         protected override bool OnWorkflowAccept() { Accepts++; return true; }
         public void SetParam(Param p, int value) => SetIntParamValue(p, value);
      }

      /// <summary>A workflow of one task that only runs a command; it accepts by itself.</summary>
      private class SubWorkflow : PanelBasedWorkflow
      {
         public SubWorkflow(IWorkflowArgs args) : base(args)
         {
            StepTask task = new StepTask(args, true);
            task.PostCommand(new FlagCommand(task, true));
            AddInitialTask(task);
            SetFinalTask(task);
         }
      }

      /// <summary>
      /// RunOne and RunTwo declare the same parameters in separate classes, so the last-params test
      /// can write through one and read through the other.
      /// </summary>
      public static class RunOne
      {
         public static class KeptArgs
         {
            /// <summary>
            /// The static constructor registers the class's params by type before any of them is
            /// used.
            /// </summary>
            static KeptArgs() { Param.Register(typeof(KeptArgs)); }
            public static readonly Param LastChannel = new Param(), Channel = new Param();
         }
      }

      public static class RunTwo
      {
         public static class KeptArgs
         {
            static KeptArgs() { Param.Register(typeof(KeptArgs)); }
            public static readonly Param LastChannel = new Param(), Channel = new Param();
         }
      }

      [Fact]
      public void NextFollowsTheLinkWhoseCheckerPasses()
      {
         TestWorkflow workflow = new TestWorkflow(new WorkflowArg());
         Assert.True(workflow.Start());
         // GoSecond starts false, so Next takes the link to Third, a final task.
         Assert.False(workflow.IsFinalTask);

         workflow.Next();

         Assert.Same(workflow.Third, workflow.CurrentTask);
         Assert.True(workflow.IsFinalTask);
      }

      [Fact]
      public void AParamCheckerOpensOnceATaskGaveTheParamAValue()
      {
         Param opens = new Param();
         TestWorkflow workflow = new TestWorkflow(new WorkflowArg(), opens);
         // First's action gives opens a value during Next, so its checker passes before the
         // GoSecond links are tried.
         workflow.First.Action = () => workflow.SetParam(opens, 1);
         workflow.Start();

         workflow.Next();

         Assert.Same(workflow.Second, workflow.CurrentTask);
      }

      [Fact]
      public void AcceptRunsTheFinalCommandThenAccepts()
      {
         TestWorkflow workflow = new TestWorkflow(new WorkflowArg()) { GoSecond = true };
         workflow.Start();
         workflow.Next();

         // This second Next is on the final task Second, so it runs the final command once and
         // then accepts.
         workflow.Next();

         Assert.Equal(1, workflow.Final.Runs);
         Assert.Equal(1, workflow.Accepts);
         Assert.True(workflow.IsFinished && workflow.Accepted);
      }

      [Fact]
      public void AFailedFinalCommandKeepsTheWorkflowOnItsTask()
      {
         TestWorkflow workflow = new TestWorkflow(new WorkflowArg()) { FinalResult = false };
         workflow.Start();
         workflow.Next();

         // The final command returns false, so the workflow is not accepted and stays on Third.
         workflow.Next();

         Assert.Equal(0, workflow.Accepts);
         Assert.False(workflow.IsFinished);
         Assert.Same(workflow.Third, workflow.CurrentTask);
      }

      [Fact]
      public void AWorkflowRunFromATaskComesBackWithItsData()
      {
         TestWorkflow workflow = new TestWorkflow(new WorkflowArg());
         SubWorkflow sub = new SubWorkflow(new WorkflowArg());
         bool accepted = false;
         // Running sub from First's action executes its posted command, which writes Result into
         // sub's own args, and sub accepts without any Next.
         workflow.First.Action = () => accepted = workflow.First.ExecuteWorkflow(sub);
         workflow.Start();

         workflow.Next();

         Assert.True(accepted);
         Assert.Equal(42, sub.Args.GetData("Result"));
         Assert.Same(workflow.Third, workflow.CurrentTask);
      }

      [Fact]
      public void LastParamsAreKeptInTheSettingsFileForTheNextRun()
      {
         // Pointing XDG_CONFIG_HOME at a fresh temp folder sends the settings file there; the
         // finally block restores the variable and deletes the folder.
         string home = Path.Combine(Path.GetTempPath(), "scs900-wf-" + Guid.NewGuid().ToString("N"));
         string old = Environment.GetEnvironmentVariable("XDG_CONFIG_HOME");
         Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", home);
         try
         {
            WorkflowArgsQuickModifier modifier = WorkflowManager.Instance.CreateWorkflowArgsQuickModifier(typeof(RunOne.KeptArgs));
            modifier.SetIntValue(RunOne.KeptArgs.LastChannel, 7);
            modifier.SetIntValue(RunOne.KeptArgs.Channel, 9);

            // The settings file now exists and RunTwo sees LastChannel as 7, but Channel's 9 was
            // not kept, so RunTwo's Channel has no valid value.
            Assert.True(File.Exists(Param.SettingsFile));
            Assert.Equal(7, RunTwo.KeptArgs.LastChannel.IntValue);
            Assert.False(RunTwo.KeptArgs.Channel.IsValid);
         }
         finally
         {
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", old);
            if (Directory.Exists(home))
               Directory.Delete(home, true);
         }
      }
   }
}
