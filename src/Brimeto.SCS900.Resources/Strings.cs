/*
 * Holds fixed English texts for failures in reading the instrument's well settings and in sending
 * the station setup or its style, including when an instrument option is absent.
 */
namespace Brimeto.SCS900.Resources.Strings
{
   /// <summary>Texts of the driver's log messages.</summary>
   public static class Strings
   {
      public const string NT_WELL_SETTING_NOT_RETRIVED = "The well settings could not be read from the instrument.";
      public const string TS_SETUP_PART0_SEND_FAILED = "Sending the station setup to the instrument failed.";
      public const string TS_SETUP_PART_STYLE_SEND_FAILED = "Sending the setup style to the instrument failed.";
      public const string TS_SETUP_PART_FAILED_NO_OPTION = "The station setup was not sent: the instrument option is not installed.";
   }
}
