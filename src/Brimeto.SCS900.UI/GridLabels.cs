namespace Brimeto.SCS900.UI.GridControl
{
   /// <summary>Fixed texts of grid labels.</summary>
   internal static class GRIDLABELS
   {
      public const string MeasMethod = "Measurement method";
   }
}
