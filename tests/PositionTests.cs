/*
 * Checks how TSShotData is reset and how TsSetupRecord stores setup points, target info and the
 * traverse setup index. The record tests save through the ITsSetupRecord interface, read back by
 * point index, and check counts and flags.
 */
using Brimeto.SCS900.Framework.Data;
using Brimeto.SCS900.Framework.Position;
using Xunit;

namespace SCS900.Tests
{
   public class PositionTests
   {
      [Fact]
      public void InvalidatedShotHasNoReadingAndIsNotValid()
      {
         // Every field starts away from its reset value, so the test can see Invalidate change it.
         TSShotData shot = new TSShotData { m_dRawSlopeDistance = 12.5, m_dHorizontalDistance = 12.0, m_bValidData = true, m_bAngleOnly = true };
         shot.Invalidate();
         // Both distances are set to the same -9.99e+27 used elsewhere for unset readings, and
         // both flags are cleared.
         Assert.Equal(-9.99e+27, shot.m_dRawSlopeDistance);
         Assert.Equal(-9.99e+27, shot.m_dHorizontalDistance);
         Assert.False(shot.m_bValidData);
         Assert.False(shot.m_bAngleOnly);
      }

      [Fact]
      public void SetupRecordGivesBackTheSavedPointsAndTargets()
      {
         ITsSetupRecord record = new TsSetupRecord();
         // The station is saved at index 0 and the backsight at index 1. The target info and the
         // repetition shot that follow are attached to index 1.
         record.SaveTsStationSetupPoint(TsSetupDataAttributes.TsSetupPoint, 0,
            new JOB_TS_SETUP_POINT { ePointRecSubType = jobPointSubType.ptsType_TS_StationPoint, wzPointName = "STN", dInstrumentHeight = 1.55 }, 0);
         record.SaveTsStationSetupPoint(TsSetupDataAttributes.TsSetupPoint, 1,
            new JOB_TS_SETUP_POINT { ePointRecSubType = jobPointSubType.ptsType_TS_BackSightPoint, wzPointName = "BS", dTargetHeight = 1.8 }, 1);
         record.SaveTsSetupPointTargetInfo(TsSetupDataAttributes.TsSetupPointTargetInfo, 1,
            new JOB_TS_SETUP_POINT_TARGET_INFO { ePrismType = PrismTypes.Custom, dPrismConstant = 0.03 });
         record.SaveTsSetupRepetitionShot(TsSetupDataAttributes.TsReptitionShot, 1, 0, new JOB_REPETITION_SHOT { dHA = 1.0 });

         // Target info and repetition shots do not add points, so the count stays at the two saved
         // points.
         Assert.Equal(2, record.SetupPointCount);
         int pointIndex = -1;
         // The pointIndex passed in by ref comes back set to the index that was read.
         JOB_TS_SETUP_POINT backsight = record.TempTsStationSetupPoint(1, ref pointIndex);
         Assert.Equal(1, pointIndex);
         Assert.Equal("BS", backsight.wzPointName);
         Assert.Equal(1.8, backsight.dTargetHeight);
         // The test expects the prism type saved as Custom to read back equal to NLNR_CUSTOM.
         Assert.Equal(PrismTypes.NLNR_CUSTOM, record.TempTsStationSetupPointTargetInfo(1).ePrismType);
         Assert.Equal(0.03, record.TempTsStationSetupPointTargetInfo(1).dPrismConstant);
         // No extra target info was saved for index 1, so the lookup fails.
         Assert.False(record.GetTsStationSetupPointTargetExtraInfo(1, out _));
      }

      [Fact]
      public void TraverseSetupHasNoIndexUntilSetAndIsDeactivatedOnce()
      {
         TsSetupRecord record = new TsSetupRecord();
         int index = -1;
         // Before any index is set, the getter reports that there is none.
         Assert.False(record.GetTsTraverseSetupRecordIndex(ref index));
         record.SetTsTraverseSetupRecordIndex(3);
         Assert.True(record.GetTsTraverseSetupRecordIndex(ref index));
         Assert.Equal(3, index);

         // The first deactivation succeeds and clears IsActive. A second one finds the setup
         // already inactive and returns false.
         Assert.True(record.DeactivateTsTraverseSetup());
         Assert.False(record.IsActive);
         Assert.False(record.DeactivateTsTraverseSetup());
      }
   }
}
