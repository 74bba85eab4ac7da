using System;
using System.Collections.Generic;
using System.Linq;
using Brimeto.Notelib;
using Brimeto.SCS900.Framework.Position;

namespace Brimeto.SCS900.Driver.Instrument
{
    /// <summary>
    /// ResectionHelper class
    /// This class provides needed functions to do the resection computation.
    /// 
    /// Resection is a method to compute the location and elevtaion of 
    /// a point of an unknown location. This point is comuted on basis of 
    /// the knowledge of some well known points.
    /// 
    /// </summary>
    public class ResectionHelper : TsSetupHelper
    {
        /// <summary>
        /// Sentinel for a value that is not available. It is compared with ==, so only this exact
        /// value counts as missing.
        /// </summary>
        private const double InvalidValue = -9.99e+27;

        /// <summary>
        /// Starting with an invalid location makes ComputeInitialGuess estimate a fresh position.
        /// </summary>
        public ResectionHelper()
        {
            IsResection = true;
            ResectionLocation = NLLocation.GetInvalidLoc();
        }

        /// <summary>
        /// The function retrieves the location of the resection point.
        /// ResectionLocation which is defined under TsSetupHelper.cs is the 
        /// resection location.
        /// 
        /// TargetLoc stores location of the target computed from shot data
        /// </summary>
        /// <returns></returns>
        public override NLLocation GetInstrumentLoc()
        {
            return ResectionLocation;
        }

        /// <summary>
        /// This function sets the resection location using the parameter passed.
        /// ResectionLocation which is defined under TsSetupHelper.cs is the 
        /// resection location.
        /// 
        /// TargetLoc stores location of the target computed from shot data
        /// </summary>
        /// <param name="loc"></param>
        public override void SetInstrumentLoc(NLLocation loc)
        {
             ResectionLocation = loc;
        }

        /// <summary>
        /// This function will return if the resection can be computed.
        /// Shots is the list of all the shots taken to do resection.
        /// At least two shots should be valid.
        /// </summary>
        /// <returns></returns>
        public override bool CanComputeResection()
        {
            // Only shots marked for use with a valid target location count; two is the minimum.
            uint validNum = 0;
            foreach (ResectionShot shot in Shots)
            {
                if (shot.UseInCalc && shot.TargetLoc.IsValid())
                {
                    validNum++;
                }

            }
            return validNum>=2;
        }

        /// <summary>
        /// This function computes the resection by first estimating the initial guess,
        /// using the initial guess computes the mean square, given the mean square, this
        /// function computes the actual Resection location.
        /// </summary>
        /// <returns>bool </returns>
        public override bool ComputeResection()
        {
            // Clearing the location first forces ComputeInitialGuess to estimate again from the
            // shots instead of reusing the last result. Every failure path leaves the location
            // invalid.
            ResectionLocation = NLLocation.GetInvalidLoc();
            if (!ComputeInitialGuess())
            {
                ResectionLocation = NLLocation.GetInvalidLoc();
                return false;
            }
            if (!ComputeMeanSquare())
            {
                ResectionLocation = NLLocation.GetInvalidLoc();
                return false;
            }
            return true;
        }

        /// <summary>
        /// This function computes the resection from a pair of shots with known
        /// horizontal distances and the computed elevation.
        /// </summary>
        /// <returns>bool </returns>
        public bool ComputeResectionOldWay()
        {
            NLLocation loc = NLLocation.GetInvalidLoc();
            if (!CanComputeResection())
            {
                return false;
            }
            // TwoPointLocationEstimate returns only x and y, so the elevation is computed
            // separately and joined to it.
            double elevation = ComputeElevations();
            loc = TwoPointLocationEstimate();
            if (!loc.IsValid())
            {
                return false;
            }
            ResectionLocation = new NLLocation(loc.x, loc.y, elevation);
            return true;
        }

        /// <summary>
        /// This function computes the initial guess. As soon as it finds the initial guess
        /// by any of the method (One shot from two Instruments, Two shot from a single instrument
        /// or by the height estimation), it quits.
        /// Once it has the initial Resection Location, it compute the elevation if the
        /// elevation of the resection location is not valid.
        /// If the computed elevation is inavlid it will try to compute it from the elevation
        /// estimation
        /// </summary>
        /// <returns></returns>
        public bool ComputeInitialGuess()
        {
            bool result = true;
            // The three-shot angle method is tried first, then the two-distance method. The
            // elevation step below still runs if both fail.
            if (!ResectionLocation.IsValid())
            {
                if (!HorizontalAngleEstimate()
                    && !TwoHorizontalDistanceEstimate())
                {
                    result = false;
                }
            }
            if (!ResectionLocation.IsVerticalValid())
            {
                double elevation = ComputeElevations();
                // If ComputeElevations gives no elevation, ElevationEstimate is tried; it can also
                // return InvalidValue.
                if (elevation == InvalidValue)
                {
                    elevation = ElevationEstimate();
                }
                NLLocation resectionLoc = ResectionLocation;
                ResectionLocation = new NLLocation(
                    resectionLoc.x,
                    resectionLoc.y,
                    elevation);
            }
            return result;
        }

        /// <summary>
        /// This function estimates the Horizontal angle
        /// It gets three shots which are valid. (TargetLoc is valid)
        /// This is the best guess to the location of the resection point.
        /// Using the information about pair of distances (Distance 1, distance 2) and
        /// the that all of the shots were done from same instruments, it estimates the location
        /// of resectioin point.
        /// </summary>
        /// <returns>true/false:status of the computation</returns>
        public bool HorizontalAngleEstimate()
        {
            ResectionShot s1, s2, s3;
            s1 = s2 = s3 = null;
            // Takes the first three qualifying shots in list order. HD and VD are recomputed and
            // written back only for shots taken before the third is found.
            foreach (ResectionShot shot in Shots)
            {
                if (s1 != null && s2 != null && s3 != null)
                    break;
                if (!shot.TargetLoc.IsValid())
                    continue;
                if (!shot.UseInCalc)
                    continue;
                if (!shot.UseHD)
                    continue;
                TSShotData sd = shot.PositionRawData.ShotData;
                InstrumentsInterface.TheInstruments.ComputeHdVd(ref sd);
                shot.HD = sd.m_dHorizontalDistance;
                shot.VD = sd.m_dVerticalDistance;
                shot.PositionRawData.ShotData = sd;
                if (s1 == null)
                {
                    s1 = shot;
                }
                else if (s2 == null)
                {
                    s2 = shot;
                }
                else if (s3 == null)
                {
                    s3 = shot;
                }
            }
            if (s1 == null || s2 == null || s3 == null)
            {
                // Could not compute;
                return false;
            }
            double az1, az2;
            // dist and az1 run from s2's target to s1's target. angle1 is the turned angle between
            // the readings on s1 and s2.
            double dist = s2.TargetLoc.Inverse(s1.TargetLoc, out az1);

            double ar1, ar2, angle1, angle2;
            ar1 = s1.PositionRawData.ShotData.m_dRawAngleRight;
            ar2 = s2.PositionRawData.ShotData.m_dRawAngleRight;
            NLMath.NormalizeAngles(ref ar1, ref ar2);
            angle1 = ar1 - ar2;

            double db = s2.TargetLoc.Inverse(s3.TargetLoc, out az2);
            ar1 = s2.PositionRawData.ShotData.m_dRawAngleRight;
            ar2 = s3.PositionRawData.ShotData.m_dRawAngleRight;
            NLMath.NormalizeAngles(ref ar1, ref ar2);
            angle2 = ar1 - ar2;
            // With angle2 at 0 or π, sin(angle2) is zero, and the divisions below would fail.
            if (NLMath.IsZeroAngle(angle2)
                || NLMath.IsSameAngle(angle2, Math.PI)
                )
            {
                return false;   // * bad geometry *
            }
            double aid = Math.PI * 2 - (angle1 + angle2 + (az1 - az2));
            double ci = Math.Cos(aid) + db * Math.Sin(angle1) / (dist * Math.Sin(angle2));
            if (NLMath.IsZeroAngle(ci))
                ci = 0.0;
            double ae = NLMath.RobustAtan2(Math.Sin(aid), ci);
            // A result below -9.99e7 is treated as failure of RobustAtan2.
            if (ae < -9.99e7)
            {
                return false;
            }
            double ah, a;
            // Law of sines in the triangle with side db: a = db·sin(ah)/sin(angle2). For example,
            // db = 100, angle2 = π/2 and ah = π/6 give a = 50, the distance laid off from s3's
            // target.
            ah = Math.PI - (angle2 + ae);
            a = db * Math.Sin(ah) / Math.Sin(angle2);
            ResectionLocation = s3.TargetLoc.Traverse2D((az2 - ae + Math.PI), a, false);
            return true;
        }

        /// <summary>
        /// This function computes the resection point using the hd1 and hd2.
        /// It uses the first two valid shots which are not angle only shots.
        /// </summary>
        /// <returns></returns>
        public bool TwoHorizontalDistanceEstimate()
        {
            // Choose the best pair of angle and distance one with index 1 and other with index 2.
            ResectionShot s1, s2;
            s1 = s2 = null;
            // Takes the first two qualifying shots in list order that have a measured distance
            // (not AngleOnly).
            for(int i = 0; i<Shots.Count; i++)
            {
                if (s1 != null && s2 != null)
                    break;
                if (!Shots[i].TargetLoc.IsValid())
                    continue;
                if (!Shots[i].UseInCalc)
                    continue;
                if (!Shots[i].UseHD)
                    continue;
                if(Shots[i].AngleOnly ==  false)
                {
                    if(s1==null)
                    {
                        s1 = Shots[i];
                    }
                    else if(s2==null)
                    {
                        s2 = Shots[i];
                    }
                }
            }
            if( s1==null || s2==null)
            {
                return false;
            }
            
            double azimuth;
            double dist = s2.TargetLoc.Inverse(s1.TargetLoc, out azimuth);

            double hd1, hd2;
            // hd1 belongs to s2 and hd2 to s1; the station is laid off from s2 using hd1.
            hd1 = s2.HD;
            hd2 = s1.HD;


            if (dist==InvalidValue || hd1 == InvalidValue || hd2==InvalidValue)
            {
                return false;
            }

            double dr;
            // Law of cosines for the angle at s2's target between the baseline and the station.
            // For example, dist = 5, hd1 = 3 and hd2 = 4 give dr = (25 + 9 − 16)/30 = 0.6, i.e.
            // about 0.927 rad.
            dr = (dist * dist + hd1 * hd1 - hd2 * hd2) / (2.0 * dist * hd1);

            // Rounding can push the cosine just past ±1. Up to 1.0001 it is clamped; beyond that
            // the three distances cannot form a triangle.
            if (Math.Abs(dr) > 1.0)
            {
                if (!(Math.Abs(dr) - 1.0 < 0.0001))
                {
                    return false;
                }
                dr = (dr > 0.0) ? 1.0 : -1.0;
            }
            dr = Math.Acos(dr);
            double ar1, ar2;
            ar1 = s1.PositionRawData.ShotData.m_dRawAngleRight;
            ar2 = s2.PositionRawData.ShotData.m_dRawAngleRight;
            NLMath.NormalizeAngles(ref ar1, ref ar2);
            // The sign of the turned angle decides which side of the baseline the station lies on.
            if (ar1 - ar2 < 0.0)
            {
                azimuth += dr;
            }
            else
            {
                azimuth -= dr;
            }

            ResectionLocation = s2.TargetLoc.Traverse2D(azimuth, hd1, false);
            return true;

        }

        /// <summary>
        /// This function computes the elevation when the HD and elevation is known
        /// </summary>
        /// <returns>Double (Elevation calculated) </returns>
        public double ElevationEstimate()
        {
            // first choose a point for which we could get an estimate of the elevation.
            // once we get the elevation from any nocchiali the base point, get the elevation.
            ResectionShot e1, e2;
            double dv = InvalidValue;
            e1 = e2 = null;
            // Only the first qualifying shot is used; later ones are skipped.
            for(int i = 0;i< Shots.Count;i++)
            {
                if (!Shots[i].TargetLoc.IsVerticalValid())
                    continue;
                if (!Shots[i].UseInCalc)
                    continue;
                if (!Shots[i].UseVD)
                    continue;
                if(e1==null)
                {
                    e1 = Shots[i];
                    dv = e1.PositionRawData.ShotData.m_dVerticalDistance;
                }
            }
            if (e1==null)
            {
                return InvalidValue;
            }
            // With no measured VD, dv = hd·sin(π/2 − z)/sin(z) = hd·cot(z). For example, hd = 10
            // and zenith π/4 give dv = 10.
            if( dv == InvalidValue)
            {
                if (!ResectionLocation.IsValid() || !e1.TargetLoc.IsValid())
                {
                    return InvalidValue;
                }
                double horizontalDistance = ResectionLocation.Inverse(e1.TargetLoc);
                double verticalAngle = Math.PI/2 - e1.PositionRawData.ShotData.m_dZenithAngle;
                dv = horizontalDistance * Math.Sin(verticalAngle) / Math.Sin(e1.PositionRawData.ShotData.m_dZenithAngle);
            }
            double height;
            // A missing instrument height is taken as 0. For example, target z = 100, dv = 2, HI =
            // 1.5 and HR = 1.8 give 100 − 1.7 = 98.3.
            height = (m_dHI == InvalidValue) ? 0.0 : m_dHI;
            dv = dv + height - e1.HR;

            return e1.TargetLoc.z - dv;
        }

        /// <summary>
        /// This functions recomputes the shot parameter.
        /// The function recompute the horizontal distance, Horizontal angle or Zenith angle, 
        /// and the slope distance using the HD and VD.
        /// This may happen when user changes the instrument type or the unit (feet or meter)
        /// </summary>
        /// <returns></returns>
        public override bool RecomputeShotAndResection()
        {
            TSShotData sd = new TSShotData();
            foreach (ResectionShot shot in Shots)
            {

                // A shot without repeated readings uses its single reading; otherwise the readings
                // are averaged. The resection is then rebuilt from scratch.
                if (shot.m_shotDataList.Count==0)
                {
                    sd = shot.PositionRawData.ShotData;
                    InstrumentsInterface.TheInstruments.ComputeHdVd(ref sd);
                }
                else
                {
                    sd = RecomputeAverageShotDataFromList(shot.m_shotDataList);
                }
                shot.HD = sd.m_dHorizontalDistance;
                shot.VD = sd.m_dVerticalDistance;
                shot.PositionRawData.ShotData = sd;
            }
            return ComputeResection();
        }

        /// <summary>
        /// The angle is a running mean, with each reading normalized against the mean so far. For
        /// example, readings 1.0 and 1.2 give (1.0·1 + 1.2)/2 = 1.1. An empty list makes the zenith
        /// and slope averages NaN (0/0).
        /// </summary>
        public TSShotData RecomputeAverageShotDataFromList(List<TsRepShotData> shotDataList)
        {
            TSShotData resShotData = new TSShotData();
            int data_points = 0;
            double angleRight = 0.0;
            double zenithSum = 0.0;
            double slopeSum = 0.0;
            for (int i = 0; i < shotDataList.Count; i++)
            {
                TsRepShotData repShot = shotDataList[i];
                InstrumentsInterface.TheInstruments.ComputeHdVd(ref repShot.m_shotData);
                double shotAngleRight = repShot.m_shotData.m_dAngleRight;
                double zenith = repShot.m_shotData.m_dZenithAngle;
                NLMath.NormalizeAngles(ref angleRight, ref shotAngleRight);
                angleRight = NLMath.Mod2PI((angleRight * data_points + shotAngleRight) / (data_points + 1));
                zenithSum += zenith;
                slopeSum += repShot.m_shotData.m_dSlopeDistance;
                data_points++;
            }
            angleRight = NLMath.Mod2PI(angleRight);
            double zenithAverage = zenithSum / data_points;
            double slopeAverage = slopeSum / data_points;

            // Raw and corrected values are set equal. The timestamp is the time of this
            // computation, not of the readings.
            resShotData.m_dAngleRight = resShotData.m_dRawAngleRight = angleRight;
            resShotData.m_dZenithAngle = resShotData.m_dRawZenithAngle = zenithAverage;
            resShotData.m_dSlopeDistance = resShotData.m_dRawSlopeDistance = slopeAverage;
            resShotData.m_shotTimeInUTC = DateTime.UtcNow;
            resShotData.m_shotTimeTickCount = NLHelpers.SafeGetTickCount();
            resShotData.m_bIsInDRMode = InstrumentsInterface.TheInstruments.IsInDRMode;
            resShotData.m_bValidData = true;
            InstrumentsInterface.TheInstruments.ComputeHdVd(ref resShotData);
            return resShotData;
        }

        /// <summary>
        /// This function looks for a pair of valid shots from which a two point resection
        /// can be computed and returns the location computed from that pair.
        /// </summary>
        /// <returns>the estimated location, invalid if no pair was found</returns>
        private NLLocation TwoPointLocationEstimate()
        {
            // Placeholders only; they are replaced when a qualifying shot is found.
            ResectionShot ds1 = new ResectionShot(ResectionShotType.Backsight);
            ResectionShot ds2 = new ResectionShot(ResectionShotType.Backsight);
            double azimuthAB = 0.0, angleA = 0.0;
            bool found = false;
            for (int first = 0; first < Shots.Count; first++)
            {
                if (!Shots[first].TargetLoc.IsValid())
                    continue;
                if (!Shots[first].UseInCalc)
                    continue;
                if (!Shots[first].UseHD)
                    continue;
                ds1 = Shots[first];
                // Wraps around the list, so every other shot, including earlier ones, is tried as
                // the partner. With a single shot the inner loop never runs.
                for (int second = (first + 1) % Shots.Count; second != first; second = (second + 1) % Shots.Count)
                {
                    if (!Shots[second].TargetLoc.IsValid())
                        continue;
                    if (!Shots[second].UseInCalc)
                        continue;
                    if (!Shots[second].UseHD)
                        continue;
                    ds2 = Shots[second];
                    if (CanComputeTwoPointResection(ds1, ds2, out azimuthAB, out angleA))
                    {
                        found = true;
                        break;
                    }
                }
                if (found)
                {
                    break;
                }
            }

            // * Could not find appropriate pair of shots *
            if (!found || ds1.HD == InvalidValue)
            {
                return NLLocation.GetInvalidLoc();
            }

            // An HA difference under π puts the station on one side of the baseline, otherwise on
            // the other.
            double rootAngle = NLMath.Mod2PI(ds2.HA - ds1.HA); // this will decide which way to sum the angle.
            double azimuth;
            if (rootAngle < Math.PI)
            {
                azimuth = azimuthAB + angleA;
            }
            else
            {
                azimuth = azimuthAB - angleA;
            }
            NLLocation newLocation = ds1.TargetLoc.Traverse2D(azimuth, ds1.HD);
            // The result has no elevation; the caller adds z.
            return new NLLocation(newLocation.x, newLocation.y);
        }

        /// <summary>
        /// This function based on one computes the horizontal direction, and the azimuth
        /// The function checks if the point p1 and p2 are valid or in other words
        /// horizontal distance to the point p1 and p2 from the source is available for computation
        /// </summary>
        /// <param name="p1"></param>
        /// <param name="p2"></param>
        /// <param name="azimuthAB">azimuth from p1 and p2</param>
        /// <param name="angleA">angle r.t p1</param>
        /// <returns></returns>
        public bool CanComputeTwoPointResection(ResectionShot p1, ResectionShot p2, out double azimuthAB , out double angleA)
        {
            double angleDiff=0;
            azimuthAB = 0.0;
            angleA = 0.0;
            NLLocation n1 = p1.TargetLoc;
            NLLocation n2 = p2.TargetLoc;

            double dist = n1.Inverse(n2, out azimuthAB);


            // A zero baseline or zero distance would divide by zero below.
            if (NLMath.IsZeroDistance(dist))
            {
                return false;
            }
            double hd1, hd2;
            hd1 = p1.HD;
            hd2 = p2.HD;
            if (NLMath.IsZeroDistance(hd1) || NLMath.IsZeroDistance(hd2))
            {
                return false;
            }
            angleDiff = (dist * dist + hd1 * hd1 - hd2 * hd2)/(2.0 * dist * hd1);
            // Unlike TwoHorizontalDistanceEstimate, there is no tolerance here: any cosine outside
            // [-1, 1] rejects the pair.
            if (angleDiff < -1.0 || angleDiff > 1.0)
            {
                return false;
            }
            angleDiff = Math.Acos(angleDiff);
            angleA = angleDiff;
            return true;
        }
        /// <summary>
        /// This function does the least square fit on the Resection location
        /// This function compute the actual Resection location
        /// </summary>
        /// <returns></returns>
        public bool ComputeMeanSquare()
        {
            if (!ResectionLocation.IsValid())
            {
                return false;
            }

            CLeastSquares pSquare = new CLeastSquares();
            // At most 49 passes (iter runs 1 to 49). Each pass recomputes the HDs and adjusts only
            // east and north; z is kept. Not converging returns false.
            int iter = 0;
            while ((++iter) < 50)
            {
                if (!ComputeHDs())
                    return false;
                pSquare.FormNormalEquations(Shots, ResectionLocation);
                if (!pSquare.SolveNormalEquations())
                    return false;
                double x = ResectionLocation.x + pSquare.GetEastAdjustment();
                double y = ResectionLocation.y + pSquare.GetNorthAdjustment();
                double z = ResectionLocation.z;

                ResectionLocation = new NLLocation(x, y, z);
                if (pSquare.HasConverged())
                {
                    return true;
                }
            }
            return false;
        }
    }
}
