/*
 * Runs one panel task that lists the instrument's supported target types in a combo box,
 * preselecting the current one. On validation it stores the chosen type both in the workflow
 * arguments and on the instrument. OnAction does no further work, so the change takes effect
 * during validation.
 */
using System;
using System.Linq;
using Brimeto.Notelib;
using Brimeto.SCS900.Framework.Position;
using Brimeto.SCS900.Framework.Utilities;
using Brimeto.SCS900.Framework.Workflow;
using Brimeto.SCS900.Framework.WorkflowArgs;
using Brimeto.SCS900.Resources;
using Brimeto.SCS900.UI;

namespace Brimeto.SCS900.Driver.Instrument
{
   /// <summary>Change target: the target the instrument measures to, chosen among those it supports.</summary>
   public class ChangeTargetWorkflow : SingleTaskWorkflow
   {
      public ChangeTargetWorkflow(IWorkflowArgs args)
         : base(args, new ChangeTargetTask(args))
      {
      }

      protected override bool OnInit()
      {
         ShowCancelButton(((ChangeTargetArgs)Args).AllowCancel);
         return true;
      }
   }

   internal class ChangeTargetTask : WorkflowPanelTask
   {
      private IGCComboBoxControl m_targets;

      public ChangeTargetTask(IWorkflowArgs args)
         : base(args)
      {
      }

      public override NLSmartString TaskName
      {
         get { return SCS900Strings.Lbl_TargetType; }
      }

      protected override bool OnCreatePanel(IGCExpandablePanel panel, IGCUIFactory UIFactory)
      {
         InstrumentsInterface ts = InstrumentsInterface.TheInstruments;
         m_targets = CreateComboBoxControl(SCS900Strings.Lbl_TargetType);
         // Distinct drops the repeated values that enum members sharing a value would give.
         foreach (PrismTypes type in Enum.GetValues(typeof(PrismTypes)).Cast<PrismTypes>().Distinct())
         {
            if (type == PrismTypes.None || !ts.IsPrismSupportedByInstrument(type))
               continue;
            NLSmartString name = ts.GetPrismName(type);
            // When the instrument gives no name, the enum member's own name is shown as fixed
            // text.
            int i = m_targets.AddItem(new EntryItem<PrismTypes>(type, NLSmartString.IsNullOrEmpty(name) ? NLSmartString.FromFixedText(type.ToString()) : name, null));
            // If no listed type matches the current one, nothing is preselected, and validation
            // fails until the user picks an entry.
            if (type == ts.GetCurrentPrismType())
               m_targets.SelectedIndex = i;
         }
         panel.AddControl(m_targets);
         return true;
      }

      protected override bool OnValidateData(out NLSmartString errorMsg)
      {
         errorMsg = null;
         EntryItem<PrismTypes> item = m_targets.SelectedItem as EntryItem<PrismTypes>;
         // No selection fails with a null message.
         if (item == null)
            return false;
         SetIntParamValue(ChangeTargetArgs.ChangeTargetType, (int)item.Key);
         InstrumentsInterface.TheInstruments.SetCurrentPrismType(item.Key);
         return true;
      }

      protected override bool OnAction()
      {
         return true;
      }
   }
}
