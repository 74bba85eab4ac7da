using System;

namespace Brimeto.Notelib
{
   /// <summary>A piece of text shown to the user.</summary>
   public class NLSmartString
   {
      private readonly string m_text;

      protected NLSmartString(string text)
      {
         m_text = text ?? string.Empty;
      }

      public static readonly NLSmartString Empty = new NLSmartString(string.Empty);

      public static NLSmartString FromFixedText(string text)
      {
         return new NLSmartString(text);
      }

      public static NLSmartString From(object value)
      {
         return new NLSmartString(Convert.ToString(value, System.Globalization.CultureInfo.CurrentCulture));
      }

      public override string ToString()
      {
         return m_text;
      }
   }
}
