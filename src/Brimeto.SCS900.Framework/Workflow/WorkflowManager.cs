/*
 * Maps each workflow type to a workflow class name and an args class, then builds the pair by
 * reflection. CreateWorkflow looks the class up by simple name in this assembly, creates the args
 * with its parameterless constructor, puts the shared task logger and the report folder into the
 * args and passes them to the workflow's constructor. Types without an args entry get a plain
 * WorkflowArg. The quick modifier sets params directly, going through the same Param.Set as
 * workflow elements.
 */
using System;
using System.Collections.Generic;
using Brimeto.Notelib;
using Brimeto.SCS900.Framework.WorkflowArgs;

namespace Brimeto.SCS900.Framework.Workflow
{
   /// <summary>
   /// Values are numbered from 0 up in declaration order, so inserting one shifts the number of
   /// every later value. Several types share one workflow class and differ only in their args, if
   /// at all.
   /// </summary>
   public enum WORKFLOW_TYPE
   {
      // the workflows the files start
      WF_SETUP, StationSetupWorkflow, LeveledSetupWorkflow, TS_SETUP_SETTINGS, TSSETTINGS, TS_SETUP_MEASUREBH, TS_SCALE_FACTOR,
      /// <summary>
      /// CAPTURESURVEYBENCHMARK and CAPTURESURVEYATSTATIONHI both build TsMeasureBenchmarkWorkflow,
      /// each with its own args class, while MEASURE_POINT and TS_SCALE_FACTOR build it with a
      /// plain WorkflowArg.
      /// </summary>
      CAPTURESURVEYBENCHMARK, CAPTURESURVEYATSTATIONHI, QUERYPOINTINFO, REP_NO_REP_SHOT_WITH_ADJUST_ATTS,
      /// <summary>
      /// Except TSSHOTFLOW, which builds TsSetupShotWorkflow with ShotFlowArgs, the types here and
      /// TPS_SETTINGS_CHECK_POINT_MSREMENT all build TsTakeShotWorkflow; only ACQ_SD_ONLY has its
      /// own args class, AcqDistanceArgs.
      /// </summary>
      TSSHOTFLOW, WORKFLOW_TYPE_TS_MEASURE_SHOT, WFTYPE_TS_REP_SINGLE_SHOT, SIMP_RAW_OBS_SUB_FLOW, ACQ_SD_ONLY, SingleMeasurementWorkflow,
      /// <summary>
      /// WFTYPE_SERVO_TURN_TS_REP, WF_INSTRUMENT_FACE_PROMPT, TPS_SETTINGS_CHECK_AIM_TILT and
      /// NETWORK_MEASUREMENT_OPERATOR_ERROR all build TsFlipWorkflow with a plain WorkflowArg.
      /// </summary>
      TPS_SETTINGS_CHECK_POINT_MSREMENT, MEASURE_POINT, WFTYPE_SERVO_TURN_TS_REP, WF_INSTRUMENT_FACE_PROMPT, TPS_SETTINGS_CHECK_AIM_TILT,
      /// <summary>
      /// WORKFLOW_TARGET_CONSTANT has no workflow entry, so CreateWorkflow throws
      /// NotSupportedException for it; the four change-target spellings all build
      /// ChangeTargetWorkflow with ChangeTargetArgs.
      /// </summary>
      TPS_LOCK_ON_TARGET, SEARCH_TARGET, CHANGE_TARGET, ChangeTarget, TARGET_TYPE_CHANGE_WF, Targetcustom, WORKFLOW_TARGET_CONSTANT,
      /// <summary>
      /// Test builds IconHelpWorkflow with IconHelpArgs, the same pair as ICON_HELP; both traverse
      /// settings types share TraverseMeasurementSettingsArgs.
      /// </summary>
      TRAVERSE_MEASUREMENT_SETTINGS, TS_TRAVERSE_MEASUREMENT_SETTINGS, WT_TRAVERSE_REPORT, WT_TRAVERSE_GRAPHIC, Test,
      TPS_SETTINGS_SETTINGS, NETWORK_MEASUREMENT_MAP, NETWORK_MEASUREMENT_OPERATOR_ERROR, TASK_LOG, ICON_HELP,
      /// <summary>
      /// SelectPoint builds TsSelectPointWorkflow, while SelectObjects, WF_SELECT_OBJECTS,
      /// SHAPE_AND_POINT_SELECT and POINT_ATTRIBUTE_NAME_SELECT build SelectPointWorkflow; the last
      /// of these gets a plain WorkflowArg, the others SelectObjectsWorkflowArgs.
      /// </summary>
      SelectPoint, SelectObjects, WF_SELECT_OBJECTS, SHAPE_AND_POINT_SELECT, ADD_POINT, WF_ADD_GROUND_POINT, POINT_ATTRIBUTE_NAME_SELECT,
      GENERIC_REPORT_SELECTOR,
      // the workflows nothing else starts: the main window's menu
      TS_CONNECT, TS_DISCONNECT, TS_KNOWN_STATION_SETUP, TS_RESECTION_SETUP, TS_NO_CONTROL_SETUP, ENSURE_ELEVATION,
      /// <summary>
      /// AVERAGING_MODE_SETTINGS and DR_AVERAGING_MODE_SETTINGS build different workflows but share
      /// AveragingModeSettingsArgs; its params are static and, once registered, are named
      /// "AveragingModeSettingsArgs.…", which makes them persistent, so both workflows read and
      /// save the same values.
      /// </summary>
      TS_TAKE_AVERAGING_SHOT, TS_AVERAGING_SHOT_RESULTS, AVERAGING_MODE_SETTINGS, DR_AVERAGING_MODE_SETTINGS, DR_TARGET_SETTINGS, TS_AIM,
      /// <summary>
      /// SAVE_TRAVERSE_POINTS builds the same SaveTraversePointsWorkflow as WT_TRAVERSE_GRAPHIC.
      /// </summary>
      TRAVERSE_MEASUREMENT, SAVE_TRAVERSE_POINTS, NETWORK_MEASUREMENT
   }

   /// <summary>Creates the workflows by type, each with its args class.</summary>
   public class WorkflowManager
   {
      /// <summary>
      /// The class keeps no instance state, so this single instance and any other behave alike.
      /// </summary>
      private static readonly WorkflowManager s_instance = new WorkflowManager();

      /// <summary>The workflow class (by name) of each type; a type missing here has no workflow yet.</summary>
      private static readonly Dictionary<WORKFLOW_TYPE, string> s_workflows = new Dictionary<WORKFLOW_TYPE, string>
      {
         { WORKFLOW_TYPE.WF_SETUP, "TSSetupWorkflow" },
         { WORKFLOW_TYPE.TS_SETUP_SETTINGS, "TsSetupTolerancesWorkflow" }, { WORKFLOW_TYPE.TSSETTINGS, "TsSetupTolerancesWorkflow" },
         { WORKFLOW_TYPE.REP_NO_REP_SHOT_WITH_ADJUST_ATTS, "TsSetupReportWorkflow" },
         { WORKFLOW_TYPE.TSSHOTFLOW, "TsSetupShotWorkflow" }, { WORKFLOW_TYPE.ADD_POINT, "TsSetupShotWorkflow" },
         { WORKFLOW_TYPE.SelectPoint, "TsSelectPointWorkflow" }, { WORKFLOW_TYPE.QUERYPOINTINFO, "TsQueryPointInfoWorkflow" },
         { WORKFLOW_TYPE.GENERIC_REPORT_SELECTOR, "TsSetupReportWorkflow" }, { WORKFLOW_TYPE.MEASURE_POINT, "TsMeasureBenchmarkWorkflow" },
         { WORKFLOW_TYPE.CAPTURESURVEYBENCHMARK, "TsMeasureBenchmarkWorkflow" }, { WORKFLOW_TYPE.CAPTURESURVEYATSTATIONHI, "TsMeasureBenchmarkWorkflow" },
         { WORKFLOW_TYPE.TS_SCALE_FACTOR, "TsMeasureBenchmarkWorkflow" }, { WORKFLOW_TYPE.TS_SETUP_MEASUREBH, "TsMeasureBenchmarkHeightWorkflow" }, { WORKFLOW_TYPE.WF_ADD_GROUND_POINT, "AddGroundPointWorkflow" }, { WORKFLOW_TYPE.WORKFLOW_TYPE_TS_MEASURE_SHOT, "TsTakeShotWorkflow" },
         { WORKFLOW_TYPE.WFTYPE_TS_REP_SINGLE_SHOT, "TsTakeShotWorkflow" }, { WORKFLOW_TYPE.SIMP_RAW_OBS_SUB_FLOW, "TsTakeShotWorkflow" },
         { WORKFLOW_TYPE.ACQ_SD_ONLY, "TsTakeShotWorkflow" }, { WORKFLOW_TYPE.SingleMeasurementWorkflow, "TsTakeShotWorkflow" },
         { WORKFLOW_TYPE.TPS_SETTINGS_CHECK_POINT_MSREMENT, "TsTakeShotWorkflow" },
         { WORKFLOW_TYPE.WFTYPE_SERVO_TURN_TS_REP, "TsFlipWorkflow" }, { WORKFLOW_TYPE.WF_INSTRUMENT_FACE_PROMPT, "TsFlipWorkflow" },
         { WORKFLOW_TYPE.TPS_SETTINGS_CHECK_AIM_TILT, "TsFlipWorkflow" }, { WORKFLOW_TYPE.NETWORK_MEASUREMENT_OPERATOR_ERROR, "TsFlipWorkflow" },
         { WORKFLOW_TYPE.TRAVERSE_MEASUREMENT_SETTINGS, "TraverseMeasurementSettingsWorkflow" },
         { WORKFLOW_TYPE.TS_TRAVERSE_MEASUREMENT_SETTINGS, "TraverseMeasurementSettingsWorkflow" },
         { WORKFLOW_TYPE.WT_TRAVERSE_REPORT, "TraverseReportWorkflow" }, { WORKFLOW_TYPE.Test, "IconHelpWorkflow" },
         { WORKFLOW_TYPE.SelectObjects, "SelectPointWorkflow" }, { WORKFLOW_TYPE.WF_SELECT_OBJECTS, "SelectPointWorkflow" }, { WORKFLOW_TYPE.SHAPE_AND_POINT_SELECT, "SelectPointWorkflow" },
         { WORKFLOW_TYPE.POINT_ATTRIBUTE_NAME_SELECT, "SelectPointWorkflow" }, { WORKFLOW_TYPE.WT_TRAVERSE_GRAPHIC, "SaveTraversePointsWorkflow" },
         { WORKFLOW_TYPE.TPS_SETTINGS_SETTINGS, "NetworkMeasurementSettingsWorkflow" },
         { WORKFLOW_TYPE.NETWORK_MEASUREMENT_MAP, "NetworkMeasurementStatusMapWorkflow" },
         { WORKFLOW_TYPE.TASK_LOG, "TaskLogWorkflow" }, { WORKFLOW_TYPE.ICON_HELP, "IconHelpWorkflow" },
         { WORKFLOW_TYPE.SEARCH_TARGET, "SearchTargetWorkflow" }, { WORKFLOW_TYPE.TPS_LOCK_ON_TARGET, "SearchTargetWorkflow" },
         { WORKFLOW_TYPE.StationSetupWorkflow, "SearchTargetWorkflow" }, { WORKFLOW_TYPE.LeveledSetupWorkflow, "SearchTargetWorkflow" },
         { WORKFLOW_TYPE.CHANGE_TARGET, "ChangeTargetWorkflow" }, { WORKFLOW_TYPE.ChangeTarget, "ChangeTargetWorkflow" },
         { WORKFLOW_TYPE.TARGET_TYPE_CHANGE_WF, "ChangeTargetWorkflow" }, { WORKFLOW_TYPE.Targetcustom, "ChangeTargetWorkflow" },
         { WORKFLOW_TYPE.TS_CONNECT, "TSConnectWorkflow" }, { WORKFLOW_TYPE.TS_DISCONNECT, "TsDisconnectWorkflow" },
         { WORKFLOW_TYPE.TS_KNOWN_STATION_SETUP, "TSKnownStationSetupWorkflow" }, { WORKFLOW_TYPE.TS_RESECTION_SETUP, "TSResectionSetupWorkflow" },
         { WORKFLOW_TYPE.TS_NO_CONTROL_SETUP, "TSNoControlSetupWorkflow" }, { WORKFLOW_TYPE.ENSURE_ELEVATION, "EnsureElevationExistsWorkflow" },
         { WORKFLOW_TYPE.TS_TAKE_AVERAGING_SHOT, "TsTakeAveragingShotWorkflow" }, { WORKFLOW_TYPE.TS_AVERAGING_SHOT_RESULTS, "TsAvergingShotResultsWorkflow" },
         { WORKFLOW_TYPE.AVERAGING_MODE_SETTINGS, "AveragingModeSettingsWorkflow" }, { WORKFLOW_TYPE.DR_AVERAGING_MODE_SETTINGS, "DRAveragingModeSettingsWorkflow" },
         { WORKFLOW_TYPE.DR_TARGET_SETTINGS, "TsDrTargetSettingsWorkflow" }, { WORKFLOW_TYPE.TS_AIM, "TsAimWorkflow" },
         { WORKFLOW_TYPE.TRAVERSE_MEASUREMENT, "TraverseMeasurementWorkflow" }, { WORKFLOW_TYPE.SAVE_TRAVERSE_POINTS, "SaveTraversePointsWorkflow" },
         { WORKFLOW_TYPE.NETWORK_MEASUREMENT, "NetworkMeasurementWorkflow" }
      };

      /// <summary>The args class of each type; the others get a plain WorkflowArg.</summary>
      private static readonly Dictionary<WORKFLOW_TYPE, Type> s_args = new Dictionary<WORKFLOW_TYPE, Type>
      {
         { WORKFLOW_TYPE.TS_CONNECT, typeof(ConnectInstrumentArgs) }, { WORKFLOW_TYPE.ADD_POINT, typeof(ShotFlowArgs) }, { WORKFLOW_TYPE.WF_SETUP, typeof(TsSetupArgs) },
         { WORKFLOW_TYPE.StationSetupWorkflow, typeof(SearchTargetArgs) }, { WORKFLOW_TYPE.TS_KNOWN_STATION_SETUP, typeof(TsSetupArgs) },
         { WORKFLOW_TYPE.TS_RESECTION_SETUP, typeof(TsSetupArgs) }, { WORKFLOW_TYPE.TS_NO_CONTROL_SETUP, typeof(TsNoCtrlPtSetupArgs) },
         { WORKFLOW_TYPE.TS_SETUP_SETTINGS, typeof(TsSetupSettingsArgs) }, { WORKFLOW_TYPE.TSSETTINGS, typeof(TsSetupSettingsArgs) },
         { WORKFLOW_TYPE.TSSHOTFLOW, typeof(ShotFlowArgs) }, { WORKFLOW_TYPE.ACQ_SD_ONLY, typeof(AcqDistanceArgs) },
         { WORKFLOW_TYPE.CHANGE_TARGET, typeof(ChangeTargetArgs) }, { WORKFLOW_TYPE.ChangeTarget, typeof(ChangeTargetArgs) },
         { WORKFLOW_TYPE.TARGET_TYPE_CHANGE_WF, typeof(ChangeTargetArgs) }, { WORKFLOW_TYPE.Targetcustom, typeof(ChangeTargetArgs) },
         { WORKFLOW_TYPE.SEARCH_TARGET, typeof(SearchTargetArgs) }, { WORKFLOW_TYPE.ICON_HELP, typeof(IconHelpArgs) }, { WORKFLOW_TYPE.Test, typeof(IconHelpArgs) },
         { WORKFLOW_TYPE.SelectObjects, typeof(SelectObjectsWorkflowArgs) }, { WORKFLOW_TYPE.WF_SELECT_OBJECTS, typeof(SelectObjectsWorkflowArgs) },
         { WORKFLOW_TYPE.SHAPE_AND_POINT_SELECT, typeof(SelectObjectsWorkflowArgs) }, { WORKFLOW_TYPE.CAPTURESURVEYBENCHMARK, typeof(CaptureSurveyBenchmarkWorkflowArgs) },
         { WORKFLOW_TYPE.CAPTURESURVEYATSTATIONHI, typeof(CaptureSurveyAtStationHIWorkflowArgs) }, { WORKFLOW_TYPE.QUERYPOINTINFO, typeof(QueryPointInfoWorkflowArgs) },
         { WORKFLOW_TYPE.TRAVERSE_MEASUREMENT_SETTINGS, typeof(TraverseMeasurementSettingsArgs) },
         { WORKFLOW_TYPE.TS_TRAVERSE_MEASUREMENT_SETTINGS, typeof(TraverseMeasurementSettingsArgs) },
         { WORKFLOW_TYPE.TPS_SETTINGS_SETTINGS, typeof(NetworkMeasurementSettingsArgs) },
         { WORKFLOW_TYPE.AVERAGING_MODE_SETTINGS, typeof(AveragingModeSettingsArgs) }, { WORKFLOW_TYPE.DR_AVERAGING_MODE_SETTINGS, typeof(AveragingModeSettingsArgs) }
      };

      /// <summary>The main window's menu, in order.</summary>
      public static readonly WORKFLOW_TYPE[] MenuWorkflows =
      {
         WORKFLOW_TYPE.TS_CONNECT, WORKFLOW_TYPE.TS_DISCONNECT, WORKFLOW_TYPE.TS_KNOWN_STATION_SETUP, WORKFLOW_TYPE.TS_RESECTION_SETUP,
         WORKFLOW_TYPE.TS_NO_CONTROL_SETUP, WORKFLOW_TYPE.ENSURE_ELEVATION, WORKFLOW_TYPE.WF_SETUP, WORKFLOW_TYPE.TS_SETUP_SETTINGS,
         WORKFLOW_TYPE.TS_TAKE_AVERAGING_SHOT, WORKFLOW_TYPE.TS_AVERAGING_SHOT_RESULTS,
         WORKFLOW_TYPE.AVERAGING_MODE_SETTINGS, WORKFLOW_TYPE.DR_AVERAGING_MODE_SETTINGS, WORKFLOW_TYPE.DR_TARGET_SETTINGS, WORKFLOW_TYPE.TS_AIM,
         WORKFLOW_TYPE.WORKFLOW_TYPE_TS_MEASURE_SHOT, WORKFLOW_TYPE.WFTYPE_SERVO_TURN_TS_REP,
         WORKFLOW_TYPE.TRAVERSE_MEASUREMENT_SETTINGS, WORKFLOW_TYPE.TRAVERSE_MEASUREMENT, WORKFLOW_TYPE.TPS_SETTINGS_SETTINGS, WORKFLOW_TYPE.NETWORK_MEASUREMENT
      };

      public static WorkflowManager Instance
      {
         get { return s_instance; }
      }

      /// <summary>
      /// Each call builds a new args object and a new workflow; nothing is cached between calls.
      /// </summary>
      public IWorkflow CreateWorkflow(WORKFLOW_TYPE type)
      {
         string name;
         // Example: TSSETTINGS finds "TsSetupTolerancesWorkflow" here and TsSetupSettingsArgs
         // below.
         if (!s_workflows.TryGetValue(type, out name))
            throw new NotSupportedException("There is no workflow for " + type + " yet.");
         // The lookup scans every type of this assembly on each call and compares the simple name
         // only, so the first type of that name in any namespace is taken; a class in another
         // assembly is never found.
         Type workflowClass = Array.Find(typeof(WorkflowManager).Assembly.GetTypes(), t => t.Name == name);
         if (workflowClass == null)
            throw new NotSupportedException(name + " is not built.");
         Type argsClass;
         // For example, TS_DISCONNECT has no args entry and gets a WorkflowArg.
         if (!s_args.TryGetValue(type, out argsClass))
            argsClass = typeof(WorkflowArg);
         // The args class needs a public parameterless constructor, or Activator throws
         // MissingMethodException.
         IWorkflowArgs args = (IWorkflowArgs)Activator.CreateInstance(argsClass);
         // Every workflow gets the one shared TaskLogger, so all their sections go to the same log
         // file.
         args.SetData(LoggerDataSet.IGCTaskLogger_Manager, TaskLogger.Instance);
         args.SetData(WorkflowDataKeys.ReportFolderKey, Application.SCS900Application.DataFolder);
         // The workflow class needs a public constructor taking one argument the args object can
         // be passed to; otherwise Activator throws MissingMethodException.
         return (IWorkflow)Activator.CreateInstance(workflowClass, args);
      }

      /// <summary>
      /// Returns a fresh, stateless modifier on each call; it can set any Param, whichever class
      /// owns it.
      /// </summary>
      public WorkflowArgsQuickModifier CreateWorkflowArgsQuickModifier(Type argsClass)
      {
         return new WorkflowArgsQuickModifier();
      }
   }

   /// <summary>Sets params of an args class from outside a workflow.</summary>
   public class WorkflowArgsQuickModifier
   {
      public void SetValue(Param param, NLSmartString value)
      {
         // A null text stores null, which resets the param to its default and removes a persistent
         // entry from the settings file.
         param.Set(value == null ? null : value.ToString());
      }

      public void SetValue(Param param, string value)
      {
         // Text is stored as given, with no parse or check; a persistent param saves it at once,
         // rewriting the whole settings file.
         param.Set(value);
      }

      public void SetIntValue(Param param, int value)
      {
         param.Set(value);
      }

      public void SetDoubleValue(Param param, double value)
      {
         // The double is stored in round-trip form, so 0.1 reads back through DoubleValue as
         // exactly 0.1.
         param.Set(value);
      }

      public void SetBoolValue(Param param, bool value)
      {
         // Stored as "True" or "False"; BoolValue reads "True" back directly.
         param.Set(value);
      }
   }
}
