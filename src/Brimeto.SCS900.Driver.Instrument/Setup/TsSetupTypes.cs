namespace Brimeto.SCS900.Driver.Instrument
{
   /// <summary>How the station setup computes the station from its control points.</summary>
   public enum TsSetupComputingStrategies
   {
      SinglePoint
   }
}
