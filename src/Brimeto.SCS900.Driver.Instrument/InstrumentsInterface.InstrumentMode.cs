/*
 * Pushes measuring-mode settings to the active instrument connection and reads angles and the
 * prism constant back from it. Each public method first checks instrumentManager.ActiveConnection
 * and does nothing, or returns false, when no instrument is connected. SetInstrumentMode(mode)
 * picks a distance offset from the setup args and hands off to the two-argument overload. That
 * overload records the mode and offset, then sets DR, tracking, servo, ATS rate and EDM in that
 * order. It reads the ATS rate before and after SetATSMeasureAndUpdateRate so SetEdmMode learns
 * whether it changed. SendTsSetupToInstrument fills the instrument's scratchpad record with
 * station, backsight and coordinate-direction settings and writes it back.
 */
using System;
using Brimeto.SCS900.Framework;
using Brimeto.SCS900.Framework.Data;
using Microsoft.Win32;
using Brimeto.SCS900.Framework.Position;
using Brimeto.SCS900.Resources.Strings;
using Brimeto.SCS900.Framework.WorkflowArgs;
using Brimeto.Notelib;

namespace Brimeto.SCS900.Driver.Instrument
{
    public partial class InstrumentsInterface
    {
        #region Instrument Operatwions
        /// <summary>
        /// Chooses the ATS measure and update rates from the instrument's ATS capability and the
        /// target type held in ChangeTargetArgs, then writes both rates to the connection, so an
        /// unsupported case actively switches the instrument to non-ATS measuring.
        /// </summary>
        public void SetATSMeasureAndUpdateRate()
        {
            //only do setting if it is connected to an instrument

            if (instrumentManager.ActiveConnection == null)
                return;

            // Defaults kept when ATS is not available or the prism fails the ATS check: non-ATS
            // measuring, with the update rate left at 10 Hz.
            InstrumentAPIWrapper.TS_ATSMEASURERATE measureRate = InstrumentAPIWrapper.TS_ATSMEASURERATE.NON_ATSMODE;
            InstrumentAPIWrapper.TS_ATSUPDATERATE updateRate = InstrumentAPIWrapper.TS_ATSUPDATERATE.ATSUPDATE_10HZ;

            if (instrumentManager.ActiveConnection.IsInstrumentCapable(InstrumentCapabilities.ATS) &&
                IsATSMeasuringModeSupportedPrism((PrismTypes)ChangeTargetArgs.ChangeTargetType.IntValue))
            {
                // Target type value 10 gets the 10 Hz pair; any other value that passed the check
                // above gets ATSRATE_20HZ and ATSUPDATE_20HZ.
                if (ChangeTargetArgs.ChangeTargetType.IntValue == 10)
                {
                    measureRate = InstrumentAPIWrapper.TS_ATSMEASURERATE.ATSRATE_10HZ;
                    updateRate = InstrumentAPIWrapper.TS_ATSUPDATERATE.ATSUPDATE_10HZ;
                }
                else
                {
                    measureRate = InstrumentAPIWrapper.TS_ATSMEASURERATE.ATSRATE_20HZ;
                    updateRate = InstrumentAPIWrapper.TS_ATSUPDATERATE.ATSUPDATE_20HZ;
                }
            }

            // Both writes run on every path past the null check, including the non-ATS default.
            instrumentManager.ActiveConnection.SetATSMeasureMode(measureRate);
            instrumentManager.ActiveConnection.SetATSUpdateRate(updateRate);
        }

        /// <summary>
        /// Supplies the stored offset only for DRSS and SSAVG, each from its own setup arg; every
        /// other mode passes NLConstants.NL_MISSING_DOUBLE to the two-argument overload.
        /// </summary>
        public void SetInstrumentMode(MEASUREMODE mode)
        {
            switch (mode)
            {
                case MEASUREMODE.DRSS:
                    SetInstrumentMode(mode, TsSetupArgs.LastDrOffset.DoubleValue);
                    break;

                case MEASUREMODE.SSAVG:
                    SetInstrumentMode(mode, TsSetupArgs.LastDRAveragingOffset.DoubleValue);
                    break;

                default:
                    SetInstrumentMode(mode, NLConstants.NL_MISSING_DOUBLE);
                    break;
            }
        }

        public void SetInstrumentMode(MEASUREMODE mode, double dDrOffset)
        {
            // With no connection the method returns before CurrentMeasureMode and drOffset are
            // updated, so both keep their previous values.
            if (instrumentManager.ActiveConnection == null)
                return;

            InstrumentAPIWrapper.TS_ATSMEASURERATE measureRate = InstrumentAPIWrapper.TS_ATSMEASURERATE.NON_ATSMODE;
            // currentMode captures the ATS rate before SetATSMeasureAndUpdateRate runs and
            // measureRate receives the rate afterwards; comparing the two detects a change.
            InstrumentAPIWrapper.TS_ATSMEASURERATE currentMode = InstrumentAPIWrapper.TS_ATSMEASURERATE.NON_ATSMODE;

            CurrentMeasureMode = mode;

            this.drOffset = dDrOffset;

            // Standing modes turn the laser pointer off before any other setting is sent.
            if (IsStandingMode(mode))
                SetLaserPointerState(false);

            if (IsInstrumentCapable(InstrumentCapabilities.DR))
            {
                // SetDR is sent for DR and non-DR modes alike; only the first argument differs,
                // and the second is true only for VD.
                if (IsDRMode(mode))
                    instrumentManager.ActiveConnection.SetDR(true, mode == MEASUREMODE.VD, true, (InstrumentAPIWrapper.PRISM_MODE)GetCurrentPrismMode(), m_iTargetId);
                else
                    instrumentManager.ActiveConnection.SetDR(false, mode == MEASUREMODE.VD, true, (InstrumentAPIWrapper.PRISM_MODE)GetCurrentPrismMode(), m_iTargetId);
            }

            if (IsInstrumentCapable(InstrumentCapabilities.TRACKING))
            {
                // TRACK and TRACKAVG use fast tracking, WALKING slow, and every other mode
                // standard.
                if (mode == MEASUREMODE.TRACK || mode == MEASUREMODE.TRACKAVG)
                    instrumentManager.ActiveConnection.SetTrackingMode(InstrumentConnection.TRACKINGMODE.TM_FAST);
                else if (mode == MEASUREMODE.WALKING)
                    instrumentManager.ActiveConnection.SetTrackingMode(InstrumentConnection.TRACKINGMODE.TM_SLOW);
                else
                    instrumentManager.ActiveConnection.SetTrackingMode(InstrumentConnection.TRACKINGMODE.TM_STANDARD);
            }

            if (IsInstrumentCapable(InstrumentCapabilities.SERVO))
            {
                // DR modes get manual servo. In each of the remaining branches a backsight prism
                // gets MANUAL and any other prism AUTOLOCK, whether the mode is continuous or
                // remote mode is active.
                if (IsDRMode(mode))
                    SetServoMode(ServoModes.MANUAL);
                else if (IsContinuousMode(mode))
                {
                    if (prismType == PrismTypes.BACKSIGHT)
                        SetServoMode(ServoModes.MANUAL);
                    else
                        SetServoMode(ServoModes.AUTOLOCK);
                }
                else
                    if (IsInRemoteMode() == true)
                {
                    if (prismType == PrismTypes.BACKSIGHT)
                        SetServoMode(ServoModes.MANUAL);
                    else
                        SetServoMode(ServoModes.AUTOLOCK);
                }
                else
                {
                    if (prismType == PrismTypes.BACKSIGHT)
                        SetServoMode(ServoModes.MANUAL);
                    else
                        SetServoMode(ServoModes.AUTOLOCK);
                }
            }

            // Reading the rate before and after the update lets atsRateChanged be true only when
            // SetATSMeasureAndUpdateRate actually changed the instrument's ATS rate.
            instrumentManager.ActiveConnection.GetATSMeasureMode(ref currentMode);
            SetATSMeasureAndUpdateRate();
            instrumentManager.ActiveConnection.GetATSMeasureMode(ref measureRate);

            bool atsRateChanged = false;
            if (measureRate != currentMode)
                atsRateChanged = true;

            // The tracking EDM mode is set on every call, with the rate-change flag, before the
            // mode-specific shot EDM mode below.
            SetEdmMode(EdmModes.TRACKING, false, atsRateChanged);

            // TACHY uses standard EDM. ANGLES, PLND, DRSS, SSAVG, WALKING, TRACK and TRACKAVG take
            // their shot EDM mode from ConnectInstrumentArgs. Any other mode falls back to
            // tracking EDM.
            switch (mode)
            {
                case MEASUREMODE.TACHY:
                    SetShotEdmMode(EdmModes.STANDARD);
                    break;

                case MEASUREMODE.ANGLES:
                    SetShotEdmMode((EdmModes)ConnectInstrumentArgs.StandingShotEdmMode.IntValue);
                    break;

                case MEASUREMODE.PLND:
                case MEASUREMODE.DRSS:
                case MEASUREMODE.SSAVG:
                    SetShotEdmMode((EdmModes)ConnectInstrumentArgs.DrSingleShotEdmMode.IntValue);
                    break;

                case MEASUREMODE.WALKING:
                    SetShotEdmMode((EdmModes)ConnectInstrumentArgs.WalkingShotEdmMode.IntValue);
                    break;

                case MEASUREMODE.TRACK:
                case MEASUREMODE.TRACKAVG:
                    SetShotEdmMode((EdmModes)ConnectInstrumentArgs.VehicleShotEdmMode.IntValue);
                    break;

                default:
                    SetShotEdmMode(EdmModes.TRACKING);
                    break;
            }
        }

        #endregion



        /// <summary>
        /// Reads the last horizontal and vertical angles from the connection and caches them in
        /// lastHorizontalAngle and lastVerticalAngle. It then raises OnNewHA and OnNewVA with the
        /// same values, in that order.
        /// </summary>
        public void RefreshHAVA()
        {
            InstrumentConnection oIC = instrumentManager.ActiveConnection;
            if (oIC == null)
                return;

            double ha;
            double va;
            oIC.GetLastAngles(out ha, out va);

            lastHorizontalAngle = ha;
            lastVerticalAngle = va;
            OnNewHA(ha);
            OnNewVA(va);
        }

        /// <summary>
        /// Only asks the connection to invalidate its stored angles; the lastHorizontalAngle and
        /// lastVerticalAngle fields here are not cleared.
        /// </summary>
        public void ResetHAVA()
        {
            if (instrumentManager.ActiveConnection == null)
                return;

            instrumentManager.ActiveConnection.InvalidateLastAngles();
        }

        public bool GetInstrumentPrismConstant(out double prismConstant)
        {
            InstrumentConnection oIC = instrumentManager.ActiveConnection;
            if (oIC == null)
            {
                // An out parameter must be assigned before returning, so a fixed value is written;
                // callers should rely on the false return, not on this number.
                prismConstant = 1000000;
                return false;
            }

            return instrumentManager.ActiveConnection.GetInstrumentPrismConstant(out prismConstant);
        }

        public bool SetInstrumentPrismConstant(double prismConstant)
        {
            if (instrumentManager.ActiveConnection == null)
            {
                return false;
            }

            return instrumentManager.ActiveConnection.SetInstrumentPrismConstant(prismConstant);
        }

        /// <summary>
        /// Returns false rather than throwing when no instrument is connected, so every capability
        /// check in SetInstrumentMode and SendTsSetupToInstrument is false without a connection.
        /// </summary>
        public bool IsInstrumentCapable(InstrumentCapabilities capability)
        {
            if (instrumentManager.ActiveConnection == null)
                return false;
            else
                return instrumentManager.ActiveConnection.IsInstrumentCapable(capability);
        }

        /// <summary>
        /// Returns false when there is no connection, when the instrument lacks REMOTE_SETTINGS,
        /// when writing the scratchpad fails, when the S10_Remote_Settings option is installed, or
        /// on any exception other than OutOfMemoryException.
        /// </summary>
        public bool SendTsSetupToInstrument()
        {
            InstrumentConnection oIC = instrumentManager.ActiveConnection;
            if (oIC == null)
                return false;

            if (!IsInstrumentCapable(InstrumentCapabilities.REMOTE_SETTINGS))
                return false;

            try
            {
                // The scratchpad is read from the instrument first, so fields this method does not
                // set keep the instrument's values. If the read fails, an error is logged and the
                // method carries on with the newly constructed struct.
                InstrumentAPIWrapper.SCRATCHPADDATA scratchPad = new InstrumentAPIWrapper.SCRATCHPADDATA();

                //use new API to get well settings
                if (!instrumentManager.ActiveConnection.GetScratchpadData(ref scratchPad))
                {
                    ApplicationLogger.Log(LoggingLevels.ERROR, Strings.NT_WELL_SETTING_NOT_RETRIVED);
                }
                else
                {
                    ApplicationLogger.Log(LoggingLevels.ERROR, StringDecoder.Decode("", 60077));
                }

                // Marked valid, then filled with the application version, station and backsight
                // data.
                scratchPad.mcDataValid = true;

                System.Version applicationVersion = Application.ProgramVersion;

                double azimuth;
                double backSightDistance;
                double inverseVerticalAngle;
                double inverseSlopeDistance;
                double zenith = 0.0;
                double dSlopeDistance = 0.0;

                scratchPad.iMajorVersion = applicationVersion.Major;
                scratchPad.iMinorVersion = applicationVersion.Minor;
                scratchPad.iBuildNumber = applicationVersion.Revision;
                scratchPad.mcData.sInstrumentPointName = instrumentPointName;
                // Northing comes from the y coordinate, easting from x and elevation from z; the
                // backsight fields use the same mapping.
                scratchPad.mcData.dStationNorthing = CurrentStation.Location.y;
                scratchPad.mcData.dStationEasting = CurrentStation.Location.x;
                scratchPad.mcData.dStationElevation = CurrentStation.Location.z;
                scratchPad.mcData.dHi = InstrumentHeight;
                scratchPad.mcData.dHACorrection = instrumentManager.ActiveConnection.GetCurrentHAAdjust();
                scratchPad.mcData.sReferencePointName = backsightName;
                scratchPad.mcData.dReferenceNorthing = CurrentStation.BacksightLocation.y;
                scratchPad.mcData.dReferenceEasting = CurrentStation.BacksightLocation.x;
                scratchPad.mcData.dReferenceElevation = CurrentStation.BacksightLocation.z;

                // The azimuth from Inverse feeds dReferenceHA through ConvertAzimuthToHA. The
                // reference slope distance and vertical angle come from the separate SlopeDistance
                // and VerticalAngle calls.
                CurrentStation.Location.Inverse(CurrentStation.BacksightLocation, out azimuth, out backSightDistance, out inverseVerticalAngle, out inverseSlopeDistance);
                CurrentStation.Location.SlopeDistance(CurrentStation.BacksightLocation, out dSlopeDistance);
                CurrentStation.Location.VerticalAngle(CurrentStation.BacksightLocation, out zenith);
                scratchPad.mcData.dReferenceSD = dSlopeDistance;
                scratchPad.mcData.dReferenceVA = zenith;
                scratchPad.mcData.dReferenceHA = ConvertAzimuthToHA(azimuth);

                // AzimuthFormat 0 maps to direction 0; any other value maps to 1.
                if (OpenWOWorkflowArgs.AzimuthFormat.IntValue == 0)
                    scratchPad.mcData.iAzimuthDirection = 0;
                else
                    scratchPad.mcData.iAzimuthDirection = 1;

                // GridCoord sets the NS and EW direction flags as 1 to (0,0), 2 to (1,1), 3 to
                // (0,1) and 4 to (1,0). Any other value leaves whatever the scratchpad held after
                // the read above.
                switch (OpenWOWorkflowArgs.GridCoord.IntValue)
                {
                    case 3:
                        {
                            scratchPad.mcData.iPositiveNSDireciton = 0;
                            scratchPad.mcData.iPositiveEWDirection = 1;
                        }
                        break;
                    case 4:
                        {
                            scratchPad.mcData.iPositiveNSDireciton = 1;
                            scratchPad.mcData.iPositiveEWDirection = 0;
                        }
                        break;
                    case 1:
                        {
                            scratchPad.mcData.iPositiveNSDireciton = 0;
                            scratchPad.mcData.iPositiveEWDirection = 0;
                        }
                        break;
                    case 2:
                        {
                            scratchPad.mcData.iPositiveNSDireciton = 1;
                            scratchPad.mcData.iPositiveEWDirection = 1;
                        }
                        break;
                }

                // A failed write ends the method with false before the option check is reached.
                if (!SendScratchpadData(ref scratchPad))
                {
                    ApplicationLogger.Log(LoggingLevels.ERROR, Strings.TS_SETUP_PART0_SEND_FAILED);
                    return false;
                }

                // With the S10_Remote_Settings option installed the method logs and returns false;
                // without it, it logs and returns true.
                if (Application.IsOptionInstalled(ProgramOption.S10_Remote_Settings))
                {
                    ApplicationLogger.Log(LoggingLevels.ERROR, Strings.TS_SETUP_PART_STYLE_SEND_FAILED);
                    return false;
                }
                else
                    ApplicationLogger.Log(LoggingLevels.ERROR, Strings.TS_SETUP_PART_FAILED_NO_OPTION);

                return true;

            }
            catch (OutOfMemoryException ex)
            {
                // Out-of-memory is passed up to the caller; every other exception is logged by its
                // message and turned into a false return.
                throw ex;
            }
            catch (Exception ex)
            {
                ApplicationLogger.Log(LoggingLevels.ERROR, ex.Message);
                return false;
            }
        }
    }
}
