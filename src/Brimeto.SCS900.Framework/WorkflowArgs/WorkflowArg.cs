global using WorkflowArgs = Brimeto.SCS900.Framework.WorkflowArgs;
using System.Collections.Generic;
using Brimeto.SCS900.Framework.Converter;
using Brimeto.SCS900.Framework.Workflow;

namespace Brimeto.SCS900.Framework.WorkflowArgs
{
   /// <summary>The args of a workflow: data under keys (a key is read by its text, so keys of the same text share a
   /// value). The args classes derived from it also hold the workflows' settings as static params.</summary>
   public class WorkflowArg : IWorkflowArgs
   {
      public const string IS_REPEAT_LAST_MEASURE = "IsRepeatLastMeasure";
      public const string IS_FIRST_MODULE = "IsFirstModule";
      public const string IS_AVERAGING_SHOT = "IsAveragingShot";
      public const string TS_SHOT_DATA = "TSShotData";
      public const string IS_TS_FACE_LEFT = "FacingSelectedObservationPoint";
      public const string TS_REP_SHOT_LIST = "TsRepShotDataList";

      private readonly Dictionary<string, object> m_data = new Dictionary<string, object>();

      /// <summary>The workflow is run by a command, without showing its panels.</summary>
      public bool HideUI { get; set; }

      public object GetData(object key)
      {
         object value;
         return key != null && m_data.TryGetValue(key.ToString(), out value) ? value : null;
      }

      public void SetData(object key, object value)
      {
         m_data[key.ToString()] = value;
      }

      protected static Param Angle(object defaultValue = null)
      {
         return new Param(defaultValue, DoubleFormatTypes.Angle);
      }

      protected static Param Distance(object defaultValue = null)
      {
         return new Param(defaultValue, DoubleFormatTypes.Distance);
      }
   }

   public delegate List<IWorkflowStatusItem> CreateStatusItemsDelegate(PanelBasedWorkflow workflow);
}
