/*
 * Estimates an east/north correction to a position by weighted least squares from resection shots.
 * FormNormalEquations sums a 2x2 normal matrix and right-hand side from distance residuals and
 * from angle residuals between consecutive shots, then SolveNormalEquations replaces the
 * right-hand side with the solved correction. The two calls must come in that order, since both
 * work on the shared arrays. GetEastAdjustment and GetNorthAdjustment then read the result, and
 * HasConverged compares it with a fixed tolerance.
 */
using System;
using System.Collections.Generic;
using Brimeto.Notelib;

namespace Brimeto.SCS900.Driver.Instrument
{
    public class CLeastSquares
    {
        private double m_dTolerance ;
        /// <summary>
        /// Holds the right-hand side sums while forming and the east/north correction after a
        /// successful solve.
        /// </summary>
        private double[] m_dAdjustment = new double[2];
        /// <summary>
        /// Upper triangle of the symmetric normal matrix: east-east, east-north, north-north.
        /// </summary>
        private double[] m_NormalEquations = new double[3];

        public CLeastSquares()
        {
            m_dTolerance = 0.000001;
        }

        private double Sqr(double d)
        {
            return d * d;
        }

        /// <summary>
        /// Subtracts the angle r − a1 from a2 − s after adding 2π once to either if negative, then
        /// folds the result into −π..π; e.g. r − a1 = −0.1 becomes 2π − 0.1, a2 − s = 0.1, diff =
        /// 0.2 − 2π, which one +2π turns into 0.2.
        /// </summary>
        private double AngularDifference(double r, double a1, double a2, double s)
        {
            double diff = 0;
            // Add 2PI to negative differences to perform unsigned subtraction
            double twoPI = 2 * Math.PI;
            double angle1 = r - a1;
            if (angle1 < 0)
            {
                angle1 += twoPI;
            }

            double angle2 = a2 - s;
            if (angle2 < 0)
            {
                angle2 += twoPI;
            }

            diff = angle2 - angle1;
            while (diff > Math.PI)
            {
                diff -= twoPI;
            }
            while (diff < -Math.PI)
            {
                diff += twoPI;
            }
            return diff;
        }
        public bool HasConverged()
        {
            return ((Math.Abs(m_dAdjustment[0]) < m_dTolerance) && (Math.Abs(m_dAdjustment[1]) < m_dTolerance));
        }

        /// <summary>
        /// Solves by Cramer's rule and returns false, leaving the right-hand sums in place, when
        /// the determinant is not positive.
        /// </summary>
        public bool SolveNormalEquations()
        {
            double denom = (m_NormalEquations[0] * m_NormalEquations[2])
				- (m_NormalEquations[1] * m_NormalEquations[1]);
            // Avoid /0 exception	
            if (denom <= 0.0)
                return false;

            // E.g. matrix [2, 0, 2] and sums [4, 6] give denom 4, east 8/4 = 2, north 12/4 = 3.
            double eastNum = (m_dAdjustment[0] * m_NormalEquations[2] ) 
								- (m_dAdjustment[1] * m_NormalEquations[1]);
            double northNum = ( m_NormalEquations[0] * m_dAdjustment[1] ) 
								- ( m_NormalEquations[1] * m_dAdjustment[0] );
            m_dAdjustment[0] = eastNum / denom;
			m_dAdjustment[1] = northNum / denom;
            return true;
        }

        public void FormNormalEquations(List<ResectionShot> resectionShots, NLLocation loc)
        {

            //Get a list of ResectionShots that are needed
            List<ResectionShot> actualResectionShots = new List<ResectionShot>();
            // Only shots with a valid target that are flagged both UseInCalc and UseHD take part
            // in either set of equations.
            for (int iter = 0; iter < resectionShots.Count; iter++)
            {
                if (!resectionShots[iter].TargetLoc.IsValid())
                    continue;
                if (!resectionShots[iter].UseInCalc)
                    continue;
                if (!resectionShots[iter].UseHD)
                    continue;
                actualResectionShots.Add(resectionShots[iter]);
            }

            // Clear for summing
            m_NormalEquations[0] = m_NormalEquations[1] = m_NormalEquations[2] = 0;
            // The adjustment array is reused as the right-hand side, so it must start at zero too.
            m_dAdjustment[0] = m_dAdjustment[1] = 0d;
            double minHDShot = 0.01;
            double minHDToTarget = 121.92;
            double weight;
            for( int jter = 0; jter < actualResectionShots.Count; jter++ )  // For Each HD Reading
            {
                if (actualResectionShots[jter].HasDistance == false)
                    continue;

                // Partial derivatives of distance with respect to the station position, using the
                // measured HD as the length.
                double easting = (loc.x - actualResectionShots[jter].TargetLoc.x)/actualResectionShots[jter].HD;
                double northing = (loc.y - actualResectionShots[jter].TargetLoc.y)/actualResectionShots[jter].HD;

                // Every distance gets the same weight, 1/0.01² = 10000.
                weight = 1 / Sqr(minHDShot);

                double hdDiff = actualResectionShots[jter].HD -  actualResectionShots[jter].HDToTarget;

                m_NormalEquations[0] += easting * easting * weight;
                m_NormalEquations[1] += easting * northing * weight;
                m_NormalEquations[2] += northing * northing * weight;

                m_dAdjustment[0] += easting * hdDiff * weight;
                m_dAdjustment[1] += northing * hdDiff * weight;
            }
                double dHtotal;
            // Angle equations use each consecutive pair of filtered shots, including those skipped
            // above for lacking a distance.
            for (int iter = 1; iter < actualResectionShots.Count; iter++)
            {
                // Below the 121.92 threshold the angle error is taken as atan(0.01 / shorter
                // distance); e.g. 50 gives about 0.0002 rad and weight 2.5e7.
                if (actualResectionShots[iter - 1].HDToTarget < minHDToTarget
                        || actualResectionShots[iter].HDToTarget < minHDToTarget)
                {
                    // Can't read L1L2 angle, use minimum
                    dHtotal = Math.Atan(minHDShot /
                            Math.Min(actualResectionShots[iter - 1].HDToTarget,
                                    actualResectionShots[iter].HDToTarget));
                }
                else
                {
                    dHtotal = NLMath.DEG2RAD(NLMath.DmsToHr(0.0015));  //  0°00'15" minimum error
                }

                weight = 1 / Sqr(dHtotal);
                double L2 = actualResectionShots[iter - 1].HDToTarget;
                double L1 = actualResectionShots[iter].HDToTarget;
                double azimuth1;
                loc.Inverse(actualResectionShots[iter - 1].TargetLoc, out azimuth1);
                double azimuth2;
                loc.Inverse(actualResectionShots[iter].TargetLoc, out azimuth2);
                double station1Angle = NLMath.Mod2PI(Math.PI / 2 - azimuth1);
                double station2Angle = NLMath.Mod2PI(Math.PI / 2 - azimuth2);

                double dEasting = ((Math.Cos(station1Angle) / L2) - (Math.Cos(station2Angle) / L1));
                double dNorthing = ((Math.Sin(station2Angle) / L1) - (Math.Sin(station1Angle) / L2));
                m_NormalEquations[0] += dEasting * dEasting * weight;
                m_NormalEquations[1] += dEasting * dNorthing * weight;
                m_NormalEquations[2] += dNorthing * dNorthing * weight;

                // Passing π/2 − HA makes r − a1 the observed angle HA[iter−1] − HA[iter], while a2
                // − s is the computed angle between the two targets, so the residual is computed
                // minus observed.
                double deflectionAngle = AngularDifference(Math.PI / 2 - actualResectionShots[iter].HA,
                                Math.PI / 2 - actualResectionShots[iter - 1].HA,
                                station2Angle, station1Angle);

                m_dAdjustment[0] -= dEasting * deflectionAngle * weight;
                m_dAdjustment[1] -= dNorthing * deflectionAngle * weight;
            }
        }

        public double GetEastAdjustment()
        {
            return m_dAdjustment[0];
        }
        public double GetNorthAdjustment()
        {
            return m_dAdjustment[1];
        }

    }
}
