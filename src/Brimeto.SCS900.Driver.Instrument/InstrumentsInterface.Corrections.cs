using System;
using System.Collections.Generic;
using System.Threading;

using Brimeto.SCS900.Framework;
using Brimeto.SCS900.Framework.WorkflowArgs;
using Brimeto.SCS900.Framework.Data;
using Brimeto.SCS900.Framework.Position;
using Brimeto.SCS900.Framework.Utilities;
using Brimeto.Notelib;
using Brimeto.SCS900.Resources;
using Brimeto.SCS900.Resources.Strings;

namespace Brimeto.SCS900.Driver.Instrument
{
    /// <summary>
    /// Class for the position(3D) interface.
    /// </summary>
    public partial class InstrumentsInterface : IPositionInterface, IComponentObject
    {
        /// <summary>
        /// Sets the Instrument Face1.
        /// </summary>
        public void SetInstrumentInFace1()
        {
            // Without an active connection nothing is measured or flipped.
            if (instrumentManager.ActiveConnection != null)
            {
                double dHA;double dVA;
                // If the angle read fails the scope is left where it is.
                if (instrumentManager.ActiveConnection.MeasureAngles(out dHA, out dVA))
                {
                    
                        // A zenith reading above PI is taken as face 2, so the scope is flipped
                        // only then; a face-1 reading leaves it untouched.
                        if (dVA > Math.PI)
                        {
                            // The laser state is captured first so it is off during the flip and
                            // restored afterwards only if it was on before.
                            bool bLaserOn = instance.IsLaserOn;
                            if (bLaserOn == true)
                            {
                                TheInstruments.SetLaserPointerState(false);
                            }
                            instrumentManager.ActiveConnection.FlipScope();
                            if(bLaserOn)
                            {
                                TheInstruments.SetLaserPointerState(true);
                            }
                            // Blocks the calling thread for one second after each flip; no wait
                            // happens when no flip was needed.
                            Thread.Sleep(1000);
                        }
                }
            }
        }

        /// <summary>
        /// Set instrument to circle set up
        /// </summary>
        /// <param name="dNewHA">New Horizontal Angle</param>
        /// <param name="dHAReading">New Horizontal angle for reading</param>
        public void SetInstrumentCircle(double dNewHA, double dHAReading)
        {
            // Without a connection the circle is left unchanged and no error is reported.
            if (instrumentManager.ActiveConnection == null)
            {
                return;
            }
            instrumentManager.ActiveConnection.SetCircle(dNewHA, dHAReading);
        }
  
        /// <summary>
        /// Calculate PPM given Temperature and Air Pressure.
        /// </summary>
        /// <param name="dTempInC">Machine Temperature in C</param>
        /// <param name="dPressureInMBar">Machine Pressure in mBar or hPa</param>
        /// <param name="dPPM">Calculated PPM</param>
        public void CalculatePPM(double dTempInC, double dPressureInMBar, out double dPPM)
        {
            // dPPM stays 0.0 whenever no instrument is connected.
            dPPM = 0.0;
            if(instrumentManager.ActiveConnection == null)
            {
                return;
            }

            instrumentManager.ActiveConnection.CalculatePPM(dTempInC, dPressureInMBar, out dPPM);
        }

        /// <summary>
        /// Read machine Pressure Gauge Reading
        /// </summary>
        /// <returns>Ambient pressue</returns>
        public double GetPressure()
        {
            if (instrumentManager.ActiveConnection == null)
            {
                // 0.0 is also what callers get when no instrument is connected.
                return 0.0;
            }

            double dPressure;
            dPressure = 0.0;

            instrumentManager.ActiveConnection.ReadInstrumentPressureGauge(out dPressure);
            return dPressure;
        }

        /// <summary>
        /// Computes HD/VD
        /// </summary>
        /// <param name="shotData">The shot data to update.</param>
        public void ComputeHdVd(ref TSShotData shotData)
        {
            // Corrected fields are rebuilt from the raw ones on every call, so calling this twice
            // on the same shot does not stack the corrections.
            shotData.m_dAngleRight = shotData.m_dRawAngleRight;
            shotData.m_dZenithAngle = shotData.m_dRawZenithAngle;

            shotData.m_dSlopeDistance = shotData.m_dRawSlopeDistance;
            // All four distances start as missing, so a shot rejected below keeps them missing
            // rather than holding stale values.
            shotData.m_dRawHorizontalDistance = NLConstants.NL_MISSING_DOUBLE;
            shotData.m_dRawVerticalDistance = NLConstants.NL_MISSING_DOUBLE;
            shotData.m_dHorizontalDistance = NLConstants.NL_MISSING_DOUBLE;
            shotData.m_dVerticalDistance = NLConstants.NL_MISSING_DOUBLE;

            // Convert zenith to [0, 2PI] and the RA
            // to [0, PI] to be consistent with the
            // vertical angle convention in [-PI/2, PI/2].
            // This is what Notelib API expects.

            if (shotData.m_dZenithAngle > Math.PI)
            {
                // Face-2 example: zenith 270° becomes 90° and angle right 10° becomes 190°.
                shotData.m_dAngleRight = Brimeto.Notelib.NLMath.Mod2PI(shotData.m_dAngleRight + Math.PI);
                shotData.m_dZenithAngle = Brimeto.Notelib.NLMath.Mod2PI(2.0 * Math.PI - shotData.m_dZenithAngle);
            }

            // A missing zenith or a negative slope distance returns here with all distances still
            // missing and no corrections applied.
            if (shotData.m_dZenithAngle != NLConstants.NL_MISSING_DOUBLE &&
                shotData.m_dSlopeDistance >= 0)
            {
                double dVerticalAngle =
                    NLMath.VerticalAngleFromZenith(
                    shotData.m_dZenithAngle);

                // Example: a vertical angle of 10° with SD 100 gives HD ≈ 98.48 and VD ≈ 17.36.
                shotData.m_dHorizontalDistance =
                    Math.Cos(dVerticalAngle) * shotData.m_dSlopeDistance;
                shotData.m_dVerticalDistance =
                    Math.Sin(dVerticalAngle) * shotData.m_dSlopeDistance;
                // Raw HD/VD keep the purely geometric values; only the corrected fields receive
                // the corrections below.
                shotData.m_dRawHorizontalDistance = shotData.m_dHorizontalDistance;
                shotData.m_dRawVerticalDistance = shotData.m_dVerticalDistance;
            }
            else
            {
                return;
            }

            // Manual instruments, or no connection at all, get the geometric reduction only: no
            // curvature, refraction or scale.
            if ((this.instrumentManager == null) ||
               (this.instrumentManager.ActiveConnection == null) ||
               (this.instrumentManager.ActiveConnection.IsManualInstrument()))
            {
                return;
            }

            // Curvature, MSL and grid scale are applied only to this instrument family; others
            // keep the geometric HD/VD.
            if (this.instrumentManager.ActiveConnection.IsBrimetoSSeriesInstrument())
            {
                if (AtmosphericCorrectionsArgs.ApplyCnRCorrection.BoolValue)
                {
                    // Both terms use the face-normalised zenith. Example: SD 1000 at zenith 90°
                    // gives dCurv = 1,000,000 × 6.73258E-008 ≈ 0.067 added to VD, and dOrtho = 0
                    // because cos 90° is 0.
                    double dCurv = shotData.m_dSlopeDistance *
                        Math.Sin(shotData.m_dZenithAngle) *
                        6.73258E-008 * shotData.m_dSlopeDistance *
                        Math.Sin(shotData.m_dZenithAngle);
                    double dOrtho = shotData.m_dSlopeDistance *
                        Math.Sin(shotData.m_dZenithAngle) *
                        1.45794099E-007 * shotData.m_dSlopeDistance *
                        Math.Cos(shotData.m_dZenithAngle);
                    shotData.m_dHorizontalDistance -= dOrtho;
                    shotData.m_dVerticalDistance += dCurv;
                }

                // The MSL and grid factors multiply HD only; VD carries just the curvature term.
                if (AtmosphericCorrectionsArgs.ApplyMSLCorrection.BoolValue)
                {
                    shotData.m_dHorizontalDistance *= GetMSLScaleFactor();
                }
                // Always applied for this family; GetScaleFactor returns 1 when no factor is set,
                // leaving HD unchanged.
                shotData.m_dHorizontalDistance *= GetScaleFactor();
                
            }


        }

        /// <summary>
        /// This method gets MSL scale factor.
        /// The return value is a scale factor to  convert
        /// plane distance distance to Mean Sea Level (MSL)
        /// distance that applies to the current surveyed line.
        /// If unable to convert, returns 1.0.
        /// </summary>
        /// <returns>double</returns>
        public double GetMSLScaleFactor()
        {

            // When uncalibrated the MSL setting decides; when calibrated the factor is computed
            // even with MSL correction switched off.
            if (!m_theShapeObjectDB.GetProjectionEngine().IsCalibrated())
            {
                if (!AtmosphericCorrectionsArgs.ApplyMSLCorrection.BoolValue)
                {
                    return 1.0;
                }
            }
            // A factor needs a valid station setup and valid heights at both the station and the
            // backsight; otherwise 1.0 is returned.
            if (!StationSetupValid)
            {
                return 1.0;
            }
            if (!CurrentStation.Location.IsVerticalValid())
            {
                return 1.0;
            }
            if (!CurrentStation.BacksightLocation.IsVerticalValid())
            {
                return 1.0;
            }

            // Set up some local variables

            double dStationZ = CurrentStation.Location.z;
            double dBackSightZ = CurrentStation.BacksightLocation.z;

            // With a calibrated projection, ellipsoidal heights replace the plane z values; note
            // the plane coordinates are passed y first, then x.
            if (m_theShapeObjectDB.GetProjectionEngine().IsCalibrated())
            {
                double dStationLat;
                double dStationLon;
                double dStationHt;

                double dBackSightLat;
                double dBackSightLon;
                double dBSHt;

                // Convert plane coordinates encoded in survey line STA and BS
                // back to WGS84 system to extract ellipsoidal height. The ellipsoidal
                // height is used to compute the plane survey elevation. This helps
                // avoid trouble with survey elevation being populated or not.

                m_theShapeObjectDB.GetProjectionEngine().PlaneToGeodeticCoordinate(
                        CurrentStation.Location.y,
                        CurrentStation.Location.x,
                        CurrentStation.Location.z,
                        out dStationLat, out dStationLon, out dStationHt);

                m_theShapeObjectDB.GetProjectionEngine().PlaneToGeodeticCoordinate(
                        CurrentStation.BacksightLocation.y,
                        CurrentStation.BacksightLocation.x,
                        CurrentStation.BacksightLocation.z,
                        out dBackSightLat, out dBackSightLon, out dBSHt);

                dStationZ = dStationHt;
                dBackSightZ = dBSHt;
            }


            double dEarthRadius = AtmosphericCorrectionsArgs.EarthRadius.DoubleValue;
            double dAvgElevation = 0.0;

            // Example: radius 6,371,000 and heights 400 and 600 give an average of 500 and a
            // factor 6371000 / 6371500 ≈ 0.99992. A negative average height gives a factor above
            // 1.
            dAvgElevation = (dStationZ + dBackSightZ) / 2.0;
            return dEarthRadius / (dEarthRadius + dAvgElevation);
        }

        public void SaveCurrentTsScaleFactorFromProjectionValue()
        {
            // Snapshot for ResetCurrentTsScaleFactorFromProjectionValue; a reset without a prior
            // save restores whatever savedTsScaleFactor already held.
            savedTsScaleFactor = currentTsScaleFactor;
        }

        public void ResetCurrentTsScaleFactorFromProjectionValue()
        {
            currentTsScaleFactor = savedTsScaleFactor;
        }


        /// <summary>
        /// Returns true only with a calibrated projection, a 3D location and an available station
        /// scale; uncalibrated leaves currentTsScaleFactor untouched.
        /// </summary>
        public bool GenerateTsScaleFactorFromProjection(NLLocation loc)
        {
            double scale = 0.0;
            double convergence = 0.0;
            double tsScaleFactor = NLConstants.NL_MISSING_DOUBLE;

            // Read in the projection engine and store the current TS scale factor.

            if (m_theShapeObjectDB.GetProjectionEngine().IsCalibrated())
            {
                if (!loc.Is3d())
                {
                    return false;
                }

                // As in GetMSLScaleFactor, y is passed before x.
                if (!m_theShapeObjectDB.GetProjectionEngine().GetScaleAndConvergence(
                    loc.y,
                    loc.x,
                    loc.z,
                    ref scale,
                    ref tsScaleFactor,
                    ref convergence))
                {
                    return false;
                }

                // Clearing the stored factor stops GetScaleFactor from using a value left over
                // from an earlier location.
                if (tsScaleFactor == NLConstants.NL_MISSING_DOUBLE)
                {
                    // Station scale is not available
                    currentTsScaleFactor = NLConstants.NL_MISSING_DOUBLE;
                    return false;
                }
                else
                {
                    // Making sure scale really changed

                    if (tsScaleFactor == currentTsScaleFactor)
                    {
                        return true;
                    }

                    currentTsScaleFactor = tsScaleFactor; // Store most current
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// This method gets scale factor.
        /// The return value is a scale factor to 
        /// convert plane distance to grid distance.
        /// If unable to convert, returns 1.0.
        /// </summary>
        /// <returns>double</returns>
        public double GetScaleFactor()
        {

            // Precedence: a user-entered factor wins, then the projection factor if calibrated and
            // available, else 1.
            if (AtmosphericCorrectionsArgs.ApplyScaleFactor.BoolValue)
            {
                return AtmosphericCorrectionsArgs.ScaleFactor.DoubleValue;
            }
            if (m_theShapeObjectDB.GetProjectionEngine().IsCalibrated() &&
                (currentTsScaleFactor != NLConstants.NL_MISSING_DOUBLE))
            {
                return currentTsScaleFactor;
            }
            return 1;
        }

        /// <summary>
        /// This method checks if point name is valid.
        /// The return value is True if point name is valid.
        /// </summary>
        /// <returns>bool</returns>
        public bool IsValidPointName(string ptname, bool allowStkPtNames)
        {
            return m_theShapeObjectDB.IsValidPointName(ptname, allowStkPtNames);
        }

        /// <summary>
        /// Returns a string indicating the validity of a point name or stakeout name.
        /// NULL string if the string and type are valid, else a message indicating
        /// the problem with the string.
        /// </summary>
        /// <returns>Brimeto.Notelib.NLSmartString</returns>
        public Brimeto.Notelib.NLSmartString InvalidNameMsg(Brimeto.Notelib.NLSmartString entity)
        {
            return m_theShapeObjectDB.InvalidNameMsg(entity);
        }
        
 
        /// <summary>
        /// Event occurs during device wakeup.
        /// Use this to reset all data in the position interface
        /// </summary>
        public void OnPowerEventResume()
        {
            if (instrumentManager.ActiveConnection != null)
            {
                // Only radio-network-capable instruments receive the power events.
                if (instrumentManager.ActiveConnection.IsInstrumentCapable(InstrumentCapabilities.RadioNetworkList))
                {
                    // Blocks the calling thread for five seconds before the instrument is told it
                    // is powered on.
                    Thread.Sleep(5000);
                    instrumentManager.ActiveConnection.OnPowerOnEvent(true);
                }
            }
        }

        /// <summary>
        /// Event occurs during device sleep
        /// </summary>
        public void OnPowerEventSuspend()
        {
            if (instrumentManager.ActiveConnection != null)
            {
                if (instrumentManager.ActiveConnection.IsInstrumentCapable(InstrumentCapabilities.RadioNetworkList))
                {
                    // In remote mode the instrument is not told to power off.
                    if (!IsInRemoteMode())
                    {
                        instrumentManager.ActiveConnection.OnPowerOffEvent();
                    }
                }
            }
        }

        /// <summary>
        /// Radio Network List
        /// </summary>
        /// <param name="networkList">Network List</param>
        /// <returns>True - Success, False - Failed.</returns>
        public bool GetRadioNetworkList(ref InstrumentAPIWrapper.RADIONETWORKLIST networkList)
        {
            if (instrumentManager.ActiveConnection != null)
            {
                return instrumentManager.ActiveConnection.GetRadioNetworkList(ref networkList);
            }
            return false;
        }

        /// <summary>
        /// Set the networklist
        /// </summary>
        /// <param name="networkList">Network List</param>
        /// <returns>True - Success, False - Failed.</returns>
        public bool SetRadioNetworkList(InstrumentAPIWrapper.RADIONETWORKLIST networkList)
        {
            if (instrumentManager.ActiveConnection != null)
            {
                return instrumentManager.ActiveConnection.SetRadioNetworkList(networkList);
            }
            return false;
        }

        /// <summary>
        /// Method to check whether the instrument is MC-OEM or not.
        /// </summary>
        /// <returns>True/False.</returns>
        public bool IsInstrumentMC_OEM()
        {
            if (instrumentManager.ActiveConnection != null)
            {
                // This mask adds OEM to SSeries and MachineControl, whereas IsInstrumentMC adds
                // PinPointSTS instead.
                return (instrumentManager.ActiveConnection.IsInstrumentCapable(InstrumentCapabilities.OEM | InstrumentCapabilities.SSeries |InstrumentCapabilities.MachineControl));
            }
            return false;
        }

        /// <summary>
        /// Method to check whether the instrument is MC or not.
        /// </summary>
        /// <returns>True/False.</returns>
        public bool IsInstrumentMC()
        {
            if (instrumentManager.ActiveConnection != null)
            {

                return (instrumentManager.ActiveConnection.IsInstrumentCapable(InstrumentCapabilities.SSeries | InstrumentCapabilities.MachineControl | InstrumentCapabilities.PinPointSTS));
            }
            return false;
        }
    }
}
