/*
 * Plain value structs that group the job records of a total-station setup; with no constructors,
 * each starts with null strings and zero numbers until its fields are filled.
 */
namespace Brimeto.SCS900.Framework.Data
{
   /// <summary>Job records saved with a total-station setup.</summary>
   public struct JOB_OPERATOR_INFO
   {
      public string wzName;
      public jobOperatorLevels eLevel;
   }

   public struct JOB_WORKORDER_INFO
   {
      public string wzWOName;
   }

   public struct JOB_ATMOSPHERE_INFO
   {
      public double dPressure, dTemperature, dPPM;
   }

   public struct JOB_NETWORK_MEASUREMENT_INFO
   {
      public ushort iFaceOrder, iRoundOrder, iNumRounds;
      public double dHATol, dHDTol;
   }

   public struct JOB_TOTAL_STATION_INFO
   {
      /// <summary>
      /// The accuracies are text here; JOB_TOTAL_STATION_ACCURACY keeps the angle accuracies as
      /// numbers.
      /// </summary>
      public string wzModel, wzSerialNumber, wzFirmwareVersion, wzHorzAngleAccuracy, wzVertAngleAccuracy;
   }

   public struct JOB_TOTAL_STATION_ACCURACY
   {
      public double dHorzAngleAccuracy, dVertAngleAccuracy;
      /// <summary>
      /// The Prism and DR figures come as a mm and ppm pair for each of single, continuous and
      /// tracking.
      /// </summary>
      public double dPrismSingleEDMAccuracyMM, dPrismSingleEDMAccuracyPPM, dPrismContinuousEDMAccuracyMM, dPrismContinuousEDMAccuracyPPM, dPrismTrackingEDMAccuracyMM, dPrismTrackingEDMAccuracyPPM;
      public double dDRSingleEDMAccuracyMM, dDRSingleEDMAccuracyPPM, dDRContinuousEDMAccuracyMM, dDRContinuousEDMAccuracyPPM, dDRTrackingEDMAccuracyMM, dDRTrackingEDMAccuracyPPM;
   }
}
