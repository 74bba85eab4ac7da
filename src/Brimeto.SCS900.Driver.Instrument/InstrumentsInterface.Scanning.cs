/*
 * Supplies the shot-taking and scanning side of the instrument interface: it reads the last
 * measurement from the active connection into a TSShotData, takes a single scan-mode shot, and
 * runs a multi-point scan whose results go to a caller's callback as the instrument buffer fills.
 * Most methods first check instrumentManager.ActiveConnection, return a fixed fallback when it is
 * null, and otherwise forward to that connection. Shot reading stores the raw values, optionally
 * applies adjustments, marks the shot valid and derives distances with ComputeHdVd. The remaining
 * members toggle scan-points and freezing modes, and write angle/distance or coordinate text to a
 * serial port that is opened on demand from the atmospheric-correction settings.
 */
namespace Brimeto.SCS900.Driver.Instrument
{
    using Brimeto.Notelib;
    using Brimeto.SCS900.Framework.Position;
    using Brimeto.SCS900.Framework.Utilities;
    using Brimeto.SCS900.Framework.WorkflowArgs;
    using System;
    using System.Collections.Generic;
    using System.IO.Ports;

    public partial class InstrumentsInterface : IPositionInterface, IComponentObject
    {
        /// <summary>
        /// Fills shotData from the connection's last measurement and returns true only when a shot
        /// was read and passed the range checks. m_bValidData is set true only at the end, so a
        /// false return never leaves the shot marked valid by this method. bFromTakeShotFunction
        /// lets an out-of-range DR distance through, and bMakeAdjustments decides whether
        /// AdjustShotData runs before ComputeHdVd.
        /// </summary>
        public bool GetLastShot(ref TSShotData shotData, bool bFromTakeShotFunction, bool bMakeAdjustments)
        {
            bool bIsInDRMode;

            // Clear shot data before getting next shot
            shotData.Invalidate();

            if (instrumentManager.ActiveConnection == null)
            {
                return false;
            }

            double dRawAngleRight, dRawZenithAngle, dRawSlopeDistance;
            DateTime shotTimeInUTC;
            uint shotTimeTickCount;
            if (!instrumentManager.ActiveConnection.GetLastShot(out dRawAngleRight, out dRawZenithAngle, out dRawSlopeDistance,
                out shotTimeInUTC, out shotTimeTickCount))
            {
                return false;
            }

            // Set raw data
            shotData.m_dRawAngleRight = dRawAngleRight;
            shotData.m_dRawZenithAngle = dRawZenithAngle;
            shotData.m_shotTimeInUTC = shotTimeInUTC;
            shotData.m_shotTimeTickCount = shotTimeTickCount;
            // The DR state is read after the raw angles are stored, and it decides whether the DR
            // distance window below applies.
            instrumentManager.ActiveConnection.GetDRState(out bIsInDRMode);

            if (bIsInDRMode)
            {
                // In DR mode the slope distance must lie within LastDrMinDist..LastDrMaxDist. For
                // example, with 1 and 500 a reading of 600 rejects the shot, unless the call comes
                // from a take-shot path, which keeps it.
                if (dRawSlopeDistance < TsSetupArgs.LastDrMinDist.DoubleValue || dRawSlopeDistance > TsSetupArgs.LastDrMaxDist.DoubleValue)
                {
                    if (!bFromTakeShotFunction)
                    {
                        return false;
                    }
                }
            }

            // On instruments that support the EDM distance range test, a tracker reported out of
            // its limited range rejects the shot whichever path the call comes from.
            if (instrumentManager.ActiveConnection.IsInstrumentCapable(InstrumentCapabilities.EDM_DIST_RANGE_TEST) &&
                instrumentManager.ActiveConnection.IsTrackerOutOfLimitedRange())
            {
                return false;
            }

            // The slope distance is stored only after both range checks, so a shot rejected above
            // keeps no distance from this reading.
            shotData.m_dRawSlopeDistance = dRawSlopeDistance;

            // When adjustments are requested they run before ComputeHdVd, so the derived distances
            // use whatever AdjustShotData changed in the shot.
            if (bMakeAdjustments)
            {
                AdjustShotData(ref shotData);
            }

            shotData.m_bIsInDRMode = bIsInDRMode;
            {
                shotData.m_bValidData = true;
            }

            ComputeHdVd(ref shotData);

            return true;
        }


        /// <summary>
        /// Take DR Scanning Shot
        /// Get a new shot using the Scanning mode for a DR shot
        /// </summary>
        /// <param name="shotData">The shot data returned </param>
        public bool TakeDRScanningShot(out TSShotData shotData)
        {
            // The return value reports only whether a scan command could be started. Timeouts,
            // emulator use, failed commands and rejected shots all return true with shotData
            // invalidated, so callers must check the shot's own validity.
            bool bRetVal = false;
            shotData = new TSShotData();

            if (instrumentManager.ActiveConnection == null)
            {
                return false;
            }

            // Starts an asynchronous scan-mode measurement. The finally block disposes the
            // returned command on every path past the null check.
            InstrumentCommand scanCommand = instrumentManager.ActiveConnection.TakeMeasurementAsync(EDMMODE.SCAN);
            if (scanCommand == null)
            {
                return false;
            }

            try
            {
                // ScanTimeOut is in seconds and is converted to milliseconds; for example, 10
                // becomes 10000 ms.
                uint uiTimeoutInMs = (uint)(TsScanArgs.ScanTimeOut.IntValue * 1000);
                uint uiTickCountValue = NLHelpers.SafeGetTickCount();
                // With an emulator connected no scan is awaited: the command is cancelled and an
                // invalid shot is returned as a completed call.
                if (TheInstruments.ConnectedToEmulator)
                {
                    scanCommand.Cancel();
                    shotData.Invalidate();
                    bRetVal = true;
                    return bRetVal;
                }
                else
                {
                    // Polls the command until it finishes, and cancels it once the elapsed ticks
                    // exceed the timeout.
                    while (!scanCommand.IsFinished())
                    {
                        // Check for timeout
                        if (NLHelpers.SafeGetTickCount() - uiTickCountValue > uiTimeoutInMs)
                        {
                            scanCommand.Cancel();
                            shotData.Invalidate();
                            bRetVal = true;
                            return bRetVal;
                        }
                    }
                }
                if (scanCommand.DidFinishSuccessfully() == false)
                {
                    shotData.Invalidate();
                    bRetVal = true;
                    return bRetVal;
                }
                // Passing true for bFromTakeShotFunction keeps DR shots that fall outside the
                // LastDr distance window. Passing false skips AdjustShotData, so scan shots stay
                // unadjusted.
                if (GetLastShot(ref shotData, true, false) == false)
                {
                    shotData.Invalidate();
                    bRetVal = true;
                    return bRetVal;
                }
                bRetVal = true;
            }
            finally
            {
                scanCommand.Dispose();
            }
            return bRetVal;
        }

        /// <summary>
        ///  Take DR ScanPoints Shots
        /// </summary>
        public bool TakeDRScanPoints(double dPredictedDistance, List<ScanPointShot> scanPointShots, Func<ScanPointShotResult, bool> pCallbackFunc, NLEventWaitHandle hCancelEvent)
        {
            // Loads each ScanPointShot angle pair as a setup point at the predicted distance,
            // starts one scan command, then polls the instrument's result buffer and hands each
            // new shot to pCallbackFunc in index order. It returns false on a setup failure, a
            // lost connection, a timeout, a signalled cancel event, a failed buffer read, a
            // command failure, or when the callback returns false.
            if (instrumentManager.ActiveConnection == null)
            {
                return false;
            }

            double dSumDist = 0;
            int iPtCount = 0;
            int iShotCount = 0;

            // The EDM is put into standard mode before the scan-points configuration is sent.
            instrumentManager.ActiveConnection.SetEdmMode(EDMMODE.STANDARD, true, true);

            if (instrumentManager.ActiveConnection.IsScanPointsModeEnabled() == false)
            {
                instrumentManager.ActiveConnection.EnableScanPointsMode(true);
            }

            // The timeout passed here is ScanTimeOut in milliseconds, and the point count must
            // match the setup points added next.
            if (instrumentManager.ActiveConnection.SetScanPointsParameters(scanPointShots.Count, TsScanArgs.ScanTimeOut.IntValue * 1000) == false)
            {
                return false;
            }

            // Setup points use the list index as their id, and that index matches the buffer index
            // read back in the poll loop.
            for (int iPt = 0; iPt < scanPointShots.Count; ++iPt)
            {
                if (instrumentManager.ActiveConnection.AddScanPointsSetupPoint(iPt, scanPointShots[iPt].dHA, scanPointShots[iPt].dVA, dPredictedDistance) == false)
                {
                    return false;
                }
            }

            InstrumentCommand measCommand = instrumentManager.ActiveConnection.TakeMeasurementAsync(EDMMODE.SCAN);
            if (measCommand == null)
            {
                return false;
            }

            bool bFinishedSuccessfully = true;
            bool bIsInDR = false;


            try
            {
                // The overall timeout allows three times the per-point timeout for every point;
                // for example, 10 s and 5 points give 10*5*1000*3 = 150000 ms.
                uint uiTimeoutInMs = (uint)(TsScanArgs.ScanTimeOut.IntValue * scanPointShots.Count * 1000 * 3);
                uint uiStartTickCount = NLHelpers.SafeGetTickCount();

                // The loop keeps going while the command runs or while fewer results have been
                // consumed than points requested, so shots buffered after the command finishes are
                // still read.
                while ((measCommand.IsFinished() == false || iPtCount < scanPointShots.Count) && bFinishedSuccessfully)
                {
                    // Check for user cancel
                    if (connectionLost == true)
                    {
                        // A lost connection stops the scan before the timeout or the cancel event
                        // is checked.
                        if (measCommand != null)
                        {
                            measCommand.Cancel();
                        }
                        bFinishedSuccessfully = false;
                        break;
                    }

                    // Check for timeout
                    if ((NLHelpers.SafeGetTickCount() - uiStartTickCount) > uiTimeoutInMs
                        || (hCancelEvent != null && hCancelEvent.WaitOne(0) == true))
                    {
                        // Either the overall timeout or a signalled hCancelEvent, tested without
                        // waiting, ends the scan as unsuccessful.
                        if (measCommand != null)
                        {
                            measCommand.Cancel();
                        }
                        bFinishedSuccessfully = false;
                    }

                    if (bFinishedSuccessfully == false)
                    {
                        break;
                    }

                    // iPtCount counts the results already handed to the callback, and only indices
                    // from iPtCount up to the current buffer count are read. For example, with 3
                    // consumed and 7 buffered, indices 3 to 6 are processed and iPtCount becomes
                    // 7.
                    int iBufferShotCount = instrumentManager.ActiveConnection.GetScanPointShotCount();
                    if (iPtCount != iBufferShotCount)
                    {
                        for (int iPt = iPtCount; iPt < iBufferShotCount; ++iPt)
                        {
                            ScanPointShotResult shotResult = new ScanPointShotResult();

                            shotResult.iIndex = iPt;

                            // Travel through the buffer
                            double dHa, dVa, dSd;
                            DateTime dateTime;
                            uint uiTickCount;
                            if (instrumentManager.ActiveConnection.GetScanPointShot(iPt, out dHa, out dVa, out dSd, out dateTime, out uiTickCount) == false)
                            {
                                // A failed buffer read returns false at once, and the finally
                                // block still disposes the command.
                                return false;
                            }

                            shotResult.shotData.m_dRawAngleRight = dHa;
                            shotResult.shotData.m_dRawZenithAngle = dVa;
                            shotResult.shotData.m_dRawSlopeDistance = dSd;
                            shotResult.shotData.m_shotTimeInUTC = dateTime;
                            shotResult.shotData.m_shotTimeTickCount = uiTickCount;
                            // The result carries the requested angles alongside the measured raw
                            // values, so the callback can pair them.
                            shotResult.shot.dHA = scanPointShots[iPt].dHA;
                            shotResult.shot.dVA = scanPointShots[iPt].dVA;

                            instrumentManager.ActiveConnection.GetDRState(out bIsInDR);
                            shotResult.shotData.m_bIsInDRMode = bIsInDR;
                            shotResult.shotData.m_bValidData = true;
                            // Unlike GetLastShot, each buffered shot is marked valid before the
                            // checks and gets no adjustments. The DR window test below uses
                            // m_dSlopeDistance rather than the raw slope distance.
                            ComputeHdVd(ref shotResult.shotData);

                            // In DR mode, shots outside ScanMinDistance..ScanMaxDistance are
                            // invalidated but still passed to the callback, whereas GetLastShot
                            // rejects such shots outright.
                            if (bIsInDR && (shotResult.shotData.m_dSlopeDistance < TsScanArgs.ScanMinDistance.DoubleValue
                                || shotResult.shotData.m_dSlopeDistance > TsScanArgs.ScanMaxDistance.DoubleValue))
                            {
                                shotResult.shotData.Invalidate();
                            }

                            if (instrumentManager.ActiveConnection.IsInstrumentCapable(InstrumentCapabilities.EDM_DIST_RANGE_TEST)
                                && instrumentManager.ActiveConnection.IsTrackerOutOfLimitedRange())
                            {
                                shotResult.shotData.Invalidate();
                            }
                            // The map location is computed from the current station even for
                            // invalidated shots.
                            shotResult.shotMapLoc = CalculateNextPtFromShot(TheInstruments.CurrentStation.Location, shotResult.shotData);

                            // A false return from the callback cancels the scan and skips the
                            // remaining buffered shots.
                            if (pCallbackFunc(shotResult) == false)
                            {
                                if (measCommand != null)
                                {
                                    measCommand.Cancel();
                                }
                                bFinishedSuccessfully = false;
                                break;
                            }

                            iShotCount++;
                            // dSumDist adds the station-to-point distance of each delivered shot,
                            // for the average below.
                            dSumDist += shotResult.shotMapLoc.Inverse(TheInstruments.CurrentStation.Location);
                        }
                        iPtCount = iBufferShotCount;
                    }

                    // Each pass also checks the command's success flag, and a false result cancels
                    // the command and ends the scan.
                    if (measCommand != null)
                    {
                        if (measCommand.DidFinishSuccessfully() == false)
                        {
                            measCommand.Cancel();
                            bFinishedSuccessfully = false;
                        }
                    }
                    else
                    {
                        bFinishedSuccessfully = true;
                    }
                }
                // After a successful loop the command is still cancelled before it is disposed.
                if (bFinishedSuccessfully == true)
                {
                    if (measCommand != null)
                    {
                        measCommand.Cancel();
                    }
                }
            }
            finally
            {
                if (measCommand != null)
                {
                    measCommand.Dispose();
                }
            }

            // A short pause follows disposal before the method returns.
            System.Threading.Thread.Sleep(100);

            // The average distance is formed only when shots were delivered and their summed
            // distance is positive; for example, 3 shots summing 30 give 10.
            if (dSumDist > 0)
            {
                if (iShotCount != 0)
                {
                    dPredictedDistance = dSumDist / iShotCount;
                }
            }

            return bFinishedSuccessfully;
        }

        /// <summary>
        ///  Enable ScanPoints Mode
        /// </summary>
        /// <param name="bEnable">Enable or Disable</param>
        public void EnableScanPointsMode(bool bEnable)
        {
            if (instrumentManager.ActiveConnection == null)
            {
                return;
            }
            instrumentManager.ActiveConnection.EnableScanPointsMode(bEnable);
        }

        public int GetScanPointsMaxSetupPointCount()
        {
            // Zero means there is no connection, which ShouldUseMultiPointsScan treats as
            // unsupported.
            if (instrumentManager.ActiveConnection == null)
            {
                return 0;
            }
            return instrumentManager.ActiveConnection.GetScanPointsMaxSetupPointCount();
        }

        public bool ShouldUseMultiPointsScan()
        {
            if (instrumentManager.ActiveConnection == null)
            {
                return false;
            }

            // Multi-point scanning needs a positive setup-point capacity and the enhanced scanning
            // capability, and either one missing returns false.
            int iMaxSetupPointCount = GetScanPointsMaxSetupPointCount();

            if (iMaxSetupPointCount <= 0)
            {
                return false;
            }

            if (!instrumentManager.ActiveConnection.IsInstrumentCapable(InstrumentCapabilities.ENHANCED_SCANNING))
            {
                return false;
            }

            return true;
        }


        /// <summary>
        ///  Set ActivePlus Freezing Mode; where displays freezes between readings
        /// </summary>
        /// <param name="bSet">Freezing Mode: true=Enable, false=Disable</param>
        public void SetActivePlusFreezingMode(bool bSet)
        {
            // The flag is stored before the mode change. Enabling freezing switches the EDM to
            // standard mode, and disabling it switches to tracking.
            activePlusFreezingMode = bSet;
            if (bSet)
            {
                SetEdmMode(EdmModes.STANDARD, true, false);
            }
            else
            {
                SetEdmMode(EdmModes.TRACKING, true, false);
            }
        }

        public bool IsInActivePlusFreezingMode()
        {
            return activePlusFreezingMode;
        }

        public bool ShouldSetFreezingMode()
        {
            if (instrumentManager.ActiveConnection == null)
            {
                return false;
            }

            // Only the standard EDM mode can call for freezing, and only outside DR mode with a
            // ChangeTargetPrismMode setting of 6. Every other mode returns false.
            switch (ShotEdmMode)
			{
			case EdmModes.STANDARD:
				if (IsInDRMode == false && ChangeTargetArgs.ChangeTargetPrismMode.IntValue == 6)
				{
					return true;
				}
				break;
			}

            return false;
        }

        public bool OpenRawDataOutputPort()
        {
            // A new port is created whenever none exists or the existing one is closed. It uses
            // the configured COM port value behind a COM_ prefix and the configured baud rate.
            if ((rawDataOutputPort == null || rawDataOutputPort.IsOpen == false))
            {
                rawDataOutputPort = new SerialPort();
                rawDataOutputPort.PortName = "COM_" + AtmosphericCorrectionsArgs.RawDataOutputComPort.Value;
                rawDataOutputPort.BaudRate = AtmosphericCorrectionsArgs.RawDataOutputBaudRate.IntValue;
                try
                {
                    rawDataOutputPort.Open();
                }//we should catch the OutofMemoryException and rethrow it
                catch (System.OutOfMemoryException e)
                {
                    throw e;
                }
                catch (Exception)
                {
                    // Any other open failure reports false instead of throwing.
                    return false;
                }
            }
            return true;
        }

        public bool CloseRawDataOutputPort()
        {
            if (rawDataOutputPort != null && rawDataOutputPort.IsOpen == true)
            {
                rawDataOutputPort.Close();
            }
            // Reports true whether or not a port was open.
            return true;
        }

        public bool OutputCnCDataStream(double dHA, double dVA, double dSD)
        {
            string strText;

            //Opening the port
            if (OpenRawDataOutputPort() == false)
            {
                return false;
            }
            // A non-positive slope distance still opens the port but writes nothing, and the
            // method returns true.
            if (dSD > 0)
            {
                // Both angles are written in DMS and the distance with the user distance unit
                // formatter, joined by the three-value comma format.
                strText = string.Format(ConstantsHelper.FORMAT_STRING_COMMA_SPECIFIER_3,
                                Brimeto.SCS900.Framework.Converter.Formatters.FormatX.FormatComPortOutputAngleInDMS(dHA),
                                Brimeto.SCS900.Framework.Converter.Formatters.FormatX.FormatComPortOutputAngleInDMS(dVA),
                                Brimeto.SCS900.Framework.Converter.Formatters.Instance.GetDoubleFormatter(Brimeto.SCS900.Framework.Converter.DoubleFormatTypes.D2Filler_D1UserDistanceUnit).ToString(dSD, true));
                //Writing the text
                rawDataOutputPort.Write(strText);
            }

            return true;
        }

        /// <summary>
        /// Opens the port on demand and writes the coordinates in Y, X, Z order, each formatted
        /// with the user distance unit formatter.
        /// </summary>
        public bool OutputXYZDataStream(double dX, double dY, double dZ)
        {
            //Opening the port
            if (OpenRawDataOutputPort() == false)
            {
                return false;
            }

            //Preparing the text
            string strText = string.Format(ConstantsHelper.FORMAT_STRING_COMMA_SPECIFIER_3,
                    Brimeto.SCS900.Framework.Converter.Formatters.Instance.GetDoubleFormatter(Brimeto.SCS900.Framework.Converter.DoubleFormatTypes.D2Filler_D1UserDistanceUnit).ToString(dY),
                    Brimeto.SCS900.Framework.Converter.Formatters.Instance.GetDoubleFormatter(Brimeto.SCS900.Framework.Converter.DoubleFormatTypes.D2Filler_D1UserDistanceUnit).ToString(dX),
                    Brimeto.SCS900.Framework.Converter.Formatters.Instance.GetDoubleFormatter(Brimeto.SCS900.Framework.Converter.DoubleFormatTypes.D2Filler_D1UserDistanceUnit).ToString(dZ));

            //Writing the text
            rawDataOutputPort.Write(strText);
            return true;
        }

        public bool TsInitializationSuccessful()
        {
            // Checks only that the manager exists, not whether a connection is active.
            if(this.instrumentManager==null)
            {
                return false;
            }
            else
            {
                return true;
            }
        }


        /// <summary>
        /// Check if the instrument is a S Series
        /// </summary>
        public bool IsBrimetoSSeriesInstrument()
        {
            // With no active connection the instrument is assumed to be S Series.
            if (instrumentManager.ActiveConnection == null)
            {
                return true;
            }

            if (instrumentManager.ActiveConnection.IsBrimetoSSeriesInstrument() == false)
            {
                return false;
            }

            return true;
        }

        public bool StopTrackingMode()
        {
            // A missing connection counts as success, the same as in ResumeTrackingMode.
            if (instrumentManager.ActiveConnection == null)
            {
                return true;
            }

            if (instrumentManager.ActiveConnection.StopTrackingMode() == false)
            {
                return false;
            }

            return true;
        }

        public bool ResumeTrackingMode()
        {
            if (instrumentManager.ActiveConnection == null)
            {
                return true;
            }

            if (instrumentManager.ActiveConnection.ResumeTrackingMode() == false)
            {
                return false;
            }

            return true;

        }

        public bool GetDualEdmEchoDetectedFlag()
        {
            // No connection reads as no echo detected.
            if (instrumentManager.ActiveConnection == null)
            {
                return false;
            }

            return instrumentManager.ActiveConnection.GetDualEdmEchoDetectedFlag();
        }
    }
}
