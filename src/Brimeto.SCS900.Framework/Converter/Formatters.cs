using System;
using System.Globalization;
using Brimeto.Notelib;
using Brimeto.SCS900.Framework.Converter.Validators;

namespace Brimeto.SCS900.Framework.Converter
{
   /// <summary>Turns numbers into the text shown to the user and typed text back into numbers.</summary>
   public interface IDoubleFormatter
   {
      NLSmartString ToString(double value);
      NLSmartString ToString(double value, bool editable);
      NLSmartString ToString(double value, bool editable, bool showUnits);
      NLSmartString ToString(double value, bool editable, bool showUnits, int decimals);
      double FromString(string text);
   }

   /// <summary>Gives the formatter of each kind of number.</summary>
   public class Formatters
   {
      private static readonly Formatters s_instance = new Formatters();

      public static Formatters Instance
      {
         get { return s_instance; }
      }

      public static Formatters FormatX
      {
         get { return s_instance; }
      }

      public DoubleFormatter GetDoubleFormatter(DoubleFormatTypes type)
      {
         return new DoubleFormatter(type, null);
      }

      public DoubleFormatter GetDoubleFormatter(DoubleFormatTypes type, IValidator<double> validator)
      {
         return new DoubleFormatter(type, validator);
      }

      /// <summary>Grid azimuths are counted from north, clockwise: the angle is only brought into 0..2 pi.</summary>
      public double AdjustForGridDirection(double angle)
      {
         return NLConstants.IsMissingValue(angle) ? angle : NLMath.Mod2PI(angle);
      }

      public double UnadjustForGridDirection(double angle)
      {
         return AdjustForGridDirection(angle);
      }

      /// <summary>An angle (radians) as DDD.MMSS, the form of the raw data output port.</summary>
      public string FormatComPortOutputAngleInDMS(double angle)
      {
         int d, m;
         double s;
         DoubleFormatter.SplitDms(NLMath.Mod2PI(angle), 0, out d, out m, out s);
         return string.Format(CultureInfo.InvariantCulture, "{0}.{1:00}{2:00}", d, m, s);
      }
   }
}
