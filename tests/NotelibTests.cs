/*
 * Pins the expected behaviour of Notelib locations, angle helpers, smart strings and height
 * conversion, each test checking values worked out by hand.
 */
using System;
using System.Globalization;
using System.Threading;
using Brimeto.Notelib;
using Xunit;

namespace SCS900.Tests
{
   public class NotelibTests
   {
      [Fact]
      public void LocationWithoutElevationIsHorizontalOnly()
      {
         // A two-argument location has no elevation, so the test expects it to be valid
         // horizontally but not vertically or in 3D.
         NLLocation loc = new NLLocation(100.0, 200.0);
         Assert.True(loc.IsValid());
         Assert.False(loc.IsVerticalValid());
         Assert.False(loc.Is3d());
         // A vertical angle needs elevations at both ends, so the call fails and leaves va at the
         // missing value.
         Assert.False(loc.VerticalAngle(new NLLocation(110.0, 200.0, 5.0), out double va));
         Assert.True(NLConstants.IsMissingValue(va));
         // A location with only an elevation counts as 1D.
         Assert.True(new NLLocation(NLConstants.NL_MISSING_DOUBLE, NLConstants.NL_MISSING_DOUBLE, 5.0).Is1d());
         Assert.True(NLLocation.IsNullOrInvalid(NLLocation.GetInvalidLoc()));
         Assert.True(NLLocation.IsNullOrInvalid(null));
      }

      [Fact]
      public void InverseGivesTheAzimuthFromEastAndTraverseReturnsThePoint()
      {
         // The differences are −3 in x and −4 in y, a 3-4-5 triangle, so the horizontal distance
         // is 5.
         NLLocation from = new NLLocation(10.0, 10.0, 1.0);
         NLLocation to = new NLLocation(10.0 - 3.0, 10.0 - 4.0, 2.0);
         double hd = from.Inverse(to, out double az);
         Assert.Equal(5.0, hd, 9);
         // The azimuth is the atan2 angle of (−3, −4) measured from the x axis: π + atan2(4, 3),
         // about 4.069 rad.
         Assert.Equal(Math.PI + Math.Atan2(4.0, 3.0), az, 9);
         // Going back out along the same azimuth and distance, with a rise of 1.0, lands exactly
         // on the target.
         Assert.True(from.Traverse3D(az, hd, 1.0).IsEqual(to));
         // With false as its last argument, Traverse2D gives a point without a valid elevation.
         Assert.False(from.Traverse2D(az, hd, false).IsVerticalValid());
         Assert.True(from.VerticalAngle(to, out double va));
         // The rise of 1 over a horizontal distance of 5 gives atan2(1, 5).
         Assert.Equal(Math.Atan2(1.0, 5.0), va, 9);
      }

      [Fact]
      public void NormalizeAnglesAllowsAveragingAcrossNorth()
      {
         // A plain mean of 350° and 10° is 180°. After NormalizeAngles, Mod2PI of the mean comes
         // to 0.
         double a1 = NLMath.DEG2RAD(350.0), a2 = NLMath.DEG2RAD(10.0);
         NLMath.NormalizeAngles(ref a1, ref a2);
         Assert.Equal(0.0, NLMath.Mod2PI((a1 + a2) / 2.0), 9);
         // Turning clockwise from 350° to 10° crosses north and gives 20°, not −340°.
         Assert.Equal(NLMath.DEG2RAD(20.0), NLMath.AngleRight(NLMath.DEG2RAD(350.0), NLMath.DEG2RAD(10.0)), 9);
         // With no direction to give, atan2 of (0, 0) comes back as the missing value.
         Assert.True(NLConstants.IsMissingValue(NLMath.RobustAtan2(0.0, 0.0)));
      }

      [Fact]
      public void DownAndOutTellsHowFarBeyondAndRightOfTheLine()
      {
         NLLocation instrument = new NLLocation(0.0, 0.0);
         // The line runs from the instrument at the origin toward (0, 10). The point (1, 8) stops
         // 2 short of the target, giving −2, and lies 1 to the positive x side, giving 1.
         NLMath.ComputeDownAndOut(new NLLocation(1.0, 8.0), instrument, new NLLocation(0.0, 10.0), out double inOut, out double leftRight);
         Assert.Equal(-2.0, inOut, 9);
         Assert.Equal(1.0, leftRight, 9);
      }

      [Fact]
      public void SmartStringsCompareByText()
      {
         // Equality is by text, so the number 12 equals the fixed text "12".
         Assert.True(NLSmartString.FromFixedText("12") == NLSmartString.From(12));
         Assert.True(NLSmartString.FromFixedText("") == NLSmartString.Empty);
         Assert.True(NLSmartString.IsNullOrEmpty(null));
         // The text comparison is case-sensitive.
         Assert.False(NLSmartString.FromFixedText("a").Equals(NLSmartString.FromFixedText("A")));
         CultureInfo old = Thread.CurrentThread.CurrentCulture;
         // The invariant culture fixes the group separator as a comma, so "n0" turns 1234.5 into
         // "1,235" whatever the machine's culture is.
         Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;
         try
         {
            Assert.Equal("1,235", NLSmartString.From(1234.5, "n0").ToString());
         }
         finally
         {
            // The culture belongs to the thread, so it is put back so that later tests on the same
            // thread see the old one.
            Thread.CurrentThread.CurrentCulture = old;
         }
      }

      [Fact]
      public void SlopeHeightConvertsBothWays()
      {
         // The test expects the vertical height from a slope height of 1.5 to be smaller, and
         // converting back to give 1.5 again.
         double vertical = NLHelper.ConvertSlopeToVerticalHeight(1.5);
         Assert.True(vertical < 1.5);
         Assert.Equal(1.5, NLHelper.ConvertVerticalToSlopeHeight(vertical), 9);
         // The missing value passes through unchanged rather than being converted.
         Assert.Equal(NLConstants.NL_MISSING_DOUBLE, NLHelper.ConvertSlopeToVerticalHeight(NLConstants.NL_MISSING_DOUBLE));
      }
   }
}
