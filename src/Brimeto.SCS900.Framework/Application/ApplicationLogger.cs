using System;
using System.Globalization;
using System.IO;
using Brimeto.SCS900.Framework.Data;

namespace Brimeto.SCS900.Framework.Application
{
   /// <summary>A named log of the program. The level is a LoggingLevels value or the instrument driver's own level.</summary>
   public interface IApplicationLogger
   {
      void Log(Enum level, object message);
      void LogFormatted(Enum level, string format, params object[] args);
   }

   /// <summary>Appends one line per message to the log text file; LoggingLevels messages above the logger's level are left out.</summary>
   public class ApplicationLogger : IApplicationLogger
   {
      private static readonly object s_fileLock = new object();
      private readonly string m_name;
      private readonly string m_path;

      public ApplicationLogger(string name, string path)
      {
         m_name = name;
         m_path = path;
         Level = LoggingLevels.StandardLogging;
      }

      public LoggingLevels Level { get; set; }

      public void Log(Enum level, object message)
      {
         if (Level == LoggingLevels.Off || (level is LoggingLevels && (LoggingLevels)level > Level))
            return;
         string line = string.Format(CultureInfo.InvariantCulture, "{0:yyyy-MM-dd HH:mm:ss.fff} {1} [{2}] {3}{4}",
            DateTime.Now, m_name, level, message, Environment.NewLine);
         try
         {
            lock (s_fileLock)
               File.AppendAllText(m_path, line);
         }
         catch (IOException)
         {
         }
         catch (UnauthorizedAccessException)
         {
         }
      }

      public void LogFormatted(Enum level, string format, params object[] args)
      {
         Log(level, string.Format(CultureInfo.InvariantCulture, format, args));
      }
   }
}
