/*
 * Converts design coordinates into instrument angles and distances for the current station setup,
 * and passes turning, search, levelling, manual-instrument and scratchpad requests on to the
 * active instrument connection. The ComputeHA, ComputeVA and ComputeHD methods move both the
 * station and the target into station coordinates through CoordLocToStationLoc, then work out an
 * azimuth, zenith angle or Inverse result. For vertical setups they first give the target the
 * backsight's elevation. TurnToLocation chains these computations with a height correction and
 * then calls TurnTo. Emulator clicks and manual shots become PositionData that is raised through
 * OnNewPositionData and the HA/VA/SD events, then stored as the connection's last shot. Most
 * forwarding methods expect ActiveConnection to be set before they are called.
 */
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Brimeto.Notelib;
using Brimeto.SCS900.Framework;
using Brimeto.SCS900.Framework.Converter;
using Brimeto.SCS900.Framework.Position;
using Brimeto.SCS900.Framework.Utilities;
using Brimeto.SCS900.Framework.Workflow;
using Brimeto.SCS900.Framework.WorkflowArgs;
using Brimeto.SCS900.Resources;

namespace Brimeto.SCS900.Driver.Instrument
{
    public partial class InstrumentsInterface : IPositionInterface, IComponentObject
    {
        /// <summary>
        /// Derives the backsight azimuth as the azimuth from the station to its backsight, with
        /// both points in station coordinates, and passes it to the full overload.
        /// </summary>
        public double ComputeHAToDesign(StationRecord station, NLLocation designLoc, double circle)
        {
            return ComputeHAToDesign(station, designLoc, circle, CoordLocToStationLoc(station.Location).Azimuth(CoordLocToStationLoc(station.BacksightLocation)));
        }

        /// <summary>
        /// The horizontal angle is backSightAz - az + circle, wrapped into a single turn. For
        /// example, a backsight azimuth of 1.0 rad, a design azimuth of 0.4 rad and a circle
        /// reading of 0.2 rad give 0.8 rad. A missing azimuth gives a missing result.
        /// </summary>
        public double ComputeHAToDesign(StationRecord station, NLLocation designLoc, double circle, double backSightAz)
        {
            // In a vertical setup only the plan position of the design point is kept, and the
            // backsight's elevation is used in place of its own.
            if (station.IsVertSetup)
            {
                designLoc = new NLLocation(designLoc.x, designLoc.y, station.BacksightLocation.z);
            }
            NLLocation stationLoc = CoordLocToStationLoc(station.Location);

            double az = stationLoc.Azimuth(CoordLocToStationLoc(designLoc));

            // The missing-value test below is made on the grid-adjusted azimuth, not on the raw
            // one.
            az = Formatters.Instance.AdjustForGridDirection(az);

            if (az == NLConstants.NL_MISSING_DOUBLE)
            {
                return NLConstants.NL_MISSING_DOUBLE;
            }
            return NLMath.Mod2PI(backSightAz - az + circle);
        }

        /// <summary>
        /// Returns the missing value when no valid station setup exists. Otherwise it uses the
        /// current station and backsight circle.
        /// </summary>
        public double ComputeVAToDesign(NLLocation designLoc)
        {
            object result;
            if (!StationSetupValid)
            {
                result = NLConstants.NL_MISSING_DOUBLE;
            }
            else
            {
                result = ComputeVAToDesign(CurrentStation, designLoc, BacksightCircle);
            }
            return (double)result;
        }

        /// <summary>
        /// The same vertical-setup flattening as the HA computation is applied, so every Compute
        /// method treats the target in the same way.
        /// </summary>
        public double ComputeVAToDesign(StationRecord station, NLLocation designLoc, double circle)
        {
            if (station.IsVertSetup)
            {
                designLoc = new NLLocation(designLoc.x, designLoc.y, station.BacksightLocation.z);
            }
            NLLocation stationLoc = CoordLocToStationLoc(station.Location);
            double result;
            // VerticalAngle reports through its return value whether an angle could be formed.
            // Only a successful result is turned into a zenith angle; any other case gives the
            // missing value.
            if (stationLoc.VerticalAngle(CoordLocToStationLoc(designLoc), out result))
            {
                return NLMath.ZenithFromVerticalAngle(result);
            }
            return NLConstants.NL_MISSING_DOUBLE;
        }

        /// <summary>
        /// Gives the missing value without a valid station setup. Otherwise it delegates using the
        /// current station and backsight circle.
        /// </summary>
        public double ComputeHDToDesign(NLLocation designLoc)
        {
            object result;
            if (!StationSetupValid)
            {
                result = NLConstants.NL_MISSING_DOUBLE;
            }
            else
            {
                result = ComputeHDToDesign(CurrentStation, designLoc, BacksightCircle);
            }
            return (double)result;
        }

        /// <summary>
        /// The result is the Inverse between station and target, both moved into station
        /// coordinates. The circle argument does not enter the calculation.
        /// </summary>
        public double ComputeHDToDesign(StationRecord station, NLLocation designLoc, double circle)
        {
            if (station.IsVertSetup)
            {
                designLoc = new NLLocation(designLoc.x, designLoc.y, station.BacksightLocation.z);
            }
            NLLocation stationLoc = CoordLocToStationLoc(station.Location);
            return stationLoc.Inverse(CoordLocToStationLoc(designLoc));
        }

        public bool TurnTo(double HA, double VA, bool SlowTurn)
        {
            return instrumentManager.ActiveConnection.TurnTo(HA, VA, SlowTurn, false);
        }

        /// <summary>
        /// Returns false, without turning, when there is no connection or no current station.
        /// </summary>
        public bool TurnToLocation(NLLocation loc)
        {
            InstrumentConnection activeConnection = instrumentManager.ActiveConnection;
            if (activeConnection == null)
            {
                return false;
            }
            StationRecord currentStation = CurrentStation;
            if (currentStation == null)
            {
                return false;
            }
            _ = currentStation.Location;
            NLLocation target = loc;
            double hI = InstrumentHeight;
            double hR = HR;
            // Any target that carries an elevation has its z shifted by target height minus
            // instrument height. This lets the angle from the station point follow the line
            // between instrument and target. For example, z = 100, HR = 2 and instrument height
            // 1.5 give 100.5.
            if (target.Is1d() || target.Is3d())
            {
                target = new NLLocation(target.x, target.y, target.z + hR - hI);
            }
            double dHA = ComputeHAToDesign(target);
            double dVA = ComputeVAToDesign(target);
            // A 1d target gets no horizontal angle. A target that is neither 1d nor 3d gets no
            // vertical angle. Any missing component is passed to TurnTo as it is.
            if ((!target.Is1d()))
            {
                if (!target.Is3d())
                {
                    dVA = NLConstants.NL_MISSING_DOUBLE;
                }
            }
            else
            {
                dHA = NLConstants.NL_MISSING_DOUBLE;
            }
            // Turning is refused only when neither angle could be computed.
            if (dHA == NLConstants.NL_MISSING_DOUBLE && dVA == NLConstants.NL_MISSING_DOUBLE)
            {
                return false;
            }
            return TurnTo(dHA, dVA, false);
        }

        /// <summary>
        /// In the Remote view the horizontal speed is negated, which reverses the horizontal
        /// direction. A null command from the connection is passed back as a null operation rather
        /// than a wrapped one.
        /// </summary>
        public InstrumentOperation JoystickTurnAsync(int horzSpeed, int vertSpeed, int acceleration)
        {
            if (TheInstruments.InstView == InstrumentView.Remote)
            {
                horzSpeed = -horzSpeed;
            }
            InstrumentCommand instrumentCommand = instrumentManager.ActiveConnection.JoystickTurnAsync(horzSpeed, vertSpeed, acceleration);
            if ((instrumentCommand == null))
            {
                return null;
            }
            return new InstrumentOperation(instrumentCommand);
        }

        /// <summary>
        /// Wraps the connection's levelling command, or returns null when the connection gives no
        /// command.
        /// </summary>
        public InstrumentOperation StartLevellingData()
        {
            InstrumentCommand instrumentCommand = instrumentManager.ActiveConnection.StartLevelingData();
            if ((instrumentCommand == null))
            {
                return null;
            }
            return new InstrumentOperation(instrumentCommand);
        }

        /// <summary>
        /// Starts a target search over the given horizontal and vertical ranges. A null command
        /// from the connection gives a null operation.
        /// </summary>
        public InstrumentOperation SearchAsync(double dHorizontalRange, double dVerticalRange, bool bAutoLockMode, uint dwTimeout)
        {
            InstrumentCommand instrumentCommand = instrumentManager.ActiveConnection.SearchAsync(dHorizontalRange, dVerticalRange, bAutoLockMode, dwTimeout);
            if ((instrumentCommand == null))
            {
                return null;
            }
            return new InstrumentOperation(instrumentCommand);
        }

        /// <summary>
        /// Reports false when there is no active connection. Otherwise the connection decides
        /// whether the instrument is manual.
        /// </summary>
        public bool IsManualConnection()
        {
            int hasConnection;
            if (instrumentManager.ActiveConnection == null)
            {
                hasConnection = 0;
            }
            else
            {
                hasConnection = 1;
            }
            bool isManual;
            if (hasConnection == 0)
            {
                isManual = false;
            }
            else
            {
                isManual = instrumentManager.ActiveConnection.IsManualInstrument();
            }
            return isManual;
        }

        public bool SetManualRawAngles(double ha, double va)
        {
            return instrumentManager.ActiveConnection.SetManualRawAngles(ha, va);
        }

        public bool SetManualLastShot(double ha, double va, double sd)
        {
            return instrumentManager.ActiveConnection.SetManualLastShot(ha, va, sd);
        }

        public bool SetManualLevelData(double trunnion, double sighting)
        {
            return instrumentManager.ActiveConnection.SetManualLevelData(trunnion, sighting);
        }

        public bool SetManualBatteryPercentage(uint batteryId, uint batteryLevel)
        {
            return instrumentManager.ActiveConnection.SetManualBatteryPercentage(batteryId, batteryLevel);
        }

        /// <summary>
        /// The same expression serves both directions, BacksightAzimuth + BacksightCircle minus the
        /// input, so each conversion undoes the other. With a sum of 1.5 rad, an HA of 0.5 gives an
        /// azimuth of 1.0, and 1.0 converts back to 0.5.
        /// </summary>
        public double ConvertHAToAzimuth(double dHA)
        {
            if (dHA == NLConstants.NL_MISSING_DOUBLE)
            {
                return NLConstants.NL_MISSING_DOUBLE;
            }
            return NLMath.Mod2PI(BacksightAzimuth + BacksightCircle - dHA);
        }

        public double ConvertAzimuthToHA(double dAzimuth)
        {
            if (dAzimuth == NLConstants.NL_MISSING_DOUBLE)
            {
                return NLConstants.NL_MISSING_DOUBLE;
            }
            return NLMath.Mod2PI(BacksightAzimuth + BacksightCircle - dAzimuth);
        }

        /// <summary>
        /// Unlike the Compute methods, this uses the station location directly, without
        /// CoordLocToStationLoc. It also removes the grid-direction adjustment before turning the
        /// azimuth into an HA. It returns true as long as HA and VA exist, even when the slope
        /// distance is missing.
        /// </summary>
        public bool ConvertXYZToHAVASD(NLLocation loc, out double dHA, out double dVA, out double dSD)
        {
            StationRecord currentStation = CurrentStation;
            if (currentStation == null)
            {
                // With no station, all three outputs are set to missing so that callers never read
                // unassigned values.
                dHA = dVA = (dSD = NLConstants.NL_MISSING_DOUBLE);
                return false;
            }
            NLLocation stationLoc = CurrentStation.Location;
            stationLoc.Inverse(loc, out double azimuth);
            azimuth = Formatters.Instance.UnadjustForGridDirection(azimuth);
            dHA = ConvertAzimuthToHA(azimuth);
            if (stationLoc.VerticalAngle(loc, out var dvertAngle))
            {
                dVA = NLMath.ZenithFromVerticalAngle(dvertAngle);
            }
            else
            {
                dVA = NLConstants.NL_MISSING_DOUBLE;
            }
            if (!stationLoc.SlopeDistance(loc, out dSD))
            {
                dSD = NLConstants.NL_MISSING_DOUBLE;
            }
            if (dHA == NLConstants.NL_MISSING_DOUBLE || dVA == NLConstants.NL_MISSING_DOUBLE)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Acts only when connected to the emulator. The clicked point is published first, with
        /// empty shot data. Angles are stored, raised and sent as the last shot only if the point
        /// could be converted to HA, VA and SD.
        /// </summary>
        public void UpdateMouseClickedPosition(NLLocation loc)
        {
            if (TheInstruments.ConnectedToEmulator)
            {
                TsDeviceData tsdd = new TsDeviceData(new TSShotData());
                PositionData position = new PositionData(tsdd, loc);
                OnNewPositionData(position, position, loc);
                if (ConvertXYZToHAVASD(loc, out var dHA, out var dVA, out var dSD))
                {
                    lastHorizontalAngle = dHA;
                    lastVerticalAngle = dVA;
                    OnNewHA(dHA);
                    OnNewVA(dVA);
                    OnNewSD(dSD);
                    instrumentManager.ActiveConnection.SetLastShot(dHA, dVA, dSD);
                }
            }
        }

        /// <summary>
        /// Republishes the stored last shot, but only when both its location and its shot data
        /// exist.
        /// </summary>
        public void SendLastPosition()
        {
            if (LastShotLocation != null && LastNewShotData != null)
            {
                PositionData position = new PositionData(LastNewShotData, lastShotLocation);
                OnNewPositionData(position, position, LastShotLocation);
            }
        }

        /// <summary>
        /// The order matters: the shot is adjusted, then its horizontal and vertical distances are
        /// derived, and only then is it resolved to a station location. Nothing is raised or stored
        /// when no location results.
        /// </summary>
        public void UpdateManualShot(TSShotData manualShot)
        {
            AdjustShotData(ref manualShot);
            NLLocation loc = new NLLocation();
            ComputeHdVd(ref manualShot);
            if (ShotToStationLocation(manualShot, out loc))
            {
                TsDeviceData tsDeviceData = new TsDeviceData(manualShot);
                PositionData positionData = new PositionData(tsDeviceData, loc);
                OnNewPositionData(positionData, positionData, loc);
                OnNewHA(manualShot.m_dAngleRight);
                OnNewVA(manualShot.m_dZenithAngle);
                OnNewSD(manualShot.m_dSlopeDistance);
                instrumentManager.ActiveConnection.SetLastShot(manualShot.m_dAngleRight, manualShot.m_dZenithAngle, manualShot.m_dSlopeDistance);
            }
        }

        public bool GetScratchpadData(ref InstrumentAPIWrapper.SCRATCHPADDATA data)
        {
            return instrumentManager.GetScratchpadData(ref data);
        }

        public bool SendScratchpadData(ref InstrumentAPIWrapper.SCRATCHPADDATA data)
        {
            return instrumentManager.SendScratchpadData(ref data);
        }

        /// <summary>
        /// Maps each prism type to its display name. CustomTarget uses the user-entered custom
        /// name. Any type not listed falls back to its enum name as fixed text, and None gives
        /// empty text.
        /// </summary>
        public NLSmartString GetPrismName(PrismTypes prism)
        {
            return prism switch
            {
                PrismTypes.RMT602 => SCS900Strings.TargetType_RMT602,
                PrismTypes.RMT604_606 => SCS900Strings.TargetType_RMT604_606,
                PrismTypes.RMTSMC => SCS900Strings.TargetType_RMT_SMC,
                PrismTypes.RMTSLR => SCS900Strings.TargetType_RMT_SLR,
                PrismTypes.NormalPrism => SCS900Strings.TargetType_NormalPrism,
                PrismTypes.Custom => SCS900Strings.TargetType_Custom,
                PrismTypes.AD360 => SCS900Strings.TargetType_AD360,
                PrismTypes.Brimeto360 => SCS900Strings.TargetType_Brimeto360,
                PrismTypes.Brimeto360WithID => SCS900Strings.TargetType_Brimeto360WithId,
                PrismTypes.Acrylic => SCS900Strings.TargetType_Acrylic,
                PrismTypes.ServoPrism => SCS900Strings.TargetType_ServoPrism,
                PrismTypes.Lighthouse => SCS900Strings.TargetType_Lighthouse,
                PrismTypes.MT900 => SCS900Strings.TargetType_MT900,
                PrismTypes.AMPrism => SCS900Strings.TargetType_AMPrism,
                PrismTypes.AMTarget => SCS900Strings.TargetType_AMTarget,
                PrismTypes.BacksightPrism => SCS900Strings.TargetType_BacksightPrism,
                PrismTypes.CustomTarget => ChangeTargetArgs.CustomTargetName.Value,
                PrismTypes.MastMeasureupTool => SCS900Strings.TargetType_MastMeasureupTool,
                PrismTypes.MeasureupTool => SCS900Strings.TargetType_MeasureupTool,
                PrismTypes.Leica360 => SCS900Strings.TargetType_Leica360,
                PrismTypes.LeicaCircular => SCS900Strings.TargetType_LeicaCircular,
                PrismTypes.LeicaHDS => SCS900Strings.TargetType_LeicaHDS,
                PrismTypes.LeicaMiniZero => SCS900Strings.TargetType_LeicaMiniZero,
                PrismTypes.LeicaMini360 => SCS900Strings.TargetType_LeicaMini360,
                PrismTypes.LeicaMini => SCS900Strings.TargetType_LeicaMini,
                PrismTypes.LeicaReflTape => SCS900Strings.TargetType_LeicaReflTape,
                _ => NLSmartString.FromFixedText(prism == PrismTypes.None ? "" : prism.ToString()),
            };
        }

        /// <summary>
        /// Returns 0 whenever the connection reports that its DR state is on. If the DR state
        /// cannot be read, the method carries on to the prism-type check.
        /// </summary>
        public double GetCustomPrismConstant(PrismTypes ePrism, string sCustomName)
        {
            bool drOn = false;
            if (instrumentManager.ActiveConnection != null)
            {
                if (instrumentManager.ActiveConnection.GetDRState(out drOn) && drOn)
                {
                    return 0.0;
                }
            }
            // Only CustomTarget yields a constant. Its stored value is divided by 1000, so 30
            // becomes 0.03. Every other prism type gives 0.
            switch (ePrism)
            {
                case PrismTypes.CustomTarget:
                    return ChangeTargetArgs.GetCustomTargetConstant(sCustomName) / 1000.0;
                default:
                    return 0.0;
            }
        }
    }
}
