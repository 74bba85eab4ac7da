namespace Brimeto.SCS900.Framework.Converter
{
   public static class Constants
   {
      /// <summary>Text before a precision field: the precision reads 1:N.</summary>
      public const string INIT_TEXT = "1:";
      public const string SCS900_TRAVERSE_REPORT_RPC = "traverse.dat";
      public const string ROCVN_TRAVERSE_REPORT_RPC = "TraverseReport.xml";
      /// <summary>Data key of the station setup results to save.</summary>
      public const string NLW_SAVE_SETUP_RESULTS = "NLW_SAVE_SETUP_RESULTS";
   }
}
