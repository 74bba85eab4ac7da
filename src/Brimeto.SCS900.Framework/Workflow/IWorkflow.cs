using System;
using Brimeto.Notelib;
using Brimeto.SCS900.UI;

namespace Brimeto.SCS900.Framework.Workflow
{
   /// <summary>The data of a running workflow, passed between its tasks under keys.</summary>
   public interface IWorkflowArgs
   {
      object GetData(object key);
      void SetData(object key, object value);
      bool HideUI { get; set; }
   }

   public interface IWorkflow
   {
      IWorkflowArgs Args { get; }
      NLSmartString WorkflowName { get; }

      /// <summary>Runs the workflow to its end; true when it was accepted.</summary>
      bool Execute(IGCUIFactory uiFactory, IGCForm owner);
   }

   /// <summary>Shows a running workflow (its current task panel, Back/Next/Accept/Cancel, function key) until it ends.
   /// The UI factory implements it.</summary>
   public interface IWorkflowHost
   {
      void ShowWorkflow(PanelBasedWorkflow workflow, IGCForm owner);
   }

   public interface IWorkflowStatusItem
   {
   }

   public interface IActionRunner
   {
      void PerformAction(Action action, bool showWait);
   }

   public interface ISafeInvoker
   {
      bool InvokeRequired { get; }
      object Invoke(Delegate method, object[] args);
   }

   public delegate bool ConditionChecker();

   public enum SpecialLink
   {
      None,
      Jump
   }

   [Flags]
   public enum LoggerFlags
   {
      None = 0,
      Instrument = 1,
      InteractiveLog = 2,
      Timestamp = 4,
      AddTimeStamp = Timestamp,
      LF_NoColumnHeader = 8
   }

   /// <summary>The task log (field book) a workflow finds under the logger keys.</summary>
   public interface IGCTaskLogger
   {
      IGCTaskSection StartSection(NLSmartString title, LoggerFlags flags);
   }

   public interface IGCTaskSection
   {
      void AddText(NLSmartString label, NLSmartString text);
      void AddUInt32(NLSmartString label, uint value);
      void AddReportGroupItem(ReportGroupItem item);
      void Save();
   }

   public static class LoggerDataSet
   {
      public const string IGCTaskLogger_Manager = "oWMT10[TaskLogger]";
   }
}
