/*
 * Defines the marker for unset numbers and unset display text; IsMissingValue compares exactly, so
 * only that exact double counts as missing.
 */
namespace Brimeto.Notelib
{
   /// <summary>Markers for values that are not set.</summary>
   public static class NLConstants
   {
      public const double NL_MISSING_DOUBLE = -9.99e+27;
      public static readonly NLSmartString NL_MISSING_SMARTSTRING = NLSmartString.FromFixedText("?");

      public static bool IsMissingValue(double value)
      {
         return value == NL_MISSING_DOUBLE;
      }
   }
}
