/*
 * Declares the settings each workflow keeps between runs as static Param fields, grouped by
 * workflow in classes derived from WorkflowArg. Each class's static constructor passes its type to
 * Param.Register. The language runs the static field initializers before that constructor's body,
 * so every Param already exists when its class is registered. Angle() and Distance() create params
 * tagged with the angle or distance double format and an optional default, while new Param(x)
 * gives an untyped param with default x. A few classes add instance properties, read-only
 * accessors that cast a stored integer to an enum, or helpers that read several params at once.
 */
using System;
using Brimeto.Notelib;
using Brimeto.SCS900.Driver.Instrument;
using Brimeto.SCS900.Framework.Position;
using Brimeto.SCS900.Framework.Workflow;

namespace Brimeto.SCS900.Framework.WorkflowArgs
{
   /// <summary>The instrument connection chosen last (brand, model, connection, radio, Bluetooth) and the instrument's modes.</summary>
   public class ConnectInstrumentArgs : WorkflowArg
   {
      /// <summary>
      /// Runs once, before the first use of any static member or the first instance of the class,
      /// so a class whose members are never touched is never registered.
      /// </summary>
      static ConnectInstrumentArgs() { Param.Register(typeof(ConnectInstrumentArgs)); }
      public static readonly Param LastInstrumentModel = new Param(), LastConnectionTypeParam = new Param();
      public static readonly Param LastRadioChannel = new Param(), LastRadioChannelSet = new Param(), LastNetworkID = new Param(), LastNetworkIDSet = new Param();
      public static readonly Param LastBtDeviceName = new Param(), LastBtDeviceNameSet = new Param(), LastBtDeviceAddress = new Param(), LastBtDevicePin = new Param();
      /// <summary>
      /// HAAdjust is the only param in this class created with the angle format; the connection and
      /// mode params carry no format and no default.
      /// </summary>
      public static readonly Param HasLastConnectInfo = new Param(), HAAdjust = Angle(), TracklightState = new Param();
      public static readonly Param DrSingleShotEdmMode = new Param(), StandingShotEdmMode = new Param(), VehicleShotEdmMode = new Param(), WalkingShotEdmMode = new Param();

      /// <summary>
      /// Read-only view of LastConnectionTypeParam: the stored integer is cast to the enum without
      /// a check, so a number that names no member comes back as that bare number.
      /// </summary>
      public static TSConnectionTypes LastConnectionType
      {
         get { return (TSConnectionTypes)LastConnectionTypeParam.IntValue; }
      }

      /// <summary>The brand chosen in this connection (taken from the last model when the workflow starts).</summary>
      public NLSmartString LastInstrumentBrand { get; set; }
   }

   public class ConnectGPSArgs : WorkflowArg
   {
      static ConnectGPSArgs() { Param.Register(typeof(ConnectGPSArgs)); }
      public static readonly Param LastConnectionGps = new Param();
   }

   /// <summary>The station setup: last station and reference, heights, DR target settings.</summary>
   public class TsSetupArgs : WorkflowArg
   {
      /// <summary>
      /// A key for the instance data read through GetData and SetData, not a static param, so its
      /// value belongs to one args object.
      /// </summary>
      public const string IsTsSetup = "IsTsSetup";
      static TsSetupArgs() { Param.Register(typeof(TsSetupArgs)); }
      /// <summary>
      /// Each new instance stores false under the continuous-updates flag's key text, so GetData on
      /// that key returns false rather than null until a workflow changes it.
      /// </summary>
      public TsSetupArgs() { SetData(Driver.Instrument.TSBaseWorkflow.g_ContinuousUpdatesAvailableFlag, false); }
      public static readonly Param LastSetupMethod = new Param(), LastSetupComputingStrategy = new Param(), LastSetupSiteName = new Param(), LastSetupTsSerialNumber = new Param();
      public static readonly Param LastStationPt = new Param(), LastStationPtCode = new Param(), LastRefPt = new Param();
      /// <summary>
      /// Station and reference coordinates are distance-formatted params with no default value.
      /// </summary>
      public static readonly Param LastStationN = Distance(), LastStationE = Distance(), LastStationZ = Distance();
      public static readonly Param LastReferenceN = Distance(), LastReferenceE = Distance(), LastReferenceZ = Distance();
      public static readonly Param LastHI = Distance(), LastHR = Distance(), MeasureBenchmarkHI = Distance(), LastAveragingModeHt = Distance();
      public static readonly Param LastDrMinDist = Distance(), LastDrMaxDist = Distance(), LastDrStdDev = Distance(), LastDrOffset = Distance();
      public static readonly Param LastDRTargetHt = Distance(), LastDRAveragingOffset = Distance();
      /// <summary>
      /// These three carry no format and no default.
      /// </summary>
      public static readonly Param SetElevationBenchmark = new Param(), UseWeakSignal = new Param(), TraverseStationSetupRecordIndex = new Param();
   }

   public class TsSetupSettingsArgs : WorkflowArg
   {
      static TsSetupSettingsArgs() { Param.Register(typeof(TsSetupSettingsArgs)); }
      /// <summary>
      /// Both distance tolerances default to 0.04 and the angle tolerance has a preset default of
      /// its own; LastToleranceSettingReady has none.
      /// </summary>
      public static readonly Param LastSetupAngleTol = Angle(2.42406840554768E-05), LastSetupHTol = Distance(0.04), LastSetupVTol = Distance(0.04), LastToleranceSettingReady = new Param();
   }

   public class TsNoCtrlPtSetupArgs : WorkflowArg
   {
      static TsNoCtrlPtSetupArgs() { Param.Register(typeof(TsNoCtrlPtSetupArgs)); }
      public static readonly Param LastStationName = new Param(), LastStationCode = new Param(), SaveLocationAsControlPt = new Param();
      public static readonly Param LastStationNorthing = Distance(), LastStationEasting = Distance(), LastStationElev = Distance(), LastInstrumentHeight = Distance();
   }

   /// <summary>The open work order's settings. Northing is shown first (CoordinateOrder 1).</summary>
   public class OpenWOWorkflowArgs : WorkflowArg
   {
      static OpenWOWorkflowArgs() { Param.Register(typeof(OpenWOWorkflowArgs)); }
      /// <summary>
      /// Only CoordinateOrder has a default; the other display settings and the site and work order
      /// selections start without one.
      /// </summary>
      public static readonly Param CoordinateOrder = new Param(1), AzimuthFormat = new Param(), GridCoord = new Param(), AngleUnit = new Param(), SurveyUnit = new Param();
      public static readonly Param SelectedSite = new Param(), SelectedWorkOrder = new Param();
   }

   public class AtmosphericCorrectionsArgs : WorkflowArg
   {
      static AtmosphericCorrectionsArgs() { Param.Register(typeof(AtmosphericCorrectionsArgs)); }
      /// <summary>
      /// ScaleFactor defaults to 1.0; the correction switches and EarthRadius start without a
      /// default.
      /// </summary>
      public static readonly Param ApplyCnRCorrection = new Param(), ApplyMSLCorrection = new Param(), ApplyScaleFactor = new Param(), ScaleFactor = new Param(1.0), EarthRadius = new Param();
      public static readonly Param LastCalculatedPPM = new Param(), LastCustomPPM = new Param(), LastIsCustomPPM = new Param(), LastPressure = new Param(), LastTemperature = new Param();
      public static readonly Param RawDataOutputEnabled = new Param(), RawDataOutputComPort = new Param(), RawDataOutputBaudRate = new Param(), RawDataOutputFormat = new Param(), RawDataOutputMode = new Param();
      public static readonly Param ReticlePercentage = new Param();
   }

   public class AveragingModeSettingsArgs : WorkflowArg
   {
      static AveragingModeSettingsArgs() { Param.Register(typeof(AveragingModeSettingsArgs)); }
      /// <summary>
      /// Both normal and DR averaging start at one measurement set.
      /// </summary>
      public static readonly Param AveragingModeMeasurementSets = new Param(1), AveragingModeUseAutolock = new Param(), DRAveragingModeMeasurementSets = new Param(1);
      public static readonly Param AveragingModeAngleTolerance = Angle(), AveragingModeDistanceTolerance = Distance(), CTCT_AveragingModeAngleTolerance = Angle();
      /// <summary>
      /// Built directly with the ANGLE_DECIMAL_1 format instead of through Angle(), so it is
      /// formatted unlike the other angle tolerances in this class.
      /// </summary>
      public static readonly Param DRAveragingModeAngleTolerance = new Param(null, Converter.DoubleFormatTypes.ANGLE_DECIMAL_1), DRAveragingModeDistanceTolerance = Distance();
      /// <summary>
      /// Results of an averaging run: averaged angles and distance with their standard deviations,
      /// each formatted as an angle or a distance to match.
      /// </summary>
      public static readonly Param AveragedHA = Angle(), AveragedVA = Angle(), AveragedSD = Distance(), StdDevHA = Angle(), StdDevVA = Angle(), StdDevSD = Distance();
      public static readonly Param HorzError = Angle(), VertError = Angle(), InTolerance = new Param();
      /// <summary>
      /// Manual readings kept in two sets suffixed F1 and F2, separate from the single set in
      /// ShotDataArgs.
      /// </summary>
      public static readonly Param LastManualHAF1 = Angle(), LastManualVAF1 = Angle(), LastManualSDF1 = Distance(), LastManualHAF2 = Angle(), LastManualVAF2 = Angle(), LastManualSDF2 = Distance();
   }

   public class ShotDataArgs : WorkflowArg
   {
      static ShotDataArgs() { Param.Register(typeof(ShotDataArgs)); }
      public static readonly Param LastManualHA = Angle(), LastManualVA = Angle(), LastManualSD = Distance();
   }

   /// <summary>The target in use. The args of the change-target workflow.</summary>
   public class ChangeTargetArgs : WorkflowArg
   {
      static ChangeTargetArgs() { Param.Register(typeof(ChangeTargetArgs)); }
      public static readonly Param ChangeTargetType = new Param(), ChangeTargetConstant = new Param(), ChangeTargetPrismID = new Param(), ChangeTargetPrismMode = new Param();
      public static readonly Param ChangeTargetUseTiltable = new Param(), ChangeTargetXML = new Param(), CustomTargetName = new Param();

      /// <summary>
      /// Per instance, unlike the static params, and true unless a caller turns it off.
      /// </summary>
      public bool AllowCancel { get; set; } = true;

      /// <summary>
      /// Casts the stored integer to PrismTypes without a check, as LastConnectionType does.
      /// </summary>
      public static PrismTypes GetChangeTargetType
      {
         get { return (PrismTypes)ChangeTargetType.IntValue; }
      }

      /// <summary>The constant (mm) of the custom target of that name.</summary>
      public static double GetCustomTargetConstant(string name)
      {
         // Returns the stored constant only for the exact name stored with it, compared
         // case-sensitively: with "Mini" stored at 17.5, "Mini" gives 17.5 and "mini" gives 0.0.
         return name == CustomTargetName.StringValue ? ChangeTargetConstant.DoubleValue : 0.0;
      }

      /// <summary>
      /// Reads the seven target params at the moment of the call into one new TargetArgsInfo.
      /// </summary>
      public static TargetArgsInfo GetTargetArgsInfo()
      {
         return new TargetArgsInfo
         {
            CustomTargetName = CustomTargetName.StringValue, ChangeTargetType = ChangeTargetType.IntValue, ChangeTargetConstant = ChangeTargetConstant.DoubleValue,
            ChangeTargetXML = ChangeTargetXML.StringValue, ChangeTargetPrismID = ChangeTargetPrismID.IntValue, ChangeTargetPrismMode = ChangeTargetPrismMode.IntValue,
            ChangeTargetUseTiltable = ChangeTargetUseTiltable.BoolValue
         };
      }
   }

   public class TraverseAdjustmentSettingsArgs : WorkflowArg
   {
      static TraverseAdjustmentSettingsArgs() { Param.Register(typeof(TraverseAdjustmentSettingsArgs)); }
      /// <summary>
      /// AdjustmentMethod starts at 1 and both distributions at 0; the two precisions are IntParams
      /// with no default given.
      /// </summary>
      public static readonly Param AdjustmentMethod = new Param(1), AngularDistribution = new Param(0), ElevationDistribution = new Param(0);
      public static readonly IntParam HorizontalPrecision = new IntParam(), VerticalPrecision = new IntParam();
   }

   /// <summary>
   /// Has the same fields as NetworkMeasurementSettingsArgs, but as statics of a separate class, so
   /// traverse and network settings are stored apart.
   /// </summary>
   public class TraverseMeasurementSettingsArgs : WorkflowArg
   {
      static TraverseMeasurementSettingsArgs() { Param.Register(typeof(TraverseMeasurementSettingsArgs)); }
      public static readonly Param AreSettingsDefined = new Param(), FaceOrder = new Param(0), RoundOrder = new Param(0);
      /// <summary>
      /// One round by default; face and round order start at 0.
      /// </summary>
      public static readonly IntParam NumberOfRounds = new IntParam(1);
      public static readonly Param StdDevAngleTol = Angle(), StdDevDistanceTol = Distance();
   }

   public class NetworkMeasurementSettingsArgs : WorkflowArg
   {
      static NetworkMeasurementSettingsArgs() { Param.Register(typeof(NetworkMeasurementSettingsArgs)); }
      public static readonly Param AreSettingsDefined = new Param(), FaceOrder = new Param(0), RoundOrder = new Param(0);
      public static readonly IntParam NumberOfRounds = new IntParam(1);
      public static readonly Param StdDevAngleTol = Angle(), StdDevDistanceTol = Distance();
   }

   public class MachineControlArgs : WorkflowArg
   {
      static MachineControlArgs() { Param.Register(typeof(MachineControlArgs)); }
      /// <summary>
      /// IsOEM has no format; the four limits LeftHA, RightHA, TopVA and BottmVA are
      /// angle-formatted.
      /// </summary>
      public static readonly Param IsOEM = new Param(), LeftHA = Angle(), RightHA = Angle(), TopVA = Angle(), BottmVA = Angle();
   }

   public class TsScanArgs : WorkflowArg
   {
      static TsScanArgs() { Param.Register(typeof(TsScanArgs)); }
      /// <summary>
      /// Only the two distances carry a format; ScanTimeOut has none.
      /// </summary>
      public static readonly Param ScanMinDistance = Distance(), ScanMaxDistance = Distance(), ScanTimeOut = new Param();
   }

   public class MovingMeasurementSettingArgs : WorkflowArg
   {
      static MovingMeasurementSettingArgs() { Param.Register(typeof(MovingMeasurementSettingArgs)); }
      /// <summary>
      /// Both are distance-formatted with no default.
      /// </summary>
      public static readonly Param Density = Distance(), ElevationChange = Distance();
   }
}
