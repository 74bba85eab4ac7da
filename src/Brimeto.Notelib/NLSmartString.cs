/*
 * Wraps display text that is never null: the constructor turns null into the empty string, and the
 * factories format values with the current culture. Equality is an ordinal text comparison. The
 * operators go through Equals, so two null references are equal and null never equals a value.
 * NLFixedTextSmartString adds no behaviour and only marks text as fixed.
 */
using System;
using System.Globalization;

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

      public static NLFixedTextSmartString FromFixedText(string text)
      {
         return new NLFixedTextSmartString(text);
      }

      public static NLSmartString From(object value)
      {
         return new NLSmartString(Convert.ToString(value, CultureInfo.CurrentCulture));
      }

      public static NLSmartString From(IFormattable value, string format)
      {
         // A null value gives empty text rather than an exception.
         return new NLSmartString(value == null ? null : value.ToString(format, CultureInfo.CurrentCulture));
      }

      public static bool IsNullOrEmpty(NLSmartString value)
      {
         return value == null || value.IsEmpty();
      }

      public bool IsEmpty()
      {
         return m_text.Length == 0;
      }

      public override bool Equals(object obj)
      {
         NLSmartString other = obj as NLSmartString;
         // Only the text is compared, so a fixed-text string and a plain one holding the same text
         // are equal.
         return other != null && string.Equals(m_text, other.m_text, StringComparison.Ordinal);
      }

      public override int GetHashCode()
      {
         return m_text.GetHashCode();
      }

      public static bool operator ==(NLSmartString a, NLSmartString b)
      {
         return ReferenceEquals(a, b) || (!ReferenceEquals(a, null) && a.Equals(b));
      }

      public static bool operator !=(NLSmartString a, NLSmartString b)
      {
         return !(a == b);
      }

      public override string ToString()
      {
         return m_text;
      }
   }

   /// <summary>Text that is shown as it is (names, numbers), not translated.</summary>
   public class NLFixedTextSmartString : NLSmartString
   {
      public NLFixedTextSmartString(string text)
         : base(text)
      {
      }
   }
}
