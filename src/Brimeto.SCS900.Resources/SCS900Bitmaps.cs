using System.Drawing;
using Brimeto.Notelib;

namespace Brimeto.SCS900.Resources
{
   /// <summary>The pictures of the program: blank placeholders. Each call gives a new bitmap, which the caller owns.</summary>
   public static class SCS900Bitmaps
   {
      private static NLSmartBitmap Blank() => new NLSmartBitmap(new Bitmap(16, 16));

      public static NLSmartBitmap InstrumentPoint => Blank();
      public static NLSmartBitmap BacksightPoint => Blank();
      public static NLSmartBitmap ForesightPoint => Blank();
      public static NLSmartBitmap In_Tolerance => Blank();
      public static NLSmartBitmap Out_Of_Tolerance => Blank();
   }
}
