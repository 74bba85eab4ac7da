/*
 * Wraps one native instrument connection handle behind the InstrumentConnection contract and
 * forwards most calls to InstrumentAPIWrapper with that handle. The static Connect chooses a
 * connection route from a model id and records that id; the constructor takes the resulting
 * handle, and Initialize must succeed before the other calls are useful. Dispose cancels any
 * tracking operation before it closes the handle and releases Bluetooth. Instrument notifications
 * arrive through HandleDataUpdateMessage, which refreshes the cached angles, distance and shot
 * data, raises the base-class events and calls the warning callbacks registered through the
 * Set…Action methods. A static model table decides which models are offered, which are excluded
 * and which wrapper model code a cable connection uses, and several flags are static and so shared
 * by every instance.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading;
using Brimeto.SCS900.Framework.Position;
using Brimeto.SCS900.Framework.Workflow;
using Brimeto.SCS900.Framework.WorkflowArgs;

namespace Brimeto.SCS900.Driver.Instrument
{
  public class ConstInstApiConnection : InstrumentConnection
  {
    /// <summary>
    /// Message window handle passed to RegisterDataChangedNotification in Initialize. Only
    /// InitStatics sets it, so InitStatics must run before any instance is initialized. It is
    /// static, so every connection registers the same window.
    /// </summary>
    protected static volatile nint m_MsgWndHandle = IntPtr.Zero;

    /// <summary>
    /// Sentinel for "no value". LastHA and LastVA start at it, and InvalidateLastAngles resets them
    /// to it. TurnTo and SetMaxMinDistAndStdDeviation read it as "leave this part out", and angle
    /// and scan outputs are seeded with it. The comparisons use exact ==, so callers must pass this
    /// constant itself and not a computed value that is merely close to it.
    /// </summary>
    private const double UnknownValue = -9.99e+27;

    /// <summary>
    /// Bluetooth device record copied in by SetBluetoothInfo. It is passed by ref to
    /// DeactivateBtDevice when Initialize fails and in Dispose.
    /// </summary>
    private InstrumentAPIWrapper.TS_BLUETOOTHDEVICE m_BtDevice;
    /// <summary>
    /// Model id from the most recent Connect call on any instance. IsBrimetoSSeriesInstrument and
    /// IsEltezaPOSInstrument read it, so when several connections exist they report the model of
    /// the last Connect, which may belong to a different connection.
    /// </summary>
    private static Guid m_ModelId;
    /// <summary>
    /// Native connection handle owned by this object. Initialize zeroes it when setup fails, and
    /// Dispose closes, destroys and zeroes it. Only Initialize, Dispose, GetServiceInfo,
    /// SetKnobMode and SetDR check it for zero; every other method passes it to the wrapper as it
    /// is.
    /// </summary>
    private nint hphDriver;
    /// <summary>
    /// Low-battery callback. It receives a bool by ref, and the value it leaves there decides
    /// whether HandleDataUpdateMessage repeats the warning later.
    /// </summary>
    private DeviceEventHandler m_LowPowerWarningEvent = default;
    private Action m_LowRadioPowerWarningEvent = default;
    /// <summary>
    /// Acknowledgment flag for the polled battery check. Once the callback leaves it true, no
    /// further polled warning is raised until the level reads 50 percent or more, which clears it
    /// again.
    /// </summary>
    private bool m_ckbatt = false;
    /// <summary>
    /// Called when a TSDI_PLUMBOUTOFRANGE notification arrives. GetLevelOffWarningAction also hands
    /// it out.
    /// </summary>
    private Action m_LevelOffWarningEvent;
    /// <summary>
    /// Connection callbacks. HandleDataUpdateMessage calls them only when m_ConnectionLost changes
    /// state, not on every lost or recovered notification.
    /// </summary>
    private Action m_ConnectionLostEvent = default;
    private Action m_ConnectionRestoredEvent = default;
    /// <summary>
    /// bBattAcknowledged holds the callback's answer to an instrument-reported low battery.
    /// bBattFlipNeeded stays true while that answer is false, which makes each later data message
    /// raise the warning again.
    /// </summary>
    private bool bBattAcknowledged = false;
    private bool bBattFlipNeeded = false;
    internal static readonly Guid BrimetoSSeriesModelId;
    internal static readonly Guid BrimetoSSeriesAltModelId;
    internal static readonly Guid MSeriesModelId;
    internal static readonly Guid Dtm400600ModelId;
    internal static readonly Guid Npr302ModelId;
    internal static readonly Guid Npl300600ModelId;
    internal static readonly Guid Ts215ModelId;
    internal static readonly Guid Ts6xxModelId;
    internal static readonly Guid SpectraTs415ModelId;
    internal static readonly Guid SpectraTs515ModelId;
    internal static readonly Guid SpectraFocus6ModelId;
    internal static readonly Guid EltezaPosModelId;
    internal static Guid HiltiPosModelId => EltezaPosModelId;
    internal const string BT_DEFAULT_PIN = "0000";
    /// <summary>
    /// Model table built once in the static constructor. AddSupportedModels and
    /// MapEquipmentCodeToDriver both scan it in order.
    /// </summary>
    private static readonly InstrumentModelEntry[] InstrumentInfo;
    /// <summary>
    /// Reentrancy guards, set only while a battery callback runs. A nested HandleDataUpdateMessage
    /// during the callback skips the same warning. They are static, so one instance's callback also
    /// suppresses another instance's.
    /// </summary>
    private static bool m_batCalled;
    private static bool m_radioBatCalled;
    /// <summary>
    /// True from a lost notification until the next recovered one. It makes the lost and restored
    /// callbacks fire only on a change of state. It is static, shared by all instances and reset by
    /// Initialize.
    /// </summary>
    private static bool m_ConnectionLost;
    /// <summary>
    /// Cached reticle percentage. GetReticlePercentage returns this cache without asking the
    /// instrument, and only a successful SetReticlePercentage updates it.
    /// </summary>
    private int m_nReticlePercentage;
    private EDMMODE m_edmMode;
    /// <summary>
    /// Handle of the running tracking operation, zero when none. StartTrackingMode sets it, and
    /// StopTrackingOperation, SetEdmMode and Dispose cancel and destroy it before zeroing it.
    /// </summary>
    private nint m_ScanHandle;
    private nint m_hBtDevice;
    /// <summary>
    /// Stored tracking mode. SetTrackingMode changes it, but StartTrackingMode does not pass it to
    /// the wrapper.
    /// </summary>
    private InstrumentConnection.TRACKINGMODE m_eTrackingMode;
    private int m_iRadioChannel;
    private int m_iStationAddress;

    private int CurrentReticlePercentage
    {
      get => m_nReticlePercentage;
      set => m_nReticlePercentage = value;
    }

    private EDMMODE CurrentEdmMode
    {
      get => m_edmMode;
      set => m_edmMode = value;
    }

    private nint TrackingHandle
    {
      get => m_ScanHandle;
      set => m_ScanHandle = value;
    }

    private nint BluetoothHandle
    {
      get => m_hBtDevice;
      set => m_hBtDevice = value;
    }

    private InstrumentConnection.TRACKINGMODE CurrentTrackingMode
    {
      get => m_eTrackingMode;
      set => m_eTrackingMode = value;
    }

    /// <summary>
    /// Stored values only. The constructor sets channel 3 and address 2, and nothing in this class
    /// sends them to the instrument; SetRadioSettingsOnInstrument takes its own arguments.
    /// </summary>
    public int RadioChannel
    {
      get => m_iRadioChannel;
      set => m_iRadioChannel = value;
    }

    public int StationAddress
    {
      get => m_iStationAddress;
      set => m_iStationAddress = value;
    }

    /// <summary>
    /// Cached readings. UpdateCurrentAngles and UpdateShotDistance change them only when the
    /// instrument reports a different value. LastSD is not set in the constructor, so it starts at
    /// 0.
    /// </summary>
    public double LastHA { get; private set; }

    public double LastVA { get; private set; }

    public double LastSD { get; private set; }

    /// <summary>
    /// Releases resources in dependency order: first the tracking operation, which needs the open
    /// connection to be cancelled, then the connection, then the Bluetooth device. Each handle is
    /// zeroed after release, so a repeated call skips work already done.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
      if (m_disposed)
        return;
      if (TrackingHandle != IntPtr.Zero)
      {
        // The operation is cancelled through the driver handle before it is destroyed, so this
        // must run while hphDriver is still open.
        InstrumentAPIWrapper.CancelOperation(hphDriver, TrackingHandle);
        InstrumentAPIWrapper.DestroyOperation(TrackingHandle);
        TrackingHandle = IntPtr.Zero;
      }
      if (hphDriver != IntPtr.Zero)
      {
        // CloseConnection comes before DestroyConnection, the same pairing as the registration
        // failure path in Initialize.
        InstrumentAPIWrapper.CloseConnection(hphDriver);
        InstrumentAPIWrapper.DestroyConnection(hphDriver);
        hphDriver = IntPtr.Zero;
      }
      if (BluetoothHandle != IntPtr.Zero)
      {
        InstrumentAPIWrapper.DeactivateBtDevice(ref m_BtDevice, BluetoothHandle);
        BluetoothHandle = IntPtr.Zero;
      }
      base.Dispose(disposing);
    }

    /// <summary>
    /// Unlike LastHA, this queries the instrument on every read. The wrapper's success result is
    /// ignored, so after a failed call the value is whatever the out parameter was given.
    /// </summary>
    public double LastTrunnion
    {
      get
      {
        InstrumentAPIWrapper.GetCurrentTrunnion(hphDriver, out double curTrunnion);
        return curTrunnion;
      }
    }

    public double LastSighting
    {
      get
      {
        InstrumentAPIWrapper.GetCurrentSighting(hphDriver, out double curSighting);
        return curSighting;
      }
    }

    /// <summary>
    /// Time of the last polled battery check. HandleDataUpdateMessage polls at most once per 1000
    /// ms from this point.
    /// </summary>
    private DateTime m_lastBatteryCheck = DateTime.Now;

    /// <summary>
    /// Takes ownership of a handle normally produced by Connect; a zero handle makes Initialize
    /// return false. Angles start at the sentinel, so the first real reading in UpdateCurrentAngles
    /// always raises OnNewHA and OnNewVA. The EDM mode starts as Standard.
    /// </summary>
    public ConstInstApiConnection(nint hConnection)
    {
      RadioChannel = 3;
      LastHA = UnknownValue;
      LastVA = UnknownValue;
      hphDriver = hConnection;
      CurrentReticlePercentage = 0;
      StationAddress = 2;
      BluetoothHandle = IntPtr.Zero;
      CurrentEdmMode = EDMMODE.Standard;
    }

    ~ConstInstApiConnection()
    {
    }

    /// <summary>
    /// Builds a new Guid on each access, always with the same value. It marks the models that
    /// belong to this driver in InstrumentModel entries.
    /// </summary>
    internal static Guid DriverGuid => new Guid("{DF43FF8E-C0C3-4511-8D42-6A6323C61CAB}");

    /// <summary>
    /// True only for this driver's models whose id is one of the nine ids listed. These are exactly
    /// the nine table entries with SortOrder 1, which AddSupportedModels also leaves out. A model
    /// of another driver is never excluded.
    /// </summary>
    internal static bool IsExcludedModel(InstrumentsInterface.InstrumentModel im)
    {
      if (im.DriverId != DriverGuid)
        return false;
      return im.DriverModelId == MSeriesModelId
        || im.DriverModelId == Dtm400600ModelId
        || im.DriverModelId == Npr302ModelId
        || im.DriverModelId == Npl300600ModelId
        || im.DriverModelId == Ts215ModelId
        || im.DriverModelId == SpectraTs415ModelId
        || im.DriverModelId == SpectraTs515ModelId
        || im.DriverModelId == Ts6xxModelId
        || im.DriverModelId == SpectraFocus6ModelId;
    }

    /// <summary>
    /// True for the first two model ids in the table and for EltezaPosModelId. Connect routes these
    /// three through AutoConnect instead of the port-string path.
    /// </summary>
    internal static bool IsBrimetoSSeriesModel(Guid gModel)
    {
      if (!(gModel == BrimetoSSeriesModelId) && !(gModel == BrimetoSSeriesAltModelId))
        return gModel == EltezaPosModelId;
      return true;
    }

    /// <summary>
    /// Appends one InstrumentModel per table entry that is offered. Entries with SortOrder 1 are
    /// skipped, which leaves indexes 0, 1 and 11 of the table. Index 11 is added only when the
    /// application licence check succeeds, so the list gains two or three models and the existing
    /// contents are kept.
    /// </summary>
    internal static void AddSupportedModels(List<InstrumentsInterface.InstrumentModel> list)
    {
      foreach (InstrumentModelEntry entry in InstrumentInfo)
      {
        if (entry.SortOrder == 1)
          continue;
        // The licence check runs only for the EltezaPosModelId entry, and only when that entry is
        // reached in the loop.
        if (entry.DriverModelId == EltezaPosModelId && !InstrumentsInterface.TheInstruments.Application.VerifyLicensedForModule(Framework.Application.SCS900AppModules.Elteza))
          continue;
        list.Add(new InstrumentsInterface.InstrumentModel(DriverGuid, entry.DriverModelId, Notelib.NLSmartString.FromFixedText(entry.ModelName),
                                 Notelib.NLSmartString.FromFixedText(entry.ModelDescription), entry.SupportedConnections));
      }
    }

    /// <summary>
    /// Returns the wrapper model code of the first table entry with a matching id. An unknown id
    /// gives NM_UNKNOWN, which makes Connect return a zero handle. The three AutoConnect models
    /// also carry NM_UNKNOWN, but Connect never maps them.
    /// </summary>
    private static InstrumentAPIWrapper.TS_NIKON_MODEL MapEquipmentCodeToDriver(Guid gModel)
    {
      foreach (InstrumentModelEntry entry in InstrumentInfo)
      {
        if (entry.DriverModelId == gModel)
          return entry.NikonModel;
      }
      return InstrumentAPIWrapper.TS_NIKON_MODEL.NM_UNKNOWN;
    }

    /// <summary>
    /// Hands the Bluetooth device and its handle to this connection. Initialize deactivates them if
    /// setup fails, and Dispose deactivates them otherwise.
    /// </summary>
    public void SetBluetoothInfo(ref InstrumentAPIWrapper.TS_BLUETOOTHDEVICE btDevice, nint btHandle)
    {
      m_BtDevice = btDevice;
      BluetoothHandle = btHandle;
    }

    /// <summary>
    /// Must be called before Initialize on any instance, because Initialize registers notifications
    /// with the window handle stored here.
    /// </summary>
    public static bool InitStatics(nint testHandle)
    {
      m_MsgWndHandle = testHandle;
      return true;
    }

    public static bool DestroyStatics() => true;

    /// <summary>
    /// Returns a connection handle for the given model, or zero. The AutoConnect route passes
    /// comPort and the cancel event and ignores hDriver. Other models are mapped to a wrapper model
    /// code, and an unmapped id returns zero without recording the model.
    /// </summary>
    public static nint Connect(nint hDriver, Guid modelId, int comPort, nint cancelEventHandle)
    {
      nint hConnection;
      if (IsBrimetoSSeriesModel(modelId))
      {
        hConnection = InstrumentAPIWrapper.AutoConnect(false, comPort, false, cancelEventHandle, true);
      }
      else
      {
        InstrumentAPIWrapper.TS_NIKON_MODEL model = MapEquipmentCodeToDriver(modelId);
        if (model == InstrumentAPIWrapper.TS_NIKON_MODEL.NM_UNKNOWN)
          return IntPtr.Zero;
        // The connection string is the port name, a comma, then a fixed driver-type prefix
        // followed by the model code's integer value; comPort 4 gives a string starting "COM4,".
        // Convert.ToString on an int uses the current culture, which for plain integers gives
        // ordinary digits.
        string portName = "COM" + Convert.ToString(comPort);
        string driverType = "NIKON" + Convert.ToString((int) model);
        hConnection = InstrumentAPIWrapper.Connect(hDriver, portName + "," + driverType, IntPtr.Zero);
      }
      // Recorded even when the AutoConnect route returned zero, and shared with every other
      // instance because the field is static.
      m_ModelId = modelId;
      return hConnection;
    }

    /// <summary>
    /// Brings a fresh connection into a known state. It initializes the instrument, then registers
    /// for data-change messages, then pushes the cached settings. Either setup failure releases the
    /// handle, deactivates any Bluetooth device and returns false, so a failed object should not be
    /// used further. Success also clears the shared connection-lost flag.
    /// </summary>
    public override bool Initialize()
    {
      if (hphDriver == IntPtr.Zero)
        return false;
      if (!InstrumentAPIWrapper.InitializeInstrument(hphDriver))
      {
        // On this path the connection is destroyed without CloseConnection, unlike the
        // registration failure below.
        InstrumentAPIWrapper.DestroyConnection(hphDriver);
        hphDriver = IntPtr.Zero;
        if (BluetoothHandle != IntPtr.Zero)
          InstrumentAPIWrapper.DeactivateBtDevice(ref m_BtDevice, BluetoothHandle);
        return false;
      }
      if (!InstrumentAPIWrapper.RegisterDataChangedNotification(hphDriver, m_MsgWndHandle, IntPtr.Zero))
      {
        InstrumentAPIWrapper.CloseConnection(hphDriver);
        InstrumentAPIWrapper.DestroyConnection(hphDriver);
        hphDriver = IntPtr.Zero;
        if (BluetoothHandle != IntPtr.Zero)
          InstrumentAPIWrapper.DeactivateBtDevice(ref m_BtDevice, BluetoothHandle);
        return false;
      }
      // Reapplies the cached reticle value, 0 on a fresh object, which switches illumination off.
      SetReticlePercentage(CurrentReticlePercentage);
      // The constructor already set CurrentEdmMode to Standard and bAlwaysSet is false, so this
      // call returns at its first check and sends nothing to the instrument unless the cached mode
      // was changed earlier.
      SetEdmMode(EDMMODE.Standard, false, false);
      // Reads the saved horizontal-angle adjustment from the workflow arguments. On success
      // SetCurrentHAAdjust writes the instrument's own value back to the same argument.
      SetCurrentHAAdjust(ConnectInstrumentArgs.HAAdjust.DoubleValue);
      // Loads the current angles and distance so the cached values and events start from real
      // readings.
      UpdateAnglesAndDistance();
      if (IsEltezaPOSInstrument)
        InstrumentAPIWrapper.SetTargetLostScanTime(hphDriver, 0);
      m_ConnectionLost = false;
      return true;
    }

    /// <summary>
    /// On a failed query, bOn is forced to false whatever the wrapper wrote.
    /// </summary>
    public override bool GetCompensatorState(out bool bOn)
    {
      if (!InstrumentAPIWrapper.GetCompensatorStatus(hphDriver, out bOn))
      {
        bOn = false;
        return false;
      }
      return true;
    }

    public override bool SetCompensatorState(bool bOn)
    {
      // true calls InitializeCompensator and false calls DisableCompensator.
      return bOn ? InstrumentAPIWrapper.InitializeCompensator(hphDriver) : InstrumentAPIWrapper.DisableCompensator(hphDriver);
    }

    public override bool GetReticlePercentage(out int percentage)
    {
      percentage = CurrentReticlePercentage;
      return true;
    }

    /// <summary>
    /// A value of 0 switches illumination off and any other value switches it on, and that call's
    /// result is ignored. The percentage is then sent with no range check. The cache and the
    /// OnNewReticlePercentage event change only when that second call succeeds. A negative value
    /// becomes a very large uint in the event.
    /// </summary>
    public override bool SetReticlePercentage(int percentage)
    {
      if (percentage == 0)
        InstrumentAPIWrapper.SetReticleIlluminationMode(hphDriver, false);
      else
        InstrumentAPIWrapper.SetReticleIlluminationMode(hphDriver, true);
      if (!InstrumentAPIWrapper.SetReticleIlluminationPercentage(hphDriver, percentage))
        return false;
      CurrentReticlePercentage = percentage;
      OnNewReticlePercentage((uint) percentage);
      return true;
    }

    public override bool SetLaserPointerState(bool bOn)
    {
      bool ret = InstrumentAPIWrapper.SetLaserPointerState(hphDriver, bOn);
      if (ret)
        OnNewLaserPointerOnOff(bOn);
      return ret;
    }

    public override uint GetMaxLaserPlummetState() => 5;

    /// <summary>
    /// Accepts 0 to 5. Zero sends "off", and any other value sends "on" together with the level;
    /// for example 3 gives on with level 3. A value of 6 or more returns false without calling the
    /// instrument.
    /// </summary>
    public override bool SetLaserPlummetState(uint newState)
    {
      uint maxLaserPlummetState = GetMaxLaserPlummetState();
      if (newState > maxLaserPlummetState)
        return false;
      int on = newState <= 0U ? 0 : 1;

      return InstrumentAPIWrapper.SetLaserPlummetState(hphDriver, on != 0, newState);
    }

    public override bool GetLaserPointerState() => InstrumentAPIWrapper.GetLaserPointerState(hphDriver);

    public override bool GetPrismSignalState(out bool bOn)
    {
      bOn = InstrumentAPIWrapper.GetPrismSignal(hphDriver);
      return true;
    }

    public override bool GetPrismLockedState(out bool bLocked)
    {
      bLocked = InstrumentAPIWrapper.GetTargetLockStatus(hphDriver) != 0;
      return true;
    }

    public override uint GetNumTracklightModes() => InstrumentAPIWrapper.GetNumTracklightModes(hphDriver);

    public override bool SetTracklightState(uint newState)
    {
      // Only states 0 to 2 are accepted, whatever GetNumTracklightModes reports. The event fires
      // only after the instrument accepts the mode.
      if (newState > 2U)
        return false;
      if (!InstrumentAPIWrapper.SetTracklightMode(hphDriver, (int) newState))
        return false;
      OnNewTracklightState(newState);
      return true;
    }

    public override uint GetTracklightState() => (uint) InstrumentAPIWrapper.GetTracklightMode(hphDriver);

    public bool IsInstrumentLevel() => InstrumentAPIWrapper.IsInstrumentLevel(hphDriver);

    public bool HasLevelingData(out bool leveling)
    {
      leveling = InstrumentAPIWrapper.HasLevelingData(hphDriver);
      return true;
    }

    /// <summary>
    /// Sends both modes in one call, then raises OnNewAutolockState whatever that call returned.
    /// The state is true only for AUTOLOCK, so a failed switch to AUTOLOCK still reports autolock
    /// on.
    /// </summary>
    internal override bool ApplyServoAndPrismMode(
      InstrumentAPIWrapper.SERVOMODE eServoMode,
      InstrumentAPIWrapper.PRISM_MODE ePrismMode)
    {
      bool result = InstrumentAPIWrapper.SetServoMode(hphDriver, eServoMode, ePrismMode);
      bool newLockMode;
      switch (eServoMode)
      {
        case InstrumentAPIWrapper.SERVOMODE.AUTOLOCK:
          newLockMode = true;
          break;
        default:
          newLockMode = false;
          break;
      }
      OnNewAutolockState(newLockMode);
      return result;
    }

    public override bool GetServoMode(out InstrumentAPIWrapper.SERVOMODE eServoMode) => InstrumentAPIWrapper.GetServoMode(hphDriver, out eServoMode);

    public override bool IsLockedOnTarget() => InstrumentAPIWrapper.IsTargetLocked(hphDriver);

    public override int GetTargetLockedStatus() => InstrumentAPIWrapper.GetTargetLockStatus(hphDriver);

    public override void SetTargetLockedStatus(bool bLocked)
    {
    }

    /// <summary>
    /// Any non-zero mode counts as on. A failed query returns false with bOn false.
    /// </summary>
    public override bool GetDRState(out bool bOn)
    {
      int pMode;
      if (!InstrumentAPIWrapper.GetDRMode(hphDriver, out pMode))
      {
        bOn = false;
        return false;
      }
      bOn = pMode != 0;
      return true;
    }

    public override EDMMODE GetEdmMode() => CurrentEdmMode;

    /// <summary>
    /// Returns true without contacting the instrument when the mode is unchanged, unless bAlwaysSet
    /// is true. Otherwise it drops any tracking operation, sends the new mode and, for Tracking,
    /// starts a new tracking operation. The cache and OnNewEdmState change only on success, so a
    /// failure leaves the previous mode recorded even though the instrument may have changed.
    /// </summary>
    public override bool SetEdmMode(EDMMODE edmMode, bool bWaitForFinish, bool bAlwaysSet)
    {
      if (edmMode == GetEdmMode() && !bAlwaysSet)
        return true;
      // Any running tracking operation is always cancelled first, even when switching into
      // Tracking; a fresh one is started below.
      if (TrackingHandle != IntPtr.Zero)
      {
        InstrumentAPIWrapper.CancelOperation(hphDriver, TrackingHandle);
        InstrumentAPIWrapper.DestroyOperation(TrackingHandle);
        TrackingHandle = IntPtr.Zero;
      }
      InstrumentAPIWrapper.EDMMODE mode;
      switch (edmMode)
      {
        case EDMMODE.Standard:
          mode = InstrumentAPIWrapper.EDMMODE.STANDARD;
          break;
        case EDMMODE.Tracking:
          mode = InstrumentAPIWrapper.EDMMODE.TRACKING;
          break;
        default:
          // EDMMODE values other than Standard and Tracking are sent as STANDARD, but they are
          // still cached as the requested value.
          mode = InstrumentAPIWrapper.EDMMODE.STANDARD;
          break;
      }
      if (!InstrumentAPIWrapper.SetEDMMode(hphDriver, mode, bWaitForFinish))
        return false;
      if (edmMode == EDMMODE.Tracking)
      {
        StartTrackingMode();
        // CanTakeTrackingMeasurements maps to the servo capability in IsInstrumentCapable. A servo
        // instrument whose tracking operation failed to start is returned to STANDARD and reported
        // as failed. A non-servo instrument keeps Tracking even with a zero handle.
        if (IsInstrumentCapable(InstrumentCapabilities.CanTakeTrackingMeasurements) && TrackingHandle == IntPtr.Zero)
        {
          InstrumentAPIWrapper.SetEDMMode(hphDriver, InstrumentAPIWrapper.EDMMODE.STANDARD, bWaitForFinish);
          return false;
        }
      }
      CurrentEdmMode = edmMode;
      OnNewEdmState(edmMode);
      return true;
    }

    /// <summary>
    /// Sets the reflector mode, then the prism constant when the instrument applies prism constants
    /// itself. With DR on the constant sent is 0; otherwise the current prism type's constant is
    /// multiplied by 1000, so 0.03 is sent as 30. A failure in either step returns false, and the
    /// first step is not undone.
    /// </summary>
    public override bool SetMeasureMode(bool bUseDRMode, InstrumentAPIWrapper.PRISM_MODE ePrismMode, int targetId)
    {
      if (!InstrumentAPIWrapper.SetDRMode(hphDriver, bUseDRMode, targetId, ePrismMode))
        return false;
      if (IsInstrumentCapable(InstrumentCapabilities.AdjustsForPrismConstants) && !InstrumentAPIWrapper.SetInstrumentPrismConstant(hphDriver, (bUseDRMode ? 0.0 : InstrumentsInterface.TheInstruments.GetPrismConstant(InstrumentsInterface.TheInstruments.GetCurrentPrismType())) * 1000.0))
      {
        return false;
      }
      return true;
    }

    public override bool GetBatteryInUse(out uint batteryId) => InstrumentAPIWrapper.GetBatteryInUse(hphDriver, out batteryId);

    public override bool GetBatteryLevel(uint batteryId, out uint batteryPercent) => InstrumentAPIWrapper.GetBatteryLevel(hphDriver, batteryId, out batteryPercent);

    /// <summary>
    /// Starts an asynchronous measurement and wraps its operation handle. Unlike SetEdmMode, an
    /// unmapped EDMMODE returns null here instead of falling back to STANDARD, and a zero operation
    /// handle also returns null.
    /// </summary>
    public override InstrumentCommand TakeMeasurementAsync(EDMMODE edmMode)
    {
      InstrumentAPIWrapper.EDMMODE mode;
      switch (edmMode)
      {
        case EDMMODE.Standard:
          mode = InstrumentAPIWrapper.EDMMODE.STANDARD;
          break;
        case EDMMODE.Tracking:
          mode = InstrumentAPIWrapper.EDMMODE.TRACKING;
          break;
        default:
          return null;
      }
      nint hOperation = InstrumentAPIWrapper.TakeMeasurementAsync(hphDriver, mode);
      if (hOperation == IntPtr.Zero)
        return null;
      return new ApiOperationCommand(this.hphDriver, hOperation);
    }

    public override bool FlipScope() => InstrumentAPIWrapper.Flip(hphDriver, true);

    /// <summary>
    /// The wrapper takes a direction and a positive angle. A negative input turns left by its
    /// magnitude, so -15 becomes TURNLEFT with 15; zero and positive values turn right. The call
    /// always waits for the turn to finish.
    /// </summary>
    public override bool TurnHorizontally(double relativeAngleToTurnTo)
    {
      InstrumentAPIWrapper.TURNTYPE turnType = InstrumentAPIWrapper.TURNTYPE.TURNRIGHT;
      if (relativeAngleToTurnTo < 0.0)
      {
        turnType = InstrumentAPIWrapper.TURNTYPE.TURNLEFT;
        relativeAngleToTurnTo *= -1.0;
      }
      return InstrumentAPIWrapper.Turn(hphDriver, turnType, relativeAngleToTurnTo, true);
    }

    /// <summary>
    /// UnknownValue in HA turns only vertically, and UnknownValue in VA turns only horizontally.
    /// Both unknown returns false without any call. TurnSlow is passed only when both angles are
    /// given.
    /// </summary>
    public override bool TurnTo(double HA, double VA, bool TurnSlow, bool WaitForFinish)
    {
      bool turned;
      if (HA == UnknownValue)
      {
        turned = VA != UnknownValue ? InstrumentAPIWrapper.SetPositionV(hphDriver, VA, WaitForFinish) : false;
      }
      else if (VA == UnknownValue)
      {
        turned = InstrumentAPIWrapper.SetPositionH(hphDriver, HA, WaitForFinish);
      }
      else
      {
        turned = InstrumentAPIWrapper.SetPosition(hphDriver, HA, VA, WaitForFinish, TurnSlow);
      }
      if (turned)
        Thread.Sleep(500);
      return turned;
    }

    /// <summary>
    /// Always returns true; the wrapper's result is ignored, so ppm is whatever the wrapper wrote.
    /// </summary>
    public override bool GetPPM(out int ppm)
    {
      InstrumentAPIWrapper.GetPPM(hphDriver, out ppm);
      return true;
    }

    /// <summary>
    /// Only the rounded ppm carries a value; the two preceding arguments get the sentinel.
    /// Math.Round rounds halves to the nearest even number, so 2.5 sends 2 and 3.5 sends 4.
    /// </summary>
    public override bool SetPPM(double dPPM) => InstrumentAPIWrapper.SetAtmosphericCorrectionFactor(hphDriver, UnknownValue, UnknownValue, (int) Math.Round(dPPM));

    public override bool CalculatePPM(double dTempInC, double dPressureInMBar, out double dPPM) => InstrumentAPIWrapper.CalculatePPM(hphDriver, dTempInC, dPressureInMBar, out dPPM);

    /// <summary>
    /// Unlike TakeMeasurementAsync, this wraps whatever handle the wrapper returns, zero included.
    /// </summary>
    public InstrumentCommand StartMeasurement(InstrumentAPIWrapper.EDMMODE eMode) => new ApiOperationCommand(hphDriver, InstrumentAPIWrapper.TakeMeasurementAsync(hphDriver, eMode));

    private void UpdateAnglesAndDistance()
    {
      UpdateCurrentAngles();
      UpdateShotDistance();
    }

    public override void GetLastAngles(out double dHA, out double dVA)
    {
      dHA = LastHA;
      dVA = LastVA;
    }

    /// <summary>
    /// Both outputs are seeded with the sentinel and passed by ref, so a failed call can leave them
    /// at UnknownValue.
    /// </summary>
    public override bool MeasureAngles(out double dHA, out double dVA)
    {
      dHA = UnknownValue;
      dVA = UnknownValue;
      return InstrumentAPIWrapper.MeasureAngles(hphDriver, ref dHA, ref dVA);
    }

    /// <summary>
    /// Translates the interface prism mode to the wrapper's value of the same name. Any other mode
    /// returns false without calling the instrument.
    /// </summary>
    public override bool SetTargetId(int iId, InstrumentsInterface.PrismModes targetMode)
    {
      InstrumentAPIWrapper.PRISM_MODE ePrismMode = InstrumentAPIWrapper.PRISM_MODE.IM_PRISM;
      switch (targetMode)
      {
        case InstrumentsInterface.PrismModes.IM_PRISM:
          ePrismMode = InstrumentAPIWrapper.PRISM_MODE.IM_PRISM;
          break;
        case InstrumentsInterface.PrismModes.IM_SIMPLE_ID:
          ePrismMode = InstrumentAPIWrapper.PRISM_MODE.IM_SIMPLE_ID;
          break;
        case InstrumentsInterface.PrismModes.IM_SIMPLE_ID_MEASURE:
          ePrismMode = InstrumentAPIWrapper.PRISM_MODE.IM_SIMPLE_ID_MEASURE;
          break;
        case InstrumentsInterface.PrismModes.IM_LIGHTHOUSE:
          ePrismMode = InstrumentAPIWrapper.PRISM_MODE.IM_LIGHTHOUSE;
          break;
        case InstrumentsInterface.PrismModes.IM_OSCAR:
          ePrismMode = InstrumentAPIWrapper.PRISM_MODE.IM_OSCAR;
          break;
        case InstrumentsInterface.PrismModes.IM_SPLIT:
          ePrismMode = InstrumentAPIWrapper.PRISM_MODE.IM_SPLIT;
          break;
        case InstrumentsInterface.PrismModes.IM_LIGHTHOUSE_SEMI_ACTIVE:
          ePrismMode = InstrumentAPIWrapper.PRISM_MODE.IM_LIGHTHOUSE_SEMI_ACTIVE;
          break;
        case InstrumentsInterface.PrismModes.IM_AT360:
          ePrismMode = InstrumentAPIWrapper.PRISM_MODE.IM_AT360;
          break;
        default:
          return false;
      }
      return InstrumentAPIWrapper.SetTargetId(hphDriver, iId, ePrismMode);
    }

    public override bool ScanTrackerChannel(ref int piId) => InstrumentAPIWrapper.ScanTrackerChannel(hphDriver, ref piId);

    public override bool GetInstrumentPrismConstant(out double prismConstant)
    {
      // The wrapper receives this seed by ref and may overwrite it; the result says whether the
      // read succeeded.
      prismConstant = 100000.0;
      return InstrumentAPIWrapper.GetInstrumentPrismConstant(hphDriver, ref prismConstant);
    }

    public override bool SetInstrumentPrismConstant(double prismConstant) => InstrumentAPIWrapper.SetInstrumentPrismConstant(hphDriver, prismConstant);

    /// <summary>
    /// Reads both tilt values live; both wrapper results are ignored.
    /// </summary>
    public override void GetLastTiltAngles(out double dTrunnion, out double dSighting)
    {
      InstrumentAPIWrapper.GetCurrentTrunnion(hphDriver, out dTrunnion);
      InstrumentAPIWrapper.GetCurrentSighting(hphDriver, out dSighting);
    }

    public override InstrumentCommand StartLevelingData()
    {
      // The same pattern as SearchAsync and JoystickTurnAsync: null when no operation could be
      // started, otherwise a command that owns the new operation handle.
      nint hOperation = InstrumentAPIWrapper.StartLevelingData(hphDriver);
      if (hOperation == IntPtr.Zero)
        return null;
      return new ApiOperationCommand(this.hphDriver, hOperation);
    }

    public override InstrumentCommand SearchAsync(
      double dHorizontalRange,
      double dVerticalRange,
      bool bAutoLockMode,
      uint dwTimeout)
    {
      nint hOperation = InstrumentAPIWrapper.SearchAsyncEx(hphDriver, dHorizontalRange, dVerticalRange, bAutoLockMode, dwTimeout);
      if (hOperation == IntPtr.Zero)
        return null;
      return new ApiOperationCommand(this.hphDriver, hOperation);
    }

    /// <summary>
    /// Maps each interface capability to one wrapper capability flag and asks the instrument each
    /// time; nothing is cached. Unlisted capabilities return false.
    /// </summary>
    public override bool IsInstrumentCapable(InstrumentCapabilities capability)
    {
      switch (capability)
      {
        case InstrumentCapabilities.CanTakeTrackingMeasurements:
          // Tracking measurements are reported through the servo flag, which SetEdmMode depends
          // on.
          return InstrumentAPIWrapper.IsDeviceCapable(hphDriver, InstrumentAPIWrapper.TS_CAPABILITIES.tsHasServo);
        case InstrumentCapabilities.UhfRadio:
          return InstrumentAPIWrapper.IsDeviceCapable(hphDriver, InstrumentAPIWrapper.TS_CAPABILITIES.tsHasUHFRadio);
        case InstrumentCapabilities.WifiRadio:
          return InstrumentAPIWrapper.IsDeviceCapable(hphDriver, InstrumentAPIWrapper.TS_CAPABILITIES.tsHasWiFiRadio);
        case InstrumentCapabilities.Tracker:
          return InstrumentAPIWrapper.IsDeviceCapable(hphDriver, InstrumentAPIWrapper.TS_CAPABILITIES.tsHasTracker);
        case InstrumentCapabilities.CanDoDirectReflex:
          return InstrumentAPIWrapper.IsDeviceCapable(hphDriver, InstrumentAPIWrapper.TS_CAPABILITIES.tsSupportsDirectReflect);
        case InstrumentCapabilities.CanDoRemoteTargetIdentification:
          return InstrumentAPIWrapper.IsDeviceCapable(hphDriver, InstrumentAPIWrapper.TS_CAPABILITIES.tsSupportsRMTId);
        case InstrumentCapabilities.CanDoPrecisionTrackingMeasurements:
          return InstrumentAPIWrapper.IsDeviceCapable(hphDriver, InstrumentAPIWrapper.TS_CAPABILITIES.tsSupportsPrecisionTracking);
        case InstrumentCapabilities.IsDRStandard:
          return InstrumentAPIWrapper.IsDeviceCapable(hphDriver, InstrumentAPIWrapper.TS_CAPABILITIES.tsIsDRStandard);
        case InstrumentCapabilities.CanDoWeakSignalMode:
          return InstrumentAPIWrapper.IsDeviceCapable(hphDriver, InstrumentAPIWrapper.TS_CAPABILITIES.tsSupportsWeakSignalMode);
        case InstrumentCapabilities.CanSetDRRange:
          return InstrumentAPIWrapper.IsDeviceCapable(hphDriver, InstrumentAPIWrapper.TS_CAPABILITIES.tsSupportsDRRangeSetting);
        case InstrumentCapabilities.CanSetDRStdDev:
          return InstrumentAPIWrapper.IsDeviceCapable(hphDriver, InstrumentAPIWrapper.TS_CAPABILITIES.tsSupportsDRStdDevSetting);
        case InstrumentCapabilities.CanDoDRLongRange:
          return InstrumentAPIWrapper.IsDeviceCapable(hphDriver, InstrumentAPIWrapper.TS_CAPABILITIES.tsSupportsDRLongRange);
        case InstrumentCapabilities.CanDoPrismLongRange:
          return InstrumentAPIWrapper.IsDeviceCapable(hphDriver, InstrumentAPIWrapper.TS_CAPABILITIES.tsSupportsPrismLongRange);
        case InstrumentCapabilities.IsOrionOrPOS:
          return InstrumentAPIWrapper.IsDeviceCapable(hphDriver, InstrumentAPIWrapper.TS_CAPABILITIES.tsIsOrionOrPOS);
        case InstrumentCapabilities.CanSetSignalVolume:
          return InstrumentAPIWrapper.IsDeviceCapable(hphDriver, InstrumentAPIWrapper.TS_CAPABILITIES.tsSupportsSignalVolume);
        case InstrumentCapabilities.CanSearchForPassiveTargets:
          return InstrumentAPIWrapper.IsDeviceCapable(hphDriver, InstrumentAPIWrapper.TS_CAPABILITIES.tsSupportsPassiveTargets);
        case InstrumentCapabilities.CanJoystick:
          return InstrumentAPIWrapper.IsDeviceCapable(hphDriver, InstrumentAPIWrapper.TS_CAPABILITIES.tsSupportsJoystickTurn);
        case InstrumentCapabilities.HasPressureSensor:
          return InstrumentAPIWrapper.IsDeviceCapable(hphDriver, InstrumentAPIWrapper.TS_CAPABILITIES.tsHasPressureSensor);
        case InstrumentCapabilities.CanBeRemoteControlled:
          return InstrumentAPIWrapper.IsDeviceCapable(hphDriver, InstrumentAPIWrapper.TS_CAPABILITIES.tsSupportsRemoteOperation);
        case InstrumentCapabilities.CanDoServo:
          return InstrumentAPIWrapper.IsDeviceCapable(hphDriver, InstrumentAPIWrapper.TS_CAPABILITIES.tsSupportsServo);
        case InstrumentCapabilities.CanDoTrackligthsLock:
          return InstrumentAPIWrapper.IsDeviceCapable(hphDriver, InstrumentAPIWrapper.TS_CAPABILITIES.tsSupportsTrackLightLock);
        case InstrumentCapabilities.CanSearchFastAndSlow:
          return InstrumentAPIWrapper.IsDeviceCapable(hphDriver, InstrumentAPIWrapper.TS_CAPABILITIES.tsSupportsFastSlowSearch);
        case InstrumentCapabilities.CanHaveKnobModes:
          return InstrumentAPIWrapper.IsDeviceCapable(hphDriver, InstrumentAPIWrapper.TS_CAPABILITIES.tsSupportsKnobMode);
        case InstrumentCapabilities.BTRadio:
          return InstrumentAPIWrapper.IsDeviceCapable(hphDriver, InstrumentAPIWrapper.TS_CAPABILITIES.tsSupportsBT);
        // MT900Interference and MT900ShowingDate query the same flag, so they always agree.
        case InstrumentCapabilities.MT900Interference:
          return InstrumentAPIWrapper.IsDeviceCapable(hphDriver, InstrumentAPIWrapper.TS_CAPABILITIES.tsSupportsMT900);
        case InstrumentCapabilities.MT900ShowingDate:
          return InstrumentAPIWrapper.IsDeviceCapable(hphDriver, InstrumentAPIWrapper.TS_CAPABILITIES.tsSupportsMT900);
        case InstrumentCapabilities.Has16Targets:
          return InstrumentAPIWrapper.IsDeviceCapable(hphDriver, InstrumentAPIWrapper.TS_CAPABILITIES.tsSupports16TargetIds);
        case InstrumentCapabilities.IsBatteryLimited:
          return InstrumentAPIWrapper.IsDeviceCapable(hphDriver, InstrumentAPIWrapper.TS_CAPABILITIES.tsSupportsExternalBatteryLimit);
        case InstrumentCapabilities.CanSendStakeoutData:
          return InstrumentAPIWrapper.IsDeviceCapable(hphDriver, InstrumentAPIWrapper.TS_CAPABILITIES.tsSupportsSendingStakeoutData);
        case InstrumentCapabilities.IsFelix:
          return InstrumentAPIWrapper.IsDeviceCapable(hphDriver, InstrumentAPIWrapper.TS_CAPABILITIES.tsIsFelix);
        case InstrumentCapabilities.HasTrackerLimited:
          return InstrumentAPIWrapper.IsDeviceCapable(hphDriver, InstrumentAPIWrapper.TS_CAPABILITIES.tsSupportsTrackerLimitedRange);
        case InstrumentCapabilities.IsLighthouse:
          return InstrumentAPIWrapper.IsDeviceCapable(hphDriver, InstrumentAPIWrapper.TS_CAPABILITIES.tsSupportsLighthouseTarget);
        case InstrumentCapabilities.IsFelixMC:
          return InstrumentAPIWrapper.IsDeviceCapable(hphDriver, InstrumentAPIWrapper.TS_CAPABILITIES.tsIsFelixMC);
        case InstrumentCapabilities.SupportsSplitTargets:
          return InstrumentAPIWrapper.IsDeviceCapable(hphDriver, InstrumentAPIWrapper.TS_CAPABILITIES.tsSupportsSplitVersionTargetMode);
        case InstrumentCapabilities.HasServiceWarning:
          return InstrumentAPIWrapper.IsDeviceCapable(hphDriver, InstrumentAPIWrapper.TS_CAPABILITIES.tsSupportsServiceWarning);
        case InstrumentCapabilities.Supports10HzMode:
          return InstrumentAPIWrapper.IsDeviceCapable(hphDriver, InstrumentAPIWrapper.TS_CAPABILITIES.tsSupports10HzMode);
        case InstrumentCapabilities.Supports20HzMode:
          return InstrumentAPIWrapper.IsDeviceCapable(hphDriver, InstrumentAPIWrapper.TS_CAPABILITIES.tsSupports20HzMode);
        case InstrumentCapabilities.SupportsStartupMode:
          return InstrumentAPIWrapper.IsDeviceCapable(hphDriver, InstrumentAPIWrapper.TS_CAPABILITIES.tsSupportsStartupMode);
        case InstrumentCapabilities.IsConstructionInstrument:
          return InstrumentAPIWrapper.IsDeviceCapable(hphDriver, InstrumentAPIWrapper.TS_CAPABILITIES.tsIsConstructionInstrument);
        case InstrumentCapabilities.IsFelixMCOEM:
          return InstrumentAPIWrapper.IsDeviceCapable(hphDriver, InstrumentAPIWrapper.TS_CAPABILITIES.tsIsFelixMC_OEM);
        case InstrumentCapabilities.SupportsMonitoring:
          return InstrumentAPIWrapper.IsDeviceCapable(hphDriver, InstrumentAPIWrapper.TS_CAPABILITIES.tsSupportsMonitoring);
        case InstrumentCapabilities.SupportsPointScan:
          return InstrumentAPIWrapper.IsDeviceCapable(hphDriver, InstrumentAPIWrapper.TS_CAPABILITIES.tsSupportsPointScanning);
        case InstrumentCapabilities.IsSurveyInstrument:
          return InstrumentAPIWrapper.IsDeviceCapable(hphDriver, InstrumentAPIWrapper.TS_CAPABILITIES.tsIsSurveyInstrument);
        case InstrumentCapabilities.IsBuildingInstrument:
          return InstrumentAPIWrapper.IsDeviceCapable(hphDriver, InstrumentAPIWrapper.TS_CAPABILITIES.tsIsBuildingConstructionInstrument);
        case InstrumentCapabilities.Face2DisplayRemoved:
          return InstrumentAPIWrapper.IsDeviceCapable(hphDriver, InstrumentAPIWrapper.TS_CAPABILITIES.tsFace2DisplayRemoved);
        case InstrumentCapabilities.RestrictedMaxDistance:
          return InstrumentAPIWrapper.IsDeviceCapable(hphDriver, InstrumentAPIWrapper.TS_CAPABILITIES.tsMaxDistance);
        case InstrumentCapabilities.HasTracklight:
          return InstrumentAPIWrapper.IsDeviceCapable(hphDriver, InstrumentAPIWrapper.TS_CAPABILITIES.tsHasTracklight);
        case InstrumentCapabilities.IsSomeATS:
          return InstrumentAPIWrapper.IsDeviceCapable(hphDriver, InstrumentAPIWrapper.TS_CAPABILITIES.tsIs5600OrATS);
        case InstrumentCapabilities.SupportsCustomPPM:
          return InstrumentAPIWrapper.IsDeviceCapable(hphDriver, InstrumentAPIWrapper.TS_CAPABILITIES.tsSupportsCustomPPM);
        case InstrumentCapabilities.SupportsLaserPlummet:
          return InstrumentAPIWrapper.IsDeviceCapable(hphDriver, InstrumentAPIWrapper.TS_CAPABILITIES.tsSupportsLaserPlummet);
        case InstrumentCapabilities.SupportsLighthouseSemiActiveMode:
          return InstrumentAPIWrapper.IsDeviceCapable(hphDriver, InstrumentAPIWrapper.TS_CAPABILITIES.tsSupportsLighthouseSemiActiveMode);
        case InstrumentCapabilities.CanDoLeveling:
          return InstrumentAPIWrapper.IsDeviceCapable(hphDriver, InstrumentAPIWrapper.TS_CAPABILITIES.tsSupportsLeveling);
        case InstrumentCapabilities.AdjustsForPrismConstants:
          return InstrumentAPIWrapper.IsDeviceCapable(hphDriver, InstrumentAPIWrapper.TS_CAPABILITIES.tsAdjustsForPrismConstants);
        case InstrumentCapabilities.HasClass3LaserOrHigher:
          return InstrumentAPIWrapper.IsDeviceCapable(hphDriver, InstrumentAPIWrapper.TS_CAPABILITIES.tsHasClass3LaserOrAbove);
        case InstrumentCapabilities.CanStoreStationInfo:
          return InstrumentAPIWrapper.IsDeviceCapable(hphDriver, InstrumentAPIWrapper.TS_CAPABILITIES.tsCanStoreStationInfo);
        case InstrumentCapabilities.CanSendLowBatteryWarnings:
          return InstrumentAPIWrapper.IsDeviceCapable(hphDriver, InstrumentAPIWrapper.TS_CAPABILITIES.tsCanSendLowBatteryWarnings);
        case InstrumentCapabilities.IsDRTrackingAndMeasuringWithLaser:
          return InstrumentAPIWrapper.IsDeviceCapable(hphDriver, InstrumentAPIWrapper.TS_CAPABILITIES.tsDRTrackingRequiresLaserLight);
        default:
          return false;
      }
    }

    /// <summary>
    /// After this, the next successful UpdateCurrentAngles raises both angle events, because any
    /// real reading differs from the sentinel.
    /// </summary>
    public override void InvalidateLastAngles()
    {
      LastHA = UnknownValue;
      LastVA = UnknownValue;
    }

    /// <summary>
    /// Raises OnNewHA and OnNewVA only for the angle that changed, using an exact comparison. A
    /// failed read leaves the cache and events untouched. Both TSDI_HA and TSDI_VA notifications
    /// call this, so one change may be checked twice; the second check finds no difference.
    /// </summary>
    public void UpdateCurrentAngles()
    {
      if (!InstrumentAPIWrapper.GetLastAngles(hphDriver, out double dHA, out double dVA))
        return;
      if (dHA != LastHA)
      {
        LastHA = dHA;
        OnNewHA(LastHA);
      }
      if (dVA == LastVA)
        return;
      // The cache is updated inside the argument, so the event receives the new value.
      OnNewVA(LastVA = dVA);
    }

    /// <summary>
    /// Raises OnNewSD only when the read succeeds and the distance differs from the cache. Because
    /// LastSD starts at 0, a first reading of exactly 0 raises no event.
    /// </summary>
    public void UpdateShotDistance()
    {
      if (!InstrumentAPIWrapper.GetCurrentSD(hphDriver, out double dSD) || !(dSD != LastSD))
        return;
      LastSD = dSD;
      OnNewSD(LastSD);
    }

    /// <summary>
    /// Fetches the latest shot and passes it to OnNewShot; a failed read raises nothing.
    /// </summary>
    public void UpdateLastShot()
    {
      if (!InstrumentAPIWrapper.GetLastShot(hphDriver, out double dHA, out double dVA, out double dSD, out InstrumentAPIWrapper.SYSTEMTIME pShotTimeInUTC, out uint dwShotTickTime))
        return;
      // The DateTime constructor throws ArgumentOutOfRangeException if the native fields form no
      // valid date, for example a month of 0. The result has DateTimeKind.Unspecified, even though
      // the fields are read as UTC.
      DateTime shotTimeInUTC = new DateTime(pShotTimeInUTC.wYear, pShotTimeInUTC.wMonth, pShotTimeInUTC.wDay,
                                   pShotTimeInUTC.wHour, pShotTimeInUTC.wMinute, pShotTimeInUTC.wSecond, pShotTimeInUTC.wMilliseconds);
      OnNewShot(dHA, dVA, dSD, shotTimeInUTC, dwShotTickTime);
    }

    public override bool GetLastShot(
      out double dHA,
      out double dVA,
      out double dSD,
      out DateTime shotTimeInUTC,
      out uint dwShotTickTime)
    {
      InstrumentAPIWrapper.SYSTEMTIME pShotTimeInUTC;
      if (!InstrumentAPIWrapper.GetLastShot(hphDriver, out dHA, out dVA, out dSD, out pShotTimeInUTC, out dwShotTickTime))
      {
        // On failure the time output is the current UTC time. The other outputs are whatever the
        // wrapper wrote.
        shotTimeInUTC = DateTime.UtcNow;
        return false;
      }
      shotTimeInUTC = new DateTime(pShotTimeInUTC.wYear, pShotTimeInUTC.wMonth, pShotTimeInUTC.wDay,
                          pShotTimeInUTC.wHour, pShotTimeInUTC.wMinute, pShotTimeInUTC.wSecond, pShotTimeInUTC.wMilliseconds);
      return true;
    }

    /// <summary>
    /// Sets the horizontal circle. On success it stores the instrument's resulting HA adjustment in
    /// the ConnectInstrumentArgs.HAAdjust workflow value, which Initialize reads back the next time
    /// a connection is set up.
    /// </summary>
    public override bool SetCircle(double dNewHA, double dHAReading)
    {
      bool circleSet = InstrumentAPIWrapper.SetCircle(hphDriver, dNewHA, dHAReading);
      if (circleSet)
      {
        WorkflowArgsQuickModifier quickModifier = WorkflowManager.Instance.CreateWorkflowArgsQuickModifier(typeof (ConnectInstrumentArgs));
        quickModifier.SetDoubleValue(ConnectInstrumentArgs.HAAdjust, GetCurrentHAAdjust());
      }
      return circleSet;
    }

    /// <summary>
    /// Handles one data-change notification. wParam holds the data item code, and lParam is a flag
    /// for some items. Before the item is dispatched it may poll the battery and repeat an
    /// unacknowledged low-battery warning, so a callback can run on any notification and not only
    /// on battery items.
    /// </summary>
    public override void HandleDataUpdateMessage(nint wParam, int lParam)
    {
      // At most one poll per 1000 ms, measured with local time.
      if ((DateTime.Now - m_lastBatteryCheck).TotalMilliseconds >= 1000.0)
      {
        // Polling is used only when the instrument cannot send low-battery warnings itself.
        if (!IsDeviceCapable(InstrumentAPIWrapper.TS_CAPABILITIES.tsCanSendLowBatteryWarnings))
        {
          uint batteryId = 0;
          uint percentage = 100;
          // If no battery id is reported or the id is 0, percentage stays 100 and no warning can
          // follow.
          if (GetBatteryInUse(out batteryId) && batteryId != 0U)
            GetBatteryLevel(batteryId, out percentage);
          // Hysteresis: a reading below 20 calls the callback while unacknowledged. For example,
          // 15 with m_ckbatt false calls it; if the callback sets m_ckbatt, readings from 20 to 49
          // raise nothing, and a reading of 50 or more clears the flag.
          if (!m_ckbatt)
          {
            if (percentage < 20U && m_LowPowerWarningEvent != null)
              m_LowPowerWarningEvent(ref m_ckbatt);
          }
          else if (percentage >= 50U)
            m_ckbatt = false;
        }
        // The timer restarts even when polling was skipped because of the capability, so the
        // capability is asked at most once per second.
        m_lastBatteryCheck = DateTime.Now;
      }
      // Repeats the instrument-reported warning until the callback acknowledges it. With no
      // callback registered, bBattAcknowledged keeps its last value, which starts false, so this
      // branch is entered on every message.
      if (bBattFlipNeeded && !m_batCalled)
      {
        m_batCalled = true;
        if (m_LowPowerWarningEvent != null)
          m_LowPowerWarningEvent(ref bBattAcknowledged);
        if (!bBattAcknowledged)
          bBattFlipNeeded = true;
        else
          bBattFlipNeeded = false;
        m_batCalled = false;
      }
      // The notification code arrives in wParam and is cast through int to the data-item enum;
      // codes not listed are ignored.
      InstrumentAPIWrapper.TS_DATAITEM dataItem = (InstrumentAPIWrapper.TS_DATAITEM) (int) wParam;
      switch (dataItem)
      {
        case InstrumentAPIWrapper.TS_DATAITEM.TSDI_HA:
        case InstrumentAPIWrapper.TS_DATAITEM.TSDI_VA:
          UpdateCurrentAngles();
          break;
        case InstrumentAPIWrapper.TS_DATAITEM.TSDI_SD:
          UpdateShotDistance();
          break;
        case InstrumentAPIWrapper.TS_DATAITEM.TSDI_DISTANCESHOT:
          UpdateLastShot();
          break;
        case InstrumentAPIWrapper.TS_DATAITEM.TSDI_TRUNNION:
          InstrumentAPIWrapper.GetCurrentTrunnion(hphDriver, out double trunnion);
          OnNewTrunnionValue(trunnion);
          break;
        case InstrumentAPIWrapper.TS_DATAITEM.TSDI_SIGHTING:
          InstrumentAPIWrapper.GetCurrentSighting(hphDriver, out double sighting);
          OnNewSightingValue(sighting);
          break;
        case InstrumentAPIWrapper.TS_DATAITEM.TSDI_LASERPOINTER:
          // For the laser pointer, prism signal and autolock items, lParam non-zero means on.
          OnNewLaserPointerOnOff(lParam != 0);
          break;
        case InstrumentAPIWrapper.TS_DATAITEM.TSDI_LOCKED:
          // The lock state is read from the instrument instead of from lParam.
          OnNewPrismLockedState(IsLockedOnTarget());
          break;
        case InstrumentAPIWrapper.TS_DATAITEM.TSDI_PRISMSIGNAL:
          OnNewPrismSignalState(lParam != 0);
          break;
        case InstrumentAPIWrapper.TS_DATAITEM.TSDI_AUTOLOCK:
          OnNewAutolockState(lParam != 0);
          break;
        case InstrumentAPIWrapper.TS_DATAITEM.TSDI_DR:
          OnNewDRState();
          break;
        case InstrumentAPIWrapper.TS_DATAITEM.TSDI_NOTILTDATA:
          OnNewNoTiltData();
          break;
        case InstrumentAPIWrapper.TS_DATAITEM.TSDI_HASTILTDATA:
          OnNewHasTiltData();
          break;
        case InstrumentAPIWrapper.TS_DATAITEM.TSDI_TSLEVELED:
          OnNewIsLevelState();
          break;
        case InstrumentAPIWrapper.TS_DATAITEM.TSDI_PLUMBOUTOFRANGE:
          // The callback runs before the base-class not-level event.
          if (m_LevelOffWarningEvent != null)
            m_LevelOffWarningEvent();
          OnNewIsNotLevelState();
          break;
        case InstrumentAPIWrapper.TS_DATAITEM.TSDI_CONNECTION_PERM_LOST:
          // Temporary and permanent losses share one flag. After a temporary loss, a permanent one
          // does not call the lost callback again, but the base-class state still changes to Lost.
          if (m_ConnectionLostEvent != null && !m_ConnectionLost)
            m_ConnectionLostEvent();
          OnNewConnectionState(ConnectionState.Lost);
          m_ConnectionLost = true;
          break;
        case InstrumentAPIWrapper.TS_DATAITEM.TSDI_CONNECTION_PERM_RECOVERED:
          // Either recovery kind calls the restored callback only after a loss was recorded. Both
          // report Good.
          if (m_ConnectionRestoredEvent != null && m_ConnectionLost)
            m_ConnectionRestoredEvent();
          OnNewConnectionState(ConnectionState.Good);
          m_ConnectionLost = false;
          break;
        case InstrumentAPIWrapper.TS_DATAITEM.TSDI_CONNECTION_TEMP_LOST:
          if (m_ConnectionLostEvent != null && !m_ConnectionLost)
            m_ConnectionLostEvent();
          OnNewConnectionState(ConnectionState.TemporarilyLost);
          m_ConnectionLost = true;
          break;
        case InstrumentAPIWrapper.TS_DATAITEM.TSDI_CONNECTION_TEMP_RECOVERED:
          if (m_ConnectionRestoredEvent != null && m_ConnectionLost)
            m_ConnectionRestoredEvent();
          OnNewConnectionState(ConnectionState.Good);
          m_ConnectionLost = false;
          break;
        // Calls the low-battery callback once, unless a call is already running. If the callback
        // leaves bBattAcknowledged false, the pending flag makes later messages repeat the call,
        // as handled above.
        case InstrumentAPIWrapper.TS_DATAITEM.TSDI_TSBATTERYLOW:
          if (m_batCalled)
            break;
          m_batCalled = true;
          if (m_LowPowerWarningEvent != null)
            m_LowPowerWarningEvent(ref bBattAcknowledged);
          if (!bBattAcknowledged)
            bBattFlipNeeded = true;
          else
            bBattFlipNeeded = false;
          m_batCalled = false;
          break;
        // The radio warning is not repeated: it is raised once per notification with no
        // acknowledgment.
        case InstrumentAPIWrapper.TS_DATAITEM.TSDI_RADIOBATTERYLOW:
          if (m_radioBatCalled)
            break;
          m_radioBatCalled = true;
          if (m_LowRadioPowerWarningEvent != null)
            m_LowRadioPowerWarningEvent();
          m_radioBatCalled = false;
          break;
      }
    }

    /// <summary>
    /// Unlike JoystickTurnAsync, this wraps the handle even when it is zero.
    /// </summary>
    public InstrumentCommand JoystickTurn(int horzSpeed, int vertSpeed, int acceleration)
    {
      nint hOperation = InstrumentAPIWrapper.JoystickTurn(hphDriver, horzSpeed, vertSpeed, acceleration);
      return new ApiOperationCommand(hphDriver, hOperation);
    }

    public bool IsDeviceCapable(InstrumentAPIWrapper.TS_CAPABILITIES capability) => InstrumentAPIWrapper.IsDeviceCapable(hphDriver, capability);

    public InstrumentAPIWrapper.CONNECTIONTYPE GetConnectionType()
    {
      InstrumentAPIWrapper.CONNECTIONTYPE peConnectType;
      InstrumentAPIWrapper.GetConnectionType(hphDriver, out peConnectType);
      return peConnectType;
    }

    public override bool SetRadioSettingsOnInstrument(int radioChannel, int networkAddress) => InstrumentAPIWrapper.SetInstrumentRadioSettings(hphDriver, radioChannel, networkAddress);

    public override bool GetRadioSettingsOnInstrument(out int radioChannel, out int networkAddress) => InstrumentAPIWrapper.GetInstrumentRadioSettings(hphDriver, out radioChannel, out networkAddress);

    public override bool ReadInstrumentPressureGauge(out double pressure)
    {
      InstrumentAPIWrapper.GetPressure(hphDriver, out pressure);
      return true;
    }

    /// <summary>
    /// Mounted and USB links both report Usb, and any unrecognised type also falls back to Usb.
    /// </summary>
    public override ConnectionInterfaces GetConnectionInterface()
    {
      InstrumentAPIWrapper.GetConnectionType(hphDriver, out InstrumentAPIWrapper.CONNECTIONTYPE peConnectType);
      switch (peConnectType)
      {
        case InstrumentAPIWrapper.CONNECTIONTYPE.SERIAL:
          return ConnectionInterfaces.Serial;
        case InstrumentAPIWrapper.CONNECTIONTYPE.MOUNTED:
          return ConnectionInterfaces.Usb;
        case InstrumentAPIWrapper.CONNECTIONTYPE.USB:
          return ConnectionInterfaces.Usb;
        case InstrumentAPIWrapper.CONNECTIONTYPE.REMOTE:
          return ConnectionInterfaces.RemoteControl;
        case InstrumentAPIWrapper.CONNECTIONTYPE.BLUETOOTH:
          return ConnectionInterfaces.Bluetooth;
        case InstrumentAPIWrapper.CONNECTIONTYPE.WIFI:
          return ConnectionInterfaces.WiFi;
        default:
          return ConnectionInterfaces.Usb;
      }
    }

    public override string GetName()
    {
      // The native call writes into a 50-character buffer, so longer text is limited by that
      // buffer. The call's result is ignored and the buffer's contents are returned, possibly
      // empty. GetId, GetSerialNumber and GetFirmwareVersion follow the same pattern.
      StringBuilder instrumentName = new StringBuilder(50);
      InstrumentAPIWrapper.GetInstrumentName(hphDriver, instrumentName, 50U);
      return instrumentName.ToString();
    }

    public override string GetId()
    {
      StringBuilder instrumentId = new StringBuilder(50);
      InstrumentAPIWrapper.GetInstrumentID(hphDriver, instrumentId, 50U);
      return instrumentId.ToString();
    }

    public override bool SetId(string id) => InstrumentAPIWrapper.SetInstrumentID(hphDriver, id);

    /// <summary>
    /// A blocking search with autolock off. The return value says whether the search ran; wasFound
    /// is true when the wrapper reports a non-zero result, and it is false when pResult stays 0.
    /// </summary>
    public override bool SearchForTarget(
      double horzSearchAngle,
      double vertSearchAngle,
      uint timeout,
      out bool wasFound)
    {
      int pResult = 0;
      bool searched = InstrumentAPIWrapper.Search(hphDriver, horzSearchAngle, vertSearchAngle, false, ref pResult, timeout);
      wasFound = pResult != 0;
      return searched;
    }

    public override InstrumentCommand JoystickTurnAsync(int horzSpeed, int vertSpeed, int acceleration)
    {
      nint hOperation = InstrumentAPIWrapper.JoystickTurn(hphDriver, horzSpeed, vertSpeed, acceleration);
      if (hOperation == IntPtr.Zero)
        return null;
      return new ApiOperationCommand(this.hphDriver, hOperation);
    }

    public override void SetLastShot(double dHA, double dVA, double dSD)
    {
    }

    public override bool SendScratchpadData(
      ref InstrumentAPIWrapper.SCRATCHPADDATA scratchpadData)
    {
      return InstrumentAPIWrapper.SendScratchpadData(hphDriver, ref scratchpadData);
    }

    public override bool GetScratchpadData(
      ref InstrumentAPIWrapper.SCRATCHPADDATA scratchpadData)
    {
      return InstrumentAPIWrapper.GetScratchpadData(hphDriver, ref scratchpadData);
    }

    public override string GetSerialNumber()
    {
      StringBuilder serialNumber = new StringBuilder(50);
      InstrumentAPIWrapper.GetSerialNumber(hphDriver, serialNumber, 50U);
      return serialNumber.ToString();
    }

    public override string GetFirmwareVersion()
    {
      StringBuilder firmwareVersion = new StringBuilder(50);
      InstrumentAPIWrapper.GetFirmwareVersion(hphDriver, firmwareVersion, 50U);
      return firmwareVersion.ToString();
    }

    public override bool GetAngleAccuracy(
      ref InstrumentAPIWrapper.ANGLEACCURACY angleAccuracy)
    {
      return InstrumentAPIWrapper.GetAngleAccuracy(hphDriver, ref angleAccuracy);
    }

    public override bool GetEDMAccuracy(ref InstrumentAPIWrapper.EDMACCURACY edmAccuracy) => InstrumentAPIWrapper.GetEDMAccuracy(hphDriver, ref edmAccuracy);

    /// <summary>
    /// Sends today's UTC date to the instrument, which answers with the next service date and the
    /// remaining hours. A zero handle or a failed call returns false with DateTime.MaxValue and 0
    /// hours. Date fields that form no valid date make the DateTime constructor throw.
    /// </summary>
    public override bool GetServiceInfo(
      out DateTime nextServiceDate,
      out int serviceHoursRemaining)
    {
      int pServiceYear;
      int pServiceMonth;
      int pServiceDay;
      nextServiceDate = DateTime.MaxValue;
      serviceHoursRemaining = 0;
      if (hphDriver == IntPtr.Zero)
        return false;
      DateTime utcNow = DateTime.UtcNow;
      pServiceYear = 0;
      pServiceMonth = 0;
      pServiceDay = 0;
      if (!InstrumentAPIWrapper.GetServiceTime(hphDriver, utcNow.Year, utcNow.Month, utcNow.Day, ref pServiceYear, ref pServiceMonth, ref pServiceDay, ref serviceHoursRemaining))
        return false;
      nextServiceDate = new DateTime(pServiceYear, pServiceMonth, pServiceDay);
      return true;
    }

    public override bool SetKnobMode(InstrumentAPIWrapper.TSKNOBMODE knobType)
    {
      if (hphDriver == IntPtr.Zero)
        return false;
      return InstrumentAPIWrapper.SetKnobMode(hphDriver, knobType);
    }

    /// <summary>
    /// Switches direct reflex on or off. It requires a handle and DR capability, then sets the knob
    /// mode to CONSTANT for scan mode or NORMAL otherwise when the instrument supports knob modes,
    /// ignoring that result. It then applies the measure mode and, if bSetLaser is true, sets the
    /// laser pointer to match bOn. Steps already done are not undone when a later step fails.
    /// </summary>
    public override bool SetDR(
      bool bOn,
      bool bIsScanMode,
      bool bSetLaser,
      InstrumentAPIWrapper.PRISM_MODE prismMode,
      int iTargetId)
    {
      if (hphDriver == IntPtr.Zero || !IsInstrumentCapable(InstrumentCapabilities.CanDoDirectReflex))
        return false;
      if (IsInstrumentCapable(InstrumentCapabilities.CanHaveKnobModes))
      {
        if (bIsScanMode)
          SetKnobMode(InstrumentAPIWrapper.TSKNOBMODE.CONSTANT);
        else
          SetKnobMode(InstrumentAPIWrapper.TSKNOBMODE.NORMAL);
      }
      if (!SetMeasureMode(bOn, prismMode, iTargetId))
        return false;
      if (!bSetLaser)
        return true;
      return SetLaserPointerState(bOn);
    }

    public override void GetConnectionType(out InstrumentAPIWrapper.CONNECTIONTYPE peConnectType) => InstrumentAPIWrapper.GetConnectionType(hphDriver, out peConnectType);

    /// <summary>
    /// Replaces TrackingHandle without releasing any previous operation, so callers stop the old
    /// one first, as SetEdmMode and SetTrackingMode do. Both flags are passed as false.
    /// </summary>
    protected void StartTrackingMode() => TrackingHandle = InstrumentAPIWrapper.StartTrackingMode(hphDriver, false, false);

    protected void StopTrackingOperation()
    {
      if (TrackingHandle == IntPtr.Zero)
        return;
      InstrumentAPIWrapper.CancelOperation(hphDriver, TrackingHandle);
      InstrumentAPIWrapper.DestroyOperation(TrackingHandle);
      TrackingHandle = IntPtr.Zero;
    }

    /// <summary>
    /// Stores the new mode. Only when the EDM mode is Tracking does it restart the tracking
    /// operation; otherwise the mode only takes effect on the next switch to Tracking. An unchanged
    /// mode does nothing.
    /// </summary>
    public override void SetTrackingMode(InstrumentConnection.TRACKINGMODE mode)
    {
      if (CurrentTrackingMode == mode)
        return;
      CurrentTrackingMode = mode;
      if (CurrentEdmMode != EDMMODE.Tracking)
        return;
      StopTrackingOperation();
      StartTrackingMode();
    }

    public override InstrumentConnection.TRACKINGMODE GetTrackingMode() => CurrentTrackingMode;

    public override double GetCurrentHAAdjust()
    {
      double pAdjust = 0.0;
      InstrumentAPIWrapper.GetCurrentHAAdjust(hphDriver, out pAdjust);
      return pAdjust;
    }

    /// <summary>
    /// On success the value is read back from the instrument and saved in
    /// ConnectInstrumentArgs.HAAdjust. Initialize both reads this argument and, through this
    /// method, rewrites it.
    /// </summary>
    public override bool SetCurrentHAAdjust(double dAdjust)
    {
      bool adjustSet = InstrumentAPIWrapper.SetCurrentHAAdjust(hphDriver, dAdjust);
      if (adjustSet)
      {
        WorkflowArgsQuickModifier quickModifier = WorkflowManager.Instance.CreateWorkflowArgsQuickModifier(typeof (ConnectInstrumentArgs));
        quickModifier.SetDoubleValue(ConnectInstrumentArgs.HAAdjust, GetCurrentHAAdjust());
      }
      return adjustSet;
    }

    public override bool SetWeakSignalModeEnabled(bool bOn) => InstrumentAPIWrapper.SetWeakSignalModeEnabled(hphDriver, bOn);

    public override bool GetWeakSignalModeEnabled(out bool bEnabled)
    {
      // Any non-zero mode counts as enabled. bEnabled is false when the read fails and Mode stays
      // 0.
      int Mode = 0;
      bool modeRead = InstrumentAPIWrapper.GetWeakSignalModeEnabled(hphDriver, ref Mode);
      bEnabled = Mode != 0;
      return modeRead;
    }

    /// <summary>
    /// Sets the search range first; if that fails, nothing else is sent. Passing UnknownValue as
    /// the deviation skips that call and counts it as success.
    /// </summary>
    public override bool SetMaxMinDistAndStdDeviation(
      double dMin,
      double dMax,
      double dStandardDeviation)
    {
      if (!InstrumentAPIWrapper.SetSearchRange(hphDriver, dMin, dMax))
        return false;
      int deviationSet;
      if (dStandardDeviation == UnknownValue)
        deviationSet = 1;
      else
        deviationSet = InstrumentAPIWrapper.SetStandardDeviation(hphDriver, dStandardDeviation) ? 1 : 0;
      return deviationSet != 0;
    }

    public override bool GetMaxMinDRDist(ref double dMin, ref double dMax) => InstrumentAPIWrapper.GetSearchRange(hphDriver, ref dMin, ref dMax);

    public override bool SetATSMeasureMode(InstrumentAPIWrapper.TS_ATSMEASURERATE eRate) => InstrumentAPIWrapper.SetATSMeasureMode(hphDriver, eRate);

    public override bool GetATSMeasureMode(ref InstrumentAPIWrapper.TS_ATSMEASURERATE eRate) => InstrumentAPIWrapper.GetATSMeasureMode(hphDriver, ref eRate);

    public override bool SetATSUpdateRate(InstrumentAPIWrapper.TS_ATSUPDATERATE eRate) => InstrumentAPIWrapper.SetATSUpdateRate(hphDriver, eRate);

    public override bool GetATSUpdateRate(ref InstrumentAPIWrapper.TS_ATSUPDATERATE eRate) => InstrumentAPIWrapper.GetATSUpdateRate(hphDriver, ref eRate);

    /// <summary>
    /// Each setter replaces any earlier callback, and null removes it; HandleDataUpdateMessage
    /// checks for null before calling.
    /// </summary>
    public override void SetPowerLowWarningAction(DeviceEventHandler powerLowAction) => m_LowPowerWarningEvent = powerLowAction;

    public override void SetRadioPowerLowWarningAction(Action powerLowAction) => m_LowRadioPowerWarningEvent = powerLowAction;

    public override Action GetLevelOffWarningAction() => m_LevelOffWarningEvent;

    public override void SetLevelOffWarningAction(Action levelOffAction) => m_LevelOffWarningEvent = levelOffAction;

    public override void SetConnectionLostAction(Action connectionLostAction) => m_ConnectionLostEvent = connectionLostAction;

    public override void SetConnectionRestoredAction(Action connectionRestoredAction) => m_ConnectionRestoredEvent = connectionRestoredAction;

    public override bool IsBrimetoSSeriesInstrument() => IsBrimetoSSeriesModel(m_ModelId);

    /// <summary>
    /// Reads the static m_ModelId, so it reflects the most recent Connect of any instance.
    /// </summary>
    public override bool IsEltezaPOSInstrument => m_ModelId == EltezaPosModelId;

    public override bool IsTrackerOutOfLimitedRange() => InstrumentAPIWrapper.IsTrackerOutOfLimitedRange(hphDriver);

    public override void OnPowerOnEvent(bool bRestart) => InstrumentAPIWrapper.OnPowerOnEvent(hphDriver, bRestart);

    public override void OnPowerOffEvent() => InstrumentAPIWrapper.OnPowerOffEvent(hphDriver);

    public override bool SetSearchWindow(
      double dLeftLimit,
      double dRightLimit,
      double dUpperLimit,
      double dLowerLimit)
    {
      return InstrumentAPIWrapper.SetSearchWindow(hphDriver, dLeftLimit, dRightLimit, dUpperLimit, dLowerLimit);
    }

    /// <summary>
    /// Copies the ten numbered channel fields into iChannelList[0] to [9]. The caller's array must
    /// already hold at least ten elements, or an IndexOutOfRangeException is thrown after the
    /// network id and count were written. On a failed read the list is left unchanged.
    /// </summary>
    public override bool GetRadioNetworkList(
      ref InstrumentAPIWrapper.RADIONETWORKLIST list)
    {
      InstrumentAPIWrapper.RADIONETWORKLIST_V3 radionetworklistV3 = new InstrumentAPIWrapper.RADIONETWORKLIST_V3();
      if (InstrumentAPIWrapper.GetRadioNetworkListV3(hphDriver, ref radionetworklistV3))
      {
        list.iNetworkID = radionetworklistV3.iNetworkID;
        list.iNumOfChannels = radionetworklistV3.iNumOfChannels;
        list.iChannelList[4] = radionetworklistV3.iChannel4;
        list.iChannelList[7] = radionetworklistV3.iChannel7;
        list.iChannelList[1] = radionetworklistV3.iChannel1;
        list.iChannelList[0] = radionetworklistV3.iChannel0;
        list.iChannelList[5] = radionetworklistV3.iChannel5;
        list.iChannelList[3] = radionetworklistV3.iChannel3;
        list.iChannelList[2] = radionetworklistV3.iChannel2;
        list.iChannelList[8] = radionetworklistV3.iChannel8;
        list.iChannelList[6] = radionetworklistV3.iChannel6;
        list.iChannelList[9] = radionetworklistV3.iChannel9;
        return true;
      }
      return false;
    }

    /// <summary>
    /// Builds the native list from the first ten channel slots; an array shorter than ten throws
    /// before anything is sent.
    /// </summary>
    public override bool SetRadioNetworkList(
      InstrumentAPIWrapper.RADIONETWORKLIST list)
    {
      InstrumentAPIWrapper.RADIONETWORKLIST_V3 listV3 = new InstrumentAPIWrapper.RADIONETWORKLIST_V3();
      listV3.iNetworkID = list.iNetworkID;
      listV3.iNumOfChannels = list.iNumOfChannels;
      listV3.iChannel4 = list.iChannelList[4];
      listV3.iChannel7 = list.iChannelList[7];
      listV3.iChannel1 = list.iChannelList[1];
      listV3.iChannel0 = list.iChannelList[0];
      listV3.iChannel5 = list.iChannelList[5];
      listV3.iChannel3 = list.iChannelList[3];
      listV3.iChannel2 = list.iChannelList[2];
      listV3.iChannel8 = list.iChannelList[8];
      listV3.iChannel6 = list.iChannelList[6];
      listV3.iChannel9 = list.iChannelList[9];
      return InstrumentAPIWrapper.SetRadioNetworkListV3(hphDriver, ref listV3);
    }

    public override bool SetStartupMode(InstrumentAPIWrapper.STARTUPMODE mode) => InstrumentAPIWrapper.SetStartupMode(hphDriver, mode);

    public override bool GetStartupMode(ref InstrumentAPIWrapper.STARTUPMODE mode) => InstrumentAPIWrapper.GetStartupMode(hphDriver, ref mode);

    public override bool FlashRestart(InstrumentAPIWrapper.RESTARTTYPE type) => InstrumentAPIWrapper.FlashRestart(hphDriver, type);

    public override bool StartCompensatorCalibration() => InstrumentAPIWrapper.StartCompensatorCalibration(hphDriver);

    public override bool StartFindTiltOffset() => InstrumentAPIWrapper.StartFindTiltOffset(hphDriver);

    public override bool StartCollimation(InstrumentAPIWrapper.COLLIMATIONTYPE type) => InstrumentAPIWrapper.StartCollimation(hphDriver, type);

    public override bool MeasureCollimationC1() => InstrumentAPIWrapper.MeasureCollimationC1(hphDriver);

    public override bool MeasureCollimationC2() => InstrumentAPIWrapper.MeasureCollimationC2(hphDriver);

    public override bool FinishCollimation(
      out double dHCollErr,
      out double dVCollErr,
      out double dTrunnionErr)
    {
      // All three outputs are zeroed, then passed by ref, so a failed finish can leave them at 0.
      dHCollErr = dVCollErr = dTrunnionErr = 0.0;
      return InstrumentAPIWrapper.FinishCollimation(hphDriver, ref dHCollErr, ref dVCollErr, ref dTrunnionErr);
    }

    public override bool StoreCollimationResults() => InstrumentAPIWrapper.StoreCollimationResults(hphDriver);

    public override bool CancelCollimationProcess() => InstrumentAPIWrapper.CancelCollimationProcess(hphDriver);

    public override bool GetCurrentCollimationErrorH(ref double dErrorH) => InstrumentAPIWrapper.GetCurrentCollimationErrorH(hphDriver, ref dErrorH);

    public override bool GetCurrentCollimationErrorV(ref double dErrorV) => InstrumentAPIWrapper.GetCurrentCollimationErrorV(hphDriver, ref dErrorV);

    public override InstrumentAPIWrapper.TSERRORCODE GetLastTsError() => InstrumentAPIWrapper.GetLastError(hphDriver);

    public override bool IsScanPointsModeEnabled() => InstrumentAPIWrapper.IsScanPointsModeEnabled(hphDriver);

    public override void EnableScanPointsMode(bool bEnable) => InstrumentAPIWrapper.EnableScanPointsMode(hphDriver, bEnable);

    public override bool SetScanPointsParameters(int iPointCount, int iTimeout) => InstrumentAPIWrapper.SetScanPointsParameters(hphDriver, iPointCount, iTimeout);

    public override bool AddScanPointsSetupPoint(
      int iPointIndex,
      double dTargetHA,
      double dTargetVA,
      double dPredictedDistance)
    {
      return InstrumentAPIWrapper.AddScanPointsSetupPoint(hphDriver, iPointIndex, dTargetHA, dTargetVA, dPredictedDistance);
    }

    public override int GetScanPointShotCount()
    {
      int pShotCount = 0;
      // Returns 0 on a failed read, which looks the same as a count of zero shots.
      // GetScanPointsMaxSetupPointCount behaves the same way.
      return !InstrumentAPIWrapper.GetScanPointShotCount(hphDriver, ref pShotCount) ? 0 : pShotCount;
    }

    /// <summary>
    /// Outputs start at the sentinel, a default DateTime and tick 0, so a failure leaves those
    /// values. On success the native time is converted with the same DateTime rules as
    /// UpdateLastShot.
    /// </summary>
    public override bool GetScanPointShot(
      int iIndex,
      out double pdHA,
      out double pdVA,
      out double pdSD,
      out DateTime pShotTimeInUTC,
      out uint pdwShotTimeTickCount)
    {
      InstrumentAPIWrapper.SYSTEMTIME nativeShotTime = new InstrumentAPIWrapper.SYSTEMTIME();
      pdHA = UnknownValue;
      pdVA = UnknownValue;
      pdSD = UnknownValue;
      pShotTimeInUTC = new DateTime();
      pdwShotTimeTickCount = 0U;
      if (!InstrumentAPIWrapper.GetScanPointShot(hphDriver, iIndex, ref pdHA, ref pdVA, ref pdSD, ref nativeShotTime, ref pdwShotTimeTickCount))
        return false;
      pShotTimeInUTC = new DateTime(nativeShotTime.wYear, nativeShotTime.wMonth, nativeShotTime.wDay,
                        nativeShotTime.wHour, nativeShotTime.wMinute, nativeShotTime.wSecond,
                        nativeShotTime.wMilliseconds);
      return true;
    }

    public override int GetScanPointsMaxSetupPointCount()
    {
      int pMaxCount = 0;
      return !InstrumentAPIWrapper.GetScanPointsMaxSetupPointCount(hphDriver, ref pMaxCount) ? 0 : pMaxCount;
    }

    /// <summary>
    /// Both always return true and ignore the result of SetEdmMode, which waits for the mode
    /// change. Neither does anything if the cached mode already matches.
    /// </summary>
    public override bool StopTrackingMode()
    {
      SetEdmMode(EDMMODE.Standard, true, false);
      return true;
    }

    public override bool ResumeTrackingMode()
    {
      SetEdmMode(EDMMODE.Tracking, true, false);
      return true;
    }

    public override bool GetDualEdmEchoDetectedFlag() => InstrumentAPIWrapper.TsGetDualEdmEchoDetectedFlag(hphDriver);

    /// <summary>
    /// Fills the model ids, then the twelve-entry table, then resets the static guards. The table
    /// refers to the ids, so they must be set first.
    /// </summary>
    static ConstInstApiConnection()
    {
      BrimetoSSeriesModelId = new Guid("{7319DBF2-4000-49e5-B7F8-68A8E7E51A7C}");
      BrimetoSSeriesAltModelId = new Guid("{FD23C464-EC01-407b-A4A1-3D9D8BF0012A}");
      MSeriesModelId = new Guid("{DF2047DE-DEE8-461a-A0F2-4C34CD5AB452}");
      Dtm400600ModelId = new Guid("{2403FFC1-72D6-4126-8067-C21873FAD09E}");
      Npr302ModelId = new Guid("{32DBF5C8-EFBC-4874-826B-E71633E7F19E}");
      Npl300600ModelId = new Guid("{D33F92B2-19DB-433c-A3CB-6509D7FF7195}");
      Ts215ModelId = new Guid("{529AB39E-FA17-42ae-BC0B-B36DAEC90209}");
      Ts6xxModelId = new Guid("{24E3D785-5E77-4079-A18B-DA7523A8BF76}");
      SpectraTs415ModelId = new Guid("{11130A8F-B9E4-437b-BB41-2C4B5C962AF5}");
      SpectraTs515ModelId = new Guid("{B6C14311-D9AC-403b-A797-512F4C98DCED}");
      SpectraFocus6ModelId = new Guid("{97618305-CF63-4ff6-9C13-6D6425C219A3}");
      EltezaPosModelId = new Guid("{d78933dc-7b3f-4723-9e82-7f09e98c003c}");
      InstrumentModelEntry[] newInstrumentInfo = new InstrumentModelEntry[12];
      // SortOrder 0 entries are offered by AddSupportedModels, and SortOrder 1 entries are the
      // ones IsExcludedModel reports. Only the last entry has ExtraFlags 1, and only the last
      // entry is licence-checked.
      newInstrumentInfo[0] = new InstrumentModelEntry(BrimetoSSeriesModelId, "Trinity 110", "Trinity 110", 0, 0, InstrumentsInterface.SupportedConnectionTypes.Radio | InstrumentsInterface.SupportedConnectionTypes.Bluetooth | InstrumentsInterface.SupportedConnectionTypes.Cable, InstrumentAPIWrapper.TS_NIKON_MODEL.NM_UNKNOWN);
      newInstrumentInfo[1] = new InstrumentModelEntry(BrimetoSSeriesAltModelId, "Trinity 110-7", "Trinity 110-7", 0, 0, InstrumentsInterface.SupportedConnectionTypes.Radio | InstrumentsInterface.SupportedConnectionTypes.Cable, InstrumentAPIWrapper.TS_NIKON_MODEL.NM_UNKNOWN);
      newInstrumentInfo[2] = new InstrumentModelEntry(MSeriesModelId, "Brimeto S Series", "Model M", 1, 0, InstrumentsInterface.SupportedConnectionTypes.Cable, InstrumentAPIWrapper.TS_NIKON_MODEL.NM_M_SERIES);
      newInstrumentInfo[3] = new InstrumentModelEntry(Dtm400600ModelId, "Focus 6/8/10", "DTM-400/600", 1, 0, InstrumentsInterface.SupportedConnectionTypes.Cable, InstrumentAPIWrapper.TS_NIKON_MODEL.NM_DTM_400_600);
      newInstrumentInfo[4] = new InstrumentModelEntry(Npr302ModelId, "Focus 6/8/10", "NPR-302", 1, 0, InstrumentsInterface.SupportedConnectionTypes.Cable, InstrumentAPIWrapper.TS_NIKON_MODEL.NM_NPR_302);
      newInstrumentInfo[5] = new InstrumentModelEntry(Npl300600ModelId, "Focus 6/8/10", "NPL-300/600", 1, 0, InstrumentsInterface.SupportedConnectionTypes.Cable, InstrumentAPIWrapper.TS_NIKON_MODEL.NM_NPL_300_600);
      newInstrumentInfo[6] = new InstrumentModelEntry(Ts215ModelId, "Focus 6/8/10", "TS-215", 1, 0, InstrumentsInterface.SupportedConnectionTypes.Cable, InstrumentAPIWrapper.TS_NIKON_MODEL.NM_TS215);
      newInstrumentInfo[7] = new InstrumentModelEntry(SpectraTs415ModelId, "Focus 6/8/10", "Spectra TS-415", 1, 0, InstrumentsInterface.SupportedConnectionTypes.Cable, InstrumentAPIWrapper.TS_NIKON_MODEL.NM_SPECTRA_TS415);
      newInstrumentInfo[8] = new InstrumentModelEntry(SpectraTs515ModelId, "Focus 6/8/10", "Spectra TS-515", 1, 0, InstrumentsInterface.SupportedConnectionTypes.Cable, InstrumentAPIWrapper.TS_NIKON_MODEL.NM_SPECTRA_TS515);
      newInstrumentInfo[9] = new InstrumentModelEntry(Ts6xxModelId, "Focus 6/8/10", "TS-6xx", 1, 0, InstrumentsInterface.SupportedConnectionTypes.Cable, InstrumentAPIWrapper.TS_NIKON_MODEL.NM_TS6xx);
      newInstrumentInfo[10] = new InstrumentModelEntry(SpectraFocus6ModelId, "Focus 6/8/10", "Spectra Focus 6", 1, 0, InstrumentsInterface.SupportedConnectionTypes.Cable, InstrumentAPIWrapper.TS_NIKON_MODEL.NM_SPECTRA_FOCUS6);
      newInstrumentInfo[11] = new InstrumentModelEntry(EltezaPosModelId, "POS 150/280/170", "POS 150/280/170", 0, 1, InstrumentsInterface.SupportedConnectionTypes.Radio, InstrumentAPIWrapper.TS_NIKON_MODEL.NM_UNKNOWN);
      InstrumentInfo = newInstrumentInfo;
      m_batCalled = false;
      m_radioBatCalled = false;
      m_ConnectionLost = false;
    }

    /// <summary>
    /// One row of the model table, holding the display name and description, the offering rule, the
    /// allowed connection types and the wrapper model code used by Connect.
    /// </summary>
    private struct InstrumentModelEntry
    {
      public Guid DriverModelId;
      public string ModelName;
      public string ModelDescription;
      public int SortOrder;
      public int ExtraFlags;
      public InstrumentsInterface.SupportedConnectionTypes SupportedConnections;
      public InstrumentAPIWrapper.TS_NIKON_MODEL NikonModel;

      public InstrumentModelEntry(Guid model, string modelName, string modelDescription, int sortOrder, int extraFlags, InstrumentsInterface.SupportedConnectionTypes supportedConnections, InstrumentAPIWrapper.TS_NIKON_MODEL nikonModel)
      {
        DriverModelId = model;
        ModelName = modelName;
        ModelDescription = modelDescription;
        SortOrder = sortOrder;
        ExtraFlags = extraFlags;
        SupportedConnections = supportedConnections;
        NikonModel = nikonModel;
      }
    }
  }
}
