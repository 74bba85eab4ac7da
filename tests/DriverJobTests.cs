/*
 * Drives the instrument driver directly against a simulated instrument that is loaded at connect
 * with four named points. Each test connects through the shared Connect helper, and Dispose
 * disconnects afterwards. The tests cover instrument data and accuracy, orienting on a backsight
 * and shooting a design point, and collimation. They also cover startup mode, radio and scratchpad
 * round trips, and resection and backsight checks through TsSetupHelper. Shots are paired with
 * scene points in the order the points follow the station, as ShootTargets pairs shot i with
 * m_targets[i].
 */
using System;
using System.Collections.Generic;
using Brimeto.Notelib;
using Brimeto.SCS900.Driver.Instrument;
using Brimeto.SCS900.Framework.Position;
using Brimeto.SCS900.Resources;
using Xunit;

namespace SCS900.Tests
{
   // The driver as Program.Main starts it, connected over cable to a physical model; the stand-in reads the scene at connect.
   public class DriverJobTests : IDisposable
   {
      private readonly InstrumentsInterface m_ti = InstrumentsInterface.TheInstruments;

      public DriverJobTests()
      {
         ProgramStart.Start();
      }

      public void Dispose() => m_ti.DisconnectFromInstrument(false, false);

      /// <summary>
      /// Each string gives a name, northing, easting and elevation. The NLLocation values in the
      /// tests use the order easting, northing, elevation, so "BS,5150,1000,101.5" is
      /// NLLocation(1000, 5150, 101.5). The station's extra 1.5 matches the instrument height set
      /// in the tests.
      /// </summary>
      private static void Connect() => ProgramStart.Connect("STATION,5000,1000,100,1.5", "BS,5150,1000,101.5", "P2,5000,1080,96.5", "P3,4940,950,100");

      [Fact]
      public void ConnectsToAPhysicalModelReadsItsDataAndDisconnects()
      {
         Connect();
         Assert.False(string.IsNullOrEmpty(m_ti.GetInstrumentName()));
         Assert.False(string.IsNullOrEmpty(m_ti.GetSerialNumber()));
         InstrumentAPIWrapper.ANGLEACCURACY angle = new InstrumentAPIWrapper.ANGLEACCURACY();
         InstrumentAPIWrapper.EDMACCURACY edm = new InstrumentAPIWrapper.EDMACCURACY();
         Assert.True(m_ti.GetAngleAccuracy(ref angle) && angle.dAngleAccuracyHA > 0);
         Assert.True(m_ti.GetEDMAccuracy(ref edm) && edm.dPrismSingleEDMAccuracyMM > 0);
         m_ti.DisconnectFromInstrument(false, false);
         Assert.False(m_ti.ConnectedToInstrument);
         // After disconnecting, the serial number reads back as an empty string rather than the
         // value seen while connected.
         Assert.Equal("", m_ti.GetSerialNumber());
      }

      [Fact]
      public void StationAndBacksightGiveTheAngleToADesignPointAndAShotLandsOnIt()
      {
         Connect();
         NLLocation station = new NLLocation(1000, 5000, 100), design = new NLLocation(1080, 5000, 96.5);
         // The backsight shot is taken before any station is set, so only its raw angle right is
         // used below to orient the circle.
         Assert.True(m_ti.TakeShot(out TSShotData backsight, null, false));
         m_ti.InstrumentHeight = 1.5;
         m_ti.SetStationAndBacksight(station, new NLLocation(1000, 5150, 101.5), "STATION", "BS");
         m_ti.SetHAToBacksight(m_ti.CurrentStation, backsight.m_dRawAngleRight, false);
         m_ti.SetBacksightCircle(backsight.m_dRawAngleRight);
         double ha = m_ti.ComputeHAToDesign(design);
         Assert.True(m_ti.TakeShot(out TSShotData shot, null, false));
         Assert.True(m_ti.GetLastShot(out double lastHA, out double va, out double sd, out DateTime _, false));
         // The HA of the second shot must match the computed angle to the design point to 9
         // decimals, so the shot was aimed at that point.
         Assert.Equal(ha, lastHA, 9);
         // The horizontal distance is 80 m, from easting 1000 to 1080. The vertical distance is 5
         // m, from 101.5 (ground 100 plus height 1.5) down to 96.5. So sd is sqrt(6425), about
         // 80.156 m.
         Assert.Equal(Math.Sqrt(80 * 80 + 5 * 5), sd, 9);
         Assert.True(m_ti.ShotToStationLocation(shot, out NLLocation measured));
         Assert.True(measured.IsEqual(design));
      }

      [Fact]
      public void CollimationFromBothFacesIsStoredAndATargetCloserThan100mIsRefused()
      {
         Connect();
         Assert.True(m_ti.StartCollimation(InstrumentAPIWrapper.COLLIMATIONTYPE.HA_VA));
         Assert.True(m_ti.MeasureCollimationC1() && m_ti.MeasureCollimationC2());
         Assert.True(m_ti.FinishCollimation(out double h, out double v, out double _));
         // The stored errors read back below must equal the h and v that FinishCollimation
         // returned, to 12 decimals.
         Assert.True(m_ti.StoreCollimationResults());
         double storedH = double.NaN, storedV = double.NaN;
         Assert.True(m_ti.GetCurrentCollimationErrorH(ref storedH) && m_ti.GetCurrentCollimationErrorV(ref storedV));
         Assert.Equal(h, storedH, 12);
         Assert.Equal(v, storedV, 12);
         Assert.True(m_ti.StartCollimation(InstrumentAPIWrapper.COLLIMATIONTYPE.HA_VA));
         // The next C1 measurement fails with Err_TargetTooClose, the case the test name ties to a
         // target nearer than 100 m. Cancelling then has to succeed.
         Assert.False(m_ti.MeasureCollimationC1());
         Assert.Equal(SCS900Strings.Err_TargetTooClose.ToString(), m_ti.GetLastTsErrorMsg().ToString());
         Assert.True(m_ti.CancelCollimationProcess());
      }

      [Fact]
      public void CompensatorStartupModeRadioAndScratchpadSettingsReachTheInstrument()
      {
         Connect();
         Assert.True(m_ti.StartCompensatorCalibration() && m_ti.StartFindTiltOffset());
         m_ti.SetTsStartupMode(InstrumentAPIWrapper.STARTUPMODE.SM_STANDARD);
         Assert.True(m_ti.SetMCMode());
         // Preset to SM_STANDARD so that the STARTMENU assertion only passes if GetStartupMode
         // overwrote it.
         InstrumentAPIWrapper.STARTUPMODE mode = InstrumentAPIWrapper.STARTUPMODE.SM_STANDARD;
         Assert.True(m_ti.GetStartupMode(ref mode));
         Assert.Equal(InstrumentAPIWrapper.STARTUPMODE.STARTMENU, mode);
         // The second argument is true here, unlike elsewhere. After reconnecting, the mode set
         // before SetMCMode is the one reported.
         m_ti.DisconnectFromInstrument(false, true);
         Connect();
         Assert.True(m_ti.GetStartupMode(ref mode));
         Assert.Equal(InstrumentAPIWrapper.STARTUPMODE.SM_STANDARD, mode);
         Assert.True(m_ti.SetRadioSettings(5, 17));
         Assert.True(m_ti.GetRadioSettingsOnInst(out int channel, out int address) && channel == 5 && address == 17);
         InstrumentAPIWrapper.SCRATCHPADDATA data = new InstrumentAPIWrapper.SCRATCHPADDATA { mcDataValid = true };
         data.mcData.sInstrumentPointName = "STATION";
         data.mcData.dStationNorthing = 5000;
         Assert.True(m_ti.SendScratchpadData(ref data));
         // A fresh struct, so the values checked can only come from the instrument and not from
         // data.
         InstrumentAPIWrapper.SCRATCHPADDATA read = new InstrumentAPIWrapper.SCRATCHPADDATA();
         Assert.True(m_ti.GetScratchpadData(ref read));
         Assert.Equal("STATION", read.mcData.sInstrumentPointName);
         Assert.Equal(5000, read.mcData.dStationNorthing);
      }

      /// <summary>
      /// The same coordinates and order as BS, P2 and P3 in Connect.
      /// </summary>
      private static readonly NLLocation[] m_targets = { new NLLocation(1000, 5150, 101.5), new NLLocation(1080, 5000, 96.5), new NLLocation(950, 4940, 100) };

      /// <summary>
      /// Prepares the helper in resection or backsight mode. It then adds count shots named "T0",
      /// "T1" and so on, each with no repetition shots and default prism info, and returns the
      /// filled helper.
      /// </summary>
      private TsSetupHelper ShootTargets(bool resection, int count)
      {
         m_ti.InitializeTsSetupHeper(resection);
         for (int i = 0; i < count; i++)
         {
            Assert.True(m_ti.TakeShot(out TSShotData shot, null, false));
            m_ti.AddShot("T" + i, "", m_targets[i], shot, 0.0, new List<TsRepShotData>(), new ShotPrismInfo());
         }
         return m_ti.GetTsSetupHelper();
      }

      [Fact]
      public void ResectionOnThreeShotsSolvesTheStation()
      {
         Connect();
         NLLocation solved = ShootTargets(true, 3).GetInstrumentLoc(); // resection runs with instrument height 0: the trunnion
         // Expected elevation 101.5 is the ground 100 plus the 1.5 height, where the trunnion
         // sits.
         Assert.True(solved.IsEqual(new NLLocation(1000, 5000, 101.5)));
      }

      [Fact]
      public void BacksightCheckShowsResidualsOnlyForAWrongStation()
      {
         Connect();
         m_ti.InstrumentHeight = 1.5;
         TsSetupHelper helper = ShootTargets(false, 2);
         // With shift 0 the true station is used, so every residual stays under 1e-6. With shift
         // 0.5 the station moves 0.5 m in easting and elevation, and at least one residual must
         // exceed that.
         foreach (double shift in new[] { 0.0, 0.5 })
         {
            helper.SetInstrumentLoc(new NLLocation(1000 + shift, 5000, 100 + shift));
            helper.ReComputeHAHDVDErrors();
            // HD and VD residuals are read from T1 (P2) and the HA residual from T0 (the
            // backsight). The equality holds only if all three are near zero exactly when the
            // shift is zero.
            Assert.True(helper.GetHAHDVDResidualValues("T1", out double hd, out double vd, out double _));
            Assert.True(helper.GetHAHDVDResidualValues("T0", out double _, out double _, out double ha));
            Assert.Equal(shift == 0.0, Math.Abs(hd) < 1e-6 && Math.Abs(vd) < 1e-6 && Math.Abs(ha) < 1e-6);
         }
      }
   }
}
