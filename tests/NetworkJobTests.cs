/*
 * Runs the network workflows on a stub scene of a station and three control points, N1, N2 and N3,
 * with the station setup invalidated at the start. A scripted Operator stands in for the
 * measurement panel. It lets the StationMeasurer past every aim and review step, so the two-face
 * measurement runs unattended. Measure waits for the completion signal and then polls for the
 * resection result. Other tests open the map, result and task-log panels over that measurer, or
 * pass TestHost a sequence of panel actions for the foresight dialogs.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Brimeto.Notelib;
using Brimeto.SCS900.Driver.Instrument;
using Brimeto.SCS900.Driver.Instrument.Workflows;
using Brimeto.SCS900.Framework.Position;
using Brimeto.SCS900.Framework.Workflow;
using Brimeto.SCS900.Framework.WorkflowArgs;
using Brimeto.SCS900.Resources;
using Brimeto.SCS900.UI;
using Xunit;
using static SCS900.Tests.Panels;

namespace SCS900.Tests
{
   // The network jobs through WorkflowManager: three control points seen from an unknown station, measured in two faces.
   public class NetworkJobTests : IDisposable
   {
      private readonly InstrumentsInterface m_ti = InstrumentsInterface.TheInstruments;

      public NetworkJobTests()
      {
         ProgramStart.Start();
         ProgramStart.Connect("STATION,2000,3000,50,1.5", "N1,2100,3000,51", "N2,2000,3080,49.5", "N3,1940,2950,52.2");
         // The station setup is cleared so the network workflow has to find the station itself.
         m_ti.InvalidateStationSetup();
      }

      public void Dispose() => m_ti.DisconnectFromInstrument(false, false);

      // The measurement panel as the station measurer sees it: the operator presses Measure at each prompt.
      private class Operator : WorkflowPanelTask, IMeasurementView
      {
         /// <summary>
         /// The measurer hands this event over through WaitForSignals, and ShowStep sets it to
         /// release the measurer. ShowStep therefore relies on WaitForSignals having stored it
         /// first.
         /// </summary>
         private NLManualResetEvent m_resume;
         /// <summary>
         /// Set when the Completed step is shown; Measure waits on it.
         /// </summary>
         public readonly NLManualResetEvent Done = new NLManualResetEvent(false);
         /// <summary>
         /// Holds the stage of every recorded measurement. It is locked while the measurer adds to
         /// it, and Measure counts its Pass entries after Done.
         /// </summary>
         public readonly List<MeasureStage> Results = new List<MeasureStage>();

         public Operator(IWorkflowArgs args) : base(args) { }
         public override NLSmartString TaskName => NLSmartString.Empty;
         protected override bool OnCreatePanel(IGCExpandablePanel panel, IGCUIFactory factory) => true;
         protected override bool OnAction() => true;
         public void AddSetupMessage(SetupPoint p, MeasureStage stage, NLSmartString m, Color c) { }
         /// <summary>
         /// Only this overload, which carries a Measurement, records a stage; the message overloads
         /// are ignored.
         /// </summary>
         public void AddSetupMessage(SetupPoint p, MeasureStage stage, Measurement m) { lock (Results) Results.Add(stage); }
         public void ShowMessage(NLSmartString m) { }
         public void ShowMessage(NLSmartString m, Color c) { }
         public void ShowStep(SetupPoint p, PanelStep step) => ShowStep(p, step, null, Color.Black);
         public void ShowStep(SetupPoint p, PanelStep step, NLSmartString m, Color c)
         {
            // Setting the resume event at these steps stands in for the operator pressing Measure.
            if (step == PanelStep.AimPoint || step == PanelStep.AimPointAgain || step == PanelStep.RoundReview)
               m_resume.Set();
            if (step == PanelStep.Completed)
               Done.Set();
         }
         public bool CanContinue() => true;
         /// <summary>
         /// The workflow is run straight through with Execute, and its result decides whether the
         /// measurement may start.
         /// </summary>
         public bool CanStart(IWorkflow workflow) => workflow.Execute(null, null);
         public void ExecuteCommand(WorkflowCommand command) => RunCommandUntilFinish(command);
         public void WaitForSignals(NLManualResetEvent next, NLManualResetEvent resume, NLManualResetEvent pause) => m_resume = resume;
         public void SetBusy(bool busy) { }
         public PanelState CurrentState { get; set; }
      }

      private static SetupPoint Point(string name, double n, double e, double z)
      {
         // The arguments are northing then easting, stored as NLLocation(e, n, z). Each point gets
         // a custom prism target.
         return new SetupPoint(true, name, "CP", new NLLocation(e, n, z)) { Target = new ShotTargetInfo(false, false, InstrumentsInterface.PrismModes.IM_PRISM, 1, new ShotPrismInfo { ePrismType = PrismTypes.Custom }) };
      }

      // The network measurement workflow's points, measured in two faces and two rounds by the station measurer.
      private StationMeasurer Measure(IWorkflow network)
      {
         SetupPointTable table = (SetupPointTable)network.Args.GetData(WorkflowArgID.TMInstrSetupDB);
         // These points match the scene's targets, so every aimed shot finds one.
         foreach (SetupPoint p in new[] { Point("N1", 2100, 3000, 51), Point("N2", 2000, 3080, 49.5), Point("N3", 1940, 2950, 52.2) })
            table.AddElement(p);
         Operator view = new Operator(network.Args);
         // The face order is faceSweep, and the rest of the settings come from TraverseParameters.
         StationMeasurer measurer = new StationMeasurer(table.Elements, null, TaskLogger.Instance, new TraverseParameters(FaceOrder.faceSweep, ReadingKind.Primary, 2, -9.99e+27, 0.04, 2.4e-5));
         measurer.InitializeSetup();
         Assert.True(measurer.StartWorkflow(view, PanelState.Network));
         // The wait is limited to 60 seconds.
         Assert.True(view.Done.WaitOne(60000));
         for (int i = 0; i < 50 && measurer.GetResectionResult() == null; i++)
            System.Threading.Thread.Sleep(100); // the statistics follow the last step
         // Six Pass stages are expected over the three points.
         Assert.Equal(6, view.Results.Count(s => s == MeasureStage.Pass));
         return measurer;
      }

      // The station set in code at the scene's station, oriented on a shot to N1 (the first target); returns that shot.
      private TSShotData SetStation()
      {
         Assert.True(m_ti.TakeShot(out TSShotData backsight));
         m_ti.InstrumentHeight = 1.5;
         m_ti.HR = 0;
         // The station is set at the scene's station, with N1 as the backsight 100 m to the north.
         m_ti.SetStationAndBacksight(new NLLocation(3000, 2000, 50), new NLLocation(3000, 2100, 51), "STATION", "N1");
         m_ti.SetHAToBacksight(m_ti.CurrentStation, backsight.m_dRawAngleRight, false);
         m_ti.SetBacksightCircle(backsight.m_dRawAngleRight);
         return backsight;
      }

      [Fact]
      public void SettingsRefuseAnAngleToleranceBelowDisplayAndKeepTheFaceOrder()
      {
         PanelBasedWorkflow workflow = Create(WORKFLOW_TYPE.TPS_SETTINGS_SETTINGS);
         ExpandablePanel panel = Open(workflow);
         // The third face-order entry (index 2) must be stored as FaceOrder 2.
         Find<ComboBox>(panel)[0].SelectedIndex = 2;
         TextBox[] fields = Find<TextBox>(panel);
         fields[0].Text = "3";
         fields[1].Text = "<1";
         // "<1" is refused. The correction "0 00 05" is given as degrees, minutes and seconds.
         RefusedThenAccepted(workflow, () => fields[1].Text = "0 00 05");
         Assert.Equal(2, NetworkMeasurementSettingsArgs.FaceOrder.IntValue);
         Assert.Equal(3, NetworkMeasurementSettingsArgs.NumberOfRounds.IntValue);
      }

      [Fact]
      public void MeasurementRefusesOneBacksightThenFindsTheSceneStationFromThreePointsInTwoFaces()
      {
         // The settings are flagged as defined before the network workflow is created.
         WorkflowManager.Instance.CreateWorkflowArgsQuickModifier(typeof(NetworkMeasurementSettingsArgs)).SetBoolValue(NetworkMeasurementSettingsArgs.AreSettingsDefined, true);
         PanelBasedWorkflow network = Create(WORKFLOW_TYPE.NETWORK_MEASUREMENT);
         Open(network);
         ((SetupPointTable)network.Args.GetData(WorkflowArgID.TMInstrSetupDB)).AddElement(Point("N1", 2100, 3000, 51));
         // With a single point, Next does not reach the measurement panel.
         network.Next();
         Assert.IsNotType<NetworkMeasurementPanel>(network.CurrentTask);
         ((SetupPointTable)network.Args.GetData(WorkflowArgID.TMInstrSetupDB)).RemoveAll();
         StationMeasurer measurer = Measure(network);
         Assert.NotNull(measurer.GetResectionResult());
         // The resection recovers the scene's station "2000,3000" as (3000, 2000) in plan.
         Assert.True(m_ti.GetCurrentStationLocation().IsEqual2d(new NLLocation(3000, 2000)));
      }

      [Fact]
      public void StatusMapAndResultShowTheMeasurementAndTheResultGoesToTheTaskLog()
      {
         PanelBasedWorkflow network = Create(WORKFLOW_TYPE.NETWORK_MEASUREMENT);
         Assert.True(network.Start());
         StationMeasurer measurer = Measure(network);
         PanelBasedWorkflow map = Create(WORKFLOW_TYPE.NETWORK_MEASUREMENT_MAP);
         // The map reads the measurer under the NWMStatus key, and N3's northing must appear among
         // its controls.
         map.Args.SetData(SCS900TaskStringKey.NWMStatus_NMCE, measurer);
         Assert.Contains(All(Open(map)), c => c.Text.Contains("N: 1940.000"));
         // Fresh arguments are taken from a new network workflow, so the result task sees only the
         // measurer placed in them.
         IWorkflowArgs args = WorkflowManager.Instance.CreateWorkflow(WORKFLOW_TYPE.NETWORK_MEASUREMENT).Args;
         args.SetData(SCS900TaskStringKey.NWMStatus_NMCE, measurer);
         ResultRun result = new ResultRun(args);
         Open(result);
         result.Next();
         Assert.True(result.Accepted);
         string text = string.Join("\n", All(Open(Create(WORKFLOW_TYPE.TASK_LOG))).Select(c => c.Text));
         // Only the log after the last "Network Measurement Shot" entry is searched. LastIndexOf
         // gives -1 if no shot was logged, and Substring(-1) then throws
         // ArgumentOutOfRangeException.
         Assert.Contains("Network Measurement Result", text.Substring(text.LastIndexOf("Network Measurement Shot")));
      }

      [Fact]
      public void ForesightRefusesAnEmptyNameThenLocksOnAgainAndMeasuresThePointAimedAt()
      {
         TSShotData backsight = SetStation();
         // Autolock is on, so moving away from the prism shows up as a lost lock.
         m_ti.SetAutolock(true);
         m_ti.TurnToLocation(new NLLocation(3080, 2003, 49.5)); // 2° beside N2: the lock is lost
         Assert.False(m_ti.IsLockedOnTarget());
         TestHost host = new TestHost();
         host.Run(WORKFLOW_TYPE.NETWORK_MEASUREMENT,
            p => Unposted(() => Press("Measure Foresight", 1)(p)),                          // Measure with no name
            p => { Find<TextBox>(p)[0].Text = "F1"; Find<ComboBox>(p)[1].SelectedIndex = 0; }, // standing: the target type is asked
            PickFirst, p => Find<TextBox>(p)[2].Text = "0",                                   // not locked: OK, then the search
            p => { });
         // Exactly two messages are expected, in this order: the empty-name error, then the
         // not-locked warning naming the OK button.
         Assert.Equal(new[] { SCS900Strings.Err_ValueCannotBeEmpty.ToString(), SCS900Strings.Err_TargetNotLockedFormat(SCS900Strings.Btn_OK).ToString() }, host.Messages);
         // The last shot is read back into the backsight variable, and its position must be N2.
         Assert.True(m_ti.GetLastShot(ref backsight, false, true));
         Assert.True(m_ti.ShotToStationLocation(backsight, out NLLocation at) && at.IsEqual(new NLLocation(3080, 2000, 49.5)));
      }

      [Fact]
      public void DrForesightIsListedAsDrAndMeasuresTheNextTarget()
      {
         TSShotData shot = SetStation();
         TestHost host = new TestHost();
         // Passes when the foresight grid's DataTable has a row named F1 with a "Yes" cell.
         Action<Control> listed = p => Assert.Contains(((System.Data.DataTable)Find<DataGridView>(p)[0].DataSource).Rows.Cast<System.Data.DataRow>(),
            r => r[0].ToString() == "F1" && r.ItemArray.Any(c => c.ToString() == "Yes"));
         host.Run(WORKFLOW_TYPE.NETWORK_MEASUREMENT,
            p => Unposted(() => Press("Measure Foresight", 1)(p)),
            p =>
            {
               TextBox[] fields = Find<TextBox>(p);
               fields[0].Text = "F1";
               Find<ComboBox>(p)[1].SelectedIndex = 1;   // DR: its target height, range and standard deviation
               fields[3].Text = fields[7].Text = "0";
               fields[5].Text = "2";
               fields[6].Text = "500";
            },
            p =>
            {
               listed(p);
               Unposted(() => Press("Edit", 1)(p));
               Assert.Equal("DR", Find<ComboBox>(host.Shown)[0].Text);   // the row reopened with its mode; Next keeps it
            },
            listed);
         // The DR foresight shot measured the next target, N2.
         Assert.True(m_ti.GetLastShot(ref shot, false, true));
         Assert.True(m_ti.ShotToStationLocation(shot, out NLLocation at) && at.IsEqual(new NLLocation(3080, 2000, 49.5)));
      }

      private class ResultRun : SingleTaskWorkflow
      {
         /// <summary>
         /// Wraps only the network result task, so the result can be run and accepted without the
         /// measuring steps.
         /// </summary>
         public ResultRun(IWorkflowArgs args) : base(args, new NetworkMeasurementResultTask(args)) { }
      }
   }
}
