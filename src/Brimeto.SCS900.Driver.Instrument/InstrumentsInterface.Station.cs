/*
 * Keeps the station setup and turns shots into coordinates. The setup state is the current
 * StationRecord, the station and backsight names, the backsight circle, the instrument and target
 * heights, the DR offset and the prism selection. CreateFakeShot and CreateShotDataFromSD build
 * TSShotData, optionally passing it through AdjustShotData, and CalculateNextPtFromShot traverses
 * from a source point, using BacksightAzimuth and BacksightCircle when the setup is valid. For
 * vertical setups the coordinate helpers move points into a backsight-relative frame with swapped
 * axes and a negated height before traversing, then convert back. SetHAToBacksight sets the
 * station, derives BacksightCircle and raises CurrentStationChanged, and InvalidateStationSetup
 * clears the station, the names and the setup helper.
 */
using System;

using Brimeto.Notelib;
using Brimeto.SCS900;
using Brimeto.SCS900.Driver.Instrument;
using Brimeto.SCS900.Framework.Converter;
using Brimeto.SCS900.Framework.Position;
using Brimeto.SCS900.Resources;
using Brimeto.SCS900.Framework.Utilities;

namespace Brimeto.SCS900.Driver.Instrument
{
	public partial class InstrumentsInterface : IPositionInterface, IComponentObject
	{
        /// <summary>
        /// Sets the station information as well as backsight information
        /// </summary>
        /// <param name="stationLoc"></param>
        /// <param name="backsightLoc"></param>
        public void SetStationAndBacksight(NLLocation stationLoc, NLLocation backsightLoc, string stationName, string backsightName)
        {
            // Create a new station setup and set the current station
            instrumentPointName = stationName;
            this.backsightName = backsightName;
            // Replaces CurrentStation with a new record; CurrentStationChanged is not raised here.
            CurrentStation = new StationRecord(stationLoc, backsightLoc);
        }

        /// <summary>
        /// Sets the station to a known location, but does not set backsight information.  This can be used for setting the station up based on adjusting an exact spot
        /// </summary>
        /// <param name="stationLoc"></param>
        public void SetStationLocation(NLLocation stationLoc, string stationName)
        {
            // Create a new station setup and set the current station
            instrumentPointName = stationName;
            // The new record gets a null backsight location, and as with SetStationAndBacksight no
            // change event is raised.
            CurrentStation = new StationRecord(stationLoc, null);
        }

        /// <summary>
        /// gets and sets the currently used station information
        /// </summary>
        public StationRecord CurrentStation
        {
            get { return currentStation; }
            set { currentStation = value; }
        }

        public double BacksightCircle
        {
            get { return backsightCircle; }
            private set { backsightCircle = value; }
        }

        public void SetBacksightCircle(double dBsCircle)
        {
            BacksightCircle = dBsCircle;
        }

        public double BacksightAzimuth
        {
            get
            {
                // Both points are first converted to the station frame, which changes nothing
                // unless the station is a vertical setup; an incomplete setup returns the missing
                // marker.
                if (StationSetupValid)
                {
                    NLLocation stationLoc = CoordLocToStationLoc(CurrentStation.Location);
                    NLLocation backsightLoc = CoordLocToStationLoc(CurrentStation.BacksightLocation);
                    double azimuth = stationLoc.Azimuth(backsightLoc);
                    azimuth = Formatters.Instance.AdjustForGridDirection(azimuth);

                    return azimuth;
                }
                return NLConstants.NL_MISSING_DOUBLE;
            }
        }

        public void InvalidateStationSetup()
        {
            // The station, names and setup helper are cleared together, so nothing from the old
            // setup remains.
            if (CurrentStation != null)
            {
                // Clear state information.
                CurrentStation.Invalidate();
                CurrentStation = null;
            }

            instrumentPointName = string.Empty;
            backsightName = string.Empty;

            if (m_setupHelper != null)
            {
                m_setupHelper.ResetAll();
                m_setupHelper = null;
            }
        }

        public bool StationSetupValid
        {
            get
            {
                // Valid only when a station exists and both its location and its backsight
                // location are valid.
                if (CurrentStation != null && CurrentStation.Location.IsValid())
                    return CurrentStation.BacksightLocation.IsValid();

                return false;
            }
        }

        public NLLocation GetCurrentStationLocation()
        {
            if (!StationSetupValid)
                return null;

            return CurrentStation.Location;
        }
        
        #region Pascal Conversion
        public event NewHRDelegate NewHR
        {
            // The Synchronized accessors lock on this instance while the handler list changes.
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            add
            {
                hrHandler += value;
            }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            remove
            {
                hrHandler -= value;
            }
        }

        public void OnNewHR(double hr)
        {
            if (hrHandler != null)
                hrHandler(this, new DoubleValueEventArg(hr));
        }

        public double HR
        {
            set 
            {
                // Only an actual change raises NewHR, so setting the same value again is silent.
                // The comparison uses the stored height, not the prism-adjusted value that the
                // getter returns.
                if (targetHeight != value)
                {
                    targetHeight = value;
                    OnNewHR(targetHeight);
                }
            }

            get 
            {                
                // Only PaddlePrism changes the value read back: a stored 2.0 reads as 1.746, and
                // every other type returns the stored height.
                switch (prismType)
                {
                    case PrismTypes.PaddlePrism:
                        return targetHeight - 0.254;
                    case PrismTypes.FourInch360MiniPrism:
                        return targetHeight;
                    case PrismTypes.ReflectorLow_FourInch:
                    {
                        return targetHeight;
                    }

                    default:
                        return targetHeight;
                }
            }
        }

        public double InstrumentHeight
        {
            set { hiValue = value; }
            get { return hiValue; }
        }

        /// <summary>
        /// Read by AdjustShotData in DR mode and passed to the setup helper by AddShot; it is set
        /// through SetTsDrOffset.
        /// </summary>
        public double TSDROFFSET
        {
            get { return drOffset; }
        }

        /// <summary>
        /// Set the DR offset
        /// </summary>
        /// <param name="dOffset"></param>
        public void SetTsDrOffset(double dOffset)
        {
            drOffset = dOffset;
        }

        /// <summary>
        /// Set prism type
        /// </summary>
        /// <param name="prism"></param>
        public void SetCurrentPrismType(PrismTypes prism)
        {
            prismType = prism;
        }
        public PrismTypes GetCurrentPrismType()
        {
            return prismType;
        }
        public PrismModes GetCurrentPrismMode()
        {
            return prismMode;
        }
        public void SetCurrentPrismMode(PrismModes mode)
        {
            prismMode = mode;
        }

        public int GetCurrentTargetId()
        {
            return m_iTargetId;
        }

        public TSShotData CreateFakeShot(double dNewHA, double dNewZA, double dNewHD, DateTime shotTime, bool bAdjustData)
        {
            //adjust HD
            double dNewZAReal = dNewZA;
            // A face-two zenith is mirrored into face one for the distance calculation only; the
            // original dNewZA is still stored in the shot.
            if (dNewZA > (Math.PI))
                dNewZAReal = NLMath.Mod2PI(2.0 * Math.PI - dNewZA);

            double dNewVA = NLMath.VerticalAngleFromZenith(dNewZAReal);
            double dNewVD = Math.Cos(dNewVA);
            double dHD = 0.0;
            // The slope is the horizontal distance divided by the cosine of the vertical angle, so
            // 40 with a cosine of 0.8 gives 50; a near-zero cosine leaves the slope at 0.
            if (!NLMath.IsZeroDistance(dNewVD))
                dHD = dNewHD / dNewVD;

            return CreateShotDataFromSD(dNewHA, dNewZA, dHD, shotTime, bAdjustData);
        }
        
        public TSShotData CreateShotDataFromSD(double dHA, double dVA, double dSD, DateTime shotTime, bool bAdjustData)
        {
            TSShotData newShot = new TSShotData();
            // The DR flag is sampled from the live connection when the shot is created.
            newShot.m_bIsInDRMode = this.IsInDRMode;
            newShot.m_bValidData = true;
            newShot.m_shotTimeInUTC = shotTime;
            newShot.m_dRawAngleRight = dHA;
            newShot.m_dRawZenithAngle = dVA;
            newShot.m_dRawSlopeDistance = dSD;
            // Adjustment runs before ComputeHdVd, so the derived values come from the corrected
            // slope and zenith.
            if (bAdjustData)
                this.AdjustShotData(ref newShot);
            this.ComputeHdVd(ref newShot);
            return newShot;
        }

        #region Point Computation
        public bool GetLocationFromShotData(NLLocation StationLocation, TSShotData shotData, out NLLocation shotLoc)
        {
            // A null shot gives an invalid location and false; otherwise the validity of the
            // computed location decides the result.
            if (shotData == null)
            {
                shotLoc = NLLocation.GetInvalidLoc();
                return false;
            }

            shotLoc = CalculateNextPtFromShot(StationLocation, shotData);

            return (shotLoc.IsValid());
        }

        public NLLocation CalculateNextPtFromShot(NLLocation srcPt, TSShotData shotData)
        {
            // The shorter overloads pass the missing marker for HR and then HI, and the full
            // overload replaces those markers with defaults.
            return CalculateNextPtFromShot(srcPt, shotData, NLConstants.NL_MISSING_DOUBLE);
        }

        public NLLocation CalculateNextPtFromShot(NLLocation srcPt, TSShotData shotData, double dHR)
        {
            return CalculateNextPtFromShot(srcPt, shotData, dHR, NLConstants.NL_MISSING_DOUBLE);
        }

        public NLLocation CalculateNextPtFromShot(NLLocation srcPt, TSShotData shotData, double dHR, double dHI)
        {
            // figure the circle/bearing for the next shot.
            double dHA;

            if (srcPt == null)
                return NLLocation.GetInvalidLoc();

            double dHD = shotData.m_dHorizontalDistance;
            double dVD = NLConstants.NL_MISSING_DOUBLE;
            // dVD still holds the missing marker at this point, so this rejects a shot whose
            // horizontal distance is missing.
            if (dHD == dVD)
                return NLLocation.GetInvalidLoc();

            dHD = shotData.m_dHorizontalDistance;
            // With a valid setup the bearing is BacksightAzimuth + BacksightCircle − angle right,
            // mod 2π; for example, 1.0 + 0.5 − 0.3 = 1.2. After SetHAToBacksight the first two
            // terms add up to π/2, which matches the π/2 − angle right used without a setup.
            if (StationSetupValid)
                dHA = NLMath.Mod2PI(this.BacksightAzimuth + this.BacksightCircle - shotData.m_dAngleRight);
            else
                dHA = (NLMath.Mod2PI((Math.PI / 2.0) - shotData.m_dAngleRight));

            dHA = Formatters.Instance.AdjustForGridDirection(dHA);

            // without a valid setup and without a target height only a 2D point can be computed
            if (!StationSetupValid && dHR == NLConstants.NL_MISSING_DOUBLE)
                return srcPt.Traverse2D(dHA, dHD);

            // Missing heights default to HR and InstrumentHeight when the setup is valid, and to 0
            // otherwise.
            if (dHR == NLConstants.NL_MISSING_DOUBLE)
                dHR = StationSetupValid ? HR : 0.0;

            if (dHI == NLConstants.NL_MISSING_DOUBLE)
                dHI = StationSetupValid ? InstrumentHeight : 0.0;

            // For example, a vertical distance of 1.2 with HI 1.5 and HR 2.0 gives 0.7.
            dVD = shotData.m_dVerticalDistance + dHI - dHR;

            // For a vertical setup the traverse starts from the converted station location rather
            // than from srcPt, and the result is converted back to coordinates.
            if (StationSetupValid && CurrentStation.IsVertSetup)
                srcPt = this.CoordLocToStationLoc(CurrentStation.Location);

            NLLocation retPt = srcPt.Traverse3D(dHA, dHD, dVD);
            if (StationSetupValid && CurrentStation.IsVertSetup)
                return this.StationLocToCoordLoc(retPt);

            return retPt;
        }

        #endregion

        #region Coordinate Utilities
        public NLLocation CoordLocToStationLoc(NLLocation coordLoc)
        {
            // Requires a non-null CurrentStation, because its IsVertSetup and BacksightLocation
            // are read.
            return CoordLocToStationLoc(CurrentStation, coordLoc);
        }

        public NLLocation CoordLocToStationLoc(StationRecord station, NLLocation coordLoc)
        {
            return CoordLocToStationLoc(station.IsVertSetup, station.BacksightLocation, coordLoc);
        }

        public static NLLocation CoordLocToStationLoc(bool isVertSetup, NLLocation backsightLoc, NLLocation coordLoc)
        {			
			// Non-vertical setups use coordinates unchanged.
			if (!isVertSetup)
				return coordLoc;

			// Each axis is made relative to the backsight unless either value is missing, in which
			// case the coordinate value passes through unchanged.
			double x = (coordLoc.x == NLConstants.NL_MISSING_DOUBLE || backsightLoc.x == NLConstants.NL_MISSING_DOUBLE) ? coordLoc.x : coordLoc.x - backsightLoc.x;
			double y = (coordLoc.y == NLConstants.NL_MISSING_DOUBLE || backsightLoc.y == NLConstants.NL_MISSING_DOUBLE) ? coordLoc.y : coordLoc.y - backsightLoc.y;
			double z = (coordLoc.z == NLConstants.NL_MISSING_DOUBLE || backsightLoc.z == NLConstants.NL_MISSING_DOUBLE) ? coordLoc.z : coordLoc.z - backsightLoc.z;
			
			// Vertical distance must be flipped.
			if (z != NLConstants.NL_MISSING_DOUBLE)
				z = -z;
			
			// The output order is (x, −z, y); for example, coordinate (110, 205, 12) with
			// backsight (100, 200, 10) gives (10, −2, 5).
			return new NLLocation(x, z, y); 
        }

        public NLLocation StationLocToCoordLoc(NLLocation stationLoc)
        {
            return StationLocToCoordLoc(CurrentStation, stationLoc);
        }

        public NLLocation StationLocToCoordLoc(StationRecord station, NLLocation stationLoc)
        {
            return StationLocToCoordLoc(station.IsVertSetup, station.BacksightLocation, stationLoc);
        }

        public static NLLocation StationLocToCoordLoc(bool isVertSetup, NLLocation backsightLoc, NLLocation stationLoc)
        {
            //convert from station north/sea level to the universal symmetric
            double n;
            double e;
            double h;

            if (!(isVertSetup))
                return stationLoc;

            // Reverses CoordLocToStationLoc: x stays east, z becomes north and y is negated into
            // height, then the backsight is added back, so (10, −2, 5) returns to (110, 205, 12).
            e = stationLoc.x;
            n = stationLoc.z;
            h = stationLoc.y;
            if (h != NLConstants.NL_MISSING_DOUBLE)
                h = -h;
            
            e = ( e == NLConstants.NL_MISSING_DOUBLE || backsightLoc.x == NLConstants.NL_MISSING_DOUBLE ) ? e : e + backsightLoc.x;
            n = ( n == NLConstants.NL_MISSING_DOUBLE || backsightLoc.y == NLConstants.NL_MISSING_DOUBLE ) ? n : n + backsightLoc.y;
            h = ( h == NLConstants.NL_MISSING_DOUBLE || backsightLoc.z == NLConstants.NL_MISSING_DOUBLE ) ? h : h + backsightLoc.z; 
               
            return new NLLocation(e, n, h);
        }
        #endregion
        public event EventHandler CurrentStationChanged
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            add
            {
                currentStationChangedHandlers += value;
            }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            remove
            {
                currentStationChangedHandlers -= value;
            }
        }

        private void OnCurrentStationChanged()
        {
            if (currentStationChangedHandlers != null) currentStationChangedHandlers(this, new EventArgs());
        }

        #region Backsight Support

        public bool SetHAToBacksight(StationRecord newStation, double dBacksightHAReading, bool bSetInstrumentCircle)
        {
            // BacksightCircle is reset to 0 first, so a failure because no instrument is connected
            // leaves it at 0 while CurrentStation stays unchanged.
            this.BacksightCircle = 0.0;
            // If the instrument is not connected, fail.
            if (!ConnectedToInstrument)
                return false;

            // Backsight reading, as known by the MRF/SDR
            this.backsightHAReading = dBacksightHAReading;

            // CurrentStation must be assigned before the next step, because BacksightAzimuth reads
            // it. BacksightCircle = π/2 − BacksightAzimuth, so an azimuth of π/4 gives π/4.
            CurrentStation = newStation;

            // Calculate current backsight
            this.BacksightCircle = Math.PI / 2.0 - this.BacksightAzimuth;

            // Listeners are notified before the instrument circle is set, so they see the new
            // station even if SetCircle fails and false is returned.
            OnCurrentStationChanged();

            if (bSetInstrumentCircle)
            {
                if (!instrumentManager.ActiveConnection.SetCircle(this.BacksightCircle, dBacksightHAReading))
                {
                    return false;
                }
            }

            return true;
        }
        #endregion

        public double ComputeHAToDesign(NLLocation designLoc)
        {
            // Returns the missing marker without a valid setup; otherwise it delegates with the
            // current station, circle and azimuth.
            if (!StationSetupValid)
                return NLConstants.NL_MISSING_DOUBLE;

            return ComputeHAToDesign(CurrentStation, designLoc, BacksightCircle, BacksightAzimuth);
        }

        #endregion
	}
}
