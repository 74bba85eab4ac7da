/*
 * Holds one station setup in memory. Each kind of per-point data sits in its own dictionary keyed
 * by point index, attributes sit in a dictionary keyed by attribute kind, and flags track whether
 * the setup is still active and whether it was saved. SaveTsStationSetupPoint must come before the
 * repetition shots for an index, because it creates that index's shot list and
 * SaveTsSetupRepetitionShot reads it. Saving again under the same index or attribute replaces the
 * earlier value.
 */
using System.Collections.Generic;
using Brimeto.SCS900.Framework.Data;

namespace Brimeto.SCS900.Framework.Position
{
   /// <summary>A station setup record kept in memory by the job database; points and their data by point index.</summary>
   public class TsSetupRecord : ITsSetupRecord
   {
      private readonly Dictionary<int, JOB_TS_SETUP_POINT> m_points = new Dictionary<int, JOB_TS_SETUP_POINT>();
      private readonly Dictionary<int, JOB_TS_SETUP_POINT_TARGET_INFO> m_targetInfos = new Dictionary<int, JOB_TS_SETUP_POINT_TARGET_INFO>();
      private readonly Dictionary<int, JOB_TS_SETUP_POINT_TARGET_EXTRA_INFO> m_targetExtraInfos = new Dictionary<int, JOB_TS_SETUP_POINT_TARGET_EXTRA_INFO>();
      private readonly Dictionary<int, JOB_TS_SETUP_POINT_DRTARGET_OFFSET> m_drTargetOffsets = new Dictionary<int, JOB_TS_SETUP_POINT_DRTARGET_OFFSET>();
      private readonly Dictionary<int, List<JOB_REPETITION_SHOT>> m_repetitionShots = new Dictionary<int, List<JOB_REPETITION_SHOT>>();
      private readonly Dictionary<TsSetupDataAttributes, object> m_attributes = new Dictionary<TsSetupDataAttributes, object>();
      /// <summary>
      /// -1 means no traverse setup index has been set; GetTsTraverseSetupRecordIndex reports false
      /// for any negative value.
      /// </summary>
      private int m_traverseSetupIndex = -1;

      /// <summary>False once the setup is deactivated (a traverse setup taken back).</summary>
      public bool IsActive { get; private set; } = true;

      /// <summary>True once the record has been saved to the job.</summary>
      public bool IsSaved { get; private set; }

      /// <summary>
      /// Counts points only; target info or offsets saved for an index that has no point are not
      /// counted.
      /// </summary>
      public int SetupPointCount => m_points.Count;

      public JOB_TS_SETUP_POINT TempTsStationSetupPoint(int index, ref int setupPointIndex)
      {
         setupPointIndex = index;
         // The dictionary indexer throws KeyNotFoundException when no point was saved under index.
         return m_points[index];
      }

      public JOB_TS_SETUP_POINT_TARGET_INFO TempTsStationSetupPointTargetInfo(int index)
      {
         // A missing index yields a default struct: ePrismType is None (zero), the numbers are
         // zero and the custom name is null.
         m_targetInfos.TryGetValue(index, out JOB_TS_SETUP_POINT_TARGET_INFO info);
         return info;
      }

      public bool GetTsStationSetupPointTargetExtraInfo(int index, out JOB_TS_SETUP_POINT_TARGET_EXTRA_INFO extraInfo)
      {
         return m_targetExtraInfos.TryGetValue(index, out extraInfo);
      }

      public bool GetTsTraverseSetupRecordIndex(ref int index)
      {
         if (m_traverseSetupIndex < 0)
            return false;
         index = m_traverseSetupIndex;
         return true;
      }

      public void SetTsTraverseSetupRecordIndex(int index) => m_traverseSetupIndex = index;

      public void SaveAttributesToTsSetupRecord(TsSetupDataAttributes attribute, object value) => m_attributes[attribute] = value;

      /// <summary>A setup of a traverse: its points are saved as the station, the backsight (the setup's reference) and the foresight.</summary>
      public bool IsTraverse { get; set; }

      public void SaveTsStationSetupPoint(TsSetupDataAttributes attribute, int index, JOB_TS_SETUP_POINT point, int repetitionShotCount)
      {
         // In a traverse, a subtype below ptsType_TS_StationPoint is replaced: index 0 becomes the
         // station, a ReferencePoint at any other index becomes the backsight, and anything else
         // becomes the foresight. For example, index 2 with ReferencePoint is saved as
         // ptsType_TS_BackSightPoint.
         if (IsTraverse && point.ePointRecSubType < jobPointSubType.ptsType_TS_StationPoint)
            point.ePointRecSubType = index == 0 ? jobPointSubType.ptsType_TS_StationPoint
               : point.ePointRecSubType == jobPointSubType.ReferencePoint ? jobPointSubType.ptsType_TS_BackSightPoint : jobPointSubType.ptsType_TS_ForeSightPoint;
         m_points[index] = point;
         // A fresh list replaces any shots saved before, so saving a point again drops its shots.
         m_repetitionShots[index] = new List<JOB_REPETITION_SHOT>(repetitionShotCount);
      }

      public void SaveTsSetupDrTargetOffset(TsSetupDataAttributes attribute, int index, JOB_TS_SETUP_POINT_DRTARGET_OFFSET offset) => m_drTargetOffsets[index] = offset;

      public void SaveTsSetupPointTargetInfo(TsSetupDataAttributes attribute, int index, JOB_TS_SETUP_POINT_TARGET_INFO targetInfo) => m_targetInfos[index] = targetInfo;

      public void SaveTsSetupPointTargetExtraInfo(TsSetupDataAttributes attribute, int index, JOB_TS_SETUP_POINT_TARGET_EXTRA_INFO extraInfo) => m_targetExtraInfos[index] = extraInfo;

      public void SaveTsSetupRepetitionShot(TsSetupDataAttributes attribute, int index, int shotIndex, JOB_REPETITION_SHOT shot)
      {
         List<JOB_REPETITION_SHOT> shots = m_repetitionShots[index];
         // A shotIndex inside the list replaces that shot and any other index appends; with two
         // shots stored, a shotIndex of 5 is kept at position 2.
         if (shotIndex < shots.Count)
            shots[shotIndex] = shot;
         else
            shots.Add(shot);
      }

      public bool DeactivateTsTraverseSetup()
      {
         // Only the first call deactivates the setup and returns true; later calls return false.
         if (!IsActive)
            return false;
         IsActive = false;
         return true;
      }

      public void SaveTsSetup() => IsSaved = true;

      // The record lives in memory only; there is nothing to release.
      public void UnloadTsSetup()
      {
      }
   }
}
