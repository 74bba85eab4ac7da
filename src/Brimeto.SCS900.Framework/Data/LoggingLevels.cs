namespace Brimeto.SCS900.Framework.Data
{
   /// <summary>Logging levels, least detail first; a logger writes the messages up to its own level.</summary>
   public enum LoggingLevels
   {
      Off = 0,
      ERROR = 1,
      ErrorLogging = 1,
      StandardLogging = 2,
      syDetails = 3,
      DetailedLogging = 3,
      LEVEL_DEBUG = 4,
      Full = 5
   }
}
