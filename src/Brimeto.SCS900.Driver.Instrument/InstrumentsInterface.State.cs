/*
 * Forwards instrument state queries and settings to the instrument manager's active connection,
 * translating between this class's own enums and the API wrapper enums in both directions. Nearly
 * every member checks ActiveConnection first and, when no instrument is connected, returns false,
 * an empty string or a default value instead of calling it. Out parameters get a default value
 * before the connection is consulted, so callers hold a defined value even on failure. Some
 * methods chain others: SetEdmMode may switch the laser pointer on before changing mode,
 * SetAutolock goes through SetServoMode, and SetMeasureMode either reads or overwrites the stored
 * prism mode and target id depending on the DR flag.
 */
using System.Windows.Forms;

using Brimeto.SCS900.Framework.Position;
using Brimeto.SCS900.Framework.Utilities;


namespace Brimeto.SCS900.Driver.Instrument
{
    /// <summary>
    /// Defines the instrument interface side of the driver layer. This class is the main point
    /// for communication between the outside world and the lowest level layers of the driver.
    /// </summary>
    public partial class InstrumentsInterface : IPositionInterface, IComponentObject
    {
        /// <summary>
        /// Both angles are zeroed first, so with no connection the caller gets 0.0 and 0.0 together
        /// with false; otherwise the connection's last tilt angles are copied out and the result is
        /// true whatever they contain.
        /// </summary>
        public bool GetCurrentTiltData(out double trunnion, out double sighting)
        {
            trunnion = (sighting = 0.0);
            if (this.instrumentManager.ActiveConnection == null)
            {
                return false;
            }
            this.instrumentManager.ActiveConnection.GetLastTiltAngles(out trunnion, out sighting);
            return true;
        }

        /// <summary>
        /// EdmMode starts as the enum's zero value, which is what callers see when false is
        /// returned; on success the API value goes through ConvertFromApiEdmMode.
        /// </summary>
        public bool GetEdmMode(out InstrumentsInterface.EdmModes EdmMode)
        {
            EdmMode = default(InstrumentsInterface.EdmModes);
            if (this.instrumentManager.ActiveConnection == null)
            {
                return false;
            }
            EdmMode = this.ConvertFromApiEdmMode(this.instrumentManager.ActiveConnection.GetEdmMode());
            return true;
        }

        /// <summary>
        /// With no connection the state reads as off and the result is false, so callers must check
        /// the return value to tell "off" from "unknown".
        /// </summary>
        public bool GetLaserPointerState(out bool on)
        {
            on = false;
            if (this.instrumentManager.ActiveConnection == null)
            {
                return false;
            }
            on = this.instrumentManager.ActiveConnection.GetLaserPointerState();
            return true;
        }

        /// <summary>
        /// The short-circuit &amp;&amp; means the result is the connection's own success flag; ppm
        /// stays 0 when there is no connection or the call leaves it so.
        /// </summary>
        public bool GetPPM(out int ppm)
        {
            ppm = 0;
            return this.instrumentManager.ActiveConnection != null && this.instrumentManager.ActiveConnection.GetPPM(out ppm);
        }

        public bool GetPrismSignalState(out bool on)
        {
            on = false;
            return this.instrumentManager.ActiveConnection != null && this.instrumentManager.ActiveConnection.GetPrismSignalState(out on);
        }

        public bool GetPrismLockedState(out bool locked)
        {
            locked = false;
            return this.instrumentManager.ActiveConnection != null && this.instrumentManager.ActiveConnection.GetPrismLockedState(out locked);
        }

        /// <summary>
        /// Both outputs are zeroed together, and the connection fills them in one call, so channel
        /// and address are read as a pair.
        /// </summary>
        public bool GetRadioSettingsOnInst(out int channel, out int address)
        {
            channel = 0;
            address = 0;
            return this.instrumentManager.ActiveConnection != null && this.instrumentManager.ActiveConnection.GetRadioSettingsOnInstrument(out channel, out address);
        }

        public bool GetReticlePercentage(out int percentage)
        {
            percentage = 0;
            return this.instrumentManager.ActiveConnection != null && this.instrumentManager.ActiveConnection.GetReticlePercentage(out percentage);
        }

        public bool HasAutoTracker()
        {
            // Decided purely from the capability flags, not from the current servo or lock state.
            return this.IsInstrumentCapable(InstrumentCapabilities.CanSupportAutomaticTargetTracking);
        }

        /// <summary>
        /// The servo mode is read through InstrumentsInterface.TheInstruments, and its return value
        /// is ignored; since GetServoMode yields MANUAL on failure, a failed read counts as off.
        /// Any mode other than MANUAL counts as on, so FOLLOW or MONITORING also give true.
        /// </summary>
        public bool IsAutolockOn()
        {
            if (this.instrumentManager.ActiveConnection == null)
            {
                return false;
            }
            InstrumentsInterface.ServoModes servoMode;
            InstrumentsInterface.TheInstruments.GetServoMode(out servoMode);
            return servoMode != InstrumentsInterface.ServoModes.MANUAL;
        }

        public bool IsLockedOnTarget()
        {
            return this.instrumentManager.ActiveConnection != null && this.instrumentManager.ActiveConnection.IsLockedOnTarget();
        }

        /// <summary>
        /// Requires a lock on the target and a target locked status other than 0, 2 or 3; for
        /// example, a status of 1 with a lock gives true, while a status of 2 gives false. The
        /// status is fetched anew for each comparison.
        /// </summary>
        public bool IsTargetIdLocked()
        {
            return this.instrumentManager.ActiveConnection != null && this.instrumentManager.ActiveConnection.IsLockedOnTarget() && this.instrumentManager.ActiveConnection.GetTargetLockedStatus() != 0 && this.instrumentManager.ActiveConnection.GetTargetLockedStatus() != 2 && this.instrumentManager.ActiveConnection.GetTargetLockedStatus() != 3;
        }

        /// <summary>
        /// apiServoMode starts as MANUAL, so when there is no connection the mapping still runs and
        /// servoMode comes out as MANUAL while the method returns false.
        /// </summary>
        public bool GetServoMode(out InstrumentsInterface.ServoModes servoMode)
        {
            InstrumentAPIWrapper.SERVOMODE apiServoMode = InstrumentAPIWrapper.SERVOMODE.MANUAL;
            bool result = this.instrumentManager.ActiveConnection != null && this.instrumentManager.ActiveConnection.GetServoMode(out apiServoMode);
            // Each API mode maps to the interface mode of the same name; any API value not listed
            // falls back to MANUAL.
            switch (apiServoMode)
            {
                case InstrumentAPIWrapper.SERVOMODE.MANUAL:
                    servoMode = InstrumentsInterface.ServoModes.MANUAL;
                    break;
                case InstrumentAPIWrapper.SERVOMODE.FOLLOW:
                    servoMode = InstrumentsInterface.ServoModes.FOLLOW;
                    break;
                case InstrumentAPIWrapper.SERVOMODE.AUTOLOCK:
                    servoMode = InstrumentsInterface.ServoModes.AUTOLOCK;
                    break;
                case InstrumentAPIWrapper.SERVOMODE.AUTOLOCKC2:
                    servoMode = InstrumentsInterface.ServoModes.AUTOLOCKC2;
                    break;
                case InstrumentAPIWrapper.SERVOMODE.MONITORING:
                    servoMode = InstrumentsInterface.ServoModes.MONITORING;
                    break;
                case InstrumentAPIWrapper.SERVOMODE.FINEAIM:
                    servoMode = InstrumentsInterface.ServoModes.FINEAIM;
                    break;
                case InstrumentAPIWrapper.SERVOMODE.FOLLOWC2:
                    servoMode = InstrumentsInterface.ServoModes.FOLLOWC2;
                    break;
                case InstrumentAPIWrapper.SERVOMODE.FINEAIMC2:
                    servoMode = InstrumentsInterface.ServoModes.FINEAIMC2;
                    break;
                default:
                    servoMode = InstrumentsInterface.ServoModes.MANUAL;
                    break;
            }
            return result;
        }

        /// <summary>
        /// Returns an empty string rather than null when nothing is connected, so callers can use
        /// the result without a null check.
        /// </summary>
        public string GetInstrumentName()
        {
            if (this.instrumentManager.ActiveConnection == null)
            {
                return "";
            }
            return this.instrumentManager.ActiveConnection.GetName();
        }

        public string GetInstrumentSerialNumber()
        {
            if (this.instrumentManager.ActiveConnection == null)
            {
                return "";
            }
            return this.instrumentManager.ActiveConnection.GetSerialNumber();
        }

        public string GetInstrumentId()
        {
            if (this.instrumentManager.ActiveConnection == null)
            {
                return "";
            }
            return this.instrumentManager.ActiveConnection.GetId();
        }

        public bool SetInstrumentId(string id)
        {
            return this.instrumentManager.ActiveConnection != null && this.instrumentManager.ActiveConnection.SetId(id);
        }

        /// <summary>
        /// Gives the same result as GetInstrumentSerialNumber, including the empty string when no
        /// connection exists.
        /// </summary>
        public string GetSerialNumber()
        {
            if (this.instrumentManager.ActiveConnection == null)
            {
                return "";
            }
            return this.instrumentManager.ActiveConnection.GetSerialNumber();
        }

        public string GetFirmwareVersion()
        {
            if (this.instrumentManager.ActiveConnection == null)
            {
                return "";
            }
            return this.instrumentManager.ActiveConnection.GetFirmwareVersion();
        }

        /// <summary>
        /// The structure is passed by ref, so when there is no connection it is left exactly as the
        /// caller supplied it and false is returned.
        /// </summary>
        public bool GetAngleAccuracy(ref InstrumentAPIWrapper.ANGLEACCURACY angleAccuracy)
        {
            return this.instrumentManager.ActiveConnection != null && this.instrumentManager.ActiveConnection.GetAngleAccuracy(ref angleAccuracy);
        }

        public bool GetEDMAccuracy(ref InstrumentAPIWrapper.EDMACCURACY edmAccuracy)
        {
            return this.instrumentManager.ActiveConnection != null && this.instrumentManager.ActiveConnection.GetEDMAccuracy(ref edmAccuracy);
        }

        /// <summary>
        /// No connection is reported as Manual. Any connection interface not listed, for example a
        /// cable link, maps to Cable.
        /// </summary>
        public InstrumentsInterface.ConnectionModes GetConnectionMode()
        {
            if (this.instrumentManager.ActiveConnection == null)
            {
                return InstrumentsInterface.ConnectionModes.Manual;
            }
            switch (this.instrumentManager.ActiveConnection.GetConnectionInterface())
            {
                case ConnectionInterfaces.Bluetooth:
                    return InstrumentsInterface.ConnectionModes.Bluetooth;
                case ConnectionInterfaces.Manual:
                    return InstrumentsInterface.ConnectionModes.Manual;
                case ConnectionInterfaces.Radio:
                    return InstrumentsInterface.ConnectionModes.Radio;
                case ConnectionInterfaces.Wlan:
                    return InstrumentsInterface.ConnectionModes.WLAN;
                default:
                    return InstrumentsInterface.ConnectionModes.Cable;
            }
        }

        /// <summary>
        /// When the capability check with the combined illumination flags fails, the light is
        /// reported as Off and the method still returns true, so true here does not mean the
        /// instrument was queried.
        /// </summary>
        public bool GetTracklightState(out InstrumentsInterface.TrackLight trackLight)
        {
            if (!this.IsInstrumentCapable(InstrumentCapabilities.CanSupportCanSupportIllumination | InstrumentCapabilities.CanSupportLockIllumination | InstrumentCapabilities.CanSupportSearchIllumination))
            {
                trackLight = InstrumentsInterface.TrackLight.Off;
                return true;
            }
            uint tracklightState = this.instrumentManager.ActiveConnection.GetTracklightState();
            // The raw state maps 0 to Off, 1 to Normal, and any other value to High; for example,
            // 2 gives High.
            if (tracklightState != 0U)
            {
                if (tracklightState == 1U)
                {
                    trackLight = InstrumentsInterface.TrackLight.Normal;
                }
                else
                {
                    trackLight = InstrumentsInterface.TrackLight.High;
                }
            }
            else
            {
                trackLight = InstrumentsInterface.TrackLight.Off;
            }
            return true;
        }

        public bool HasServo
        {
            get
            {
                return this.IsInstrumentCapable(InstrumentCapabilities.CanSupportServo);
            }
        }

        /// <summary>
        /// Only a mode count above two counts as support, so a count of 2 gives false and 3 gives
        /// true; with no connection the result is false.
        /// </summary>
        public bool SupportsTracklightHighMode()
        {
            return this.instrumentManager.ActiveConnection != null && this.instrumentManager.ActiveConnection.GetNumTracklightModes() > 2U;
        }

        /// <summary>
        /// pressure is zeroed first, so a missing connection leaves 0.0 with a false result.
        /// </summary>
        public bool ReadInstrumentPressureGauge(out double pressure)
        {
            pressure = 0.0;
            return this.instrumentManager.ActiveConnection != null && this.instrumentManager.ActiveConnection.ReadInstrumentPressureGauge(out pressure);
        }

        public bool SetCompensatorState(bool on)
        {
            return this.instrumentManager.ActiveConnection != null && this.instrumentManager.ActiveConnection.SetCompensatorState(on);
        }

        /// <summary>
        /// Returns false without touching the laser pointer when no connection exists.
        /// </summary>
        public bool SetEdmMode(InstrumentsInterface.EdmModes edm, bool bWaitForFinish, bool bAlwaysSet)
        {
            if (this.instrumentManager.ActiveConnection == null)
            {
                return false;
            }
            switch (edm)
            {
                case InstrumentsInterface.EdmModes.TRACKING:
                    // Before TRACKING is set in DR mode, the laser pointer is switched on if it is
                    // off and the instrument reports a laser capability. The pointer's return
                    // value is ignored, so the EDM mode is still sent even if that call fails.
                    if (this.IsInDRMode && !this.IsLaserOn && this.instrumentManager.ActiveConnection.IsInstrumentCapable(InstrumentCapabilities.CanSupportFiberOpticLaser | InstrumentCapabilities.CanSupportInfraredLaser | InstrumentCapabilities.CanSupportRedLaser))
                    {
                        this.SetLaserPointerState(true);
                    }
                    break;
            }
            // The interface mode is converted by ConvertToApiEdmMode, and both flags are passed
            // through unchanged.
            return this.instrumentManager.ActiveConnection.SetEdmMode(this.ConvertToApiEdmMode(edm), bWaitForFinish, bAlwaysSet);
        }

        /// <summary>
        /// Only stores the mode in ShotEdmMode and does not talk to the instrument, so it returns
        /// true even when nothing is connected.
        /// </summary>
        public bool SetShotEdmMode(InstrumentsInterface.EdmModes edm)
        {
            this.ShotEdmMode = edm;
            return true;
        }

        public bool SetLaserPointerState(bool on)
        {
            return this.instrumentManager.ActiveConnection != null && this.instrumentManager.ActiveConnection.SetLaserPointerState(on);
        }

        /// <summary>
        /// newState is passed to the instrument as given, with no range check here.
        /// </summary>
        public bool SetLaserPlummetState(uint newState)
        {
            return this.instrumentManager.ActiveConnection != null && this.instrumentManager.ActiveConnection.SetLaserPlummetState(newState);
        }

        /// <summary>
        /// Reuses the current prism mode and target id, so switching DR on or off does not change
        /// the stored prism settings.
        /// </summary>
        public bool SetDRMode(bool useDR)
        {
            return this.SetMeasureMode(useDR, this.GetCurrentPrismMode(), this.GetCurrentTargetId());
        }

        /// <summary>
        /// Returns false before any stored value changes, so with no connection the stored prism
        /// mode and target id stay as they were.
        /// </summary>
        public bool SetMeasureMode(bool useDR, InstrumentsInterface.PrismModes prismMode, int targetID)
        {
            if (this.instrumentManager.ActiveConnection == null)
            {
                return false;
            }
            // In DR mode the caller's prism mode and target id are ignored and replaced by the
            // stored ones. Otherwise the arguments are stored first, so they persist even if the
            // instrument call below fails.
            if (useDR)
            {
                prismMode = this.GetCurrentPrismMode();
                targetID = this.m_iTargetId;
            }
            else
            {
                this.SetCurrentPrismMode(prismMode);
                this.m_iTargetId = targetID;
            }
            InstrumentAPIWrapper.PRISM_MODE apiPrismMode;
            // Each interface prism mode maps to the API mode of the same name; any value not
            // listed is sent as IM_PRISM.
            switch (prismMode)
            {
                case InstrumentsInterface.PrismModes.IM_LIGHTHOUSE:
                    apiPrismMode = InstrumentAPIWrapper.PRISM_MODE.IM_LIGHTHOUSE;
                    break;
                case InstrumentsInterface.PrismModes.IM_OSCAR:
                    apiPrismMode = InstrumentAPIWrapper.PRISM_MODE.IM_OSCAR;
                    break;
                case InstrumentsInterface.PrismModes.IM_LIGHTHOUSE_SEMI_ACTIVE:
                    apiPrismMode = InstrumentAPIWrapper.PRISM_MODE.IM_LIGHTHOUSE_SEMI_ACTIVE;
                    break;
                case InstrumentsInterface.PrismModes.IM_SIMPLE_ID:
                    apiPrismMode = InstrumentAPIWrapper.PRISM_MODE.IM_SIMPLE_ID;
                    break;
                case InstrumentsInterface.PrismModes.IM_SIMPLE_ID_MEASURE:
                    apiPrismMode = InstrumentAPIWrapper.PRISM_MODE.IM_SIMPLE_ID_MEASURE;
                    break;
                case InstrumentsInterface.PrismModes.IM_SPLIT:
                    apiPrismMode = InstrumentAPIWrapper.PRISM_MODE.IM_SPLIT;
                    break;
                case InstrumentsInterface.PrismModes.IM_AT360:
                    apiPrismMode = InstrumentAPIWrapper.PRISM_MODE.IM_AT360;
                    break;
                case InstrumentsInterface.PrismModes.IM_PRISM:
                    apiPrismMode = InstrumentAPIWrapper.PRISM_MODE.IM_PRISM;
                    break;
                default:
                    apiPrismMode = InstrumentAPIWrapper.PRISM_MODE.IM_PRISM;
                    break;
            }
            // The DR flag, the mapped prism mode and the target id are sent together in one call,
            // and its result is returned.
            return this.instrumentManager.ActiveConnection.SetMeasureMode(useDR, apiPrismMode, targetID);
        }

        public bool SetPPM(int ppm)
        {
            return this.instrumentManager.ActiveConnection != null && this.instrumentManager.ActiveConnection.SetPPM(ppm);
        }

        public bool SetRadioSettingsOnInstrument(int channel, int address)
        {
            return this.instrumentManager.ActiveConnection != null && this.instrumentManager.ActiveConnection.SetRadioSettingsOnInstrument(channel, address);
        }

        public bool SetReticlePercentage(int percentage)
        {
            return this.instrumentManager.ActiveConnection != null && this.instrumentManager.ActiveConnection.SetReticlePercentage(percentage);
        }

        /// <summary>
        /// Returns false when nothing is connected or the instrument lacks automatic target
        /// tracking; otherwise it selects AUTOLOCK or MANUAL through SetServoMode.
        /// </summary>
        public bool SetAutolock(bool bOn)
        {
            if (this.instrumentManager.ActiveConnection == null)
            {
                return false;
            }
            if (!this.instrumentManager.ActiveConnection.IsInstrumentCapable(InstrumentCapabilities.CanSupportAutomaticTargetTracking))
            {
                return false;
            }
            if (bOn)
            {
                this.SetServoMode(InstrumentsInterface.ServoModes.AUTOLOCK);
            }
            else
            {
                this.SetServoMode(InstrumentsInterface.ServoModes.MANUAL);
            }
            // The result of SetServoMode is not checked, so true only means the request was issued
            // to a capable instrument.
            return true;
        }
    }
}
