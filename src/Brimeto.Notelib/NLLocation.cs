/*
 * Holds a grid point whose unknown coordinates carry the missing-value marker, and derives
 * distances, azimuths and new points from pairs of such points. The horizontal check IsValid gates
 * most computations: Inverse, Traverse2D and the equality tests give missing, invalid or false
 * when either point lacks x or y. The vertical methods also need z on both sides. Results that
 * cannot be computed come back as the missing value, and the bool methods then return false.
 */
using System;

namespace Brimeto.Notelib
{
   /// <summary>A grid position: x easting, y northing, z elevation; a coordinate not known holds the missing value.</summary>
   public class NLLocation
   {
      public double x;
      public double y;
      public double z;

      /// <summary>
      /// Every coordinate starts missing, so the new location is neither valid nor vertical-valid.
      /// </summary>
      public NLLocation()
         : this(NLConstants.NL_MISSING_DOUBLE, NLConstants.NL_MISSING_DOUBLE, NLConstants.NL_MISSING_DOUBLE)
      {
      }

      /// <summary>
      /// z stays missing, so Is3d is false and the slope and vertical-angle methods refuse this
      /// point.
      /// </summary>
      public NLLocation(double x, double y)
         : this(x, y, NLConstants.NL_MISSING_DOUBLE)
      {
      }

      public NLLocation(double x, double y, double z)
      {
         this.x = x;
         this.y = y;
         this.z = z;
      }

      public static NLLocation GetInvalidLoc()
      {
         return new NLLocation();
      }

      public static bool IsNullOrInvalid(NLLocation loc)
      {
         return loc == null || !loc.IsValid();
      }

      /// <summary>True when the horizontal position is known.</summary>
      public bool IsValid()
      {
         return !NLConstants.IsMissingValue(x) && !NLConstants.IsMissingValue(y);
      }

      public bool IsVerticalValid()
      {
         return !NLConstants.IsMissingValue(z);
      }

      public bool Is3d()
      {
         return IsValid() && IsVerticalValid();
      }

      /// <summary>True for an elevation-only point.</summary>
      public bool Is1d()
      {
         return !IsValid() && IsVerticalValid();
      }

      public bool IsEqual2d(NLLocation other)
      {
         // Points closer than NLMath's zero distance (1e-6) count as equal; Inverse is reached
         // only once both points are valid.
         return other != null && IsValid() && other.IsValid() && NLMath.IsZeroDistance(Inverse(other));
      }

      public bool IsEqual(NLLocation other)
      {
         // Both points must agree on whether z is known, so a 3D point never equals a 2D one at
         // the same x and y; when both lack z, the 2D match is enough.
         if (!IsEqual2d(other) || IsVerticalValid() != other.IsVerticalValid())
            return false;
         return !IsVerticalValid() || NLMath.IsZeroDistance(other.z - z);
      }

      /// <summary>Horizontal distance to the other location.</summary>
      public double Inverse(NLLocation other)
      {
         double azimuth;
         return Inverse(other, out azimuth);
      }

      /// <summary>Horizontal distance to the other location and the grid azimuth (counterclockwise from east, as the driver computes with it) towards it.</summary>
      public double Inverse(NLLocation other, out double azimuth)
      {
         // Either point lacking x or y gives missing for both the distance and the azimuth.
         if (!IsValid() || IsNullOrInvalid(other))
         {
            azimuth = NLConstants.NL_MISSING_DOUBLE;
            return NLConstants.NL_MISSING_DOUBLE;
         }
         double dx = other.x - x;
         double dy = other.y - y;
         // Atan2 gives -PI..PI from the x axis, and Mod2PI folds that into 0..2PI; for example
         // dx=0, dy=-1 gives -PI/2, which is returned as 3PI/2.
         azimuth = NLMath.Mod2PI(Math.Atan2(dy, dx));
         return Math.Sqrt(dx * dx + dy * dy);
      }

      public void Inverse(NLLocation other, out double azimuth, out double horizontalDistance, out double verticalAngle, out double slopeDistance)
      {
         // Each part can fail on its own: a 2D pair still gets a distance and an azimuth, while
         // the vertical angle and slope distance stay missing.
         horizontalDistance = Inverse(other, out azimuth);
         if (!VerticalAngle(other, out verticalAngle))
            verticalAngle = NLConstants.NL_MISSING_DOUBLE;
         if (!SlopeDistance(other, out slopeDistance))
            slopeDistance = NLConstants.NL_MISSING_DOUBLE;
      }

      public double Azimuth(NLLocation other)
      {
         double azimuth;
         Inverse(other, out azimuth);
         return azimuth;
      }

      public bool VerticalDistance(NLLocation other, out double verticalDistance)
      {
         verticalDistance = NLConstants.NL_MISSING_DOUBLE;
         // Only z is checked here, so this also works for elevation-only points.
         if (other == null || !IsVerticalValid() || !other.IsVerticalValid())
            return false;
         verticalDistance = other.z - z;
         return true;
      }

      public bool SlopeDistance(NLLocation other, out double slopeDistance)
      {
         double vd;
         slopeDistance = NLConstants.NL_MISSING_DOUBLE;
         if (!Is3d() || other == null || !other.Is3d() || !VerticalDistance(other, out vd))
            return false;
         double hd = Inverse(other);
         // For example, horizontal 3 and vertical 4 give a slope distance of 5.
         slopeDistance = Math.Sqrt(hd * hd + vd * vd);
         return true;
      }

      /// <summary>Angle above the horizon towards the other location.</summary>
      public bool VerticalAngle(NLLocation other, out double verticalAngle)
      {
         double vd;
         verticalAngle = NLConstants.NL_MISSING_DOUBLE;
         if (!Is3d() || other == null || !other.Is3d() || !VerticalDistance(other, out vd))
            return false;
         // Two points at the same position get a missing angle from RobustAtan2, so the method
         // returns false rather than a zero angle.
         double angle = NLMath.RobustAtan2(vd, Inverse(other));
         if (NLConstants.IsMissingValue(angle))
            return false;
         verticalAngle = angle;
         return true;
      }

      /// <summary>The location at the given azimuth and horizontal distance; its elevation is this one's, or missing.</summary>
      public NLLocation Traverse2D(double azimuth, double horizontalDistance, bool keepElevation = true)
      {
         if (!IsValid())
            return GetInvalidLoc();
         // The azimuth runs from the x axis as in Inverse: azimuth 0 moves along +x and PI/2 along
         // +y.
         return new NLLocation(x + horizontalDistance * Math.Cos(azimuth), y + horizontalDistance * Math.Sin(azimuth),
            keepElevation ? z : NLConstants.NL_MISSING_DOUBLE);
      }

      public NLLocation Traverse3D(double azimuth, double horizontalDistance, double verticalDistance)
      {
         // The point is built without this point's z, so the new elevation comes only from adding
         // the vertical distance below; if either value is missing, z stays missing.
         NLLocation result = Traverse2D(azimuth, horizontalDistance, false);
         if (result.IsValid() && IsVerticalValid() && !NLConstants.IsMissingValue(verticalDistance))
            result.z = z + verticalDistance;
         return result;
      }

      /// <summary>The coordinate differences a - b; a difference with a missing coordinate is missing.</summary>
      public static NLLocation operator -(NLLocation a, NLLocation b)
      {
         Func<double, double, double> d = (u, v) => NLConstants.IsMissingValue(u) || NLConstants.IsMissingValue(v) ? NLConstants.NL_MISSING_DOUBLE : u - v;
         // Each axis is handled on its own, so a 2D point minus a 3D one gives a difference with a
         // missing z.
         return new NLLocation(d(a.x, b.x), d(a.y, b.y), d(a.z, b.z));
      }
   }
}
