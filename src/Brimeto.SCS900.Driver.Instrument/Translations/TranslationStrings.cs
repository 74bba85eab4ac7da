using Brimeto.SCS900.Framework.Workflow;
using Brimeto.SCS900.Framework.WorkflowArgs;

namespace Brimeto.SCS900.Driver.Instrument.Translations
{
   /// <summary>Keys of the data a workflow hands to the workflows it starts; each meets the key its reader uses.</summary>
   internal static class TranslationStrings
   {
      public const string Key_TSShotData = WorkflowArg.TS_SHOT_DATA;
      public const string Key_AppendSettings = SCS900Data.Tag_IsAngleShot;
      public const string Key_RawDataOnly = "RawDataOnly";
      public const string Key_TraverseTargetGroup = "tW8H10[WfUid]";
      public const string Key_CreateStatusItemDelegate = WorkflowArgID.CreateStatusItems;
   }
}
