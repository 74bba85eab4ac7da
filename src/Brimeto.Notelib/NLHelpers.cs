using System;
using System.IO;
using System.Linq;

namespace Brimeto.Notelib
{
   public static class NLHelpers
   {
      /// <summary>Milliseconds since start, as the unsigned tick count that wraps round.</summary>
      public static uint SafeGetTickCount()
      {
         return unchecked((uint)Environment.TickCount);
      }
   }

   public static class NLHelper
   {
      // Slope heights are measured from the ground mark to the rim of the target, this far from its axis.
      private const double SLOPE_HEIGHT_RADIUS = 0.091;

      public static double GetMinSlopeHeight()
      {
         return SLOPE_HEIGHT_RADIUS;
      }

      public static double ConvertSlopeToVerticalHeight(double slopeHeight)
      {
         if (NLConstants.IsMissingValue(slopeHeight) || slopeHeight < SLOPE_HEIGHT_RADIUS)
            return slopeHeight;
         return Math.Sqrt(slopeHeight * slopeHeight - SLOPE_HEIGHT_RADIUS * SLOPE_HEIGHT_RADIUS);
      }

      public static double ConvertVerticalToSlopeHeight(double verticalHeight)
      {
         if (NLConstants.IsMissingValue(verticalHeight))
            return verticalHeight;
         return Math.Sqrt(verticalHeight * verticalHeight + SLOPE_HEIGHT_RADIUS * SLOPE_HEIGHT_RADIUS);
      }

      /// <summary>The characters of the name that a file name may not hold; empty when none.</summary>
      public static string GetInvalidFileNameChars(string fileName)
      {
         char[] invalid = Path.GetInvalidFileNameChars();
         return new string((fileName ?? string.Empty).Where(c => invalid.Contains(c)).Distinct().ToArray());
      }
   }
}
