namespace Brimeto.SCS900.Framework.Utilities
{
   /// <summary>Facts about the machine the program runs on.</summary>
   public static class Application
   {
      /// <summary>The platform name the instrument driver is told: the program runs on a PC.</summary>
      public static string PlatformInternalName
      {
         get { return "PC"; }
      }
   }
}
