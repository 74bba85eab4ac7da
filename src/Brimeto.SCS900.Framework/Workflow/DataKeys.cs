/*
 * Defines the string keys under which workflows and tasks put and read data in their
 * IWorkflowArgs. Several classes expose the same text under different names, so those constants
 * address one slot. Data set under one name is read under the other, and a second value stored
 * under either replaces the first.
 */
namespace Brimeto.SCS900.Framework.Workflow
{
   // Keys of the data passed between workflows and tasks. Keys that stand for the same value have the same text.

   public static class SCS900Data
   {
      public const string Tag_TSShotData = "TSShotData", Tag_IsAngleShot = "IsAngleShot", Tag_TSCancelEvent = "TSCancelEvent";
      public const string Tag_TSRetainShotData = "TSRetainShotData", Tag_TSWaitForCosmos = "TSWaitForCosmos";
   }

   public static class TakeShotData
   {
      public const string KEY_ISAVERAGESHOT = "IsAveragingShot";
   }

   public static class WorkflowConstants
   {
      public const string AIM_LOCATION = "AimLocation";
   }

   public static class WorkflowDataKey
   {
      public const string FACING_SELECTED_OBSERVATION_POINT = "FacingSelectedObservationPoint";
   }

   public static class WorkflowProperties
   {
      public const string WorkflowProperty_UseTheodoliteMeasurement = "UseTheodoliteMeasurement";
      public const string WorkflowProperty_AveragingMeasurement = "AveragedShot", WorkflowProperty_TsAveragingShots = "TsRepShotDataList";
   }

   public static class TSWorkflowDefDescriptions
   {
      public const string ELEVATION_DESCRIPTION = "Elevation", DOUBLE_RESULT_DESCRIPTION = "DoubleResult";
   }

   public static class AppConstants
   {
      /// <summary>
      /// TASK_LOGGER_ARG and WorkflowDataKeys.LoggerKey both take
      /// LoggerDataSet.IGCTaskLogger_Manager, so both find the same logger entry.
      /// </summary>
      public const string TASK_LOGGER_ARG = LoggerDataSet.IGCTaskLogger_Manager, TURF_NM_DATA_ARG = "NetworkSetupPoints";
      public const string TURF_NM_MEASUREMENT_MANAGER_ARG = "MeasurementManager", NM_OPERATOR_ERROR_RETURN_ARG_STRING = "OperatorError";
   }

   public static class LocalData
   {
      /// <summary>
      /// LocalData.TswsSetupData, WorkflowData.SetupHelperPackage and
      /// SCS900TaskStringKey.NWMStatus_NMCE all equal TURF_NM_MEASUREMENT_MANAGER_ARG,
      /// "MeasurementManager".
      /// </summary>
      public const string TswsSetupData = AppConstants.TURF_NM_MEASUREMENT_MANAGER_ARG;
   }

   public static class WorkflowData
   {
      public const string SetupHelperPackage = AppConstants.TURF_NM_MEASUREMENT_MANAGER_ARG;
   }

   public static class SCS900TaskStringKey
   {
      public const string NWMStatus_NMCE = AppConstants.TURF_NM_MEASUREMENT_MANAGER_ARG;
   }

   public static class WorkflowDataKeys
   {
      public const string LoggerKey = LoggerDataSet.IGCTaskLogger_Manager, RWFileNameKey = "FileName", ReportFolderKey = "NotePath";
      public const string TraverseReportKey = "TraverseReport";
   }

   public static class TsDataKeys
   {
      /// <summary>
      /// Same text as WorkflowDataKeys.TraverseReportKey, "TraverseReport".
      /// </summary>
      public const string IS_WORKFLOW_INPUT_DATA = WorkflowDataKeys.TraverseReportKey;
   }
}
