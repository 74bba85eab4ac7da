using System;
using System.Windows.Forms;
using Brimeto.SCS900.Framework.Data;
using Brimeto.SCS900.Framework.Sounds;
using Brimeto.SCS900.Framework.Utilities;

namespace Brimeto.SCS900.Framework.Application
{
   /// <summary>The running program as the driver sees it: options, licences, logging, sounds, components.</summary>
   public interface IApplication
   {
      bool Emulated { get; }
      string PlatformInternalName { get; }
      Version ProgramVersion { get; }
      Form MainForm { get; }
      IComponentController ComponentController { get; }
      ISoundManager SoundManager { get; }
      bool IsOptionInstalled(string option);
      string GetOptionValue(string option);
      bool VerifyLicensedForModule(SCS900AppModules module);
      IApplicationLogger GetApplicationLogger(string name);
      void ConfigureLogger(string name, LoggingLevels level);
   }

   /// <summary>Licensed modules of the program.</summary>
   public enum SCS900AppModules
   {
      Elteza
   }

}

namespace Brimeto.SCS900.Framework
{
   /// <summary>Names of installed program options.</summary>
   public static class ProgramOption
   {
      public const string S10_Remote_Settings = "S10_Remote_Settings";
   }

   /// <summary>Options that open model specific utilities.</summary>
   public enum UtilityModelSpecificOption
   {
      EmulatorInstruments
   }
}
