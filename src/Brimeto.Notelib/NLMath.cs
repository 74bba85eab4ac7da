using System;

namespace Brimeto.Notelib
{
   public static class NLMath
   {
      private const double TWO_PI = 2.0 * Math.PI;
      private const double ZERO_DISTANCE = 1e-6;
      private const double ZERO_ANGLE = 1e-9;
      private const double SMALL_NUMBER = 1e-9;

      public static double Abs(double value)
      {
         return Math.Abs(value);
      }

      public static double Mod2PI(double angle)
      {
         double result = angle % TWO_PI;
         if (result < 0.0)
            result += TWO_PI;
         return result >= TWO_PI ? 0.0 : result;
      }

      /// <summary>Brings both angles into 0..2PI, then lifts the smaller by 2PI when they lie more than PI apart,
      /// so that they can be averaged or subtracted.</summary>
      public static void NormalizeAngles(ref double angle1, ref double angle2)
      {
         angle1 = Mod2PI(angle1);
         angle2 = Mod2PI(angle2);
         if (angle2 - angle1 > Math.PI)
            angle1 += TWO_PI;
         else if (angle1 - angle2 > Math.PI)
            angle2 += TWO_PI;
      }

      /// <summary>The angle turned clockwise from the first direction to the second.</summary>
      public static double AngleRight(double fromAngle, double toAngle)
      {
         return Mod2PI(toAngle - fromAngle);
      }

      public static bool IsZeroDistance(double distance)
      {
         return Math.Abs(distance) < ZERO_DISTANCE;
      }

      public static bool IsZeroAngle(double angle)
      {
         return Math.Abs(angle) < ZERO_ANGLE;
      }

      public static bool IsSameAngle(double angle1, double angle2)
      {
         double diff = Mod2PI(angle1 - angle2);
         return IsZeroAngle(diff) || IsZeroAngle(diff - TWO_PI);
      }

      public static bool IsSmallNumber(double value)
      {
         return Math.Abs(value) < SMALL_NUMBER;
      }

      /// <summary>Atan2 that answers the missing value when both arguments are zero.</summary>
      public static double RobustAtan2(double y, double x)
      {
         if (IsSmallNumber(y) && IsSmallNumber(x))
            return NLConstants.NL_MISSING_DOUBLE;
         return Math.Atan2(y, x);
      }

      public static double ZenithFromVerticalAngle(double verticalAngle)
      {
         return Math.PI / 2.0 - verticalAngle;
      }

      public static double VerticalAngleFromZenith(double zenith)
      {
         return Math.PI / 2.0 - zenith;
      }

      public static double DEG2RAD(double degrees)
      {
         return degrees * Math.PI / 180.0;
      }

      public static double SEC2RAD(double seconds)
      {
         return DEG2RAD(seconds / 3600.0);
      }

      /// <summary>Converts D.MMSS (degrees, minutes, seconds) to decimal degrees.</summary>
      public static double DmsToHr(double dms)
      {
         double sign = dms < 0.0 ? -1.0 : 1.0;
         double value = Math.Abs(dms);
         double degrees = Math.Floor(value);
         double minutesSeconds = Math.Round((value - degrees) * 100.0, 10);
         double minutes = Math.Floor(minutesSeconds);
         double seconds = (minutesSeconds - minutes) * 100.0;
         return sign * (degrees + minutes / 60.0 + seconds / 3600.0);
      }

      /// <summary>Stakeout guide seen from the instrument: how far the source lies beyond the target along the
      /// line of sight (negative: nearer) and how far right of that line (negative: left).</summary>
      public static void ComputeDownAndOut(NLLocation sourceLoc, NLLocation instrumentLoc, NLLocation targetLoc, out double inOut, out double leftRight)
      {
         inOut = NLConstants.NL_MISSING_DOUBLE;
         leftRight = NLConstants.NL_MISSING_DOUBLE;
         if (NLLocation.IsNullOrInvalid(sourceLoc) || NLLocation.IsNullOrInvalid(instrumentLoc) || NLLocation.IsNullOrInvalid(targetLoc))
            return;
         double azimuth;
         double targetDistance = instrumentLoc.Inverse(targetLoc, out azimuth);
         if (IsZeroDistance(targetDistance))
            return;
         double dx = sourceLoc.x - instrumentLoc.x;
         double dy = sourceLoc.y - instrumentLoc.y;
         inOut = dx * Math.Cos(azimuth) + dy * Math.Sin(azimuth) - targetDistance;
         leftRight = dx * Math.Sin(azimuth) - dy * Math.Cos(azimuth);
      }
   }
}
