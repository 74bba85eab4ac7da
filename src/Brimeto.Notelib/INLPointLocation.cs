namespace Brimeto.Notelib
{
   /// <summary>An object that stands at a location.</summary>
   public interface INLPointLocation
   {
      NLLocation Location { get; }
   }
}
