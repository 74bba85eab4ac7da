/*
 * Builds the panel tasks and workflows of a total station setup: picking a control point, typing
 * in a new one, naming the instrument point, and shots to a benchmark. Each task reads its fields
 * in OnValidateData, checks them, and stores them as parameters or workflow data. OnAction then
 * acts on what validation stored, so validation must succeed first. The shot workflows extend
 * TsTakeShotWorkflow: TsSetupShotWorkflow may run a nested point-selection workflow before the
 * shot, and the benchmark workflows turn the accepted shot into an elevation or an instrument
 * height.
 */
using System;
using Brimeto.Notelib;
using Brimeto.SCS900.Framework.Converter;
using Brimeto.SCS900.Framework.Data;
using Brimeto.SCS900.Framework.Position;
using Brimeto.SCS900.Framework.Workflow;
using Brimeto.SCS900.Framework.WorkflowArgs;
using Brimeto.SCS900.Resources;
using Brimeto.SCS900.UI;

namespace Brimeto.SCS900.Driver.Instrument
{
   /// <summary>Picks one control point (WDATA.SelectedPoint); with a height field it also takes the instrument height (TsSetupArgs.LastHI).</summary>
   internal class ControlPointTask : WorkflowPanelTask
   {
      private readonly NLSmartString m_name;
      private readonly bool m_withHeight;
      private IGCComboBoxControl m_points;
      private IGCEditableTextControl m_height;

      /// <summary>
      /// The name appears in the task title; withHeight adds the instrument height field and its
      /// check.
      /// </summary>
      public ControlPointTask(IWorkflowArgs args, NLSmartString name, bool withHeight)
         : base(args)
      {
         m_name = name;
         m_withHeight = withHeight;
      }

      public override NLSmartString TaskName
      {
         get { return SCS900Strings.Task_SelectXFormat(m_name); }
      }

      /// <summary>
      /// This is set only by a successful OnValidateData, so OnAction in derived tasks can read it.
      /// </summary>
      protected IGCPoint SelectedPoint
      {
         get { return GetData(WDATA.SelectedPoint) as IGCPoint; }
      }

      protected override bool OnCreatePanel(IGCExpandablePanel panel, IGCUIFactory UIFactory)
      {
         m_points = CreateComboBoxControl(SCS900Strings.Lbl_PointName);
         // Only the names go into the list; validation looks the point up again by name.
         foreach (IGCPoint point in InstrumentsInterface.TheInstruments.GetControlPoints())
            m_points.AddItem(point.Name);
         panel.AddControl(m_points);
         if (m_withHeight)
         {
            m_height = UIFactory.CreateEditableTextControl();
            m_height.LabelText = SCS900Strings.Lbl_InstrumentHeight;
            // The field is prefilled with the last instrument height and its unit.
            m_height.ValueText = TsSetupArgs.LastHI.ValueWithUnit;
            panel.AddControl(m_height);
         }
         return true;
      }

      protected override bool OnValidateData(out NLSmartString errorMsg)
      {
         // This message remains only when no entry is picked or no point has the picked name.
         errorMsg = SCS900Strings.Err_NotAValidValue;
         IGCPoint point = m_points.SelectedItem == null ? null : InstrumentsInterface.m_theShapeObjectDB.GetPointByName(m_points.SelectedItem.ToString());
         if (point == null)
            return false;
         if (m_withHeight)
         {
            try
            {
               // Text that cannot be read as a height throws and becomes the invalid-number
               // message; the selected point is then not stored.
               SetParamValue(TsSetupArgs.LastHI, m_height.ValueText);
            }
            catch (Exception)
            {
               errorMsg = SCS900Strings.Err_InvalidNumber;
               return false;
            }
         }
         SetData(WDATA.SelectedPoint, point);
         errorMsg = null;
         return true;
      }

      protected override bool OnAction()
      {
         return true;
      }
   }

   /// <summary>The known station: its control point and the instrument height start a backsight setup there.</summary>
   internal class KnownStationTask : ControlPointTask
   {
      public KnownStationTask(IWorkflowArgs args)
         : base(args, SCS900Strings.Lbl_InstrumentPt, true)
      {
      }

      protected override bool OnAction()
      {
         // The order here is that the instrument height is set first, then the setup helper is
         // reinitialized and only then given the station location, and station data are reset
         // before the new at-station record is set.
         InstrumentsInterface.TheInstruments.InstrumentHeight = TsSetupArgs.LastHI.DoubleValue;
         InstrumentsInterface.TheInstruments.InitializeTsSetupHeper(false);
         InstrumentsInterface.TheInstruments.GetTsSetupHelper().SetInstrumentLoc(SelectedPoint.Location);
         InstrumentsInterface.TheInstruments.ResetStationData();
         TSShotData shotData = new TSShotData();
         // The shot record carries only its UTC time stamp; no measurement is taken here.
         shotData.m_shotTimeInUTC = DateTime.UtcNow;
         InstrumentsInterface.TheInstruments.SetAtStationData(jobPointRecType.TS, jobPointSubType.On_Known_Pt_Setup, SelectedPoint.Name, SelectedPoint.Code,
            SelectedPoint.Location, new TsDeviceData(shotData));
         SetParamValue(TsSetupArgs.LastStationPt, NLSmartString.FromFixedText(SelectedPoint.Name));
         return true;
      }
   }

   /// <summary>WORKFLOW_TYPE.SelectPoint: gives back the picked control point under WDATA.SelectedPoint.</summary>
   public class TsSelectPointWorkflow : SingleTaskWorkflow
   {
      public TsSelectPointWorkflow(IWorkflowArgs args)
         : base(args, new ControlPointTask(args, SCS900Strings.Lbl_PointName, false))
      {
      }
   }

   /// <summary>The shot flow of a station setup (TSSHOTFLOW, ADD_POINT): outside the common flow it first
   /// picks the control point aimed at; the shot then follows as in TsTakeShotWorkflow.</summary>
   public class TsSetupShotWorkflow : TsTakeShotWorkflow
   {
      public TsSetupShotWorkflow(IWorkflowArgs args)
         : base(args)
      {
      }

      protected override bool OnInit()
      {
         // Selection runs only when one of these flags holds a boxed false; false.Equals(null) is
         // false, so absent data skips the selection.
         if (false.Equals(Args.GetData(ShotFlowArgs.IsCommonFlow)) || false.Equals(Args.GetData(StringDecoder.Decode("", 58562))))
         {
            IWorkflow select = WorkflowManager.Instance.CreateWorkflow(WORKFLOW_TYPE.SelectPoint);
            // If the nested selection is cancelled or fails, base OnInit is not called and the
            // shot workflow does not start.
            if (!ExecuteWorkflow(select))
               return false;
            Args.SetData(ShotFlowArgs.Point, select.Args.GetData(WDATA.SelectedPoint));
            // The picked point is also stored under a decoded key.
            Args.SetData(StringDecoder.Decode("", 57799), select.Args.GetData(WDATA.SelectedPoint));
         }
         return base.OnInit();
      }

      protected override bool OnWorkflowAccept()
      {
         // The shot data are copied under a decoded key before the base accept runs.
         Args.SetData(StringDecoder.Decode("", 61661), Args.GetData(ShotFlowArgs.ShotData));
         return base.OnWorkflowAccept();
      }
   }

   /// <summary>QUERYPOINTINFO: name, code and instrument height of the instrument point at LOCATION, saved as a control point.</summary>
   internal class QueryPointInfoTask : WorkflowPanelTask
   {
      private IGCEditableTextControl m_name, m_code, m_height;

      public QueryPointInfoTask(IWorkflowArgs args)
         : base(args)
      {
      }

      public override NLSmartString TaskName
      {
         get { return SCS900Strings.Lbl_InstrumentPt; }
      }

      protected override bool OnCreatePanel(IGCExpandablePanel panel, IGCUIFactory UIFactory)
      {
         m_name = UIFactory.CreateEditableTextControl();
         m_name.LabelText = SCS900Strings.Lbl_PointName;
         m_code = UIFactory.CreateEditableTextControl();
         m_code.LabelText = SCS900Strings.Lbl_PointCode;
         m_height = UIFactory.CreateEditableTextControl();
         m_height.LabelText = SCS900Strings.Lbl_InstrumentHeight;
         m_height.ValueText = TsSetupArgs.LastHI.ValueWithUnit;
         panel.AddControl(m_name);
         panel.AddControl(m_code);
         panel.AddControl(m_height);
         return true;
      }

      protected override bool OnValidateData(out NLSmartString errorMsg)
      {
         errorMsg = InstrumentsInterface.TheInstruments.InvalidNameMsg(SCS900Strings.Substring_Point);
         // An unusable or already taken name fails with the invalid-name message.
         if (!IsFreePointName(m_name.ValueText.ToString()))
            return false;
         try
         {
            SetParamValue(TsSetupArgs.LastHI, m_height.ValueText);
         }
         catch (Exception)
         {
            errorMsg = SCS900Strings.Err_InvalidNumber;
            return false;
         }
         // The name and code are saved only after the height parses, so a bad height leaves the
         // last station name and code unchanged.
         SetParamValue(TsSetupArgs.LastStationPt, m_name.ValueText);
         SetParamValue(TsSetupArgs.LastStationPtCode, m_code.ValueText);
         errorMsg = null;
         return true;
      }

      /// <summary>A valid name that no point has yet.</summary>
      internal static bool IsFreePointName(string name)
      {
         // This rejects names the instrument calls invalid as well as names already used by a
         // point.
         return InstrumentsInterface.TheInstruments.IsValidPointName(name, false) && InstrumentsInterface.m_theShapeObjectDB.GetPointByName(name) == null;
      }

      protected override bool OnAction()
      {
         NLLocation location = (NLLocation)GetData(QueryPointInfoWorkflowArgs.LOCATION);
         // The saved control point lies the instrument height below LOCATION: z 102.5 with height
         // 1.5 gives 101.0.
         location = new NLLocation(location.x, location.y, location.z - TsSetupArgs.LastHI.DoubleValue);
         // The name and code come from what OnValidateData stored; the result is false when the
         // point cannot be appended.
         return InstrumentsInterface.m_theShapeObjectDB.AppendControlPoint(location, TsSetupArgs.LastStationPt.StringValue, TsSetupArgs.LastStationPtCode.StringValue) != null;
      }
   }

   /// <summary>WF_ADD_GROUND_POINT: a new point typed in (name, code, northing, easting, elevation if known), saved as a control
   /// point and handed back as the picked point.</summary>
   internal class AddGroundPointTask : WorkflowPanelTask
   {
      private IGCEditableTextControl m_name, m_code, m_northing, m_easting, m_elevation;
      private NLLocation m_location;

      public AddGroundPointTask(IWorkflowArgs args)
         : base(args)
      {
      }

      public override NLSmartString TaskName
      {
         get { return SCS900Strings.Btn_AddPoint; }
      }

      protected override bool OnCreatePanel(IGCExpandablePanel panel, IGCUIFactory UIFactory)
      {
         m_name = Field(panel, UIFactory, SCS900Strings.Lbl_PointName);
         m_code = Field(panel, UIFactory, SCS900Strings.Lbl_PointCode);
         m_northing = Field(panel, UIFactory, SCS900Strings.Lbl_Northing);
         m_easting = Field(panel, UIFactory, SCS900Strings.Lbl_Easting);
         m_elevation = Field(panel, UIFactory, SCS900Strings.Lbl_Elevation);
         return true;
      }

      private static IGCEditableTextControl Field(IGCExpandablePanel panel, IGCUIFactory UIFactory, NLSmartString label)
      {
         IGCEditableTextControl field = UIFactory.CreateEditableTextControl();
         field.LabelText = label;
         panel.AddControl(field);
         return field;
      }

      protected override bool OnValidateData(out NLSmartString errorMsg)
      {
         errorMsg = InstrumentsInterface.TheInstruments.InvalidNameMsg(SCS900Strings.Substring_Point);
         if (!QueryPointInfoTask.IsFreePointName(m_name.ValueText.ToString()))
            return false;
         try
         {
            // Any unreadable number throws and ends in the invalid-number message, and m_location
            // then keeps its earlier value.
            double northing = Formatters.Instance.GetDoubleFormatter(DoubleFormatTypes.NorthingDisplay).FromString(m_northing.ValueText.ToString());
            double easting = Formatters.Instance.GetDoubleFormatter(DoubleFormatTypes.EastingDisplay).FromString(m_easting.ValueText.ToString());
            // x takes the easting and y the northing; an empty elevation gives a 2D point whose z
            // stays missing.
            m_location = m_elevation.ValueText.IsEmpty() ? new NLLocation(easting, northing)
               : new NLLocation(easting, northing, Formatters.Instance.GetDoubleFormatter(DoubleFormatTypes.ElevationDisplay).FromString(m_elevation.ValueText.ToString()));
         }
         catch (Exception)
         {
            errorMsg = SCS900Strings.Err_InvalidNumber;
            return false;
         }
         errorMsg = null;
         return true;
      }

      protected override bool OnAction()
      {
         // This uses m_location from the last successful validation.
         IGCPoint point = InstrumentsInterface.m_theShapeObjectDB.AppendControlPoint(m_location, m_name.ValueText.ToString(), m_code.ValueText.ToString());
         if (point == null)
         {
            ShowErrorMessage(SCS900Strings.Err_FailedToCreatePt);
            return false;
         }
         // The new point is handed back under a decoded key.
         SetData(StringDecoder.Decode("", 58503), point);
         return true;
      }
   }

   /// <summary>
   /// Runs AddGroundPointTask as a workflow with a single task.
   /// </summary>
   public class AddGroundPointWorkflow : SingleTaskWorkflow
   {
      public AddGroundPointWorkflow(IWorkflowArgs args)
         : base(args, new AddGroundPointTask(args))
      {
      }
   }

   public class TsQueryPointInfoWorkflow : SingleTaskWorkflow
   {
      public TsQueryPointInfoWorkflow(IWorkflowArgs args)
         : base(args, new QueryPointInfoTask(args))
      {
      }
   }
}

namespace Brimeto.SCS900.Driver.Instrument
{
   /// <summary>MEASURE_POINT, CAPTURESURVEYBENCHMARK, CAPTURESURVEYATSTATIONHI, TS_SCALE_FACTOR: a shot to a picked benchmark
   /// gives the elevation of the instrument point (less the instrument height set) under the key each caller reads.</summary>
   public class TsMeasureBenchmarkWorkflow : TsSetupShotWorkflow
   {
      public TsMeasureBenchmarkWorkflow(IWorkflowArgs args)
         : base(args)
      {
         // IsCommonFlow set to false forces the point selection in TsSetupShotWorkflow.OnInit, so
         // every benchmark shot starts with a picked point.
         Args.SetData(ShotFlowArgs.IsCommonFlow, false);
      }

      protected override bool OnWorkflowAccept()
      {
         IGCPoint benchmark = (IGCPoint)Args.GetData(ShotFlowArgs.Point);
         TSShotData shot = (TSShotData)Args.GetData(ShotFlowArgs.ShotData);
         // The shot's vertical distance and the benchmark's elevation are both required; if either
         // is missing, an error is shown and false is returned.
         if (shot == null || shot.m_dVerticalDistance == NLConstants.NL_MISSING_DOUBLE || !benchmark.Location.IsVerticalValid())
         {
            ShowErrorMessage(SCS900Strings.Err_FailedToTakeMeasurement);
            return false;
         }
         InstrumentsInterface instruments = InstrumentsInterface.TheInstruments;
         // For example, benchmark z 100.0, HR 1.5, vertical distance -2.0 and instrument height
         // 1.6 give 100.0 + 1.5 + 2.0 - 1.6 = 101.9.
         double elevation = benchmark.Location.z + instruments.HR - shot.m_dVerticalDistance - instruments.InstrumentHeight;
         // The same value is written under each key that a calling workflow reads.
         Args.SetData(TSWorkflowDefDescriptions.DOUBLE_RESULT_DESCRIPTION, elevation);
         Args.SetData(CaptureSurveyBenchmarkWorkflowArgs.MEASURED_ELEV, elevation);
         Args.SetData(CaptureSurveyAtStationHIWorkflowArgs.HEIGHT, elevation);
         Args.SetData(SCS900Strings.Cmd_Ts_SetScaleFactor, elevation);
         // Stores the instrument height that the elevation was reduced by.
         TsSetupArgs.MeasureBenchmarkHI.Set(instruments.InstrumentHeight);
         // The base accept runs last, after the results are stored.
         return base.OnWorkflowAccept();
      }
   }

   /// <summary>TS_SETUP_MEASUREBH: the same benchmark shot the other way round gives the instrument height over the station
   /// elevation of the no-control setup (TsSetupArgs.LastHI).</summary>
   public class TsMeasureBenchmarkHeightWorkflow : TsMeasureBenchmarkWorkflow
   {
      public TsMeasureBenchmarkHeightWorkflow(IWorkflowArgs args)
         : base(args)
      {
      }

      protected override bool OnWorkflowAccept()
      {
         // The base call stores the elevation under MEASURED_ELEV; if it fails, nothing is changed
         // here.
         if (!base.OnWorkflowAccept())
            return false;
         double pointElevation = (double)Args.GetData(CaptureSurveyBenchmarkWorkflowArgs.MEASURED_ELEV);
         // Adding the instrument height back undoes its subtraction: 101.9 plus height 1.6 gives
         // 103.5, and a station elevation of 101.0 then gives a height of 2.5.
         TsSetupArgs.LastHI.Set(pointElevation + InstrumentsInterface.TheInstruments.InstrumentHeight - TsNoCtrlPtSetupArgs.LastStationElev.DoubleValue);
         return true;
      }
   }
}
