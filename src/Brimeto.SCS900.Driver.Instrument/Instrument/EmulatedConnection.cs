/*
 * Emulates a total station connection with no hardware: the InstrumentConnection overrides keep
 * angles, distance, modes and settings in fields and raise the base class notifications (OnNewHA,
 * OnNewShot, OnNewEdmState and others) as if a device had reported them. Initialize seeds the
 * pointing state and posts the creation of two timers to the main form's UI thread. One timer
 * re-publishes the last shot every second. The other is enabled by StartStopMeasureAngles only
 * when an option is installed and EDM is active, and it adds small random noise to the last angles
 * and distance. Manual setters such as SetManualRawAngles and SetManualLastShot feed both the
 * moving* values read by angle queries and the last* values the timers replay. The model GUID
 * passed to the constructor selects one of three emulated models, which decides names, tracklight
 * mode counts, service dates and capability answers; an unknown GUID makes several methods throw
 * ArgumentOutOfRangeException.
 */
using Brimeto.Notelib;
using static Brimeto.SCS900.Driver.Instrument.InstrumentsInterface;
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;
using Brimeto.SCS900.Framework.Application;
using Brimeto.SCS900.Framework.Position;
using Brimeto.SCS900.Framework.Utilities;
using Brimeto.SCS900.Resources;
using Brimeto.SCS900.UI;
using Timer = System.Windows.Forms.Timer;

namespace Brimeto.SCS900.Driver.Instrument
{
  /// <summary>
  /// Construct with a model GUID from SupportedModels, call Initialize before relying on the
  /// timers, and Dispose to release them; most setters just store a value and return true, and many
  /// device operations do nothing but report success.
  /// </summary>
  public class EmulatedConnection : InstrumentConnection
  {
    /// <summary>
    /// Selects the emulated model; the bIsEmulating_* properties and GetName compare it against the
    /// static model GUIDs, and it cannot change after construction because it is readonly.
    /// </summary>
    public readonly Guid ModelGuid;
    /// <summary>
    /// Created on the UI thread by InitializeMeasAngleTimer and left disabled until
    /// StartStopMeasureAngles sets its interval; it is null until that posted call runs and again
    /// after Dispose.
    /// </summary>
    private Timer m_timerMeasureAngles;
    /// <summary>
    /// One-second timer that replays the last shot through UpdateMovingHAVA; it is null before its
    /// posted creation runs and after Dispose.
    /// </summary>
    private Timer m_timer;
    internal static readonly Guid EmulatorFamilyGuid;
    internal static readonly Guid PrimaryModelGuid;
    internal static readonly Guid CableModelGuid;
    internal static readonly Guid EltezaModelGuid;
    /// <summary>
    /// Built once in the static constructor with one entry per emulated model; BuildSupportedModels
    /// offers these entries to discovery.
    /// </summary>
    internal static readonly InstrumentModel[] SupportedModels;
    /// <summary>
    /// Current pointing returned by GetLastAngles and MeasureAngles; InvalidateLastAngles clears
    /// only these, so the last* values below still drive the timers.
    /// </summary>
    private double m_dMovingHA;
    private double m_dMovingVA;
    private double m_dMovingSD;
    /// <summary>
    /// Last reported shot, read by GetLastShot and replayed by both timers; a missing lastSD makes
    /// the timers publish angles only, without raising a shot.
    /// </summary>
    private double m_dLastHA;
    private double m_dLastVA;
    private double m_dLastSD;
    /// <summary>
    /// Set only in the constructor; none of the shot setters in this class update it, so
    /// GetLastShot reports the construction time.
    /// </summary>
    private DateTime m_dtLastShotTimeInUTC;
    private double m_dLastTrunnionValue;
    private double m_dLastSightingValue;
    private bool m_bLaserPointer;
    private uint m_iCurrentTracklightState;
    private bool m_bAutoCompensator;
    private double m_currentPPM;
    private int m_currentReticlePercent;
    private InstrumentAPIWrapper.SERVOMODE m_ServoMode;
    private EDMMODE m_EdmMode;
    private InstrumentsInterface.PrismModes m_PrismMode;
    private int m_iTargetId;
    /// <summary>
    /// Stays 0 until SetManualBatteryPercentage stores a value; a single level is kept for every
    /// battery id.
    /// </summary>
    private uint m_uiCurrentBatteryLevel;
    private string m_strName;
    private bool m_bDRMode;
    private InstrumentConnection.TRACKINGMODE m_CurrentTrackingMode;
    private double m_dHAAdjust;
    private double m_dPrismConstant;
    private bool m_bPrismSignalFound;
    private InstrumentAPIWrapper.SCRATCHPADDATA m_scratchpadData;

    private double movingHA
    {
      get
      {
        return this.m_dMovingHA;
      }
      set
      {
        this.m_dMovingHA = value;
      }
    }

    private double movingVA
    {
      get
      {
        return this.m_dMovingVA;
      }
      set
      {
        this.m_dMovingVA = value;
      }
    }

    private double movingSD
    {
      get
      {
        return this.m_dMovingSD;
      }
      set
      {
        this.m_dMovingSD = value;
      }
    }

    private double lastHA
    {
      get
      {
        return this.m_dLastHA;
      }
      set
      {
        this.m_dLastHA = value;
      }
    }

    private double lastVA
    {
      get
      {
        return this.m_dLastVA;
      }
      set
      {
        this.m_dLastVA = value;
      }
    }

    private double lastSD
    {
      get
      {
        return this.m_dLastSD;
      }
      set
      {
        this.m_dLastSD = value;
      }
    }

    private DateTime lastShotTimeInUTC
    {
      get
      {
        return this.m_dtLastShotTimeInUTC;
      }
      set
      {
        this.m_dtLastShotTimeInUTC = value;
      }
    }

    private double lastTrunnionValue
    {
      get
      {
        return this.m_dLastTrunnionValue;
      }
      set
      {
        this.m_dLastTrunnionValue = value;
      }
    }

    private double lastSightingValue
    {
      get
      {
        return this.m_dLastSightingValue;
      }
      set
      {
        this.m_dLastSightingValue = value;
      }
    }

    private bool laserPointer
    {
      get
      {
        return this.m_bLaserPointer;
      }
      set
      {
        this.m_bLaserPointer = value;
      }
    }

    private uint currentTracklightState
    {
      get
      {
        return this.m_iCurrentTracklightState;
      }
      set
      {
        this.m_iCurrentTracklightState = value;
      }
    }

    private bool bAutoCompensator
    {
      get
      {
        return this.m_bAutoCompensator;
      }
      set
      {
        this.m_bAutoCompensator = value;
      }
    }

    private double currentPPM
    {
      get
      {
        return this.m_currentPPM;
      }
      set
      {
        this.m_currentPPM = value;
      }
    }

    private int currentReticlePercent
    {
      get
      {
        return this.m_currentReticlePercent;
      }
      set
      {
        this.m_currentReticlePercent = value;
      }
    }

    private InstrumentAPIWrapper.SERVOMODE ServoMode
    {
      get
      {
        return this.m_ServoMode;
      }
      set
      {
        this.m_ServoMode = value;
      }
    }

    private EDMMODE EdmMode
    {
      get
      {
        return this.m_EdmMode;
      }
      set
      {
        this.m_EdmMode = value;
      }
    }

    private InstrumentsInterface.PrismModes PrismMode
    {
      get
      {
        return this.m_PrismMode;
      }
      set
      {
        this.m_PrismMode = value;
      }
    }

    private int currentTargetId
    {
      get
      {
        return this.m_iTargetId;
      }
      set
      {
        this.m_iTargetId = value;
      }
    }

    private uint uiCurrentBatteryLevel
    {
      get
      {
        return this.m_uiCurrentBatteryLevel;
      }
      set
      {
        this.m_uiCurrentBatteryLevel = value;
      }
    }

    private string strName
    {
      get
      {
        return this.m_strName;
      }
      set
      {
        this.m_strName = value;
      }
    }

    private bool bDRModeRequested
    {
      get
      {
        return this.m_bDRMode;
      }
      set
      {
        this.m_bDRMode = value;
      }
    }

    private InstrumentConnection.TRACKINGMODE CurrentTrackingMode
    {
      get
      {
        return this.m_CurrentTrackingMode;
      }
      set
      {
        this.m_CurrentTrackingMode = value;
      }
    }

    private double dHAAdjust
    {
      get
      {
        return this.m_dHAAdjust;
      }
      set
      {
        this.m_dHAAdjust = value;
      }
    }

    private double ManualEmulationPrismConstant
    {
      get
      {
        return this.m_dPrismConstant;
      }
      set
      {
        this.m_dPrismConstant = value;
      }
    }

    private bool bPrismSignalFound
    {
      get
      {
        return this.m_bPrismSignalFound;
      }
      set
      {
        this.m_bPrismSignalFound = value;
      }
    }

    private InstrumentAPIWrapper.SCRATCHPADDATA ScratchpadData
    {
      get
      {
        return this.m_scratchpadData;
      }
      set
      {
        this.m_scratchpadData = value;
      }
    }

    public EmulatedConnection(Guid modelGuid)
    {
      // Default scratchpad data puts the station at easting 1000, northing 5000, elevation 100,
      // and the reference point 100 units north of it at the same easting and elevation, with
      // empty point names and zero instrument height.
      InstrumentAPIWrapper.SCRATCHPADDATA scratchpadData = new InstrumentAPIWrapper.SCRATCHPADDATA();
      this.lastShotTimeInUTC = DateTime.UtcNow;
      this.ModelGuid = modelGuid;
      this.strName = "";
      scratchpadData.mcData.dStationEasting = 1000.0;
      scratchpadData.mcData.dStationNorthing = 5000.0;
      scratchpadData.mcData.dStationElevation = 100.0;
      scratchpadData.mcData.dReferenceEasting = 1000.0;
      scratchpadData.mcData.dReferenceNorthing = 5100.0;
      scratchpadData.mcData.dReferenceElevation = 100.0;
      scratchpadData.mcData.sReferencePointName = "";
      scratchpadData.mcData.sInstrumentPointName = "";
      scratchpadData.mcData.dHi = 0.0;
      // The data is flagged valid only for the cable model; this works because ModelGuid is
      // assigned a few lines earlier, before bIsEmulating_S6_Series reads it.
      scratchpadData.mcDataValid = this.bIsEmulating_S6_Series;
      this.ScratchpadData = scratchpadData;
      // Default returned by GetInstrumentPrismConstant until SetInstrumentPrismConstant replaces
      // it.
      this.ManualEmulationPrismConstant = 30.0;
    }

    public override bool Initialize()
    {
      // The one-second sleep blocks the caller the way a real connection delay would.
      Thread.Sleep(1000);
      // Pointing starts at HA 0, VA π/2 radians and SD 10, and the last* copies match, so the
      // first timer tick replays this same shot.
      this.movingHA = 0.0;
      this.movingVA = Math.PI / 2.0;
      this.movingSD = 10.0;
      this.lastHA = this.movingHA;
      this.lastVA = this.movingVA;
      this.lastSD = this.movingSD;
      this.bPrismSignalFound = true;
      this.bDRModeRequested = false;
      this.lastTrunnionValue = 0.0;
      this.lastSightingValue = 0.0;
      // Both timers are created through BeginInvoke, so they are built on the main form's UI
      // thread and raise Tick there. The calls are queued, so Initialize returns true before
      // either timer exists. A SetEdmMode call made in between finds m_timerMeasureAngles null and
      // leaves jitter off.
      TheInstruments.Application.MainForm.BeginInvoke(new Action(this.InitializeMeasAngleTimer_UIThread));
      TheInstruments.Application.MainForm.BeginInvoke(new Action(this.InitializeEmulateMoveTimer_UIThread));
      return true;
    }

    /// <summary>
    /// Hooks OnMeasureAngles but sets no interval and does not enable the timer;
    /// StartStopMeasureAngles controls both.
    /// </summary>
    private void InitializeMeasAngleTimer()
    {
      this.m_timerMeasureAngles = TimerManager.CreateTimer(TimerType.MultimediaTimer);
      this.m_timerMeasureAngles.Tick += new EventHandler(this.OnMeasureAngles);
    }

    /// <summary>
    /// Enabled at once with a 1000 ms interval, so the last shot is re-published every second for
    /// the life of the connection.
    /// </summary>
    private void InitializeEmulateMoveTimer()
    {
      this.m_timer = TimerManager.CreateTimer(TimerType.System);
      this.m_timer.Tick += new EventHandler(this.UpdateMovingHAVA);
      this.m_timer.Interval = 1000;
      this.m_timer.Enabled = true;
    }

    /// <summary>
    /// Replays the stored last values unchanged. With a distance present, SetManualLastShot raises
    /// OnNewSD and OnNewShot stamped with the current UTC time. With a missing distance, only
    /// OnNewHA and OnNewVA are raised.
    /// </summary>
    private void UpdateMovingHAVA(object sender, EventArgs e)
    {
      if (!NLConstants.IsMissingValue(this.lastSD))
        this.SetManualLastShot(this.lastHA, this.lastVA, this.lastSD);
      else
        this.SetManualRawAngles(this.lastHA, this.lastVA);
    }

    private void OnMeasureAngles(object sender, EventArgs e)
    {
      // Nothing is emitted while either stored angle is missing.
      if (NLConstants.IsMissingValue(this.lastHA) || NLConstants.IsMissingValue(this.lastVA))
        return;
      Random random = new Random();
      int jitterRange;
      // Noise range per model is 30 for the primary and POS models and 50 for the cable model; any
      // other GUID throws from inside the timer's Tick handler.
      if (this.bIsEmulating_Series || this.bIsEmulating_POS_Series)
        jitterRange = 30;
      else if (this.bIsEmulating_S6_Series)
        jitterRange = 50;
      else
        throw new ArgumentOutOfRangeException("Invalid ModelGuid");
      // random.Next(n) returns 0 to n-1, so the offset before conversion runs from -n/2 to n/2-1.
      // With n = 30 that is -15..14; NLMath.SEC2RAD converts it and the division scales it to a
      // tenth. The same offset is added to both HA and VA.
      double radians = NLMath.SEC2RAD((double) (random.Next(jitterRange) - jitterRange / 2)) / 10.0;
      double ha = this.lastHA + radians;
      double va = this.lastVA + radians;
      // The distance noise is random.Next(6) - 3, giving -3..2, divided by 1000, so a stored 10.0
      // becomes 9.997 to 10.002. The setters write the jittered values back into lastHA, lastVA
      // and lastSD, so the noise accumulates from tick to tick instead of staying around a fixed
      // point.
      if (NLConstants.IsMissingValue(this.lastSD))
        this.SetManualRawAngles(ha, va);
      else
        this.SetManualLastShot(ha, va, this.lastSD + (double) (random.Next(6) - 3) / 1000.0);
    }

    /// <summary>
    /// Always disables the jitter timer first. It is re-enabled only when the option tested by
    /// IsOptionInstalled is present, EdmMode is not None and the timer has been created. The
    /// interval is 1000 / 3 = 333 ms (integer division) for the primary model and 1000 / 2 = 500 ms
    /// for the others. SetEdmMode and SetTrackingMode call this method.
    /// </summary>
    private void StartStopMeasureAngles()
    {
      if (this.m_timerMeasureAngles != null)
        this.m_timerMeasureAngles.Enabled = false;
      if (!TheInstruments.Application.IsOptionInstalled("IHADA"))
        return;
      if (this.EdmMode == EDMMODE.None)
        return;
      int readingsPerSecond = this.bIsEmulating_Series ? 3 : 2;
      if (this.m_timerMeasureAngles == null)
        return;
      this.m_timerMeasureAngles.Interval = 1000 / readingsPerSecond;
      this.m_timerMeasureAngles.Enabled = true;
    }

    /// <summary>
    /// Disposes both timers and nulls the fields, so a later StartStopMeasureAngles call returns
    /// without touching a disposed timer.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
      if (disposing)
      {
        if (this.m_timerMeasureAngles != null)
        {
          this.m_timerMeasureAngles.Dispose();
          this.m_timerMeasureAngles = null;
        }
        if (this.m_timer != null)
        {
          this.m_timer.Dispose();
          this.m_timer = null;
        }
      }
      base.Dispose(disposing);
    }

    /// <summary>
    /// For each GUID listed in SupportedModels exactly one of the three bIsEmulating_* properties
    /// is true; for any other GUID all three are false, which is the case the throwing branches
    /// handle.
    /// </summary>
    private bool bIsEmulating_Series
    {
      get
      {
        return this.ModelGuid == EmulatedConnection.PrimaryModelGuid;
      }
    }

    private bool bIsEmulating_S6_Series
    {
      get
      {
        return this.ModelGuid == EmulatedConnection.CableModelGuid;
      }
    }

    private bool bIsEmulating_POS_Series
    {
      get
      {
        return this.ModelGuid == EmulatedConnection.EltezaModelGuid;
      }
    }

    /// <summary>
    /// Appends emulated models to the caller's list only when the option checked by
    /// IsOptionInstalled is present. The POS model is added only if its module licence is also
    /// verified; the other two need no licence. The list is not cleared or checked for existing
    /// entries, so calling this twice adds each model twice.
    /// </summary>
    internal static void BuildSupportedModels(List<InstrumentModel> unDiscoveredModelList)
    {
      bool itemCanEmulate = TheInstruments.Application.IsOptionInstalled("DIACI");
      if (!itemCanEmulate)
        return;
      foreach (InstrumentModel supportedModel in EmulatedConnection.SupportedModels)
      {
        if (supportedModel.DriverModelId != EmulatedConnection.EltezaModelGuid || TheInstruments.Application.VerifyLicensedForModule(SCS900AppModules.Elteza))
          unDiscoveredModelList.Add(supportedModel);
      }
    }

    /// <summary>
    /// Reports the stored last* values; dwShotTickTime is the tick count at the moment of this
    /// call, not at the shot.
    /// </summary>
    public override bool GetLastShot(out double dHA, out double dVA, out double dSD, out DateTime shotTimeInUTC, out uint dwShotTickTime)
    {
      dHA = this.lastHA;
      dVA = this.lastVA;
      dSD = this.lastSD;
      shotTimeInUTC = this.lastShotTimeInUTC;
      dwShotTickTime = NLHelpers.SafeGetTickCount();
      return true;
    }

    /// <summary>
    /// Marks only the current pointing missing; GetLastAngles returns missing values until a setter
    /// or the next one-second tick writes the last* values back into movingHA and movingVA.
    /// </summary>
    public override void InvalidateLastAngles()
    {
      this.movingHA = NLConstants.NL_MISSING_DOUBLE;
      this.movingVA = NLConstants.NL_MISSING_DOUBLE;
    }

    public override void GetLastAngles(out double dHA, out double dVA)
    {
      dHA = this.movingHA;
      dVA = this.movingVA;
    }

    /// <summary>
    /// Returns the current pointing at once, with no delay or noise; it reports success even when
    /// the values are missing.
    /// </summary>
    public override bool MeasureAngles(out double dHA, out double dVA)
    {
      dHA = this.movingHA;
      dVA = this.movingVA;
      return true;
    }

    public override bool SetTargetId(int iId, InstrumentsInterface.PrismModes targetMode)
    {
      this.currentTargetId = iId;
      this.PrismMode = targetMode;
      return true;
    }

    /// <summary>
    /// Always reports that no tracker channel was found and leaves piId unchanged.
    /// </summary>
    public override bool ScanTrackerChannel(ref int piId)
    {
      return false;
    }

    public override void GetLastTiltAngles(out double dTrunnion, out double dSighting)
    {
      dTrunnion = this.lastTrunnionValue;
      dSighting = this.lastSightingValue;
    }

    /// <summary>
    /// Stores the state and raises OnNewLaserPointerOnOff, so listeners see the change as if it
    /// came from a device.
    /// </summary>
    public override bool SetLaserPointerState(bool bOn)
    {
      this.laserPointer = bOn;
      this.OnNewLaserPointerOnOff(bOn);
      return true;
    }

    public override bool GetLaserPointerState()
    {
      return this.laserPointer;
    }

    /// <summary>
    /// Advertises five plummet levels, while SetLaserPlummetState below accepts any value without
    /// storing it.
    /// </summary>
    public override uint GetMaxLaserPlummetState()
    {
      return 5U;
    }

    public override bool SetLaserPlummetState(uint newState)
    {
      return true;
    }

    /// <summary>
    /// Any value is stored, including ones beyond GetNumTracklightModes, and is passed to
    /// OnNewTracklightState unchanged.
    /// </summary>
    public override bool SetTracklightState(uint newState)
    {
      this.currentTracklightState = newState;
      this.OnNewTracklightState(newState);
      return true;
    }

    public override uint GetTracklightState()
    {
      return this.currentTracklightState;
    }

    /// <summary>
    /// Primary and POS models report 3 modes, the cable model reports 2, and an unknown GUID
    /// throws.
    /// </summary>
    public override uint GetNumTracklightModes()
    {
      if (this.bIsEmulating_Series || this.bIsEmulating_POS_Series)
        return 3U;
      if (this.ModelGuid == EmulatedConnection.CableModelGuid)
        return 2U;
      throw new ArgumentOutOfRangeException("Invalid ModelGuid");
    }

    /// <summary>
    /// A missing reading is replaced by the current movingHA. The stored adjustment is the negated
    /// NLMath.AngleRight of the reading and the requested value. This class only returns it through
    /// GetCurrentHAAdjust and does not apply it to the emulated angles.
    /// </summary>
    public override bool SetCircle(double dNewHA, double dHAReading)
    {
      if (dHAReading == NLConstants.NL_MISSING_DOUBLE)
        dHAReading = this.movingHA;
      this.dHAAdjust = -NLMath.AngleRight(dHAReading, dNewHA);
      return true;
    }

    public override bool GetCompensatorState(out bool bOn)
    {
      bOn = this.bAutoCompensator;
      return true;
    }

    public override bool SetCompensatorState(bool bOn)
    {
      this.bAutoCompensator = bOn;
      return true;
    }

    /// <summary>
    /// Returns a TimedFakeCommand(500) without changing angles, distance or shot state; the EDM
    /// mode argument is ignored.
    /// </summary>
    public override InstrumentCommand TakeMeasurementAsync(EDMMODE eMode)
    {
      return new TimedFakeCommand(500);
    }

    /// <summary>
    /// Estimate from temperature in °C and pressure in mbar. For 20 °C and 1013.25 mbar, 79.396 ×
    /// 1013.25 / 293.15 ≈ 274.43, so dPPM ≈ 273.878 − 274.43 ≈ −0.55. The result is not stored;
    /// SetPPM does that.
    /// </summary>
    public override bool CalculatePPM(double dTempInC, double dPressureInMBar, out double dPPM)
    {
      dPPM = 273.878 - 79.396 * dPressureInMBar / (273.15 + dTempInC);
      return true;
    }

    /// <summary>
    /// Stored only; GetPPM reports 0 whatever value is set here.
    /// </summary>
    public override bool SetPPM(double dPPM)
    {
      this.currentPPM = dPPM;
      return true;
    }

    /// <summary>
    /// Simulates motor time by blocking the calling thread for 500 ms; the stored angles do not
    /// change.
    /// </summary>
    public override bool FlipScope()
    {
      Thread.Sleep(500);
      return true;
    }

    /// <summary>
    /// Same 500 ms block as FlipScope; the relative angle is ignored and the pointing stays where
    /// it was.
    /// </summary>
    public override bool TurnHorizontally(double relativeAngleToTurnTo)
    {
      Thread.Sleep(500);
      return true;
    }

    /// <summary>
    /// Blocks for 500 ms and then jumps straight to the target, ignoring SlowTurn and
    /// WaitForFinish. SetLastShot with a missing distance keeps the previous distance and raises
    /// OnNewShot with a missing SD.
    /// </summary>
    public override bool TurnTo(double HA, double VA, bool SlowTurn, bool WaitForFinish)
    {
      Thread.Sleep(500);
      this.SetLastShot(HA, VA, NLConstants.NL_MISSING_DOUBLE);
      return true;
    }

    public override bool GetBatteryInUse(out uint batteryId)
    {
      batteryId = 0U;
      return true;
    }

    /// <summary>
    /// batteryId is ignored; the value is whatever SetManualBatteryPercentage last stored, or 0.
    /// </summary>
    public override bool GetBatteryLevel(uint batteryId, out uint batteryPercent)
    {
      batteryPercent = this.uiCurrentBatteryLevel;
      return true;
    }

    public override bool GetDRState(out bool bOn)
    {
      bOn = this.bDRModeRequested;
      return true;
    }

    public override bool GetPPM(out int ppm)
    {
      ppm = 0;
      return true;
    }

    public override bool SetRadioSettingsOnInstrument(int radioChannel, int networkAddress)
    {
      return true;
    }

    /// <summary>
    /// Fixed channel 2 and network 5; SetRadioSettingsOnInstrument does not change them.
    /// </summary>
    public override bool GetRadioSettingsOnInstrument(out int radioChannel, out int networkAddress)
    {
      radioChannel = 2;
      networkAddress = 5;
      return true;
    }

    public override bool ReadInstrumentPressureGauge(out double pressure)
    {
      // Fixed reading of 1000.0 whatever CalculatePPM or SetPPM were given.
      pressure = 1000.0;
      return true;
    }

    public override bool GetReticlePercentage(out int percentage)
    {
      percentage = this.currentReticlePercent;
      return true;
    }

    public override bool SetReticlePercentage(int newPercentage)
    {
      this.currentReticlePercent = newPercentage;
      return true;
    }

    /// <summary>
    /// Only the servo mode is kept and the prism mode argument is discarded; OnNewAutolockState is
    /// told true only for SERVOMODE.AUTOLOCK.
    /// </summary>
    internal override bool ApplyServoAndPrismMode(InstrumentAPIWrapper.SERVOMODE eServoMode, InstrumentAPIWrapper.PRISM_MODE ePrismMode)
    {
      this.ServoMode = eServoMode;
      this.OnNewAutolockState(eServoMode == InstrumentAPIWrapper.SERVOMODE.AUTOLOCK);
      return true;
    }

    public override bool GetServoMode(out InstrumentAPIWrapper.SERVOMODE eServoMode)
    {
      eServoMode = this.ServoMode;
      return true;
    }

    public override EDMMODE GetEdmMode()
    {
      return this.EdmMode;
    }

    /// <summary>
    /// EdmMode must be stored before StartStopMeasureAngles runs, because that method reads it to
    /// decide whether jitter runs; switching to EDMMODE.None stops the jitter. bWaitForFinish and
    /// bAlwaysSet are ignored, and OnNewEdmState is raised even when the mode is unchanged.
    /// </summary>
    public override bool SetEdmMode(EDMMODE edmMode, bool bWaitForFinish, bool bAlwaysSet)
    {
      this.EdmMode = edmMode;
      this.OnNewEdmState(edmMode);
      this.StartStopMeasureAngles();
      return true;
    }

    public override bool GetPrismSignalState(out bool bOn)
    {
      bOn = this.bPrismSignalFound;
      return true;
    }

    /// <summary>
    /// Always reports locked, independent of bPrismSignalFound, which IsLockedOnTarget and
    /// GetPrismSignalState use.
    /// </summary>
    public override bool GetPrismLockedState(out bool bLocked)
    {
      bLocked = true;
      return true;
    }

    /// <summary>
    /// OnNewDRState is raised only when the requested DR flag actually changes, and the prism mode
    /// and target id are ignored; SetDR, by contrast, raises it on every call.
    /// </summary>
    public override bool SetMeasureMode(bool bUseDRMode, InstrumentAPIWrapper.PRISM_MODE ePrismMode, int targetId)
    {
      if (this.bDRModeRequested == bUseDRMode)
        return true;
      this.bDRModeRequested = bUseDRMode;
      this.OnNewDRState();
      return true;
    }

    public override bool IsManualInstrument()
    {
      return true;
    }

    /// <summary>
    /// Updates HA fully (current value, last value, notification) before touching VA, so a listener
    /// handling OnNewHA still sees the old VA from GetLastAngles. No shot is raised and the
    /// distance is untouched.
    /// </summary>
    public override bool SetManualRawAngles(double ha, double va)
    {
      this.movingHA = ha;
      this.lastHA = this.movingHA;
      this.OnNewHA(ha);
      this.movingVA = va;
      this.lastVA = this.movingVA;
      this.OnNewVA(va);
      return true;
    }

    /// <summary>
    /// Builds on SetManualRawAngles, so listeners get OnNewHA and OnNewVA, then OnNewSD, then
    /// OnNewShot stamped with the current UTC time and tick count. A missing sd is stored as it is,
    /// which switches both timers to publishing angles only.
    /// </summary>
    public override bool SetManualLastShot(double ha, double va, double sd)
    {
      this.SetManualRawAngles(ha, va);
      this.movingSD = sd;
      this.lastSD = this.movingSD;
      this.OnNewSD(this.movingSD);
      this.OnNewShot(ha, va, sd, DateTime.UtcNow, (uint) Environment.TickCount);
      return true;
    }

    /// <summary>
    /// Stores and announces trunnion before sighting; GetLastTiltAngles returns these values.
    /// </summary>
    public override bool SetManualLevelData(double trunnion, double sighting)
    {
      this.lastTrunnionValue = trunnion;
      this.OnNewTrunnionValue(trunnion);
      this.lastSightingValue = sighting;
      this.OnNewSightingValue(sighting);
      return true;
    }

    public override bool SetManualBatteryPercentage(uint batteryId, uint percentage)
    {
      this.uiCurrentBatteryLevel = percentage;
      return true;
    }

    public override ConnectionInterfaces GetConnectionInterface()
    {
      return ConnectionInterfaces.Emulation;
    }

    /// <summary>
    /// Display name chosen by model GUID; an unknown GUID throws instead of returning a default.
    /// </summary>
    public override string GetName()
    {
      if (this.ModelGuid == EmulatedConnection.PrimaryModelGuid)
        return "Emulator :: SCANNING TOTAL STATION SERIES";
      if (this.ModelGuid == EmulatedConnection.CableModelGuid)
        return "Emulator :: TOTAL STATION";
      if (this.ModelGuid == EmulatedConnection.EltezaModelGuid)
        return "Emulator :: POST TOTAL STATION";
      throw new ArgumentOutOfRangeException("Invalid ModelGuid");
    }

    public override string GetId()
    {
      return this.strName;
    }

    public override bool SetId(string id)
    {
      this.strName = id;
      return true;
    }

    /// <summary>
    /// Only the primary model has a serial number; the other two return an empty string.
    /// </summary>
    public override string GetSerialNumber()
    {
      if (!this.bIsEmulating_Series)
        return "";
      else
        return "EMUL_SN_NUM";
    }

    /// <summary>
    /// The primary and POS models return fixed strings, and the cable model returns an empty
    /// string.
    /// </summary>
    public override string GetFirmwareVersion()
    {
      if (this.bIsEmulating_Series)
        return "EMUL_FW_VER";
      if (this.ModelGuid == EmulatedConnection.EltezaModelGuid)
        return "MÄT-1.2/0.0/0.9";
      else
        return string.Empty;
    }

    /// <summary>
    /// Marks the accuracy not valid while still returning success; the struct's other fields stay
    /// as the caller filled them.
    /// </summary>
    public override bool GetAngleAccuracy(ref InstrumentAPIWrapper.ANGLEACCURACY angleAccuracy)
    {
      angleAccuracy.bIsValid = false;
      return true;
    }

    public override bool GetEDMAccuracy(ref InstrumentAPIWrapper.EDMACCURACY edmAccuracy)
    {
      edmAccuracy.bIsValid = false;
      return true;
    }

    /// <summary>
    /// Next service date counted from now: three years for the primary model, two months for the
    /// cable model, nothing for the POS model. One day is added in every case.
    /// serviceHoursRemaining truncates the total hours toward zero, so the POS model reports 24. An
    /// unknown GUID throws.
    /// </summary>
    public override bool GetServiceInfo(out DateTime nextServiceDate, out int serviceHoursRemaining)
    {
      DateTime utcNow = DateTime.UtcNow;
      nextServiceDate = utcNow;
      if (this.bIsEmulating_Series)
        nextServiceDate = nextServiceDate.AddYears(3);
      else if (this.bIsEmulating_S6_Series)
      {
        nextServiceDate = nextServiceDate.AddMonths(2);
      }
      else
      {
        if (!this.bIsEmulating_POS_Series)
          throw new ArgumentOutOfRangeException("Invalid ModelGuid");
        nextServiceDate = utcNow;
      }
      nextServiceDate = nextServiceDate.AddDays(1.0);
      TimeSpan timeSpan = nextServiceDate.Subtract(utcNow);
      serviceHoursRemaining = (int) timeSpan.TotalHours;
      return true;
    }

    /// <summary>
    /// Blocks the caller for 5 s and always reports the target found; the search angles and timeout
    /// are ignored.
    /// </summary>
    public override bool SearchForTarget(double horzSearchAngle, double vertSearchAngle, uint timeout, out bool wasFound)
    {
      Thread.Sleep(5000);
      wasFound = true;
      return true;
    }

    /// <summary>
    /// This method, StartLevelingData and SearchAsync only return TimedFakeCommand objects and
    /// never move the emulated pointing.
    /// </summary>
    public override InstrumentCommand JoystickTurnAsync(int horzSpeed, int vertSpeed, int acceleration)
    {
      return new TimedFakeCommand(1000);
    }

    public override InstrumentCommand StartLevelingData()
    {
      return new TimedFakeCommand(1000);
    }

    public override InstrumentCommand SearchAsync(double dHorizontalRange, double dVerticalRange, bool bAutoLockMode, uint dwTimeout)
    {
      return new TimedFakeCommand(5000);
    }

    /// <summary>
    /// Answers follow the emulated model. Some capabilities are derived by calling this method
    /// again for another capability: AutoFocus from AngleRepeatability, and AutoLock,
    /// AsyncAutoLock, TargetSearch and the tracklight ones from AtrMode. Every such call targets a
    /// case that returns directly, so the recursion goes only one level deep. Any capability not
    /// listed returns false.
    /// </summary>
    public override bool IsInstrumentCapable(InstrumentCapabilities capability)
    {
      switch (capability)
      {
        case InstrumentCapabilities.AngleRepeatability:
          return this.bIsEmulating_Series || this.bIsEmulating_POS_Series;
        case InstrumentCapabilities.AutoRotation:
          return false;
        case InstrumentCapabilities.OperateWhenVerticalIsMinus90Deg:
          return false;
        case InstrumentCapabilities.AutoFocus:
          return this.IsInstrumentCapable(InstrumentCapabilities.AngleRepeatability);
        case InstrumentCapabilities.CreepAndLeapGeneric:
          return true;
        case InstrumentCapabilities.EdmDistanceReadoutToHi:
          return this.bIsEmulating_Series;
        case InstrumentCapabilities.EmitReticleBrightness:
          return this.bIsEmulating_Series;
        case InstrumentCapabilities.EmulateLevelingData:
          return true;
        case InstrumentCapabilities.WarmupPeriodGeneric:
          return this.bIsEmulating_Series;
        case InstrumentCapabilities.VisibleLaser:
        case InstrumentCapabilities.InvisibleLaser:
          return this.bIsEmulating_Series;
        case InstrumentCapabilities.LaserPlummet:
          return this.bIsEmulating_S6_Series || this.bIsEmulating_POS_Series;
        case InstrumentCapabilities.LaserPlummetBrightnessDetection:
          return this.bIsEmulating_Series;
        case InstrumentCapabilities.SearchCanBeStopped:
          return false;
        case InstrumentCapabilities.EstimatedDTMUploadTimeAvailable:
          return false;
        case InstrumentCapabilities.AtrMode:
          return this.bIsEmulating_Series || this.bIsEmulating_POS_Series;
        case InstrumentCapabilities.ElectronicBubble:
          return this.bIsEmulating_S6_Series;
        case InstrumentCapabilities.AutoLock:
          return this.IsInstrumentCapable(InstrumentCapabilities.AtrMode);
        case InstrumentCapabilities.TargetSearch:
          return this.IsInstrumentCapable(InstrumentCapabilities.AtrMode) || this.bIsEmulating_POS_Series;
        case InstrumentCapabilities.ValidateBatteryPercentageGeneric:
          return this.bIsEmulating_Series;
        case InstrumentCapabilities.Servo:
          return this.bIsEmulating_Series || this.bIsEmulating_POS_Series;
        case InstrumentCapabilities.TrackLight:
          return this.IsInstrumentCapable(InstrumentCapabilities.AtrMode) || this.bIsEmulating_POS_Series;
        case InstrumentCapabilities.TrackLightFull:
          return this.IsInstrumentCapable(InstrumentCapabilities.AtrMode) || this.bIsEmulating_POS_Series;
        case InstrumentCapabilities.TrackLightBeam:
          return this.IsInstrumentCapable(InstrumentCapabilities.AtrMode) || this.bIsEmulating_POS_Series;
        case InstrumentCapabilities.TsUserCommand:
          return false;
        // Both capabilities it defers to are true only for the primary model, so this is true for
        // that model alone.
        case InstrumentCapabilities.GenericTiltCompensator:
          if (this.IsInstrumentCapable(InstrumentCapabilities.TiltSensorTemp))
            return true;
          else
            return this.IsInstrumentCapable(InstrumentCapabilities.InstrumentTilt);
        case InstrumentCapabilities.TsSerialNumber:
        case InstrumentCapabilities.GetInstrumentCalendar:
          return this.bIsEmulating_Series;
        case InstrumentCapabilities.WeakSignalMode:
          return false;
        case InstrumentCapabilities.MeasureModeDrWithTracking:
          return false;
        case InstrumentCapabilities.SearchDistanceGeneric:
          return false;
        case InstrumentCapabilities.ControlBothHorzVert:
          return this.bIsEmulating_Series;
        case InstrumentCapabilities.CommStars:
          return false;
        case InstrumentCapabilities.AsyncAutoLock:
          return this.IsInstrumentCapable(InstrumentCapabilities.AtrMode);
        case InstrumentCapabilities.TiltSensorTemp:
          return this.bIsEmulating_Series;
        case InstrumentCapabilities.BackgroundAccuracyMeasurementGeneric:
          return false;
        case InstrumentCapabilities.RobotHasIntegratedRadio:
          return this.bIsEmulating_Series;
        case InstrumentCapabilities.Sequencing_PL7:
          return false;
        case InstrumentCapabilities.Sequencing_Timed:
          return false;
        case InstrumentCapabilities.Sequencing_Rapid:
          return false;
        case InstrumentCapabilities.Sequencing_SingleAutolockOneApiCall:
          return this.bIsEmulating_Series || this.bIsEmulating_POS_Series;
        case InstrumentCapabilities.InstrumentTilt:
          return this.bIsEmulating_Series;
        case InstrumentCapabilities.CheckAccuracyGeneric:
          return false;
        case InstrumentCapabilities.Sequencing_SlewHzWhileDr:
          return false;
        case InstrumentCapabilities.Sequencing_MeasureNavTargets:
          return false;
        case InstrumentCapabilities.Sequencing_MeasureRadioTargets:
          return false;
        case InstrumentCapabilities.Sequencing_AutolockOperationsAreQueued:
          return false;
        case InstrumentCapabilities.Disable_S_Series_Only_Interface:
          return this.bIsEmulating_Series || this.bIsEmulating_POS_Series;
        case InstrumentCapabilities.IndicateAsyncMeasureTimeOnQuickMode:
          return false;
        case InstrumentCapabilities.Indirect_PPM_Calculation:
          return false;
        case InstrumentCapabilities.HilmanAnchorDevice:
          return this.bIsEmulating_POS_Series;
        case InstrumentCapabilities.AccurateDTMProgressTracking:
          return false;
        case InstrumentCapabilities.AccurateDTMFileUpload:
          return this.bIsEmulating_Series || this.bIsEmulating_POS_Series;
        case InstrumentCapabilities.DualAxisCompensator:
          return this.bIsEmulating_S6_Series;
        case InstrumentCapabilities.EDMTouchProbeModels:
          return this.bIsEmulating_Series || this.bIsEmulating_POS_Series;
        case InstrumentCapabilities.PositioningMode:
          return this.bIsEmulating_POS_Series;
        default:
          return false;
      }
    }

    public override void HandleDataUpdateMessage(IntPtr wParam, int lParam)
    {
    }

    /// <summary>
    /// Unlike SetManualLastShot, this raises only OnNewShot and not OnNewHA, OnNewVA or OnNewSD. A
    /// missing dSD leaves the stored distance unchanged, but OnNewShot still receives it as
    /// missing.
    /// </summary>
    public override void SetLastShot(double dHA, double dVA, double dSD)
    {
      DateTime utcNow = DateTime.UtcNow;
      this.movingHA = dHA;
      this.movingVA = dVA;
      if (dSD != NLConstants.NL_MISSING_DOUBLE)
        this.movingSD = dSD;
      this.lastHA = this.movingHA;
      this.lastVA = this.movingVA;
      if (dSD != NLConstants.NL_MISSING_DOUBLE)
        this.lastSD = this.movingSD;
      this.OnNewShot(dHA, dVA, dSD, utcNow, (uint) Environment.TickCount);
    }

    /// <summary>
    /// Replaces the whole stored scratchpad value, including mcDataValid; GetScratchpadData hands
    /// the stored value back through the caller's ref argument.
    /// </summary>
    public override bool SendScratchpadData(ref InstrumentAPIWrapper.SCRATCHPADDATA scratchpadData)
    {
      this.ScratchpadData = scratchpadData;
      return true;
    }

    public override bool GetScratchpadData(ref InstrumentAPIWrapper.SCRATCHPADDATA scratchpadData)
    {
      scratchpadData = this.ScratchpadData;
      return true;
    }

    public override bool IsLockedOnTarget()
    {
      return this.bPrismSignalFound;
    }

    public override int GetTargetLockedStatus()
    {
      return 0;
    }

    /// <summary>
    /// Drives both IsLockedOnTarget and GetPrismSignalState and raises OnNewPrismLockedState;
    /// GetPrismLockedState is not affected.
    /// </summary>
    public override void SetTargetLockedStatus(bool bLocked)
    {
      this.bPrismSignalFound = bLocked;
      this.OnNewPrismLockedState(bLocked);
    }

    public override bool SetKnobMode(InstrumentAPIWrapper.TSKNOBMODE knobType)
    {
      return true;
    }

    /// <summary>
    /// Sets the DR flag and raises OnNewDRState on every call, even when unchanged; scan mode,
    /// laser, prism mode and target id are ignored.
    /// </summary>
    public override bool SetDR(bool bOn, bool bIsScanMode, bool bSetLaser, InstrumentAPIWrapper.PRISM_MODE prismMode, int iTargetId)
    {
      this.bDRModeRequested = bOn;
      this.OnNewDRState();
      return true;
    }

    public override void GetConnectionType(out InstrumentAPIWrapper.CONNECTIONTYPE peConnectType)
    {
      // Reports USB regardless of the connection types listed for the model in SupportedModels.
      peConnectType = InstrumentAPIWrapper.CONNECTIONTYPE.USB;
    }

    /// <summary>
    /// The mode is only stored and returned by GetTrackingMode; StartStopMeasureAngles runs again
    /// but does not look at the tracking mode.
    /// </summary>
    public override void SetTrackingMode(InstrumentConnection.TRACKINGMODE mode)
    {
      this.CurrentTrackingMode = mode;
      this.StartStopMeasureAngles();
    }

    public override InstrumentConnection.TRACKINGMODE GetTrackingMode()
    {
      return this.CurrentTrackingMode;
    }

    public override double GetCurrentHAAdjust()
    {
      return this.dHAAdjust;
    }

    public override bool SetCurrentHAAdjust(double dAdjust)
    {
      this.dHAAdjust = dAdjust;
      return true;
    }

    public override bool GetInstrumentPrismConstant(out double prismConstant)
    {
      prismConstant = this.ManualEmulationPrismConstant;
      return true;
    }

    public override bool SetInstrumentPrismConstant(double prismConstant)
    {
      this.ManualEmulationPrismConstant = prismConstant;
      return true;
    }

    public override bool SetWeakSignalModeEnabled(bool bOn)
    {
      return true;
    }

    public override bool GetWeakSignalModeEnabled(out bool bEnabled)
    {
      bEnabled = false;
      return true;
    }

    public override bool SetMaxMinDistAndStdDeviation(double dMin, double dMax, double dStandardDeviation)
    {
      return true;
    }

    /// <summary>
    /// Leaves dMin and dMax as passed while reporting success; the ATS getters below likewise leave
    /// their ref arguments untouched.
    /// </summary>
    public override bool GetMaxMinDRDist(ref double dMin, ref double dMax)
    {
      return true;
    }

    public override bool SetATSMeasureMode(InstrumentAPIWrapper.TS_ATSMEASURERATE eRate)
    {
      return true;
    }

    public override bool GetATSMeasureMode(ref InstrumentAPIWrapper.TS_ATSMEASURERATE eRate)
    {
      return true;
    }

    public override bool SetATSUpdateRate(InstrumentAPIWrapper.TS_ATSUPDATERATE eRate)
    {
      return true;
    }

    public override bool GetATSUpdateRate(ref InstrumentAPIWrapper.TS_ATSUPDATERATE eRate)
    {
      return true;
    }

    /// <summary>
    /// The warning and connection callbacks passed to these setters are discarded, and this class
    /// never raises them.
    /// </summary>
    public override void SetPowerLowWarningAction(DeviceEventHandler powerLowAction)
    {
    }

    public override void SetRadioPowerLowWarningAction(Action powerLowAction)
    {
    }

    public override void SetLevelOffWarningAction(Action levelOffAction)
    {
    }

    /// <summary>
    /// Returns null because SetLevelOffWarningAction keeps nothing.
    /// </summary>
    public override Action GetLevelOffWarningAction()
    {
      return null;
    }

    public override void SetConnectionLostAction(Action connectionLost)
    {
    }

    public override void SetConnectionRestoredAction(Action connectionRestored)
    {
    }

    /// <summary>
    /// True for the primary and POS models and false for the cable model.
    /// </summary>
    public override bool IsBrimetoSSeriesInstrument()
    {
      if (!this.bIsEmulating_Series)
        return this.bIsEmulating_POS_Series;
      else
        return true;
    }

    public override bool IsEltezaPOSInstrument
    {
      get
      {
        return this.bIsEmulating_POS_Series;
      }
    }

    public override bool IsTrackerOutOfLimitedRange()
    {
      return false;
    }

    public override void OnPowerOnEvent(bool bRestart)
    {
    }

    public override void OnPowerOffEvent()
    {
    }

    public override bool SetSearchWindow(double dLeftLimit, double dRightLimit, double dUpperLimit, double dLowerLimit)
    {
      return true;
    }

    /// <summary>
    /// Fills network 2 with channels 1 through 10 in iChannelList[0..9]; the caller's iChannelList
    /// must already hold at least 10 elements, or the loop throws.
    /// </summary>
    public override bool GetRadioNetworkList(ref InstrumentAPIWrapper.RADIONETWORKLIST list)
    {
      list.iNetworkID = 2;
      list.iNumOfChannels = 10;
      for (int index = 0; index < list.iNumOfChannels; ++index)
        list.iChannelList[index] = index + 1;
      return true;
    }

    public override bool SetRadioNetworkList(InstrumentAPIWrapper.RADIONETWORKLIST list)
    {
      return true;
    }

    public override bool SetStartupMode(InstrumentAPIWrapper.STARTUPMODE mode)
    {
      return true;
    }

    public override bool GetStartupMode(ref InstrumentAPIWrapper.STARTUPMODE mode)
    {
      return true;
    }

    public override bool FlashRestart(InstrumentAPIWrapper.RESTARTTYPE type)
    {
      return true;
    }

    public override bool StartCompensatorCalibration()
    {
      return true;
    }

    public override bool StartFindTiltOffset()
    {
      return true;
    }

    public override bool StartCollimation(InstrumentAPIWrapper.COLLIMATIONTYPE type)
    {
      return true;
    }

    public override bool MeasureCollimationC1()
    {
      return true;
    }

    public override bool MeasureCollimationC2()
    {
      return true;
    }

    /// <summary>
    /// Reports zero horizontal, vertical and trunnion errors; all the collimation steps around it
    /// succeed without storing anything.
    /// </summary>
    public override bool FinishCollimation(out double dHCollErr, out double dVCollErr, out double dTrunnionErr)
    {
      dVCollErr = dTrunnionErr = 0.0;
      dHCollErr = 0.0;
      return true;
    }

    public override bool StoreCollimationResults()
    {
      return true;
    }

    public override bool CancelCollimationProcess()
    {
      return true;
    }

    public override bool GetCurrentCollimationErrorH(ref double dErrorH)
    {
      return true;
    }

    public override bool GetCurrentCollimationErrorV(ref double dErrorV)
    {
      return true;
    }

    public override InstrumentAPIWrapper.TSERRORCODE GetLastTsError()
    {
      return InstrumentAPIWrapper.TSERRORCODE.tsErrorUnknown;
    }

    /// <summary>
    /// Reports scan-points mode enabled although EnableScanPointsMode stores nothing.
    /// </summary>
    public override bool IsScanPointsModeEnabled()
    {
      return true;
    }

    public override void EnableScanPointsMode(bool bEnable)
    {
    }

    public override bool SetScanPointsParameters(int iPointCount, int iTimeout)
    {
      return true;
    }

    public override bool AddScanPointsSetupPoint(int iPointIndex, double dTargetHA, double dTargetVA, double dPredictedDistance)
    {
      return true;
    }

    public override int GetScanPointShotCount()
    {
      return 0;
    }

    /// <summary>
    /// Always fails with missing angles and distance, a default DateTime and tick count 0,
    /// consistent with GetScanPointShotCount returning 0.
    /// </summary>
    public override bool GetScanPointShot(int iIndex, out double pdHA, out double pdVA, out double pdSD, out DateTime pShotTimeInUTC, out uint pdwShotTimeTickCount)
    {
      pdHA = NLConstants.NL_MISSING_DOUBLE;
      pdVA = NLConstants.NL_MISSING_DOUBLE;
      pdSD = NLConstants.NL_MISSING_DOUBLE;
      pShotTimeInUTC = new DateTime();
      pdwShotTimeTickCount = 0U;
      return false;
    }

    public override int GetScanPointsMaxSetupPointCount()
    {
      return 0;
    }

    public override bool StopTrackingMode()
    {
      return true;
    }

    public override bool ResumeTrackingMode()
    {
      return true;
    }

    public override bool GetDualEdmEchoDetectedFlag()
    {
      return false;
    }

    /// <summary>
    /// Reached only through BeginInvoke from Initialize, so the timer is created on the UI thread.
    /// </summary>
    private void InitializeMeasAngleTimer_UIThread()
    {
      this.InitializeMeasAngleTimer();
    }

    private void InitializeEmulateMoveTimer_UIThread()
    {
      this.InitializeEmulateMoveTimer();
    }

    /// <summary>
    /// Defines the emulator family GUID and one GUID per model, then builds one InstrumentModel per
    /// model, all in that family. The primary model accepts radio, Bluetooth and cable connections,
    /// the cable model only cable, and the POS model only radio. These are the GUIDs that ModelGuid
    /// is compared with throughout the class.
    /// </summary>
    static EmulatedConnection()
    {
      EmulatedConnection.EmulatorFamilyGuid = new Guid("ad28e78e-884f-43b1-a6d1-b9e6e439ca87");
      EmulatedConnection.PrimaryModelGuid = new Guid("bab02de7-e762-4262-8d52-84ea3c7fea2d");
      EmulatedConnection.CableModelGuid = new Guid("02ac8f03-2419-495e-a11d-9278900bcafe");
      EmulatedConnection.EltezaModelGuid = new Guid("F1C82450-5776-4110-AC2B-2B294004A155");
      InstrumentModel[] instrumentModelArray = new InstrumentModel[3];
      instrumentModelArray[0] = new InstrumentModel(EmulatedConnection.EmulatorFamilyGuid, EmulatedConnection.PrimaryModelGuid, SCS900Strings.Item_Emulator, NLSmartString.FromFixedText("SCANNING TOTAL STATION SERIES"), SupportedConnectionTypes.Radio | SupportedConnectionTypes.Bluetooth | SupportedConnectionTypes.Cable);
      instrumentModelArray[1] = new InstrumentModel(EmulatedConnection.EmulatorFamilyGuid, EmulatedConnection.CableModelGuid, SCS900Strings.Item_Emulator, NLSmartString.FromFixedText("TOTAL STATION"), SupportedConnectionTypes.Cable);
      instrumentModelArray[2] = new InstrumentModel(EmulatedConnection.EmulatorFamilyGuid, EmulatedConnection.EltezaModelGuid, SCS900Strings.Item_Emulator, NLSmartString.FromFixedText("POST TOTAL STATION"), SupportedConnectionTypes.Radio);
      EmulatedConnection.SupportedModels = instrumentModelArray;
    }
  }
}
