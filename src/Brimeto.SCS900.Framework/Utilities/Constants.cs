namespace Brimeto.SCS900.Framework.Utilities
{
   public static class ConstantsHelper
   {
      /// <summary>Three values separated by commas, one record of the raw data output.</summary>
      public const string FORMAT_STRING_COMMA_SPECIFIER_3 = "{0},{1},{2}";
   }

   public static class ComponentModelConstants
   {
      /// <summary>Type name of a text column.</summary>
      public const string SYSTEM_STRING = "System.String";
   }
}
