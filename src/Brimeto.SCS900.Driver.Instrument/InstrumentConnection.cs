/*
 * Defines the abstract contract for an instrument connection: over a hundred abstract operations
 * covering angles, distances, EDM, servo, radio, lights, collimation and scan points, plus events
 * that report changes in instrument state. Derived classes do the device work and call the
 * protected On... helpers, each of which builds a fresh argument object and raises the matching
 * event. Many operations report success through a bool return and deliver values through out or
 * ref parameters. A few virtual manual-entry methods default to doing nothing and returning false.
 * The class also holds the dispose and finalize scaffolding, whose actual cleanup belongs in a
 * derived Dispose(bool) override.
 */
using System;

namespace Brimeto.SCS900.Driver.Instrument;

using Framework.Position;

/// <summary>
/// Base class for instrument connection implementations.
/// </summary>
public abstract class InstrumentConnection : IDisposable
{
    /// <summary>
    /// Dispose() and the finalizer read this flag to skip Dispose(bool) once it is set. This class
    /// never assigns it, so a derived Dispose(bool) override decides when it becomes true.
    /// </summary>
    protected bool m_disposed;

    public abstract bool Initialize();
    /// <summary>
    /// Reports availability through its bool result, unlike the void GetLastAngles. The UTC time
    /// and uint tick count match the fields of NewShotEventArgs, so a polled shot and an
    /// event-delivered shot carry the same data.
    /// </summary>
    public abstract bool GetLastShot(out double dHA, out double dVA, out double dSD, out DateTime shotTimeInUTC, out uint dwShotTickTime);
    public abstract void GetLastAngles(out double dHA, out double dVA);
    public abstract void InvalidateLastAngles();
    public abstract void GetLastTiltAngles(out double dTrunnion, out double dSighting);
    public abstract bool MeasureAngles(out double dHA, out double dVA);
    public abstract bool SetTargetId(int iId, InstrumentsInterface.PrismModes targetMode);
    /// <summary>
    /// Passed by ref, so the caller's value goes in and the implementation may overwrite it. The
    /// variable must be definitely assigned before the call.
    /// </summary>
    public abstract bool ScanTrackerChannel(ref int piId);
    public abstract bool SetLaserPointerState(bool bOn);
    public abstract bool GetLaserPointerState();
    public abstract uint GetMaxLaserPlummetState();
    public abstract bool SetLaserPlummetState(uint newState);
    public abstract bool SetTracklightState(uint newState);
    public abstract uint GetNumTracklightModes();
    public abstract uint GetTracklightState();
    public abstract bool SetCircle(double dNewHA, double dHAReading);
    public abstract bool GetCompensatorState(out bool bOn);
    public abstract bool SetCompensatorState(bool bOn);
    /// <summary>
    /// Returns an InstrumentCommand object instead of a success flag. JoystickTurnAsync,
    /// StartLevelingData and SearchAsync work the same way, so the caller continues through the
    /// returned object rather than a bool.
    /// </summary>
    public abstract InstrumentCommand TakeMeasurementAsync(EDMMODE eMode);
    public abstract bool CalculatePPM(double dTempInC, double dPressureInMBar, out double dPPM);
    public abstract bool SetPPM(double dPPM);
    public abstract bool FlipScope();
    public abstract bool TurnHorizontally(double relativeAngleToTurnTo);
    public abstract bool TurnTo(double HA, double VA, bool SlowTurn, bool WaitForFinish);
    public abstract bool GetBatteryInUse(out uint batteryId);
    public abstract bool GetBatteryLevel(uint batteryId, out uint batteryPercent);
    public abstract bool GetDRState(out bool bOn);
    public abstract bool GetPPM(out int ppm);
    public abstract bool GetInstrumentPrismConstant(out double prismConstant);
    public abstract bool SetInstrumentPrismConstant(double prismConstant);
    public abstract bool SetRadioSettingsOnInstrument(int radioChannel, int networkAddress);
    public abstract bool GetRadioSettingsOnInstrument(out int radioChannel, out int networkAddress);
    public abstract bool ReadInstrumentPressureGauge(out double pressure);
    public abstract bool GetReticlePercentage(out int level);
    public abstract bool SetReticlePercentage(int newPercentage);
    /// <summary>
    /// Because this abstract member is internal, only classes in the same assembly can override it.
    /// In effect, concrete connections can only be derived inside this assembly.
    /// </summary>
    internal abstract bool ApplyServoAndPrismMode(InstrumentAPIWrapper.SERVOMODE servoMode, InstrumentAPIWrapper.PRISM_MODE prismMode);
    public abstract bool GetServoMode(out InstrumentAPIWrapper.SERVOMODE eServoMode);
    public abstract EDMMODE GetEdmMode();
    public abstract bool SetEdmMode(EDMMODE edmMode, bool bWaitForFinish, bool bAlwaysSet);
    public abstract bool GetPrismSignalState(out bool bOn);
    public abstract bool GetPrismLockedState(out bool bLocked);
    public abstract bool SetMeasureMode(bool bUseDRMode, InstrumentAPIWrapper.PRISM_MODE ePrismMode, int targetId);
    public abstract ConnectionInterfaces GetConnectionInterface();
    public abstract string GetName();
    public abstract string GetSerialNumber();
    public abstract string GetFirmwareVersion();
    /// <summary>
    /// The accuracy structs are passed by ref, so the caller must initialise one first and the
    /// implementation fills it in. GetEDMAccuracy, the scratchpad methods and the radio network
    /// list getter follow the same pattern.
    /// </summary>
    public abstract bool GetAngleAccuracy(ref InstrumentAPIWrapper.ANGLEACCURACY angleAccuracy);
    public abstract bool GetEDMAccuracy(ref InstrumentAPIWrapper.EDMACCURACY edmAccuracy);
    public abstract bool GetServiceInfo(out DateTime nextServiceDate, out int serviceHoursRemaining);
    public abstract string GetId();
    public abstract bool SetId(string id);
    public abstract bool SearchForTarget(double horzSearchAngle, double vertSearchAngle, uint timeout, out bool wasFound);
    public abstract InstrumentCommand JoystickTurnAsync(int horzSpeed, int vertSpeed, int acceleration);
    public abstract void HandleDataUpdateMessage(IntPtr wParam, int lParam);
    public abstract void SetLastShot(double dHA, double dVA, double dSD);
    public abstract bool SendScratchpadData(ref InstrumentAPIWrapper.SCRATCHPADDATA scratchpadData);
    public abstract bool GetScratchpadData(ref InstrumentAPIWrapper.SCRATCHPADDATA scratchpadData);
    public abstract bool IsLockedOnTarget();
    public abstract int GetTargetLockedStatus();
    public abstract void SetTargetLockedStatus(bool bLocked);
    public abstract InstrumentCommand StartLevelingData();
    public abstract InstrumentCommand SearchAsync(double dHorizontalRange, double dVerticalRange, bool bAutoLockMode, uint dwTimeout);
    public abstract bool IsInstrumentCapable(InstrumentCapabilities capability);
    public abstract bool SetKnobMode(InstrumentAPIWrapper.TSKNOBMODE knobType);
    public abstract bool SetDR(bool bOn, bool bIsScanMode, bool bSetLaser, InstrumentAPIWrapper.PRISM_MODE prismMode, int iTargetId);
    public abstract void GetConnectionType(out InstrumentAPIWrapper.CONNECTIONTYPE peConnectType);
    public abstract void SetTrackingMode(TRACKINGMODE mode);
    public abstract TRACKINGMODE GetTrackingMode();
    public abstract double GetCurrentHAAdjust();
    public abstract bool SetCurrentHAAdjust(double dAdjust);
    public abstract bool SetWeakSignalModeEnabled(bool bOn);
    public abstract bool GetWeakSignalModeEnabled(out bool bEnabled);
    public abstract bool SetMaxMinDistAndStdDeviation(double dMin, double dMax, double dStandardDeviation);
    public abstract bool GetMaxMinDRDist(ref double dMin, ref double dMax);
    public abstract bool SetATSMeasureMode(InstrumentAPIWrapper.TS_ATSMEASURERATE eRate);
    public abstract bool GetATSMeasureMode(ref InstrumentAPIWrapper.TS_ATSMEASURERATE eRate);
    public abstract bool SetATSUpdateRate(InstrumentAPIWrapper.TS_ATSUPDATERATE eRate);
    public abstract bool GetATSUpdateRate(ref InstrumentAPIWrapper.TS_ATSUPDATERATE eRate);
    /// <summary>
    /// These members register callbacks rather than using the events below. The base class keeps no
    /// field for them, so storing and invoking them is up to the implementation.
    /// GetLevelOffWarningAction is the only getter among them, and only the power-low setter takes
    /// a DeviceEventHandler instead of an Action.
    /// </summary>
    public abstract void SetPowerLowWarningAction(DeviceEventHandler powerLowAction);
    public abstract void SetRadioPowerLowWarningAction(Action powerLowAction);
    public abstract void SetLevelOffWarningAction(Action levelOffAction);
    public abstract Action GetLevelOffWarningAction();
    public abstract void SetConnectionLostAction(Action connectionLostAction);
    public abstract void SetConnectionRestoredAction(Action connectionRestoredAction);
    public abstract bool IsBrimetoSSeriesInstrument();
    public abstract bool IsTrackerOutOfLimitedRange();
    public abstract bool IsEltezaPOSInstrument { get; }
    public abstract void OnPowerOnEvent(bool bRestart);
    public abstract void OnPowerOffEvent();
    public abstract bool SetSearchWindow(double dLeftLimit, double dRightLimit, double dUpperLimit, double dLowerLimit);
    public abstract bool GetRadioNetworkList(ref InstrumentAPIWrapper.RADIONETWORKLIST list);
    public abstract bool SetRadioNetworkList(InstrumentAPIWrapper.RADIONETWORKLIST list);
    public abstract bool SetStartupMode(InstrumentAPIWrapper.STARTUPMODE mode);
    public abstract bool GetStartupMode(ref InstrumentAPIWrapper.STARTUPMODE mode);
    public abstract bool FlashRestart(InstrumentAPIWrapper.RESTARTTYPE type);
    /// <summary>
    /// Compensator calibration, tilt offset and the collimation members below are separate abstract
    /// calls. The base enforces no order between StartCollimation, the C1/C2 measurements,
    /// FinishCollimation, StoreCollimationResults and CancelCollimationProcess, so any sequencing
    /// rule lives in the implementation.
    /// </summary>
    public abstract bool StartCompensatorCalibration();
    public abstract bool StartFindTiltOffset();
    public abstract bool StartCollimation(InstrumentAPIWrapper.COLLIMATIONTYPE type);
    public abstract bool MeasureCollimationC1();
    public abstract bool MeasureCollimationC2();
    public abstract bool FinishCollimation(out double dHCollErr, out double dVCollErr, out double dTrunnionErr);
    public abstract bool StoreCollimationResults();
    public abstract bool CancelCollimationProcess();
    public abstract bool GetCurrentCollimationErrorH(ref double dErrorH);
    public abstract bool GetCurrentCollimationErrorV(ref double dErrorV);
    public abstract InstrumentAPIWrapper.TSERRORCODE GetLastTsError();
    public abstract bool IsScanPointsModeEnabled();
    public abstract void EnableScanPointsMode(bool bEnable);
    /// <summary>
    /// Scan-point setup uses an overall point count and timeout, then adds setup points by index.
    /// GetScanPointsMaxSetupPointCount reports the limit on those indices. Results are read back by
    /// index against GetScanPointShotCount.
    /// </summary>
    public abstract bool SetScanPointsParameters(int iPointCount, int iTimeout);
    public abstract bool AddScanPointsSetupPoint(int iPointIndex, double dTargetHA, double dTargetVA, double dPredictedDistance);
    public abstract int GetScanPointShotCount();
    public abstract bool GetScanPointShot(int iIndex, out double pdHA, out double pdVA, out double pdSD, out DateTime pShotTimeInUTC, out uint pdwShotTimeTickCount);
    public abstract int GetScanPointsMaxSetupPointCount();
    public abstract bool StopTrackingMode();
    public abstract bool ResumeTrackingMode();
    public abstract bool GetDualEdmEchoDetectedFlag();

    #region Events and Event Helpers
    /// <summary>
    /// Three levels of link health, delivered to subscribers through NewConnectionState.
    /// </summary>
    public enum ConnectionState
    {
        Good,
        TemporarilyLost,
        Lost
    }

    /// <summary>
    /// The state is set once in the constructor and has a private setter, so handlers cannot change
    /// what other handlers see.
    /// </summary>
    public class NewConnectionStateArgs : EventArgs
    {
        public ConnectionState ConnectionState { get; private set; }

        public NewConnectionStateArgs(ConnectionState connState)
        {
            ConnectionState = connState;
        }
    }

    /// <summary>
    /// Bundles one shot's angles, slope distance and both timestamps. All properties are fixed at
    /// construction, so every subscriber to a single NewShot raise receives identical values.
    /// </summary>
    public class NewShotEventArgs : EventArgs
    {
        public double HA { get; private set; }
        public double VA { get; private set; }
        public double SD { get; private set; }
        public DateTime ShotTimeInUTC { get; private set; }
        public uint ShotTickCount { get; private set; }
        public NewShotEventArgs(double dHA, double dVA, double dSD, DateTime shotTimeInUTC, uint shotTickCount)
        {
            HA = dHA;
            VA = dVA;
            SD = dSD;
            ShotTimeInUTC = shotTimeInUTC;
            ShotTickCount = shotTickCount;
        }
    }

    public class NewAngleEventArgs : EventArgs
    {
        public double Angle { get; private set; }

        public NewAngleEventArgs(double angle)
        {
            Angle = angle;
        }
    }

    /// <summary>
    /// Shared payload for every on/off event: laser pointer, prism lock, prism signal, autolock,
    /// level state and tilt-data state.
    /// </summary>
    public class OnOffEventsArg : EventArgs
    {
        public bool On { get; private set; }

        public OnOffEventsArg(bool bOn)
        {
            On = bOn;
        }
    }

    public class UIntStateEventsArg : EventArgs
    {
        public uint State { get; private set; }

        public UIntStateEventsArg(uint newState)
        {
            State = newState;
        }
    }

    public class DoubleValueEventArgs : EventArgs
    {
        public double Value { get; private set; }

        public DoubleValueEventArgs(double value)
        {
            Value = value;
        }
    }

    public class EdmModeEventArgs : EventArgs
    {
        public EDMMODE EdmMode { get; private set; }

        public EdmModeEventArgs(EDMMODE eEdmMode)
        {
            EdmMode = eEdmMode;
        }
    }

    /// <summary>
    /// Used as the value type for SetTrackingMode and GetTrackingMode.
    /// </summary>
    public enum TRACKINGMODE
    {
        TM_STANDARD,
        TM_SLOW,
        TM_FAST
    }
    /// <summary>
    /// Several of these delegates share the same signature but are distinct delegate types, so a
    /// handler variable of one type cannot be assigned to an event declared with another.
    /// </summary>
    public delegate void NewShotEventHandler(object sender, NewShotEventArgs e);
    public delegate void NewAngleEventHandler(object sender, NewAngleEventArgs e);
    public delegate void NewOnOffEventHandler(object sender, OnOffEventsArg e);
    public delegate void NewTracklightStateHandler(object sender, UIntStateEventsArg e);
    public delegate void NewBacklightStateHandler(object sender, UIntStateEventsArg e);
    public delegate void NewLaserPlummetStateHandler(object sender, UIntStateEventsArg e);
    public delegate void NewReticleStateHandler(object sender, UIntStateEventsArg e);
    public delegate void NewDistanceEventHandler(object sender, DoubleValueEventArgs e);
    public delegate void NewEdmModeEventHandler(object sender, EdmModeEventArgs e);
    public delegate void NewConnectionStateHandler(object sender, NewConnectionStateArgs e);
    /// <summary>
    /// Subscribers attach here. Derived classes cannot raise these events directly, because a
    /// field-like event can only be invoked inside its declaring class, so they must go through the
    /// protected On... helpers.
    /// </summary>
    public event NewShotEventHandler NewShot;
    public event NewAngleEventHandler NewHA;
    public event NewAngleEventHandler NewVA;
    public event NewAngleEventHandler NewTrunnionValue;
    public event NewAngleEventHandler NewSightingValue;
    public event NewDistanceEventHandler NewSD;
    public event NewOnOffEventHandler NewLaserPointerOnOff;
    public event NewTracklightStateHandler NewTracklightState;
    public event NewReticleStateHandler NewReticlePercentage;
    public event NewOnOffEventHandler NewPrismLockedState;
    public event NewOnOffEventHandler NewPrismSignalState;
    public event NewOnOffEventHandler NewAutolockState;
    /// <summary>
    /// Uses a plain EventHandler with no payload, so a handler that needs the new value has to
    /// query GetDRState.
    /// </summary>
    public event EventHandler NewDRState;
    public event NewEdmModeEventHandler NewEdmModeState;
    public event NewOnOffEventHandler NewInstrumentIsLevelState;
    public event NewOnOffEventHandler NewHasTiltDataState;
    public event NewConnectionStateHandler NewConnectionState;

    /// <summary>
    /// Each helper is virtual, so a derived class can add work before or after raising. An override
    /// that skips the base call stops notifying subscribers.
    /// </summary>
    protected virtual void OnNewShot(double dHA, double dVA, double dSD, DateTime shotTimeInUTC, uint shotTickCount)
    {
        var evargs = new NewShotEventArgs(dHA, dVA, dSD, shotTimeInUTC, shotTickCount);
        // The null-conditional invoke reads the delegate once, so having no subscribers is a
        // no-op. A handler removed between the check and the call cannot cause a null reference.
        NewShot?.Invoke(this, evargs);
    }

    protected virtual void OnNewHA(double angle)
    {
        var evargs = new NewAngleEventArgs(angle);
        NewHA?.Invoke(this, evargs);
    }

    protected virtual void OnNewVA(double angle)
    {
        var evargs = new NewAngleEventArgs(angle);
        NewVA?.Invoke(this, evargs);
    }

    protected virtual void OnNewSD(double distance)
    {
        var evargs = new DoubleValueEventArgs(distance);
        NewSD?.Invoke(this, evargs);
    }

    protected virtual void OnNewLaserPointerOnOff(bool bOn)
    {
        var evargs = new OnOffEventsArg(bOn);
        NewLaserPointerOnOff?.Invoke(this, evargs);
    }

    protected virtual void OnNewTracklightState(uint newState)
    {
        var evargs = new UIntStateEventsArg(newState);
        NewTracklightState?.Invoke(this, evargs);
    }

    /// <summary>
    /// Carries the percentage as a uint inside UIntStateEventsArg, although GetReticlePercentage
    /// and SetReticlePercentage use int. Callers converting between the two should keep values
    /// non-negative.
    /// </summary>
    protected virtual void OnNewReticlePercentage(uint newPercentage)
    {
        var evargs = new UIntStateEventsArg(newPercentage);
        NewReticlePercentage?.Invoke(this, evargs);
    }

    protected virtual void OnNewTrunnionValue(double value)
    {
        var evargs = new NewAngleEventArgs(value);
        NewTrunnionValue?.Invoke(this, evargs);
    }

    protected virtual void OnNewSightingValue(double value)
    {
        var evargs = new NewAngleEventArgs(value);
        NewSightingValue?.Invoke(this, evargs);
    }

    protected virtual void OnNewPrismLockedState(bool bLocked)
    {
        var evargs = new OnOffEventsArg(bLocked);
        NewPrismLockedState?.Invoke(this, evargs);
    }

    protected virtual void OnNewPrismSignalState(bool bHasSignal)
    {
        var evargs = new OnOffEventsArg(bHasSignal);
        NewPrismSignalState?.Invoke(this, evargs);
    }

    protected virtual void OnNewAutolockState(bool bAutolockOn)
    {
        var evargs = new OnOffEventsArg(bAutolockOn);
        NewAutolockState?.Invoke(this, evargs);
    }

    /// <summary>
    /// Raises with an empty EventArgs; see NewDRState for how the current state is obtained.
    /// </summary>
    protected virtual void OnNewDRState()
    {
        var evargs = new EventArgs();
        NewDRState?.Invoke(this, evargs);
    }

    protected virtual void OnNewEdmState(EDMMODE eEdmMode)
    {
        var evargs = new EdmModeEventArgs(eEdmMode);
        NewEdmModeState?.Invoke(this, evargs);
    }

    /// <summary>
    /// This helper and OnNewHasTiltData share the NewHasTiltDataState event, passing false and true
    /// respectively. A subscriber therefore tells the two cases apart only through
    /// OnOffEventsArg.On.
    /// </summary>
    protected virtual void OnNewNoTiltData()
    {
        var evargs = new OnOffEventsArg(false);
        NewHasTiltDataState?.Invoke(this, evargs);
    }
    protected virtual void OnNewHasTiltData()
    {
        var evargs = new OnOffEventsArg(true);
        NewHasTiltDataState?.Invoke(this, evargs);
    }
    /// <summary>
    /// Same pairing as the tilt-data helpers: this helper and OnNewIsLevelState raise
    /// NewInstrumentIsLevelState with false and true.
    /// </summary>
    protected virtual void OnNewIsNotLevelState()
    {
        var evargs = new OnOffEventsArg(false);
        NewInstrumentIsLevelState?.Invoke(this, evargs);
    }
    protected virtual void OnNewIsLevelState()
    {
        var evargs = new OnOffEventsArg(true);
        NewInstrumentIsLevelState?.Invoke(this, evargs);
    }

    /// <summary>
    /// Raised with whichever of Good, TemporarilyLost or Lost the derived class passes.
    /// </summary>
    protected virtual void OnNewConnectionState(ConnectionState connState)
    {
        var evargs = new NewConnectionStateArgs(connState);
        NewConnectionState?.Invoke(this, evargs);
    }

    #endregion

    /// <summary>
    /// Implementation of the Disposable pattern, according to
    /// http://msdn.microsoft.com/en-us/library/b1yfkh5e(v=vs.100)
    /// </summary>
    public void Dispose()
    {
        // Runs Dispose(true) only while the flag is clear. Repeated calls therefore do nothing
        // once a derived override has set m_disposed.
        if (!m_disposed)
            Dispose(true);
        // Suppresses finalization even when disposal was already done, so the finalizer does not
        // run Dispose(false) after an explicit Dispose().
        GC.SuppressFinalize(this);
    }

    /// <summary>
    /// Implementation of the Disposable pattern, according to
    /// http://msdn.microsoft.com/en-us/library/b1yfkh5e(v=vs.100)
    /// </summary>
    protected virtual void Dispose(bool disposing)
    {
        // The base version has nothing to release. Overrides do the work and can rely on this
        // early return when calling base.
        if (m_disposed)
            return;
    }
    /// <summary>
    /// Reached only if Dispose() was never called, since Dispose() suppresses finalization. It
    /// passes false so that overrides know they are running on the finalizer thread.
    /// </summary>
    ~InstrumentConnection()
    {
        if (!m_disposed)
        {
            Dispose(false);
        }
    }

    /// <summary>
    /// Defaults to false. Only a derived class that overrides this and the SetManual... methods
    /// below takes values entered by hand.
    /// </summary>
    public virtual bool IsManualInstrument()
    {
        return false;
    }
    /// <summary>
    /// Returns false without storing anything, so a caller sees the manual value as not applied on
    /// any connection that does not override it. The other SetManual... methods below behave the
    /// same way.
    /// </summary>
    public virtual bool SetManualRawAngles(double ha, double va)
    {
        return false;
    }
    public virtual bool SetManualLastShot(double ha, double va, double sd)
    {
        return false;
    }
    public virtual bool SetManualLevelData(double trunnion, double sighting)
    {
        return false;
    }
    public virtual bool SetManualBatteryPercentage(uint batteryId, uint percentage)
    {
        return false;
    }
}
