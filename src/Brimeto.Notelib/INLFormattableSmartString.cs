namespace Brimeto.Notelib
{
   /// <summary>A value that shows itself to the user as a smart string.</summary>
   public interface INLFormattableSmartString
   {
      NLSmartString ToSmartString();
   }
}
