// Stand-in for InstrumentAPIWrapper, the total station's native driver API: it simulates one instrument.
// Scene: the file named by the environment variable SCS900_SCENE, else scene.csv beside the exe; lines
// "name,northing,easting,elevation". The line named STATION (else the first line) is the instrument's true
// position, with an optional 5th value, the instrument height; the other lines are the targets.
// Angles are radians: HA = alidade azimuth - HA adjust (circle orientation), VA = zenith angle (> PI in face 2).
// A shot measures the target nearest the line of sight after a turn, else the next target in scene order.
// Rewriting the scene file while connected moves the instrument: the next shot reads the new scene.
// As the device does, it posts the window registered for data-changed notifications the item that changed.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using System.Windows.Forms;

namespace Brimeto.SCS900.Driver.Instrument
{
   public static class InstrumentAPIWrapper
   {
      public enum TS_NIKON_MODEL { NM_UNKNOWN, NM_M_SERIES, NM_DTM_400_600, NM_NPR_302, NM_NPL_300_600, NM_TS215, NM_SPECTRA_TS415, NM_SPECTRA_TS515, NM_TS6xx, NM_SPECTRA_FOCUS6 }
      public enum CONNECTIONTYPE { SERIAL, MOUNTED, USB, REMOTE, BLUETOOTH, WIFI }
      public enum OrionLinkTypes { Serial, USB, Bluetooth, Radio }
      public enum EDMMODE { STANDARD, TRACKING }
      public enum TURNTYPE { TURNLEFT, TURNRIGHT }
      public enum SERVOMODE { MANUAL, FOLLOW, AUTOLOCK, AUTOLOCKC2, MONITORING, FINEAIM, FOLLOWC2, FINEAIMC2 }
      public enum PRISM_MODE { IM_PRISM, IM_SIMPLE_ID, IM_SIMPLE_ID_MEASURE, IM_LIGHTHOUSE, IM_OSCAR, IM_SPLIT, IM_LIGHTHOUSE_SEMI_ACTIVE, IM_AT360 }
      public enum STARTUPMODE { SM_STANDARD, STARTMENU, STARTOMC, STARTUPMODE_UNADJUSTED }
      public enum RESTARTTYPE { RESTART_NORMAL, RESTART_OMC }
      public enum COLLIMATIONTYPE { HA_VA, TRUNNION_AXIS }
      public enum TSKNOBMODE { NORMAL, CONSTANT }
      public enum TS_ATSMEASURERATE { NON_ATSMODE, ATSRATE_10HZ, ATSRATE_20HZ }
      public enum TS_ATSUPDATERATE { ATSUPDATE_10HZ, ATSUPDATE_20HZ }
      public enum tsLoggerType { tsLogError, tsLogWarning, tsLogInfo, tsLogDebug }
      public enum TSERRORCODE
      {
         tsNoError, tsErrorUnknown, tsErrorInvalidHandle, tsErrorNotFinished, tsErrorNoConnection, tsErrorNoTargetFound,
         tsErrorTargetNotLockedInCollimation, tsErrorOpticalCollimationErrorBiggerThan2c, tsErrorTiltAxisErrorBiggerThan2c,
         tsErrorCollimationErrorTooBig, tsErrorDistanceLessThan100m, tsErrorCompensatorCalibrationNotPossible,
         tsErrorUnableToEnableCompensator, tsErrorVerticalAngleTooCloseToHorizon
      }
      public enum TS_DATAITEM
      {
         TSDI_HA, TSDI_VA, TSDI_SD, TSDI_DISTANCESHOT, TSDI_TRUNNION, TSDI_SIGHTING, TSDI_LASERPOINTER, TSDI_LOCKED,
         TSDI_PRISMSIGNAL, TSDI_AUTOLOCK, TSDI_DR, TSDI_NOTILTDATA, TSDI_HASTILTDATA, TSDI_TSLEVELED, TSDI_PLUMBOUTOFRANGE,
         TSDI_CONNECTION_PERM_LOST, TSDI_CONNECTION_PERM_RECOVERED, TSDI_CONNECTION_TEMP_LOST, TSDI_CONNECTION_TEMP_RECOVERED,
         TSDI_TSBATTERYLOW, TSDI_RADIOBATTERYLOW
      }
      public enum TS_CAPABILITIES
      {
         tsHasServo, tsHasUHFRadio, tsHasWiFiRadio, tsHasTracker, tsSupportsDirectReflect, tsSupportsRMTId, tsSupportsPrecisionTracking,
         tsIsDRStandard, tsSupportsWeakSignalMode, tsSupportsDRRangeSetting, tsSupportsDRStdDevSetting, tsSupportsDRLongRange,
         tsSupportsPrismLongRange, tsIsOrionOrPOS, tsSupportsSignalVolume, tsSupportsPassiveTargets, tsSupportsJoystickTurn,
         tsHasPressureSensor, tsSupportsRemoteOperation, tsSupportsServo, tsSupportsTrackLightLock, tsSupportsFastSlowSearch,
         tsSupportsKnobMode, tsSupportsBT, tsSupportsMT900, tsSupports16TargetIds, tsSupportsExternalBatteryLimit,
         tsSupportsSendingStakeoutData, tsIsFelix, tsSupportsTrackerLimitedRange, tsSupportsLighthouseTarget, tsIsFelixMC,
         tsSupportsSplitVersionTargetMode, tsSupportsServiceWarning, tsSupports10HzMode, tsSupports20HzMode, tsSupportsStartupMode,
         tsIsConstructionInstrument, tsIsFelixMC_OEM, tsSupportsMonitoring, tsSupportsPointScanning, tsIsSurveyInstrument,
         tsIsBuildingConstructionInstrument, tsFace2DisplayRemoved, tsMaxDistance, tsHasTracklight, tsIs5600OrATS, tsSupportsCustomPPM,
         tsSupportsLaserPlummet, tsSupportsLighthouseSemiActiveMode, tsSupportsLeveling, tsAdjustsForPrismConstants,
         tsHasClass3LaserOrAbove, tsCanStoreStationInfo, tsCanSendLowBatteryWarnings, tsDRTrackingRequiresLaserLight
      }

      public delegate void APPLICATION_LOGGER_HOOK(tsLoggerType logLevel, string logMsg);

      /// <summary>
      /// The Win32 SYSTEMTIME has a wDayOfWeek field between wMonth and wDay; this struct has none,
      /// so it has one field fewer than the Win32 one.
      /// </summary>
      public struct SYSTEMTIME
      {
         public ushort wYear, wMonth, wDay, wHour, wMinute, wSecond, wMilliseconds;

         public SYSTEMTIME(DateTime t)
         {
            wYear = (ushort) t.Year;
            wMonth = (ushort) t.Month;
            wDay = (ushort) t.Day;
            wHour = (ushort) t.Hour;
            wMinute = (ushort) t.Minute;
            wSecond = (ushort) t.Second;
            wMilliseconds = (ushort) t.Millisecond;
         }
      }
      public struct TS_BLUETOOTHDEVICE { public ulong address; public string name; }
      public struct TS_INITIALIZE_ORION_INFO { public int SNPUnlockCode; public int iRadioSerialPort; }
      public struct ANGLEACCURACY { public bool bIsValid; public double dAngleAccuracyHA, dAngleAccuracyVA; }
      public struct EDMACCURACY
      {
         public bool bIsValid;
         public double dDRSingleEDMAccuracyMM, dDRSingleEDMAccuracyPPM, dDRTrackingEDMAccuracyMM, dDRTrackingEDMAccuracyPPM;
         public double dPrismSingleEDMAccuracyMM, dPrismSingleEDMAccuracyPPM, dPrismTrackingEDMAccuracyMM, dPrismTrackingEDMAccuracyPPM;
         public double dDRContinuousEDMAccuracyMM, dDRContinuousEDMAccuracyPPM, dPrismContinuousEDMAccuracyMM, dPrismContinuousEDMAccuracyPPM;
      }
      public struct RADIONETWORKLIST_V3
      {
         public int iNetworkID, iNumOfChannels;
         public int iChannel0, iChannel1, iChannel2, iChannel3, iChannel4, iChannel5, iChannel6, iChannel7, iChannel8, iChannel9;
      }
      public class RADIONETWORKLIST { public int iNetworkID, iNumOfChannels; public int[] iChannelList = new int[10]; }
      public struct MCDATA
      {
         public string sReferencePointName, sInstrumentPointName;
         public double dStationNorthing, dStationEasting, dStationElevation, dReferenceNorthing, dReferenceEasting, dReferenceElevation;
         public double dReferenceSD, dReferenceHA, dReferenceVA, dHi, dHACorrection, dLeftHA, dRightHA, dTopVA, dBottomVA;
         public double dTemperature, dPressure, dPPM, dScaleFactor;
         public int iSearchWindowNumber, iAzimuthDirection, iPositiveNSDireciton, iPositiveEWDirection;
      }
      public struct SCRATCHPADDATA { public int iMajorVersion, iMinorVersion, iBuildNumber; public bool mcDataValid; public MCDATA mcData; }

      public const int WM_DATACHANGED = 0x8000 + 1; // WM_APP + 1: wParam the TS_DATAITEM that changed, lParam its value
      private const double TwoPi = 2 * Math.PI;
      private const double Unknown = -9.99e+27;
      private const uint RadioPort = 1;
      private const ulong BtAddress = 0x0017E94A0001;
      private const string SerialNumber = "91110001";
      private static readonly TS_CAPABILITIES[] m_roboticCaps =
      {
         TS_CAPABILITIES.tsHasServo, TS_CAPABILITIES.tsHasUHFRadio, TS_CAPABILITIES.tsHasTracker, TS_CAPABILITIES.tsSupportsDirectReflect,
         TS_CAPABILITIES.tsSupportsDRRangeSetting, TS_CAPABILITIES.tsSupportsDRStdDevSetting, TS_CAPABILITIES.tsSupportsPrismLongRange,
         TS_CAPABILITIES.tsIsOrionOrPOS, TS_CAPABILITIES.tsSupportsPassiveTargets, TS_CAPABILITIES.tsSupportsJoystickTurn,
         TS_CAPABILITIES.tsHasPressureSensor, TS_CAPABILITIES.tsSupportsRemoteOperation, TS_CAPABILITIES.tsSupportsServo,
         TS_CAPABILITIES.tsSupportsFastSlowSearch, TS_CAPABILITIES.tsSupportsBT, TS_CAPABILITIES.tsSupportsStartupMode,
         TS_CAPABILITIES.tsIsConstructionInstrument, TS_CAPABILITIES.tsHasTracklight, TS_CAPABILITIES.tsSupportsCustomPPM,
         TS_CAPABILITIES.tsSupportsLaserPlummet, TS_CAPABILITIES.tsSupportsLeveling, TS_CAPABILITIES.tsAdjustsForPrismConstants,
         TS_CAPABILITIES.tsCanStoreStationInfo, TS_CAPABILITIES.tsSupportsWeakSignalMode
      };
      private static readonly TS_CAPABILITIES[] m_mechanicalCaps =
      {
         TS_CAPABILITIES.tsSupportsDirectReflect, TS_CAPABILITIES.tsSupportsCustomPPM, TS_CAPABILITIES.tsIsConstructionInstrument
      };

      private static readonly object m_lock = new object();
      private static readonly HashSet<nint> m_connections = new HashSet<nint>();
      private static readonly Dictionary<nint, TSERRORCODE?> m_operations = new Dictionary<nint, TSERRORCODE?>();
      private static long m_lastHandle = 0x100;
      private static nint m_driver;
      private static OrionLinkTypes m_link = OrionLinkTypes.USB;
      private static CONNECTIONTYPE m_connectionType;
      private static TS_NIKON_MODEL m_model;
      private static int m_orionRadioPort;
      private static bool m_btActive;
      private static int m_radioChannel, m_radioAddress;
      private static RADIONETWORKLIST_V3 m_networkList;
      private static SCRATCHPADDATA m_scratchpad;
      private static bool m_scratchpadValid;
      private static string m_id = "";

      private static double[] m_station = new double[3];
      private static string m_scenePath;
      private static DateTime m_sceneTime;
      private static List<double[]> m_targets = new List<double[]>();
      private static double m_hz, m_va = Math.PI / 2, m_haAdjust;
      private static bool m_turned;
      private static int m_nextTarget;
      private static double[] m_shot;
      private static DateTime m_shotTime;
      private static uint m_shotTick;
      private static TSERRORCODE m_lastError;
      private static nint m_window;
      private static double m_postedHA, m_postedVA;
      private static bool m_postedLock;

      private static SERVOMODE m_servoMode;
      private static bool m_drMode, m_laserPointer, m_compensatorOn = true, m_weakSignal;
      private static int m_targetId, m_tracklightMode, m_ppm;
      private static double m_prismConstant, m_drMin, m_drMax;
      private static TS_ATSMEASURERATE m_atsMeasureRate;
      private static TS_ATSUPDATERATE m_atsUpdateRate;
      private static STARTUPMODE m_startupMode;

      private static COLLIMATIONTYPE m_collimationType;
      private static double[] m_c1, m_c2, m_collimationResult;
      private static double m_collimationH, m_collimationV, m_trunnionError;

      #region Simulation
      private static nint NewHandle() => (nint) System.Threading.Interlocked.Increment(ref m_lastHandle);

      private static bool Ok(nint hConnection)
      {
         lock (m_lock)
            return m_connections.Contains(hConnection);
      }

      private static bool Set<T>(nint h, ref T field, T value)
      {
         field = value;
         return Ok(h);
      }

      private static bool Get<T>(nint h, T value, out T result)
      {
         result = value;
         return Ok(h);
      }

      private static nint NewOperation(TSERRORCODE? result)
      {
         nint op = NewHandle();
         lock (m_lock)
            m_operations[op] = result;
         return op;
      }

      private static TSERRORCODE? OperationResult(nint op)
      {
         lock (m_lock)
            return m_operations.TryGetValue(op, out TSERRORCODE? result) ? result : TSERRORCODE.tsErrorInvalidHandle;
      }

      private static nint OpenConnection(CONNECTIONTYPE type, TS_NIKON_MODEL model)
      {
         LoadScene();
         m_hz = 0.0;
         m_va = Math.PI / 2;
         m_turned = false;
         m_nextTarget = 0;
         m_shot = null;
         m_connectionType = type;
         m_model = model;
         nint h = NewHandle();
         lock (m_lock)
            m_connections.Add(h);
         return h;
      }

      private static void LoadScene()
      {
         string path = Environment.GetEnvironmentVariable("SCS900_SCENE");
         if (string.IsNullOrEmpty(path))
            path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "scene.csv");
         var points = new List<double[]>();
         int station = 0;
         if (File.Exists(path))
         {
            foreach (string line in File.ReadAllLines(path))
            {
               string[] f = line.Split(',');
               var p = new double[4];
               bool ok = f.Length >= 4;
               for (int i = 0; i < f.Length - 1 && i < 4; i++)
                  ok &= double.TryParse(f[i + 1], NumberStyles.Float, CultureInfo.InvariantCulture, out p[i]) || i == 3;
               if (!ok)
                  continue;
               if (string.Equals(f[0].Trim(), "STATION", StringComparison.OrdinalIgnoreCase))
                  station = points.Count;
               points.Add(p);
            }
         }
         m_station = new double[3];
         if (points.Count > 0)
         {
            double[] s = points[station];
            m_station = new[] { s[0], s[1], s[2] + s[3] };
            points.RemoveAt(station);
         }
         m_targets = points;
         m_scenePath = path;
         m_sceneTime = File.Exists(path) ? File.GetLastWriteTimeUtc(path) : DateTime.MinValue;
      }

      // The scene file rewritten while connected: the instrument has been carried to another station.
      private static void MoveIfSceneChanged()
      {
         if (m_scenePath != null && File.Exists(m_scenePath) && File.GetLastWriteTimeUtc(m_scenePath) != m_sceneTime)
         {
            LoadScene();
            m_nextTarget = 0;
            m_turned = false;
         }
      }

      private static double Norm(double a)
      {
         a %= TwoPi;
         return a < 0 ? a + TwoPi : a;
      }

      // Azimuth, zenith angle and slope distance from the trunnion axis to target i.
      private static double[] Direction(int i)
      {
         double dN = m_targets[i][0] - m_station[0], dE = m_targets[i][1] - m_station[1], dZ = m_targets[i][2] - m_station[2];
         double hd = Math.Sqrt(dN * dN + dE * dE);
         return new[] { Norm(Math.Atan2(dE, dN)), Math.Atan2(hd, dZ), Math.Sqrt(hd * hd + dZ * dZ) };
      }

      // Target nearest the line of sight, with the angle between them.
      private static int Nearest(out double angle)
      {
         bool face2 = m_va > Math.PI;
         double az = face2 ? m_hz + Math.PI : m_hz, zen = face2 ? TwoPi - m_va : m_va;
         int best = -1;
         angle = Math.PI;
         for (int i = 0; i < m_targets.Count; i++)
         {
            double[] d = Direction(i);
            double cos = Math.Sin(zen) * Math.Sin(d[1]) * Math.Cos(d[0] - az) + Math.Cos(zen) * Math.Cos(d[1]);
            double a = Math.Acos(Math.Max(-1.0, Math.Min(1.0, cos)));
            if (a < angle)
            {
               angle = a;
               best = i;
            }
         }
         return best;
      }

      private static void Aim(int i)
      {
         double[] d = Direction(i);
         bool face2 = m_va > Math.PI;
         m_hz = Norm(face2 ? d[0] + Math.PI : d[0]);
         m_va = face2 ? TwoPi - d[1] : d[1];
      }

      private static double HA => Norm(m_hz - m_haAdjust);

      private static bool OnTarget() => Nearest(out double angle) >= 0 && angle < 1e-3;

      // Not turned, the operator aims by hand at the target the next shot measures, and the lock holds it.
      private static bool Locked => (m_servoMode == SERVOMODE.AUTOLOCK || m_servoMode == SERVOMODE.AUTOLOCKC2) && (OnTarget() || !m_turned);

      private static bool Turned()
      {
         m_hz = Norm(m_hz);
         m_va = Norm(m_va);
         return Changed(m_turned = true);
      }

      // Posts the registered window the angles and the lock that changed since the last post; gives result back.
      private static bool Changed(bool result)
      {
         bool locked = Locked;
         if (HA != m_postedHA)
            Post(TS_DATAITEM.TSDI_HA, 0);
         if (m_va != m_postedVA)
            Post(TS_DATAITEM.TSDI_VA, 0);
         if (locked != m_postedLock)
            Post(TS_DATAITEM.TSDI_LOCKED, locked ? 1 : 0);
         m_postedHA = HA;
         m_postedVA = m_va;
         m_postedLock = locked;
         return result;
      }

      // A posted message (angles and shots are read back, lParam 0). Mono has no user32 PostMessage: the message goes
      // through the window to its own window procedure, run later on the window's thread.
      private static void Post(TS_DATAITEM item, int value)
      {
         Control window = Control.FromHandle(m_window);
         if (window == null)
            return;
         Message message = Message.Create(m_window, WM_DATACHANGED, (nint) (int) item, (nint) value);
         window.BeginInvoke((Action) (() => window.WindowTarget.OnMessage(ref message)));
      }

      private static int Measure()
      {
         MoveIfSceneChanged();
         if (m_targets.Count == 0)
         {
            m_lastError = TSERRORCODE.tsErrorNoTargetFound;
            return -1;
         }
         int i = m_turned ? Nearest(out double _) : m_nextTarget;
         Aim(i);
         m_turned = false;
         m_nextTarget = (i + 1) % m_targets.Count;
         m_shot = new[] { HA, m_va, Direction(i)[2] };
         m_shotTime = DateTime.UtcNow;
         m_shotTick = (uint) Environment.TickCount;
         m_lastError = TSERRORCODE.tsNoError;
         Changed(true);
         Post(TS_DATAITEM.TSDI_SD, 0);
         Post(TS_DATAITEM.TSDI_DISTANCESHOT, 0);
         return i;
      }

      private static bool Fail(TSERRORCODE error)
      {
         m_lastError = error;
         return false;
      }

      private static double[] MeasureCollimation(nint h)
      {
         if (!Ok(h))
            return null;
         int i = Measure();
         if (i < 0)
            return null;
         double[] d = Direction(i);
         if (d[2] < 100.0)
            m_lastError = TSERRORCODE.tsErrorDistanceLessThan100m;
         else if (m_collimationType == COLLIMATIONTYPE.TRUNNION_AXIS && Math.Abs(Math.Cos(d[1])) < 0.17)
            m_lastError = TSERRORCODE.tsErrorVerticalAngleTooCloseToHorizon;
         return m_lastError == TSERRORCODE.tsNoError ? new[] { m_shot[0], m_shot[1] } : null;
      }
      #endregion

      #region Driver and connection
      public static bool InitializeDLL(bool useInternalSNP) => true;

      public static void SetPlatform(string platform) { }

      public static void DestroyDLL() { }

      public static void SetApplicationLoggerHook(APPLICATION_LOGGER_HOOK hook) { }

      public static bool InitializeOrionDriver(ref TS_INITIALIZE_ORION_INFO info)
      {
         m_orionRadioPort = info.iRadioSerialPort;
         return true;
      }

      public static void DestroyOrionDriver() { }

      public static nint InitializeDriver(string name, string options) => m_driver = NewHandle();

      public static void DestroyDriver(nint hDriver) => m_driver = IntPtr.Zero;

      public static void OrionEnableLinkLayers(OrionLinkTypes link) => m_link = link;

      public static void SetRadioConnectSettings(bool bUse, int radioChannel, int networkAddress)
      {
         m_radioChannel = radioChannel;
         m_radioAddress = networkAddress;
      }

      public static nint AutoConnect(bool b1, int comPort, bool b2, nint cancelEvent, bool b3)
      {
         if ((m_link == OrionLinkTypes.Radio && m_orionRadioPort != RadioPort) || (m_link == OrionLinkTypes.Bluetooth && !m_btActive))
            return IntPtr.Zero;
         CONNECTIONTYPE[] types = { CONNECTIONTYPE.SERIAL, CONNECTIONTYPE.USB, CONNECTIONTYPE.BLUETOOTH, CONNECTIONTYPE.REMOTE };
         return OpenConnection(types[(int) m_link], TS_NIKON_MODEL.NM_UNKNOWN);
      }

      public static nint Connect(nint hDriver, string settings, nint reserved)
      {
         int at = settings.IndexOf("NIKON", StringComparison.Ordinal);
         if (hDriver == IntPtr.Zero || hDriver != m_driver || at < 0 || !int.TryParse(settings.Substring(at + 5), out int model)
            || model <= 0 || !Enum.IsDefined(typeof(TS_NIKON_MODEL), model))
            return IntPtr.Zero;
         return OpenConnection(CONNECTIONTYPE.SERIAL, (TS_NIKON_MODEL) model);
      }

      public static bool InitializeInstrument(nint h) => Ok(h);

      public static bool RegisterDataChangedNotification(nint h, nint hWnd, nint lParam)
      {
         m_window = hWnd;
         return Changed(Ok(h));
      }

      public static bool CloseConnection(nint h)
      {
         lock (m_lock)
            return m_connections.Remove(h);
      }

      public static void DestroyConnection(nint h) => CloseConnection(h);

      public static void GetConnectionType(nint h, out CONNECTIONTYPE type) => type = m_connectionType;

      public static bool IsDeviceCapable(nint h, TS_CAPABILITIES capability)
      {
         return Ok(h) && Array.IndexOf(m_model == TS_NIKON_MODEL.NM_UNKNOWN ? m_roboticCaps : m_mechanicalCaps, capability) >= 0;
      }

      public static void GetInstrumentName(nint h, StringBuilder name, uint size)
      {
         name.Append(m_model == TS_NIKON_MODEL.NM_UNKNOWN ? "Trinity" : m_model.ToString().Substring(3).Replace('_', ' '));
      }

      public static void GetSerialNumber(nint h, StringBuilder serial, uint size) => serial.Append(SerialNumber);

      public static void GetFirmwareVersion(nint h, StringBuilder version, uint size) => version.Append("v2.51");

      public static void GetInstrumentID(nint h, StringBuilder id, uint size) => id.Append(m_id);

      public static bool SetInstrumentID(nint h, string id) => Set(h, ref m_id, id);

      public static bool GetAngleAccuracy(nint h, ref ANGLEACCURACY accuracy)
      {
         accuracy.bIsValid = Ok(h);
         accuracy.dAngleAccuracyHA = accuracy.dAngleAccuracyVA = m_model == TS_NIKON_MODEL.NM_UNKNOWN ? 1.0 : 5.0; // seconds
         return accuracy.bIsValid;
      }

      public static bool GetEDMAccuracy(nint h, ref EDMACCURACY accuracy)
      {
         accuracy.bIsValid = Ok(h);
         accuracy.dPrismSingleEDMAccuracyMM = 2.0;
         accuracy.dDRSingleEDMAccuracyMM = accuracy.dPrismContinuousEDMAccuracyMM = accuracy.dDRContinuousEDMAccuracyMM = 3.0;
         accuracy.dPrismTrackingEDMAccuracyMM = accuracy.dDRTrackingEDMAccuracyMM = 4.0;
         accuracy.dPrismSingleEDMAccuracyPPM = accuracy.dDRSingleEDMAccuracyPPM = 2.0;
         accuracy.dPrismContinuousEDMAccuracyPPM = accuracy.dDRContinuousEDMAccuracyPPM = 2.0;
         accuracy.dPrismTrackingEDMAccuracyPPM = accuracy.dDRTrackingEDMAccuracyPPM = 2.0;
         return accuracy.bIsValid;
      }

      public static bool GetServiceTime(nint h, int year, int month, int day, ref int serviceYear, ref int serviceMonth, ref int serviceDay, ref int hours) => false;

      public static bool GetBatteryInUse(nint h, out uint batteryId) => Get(h, 1U, out batteryId);

      public static bool GetBatteryLevel(nint h, uint batteryId, out uint percent) => Get(h, 100U, out percent);

      public static void OnPowerOnEvent(nint h, bool bRestart) { }

      public static void OnPowerOffEvent(nint h) { }

      public static bool FlashRestart(nint h, RESTARTTYPE type) => Ok(h);

      public static TSERRORCODE GetLastError(nint h) => Ok(h) ? m_lastError : TSERRORCODE.tsErrorNoConnection;
      #endregion

      #region Bluetooth and radio
      public static bool EnableBTOnController(bool on) => true;

      public static bool ScanForBluetoothDevices(nint cancelEvent, out uint count)
      {
         count = 1;
         return true;
      }

      public static bool GetBluetoothDevice(uint index, out TS_BLUETOOTHDEVICE device)
      {
         device = index == 0 ? new TS_BLUETOOTHDEVICE { address = BtAddress, name = "SNML " + SerialNumber } : new TS_BLUETOOTHDEVICE { name = "" };
         return index == 0;
      }

      public static bool AuthenticateBtDevice(ref TS_BLUETOOTHDEVICE device, string pin, out int errorType)
      {
         errorType = device.address == BtAddress ? 0 : 1;
         return errorType == 0;
      }

      public static bool ActivateBtDevice(ref TS_BLUETOOTHDEVICE device, out nint hDevice)
      {
         m_btActive = device.address == BtAddress;
         hDevice = m_btActive ? NewHandle() : IntPtr.Zero;
         return m_btActive;
      }

      public static void DeactivateBtDevice(ref TS_BLUETOOTHDEVICE device, nint hDevice) => m_btActive = false;

      public static int GetBluetoothPortNumber() => 1;

      public static void StringToBTDevice(ref ulong address, string text)
      {
         ulong.TryParse((text ?? "").Replace(":", ""), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out address);
      }

      public static void BTDeviceToString(ref ulong address, StringBuilder text)
      {
         for (int i = 5; i >= 0; i--)
            text.Append(((address >> (8 * i)) & 0xFF).ToString("X2")).Append(i > 0 ? ":" : "");
      }

      public static uint GetUSBSerialPorts(uint[] ports, uint size)
      {
         if (size > 0)
            ports[0] = RadioPort;
         return 1;
      }

      public static bool IsBrimetoTabletRadioConnected(uint port) => port == RadioPort;

      public static bool GetEmpowerModuleRadioPort(out int port)
      {
         port = 0;
         return false;
      }

      public static bool SetInstrumentRadioSettings(nint h, int radioChannel, int networkAddress)
      {
         SetRadioConnectSettings(true, radioChannel, networkAddress);
         return Ok(h);
      }

      public static bool GetInstrumentRadioSettings(nint h, out int radioChannel, out int networkAddress)
      {
         radioChannel = m_radioChannel;
         networkAddress = m_radioAddress;
         return Ok(h);
      }

      public static bool GetRadioNetworkListV3(nint h, ref RADIONETWORKLIST_V3 list) => Get(h, m_networkList, out list);

      public static bool SetRadioNetworkListV3(nint h, ref RADIONETWORKLIST_V3 list) => Set(h, ref m_networkList, list);

      public static bool SendScratchpadData(nint h, ref SCRATCHPADDATA data)
      {
         m_scratchpad = data;
         return m_scratchpadValid = Ok(h);
      }

      public static bool GetScratchpadData(nint h, ref SCRATCHPADDATA data)
      {
         if (!Ok(h) || !m_scratchpadValid)
            return false;
         data = m_scratchpad;
         return true;
      }

      public static bool SetStartupMode(nint h, STARTUPMODE mode) => Set(h, ref m_startupMode, mode);

      public static bool GetStartupMode(nint h, ref STARTUPMODE mode) => Get(h, m_startupMode, out mode);
      #endregion

      #region Operations
      public static bool CancelOperation(nint h, nint op)
      {
         lock (m_lock)
         {
            if (!m_operations.ContainsKey(op))
               return false;
            if (m_operations[op] == null)
               m_operations[op] = TSERRORCODE.tsErrorUnknown;
            return true;
         }
      }

      public static void DestroyOperation(nint op)
      {
         lock (m_lock)
            m_operations.Remove(op);
      }

      public static bool IsOperationFinished(nint op) => OperationResult(op) != null;

      public static bool WaitForOperationFinish(nint h, nint op) => IsOperationFinished(op);

      public static bool IsOperationFinishedSuccessfully(nint op) => OperationResult(op) == TSERRORCODE.tsNoError;

      public static bool SearchWasTargetFound(nint op, ref int found)
      {
         found = IsOperationFinishedSuccessfully(op) ? 1 : 0;
         return IsOperationFinished(op);
      }

      public static TSERRORCODE GetOperationErrorCode(nint op) => OperationResult(op) ?? TSERRORCODE.tsErrorNotFinished;

      public static nint TakeMeasurementAsync(nint h, EDMMODE mode) => Ok(h) ? NewOperation(Measure() < 0 ? TSERRORCODE.tsErrorNoTargetFound : TSERRORCODE.tsNoError) : IntPtr.Zero;

      public static nint StartTrackingMode(nint h, bool b1, bool b2) => Ok(h) ? NewOperation(null) : IntPtr.Zero;

      public static nint StartLevelingData(nint h) => Ok(h) ? NewOperation(TSERRORCODE.tsNoError) : IntPtr.Zero;

      public static nint JoystickTurn(nint h, int horzSpeed, int vertSpeed, int acceleration) => Ok(h) ? NewOperation(TSERRORCODE.tsNoError) : IntPtr.Zero;

      public static nint SearchAsyncEx(nint h, double horizontalRange, double verticalRange, bool autoLock, uint timeout)
      {
         int found = 0;
         if (!Search(h, horizontalRange, verticalRange, autoLock, ref found, timeout))
            return IntPtr.Zero;
         return NewOperation(found != 0 ? TSERRORCODE.tsNoError : TSERRORCODE.tsErrorNoTargetFound);
      }

      // Turns to the target nearest the line of sight when it lies within the search window centred on it.
      public static bool Search(nint h, double horizontalRange, double verticalRange, bool autoLock, ref int found, uint timeout)
      {
         if (!Ok(h))
            return false;
         int i = Nearest(out double _);
         found = 0;
         if (i >= 0)
         {
            bool face2 = m_va > Math.PI;
            double[] d = Direction(i);
            double dAz = Math.Abs(Norm(d[0] - (face2 ? m_hz + Math.PI : m_hz) + Math.PI) - Math.PI);
            double dZen = Math.Abs(d[1] - (face2 ? TwoPi - m_va : m_va));
            if (dAz <= horizontalRange / 2 && dZen <= verticalRange / 2)
            {
               Aim(i);
               m_turned = true;
               found = 1;
            }
         }
         return Changed(true);
      }
      #endregion

      #region Angles and shots
      public static bool GetLastShot(nint h, out double dHA, out double dVA, out double dSD, out SYSTEMTIME time, out uint tick)
      {
         bool ok = Ok(h) && m_shot != null;
         dHA = ok ? m_shot[0] : Unknown;
         dVA = ok ? m_shot[1] : Unknown;
         dSD = ok ? m_shot[2] : Unknown;
         time = new SYSTEMTIME(ok ? m_shotTime : DateTime.UtcNow);
         tick = m_shotTick;
         return ok;
      }

      public static bool GetLastAngles(nint h, out double dHA, out double dVA)
      {
         dHA = HA;
         dVA = m_va;
         return Ok(h);
      }

      public static bool MeasureAngles(nint h, ref double dHA, ref double dVA) => GetLastAngles(h, out dHA, out dVA);

      public static bool GetCurrentSD(nint h, out double dSD)
      {
         dSD = m_shot != null ? m_shot[2] : Unknown;
         return Ok(h) && m_shot != null;
      }

      public static bool GetCurrentTrunnion(nint h, out double value) => Get(h, 0.0, out value);

      public static bool GetCurrentSighting(nint h, out double value) => Get(h, 0.0, out value);

      public static bool IsInstrumentLevel(nint h) => Ok(h);

      public static bool HasLevelingData(nint h) => Ok(h);

      public static bool SetCircle(nint h, double dNewHA, double dHAReading) => Changed(Set(h, ref m_haAdjust, Norm(m_haAdjust + (dHAReading == Unknown ? HA : dHAReading) - dNewHA)));

      public static bool GetCurrentHAAdjust(nint h, out double adjust) => Get(h, m_haAdjust, out adjust);

      public static bool SetCurrentHAAdjust(nint h, double adjust) => Changed(Set(h, ref m_haAdjust, Norm(adjust)));

      public static bool Turn(nint h, TURNTYPE type, double angle, bool wait)
      {
         if (!Ok(h))
            return false;
         m_hz += type == TURNTYPE.TURNRIGHT ? angle : -angle;
         return Turned();
      }

      public static bool SetPosition(nint h, double dHA, double dVA, bool wait, bool slow)
      {
         if (!Ok(h))
            return false;
         m_hz = dHA + m_haAdjust;
         m_va = dVA;
         return Turned();
      }

      public static bool SetPositionH(nint h, double dHA, bool wait) => SetPosition(h, dHA, m_va, wait, false);

      public static bool SetPositionV(nint h, double dVA, bool wait) => SetPosition(h, HA, dVA, wait, false);

      public static bool Flip(nint h, bool wait)
      {
         if (!Ok(h))
            return false;
         m_hz += Math.PI;
         m_va = TwoPi - m_va;
         return Turned();
      }
      #endregion

      #region Instrument state
      public static bool SetServoMode(nint h, SERVOMODE servoMode, PRISM_MODE prismMode) => Changed(Set(h, ref m_servoMode, servoMode));

      public static bool GetServoMode(nint h, out SERVOMODE servoMode) => Get(h, m_servoMode, out servoMode);

      public static bool IsTargetLocked(nint h) => Ok(h) && Locked;

      public static int GetTargetLockStatus(nint h) => IsTargetLocked(h) ? 1 : 0;

      public static bool GetPrismSignal(nint h) => Ok(h) && OnTarget();

      public static bool SetEDMMode(nint h, EDMMODE mode, bool wait) => Ok(h);

      public static bool SetDRMode(nint h, bool on, int targetId, PRISM_MODE prismMode) => Set(h, ref m_drMode, on);

      public static bool GetDRMode(nint h, out int mode) => Get(h, m_drMode ? 1 : 0, out mode);

      public static bool SetTargetId(nint h, int id, PRISM_MODE prismMode) => Set(h, ref m_targetId, id);

      public static bool ScanTrackerChannel(nint h, ref int id) => Get(h, m_targetId, out id);

      public static bool SetInstrumentPrismConstant(nint h, double constant) => Set(h, ref m_prismConstant, constant);

      public static bool GetInstrumentPrismConstant(nint h, ref double constant) => Get(h, m_prismConstant, out constant);

      public static bool SetReticleIlluminationMode(nint h, bool on) => Ok(h);

      public static bool SetReticleIlluminationPercentage(nint h, int percent) => Ok(h);

      public static bool SetLaserPointerState(nint h, bool on) => Set(h, ref m_laserPointer, on);

      public static bool GetLaserPointerState(nint h) => Ok(h) && m_laserPointer;

      public static bool SetLaserPlummetState(nint h, bool on, uint state) => Ok(h);

      public static uint GetNumTracklightModes(nint h) => IsDeviceCapable(h, TS_CAPABILITIES.tsHasTracklight) ? 3U : 0U;

      public static bool SetTracklightMode(nint h, int mode) => Set(h, ref m_tracklightMode, mode);

      public static int GetTracklightMode(nint h) => m_tracklightMode;

      public static bool GetCompensatorStatus(nint h, out bool on) => Get(h, m_compensatorOn, out on);

      public static bool InitializeCompensator(nint h) => m_compensatorOn = Ok(h);

      public static bool DisableCompensator(nint h) => Set(h, ref m_compensatorOn, false);

      public static void SetTargetLostScanTime(nint h, int time) { }

      public static bool GetPPM(nint h, out int ppm) => Get(h, m_ppm, out ppm);

      public static bool SetAtmosphericCorrectionFactor(nint h, double temperature, double pressure, int ppm) => Set(h, ref m_ppm, ppm);

      public static bool CalculatePPM(nint h, double tempInC, double pressureInMBar, out double ppm) => Get(h, 273.878 - 79.396 * pressureInMBar / (273.15 + tempInC), out ppm);

      // Standard atmosphere at the instrument's height.
      public static bool GetPressure(nint h, out double pressure) => Get(h, 1013.25 * Math.Pow(1.0 - 2.25577e-5 * m_station[2], 5.25588), out pressure);

      public static bool SetWeakSignalModeEnabled(nint h, bool on) => Set(h, ref m_weakSignal, on);

      public static bool GetWeakSignalModeEnabled(nint h, ref int mode) => Get(h, m_weakSignal ? 1 : 0, out mode);

      public static bool SetSearchRange(nint h, double min, double max)
      {
         m_drMin = min;
         m_drMax = max;
         return Ok(h);
      }

      public static bool GetSearchRange(nint h, ref double min, ref double max)
      {
         min = m_drMin;
         max = m_drMax;
         return Ok(h);
      }

      public static bool SetStandardDeviation(nint h, double deviation) => Ok(h);

      public static bool SetSearchWindow(nint h, double left, double right, double upper, double lower) => Ok(h);

      public static bool SetKnobMode(nint h, TSKNOBMODE mode) => Ok(h);

      public static bool SetATSMeasureMode(nint h, TS_ATSMEASURERATE rate) => Set(h, ref m_atsMeasureRate, rate);

      public static bool GetATSMeasureMode(nint h, ref TS_ATSMEASURERATE rate) => Get(h, m_atsMeasureRate, out rate);

      public static bool SetATSUpdateRate(nint h, TS_ATSUPDATERATE rate) => Set(h, ref m_atsUpdateRate, rate);

      public static bool GetATSUpdateRate(nint h, ref TS_ATSUPDATERATE rate) => Get(h, m_atsUpdateRate, out rate);

      public static bool IsTrackerOutOfLimitedRange(nint h) => false;

      public static bool TsGetDualEdmEchoDetectedFlag(nint h) => false;

      public static bool IsScanPointsModeEnabled(nint h) => false;

      public static void EnableScanPointsMode(nint h, bool enable) { }

      public static bool SetScanPointsParameters(nint h, int pointCount, int timeout) => false;

      public static bool AddScanPointsSetupPoint(nint h, int index, double dHA, double dVA, double distance) => false;

      public static bool GetScanPointShotCount(nint h, ref int count) => false;

      public static bool GetScanPointShot(nint h, int index, ref double dHA, ref double dVA, ref double dSD, ref SYSTEMTIME time, ref uint tick) => false;

      public static bool GetScanPointsMaxSetupPointCount(nint h, ref int count) => false;
      #endregion

      #region Collimation and compensator
      public static bool StartCompensatorCalibration(nint h) => m_compensatorOn = Ok(h);

      public static bool StartFindTiltOffset(nint h) => Ok(h);

      public static bool StartCollimation(nint h, COLLIMATIONTYPE type)
      {
         m_collimationType = type;
         m_c1 = m_c2 = m_collimationResult = null;
         return Ok(h);
      }

      public static bool MeasureCollimationC1(nint h) => (m_c1 = MeasureCollimation(h)) != null;

      public static bool MeasureCollimationC2(nint h)
      {
         if (m_c1 == null)
            return Fail(TSERRORCODE.tsErrorNotFinished);
         Flip(h, true);
         return (m_c2 = MeasureCollimation(h)) != null;
      }

      // Face 1 / face 2 readings give the collimation, index and trunnion axis errors.
      public static bool FinishCollimation(nint h, ref double dHCollErr, ref double dVCollErr, ref double dTrunnionErr)
      {
         if (!Ok(h) || m_c1 == null || m_c2 == null)
            return Fail(TSERRORCODE.tsErrorNotFinished);
         double halfHA = (Norm(m_c2[0] - m_c1[0]) - Math.PI) / 2, zen = Math.Min(m_c1[1], TwoPi - m_c1[1]);
         dHCollErr = m_collimationH;
         dVCollErr = m_collimationV;
         dTrunnionErr = m_trunnionError;
         if (m_collimationType == COLLIMATIONTYPE.TRUNNION_AXIS)
            dTrunnionErr = (halfHA - m_collimationH / Math.Sin(zen)) * Math.Tan(zen);
         else
         {
            dHCollErr = halfHA * Math.Sin(zen);
            dVCollErr = (m_c1[1] + m_c2[1] - TwoPi) / 2;
         }
         m_collimationResult = new[] { dHCollErr, dVCollErr, dTrunnionErr };
         return true;
      }

      public static bool StoreCollimationResults(nint h)
      {
         if (!Ok(h) || m_collimationResult == null)
            return Fail(TSERRORCODE.tsErrorNotFinished);
         m_collimationH = m_collimationResult[0];
         m_collimationV = m_collimationResult[1];
         m_trunnionError = m_collimationResult[2];
         m_c1 = m_c2 = m_collimationResult = null;
         return true;
      }

      public static bool CancelCollimationProcess(nint h)
      {
         m_c1 = m_c2 = m_collimationResult = null;
         return Ok(h);
      }

      public static bool GetCurrentCollimationErrorH(nint h, ref double error) => Get(h, m_collimationH, out error);

      public static bool GetCurrentCollimationErrorV(nint h, ref double error) => Get(h, m_collimationV, out error);
      #endregion
   }
}
