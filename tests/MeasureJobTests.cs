/*
 * Runs the measuring workflows on a simulated scene that the constructor connects with: a station
 * line and three target lines given as name, northing, easting, elevation and, for the station, an
 * instrument height. Tests that need coordinates call SetStation first, then Run, which drives a
 * workflow to its accepted end and returns it so its Args can be read. Settings tests instead open
 * a panel, type into its text boxes and call RefusedThenAccepted. After the orienting shot to A,
 * the next shot lands on B.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Brimeto.Notelib;
using Brimeto.SCS900.Driver.Instrument;
using Brimeto.SCS900.Framework.Position;
using Brimeto.SCS900.Framework.Workflow;
using Brimeto.SCS900.Framework.WorkflowArgs;
using Xunit;
using static SCS900.Tests.Panels;

namespace SCS900.Tests
{
   // The measuring jobs through WorkflowManager, on a scene of three targets seen from a station set in code.
   public class MeasureJobTests : IDisposable
   {
      private readonly InstrumentsInterface m_ti = InstrumentsInterface.TheInstruments;
      /// <summary>
      /// The scene's targets with easting first: the line "A,2100,3000,53.5" becomes
      /// NLLocation(3000, 2100, 53.5).
      /// </summary>
      private static readonly NLLocation A = new NLLocation(3000, 2100, 53.5), B = new NLLocation(3050, 2000, 51.5), C = new NLLocation(2960, 1970, 46.5);

      public MeasureJobTests()
      {
         ProgramStart.Start();
         ProgramStart.Connect("STATION,2000,3000,50,1.5", "A,2100,3000,53.5", "B,2000,3050,51.5", "C,1970,2960,46.5");
      }

      public void Dispose() => m_ti.DisconnectFromInstrument(false, false);

      // Station set in code, oriented on a shot to A (the first target of the scene).
      private void SetStation()
      {
         // The shot's raw horizontal angle is the direction to A, and both orientation calls below
         // use it, so the circle is tied to where the instrument points now.
         Assert.True(m_ti.TakeShot(out TSShotData backsight));
         m_ti.InstrumentHeight = 1.5;
         m_ti.HR = 0;
         // Station and backsight must be set before SetHAToBacksight, which reads CurrentStation;
         // the station matches the scene's STATION line.
         m_ti.SetStationAndBacksight(new NLLocation(3000, 2000, 50), A, "STATION", "A");
         m_ti.SetHAToBacksight(m_ti.CurrentStation, backsight.m_dRawAngleRight, false);
         m_ti.SetBacksightCircle(backsight.m_dRawAngleRight);
      }

      private static IWorkflow Run(WORKFLOW_TYPE type, string key = null, object value = null)
      {
         IWorkflow workflow = WorkflowManager.Instance.CreateWorkflow(type);
         if (key != null)
            workflow.Args.SetData(key, value);
         // The cast throws InvalidCastException if the created workflow is not a
         // PanelBasedWorkflow.
         PanelBasedWorkflow panels = (PanelBasedWorkflow)workflow;
         Assert.True(panels.Start());
         Assert.True(panels.IsFinished && panels.Accepted);
         return workflow;
      }

      [Fact]
      public void TakeShotGivesTheNextTargetsAnglesDistanceAndPosition()
      {
         SetStation();
         TSShotData shot = (TSShotData)Run(WORKFLOW_TYPE.WORKFLOW_TYPE_TS_MEASURE_SHOT).Args.GetData(SCS900Data.Tag_TSShotData);
         // B lies 50 m east of the station, and 50 m of ground plus 1.5 m of instrument height
         // equals B's 51.5 m, so the line of sight is level: slope distance 50 and zenith angle
         // π/2.
         Assert.Equal(50.0, shot.m_dRawSlopeDistance, 6);
         Assert.Equal(Math.PI / 2, shot.m_dRawZenithAngle, 9);
         Assert.True(m_ti.ShotToStationLocation(shot, out NLLocation position) && position.IsEqual(B));
      }

      [Fact]
      public void AimRefusesAnEmptyPickThenTurnsToThePickedPointSoTheShotLandsOnIt()
      {
         string points = Path.Combine(Path.GetTempPath(), "MeasureJobTests.ControlPoints.csv");
         // Name, northing, easting, elevation, code; restarting the program with this file makes C
         // a point that can be picked.
         File.WriteAllLines(points, new[] { "A,2100,3000,53.5,CP", "C,1970,2960,46.5,CP" });
         ProgramStart.Start(points);
         SetStation();
         TestHost host = new TestHost();
         // The first action leaves the pick empty, so Next is refused with the message checked
         // below; the second action picks C.
         Assert.True(host.Run(WORKFLOW_TYPE.TS_AIM, p => { }, Pick("C")));
         Assert.Contains(Brimeto.SCS900.Resources.SCS900Strings.Err_NotAValidValue.ToString(), host.Messages);
         Assert.True(m_ti.TakeShot(out TSShotData shot));
         // C is 30 m south, 40 m west and 5 m below the 51.5 m line of sight, which gives sqrt(900
         // + 1600 + 25) ≈ 50.25 m.
         Assert.Equal(Math.Sqrt(30 * 30 + 40 * 40 + 5 * 5), shot.m_dRawSlopeDistance, 6);
         Assert.True(m_ti.ShotToStationLocation(shot, out NLLocation position) && position.IsEqual(C));
      }

      [Fact]
      public void FlipMeasuresTheSameTargetInFaceTwo()
      {
         Assert.True(m_ti.TakeShot(out TSShotData face1));
         Run(WORKFLOW_TYPE.WFTYPE_SERVO_TURN_TS_REP);
         Assert.True(m_ti.TakeShot(out TSShotData face2));
         Assert.True(face2.m_dRawZenithAngle > Math.PI);
         Assert.Equal(2 * Math.PI, face1.m_dRawZenithAngle + face2.m_dRawZenithAngle, 9);
         Assert.Equal(face1.m_dRawSlopeDistance, face2.m_dRawSlopeDistance, 6);
      }

      [Fact]
      public void AngleOnlyShotAfterAFlipTakesTheAnglesTheInstrumentPostedToTheProgramsWindow()
      {
         using (Control window = Brimeto.SCS900.Program.ReceiveInstrumentMessages(m_ti))
         {
            // Connecting inside the using block makes the instrument post its messages while the
            // returned window still exists.
            ProgramStart.Connect("STATION,2000,3000,50,1.5", "A,2100,3000,53.5");
            TSShotData face1 = (TSShotData)Run(WORKFLOW_TYPE.WORKFLOW_TYPE_TS_MEASURE_SHOT, SCS900Data.Tag_IsAngleShot, true).Args.GetData(SCS900Data.Tag_TSShotData);
            Run(WORKFLOW_TYPE.WFTYPE_SERVO_TURN_TS_REP);
            Application.DoEvents(); // the window's thread takes the posted messages
            TSShotData face2 = (TSShotData)Run(WORKFLOW_TYPE.WORKFLOW_TYPE_TS_MEASURE_SHOT, SCS900Data.Tag_IsAngleShot, true).Args.GetData(SCS900Data.Tag_TSShotData);
            Assert.True(face2.m_bAngleOnly);
            // The angle-only shot after the flip reads the posted angles: the horizontal angle is
            // turned by π, and the zenith angle is mirrored about π.
            Assert.Equal(Math.PI, Math.Abs(face2.m_dRawAngleRight - face1.m_dRawAngleRight), 9);
            Assert.Equal(2 * Math.PI, face1.m_dRawZenithAngle + face2.m_dRawZenithAngle, 9);
         }
      }

      [Fact]
      public void AveragingShotMeansBothFacesOfEachSetWithinTolerance()
      {
         WorkflowArgsQuickModifier settings = WorkflowManager.Instance.CreateWorkflowArgsQuickModifier(typeof(AveragingModeSettingsArgs));
         settings.SetIntValue(AveragingModeSettingsArgs.AveragingModeMeasurementSets, 1);
         settings.SetBoolValue(AveragingModeSettingsArgs.AveragingModeUseAutolock, true);
         settings.SetDoubleValue(AveragingModeSettingsArgs.AveragingModeDistanceTolerance, 0.01);
         settings.SetDoubleValue(AveragingModeSettingsArgs.AveragingModeAngleTolerance, 0.0001);
         SetStation();
         Run(WORKFLOW_TYPE.TS_TAKE_AVERAGING_SHOT);
         Assert.Equal(50.0, AveragingModeSettingsArgs.AveragedSD.DoubleValue, 6);
         Assert.Equal(Math.PI / 2, AveragingModeSettingsArgs.AveragedVA.DoubleValue, 9);
         Assert.Equal(0.0, AveragingModeSettingsArgs.StdDevSD.DoubleValue, 6);
         Assert.True(AveragingModeSettingsArgs.InTolerance.BoolValue);
         // Joins the text of every control on the results panel; the 50 m mean must appear with
         // three decimals.
         string results = string.Join("\n", All(Panels.Open(Create(WORKFLOW_TYPE.TS_AVERAGING_SHOT_RESULTS))).Select(c => c.Text));
         Assert.Contains("50.000", results);
      }

      /// <summary>
      /// Creates the workflow, opens its panel and returns its text boxes in the order Find gives
      /// them; the workflow is handed back so the caller can press Next.
      /// </summary>
      private static TextBox[] Open(WORKFLOW_TYPE type, out PanelBasedWorkflow workflow)
      {
         workflow = Create(type);
         return Find<TextBox>(Panels.Open(workflow));
      }

      [Fact]
      public void AveragingSettingsRefuseAnInvalidToleranceAndKeepTheValuesInTheSettingsFile()
      {
         TextBox[] fields = Open(WORKFLOW_TYPE.AVERAGING_MODE_SETTINGS, out PanelBasedWorkflow workflow);
         fields[0].Text = "4";
         // "<1" is not a number, so the first Next is refused; the fix also sets the distance
         // tolerance to 0.015.
         fields[1].Text = "<1";
         RefusedThenAccepted(workflow, () => { fields[1].Text = "0.002"; fields[2].Text = "0.015"; });
         Assert.Equal(4, AveragingModeSettingsArgs.AveragingModeMeasurementSets.IntValue);
         Assert.Contains("AveragingModeSettingsArgs.AveragingModeDistanceTolerance=0.015", File.ReadAllLines(Param.SettingsFile));
      }

      [Fact]
      public void DrAveragingSettingsRefuseAnInvalidToleranceAndTakeAValidOneShownAsTheyReadIt()
      {
         TextBox[] fields = Open(WORKFLOW_TYPE.DR_AVERAGING_MODE_SETTINGS, out PanelBasedWorkflow workflow);
         fields[0].Text = "1.5";
         fields[1].Text = "0";
         fields[2].Text = "3";
         // The angle tolerance is typed in degrees; "<2" is refused, then 0.002 is accepted.
         fields[3].Text = "<2";
         fields[4].Text = "0.005";
         RefusedThenAccepted(workflow, () => fields[3].Text = "0.002");
         Assert.Equal(3, AveragingModeSettingsArgs.DRAveragingModeMeasurementSets.IntValue);
         Assert.Equal("0.0020°", Open(WORKFLOW_TYPE.DR_AVERAGING_MODE_SETTINGS, out workflow)[3].Text);
         workflow.Next();                                   // accepted unchanged
         // Stored in radians: 0.002 × π/180 ≈ 3.49e-5, unchanged by the round trip through the
         // shown "0.0020°".
         Assert.Equal(0.002 * Math.PI / 180, AveragingModeSettingsArgs.DRAveragingModeAngleTolerance.DoubleValue, 12);
      }

      [Fact]
      public void DrRangeShotThatFailsLeavesTheInstrumentOutOfDr()
      {
         ProgramStart.Connect("STATION,2000,3000,50,1.5");   // no target: the minimum's shot fails
         Assert.False(m_ti.IsInDRMode);
         // Pressing Edit once starts the minimum's shot; after it fails, DR mode must still be
         // off.
         new TestHost().Run(Create(WORKFLOW_TYPE.DR_TARGET_SETTINGS), Press("Edit", 1));
         Assert.False(m_ti.IsInDRMode);
      }

      [Fact]
      public void DrTargetSettingsRefuseAMinimumAboveTheMaximum()
      {
         TextBox[] fields = Open(WORKFLOW_TYPE.DR_TARGET_SETTINGS, out PanelBasedWorkflow workflow);
         fields[0].Text = "1.5";
         // A 60 m minimum above the 10 m maximum is refused, and lowering it to 5 m is accepted.
         fields[1].Text = "60";
         fields[2].Text = "10";
         fields[3].Text = "0";
         RefusedThenAccepted(workflow, () => fields[1].Text = "5");
         Assert.Equal(5.0, TsSetupArgs.LastDrMinDist.DoubleValue);
         Assert.Equal(10.0, TsSetupArgs.LastDrMaxDist.DoubleValue);
      }
   }
}
