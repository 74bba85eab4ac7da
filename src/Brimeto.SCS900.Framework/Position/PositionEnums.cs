/*
 * Declares the enums that name prisms, EDM modes, measure modes, instrument capabilities,
 * connection interfaces and setup point roles. Each enum lists its plain members first, numbered
 * from zero in order, then a block of aliases that each take the value of an earlier member. Every
 * spelling a caller uses therefore compares equal to the member it stands for. Because an alias
 * shares its value, Enum.ToString on such a value may return either name, and a switch can carry a
 * case for only one spelling of it.
 */
namespace Brimeto.SCS900.Framework.Position
{
   // Names the callers use for the same value stand as aliases of one member.
   public enum PrismTypes
   {
      /// <summary>
      /// None comes first, so it is zero and is the default of any unset PrismTypes field, such as
      /// ePrismType in a new JOB_TS_SETUP_POINT_TARGET_INFO.
      /// </summary>
      None, AD360, AMPrism, AMTarget, Acrylic, ActiveTarget, ActiveTrack360,
      BacksightPrism, Brimeto360, Brimeto360WithID, CD01, CD02, CD03, CD04, CD05, CD06, CP01, CP02, CP03, CP04,
      CP05, CP06, CP07, Custom, Custom3D, CustomOffset, CustomTarget, FourInch360MiniPrism, GPR1,
      GenericPrism, GenericSensor, Leica360, LeicaCircular, LeicaHDS, LeicaMini, LeicaMini360, LeicaMiniZero,
      LeicaReflTape, Lighthouse, MDT, MPR1, MT900, MULTITRACK, MachineTarget, MastMeasureupTool, MeasureupTool,
      MiniPrism, MultiTrack360Target, NR1Prism, NR2Prism, NormalPrism, Orion, PPR1, PR1, PRISM_THOMMEN, PRISM_TIP,
      PRISM_TYPE_AUTODETECT, PaddlePrism, PrecisionPrism, Prism360, Prism360RedDot, Prism360Slim,
      PrismZeroConstant, RMLMRod, RMT602, RMT604_606, RMTSLR, RMTSMC, Reflector,
      ReflectorLow_FourInch, Reflectorless, Rmt360Prism, RmtMiniPrism, RmtTarget, RmtTargetHighPower, RoundPrism,
      RoundSlide, SCA2002, ServoPrism, TraversePrism, UserDefined, VerticalElevationRod,
      /// <summary>
      /// Aliases must stay after every plain member. A member written without a value after an
      /// alias gets that alias plus one, so a new name added after AP_360Prism = Prism360 would
      /// take Prism360RedDot's value.
      /// </summary>
      Unknown = None, NLNR_UNKNOWN_PRISM = None, PrismTypeUnknown = None, AP_None = None,
      CustomPrism = Custom, PrismTypeCustom = Custom, NLNR_CUSTOM = Custom, NLNR_REFLECTORLESS_MODE = Reflectorless,
      BACKSIGHT = BacksightPrism, PrismTypeUser = UserDefined, PrismTypeActiveTarget = ActiveTarget, AP_360Prism = Prism360
   }

   public enum EDMMODE
   {
      /// <summary>
      /// None is zero, Standard one and Tracking two; STANDARD and EDMMODE_STANDARD are also one,
      /// and TRACKING and EDMMODE_TRACKING are two.
      /// </summary>
      None, Standard, Tracking, Precise, SCAN, LIGHTHOUSE,
      STANDARD = Standard, EDMMODE_STANDARD = Standard, TRACKING = Tracking, EDMMODE_TRACKING = Tracking
   }

   public enum MEASUREMODE
   {
      NONE, ANGLES, ATRMODE, Auto, DR, DRSS, DR_TRACK, EDM, LOCK, MEASURED,
      MODELING, MOVING, MULTIPLE_DIRECT_REFLEX, NON_PRISM, OBSERVATION, PLND,
      SSAVG, TACHY, TRACK, TRACKAVG, TRACK_C, TRACK_DR, TRACK_F, TRACK_FC,
      TRACK_UF, TRACK_UFC, TWO_FACE, VD, WALKING,
      /// <summary>
      /// Several aliases share one value. KNOWN_POSITION, MM_TripleShot, DIRECT_REFLEX, DR_STANDARD
      /// and IM_DR_STANDARD_MEASURE all equal DR, and Standard, STDMODE and IM_STANDARD_MEASURE
      /// equal TACHY, so a test against any one of them matches all of them.
      /// </summary>
      Standard = TACHY, STDMODE = TACHY, IM_STANDARD_MEASURE = TACHY, Angle = ANGLES,
      DIRECT_REFLEX = DR, DR_STANDARD = DR, IM_DR_STANDARD_MEASURE = DR, DR_TRACKING = DR_TRACK,
      KNOWN_POSITION = DR, MM_TripleShot = DR, PRISM_KPOS_APX = DR_TRACK, MM_Continuous = DR_TRACK,
      DistOffset = DRSS, IM_DR_OFFSET_MEASURE = DRSS
   }

   // Each connection answers the capabilities in its own switch; a caller's other name for the
   // same capability is an alias of the member the connections answer.
   public enum InstrumentCapabilities
   {
      /// <summary>
      /// AGC_MIN_RANGE is first and so is zero; a default InstrumentCapabilities value therefore
      /// reads as AGC_MIN_RANGE, since no member means "none".
      /// </summary>
      AGC_MIN_RANGE, ATS, AccurateDTMFileUpload, AccurateDTMProgressTracking, AdjustsForPrismConstants,
      AngleRepeatability, AsyncAutoLock, AtrMode, AtrPowerSearch, AutoDetection, AutoFocus, AutoLock, AutoRotation,
      BTRadio, BackgroundAccuracyMeasurementGeneric, CAP_ENHANCED_SURVEY, CAP_SHOT_CONTROL,
      CanBeRemoteControlled, CanDoDRLongRange, CanDoDirectReflex, CanDoLeveling,
      CanDoPrecisionTrackingMeasurements, CanDoPrismLongRange, CanDoRemoteTargetIdentification, CanDoServo,
      CanDoTrackligthsLock, CanDoWeakSignalMode, CanHaveKnobModes, CanJoystick, CanSearchFastAndSlow,
      CanSearchForPassiveTargets, CanSendLowBatteryWarnings, CanSendStakeoutData, CanSetDRRange, CanSetDRStdDev,
      CanSetSignalVolume, CanStoreStationInfo, CanSupportCanSupportIllumination,
      CanSupportFiberOpticLaser, CanSupportInfraredLaser, CanSupportLockIllumination, CanSupportRedLaser,
      CanSupportSearchIllumination, CanTakeTrackingMeasurements, CheckAccuracyGeneric, CommStars,
      Compensator, ControlBothHorzVert, CreepAndLeapGeneric, DR_CUSTOM_STD,
      Disable_S_Series_Only_Interface, DualAxisCompensator, EDMTouchProbeModels, EDM_DIST_RANGE_TEST,
      ENHANCED_SCANNING, EdmDistanceReadoutToHi, ElectronicBubble, EmitReticleBrightness, EmulateLevelingData,
      EstimatedDTMUploadTimeAvailable, Face2DisplayRemoved, GB1000_NOT_SUPPORTED, GenericTiltCompensator,
      GetInstrumentCalendar, Has16Targets, HasClass3LaserOrHigher, HasPressureSensor, HasServiceWarning,
      HasTrackerLimited, HasTracklight, HilmanAnchorDevice, IC_CONFIGURABLEDRSETTINGS, IC_SELFADJDRSETTINGS,
      IndicateAsyncMeasureTimeOnQuickMode, Indirect_PPM_Calculation, InstrumentTilt,
      InvisibleLaser, IsBatteryLimited, IsBuildingInstrument, IsConstructionInstrument, IsDRStandard,
      IsDRTrackingAndMeasuringWithLaser, IsFelix, IsFelixMC, IsFelixMCOEM, IsLighthouse, IsOrionOrPOS, IsSomeATS,
      IsSurveyInstrument, LEICA_3DOT99_ONLY, LaserPlummet, LaserPlummetBrightnessDetection, MPRFW390ONLY,
      MT900Interference, MT900ShowingDate, MachineControl, MachineControlMode, MeasureModeDrWithTracking,
      MotionLessCapable, NO_NR1_SUPPORT, NoEncoder, OEM, OperateWhenVerticalIsMinus90Deg, PinPointSTS,
      PositioningMode, RDM, RadioNetworkList, RestrictedMaxDistance, RobotHasIntegratedRadio,
      SCAN_3DOT99_NR1, SETTING_PRISM_CONSTANT, SSeries, SVCS2, SVCSX, SearchCanBeStopped,
      SearchDistanceGeneric, Sequencing_AutolockOperationsAreQueued, Sequencing_MeasureNavTargets,
      Sequencing_MeasureRadioTargets, Sequencing_PL7, Sequencing_Rapid, Sequencing_SingleAutolockOneApiCall,
      Sequencing_SlewHzWhileDr, Sequencing_Timed, Supports10HzMode, Supports20HzMode, SupportsCustomPPM,
      SupportsLaserPlummet, SupportsLighthouseSemiActiveMode, SupportsMonitoring, SupportsPointScan,
      SupportsSplitTargets, SupportsStartupMode, TargetSearch, TiltSensorTemp, TrackLight,
      TrackLightBeam, TrackLightFull, Tracker, TsSerialNumber, TsUserCommand, UhfRadio,
      ValidateBatteryPercentageGeneric, VisibleLaser, WEAK_BEAM, WarmupPeriodGeneric,
      WifiRadio, syICClk, syICDTR, syICGeneric, syICInfoAPI, syICScratchpad,
      /// <summary>
      /// A connection's switch that answers CanDoServo also answers Servo, SERVO and
      /// CanSupportServo, because all four are one value; listing two of them as cases is a compile
      /// error.
      /// </summary>
      Servo = CanDoServo, SERVO = CanDoServo, CanSupportServo = CanDoServo,
      DR = CanDoDirectReflex, DIRECT_REFLEX = CanDoDirectReflex, TRACKING = CanTakeTrackingMeasurements,
      WeakSignalMode = CanDoWeakSignalMode, WEAK_SIGNAL = CanDoWeakSignalMode, IC_WEAKSIGNAL = CanDoWeakSignalMode,
      DR_DISTANCE_RANGE = CanSetDRRange, DR_STD_DEV = CanSetDRStdDev, BLUETOOTH = BTRadio, INTERNAL_RADIO = UhfRadio,
      CanSupportAutomaticTargetTracking = Tracker, REMOTE_SETTINGS = CanStoreStationInfo
   }

   public enum ConnectionInterfaces
   {
      /// <summary>
      /// Emulation is zero and Null is its alias, so a default ConnectionInterfaces is Emulation;
      /// USB, Radio and Wlan are the same values as Usb, RemoteControl and WiFi.
      /// </summary>
      Emulation, Serial, Usb, RemoteControl, Bluetooth, WiFi, Manual, IPPP, InstrumentCAN,
      Null = Emulation, USB = Usb, Radio = RemoteControl, Wlan = WiFi
   }

   // A setup point is the station (instrument point), the backsight (a control point measured from the station) or a foresight (a new point).
   public enum TSSetupPointType
   {
      /// <summary>
      /// Station is zero, BackSight one and Foresight two. Backsight and BackSight differ only in
      /// case but are the same value. TSSPT_InstrumentData and TSSetupPointTypeControl count as
      /// BackSight and TSSPT_SmartData as Foresight, whatever their names suggest.
      /// </summary>
      Station, BackSight, Foresight,
      STATION = Station, Known = Station, PriorRef = Station, InstrumentPoint = Station,
      TSSetupPointTypeInstrumentSetup = Station, TSSPT_ConfiguredPrism = Station,
      Backsight = BackSight, BACKSIGHT = BackSight, TS_BACKSIGHT = BackSight, TSSetupPointTypeBacksight = BackSight,
      TSSPT_InstrumentData = BackSight, TSSetupPointTypeControl = BackSight,
      Point = Foresight, FORESIGHT = Foresight, TS_FORESIGHT = Foresight, TSSPT_SmartData = Foresight
   }
}
