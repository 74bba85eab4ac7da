/*
 * Wraps a Bitmap and owns it: Dispose disposes the bitmap and clears the property, so a second
 * Dispose does nothing.
 */
using System;
using System.Drawing;

namespace Brimeto.Notelib
{
   /// <summary>A picture shown by a control.</summary>
   public class NLSmartBitmap : IDisposable
   {
      public NLSmartBitmap(Bitmap bitmap)
      {
         Bitmap = bitmap;
      }

      public Bitmap Bitmap { get; private set; }

      public void Dispose()
      {
         if (Bitmap != null)
            Bitmap.Dispose();
         Bitmap = null;
      }
   }
}
