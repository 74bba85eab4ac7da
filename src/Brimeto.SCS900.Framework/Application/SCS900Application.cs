/*
 * Implements IApplication for the program on a PC. Feature queries answer fixed values, while
 * logging is real: there is one ApplicationLogger per name in a dictionary, and all of them append
 * to SCS900.log in DataFolder. ConfigureLogger goes through GetApplicationLogger, so configuring a
 * name before any use creates its logger.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using Brimeto.SCS900.Framework.Data;
using Brimeto.SCS900.Framework.Sounds;
using Brimeto.SCS900.Framework.Utilities;

namespace Brimeto.SCS900.Framework.Application
{
   /// <summary>The program on a PC. No option is installed and no module is licensed; the instrument is not emulated.</summary>
   public class SCS900Application : IApplication
   {
      private readonly IComponentController m_componentController;
      private readonly ISoundManager m_soundManager = new SoundManager();
      private readonly Dictionary<string, ApplicationLogger> m_loggers = new Dictionary<string, ApplicationLogger>();

      public SCS900Application(IComponentController componentController)
      {
         m_componentController = componentController;
      }

      /// <summary>The program data folder: SCS900 under the user's application data folder.</summary>
      public static string DataFolder
      {
         get
         {
            // The folder is created on each read; CreateDirectory does nothing when it exists, so
            // callers can write into the path at once.
            string folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "SCS900");
            Directory.CreateDirectory(folder);
            return folder;
         }
      }

      public bool Emulated
      {
         get { return false; }
      }

      public string PlatformInternalName
      {
         get { return Utilities.Application.PlatformInternalName; }
      }

      public Version ProgramVersion
      {
         // The version of the assembly that holds this class.
         get { return typeof(SCS900Application).Assembly.GetName().Version; }
      }

      /// <summary>The main window; Program sets it once the window is made.</summary>
      public Form MainForm { get; set; }

      public IComponentController ComponentController
      {
         get { return m_componentController; }
      }

      public ISoundManager SoundManager
      {
         get { return m_soundManager; }
      }

      public bool IsOptionInstalled(string option)
      {
         return false;
      }

      public string GetOptionValue(string option)
      {
         return string.Empty;
      }

      public bool VerifyLicensedForModule(SCS900AppModules module)
      {
         return false;
      }

      public IApplicationLogger GetApplicationLogger(string name)
      {
         // The lock keeps two threads from both adding the same name, which would make
         // Dictionary.Add throw.
         lock (m_loggers)
         {
            ApplicationLogger logger;
            if (!m_loggers.TryGetValue(name, out logger))
            {
               // Every logger shares the one file, and ApplicationLogger's static lock orders
               // their writes.
               logger = new ApplicationLogger(name, Path.Combine(DataFolder, "SCS900.log"));
               m_loggers.Add(name, logger);
            }
            return logger;
         }
      }

      /// <summary>
      /// The cast holds because GetApplicationLogger only creates ApplicationLogger instances; a
      /// new logger starts at StandardLogging and then takes the level given.
      /// </summary>
      public void ConfigureLogger(string name, LoggingLevels level)
      {
         ((ApplicationLogger)GetApplicationLogger(name)).Level = level;
      }
   }
}
