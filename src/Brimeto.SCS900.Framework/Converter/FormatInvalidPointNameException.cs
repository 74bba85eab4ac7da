using System;
using Brimeto.Notelib;

namespace Brimeto.SCS900.Framework.Converter
{
   /// <summary>Typed text that is not a valid point name.</summary>
   public class FormatInvalidPointNameException : FormatException
   {
      public FormatInvalidPointNameException(NLSmartString message)
         : base(message.ToString())
      {
      }
   }
}
