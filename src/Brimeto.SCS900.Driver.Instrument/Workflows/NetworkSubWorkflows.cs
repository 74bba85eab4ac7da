/*
 * Three single-task workflows, each wrapping one WorkflowPanelTask. The log viewer fills a
 * read-only multi-line text control with the tail of TaskLogger's file. The icon help builds one
 * button row per icon in its data and moves the workflow on when one is pressed. The search runs
 * the instrument search while the step's data is validated. In each, OnCreatePanel builds the
 * controls and OnAction has nothing left to do.
 */
using System;
using System.IO;
using System.Linq;
using Brimeto.Notelib;
using Brimeto.SCS900.Framework.Utilities;
using Brimeto.SCS900.Framework.Workflow;
using Brimeto.SCS900.Framework.WorkflowArgs;
using Brimeto.SCS900.Resources;
using Brimeto.SCS900.UI;

namespace Brimeto.SCS900.Driver.Instrument.Workflows
{
   /// <summary>The task log: the sections the tasks saved in the log file, the last ones at the bottom.</summary>
   public class TaskLogWorkflow : SingleTaskWorkflow
   {
      public TaskLogWorkflow(IWorkflowArgs args)
         : base(args, new TaskLogTask(args))
      {
      }
   }

   internal class TaskLogTask : WorkflowPanelTask
   {
      public TaskLogTask(IWorkflowArgs args)
         : base(args)
      {
      }

      public override NLSmartString TaskName
      {
         get { return SCS900Strings.Btn_Log; }
      }

      protected override bool OnCreatePanel(IGCExpandablePanel panel, IGCUIFactory UIFactory)
      {
         IGCStaticTextControl text = UIFactory.CreateStaticTextControl();
         text.IsMultiLine = true;
         string file = TaskLogger.LogFile;
         text.StaticText = NLSmartString.FromFixedText(File.Exists(file) ? string.Join(Environment.NewLine, File.ReadAllLines(file).Reverse().Take(60).Reverse()) : string.Empty);
         panel.AddControl(text);
         return true;
      }

      protected override bool OnAction()
      {
         return true;
      }
   }

   /// <summary>Icon help: a button for each icon of the calling task; the one chosen goes back in IconHelpArgs.iconType.</summary>
   public class IconHelpWorkflow : SingleTaskWorkflow
   {
      public IconHelpWorkflow(IWorkflowArgs args)
         : base(args, new IconHelpTask(args))
      {
      }
   }

   internal class IconHelpTask : WorkflowPanelTask
   {
      public IconHelpTask(IWorkflowArgs args)
         : base(args)
      {
      }

      public override NLSmartString TaskName
      {
         get { return NLSmartString.Empty; }
      }

      protected override bool OnCreatePanel(IGCExpandablePanel panel, IGCUIFactory UIFactory)
      {
         // With no list of this type in the data, OnCreatePanel returns false and no panel is
         // made.
         EntryItemList<NLSmartBitmap> icons = GetData(StringDecoder.Decode("", 61491)) as EntryItemList<NLSmartBitmap>;
         if (icons == null)
            return false;
         foreach (EntryItem<NLSmartBitmap> icon in icons)
         {
            IGCButtonGroupControl row = UIFactory.CreateButtonGroupControl();
            // The first Data item of each entry must be a UIBitmapButton or the cast throws; the
            // local is declared inside the loop so each button's handler keeps its own icon.
            UIBitmapButton type = (UIBitmapButton)icon.Data[0];
            // A press stores the icon in the static IconHelpArgs.iconType for the caller, then
            // moves the workflow on.
            row.AddButton(icon.Text, (s, e) => { IconHelpArgs.iconType = type; Workflow.Next(); });
            panel.AddControl(row);
         }
         return true;
      }

      protected override bool OnAction()
      {
         return true;
      }
   }

   /// <summary>Search target / lock on target: the instrument searches around its line of sight and locks on the target it finds.</summary>
   public class SearchTargetWorkflow : SingleTaskWorkflow
   {
      public SearchTargetWorkflow(IWorkflowArgs args)
         : base(args, new SearchTargetTask(args))
      {
      }
   }

   internal class SearchTargetTask : WorkflowPanelTask
   {
      /// <summary>
      /// Pi/9 radians is 20 degrees, passed for both range arguments of the search.
      /// </summary>
      private const double SearchRange = Math.PI / 9;

      public SearchTargetTask(IWorkflowArgs args)
         : base(args)
      {
      }

      public override NLSmartString TaskName
      {
         get { return SCS900Strings.Lbl_TargetType; }
      }

      protected override bool OnCreatePanel(IGCExpandablePanel panel, IGCUIFactory UIFactory)
      {
         return true;
      }

      protected override bool OnValidateData(out NLSmartString errorMsg)
      {
         // The message is set before searching so every false return carries it.
         errorMsg = SCS900Strings.Err_TargetNotFound;
         InstrumentsInterface.InstrumentOperation search = InstrumentsInterface.TheInstruments.SearchAsync(SearchRange, SearchRange, true, 10000);
         // Blocks until the search ends; the step fails when no operation was started, the wait
         // fails or no target was found.
         return search != null && search.WaitForFinish() && search.IsSearchTargetFound();
      }

      protected override bool OnAction()
      {
         return true;
      }
   }
}
