using System.Drawing;

namespace Brimeto.Notelib
{
   /// <summary>A picture shown by a control.</summary>
   public class NLSmartBitmap
   {
      public NLSmartBitmap(Bitmap bitmap)
      {
         Bitmap = bitmap;
      }

      public Bitmap Bitmap { get; }
   }
}
