namespace Brimeto.Notelib
{
   /// <summary>A search area; a new one has no bounds and so takes in everything.</summary>
   public class NLExtents
   {
   }
}
