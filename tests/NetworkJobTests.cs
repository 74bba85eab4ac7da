using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Brimeto.Notelib;
using Brimeto.SCS900.Driver.Instrument;
using Brimeto.SCS900.Driver.Instrument.Workflows;
using Brimeto.SCS900.Framework.Application;
using Brimeto.SCS900.Framework.Data;
using Brimeto.SCS900.Framework.Position;
using Brimeto.SCS900.Framework.Utilities;
using Brimeto.SCS900.Framework.Workflow;
using Brimeto.SCS900.Framework.WorkflowArgs;
using Brimeto.SCS900.UI;
using Xunit;

namespace SCS900.Tests
{
   // The network jobs through WorkflowManager: three control points seen from an unknown station, measured in two faces.
   public class NetworkJobTests : IDisposable
   {
      private readonly InstrumentsInterface m_ti = InstrumentsInterface.TheInstruments;
      private readonly string m_scene = Path.Combine(Path.GetTempPath(), "NetworkJobTests.csv");

      public NetworkJobTests()
      {
         lock (typeof(InstrumentsInterface))
         {
            if (m_ti.Application == null)
            {
               ComponentController controller = new ComponentController();
               m_ti.Initialize(controller, new SCS900Application(controller));
               InstrumentsInterface.SetShapeObjectDB(new CsvShapeObjectDB(Path.Combine(Path.GetTempPath(), "NetworkJobTests.ControlPoints.csv")));
            }
         }
         File.WriteAllLines(m_scene, new[] { "STATION,2000,3000,50,1.5", "N1,2100,3000,51", "N2,2000,3080,49.5", "N3,1940,2950,52.2" });
         Environment.SetEnvironmentVariable("SCS900_SCENE", m_scene);
         m_ti.GetSupportedInstrumentModels(out List<InstrumentsInterface.InstrumentModel> models);
         InstrumentsInterface.InstrumentConnectionEventHandler found = (s, e) => m_ti.InitializeConnection(e.Connection);
         m_ti.NewInstrumentConnectionFound += found;
         Assert.True(m_ti.ConnectToInstrument(models.Find(m => !m.Emulated && m.SupportsCable), InstrumentsInterface.ConnectionModes.Cable, new NLManualResetEvent(false)));
         m_ti.NewInstrumentConnectionFound -= found;
         Environment.SetEnvironmentVariable("SCS900_SCENE", null);
         m_ti.InvalidateStationSetup();
      }

      public void Dispose() => m_ti.DisconnectFromInstrument(false, false);

      private static IEnumerable<Control> All(Control parent) => parent.Controls.Cast<Control>().SelectMany(c => new[] { c }.Concat(All(c)));

      // The measurement panel as the station measurer sees it: the operator presses Measure at each prompt.
      private class Operator : WorkflowPanelTask, IMeasurementView
      {
         private NLManualResetEvent m_resume;
         public readonly NLManualResetEvent Done = new NLManualResetEvent(false);
         public readonly List<MeasureStage> Results = new List<MeasureStage>();

         public Operator(IWorkflowArgs args) : base(args) { }
         public override NLSmartString TaskName => NLSmartString.Empty;
         protected override bool OnCreatePanel(IGCExpandablePanel panel, IGCUIFactory factory) => true;
         protected override bool OnAction() => true;
         public void AddSetupMessage(SetupPoint p, MeasureStage stage, NLSmartString m, Color c) { }
         public void AddSetupMessage(SetupPoint p, MeasureStage stage, Measurement m) { lock (Results) Results.Add(stage); }
         public void ShowMessage(NLSmartString m) { }
         public void ShowMessage(NLSmartString m, Color c) { }
         public void ShowStep(SetupPoint p, PanelStep step) => ShowStep(p, step, null, Color.Black);
         public void ShowStep(SetupPoint p, PanelStep step, NLSmartString m, Color c)
         {
            if (step == PanelStep.AimPoint || step == PanelStep.AimPointAgain || step == PanelStep.RoundReview)
               m_resume.Set();
            if (step == PanelStep.Completed)
               Done.Set();
         }
         public bool CanContinue() => true;
         public bool CanStart(IWorkflow workflow) => workflow.Execute(null, null);
         public void ExecuteCommand(WorkflowCommand command) => RunCommandUntilFinish(command);
         public void WaitForSignals(NLManualResetEvent next, NLManualResetEvent resume, NLManualResetEvent pause) => m_resume = resume;
         public void SetBusy(bool busy) { }
         public PanelState CurrentState { get; set; }
      }

      private static SetupPoint Point(string name, double n, double e, double z)
      {
         return new SetupPoint(true, name, "CP", new NLLocation(e, n, z)) { Target = new ShotTargetInfo(false, false, InstrumentsInterface.PrismModes.IM_PRISM, 1, new ShotPrismInfo { ePrismType = PrismTypes.Custom }) };
      }

      // The network measurement workflow's points, measured in two faces and two rounds by the station measurer.
      private StationMeasurer Measure(IWorkflow network)
      {
         SetupPointTable table = (SetupPointTable)network.Args.GetData(WorkflowArgID.TMInstrSetupDB);
         foreach (SetupPoint p in new[] { Point("N1", 2100, 3000, 51), Point("N2", 2000, 3080, 49.5), Point("N3", 1940, 2950, 52.2) })
            table.AddElement(p);
         Operator view = new Operator(network.Args);
         StationMeasurer measurer = new StationMeasurer(table.Elements, null, TaskLogger.Instance, new TraverseParameters(FaceOrder.faceSweep, ReadingKind.Primary, 2, -9.99e+27, 0.04, 2.4e-5));
         measurer.InitializeSetup();
         Assert.True(measurer.StartWorkflow(view, PanelState.Network));
         Assert.True(view.Done.WaitOne(60000));
         for (int i = 0; i < 50 && measurer.GetResectionResult() == null; i++)
            System.Threading.Thread.Sleep(100); // the statistics follow the last step
         Assert.Equal(6, view.Results.Count(s => s == MeasureStage.Pass));
         return measurer;
      }

      [Fact]
      public void SettingsRefuseAnAngleToleranceBelowDisplayAndKeepTheFaceOrder()
      {
         PanelBasedWorkflow workflow = (PanelBasedWorkflow)WorkflowManager.Instance.CreateWorkflow(WORKFLOW_TYPE.TPS_SETTINGS_SETTINGS);
         Assert.True(workflow.Start());
         ExpandablePanel panel = new ExpandablePanel();
         Assert.True(workflow.CurrentTask.CreatePanel(panel, new UIFactory()));
         All(panel).OfType<ComboBox>().First().SelectedIndex = 2;
         TextBox[] fields = All(panel).OfType<TextBox>().ToArray();
         fields[0].Text = "3";
         fields[1].Text = "<1";
         workflow.Next();
         Assert.False(workflow.IsFinished);
         fields[1].Text = "0 00 05";
         workflow.Next();
         Assert.True(workflow.Accepted);
         Assert.Equal(2, NetworkMeasurementSettingsArgs.FaceOrder.IntValue);
         Assert.Equal(3, NetworkMeasurementSettingsArgs.NumberOfRounds.IntValue);
      }

      [Fact]
      public void MeasurementRefusesOneBacksightThenFindsTheSceneStationFromThreePointsInTwoFaces()
      {
         WorkflowManager.Instance.CreateWorkflowArgsQuickModifier(typeof(NetworkMeasurementSettingsArgs)).SetBoolValue(NetworkMeasurementSettingsArgs.AreSettingsDefined, true);
         PanelBasedWorkflow network = (PanelBasedWorkflow)WorkflowManager.Instance.CreateWorkflow(WORKFLOW_TYPE.NETWORK_MEASUREMENT);
         Assert.True(network.Start());
         Assert.True(network.CurrentTask.CreatePanel(new ExpandablePanel(), new UIFactory()));
         ((SetupPointTable)network.Args.GetData(WorkflowArgID.TMInstrSetupDB)).AddElement(Point("N1", 2100, 3000, 51));
         network.Next();
         Assert.IsNotType<NetworkMeasurementPanel>(network.CurrentTask);
         ((SetupPointTable)network.Args.GetData(WorkflowArgID.TMInstrSetupDB)).RemoveAll();
         StationMeasurer measurer = Measure(network);
         Assert.NotNull(measurer.GetResectionResult());
         Assert.True(m_ti.GetCurrentStationLocation().IsEqual2d(new NLLocation(3000, 2000)));
      }

      [Fact]
      public void StatusMapAndResultShowTheMeasurementAndTheResultGoesToTheTaskLog()
      {
         PanelBasedWorkflow network = (PanelBasedWorkflow)WorkflowManager.Instance.CreateWorkflow(WORKFLOW_TYPE.NETWORK_MEASUREMENT);
         Assert.True(network.Start());
         StationMeasurer measurer = Measure(network);
         PanelBasedWorkflow map = (PanelBasedWorkflow)WorkflowManager.Instance.CreateWorkflow(WORKFLOW_TYPE.NETWORK_MEASUREMENT_MAP);
         map.Args.SetData(SCS900TaskStringKey.NWMStatus_NMCE, measurer);
         Assert.True(map.Start());
         ExpandablePanel panel = new ExpandablePanel();
         Assert.True(map.CurrentTask.CreatePanel(panel, new UIFactory()));
         Assert.Contains(All(panel), c => c.Text.Contains("N: 1940.000"));
         IWorkflowArgs args = WorkflowManager.Instance.CreateWorkflow(WORKFLOW_TYPE.NETWORK_MEASUREMENT).Args;
         args.SetData(SCS900TaskStringKey.NWMStatus_NMCE, measurer);
         ResultRun result = new ResultRun(args);
         Assert.True(result.Start() && result.CurrentTask.CreatePanel(new ExpandablePanel(), new UIFactory()));
         result.Next();
         Assert.True(result.Accepted);
         PanelBasedWorkflow log = (PanelBasedWorkflow)WorkflowManager.Instance.CreateWorkflow(WORKFLOW_TYPE.TASK_LOG);
         Assert.True(log.Start());
         panel = new ExpandablePanel();
         Assert.True(log.CurrentTask.CreatePanel(panel, new UIFactory()));
         string text = string.Join("\n", All(panel).Select(c => c.Text));
         Assert.Contains("Network Measurement Result", text.Substring(text.LastIndexOf("Network Measurement Shot")));
      }

      private class ResultRun : SingleTaskWorkflow
      {
         public ResultRun(IWorkflowArgs args) : base(args, new NetworkMeasurementResultTask(args)) { }
      }
   }
}
