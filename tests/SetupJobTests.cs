/*
 * Runs the station setup workflows through TestHost, one action per panel shown. The constructor
 * writes four control points to a temporary file and restarts the program with them. It then
 * connects with a scene whose STATION stands on STN and whose targets stand on P1 to P3, and sets
 * the setup tolerances. The tests check the instrument's station, its scratchpad, solved and saved
 * points, stored args and the messages the host collected.
 */
using System;
using System.IO;
using System.Windows.Forms;
using Brimeto.Notelib;
using Brimeto.SCS900.Driver.Instrument;
using Brimeto.SCS900.Framework.Position;
using Brimeto.SCS900.Framework.Workflow;
using Brimeto.SCS900.Framework.WorkflowArgs;
using Brimeto.SCS900.Resources;
using Brimeto.SCS900.UI;
using Xunit;
using static SCS900.Tests.Panels;

namespace SCS900.Tests
{
   // The station setup jobs through WorkflowManager; the instrument stands at STATION of the scene, which no control point names.
   public class SetupJobTests : IDisposable
   {
      private readonly InstrumentsInterface m_ti = InstrumentsInterface.TheInstruments;
      private readonly string m_points = Path.Combine(Path.GetTempPath(), "SetupJobTests.ControlPoints.csv");
      private readonly TestHost m_host = new TestHost();

      public SetupJobTests()
      {
         // Name, northing, easting, elevation, code; STN has the coordinates of the scene's
         // STATION but not its name, and P1 to P3 match the scene's targets.
         File.WriteAllLines(m_points, new[] { "STN,2000,3000,50,CP", "P1,2100,3000,51,CP", "P2,2000,3080,49.5,CP", "P3,1940,2950,52,CP" });
         ProgramStart.Start(m_points);
         ProgramStart.Connect("STATION,2000,3000,50,1.5", "P1,2100,3000,51", "P2,2000,3080,49.5", "P3,1940,2950,52");
         TsSetupSettingsArgs.LastSetupHTol.Set(0.01);
         TsSetupSettingsArgs.LastSetupVTol.Set(0.01);
         TsSetupSettingsArgs.LastSetupAngleTol.Set(0.001);
      }

      public void Dispose() => m_ti.DisconnectFromInstrument(false, false);

      [Fact]
      public void KnownStationIsSetOnTheInstrumentAndOrientedOnTheBacksight()
      {
         // Panels in turn: pick STN and type a 1.5 m instrument height, press Add Point once, then
         // pick P1 as the backsight.
         Assert.True(m_host.Run(WORKFLOW_TYPE.TS_KNOWN_STATION_SETUP, p => { Pick("STN")(p); Find<TextBox>(p)[0].Text = "1.5"; }, Press("Add Point", 1), Pick("P1")));
         Assert.True(m_ti.CurrentStation.Location.IsEqual(new NLLocation(3000, 2000, 50)));
         Assert.Equal("P1", TsSetupArgs.LastRefPt.StringValue);
         // the instrument keeps the station setup: no scratchpad question, and its scratchpad holds station and backsight
         Assert.DoesNotContain(SCS900Strings.Err_FailedToWriteScratchpadIgnore.ToString(), m_host.Messages);
         InstrumentAPIWrapper.SCRATCHPADDATA pad = new InstrumentAPIWrapper.SCRATCHPADDATA();
         Assert.True(m_ti.GetScratchpadData(ref pad));
         // The scratchpad holds northing before easting, the reverse of NLLocation's order.
         Assert.Equal(new object[] { "STN", 2000.0, 3000.0, 50.0, 1.5, "P1", 2100.0, 3000.0 }, new object[] { pad.mcData.sInstrumentPointName,
            pad.mcData.dStationNorthing, pad.mcData.dStationEasting, pad.mcData.dStationElevation, pad.mcData.dHi, pad.mcData.sReferencePointName,
            pad.mcData.dReferenceNorthing, pad.mcData.dReferenceEasting });
         Assert.True(m_ti.TakeShot(out TSShotData shot));
         Assert.True(m_ti.ShotToStationLocation(shot, out NLLocation p2));
         // After the setup, the next shot lands on P2, and the oriented station turns it into P2's
         // coordinates.
         Assert.True(p2.IsEqual(new NLLocation(3080, 2000, 49.5)));
         Assert.True(m_ti.SetHAToBacksight(m_ti.CurrentStation, NLConstants.NL_MISSING_DOUBLE, true));   // the instrument takes the circle
      }

      [Fact]
      public void ResectionSolvesTheStationFromThreeControlPointsAndSavesItsPoint()
      {
         Action<Control> check = p =>
         {
            TsSetupHelper helper = m_ti.GetTsSetupHelper();
            Assert.Equal(3, helper.GetShotUsed());
            // The solved instrument point is 1.5 m above STN's ground, which is the scene's
            // instrument height; the station and RS1 are checked at ground level, 50 m.
            Assert.True(helper.GetInstrumentLoc().IsEqual(new NLLocation(3000, 2000, 51.5)));
            Assert.True(helper.GetHAHDVDResidualValues("P2", out double hd, out double vd, out double ha));
            Assert.Equal(0.0, hd, 6);
         };
         Assert.True(m_host.Run(WORKFLOW_TYPE.TS_RESECTION_SETUP, p => { Press("Add Point", 3)(p); check(p); }, p => { }, Pick("P1"), Pick("P2"), Pick("P3"),
            p => { TextBox[] f = Find<TextBox>(p); f[0].Text = "RS1"; f[2].Text = "1.5"; }));
         Assert.Contains(SCS900Strings.Err_NotAValidValue.ToString(), m_host.Messages);
         Assert.True(m_ti.CurrentStation.Location.IsEqual(new NLLocation(3000, 2000, 50)));
         Assert.True(InstrumentsInterface.m_theShapeObjectDB.GetPointByName("RS1").Location.IsEqual(new NLLocation(3000, 2000, 50)));
      }

      [Fact]
      public void NoControlSetupTakesTheEnteredStationAndTheCurrentDirectionAsNorth()
      {
         // Two shots move the aim past P1 to P2, the direction the setup takes as north.
         Assert.True(m_ti.TakeShot(out TSShotData _) && m_ti.TakeShot(out TSShotData _));
         Assert.True(m_host.Run(WORKFLOW_TYPE.TS_NO_CONTROL_SETUP, p =>
         {
            TextBox[] f = Find<TextBox>(p);
            f[0].Text = "1000"; f[1].Text = "500"; f[2].Text = "20"; f[3].Text = "NC1"; f[5].Text = "1.5";
         }));
         // pointing east at P2 is north now, so P3 (60 m south, 50 m west) lies 50 m south and 60 m east
         Assert.True(m_ti.TakeShot(out TSShotData shot));
         Assert.True(m_ti.ShotToStationLocation(shot, out NLLocation p3));
         // The fields give northing 1000, easting 500 and elevation 20; turned so that east is
         // north, P3's offset gives easting 500 + 60 = 560, northing 1000 − 50 = 950 and elevation
         // 20 + 2 = 22.
         Assert.True(p3.IsEqual(new NLLocation(560, 950, 22)));
      }

      [Fact]
      public void NoControlPanelTakesItsElevationFromABenchmarkShot()
      {
         string elevation = null;
         m_host.Run(WORKFLOW_TYPE.TS_NO_CONTROL_SETUP, p =>
         {
            TextBox[] f = Find<TextBox>(p);
            f[0].Text = "1000"; f[1].Text = "500"; f[3].Text = "NC1"; f[5].Text = "1.5";
            Press("Details", 1)(p);   // the elevation from a shot to P1 (51 m) at an instrument height of 1.5 m
            elevation = f[2].Text;
         }, Pick("P1"));
         // P1 at 51 m sits 0.5 m below the 51.5 m line of sight, so the station is at 51 + 0.5 −
         // 1.5 = 50 m.
         Assert.StartsWith("50.000", elevation);
      }

      [Fact]
      public void NoControlPanelTakesItsInstrumentHeightFromABenchmarkShotOverTheTypedElevation()
      {
         // A kept elevation that differs from the typed one; had it been used, the height would
         // come out as 1.7 m.
         TsNoCtrlPtSetupArgs.LastStationElev.Set(49.8);
         string height = null;
         m_host.Run(WORKFLOW_TYPE.TS_NO_CONTROL_SETUP, p =>
         {
            TextBox[] f = Find<TextBox>(p);
            f[0].Text = "1000"; f[1].Text = "500"; f[2].Text = "50"; f[3].Text = "NC1"; f[5].Text = "";
            Press("Open", 1)(p);   // a shot to P1 (51 m) over the typed 50 m, not the kept 49.8 m
            height = f[5].Text;
         }, Pick("P1"));
         // P1's 51 m plus the 0.5 m it sits below the line of sight, less the typed 50 m, gives
         // 1.5 m.
         Assert.StartsWith("1.500", height);
      }

      [Fact]
      public void TolerancesRefuseAnEmptyValueAndKeepTheEnteredOnes()
      {
         // The first panel's emptied field is refused; the second enters 0.02 m, 0.03 m and one
         // arc minute written as degrees, minutes and seconds.
         Assert.True(m_host.Run(WORKFLOW_TYPE.TS_SETUP_SETTINGS, p => Find<TextBox>(p)[0].Text = "",
            p => { TextBox[] f = Find<TextBox>(p); f[0].Text = "0.02"; f[1].Text = "0.03"; f[2].Text = "0 01 00"; }));
         Assert.Contains(SCS900Strings.Err_NotAValidValue.ToString(), m_host.Messages);
         Assert.Equal(0.03, TsSetupSettingsArgs.LastSetupVTol.DoubleValue, 9);
         // One arc minute stored in radians: π/180/60 ≈ 2.91e-4.
         Assert.Equal(Math.PI / 180 / 60, TsSetupSettingsArgs.LastSetupAngleTol.DoubleValue, 12);
      }

      [Fact]
      public void ReportOfAResectionWithOnePointAsksForMorePoints()
      {
         m_ti.InitializeTsSetupHeper(true);
         Assert.True(m_ti.TakeShot(out TSShotData shot));
         // A single shot on P1 is too few for a resection, so the report panel must show the
         // more-points-needed text.
         m_ti.GetTsSetupHelper().AddShot("P1", "", new NLLocation(3000, 2100, 51), shot, 0);
         Assert.True(m_host.Run(WORKFLOW_TYPE.REP_NO_REP_SHOT_WITH_ADJUST_ATTS, p => Assert.Contains(Find<Control>(p), c => c.Text == SCS900Strings.Err_MorePointsNeeded_Resection.ToString())));
      }

      [Fact]
      public void InstrumentElevationTypedOrFromABenchmarkShotBecomesTheStationElevation()
      {
         m_ti.InstrumentHeight = 1.5;
         m_ti.SetStationAndBacksight(new NLLocation(3000, 2000, NLConstants.NL_MISSING_DOUBLE), new NLLocation(3000, 2100, 51), "STN", "P1");
         // Each action selects the second radio button and types an elevation; the empty entry is
         // refused and the 60 m one is accepted.
         Action<Control> enter(string text) => p => { Find<RadioButton>(p)[1].Checked = true; Find<TextBox>(p)[0].Text = text; };
         Assert.True(m_host.Run(WORKFLOW_TYPE.ENSURE_ELEVATION, enter(""), enter("60.000")));
         Assert.Contains(SCS900Strings.Err_ValueCannotBeEmpty.ToString(), m_host.Messages);
         Assert.True(m_ti.TakeShot(out TSShotData shot));
         Assert.True(m_ti.ShotToStationLocation(shot, out NLLocation p1));
         Assert.Equal(61.0, p1.z, 6);   // P1 stands 1 m above the station's ground
         // A benchmark shot to P2 puts the station back at the scene's 50 m.
         Assert.True(m_host.Run(WORKFLOW_TYPE.ENSURE_ELEVATION, p => { }, Pick("P2")));
         Assert.Equal(50.0, m_ti.CurrentStation.Location.z, 6);
      }

      [Fact]
      public void MethodChoiceNamesTheKnownStationSetup()
      {
         Assert.True(m_host.Run(WORKFLOW_TYPE.WF_SETUP, p => Find<RadioButton>(p)[0].Checked = true));
         Assert.Equal(1, TsSetupArgs.LastSetupMethod.IntValue);
         // opened again in the main window: its title names the last setup, which the task reads from the list its panel makes
         UIFactory factory = new UIFactory();
         MainForm form = (MainForm)factory.GetMainForm();
         // Reading Handle creates the window handle, which BeginInvoke needs before it can post
         // the Cancel.
         IntPtr handle = form.Handle;
         PanelBasedWorkflow again = Create(WORKFLOW_TYPE.WF_SETUP);
         form.BeginInvoke(new Action(() => again.Cancel()));
         // Execute runs the workflow in the form, and the posted Cancel runs once the form's
         // messages are processed, so Execute returns false.
         Assert.False(again.Execute(factory, form));
         form.Dispose();
         Assert.Equal(SCS900Strings.Workflow_Ts_DataSetup, WorkflowManager.Instance.CreateWorkflow(WORKFLOW_TYPE.TS_KNOWN_STATION_SETUP).WorkflowName);
      }
   }
}
