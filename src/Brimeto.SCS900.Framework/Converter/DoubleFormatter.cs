/*
 * Formats and parses one kind of number, fixed at construction. The constructor reduces a
 * DoubleFormatTypes value to a Kind and a default decimal count. ToString picks the text by Kind,
 * and FromString reverses it, turning degrees back into radians before applying the optional
 * validator. SplitDms is shared with Formatters for the port output.
 */
using System;
using System.Globalization;
using System.Text.RegularExpressions;
using Brimeto.Notelib;
using Brimeto.SCS900.Framework.Converter.Validators;

namespace Brimeto.SCS900.Framework.Converter
{
   /// <summary>Formatter of one kind of number: angles (radians) as degrees-minutes-seconds or decimal degrees; accuracies in seconds;
   /// distances and coordinates in metres; plain numbers. Text is written and read in the invariant culture.</summary>
   public class DoubleFormatter : IDoubleFormatter
   {
      /// <summary>
      /// Number and Metres differ only in the unit suffix; Dms and Degrees take radians; Seconds
      /// prints the value as given.
      /// </summary>
      private enum Kind { Number, Dms, Degrees, Seconds, Metres }

      private static readonly CultureInfo s_culture = CultureInfo.InvariantCulture;
      private readonly Kind m_kind;
      private readonly int m_decimals;
      private readonly IValidator<double> m_validator;

      public DoubleFormatter(DoubleFormatTypes type, IValidator<double> validator)
      {
         m_validator = validator;
         // Any type not named in the switch, which covers most distance and coordinate types,
         // stays metres with 3 decimals.
         m_kind = Kind.Metres;
         m_decimals = 3;
         switch (type)
         {
            case DoubleFormatTypes.NONE: case DoubleFormatTypes.DECIMAL: case DoubleFormatTypes.NoThousandSeparator:
            case DoubleFormatTypes.TableCell_GenericNumber: case DoubleFormatTypes.Label_Std:
               m_kind = Kind.Number; break;
            case DoubleFormatTypes.DECIMAL_PLACES_1: m_kind = Kind.Number; m_decimals = 1; break;
            case DoubleFormatTypes.DECIMAL_PLACES_4: m_kind = Kind.Number; m_decimals = 4; break;
            case DoubleFormatTypes.ScaleFactor: case DoubleFormatTypes.DFT_SCALEFACTOR: case DoubleFormatTypes.DoubleDefaultEditFormat:
               m_kind = Kind.Number; m_decimals = 8; break;
            case DoubleFormatTypes.Angle: case DoubleFormatTypes.ANGLE: case DoubleFormatTypes.HorizontalAngle:
            case DoubleFormatTypes.VerticalAngle: case DoubleFormatTypes.ZenithAngle: case DoubleFormatTypes.SCSAngle:
            case DoubleFormatTypes.AngleDelta: case DoubleFormatTypes.AngleTolerance: case DoubleFormatTypes.DBLFMT_TS_REDO_SETUP_HZ_ANGLE:
               m_kind = Kind.Dms; m_decimals = 0; break;
            case DoubleFormatTypes.AccAngleInSecPrecRound0: m_kind = Kind.Seconds; m_decimals = 0; break;
            case DoubleFormatTypes.ANGLE_DECIMAL_1: m_kind = Kind.Degrees; m_decimals = 4; break;
            case DoubleFormatTypes.DECIMAL_ANGLE_CONTROL_CONTROL: m_kind = Kind.Degrees; m_decimals = 4; break;
            case DoubleFormatTypes.DISTANCE_2: case DoubleFormatTypes.TWO_DECIMAL_POSTIVE_ONLY_FIELD_FORMAT:
            case DoubleFormatTypes.D2Filler_D1UserDistanceUnit:
               m_decimals = 2; break;
            case DoubleFormatTypes.X4Y4Z4: m_decimals = 4; break;
            case DoubleFormatTypes.DISTANCE_5: m_decimals = 5; break;
         }
         // Only a call with no validator gets the non-negative rule; a validator passed in
         // replaces it.
         if (type == DoubleFormatTypes.TWO_DECIMAL_POSTIVE_ONLY_FIELD_FORMAT && m_validator == null)
            m_validator = new MinValidator<double>(0.0);
      }

      public NLSmartString ToString(double value)
      {
         return ToString(value, false, false, -1);
      }

      public NLSmartString ToString(double value, bool editable)
      {
         return ToString(value, editable, false, -1);
      }

      public NLSmartString ToString(double value, bool editable, bool showUnits)
      {
         return ToString(value, editable, showUnits, -1);
      }

      /// <summary>The value as text; a missing value is "?" (empty in an editable field). decimals &lt; 0 takes the kind's own.</summary>
      public NLSmartString ToString(double value, bool editable, bool showUnits, int decimals)
      {
         // Editable fields get empty text here so the user can type a value in place of the
         // missing one.
         if (NLConstants.IsMissingValue(value) || double.IsNaN(value) || double.IsInfinity(value))
            return editable ? NLSmartString.FromFixedText(string.Empty) : NLConstants.NL_MISSING_SMARTSTRING;
         if (decimals < 0)
            decimals = m_decimals;
         // The decimal count becomes a fixed-point format: 3 gives F3, so 12.3456 prints as
         // 12.346.
         string fixedFormat = "F" + decimals;
         string text;
         switch (m_kind)
         {
            case Kind.Dms:
               int d, m;
               double s;
               // The sign is taken off before splitting and put back as a leading minus: 0.5 rad
               // is 103132 seconds, or 28°38'52", and -0.5 rad gives -28°38'52".
               SplitDms(Math.Abs(value), decimals, out d, out m, out s);
               string sec = s.ToString(fixedFormat, s_culture);
               // Seconds under 10 get a zero in front, so 5.3 with one decimal shows as 05.3,
               // matching the two-digit minutes.
               text = string.Format(s_culture, "{0}{1}°{2:00}'{3}{4}\"", value < 0 ? "-" : "", d, m, s < 10 ? "0" : "", sec);
               break;
            case Kind.Degrees:
               // Pi/4 with 4 decimals gives 45.0000°.
               text = (value * 180.0 / Math.PI).ToString(fixedFormat, s_culture) + "°";
               break;
            case Kind.Seconds:
               text = value.ToString(fixedFormat, s_culture) + "\"";
               break;
            default:
               // The m suffix is shown only when asked for and only for the Metres kind.
               text = value.ToString(fixedFormat, s_culture) + (showUnits && m_kind == Kind.Metres ? " m" : "");
               break;
         }
         return NLSmartString.FromFixedText(text);
      }

      /// <summary>Reads typed text back; angles may be typed as d°m's", "d m s" or decimal degrees.
      /// Throws FormatException for text that is no number or a value the validator refuses.</summary>
      public double FromString(string text)
      {
         string t = (text ?? string.Empty).Trim();
         double value;
         if (m_kind == Kind.Dms)
         {
            // The groups are sign, degrees, optional minutes after ° or a space, and optional
            // seconds after ', ′ or a space; 12°30'15", 12 30 15 and 12.5 all match.
            Match match = Regex.Match(t, "^(-?)(\\d+(?:\\.\\d+)?)(?:[° ]\\s*(\\d+(?:\\.\\d+)?)(?:['′ ]\\s*(\\d+(?:\\.\\d+)?)[\"″]?)?['′]?)?°?$");
            if (!match.Success)
               throw new FormatException(text);
            // Absent groups count as zero: 12°30'15" is 12 + 30/60 + 15/3600 = 12.5042 degrees,
            // then radians, with the sign applied to the whole.
            double deg = Parse(match.Groups[2].Value) + Parse(match.Groups[3].Value) / 60.0 + Parse(match.Groups[4].Value) / 3600.0;
            value = (match.Groups[1].Value == "-" ? -deg : deg) * Math.PI / 180.0;
         }
         else
         {
            // Unit marks typed after the number are dropped, so 12.5 m reads as 12.5; null text
            // was made empty above and fails here.
            t = t.TrimEnd('m', '°', '"', ' ');
            if (!double.TryParse(t, NumberStyles.Float, s_culture, out value))
               throw new FormatException(text);
            if (m_kind == Kind.Degrees)
               value = value * Math.PI / 180.0;
         }
         // The validator sees the stored value, which is radians for angles, not the typed number.
         if (m_validator != null && !m_validator.IsValid(value))
            throw new FormatException(text);
         return value;
      }

      private static double Parse(string text)
      {
         return text.Length == 0 ? 0.0 : double.Parse(text, s_culture);
      }

      /// <summary>Splits an angle (radians, not negative) into degrees, minutes and seconds rounded to the decimals.</summary>
      internal static void SplitDms(double angle, int decimals, out int degrees, out int minutes, out double seconds)
      {
         // 648000/pi turns radians into arc seconds (180 × 3600 / pi); rounding the total first
         // keeps the seconds below 60, so 59.6" at 0 decimals carries into the next minute.
         double total = Math.Round(angle * 648000.0 / Math.PI, decimals);
         degrees = (int)(total / 3600.0);
         total -= degrees * 3600.0;
         minutes = (int)(total / 60.0);
         // Rounded again to clear the error left by subtracting the whole minutes.
         seconds = Math.Round(total - minutes * 60.0, decimals);
      }
   }
}
