using System;
using Brimeto.SCS900.Framework.Converter.Validators;

namespace Brimeto.SCS900.Framework.Converter.Validators
{
   /// <summary>Checks a value typed in by the user.</summary>
   public interface IValidator<T>
   {
      bool IsValid(T value);
   }
}

namespace Brimeto.SCS900.Framework.Converter
{
   /// <summary>Accepts values not below the minimum.</summary>
   public class MinValidator<T> : IValidator<T> where T : IComparable<T>
   {
      private readonly T m_min;

      public MinValidator(T min)
      {
         m_min = min;
      }

      public bool IsValid(T value)
      {
         return value.CompareTo(m_min) >= 0;
      }
   }
}
