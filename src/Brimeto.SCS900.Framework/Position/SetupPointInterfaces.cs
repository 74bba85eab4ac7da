/*
 * Declares the contract for a total station setup: read-only setup points, traverse point sets,
 * and ITsSetupRecord, which stores per-index points, target info, extra target info, DR target
 * offsets and repetition shots in the JOB_ structs below. Save calls take a TsSetupDataAttributes
 * naming the kind of data. The Temp and Get calls read data back by the same point index.
 */
using Brimeto.Notelib;
using Brimeto.SCS900.Driver.Instrument;
using Brimeto.SCS900.Framework.Data;

namespace Brimeto.SCS900.Framework.Position
{
   /// <summary>A point of a station setup: the station, a backsight or a foresight.</summary>
   public interface ITSSetupPoint
   {
      string PointName { get; }

      string PointCode { get; }

      NLLocation Location { get; }

      TSSetupPointType PointType { get; }

      /// <summary>Instrument height of the station, target height of the other points.</summary>
      double Height { get; }
   }

   /// <summary>One setup of a traverse: station, backsight and foresight.</summary>
   public interface ITSTraversePointSet
   {
      ITSSetupPoint StationPoint { get; }

      ITSSetupPoint BacksightPoint { get; }

      ITSSetupPoint ForesightPoint { get; }
   }

   /// <summary>Attributes a station setup record is saved with.</summary>
   public enum TsSetupDataAttributes
   {
      OperatorInfo, WorkOrderInfo, TsAtmosphereInfo, TsNetworkMeasurementInfo, TSInfo, TsAccuracy,
      TsSetupPointCount, TsSetupPoint, TsDRTargetOffset, TsSetupPointTargetInfo, TsSetupPointTargetExtraInfo,
      TsReptitionShot
   }

   /// <summary>A station (or traverse) setup record of the job: its points, their targets and repetition shots.</summary>
   public interface ITsSetupRecord
   {
      int SetupPointCount { get; }

      /// <summary>
      /// Returns the point saved under index and sets setupPointIndex; TsSetupRecord sets it to
      /// index itself and throws KeyNotFoundException for an index that was never saved.
      /// </summary>
      JOB_TS_SETUP_POINT TempTsStationSetupPoint(int index, ref int setupPointIndex);

      JOB_TS_SETUP_POINT_TARGET_INFO TempTsStationSetupPointTargetInfo(int index);

      /// <summary>
      /// Returns false, with extraInfo left at its default, when no extra info was saved for index.
      /// </summary>
      bool GetTsStationSetupPointTargetExtraInfo(int index, out JOB_TS_SETUP_POINT_TARGET_EXTRA_INFO extraInfo);

      /// <summary>
      /// Writes the traverse setup index into index only when one is set, and returns whether it
      /// did; on false, index keeps the caller's value.
      /// </summary>
      bool GetTsTraverseSetupRecordIndex(ref int index);

      void SetTsTraverseSetupRecordIndex(int index);

      void SaveAttributesToTsSetupRecord(TsSetupDataAttributes attribute, object value);

      /// <summary>
      /// Saving a point starts its repetition shot list, sized by repetitionShotCount, so the shots
      /// for an index must be saved after its point.
      /// </summary>
      void SaveTsStationSetupPoint(TsSetupDataAttributes attribute, int index, JOB_TS_SETUP_POINT point, int repetitionShotCount);

      void SaveTsSetupDrTargetOffset(TsSetupDataAttributes attribute, int index, JOB_TS_SETUP_POINT_DRTARGET_OFFSET offset);

      void SaveTsSetupPointTargetInfo(TsSetupDataAttributes attribute, int index, JOB_TS_SETUP_POINT_TARGET_INFO targetInfo);

      void SaveTsSetupPointTargetExtraInfo(TsSetupDataAttributes attribute, int index, JOB_TS_SETUP_POINT_TARGET_EXTRA_INFO extraInfo);

      void SaveTsSetupRepetitionShot(TsSetupDataAttributes attribute, int index, int shotIndex, JOB_REPETITION_SHOT shot);

      bool DeactivateTsTraverseSetup();

      void SaveTsSetup();

      void UnloadTsSetup();
   }

   /// <summary>
   /// One saved setup point: its record type, subtype and precision, design and measured north,
   /// east and elevation, the observation dHA, dVA and dSD, and both target and instrument heights.
   /// </summary>
   public struct JOB_TS_SETUP_POINT
   {
      public jobPointRecType ePointRecType;
      public jobPointSubType ePointRecSubType;
      public jobPrecisionType ePointPrecisionType;
      public string wzPointName;
      public string wzPointDescription;
      public double dDesignN;
      public double dDesignE;
      public double dDesignElv;
      public double dMeasuredN;
      public double dMeasuredE;
      public double dMeasuredElv;
      public double dHA;
      public double dVA;
      public double dSD;
      public double dTargetHeight;
      public double dInstrumentHeight;
      public Driver.Instrument.InstrumentAPIWrapper.SYSTEMTIME gpsTime;
   }

   public struct JOB_TS_SETUP_POINT_TARGET_INFO
   {
      public PrismTypes ePrismType;
      public double dPrismConstant;
      public double dPrismOffset;
      public double dTargetHeight;
      public string wzCustomPrismName;
   }

   public struct JOB_TS_SETUP_POINT_TARGET_EXTRA_INFO
   {
      public InstrumentsInterface.PrismModes ePrismMode;
      public int iPrismId;
      public bool bAutoLock;
   }

   public struct JOB_TS_SETUP_POINT_DRTARGET_OFFSET
   {
      public double dOffset;
   }

   /// <summary>
   /// One repeated observation of a setup point, with the error of each value and the face it was
   /// taken on; SaveTsSetupRepetitionShot stores it by shot index.
   /// </summary>
   public struct JOB_REPETITION_SHOT
   {
      public double dHA;
      public double dVA;
      public double dSD;
      public double dHAError;
      public double dVAError;
      public double dSDError;
      public jobTSFaceType eFaceType;
      public Driver.Instrument.InstrumentAPIWrapper.SYSTEMTIME gpsTime;
   }
}
