/*
 * Checks that StationMeasurer.AverageShots averages directions that straddle north as a
 * wrap-around mean and leaves an angle-only shot out of the distance mean.
 */
using System;
using System.Collections.Generic;
using Brimeto.SCS900.Driver.Instrument.Workflows;
using Brimeto.SCS900.Framework.Position;
using Xunit;

namespace SCS900.Tests
{
   public class NetworkTests
   {
      /// <summary>
      /// A zenith angle of π/2 makes every shot level, so slope distance equals horizontal
      /// distance.
      /// </summary>
      private static TSShotData Shot(double ha, double sd, bool angleOnly)
      {
         return new TSShotData { m_dAngleRight = ha, m_dZenithAngle = Math.PI / 2, m_dSlopeDistance = sd, m_bAngleOnly = angleOnly };
      }

      [Fact]
      public void AveragingShotsAcrossNorthKeepsTheDirectionAndAveragesOnlyTheDistances()
      {
         ProgramStart.Start();
         StationMeasurer measurer = new StationMeasurer(new List<ITSSetupPoint>(), null, null,
            new TraverseParameters(FaceOrder.faceSweep, ReadingKind.Primary, 2, -9.99e+27, 0.01, 0.001));
         TSShotData avg;
         // The directions 2π−0.002 and 0.002 straddle north, so the mean should be 0, not π. The
         // expected 101 = (100 + 102) / 2 holds only if the angle-only shot's distance of 0 is
         // left out.
         Assert.True(measurer.AverageShots(new List<TSShotData> { Shot(0.0, 0.0, true), Shot(2 * Math.PI - 0.002, 100.0, false), Shot(0.002, 102.0, false) }, out avg));
         // A mean that lands on 0 or just under 2π both pass.
         Assert.True(Math.Min(avg.m_dAngleRight, 2 * Math.PI - avg.m_dAngleRight) < 1e-9);
         Assert.Equal(101.0, avg.m_dSlopeDistance, 9);
      }
   }
}
