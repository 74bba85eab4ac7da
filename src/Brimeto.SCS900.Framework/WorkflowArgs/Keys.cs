/*
 * Declares string constants used as keys into WorkflowArg data, grouped under args classes and
 * static holder classes. WorkflowArg stores each value under key.ToString(), so constants defined
 * from others (TS_SHOT_DATA, TS_REP_SHOT_LIST, MEASURE_MODE_KEY, TMInstrSetupDB, SelectedPoint)
 * reach one shared slot. Two classes hold state instead of keys: a static icon field and a
 * per-instance flag.
 */
using Brimeto.SCS900.UI;

namespace Brimeto.SCS900.Framework.WorkflowArgs
{
   // Keys of the data passed between workflows and tasks. Keys that stand for the same value have the same text.

   public class ShotFlowArgs : WorkflowArg
   {
      /// <summary>
      /// ShotData and TsRepShotDataList are the base class's TS_SHOT_DATA and TS_REP_SHOT_LIST, so
      /// they address the same slots as every other alias of those texts.
      /// </summary>
      public const string IsCommonFlow = "IsCommonFlow", Point = "Point", ShotData = TS_SHOT_DATA, TsRepShotDataList = TS_REP_SHOT_LIST;
   }

   public class ShtWorkflowArgs : WorkflowArg
   {
      /// <summary>
      /// Same text as ShotFlowArgs.ShotData and WorkflowArgNames.RAW_OBSERVATION, so cooked and raw
      /// shot data share one slot.
      /// </summary>
      public const string CookedShotData = TS_SHOT_DATA;
   }

   /// <summary>The args of the icon help workflow: the icon the user picked there.</summary>
   public class IconHelpArgs : WorkflowArg
   {
      /// <summary>
      /// A static field, not a keyed value: every instance and workflow reads and overwrites this
      /// one value.
      /// </summary>
      public static UIBitmapButton iconType;
   }

   /// <summary>The args of the select-objects workflow.</summary>
   public class SelectObjectsWorkflowArgs : WorkflowArg
   {
      public bool AllowPointMeasuring { get; set; } = true;
   }

   public class SearchTargetArgs : WorkflowArg
   {
      public const string SaveSettingsOnly = "SaveSettingsOnly";
   }

   public class AcqDistanceArgs : WorkflowArg
   {
      public const string AlwaysProvidesLastMeasurementValues = "AlwaysProvidesLastMeasurementValues", UpdateS900ForEDMData = "UpdateS900ForEDMData";
   }

   public class CaptureSurveyBenchmarkWorkflowArgs : WorkflowArg
   {
      public const string MEASURED_ELEV = "MeasuredElevation";
   }

   public class CaptureSurveyAtStationHIWorkflowArgs : WorkflowArg
   {
      public const string HEIGHT = "InstrumentHeight";
   }

   public class QueryPointInfoWorkflowArgs : WorkflowArg
   {
      public const string LOCATION = "Location";
   }

   public class BaseSurveySetupWorkflowArgs : WorkflowArg
   {
      public const string SETTINGS_REPORT_DATA = "SettingsReportData";
   }

   public static class WorkflowArgNames
   {
      public const string MEASURE_MODE_KEY = "MeasureMode", CONTROL_REFLECTOR_KEY = "ControlReflector", RAW_OBSERVATION = WorkflowArg.TS_SHOT_DATA;
      public const string ReadingStakingPoint = "IsAngleShot", RepetitionAverageShot = "AveragedShot", RepetitionRawShots = WorkflowArg.TS_REP_SHOT_LIST;
   }

   public static class WorkflowArgID
   {
      public const string CreateStatusItems = "CreateStatusItems", TMInstrSetupDB = "NetworkSetupPoints", ChangeTarget_ChangeTargetXML = "ChangeTargetXML";
      public const string CPResultReport_Report = "CheckPointReport";
   }

   public static class WORKFLOWARGS
   {
      /// <summary>
      /// Resolves to "MeasureMode", the same key as WorkflowArgNames.MEASURE_MODE_KEY.
      /// </summary>
      public const string WORKFLOWARGS_MEASUREMENTMODE_UPDATE_DATA = WorkflowArgNames.MEASURE_MODE_KEY;
   }

   public static class WDATA
   {
      /// <summary>
      /// SetupPoints resolves to "NetworkSetupPoints" through WorkflowArgID.TMInstrSetupDB.
      /// </summary>
      public const string SetupPoints = WorkflowArgID.TMInstrSetupDB, TsSetupResults = "TsSetupResults", EditIndex = "EditIndex", IsTargetPoint = "IsTargetPoint";
      /// <summary>
      /// Pt and SelectedPoint are one key, "SelectedPoint".
      /// </summary>
      public const string PointFilter = "PointFilter", ObjectFilter = "ObjectFilter", SelectedPoint = "SelectedPoint", Pt = SelectedPoint;
      public const string ReferenceLocation = "ReferenceLocation", ExcludedLocations = "ExcludedLocations";
   }

   public static class SCS900StationDriverConstants
   {
      public const string REPORT_NAME = "Traverse", SB_DATA_ReducedMeasurements = "TraverseReport";
   }
}
