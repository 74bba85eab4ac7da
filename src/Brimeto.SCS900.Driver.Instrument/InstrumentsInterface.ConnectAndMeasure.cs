using System;
using System.Collections.Generic;
using System.Linq;
using Brimeto.SCS900.Framework.WorkflowArgs;
using Brimeto.SCS900.Framework.Position;
using Brimeto.Notelib;
using Brimeto.SCS900.Framework;
using Brimeto.SCS900.Framework.Sounds;
using Brimeto.SCS900.Framework.Utilities;

namespace Brimeto.SCS900.Driver.Instrument
{
    public partial class InstrumentsInterface : IPositionInterface, IComponentObject
    {
        /// <summary>
        /// Open a connection to an instrument
        /// </summary>
        /// <param name="model">The type of instrument as specified from the dropdown MMI list, uniquely specified by its DriverModelId</param>
        /// <param name="connectionMode">Bluetooth, serial, etc.</param>
        /// <param name="cancelEvent"></param>
        /// <returns></returns>
        public bool ConnectToInstrument(InstrumentModel model, ConnectionModes connectionMode, NLManualResetEvent cancelEvent)
        {
            // Check if emulated instrument is being requested
            if (model.Emulated)
            {
                // Emulated models skip the driver reload check and ignore connectionMode.
                return ConnectToEmulator(model);
            }
            // If not emulated, then proceed with normal connectivity
            else
            {
                // If the driver model is different from the last time, re-initialize the instrument interface where needed
                if (lastDriverModelId != model.DriverModelId)
                {
                    // A driver reload is only required when switching to or from the POS driver.
                    // In that case, (unmanaged) resources in InstrumentAPIWrapper need to be closed out, and the driver reloaded.
                    if (model.DriverModelId == ConstInstApiConnection.EltezaPosModelId || lastDriverModelId == ConstInstApiConnection.EltezaPosModelId)
                    {
                        // Updated only here, so lastDriverModelId equals the POS id exactly when
                        // the driver was last loaded in POS mode; the check above relies on
                        // nothing more.
                        lastDriverModelId = model.DriverModelId;

                        // Destroy must come before Initialize; Initialize loads POS mode only when
                        // the new model is the POS model.
                        instrumentManager.Destroy();
                        instrumentManager.Initialize(model.DriverModelId == ConstInstApiConnection.EltezaPosModelId);
                    }
                }

                bool success = false;

                switch (connectionMode)
                {
                    case ConnectionModes.Cable:
                        success = ConnectViaCable(model, cancelEvent);
                        break;
                    case ConnectionModes.Radio:
                        success = ConnectViaRadioLink(model, cancelEvent);
                        break;
                    case ConnectionModes.Bluetooth:
                        success = ConnectViaBT(model, cancelEvent);
                        break;
                    case ConnectionModes.WLAN:
                        // WLAN and Manual fail without touching connectionDepth.
                        return false;
                    case ConnectionModes.Manual:
                        return false;
                    default:
                        return false;
                }

                // A connect can report success without leaving an active connection; that case
                // resets the driver and counts as failure.
                if (success && instrumentManager.ActiveConnection == null)
                {
                    instrumentManager.ResetOrionDriver();

                    return false;
                }

                return success;
            }
        }

        /// <summary>
        /// Scan for available instruments that support a Bluetooth connection
        /// </summary>
        /// <param name="devices">A list of BluetoothDevice objects corresponding to the instruments found</param>
        /// <param name="cancelEvent">An event used by the caller to stop the scan in progress before it is finished</param>
        /// <returns></returns>
        public bool ScanForBtInstruments(out List<BluetoothDevice> devices, NLManualResetEvent cancelEvent)
        {
            return instrumentManager.ScanForBtInstruments(out devices, cancelEvent);
        }

        /// <summary>
        /// Provide information about the instrument to which we are going to connect via Bluetooth
        /// </summary>
        /// <param name="device"></param>
        /// <param name="pin"></param>
        public void SetBTConnectionParams(BluetoothDevice device, string pin)
        {
            // Used by the next ConnectViaBT; without a device that connect fails at once.
            bluetoothDevice = device;
            btPin = pin;
        }
        
        /// <summary>
        /// Performs BT-specific instrument connectivity stuff
        /// </summary>
        /// <param name="model"></param>
        /// <param name="cancelEvent"></param>
        /// <returns></returns>
        public bool ConnectViaBT(InstrumentModel model, NLManualResetEvent cancelEvent)
        {
            InstrumentCommand cmd;

            if (bluetoothDevice == null)
            {
                return false;
            }

            connectionDepth++;

            cmd = instrumentManager.ConnectViaBluetooth(model, bluetoothDevice, btPin, cancelEvent);
            cmd.WaitForFinish();

            if (cmd.DidFinishSuccessfully())
            {
                return true;
            }

            connectionDepth--;

            return false;
        }

        /// <summary>
        /// Connect to the emulated instrument
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        public bool ConnectToEmulator(InstrumentModel model)
        {
            connectionDepth++;

            if (instrumentManager.ConnectToEmulator(model.DriverModelId))
            {
                return true;
            }

            connectionDepth--;

            return false;
        }

        /// <summary>
        /// Flips the scope of an emulated instrument
        /// </summary>
        /// <returns></returns>
        public bool Flip()
        {
            // The laser pointer is switched off for the flip and switched back on only if it was
            // on before.
            bool bWasLaserOn = instance.IsLaserOn;

            if (bWasLaserOn)
            {
                TheInstruments.SetLaserPointerState(false);
            }

            bool bRet = instrumentManager.ActiveConnection.FlipScope();

            if (bWasLaserOn)
            {
                TheInstruments.SetLaserPointerState(true);
            }

            return bRet;
        }
        
        /// <summary>
        /// When disconnecting, send invalid data to avoid the appearance of a "sticky" angle or distance
        /// </summary>
        public void SendInvalidData()
        {
            // Both the cached angles and the listeners get NL_MISSING_DOUBLE, so no stale value is
            // shown or reused.
            lastHorizontalAngle = NLConstants.NL_MISSING_DOUBLE;
            lastVerticalAngle = NLConstants.NL_MISSING_DOUBLE;
            OnNewHA(NLConstants.NL_MISSING_DOUBLE);
            OnNewVA(NLConstants.NL_MISSING_DOUBLE);
            OnNewSD(NLConstants.NL_MISSING_DOUBLE);
        }
        
        /// <summary>
        /// Disconnects from the currently connected instrument (physically)
        /// </summary>
        /// <param name="bReset"> True = send an RST command to the instrument before disconnecting</param>
        /// <param name="bResetStartupMode"> True = Reverts the startup mode to what it initially was </param>
        /// <returns></returns>
        public bool DisconnectFromInstrument(bool bReset, bool bResetStartupMode)
        {
            // startupMode is restored only when it was saved (not STARTUPMODE_UNADJUSTED) and a
            // connection still exists, and this must happen before the disconnect below.
            if (bResetStartupMode)
            {
                if (null != instrumentManager.ActiveConnection)
                {
                    //If we saved the startup mode earlier, reset it to what it was
                    if (InstrumentAPIWrapper.STARTUPMODE.STARTUPMODE_UNADJUSTED != startupMode)
                    {
                        instrumentManager.ActiveConnection.SetStartupMode(startupMode);
                    }
                }
            }

            // Invalid data is sent whatever the disconnect did, and this method always returns
            // true.
            instrumentManager.DisconnectFromInstrument(bReset);
            SendInvalidData();

            return true;
        }

        /// <summary>
        /// Transition from a local coordinate system to a global system
        /// </summary>
        /// <param name="shotData"> The instrument's line of sight from the station </param>
        /// <param name="shotLocation"> The location we want to determine </param>
        /// <returns>"true" if it was able to do the computation</returns>
        public bool ShotToStationLocation(TSShotData shotData, out NLLocation shotLocation)
        {
            // Without a valid station setup the location is the invalid one and the result is
            // false.
            if (StationSetupValid == false)
            {
                shotLocation = NLLocation.GetInvalidLoc();
                return false;
            }

            return GetLocationFromShotData(CurrentStation.Location, shotData, out shotLocation);
        }

        // input/output arguments
        public bool TakeShot(out TSShotData shotData)
        {
            return TakeShot(out shotData, null);
        }

        /// <summary>
        /// High-level shooting functionality, does electronic distance measurement and computes what the prism's instantaneous horizontal and vertical location is
        /// </summary>
        /// <param name="shotData"> The horizontal and vertical angles at a given time</param>
        /// <param name="cancelEvent"></param>
        /// <returns></returns>
        public bool TakeShot(out TSShotData shotData, NLManualResetEvent cancelEvent)
        {
            return TakeShot(out shotData, cancelEvent, true);
        }
        
        /// <summary>
        /// Order: prism constant, EDM shot, read back and range checks, then caching, sound and raw
        /// output.
        /// </summary>
        public bool TakeShot(out TSShotData shotData, NLManualResetEvent cancelEvent, bool bShouldPlaySound)
        {
            if (IsInstrumentCapable(InstrumentCapabilities.Compensator))
            {
                // GetPrismConstant's value is multiplied by 1000 before sending, e.g. 0.0175
                // becomes 17.5.
                SetInstrumentPrismConstant(GetPrismConstant(prismType) * 1000);
            }

            // shotData stays null on every failure path.
            shotData = null;

            // Only an EDM failure plays ERROR_EDM; a rejected read-back below returns false
            // without a sound.
            if (!instrumentManager.TakeShot(ConvertToApiEdmMode(ShotEdmMode), cancelEvent))
            {
                Application.SoundManager.PlayAsyncSound(SoundType.ERROR_EDM);
                return false;
            }

            // Add measurements to data struct
            double dSD, dHA, dVA;
            DateTime shotTime;

            // true adds the tracker-range check in GetLastShot.
            if (GetLastShot(out dHA, out dVA, out dSD, out shotTime, true) == false)
            {
                return false;
            }

            // Build data packet
            shotData = CreateShotDataFromSD(dHA, dVA, dSD, shotTime, true);

            // Cached only after the shot passed every check.
            lastVerticalAngle = dVA;
            lastHorizontalAngle = dHA;
            lastShotData = shotData;

            if (bShouldPlaySound)
            {
                Application.SoundManager.PlayAsyncSound(SoundType.EDM);
            }
            // Format 0 streams HA, VA and SD; any other format streams XYZ, which needs a station
            // and skips invalid points.
            if (AtmosphericCorrectionsArgs.RawDataOutputEnabled.BoolValue)
            {
                if (AtmosphericCorrectionsArgs.RawDataOutputFormat.IntValue == 0)
                {
                    OutputCnCDataStream(dHA, dVA, dSD);
                }
                else if (CurrentStation != null)
                {
                    NLLocation ptShot = CalculateNextPtFromShot(CurrentStation.Location, shotData);

                    if (ptShot.IsValid())
                    {
                        OutputXYZDataStream(ptShot.x, ptShot.y, ptShot.z);
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Takes an angle-only shot (no distance collected)
        /// </summary>
        /// <param name="shotData"></param>
        /// <returns></returns>
        public bool TakeAngleShot(out TSShotData shotData)
        {
            return TakeAngleShot(out shotData, true);
        }
        
        /// <summary>
        /// Takes an angle-only shot (no distance collected)
        /// </summary>
        /// <param name="shotData"></param>
        /// <param name="bShouldPlaySound"></param>
        /// <returns></returns>
        public bool TakeAngleShot(out TSShotData shotData, bool bShouldPlaySound)
        {
            // Unlike TakeShot, shotData is never null here, even when there is no connection.
            shotData = new TSShotData();

            InstrumentConnection devToUse = instrumentManager.ActiveConnection;
            if (devToUse == null)
            {
                return false;
            }

            double dHA, dVA;
            instrumentManager.ActiveConnection.GetLastAngles(out dHA, out dVA);

            lastHorizontalAngle = dHA;
            lastVerticalAngle = dVA;

            shotData.m_bAngleOnly = true;
            shotData.m_dRawAngleRight = dHA;
            shotData.m_dRawZenithAngle = dVA;
            // No distance is measured, so SD is marked missing.
            shotData.m_dRawSlopeDistance = NLConstants.NL_MISSING_DOUBLE;
            // The time is taken locally in UTC, not from the instrument.
            shotData.m_shotTimeInUTC = DateTime.UtcNow;
            shotData.m_bValidData = true;

            ComputeHdVd(ref shotData);

            if (bShouldPlaySound)
            {
                Application.SoundManager.PlayAsyncSound(SoundType.EDM);
            }

            return true;
        }

        /// <summary>
        /// Queries settings on the instrument to determine whether there are any errors or notifications about the most recent shot
        /// </summary>
        /// <param name="dHA"></param>
        /// <param name="dVA"></param>
        /// <param name="dSD"></param>
        /// <param name="shotTime"></param>
        /// <param name="FromTakeShotFunction"></param>
        /// <returns></returns>
        public bool GetLastShot(out double dHA, out double dVA, out double dSD, out DateTime shotTime, bool FromTakeShotFunction)
        {
            // Outputs start as missing so a missing connection never leaves stale numbers.
            dHA = NLConstants.NL_MISSING_DOUBLE;
            dVA = NLConstants.NL_MISSING_DOUBLE;
            dSD = NLConstants.NL_MISSING_DOUBLE;
            shotTime = new DateTime();

            InstrumentConnection devToUse = instrumentManager.ActiveConnection;
            if (devToUse == null)
            {
                return false;
            }

            // Fetch the last shot from the active connection
            UInt32 errType;
            if (devToUse.GetLastShot(out dHA, out dVA, out dSD, out shotTime, out errType) == false)
            {
                return false;
            }

            // In DR mode a distance outside LastDrMinDist..LastDrMaxDist rejects the shot, e.g.
            // with 1.5..800, a 0.9 reading fails; the out values still hold the numbers read.
            if (IsInDRMode)
            {
                if (dSD > TsSetupArgs.LastDrMaxDist.DoubleValue)
                {
                    return false;
                }

                if (dSD < TsSetupArgs.LastDrMinDist.DoubleValue)
                {
                    return false;
                }
            }

            if(FromTakeShotFunction == true)
            {
                // Tracker range is checked only for shots from TakeShot, and only on instruments
                // without AutoDetection.
                if (devToUse.IsInstrumentCapable(InstrumentCapabilities.AutoDetection) == false)
                {
                    if (devToUse.IsTrackerOutOfLimitedRange())
                    {
                        return false;
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Gets the data from the most recent SD shot; useful for backsighting or angle-only measurements
        /// </summary>
        /// <param name="dHA"></param>
        /// <param name="dVA"></param>
        /// <param name="dSD"></param>
        /// <returns></returns>
        public bool GetLastManualShot(ref double dHA, ref double dVA, ref double dSD)
        {
            InstrumentConnection connection = instrumentManager.ActiveConnection;
            if (connection == null)
            {
                return false;
            }

            DateTime shotTime;
            // false skips the tracker-range check for manual shots.
            return GetLastShot(out dHA, out dVA, out dSD, out shotTime, false);
        }

        /// <summary>
        /// Takes an angle-only measurement
        /// </summary>
        /// <param name="dHA"></param>
        /// <param name="dVA"></param>
        /// <param name="bPlaySound"></param>
        /// <returns></returns>
        public bool MeasureAngles(out double dHA, out double dVA, bool bPlaySound)
        {
            dHA = NLConstants.NL_MISSING_DOUBLE;
            dVA = NLConstants.NL_MISSING_DOUBLE;
            InstrumentConnection activeConnection = instrumentManager.ActiveConnection;

            if (activeConnection == null)
            {
                return false;
            }

            bool retValue = instrumentManager.ActiveConnection.MeasureAngles(out dHA, out dVA);
            if (retValue)
            {
                if (bPlaySound)
                {
                    Application.SoundManager.PlayAsyncSound(SoundType.EDM);
                }
            }
        
            return retValue;
        }

        public bool SetTargetId(int iId, PrismModes targetMode)
        {
            InstrumentConnection activeConnection = instrumentManager.ActiveConnection;
            if (activeConnection == null)
            {
                return false;
            }

            // The prism mode is set here before the instrument call, and m_iTargetId is kept even
            // if that call fails.
            SetCurrentPrismMode(targetMode);

            m_iTargetId = iId;
            
            return instrumentManager.ActiveConnection.SetTargetId(iId, targetMode);
        }

        public bool ScanTrackerChannel(ref int piId)
        {
            if (instrumentManager.ActiveConnection == null)
            {
                return false;
            }
            return instrumentManager.ActiveConnection.ScanTrackerChannel(ref piId);
        }

        public bool GetBatteryStatus(out bool bIsOnExternal, out uint battPercent)
        {
            bIsOnExternal = false;
            battPercent = 0;

            if (instrumentManager.ActiveConnection == null)
            {
                return false;
            }

            UInt32 battUsed;
            if (instrumentManager.ActiveConnection.GetBatteryInUse(out battUsed) == false)
            {
                return false;
            }

            // Battery id 0 means external power; its level is still queried with that id.
            bIsOnExternal = (battUsed == 0);

            return instrumentManager.ActiveConnection.GetBatteryLevel(battUsed, out battPercent);
        }

        public bool GetCompensatorState(out bool on)
        {
            on = false;

            if (instrumentManager.ActiveConnection == null)
            {
                 return false;
            }
            return instrumentManager.ActiveConnection.GetCompensatorState(out on);
        }

        //check status of state of DR
        public bool GetDRState(out bool on)
        {
            on = false;

            if (instrumentManager.ActiveConnection == null)
            {
                return false;
            }

            return instrumentManager.ActiveConnection.GetDRState(out on);
        }

        public bool GetCurrentRawData(out double ha, out double va, out double sd)
        {
            ha = va = sd = NLConstants.NL_MISSING_DOUBLE;
            
            InstrumentConnection devToUse = instrumentManager.ActiveConnection;
            if(devToUse == null)
            {
                return false;
            }
            
            // ha and va come from the current angles, sd from the last shot; the shot's own angles
            // only update the cached values, and the result is true whatever the shot read
            // returned.
            devToUse.GetLastAngles(out ha, out va);

            // The time of the last shot is not needed here
            double shotHA, shotVA;
            DateTime shotTime;
            GetLastShot(out shotHA, out shotVA, out sd, out shotTime, false);

            lastHorizontalAngle = shotHA;
            lastVerticalAngle = shotVA;

            return true;
        }
    }
}
