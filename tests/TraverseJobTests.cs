/*
 * Runs the traverse measurement workflows end to end against a control-point CSV that is rebuilt
 * in a temporary folder for each test. The constructor writes two control points and starts the
 * program on that file. Helpers turn known coordinates into synthetic total-station shots and
 * write station records through the shared instrument interface, in each test before the workflow
 * is created. The test host then drives the panels by filling text boxes and pressing buttons by
 * index or caption, and the tests check workflow arguments, host messages, the report and the
 * rewritten CSV.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Brimeto.Notelib;
using Brimeto.SCS900.Driver.Instrument;
using Brimeto.SCS900.Framework.Data;
using Brimeto.SCS900.Framework.Position;
using Brimeto.SCS900.Framework.Workflow;
using Brimeto.SCS900.Resources;
using Brimeto.SCS900.Framework.WorkflowArgs;
using Brimeto.SCS900.UI;
using Xunit;
using static SCS900.Tests.Panels;

namespace SCS900.Tests
{
   // The traverse jobs through WorkflowManager: a closed traverse S1 (backsight R1), P2, P3, back to S1 (foresight R1);
   // from P3 the prism over S1 stands 3 cm north and 4 cm west of the mark.
   public class TraverseJobTests
   {
      /// <summary>
      /// Coordinates are easting, northing, elevation, since Shot treats x as easting and y as
      /// northing. S1Prism lies 5 cm from S1 horizontally (a 3-4-5 triangle), which is the only
      /// error put into the scene.
      /// </summary>
      private static readonly NLLocation S1 = new NLLocation(1000, 5000, 100), R1 = new NLLocation(1000, 5100, 101),
         P2 = new NLLocation(1120, 5050, 100.5), P3 = new NLLocation(1090, 4940, 99.8), S1Prism = new NLLocation(999.96, 5000.03, 100);
      /// <summary>
      /// A single shared instrument object, so station data outlives a test; WriteSetup resets it
      /// before each record.
      /// </summary>
      private readonly InstrumentsInterface m_ti = InstrumentsInterface.TheInstruments;
      /// <summary>
      /// xUnit builds a new instance per test, so the constructor empties this fixed folder before
      /// every test.
      /// </summary>
      private readonly string m_folder = Path.Combine(Path.GetTempPath(), "TraverseJobTests");
      private readonly CsvShapeObjectDB m_db;

      public TraverseJobTests()
      {
         if (Directory.Exists(m_folder))
            Directory.Delete(m_folder, true);
         Directory.CreateDirectory(m_folder);
         // Each row is name, northing, easting, elevation and code, matching S1 and R1 above.
         File.WriteAllLines(Path.Combine(m_folder, "ControlPoints.csv"), new[] { "S1,5000,1000,100,STN", "R1,5100,1000,101,BS" });
         m_db = ProgramStart.Start(Path.Combine(m_folder, "ControlPoints.csv"));
      }

      private static TSShotData Shot(NLLocation from, NLLocation to)
      {
         // dZ subtracts the 1.5 m instrument height that WriteSetup sets. For example, S1 to R1
         // gives dN 100, dE 0, dZ -0.5 and hd 100.
         double dN = to.y - from.y, dE = to.x - from.x, dZ = to.z - from.z - 1.5, hd = Math.Sqrt(dN * dN + dE * dE);
         // The angle right is the grid azimuth wrapped into [0, 2π), because Atan2 is negative for
         // westward targets. For S1 to R1 that gives 0, a zenith just past 90° and a slope of
         // about 100.00125.
         return new TSShotData { m_dRawAngleRight = NLMath.Mod2PI(Math.Atan2(dE, dN)), m_dRawZenithAngle = Math.Atan2(hd, dZ), m_dRawSlopeDistance = Math.Sqrt(hd * hd + dZ * dZ) };
      }

      // What the traverse measurement writes for a station: the station, the backsight (the reference) and the foresight.
      private void WriteSetup(string station, NLLocation at, string backsight, NLLocation bs, string foresight, NLLocation fs, NLLocation prism)
      {
         m_ti.ResetStationData();
         m_ti.InstrumentHeight = 1.5;
         m_ti.SetAtStationData(jobPointRecType.RefInfo, jobPointSubType.Standard, station, string.Empty, at, new TsDeviceData(new TSShotData()));
         // Only a foresight that already exists in the database gets design coordinates. Here that
         // is R1 on the closing setup, while P2 and P3 get an invalid location.
         NLLocation fsDesign = m_db.GetPointByName(foresight) != null ? fs : NLLocation.GetInvalidLoc();
         // The foresight is shot at the prism position and coded "TRV"; that code later ends the
         // appended CSV rows.
         m_ti.AddBacksightStationData(jobPointRecType.Resection, jobPointSubType.BacksightPoint, foresight, "TRV", prism, fsDesign, new TsDeviceData(Shot(at, prism)), 0.0, new List<TsRepShotData>(), new ShotPrismInfo(), -9.99e+27);
         // The backsight passes its own coordinates as both the measured and the design location.
         m_ti.AddBacksightStationData(jobPointRecType.Resection, jobPointSubType.ReferencePoint, backsight, string.Empty, bs, bs, new TsDeviceData(Shot(at, bs)), 0.0, new List<TsRepShotData>(), new ShotPrismInfo(), -9.99e+27);
         m_ti.WriteStationDataRecord(true, true);
      }

      private void MeasureTraverse()
      {
         m_db.AddTraverseSetupGroup();
         // Each setup backsights the previous station. The last one reoccupies S1 and foresights
         // R1, closing on the starting reference pair.
         WriteSetup("S1", S1, "R1", R1, "P2", P2, P2);
         WriteSetup("P2", P2, "S1", S1, "P3", P3, P3);
         // The only setup whose prism is off its mark, which gives the misclosures asserted below.
         WriteSetup("P3", P3, "P2", P2, "S1", S1, S1Prism);
         WriteSetup("S1", S1, "P3", P3, "R1", R1, R1);
      }

      // Adjusts the measured traverse with the report named so, through its report and graphic.
      private void AdjustMeasuredTraverse(string reportName)
      {
         MeasureTraverse();
         PanelBasedWorkflow workflow = Create(WORKFLOW_TYPE.TRAVERSE_MEASUREMENT);
         // Puts the report files in the test folder, next to the CSV that the save rewrites.
         workflow.Args.SetData(WorkflowDataKeys.ReportFolderKey, m_folder);
         Assert.True(new TestHost().Run(workflow, panel => { }, panel =>
         {
            // The second panel takes its first choice. Its first two text fields get 10000 and the
            // third gets the report name, which becomes the report's file stem.
            PickFirst(panel);
            TextBox[] fields = Find<TextBox>(panel);
            fields[0].Text = fields[1].Text = "10000";
            fields[2].Text = reportName;
         }, PickFirst, PickFirst, PickFirst, PickFirst));
      }

      [Fact]
      public void SettingsRefuseAnEmptyNumberOfRoundsAndKeepTheFaceOrder()
      {
         PanelBasedWorkflow workflow = Create(WORKFLOW_TYPE.TRAVERSE_MEASUREMENT_SETTINGS);
         ExpandablePanel panel = Open(workflow);
         PickFirst(panel);
         TextBox rounds = Find<TextBox>(panel)[0];
         rounds.Text = "";
         // The empty round count must be refused before "2" is accepted. Face order stays 0
         // because it is never touched.
         RefusedThenAccepted(workflow, () => rounds.Text = "2");
         Assert.Equal(2, TraverseMeasurementSettingsArgs.NumberOfRounds.IntValue);
         Assert.Equal(0, TraverseMeasurementSettingsArgs.FaceOrder.IntValue);
         Assert.True(TraverseMeasurementSettingsArgs.AreSettingsDefined.BoolValue);
      }

      [Fact]
      public void MeasurementTableListsTheStationsAndAdjustingNeedsTwoOfThem()
      {
         m_db.AddTraverseSetupGroup();
         // Writes a single setup only, so the workflow is expected to remain on the table task.
         WriteSetup("S1", S1, "R1", R1, "P2", P2, P2);
         PanelBasedWorkflow workflow = Create(WORKFLOW_TYPE.TRAVERSE_MEASUREMENT);
         string[] row = null;
         new TestHost().Run(workflow, panel => row = ((System.Data.DataTable)All(panel).OfType<DataGridView>().Single().DataSource).Rows[0].ItemArray.Select(v => v.ToString()).ToArray());
         // The row is station, instrument height to three decimals, backsight, a zero value,
         // foresight and a zero value.
         Assert.Equal(new[] { "S1", "1.500", "R1", "0.000", "P2", "0.000" }, row);
         Assert.IsType<TraverseMeasurementTableTask>(workflow.CurrentTask);
      }

      [Fact]
      public void InstrumentSetupAddsATypedGroundPointAndRefusesABadNumber()
      {
         TestHost host = new TestHost();
         string[] shown = null;
         host.Run(Create(WORKFLOW_TYPE.TRAVERSE_MEASUREMENT),
            p => Unposted(() => Press("Add Point", 1)(p)),
            p => { Press("Add", 1)(p); shown = Find<TextBox>(p).Select(t => t.Text).ToArray(); },
            p => { TextBox[] f = Find<TextBox>(p); f[0].Text = "G1"; f[2].Text = "abc"; },
            p => { TextBox[] f = Find<TextBox>(p); f[1].Text = "GP"; f[2].Text = "1100"; f[3].Text = "5020"; f[4].Text = "99.5"; });
         Assert.Contains(SCS900Strings.Err_InvalidNumber.ToString(), host.Messages);
         // The third field (1100) becomes y and the fourth (5020) becomes x.
         Assert.True(m_db.GetPointByName("G1").Location.IsEqual(new NLLocation(5020, 1100, 99.5)));
         Assert.Contains("G1", shown);
      }

      [Fact]
      public void InstrumentSetupTakesATypedControlPointAsTheFirstStation()
      {
         PanelBasedWorkflow workflow = Create(WORKFLOW_TYPE.TRAVERSE_MEASUREMENT);
         new TestHost().Run(workflow, p => Unposted(() => Press("Add Point", 1)(p)), p => { TextBox[] f = Find<TextBox>(p); f[0].Text = "S1"; f[1].Text = "1.5"; });
         // Typing an existing control name with a height should resolve to that point's stored
         // location.
         Assert.True(((DetailedKnownPoint)workflow.Args.GetData(StringDecoder.Decode("", 58372))).Location.IsEqual(S1));
      }

      [Fact]
      public void InstrumentSetupTakesTheTypedNewForesightAfterAPickOfAnExistingPoint()
      {
         m_db.AddTraverseSetupGroup();
         WriteSetup("S1", S1, "R1", R1, "P2", P2, P2);
         TraverseMeasurementSettingsArgs.AreSettingsDefined.Set(true);
         PanelBasedWorkflow workflow = Create(WORKFLOW_TYPE.TRAVERSE_MEASUREMENT);
         new TestHost().Run(workflow, p => Unposted(() => Press("Add Point", 1)(p)), p => Find<TextBox>(p)[1].Text = "1.5", p =>
         {
            Find<ComboBox>(p)[0].SelectedItem = "Existing Point";
            Press("Select", 1)(p);
            // After a pick of an existing point, the mode is switched back to a new point named
            // N1. The check below expects the typed name to win.
            Find<ComboBox>(p)[0].SelectedItem = "New Point";
            TextBox[] f = Find<TextBox>(p);
            f[2].Text = "N1";
            f[4].Text = "0";
            foreach (GCClickableTextControl target in Find<GCClickableTextControl>(p))
               Find<Button>(target)[0].PerformClick();
         }, Pick("R1"), PickFirst, PickFirst);
         Assert.Equal("N1", ((RangePair)workflow.Args.GetData(StringDecoder.Decode("", 63398))).Second.PointName);
      }

      [Fact]
      public void AdjustmentReportAndSaveGiveTheMisclosureOfThePrismOffAndAppendTheAdjustedPoints()
      {
         AdjustMeasuredTraverse("trav");

         string[] report = File.ReadAllLines(Path.Combine(m_folder, "trav.dat"));
         // the legs run with the means of the forward and reverse distances: computed from the scene
         Assert.Contains("   Northing Misclosure: 0.016 m", report);
         Assert.Contains("   Easting Misclosure: -0.019 m", report);
         Assert.Contains("   Horizontal Misclosure: 0.025 m", report);
         Assert.Contains("   Angular Misclosure: 0°00'05\"", report);
         Assert.True(File.Exists(Path.Combine(m_folder, "TraverseReport.xml")));
         string[] points = File.ReadAllLines(Path.Combine(m_folder, "ControlPoints.csv"));
         // Two original rows plus the two appended adjusted points, P2 and P3.
         Assert.Equal(4, points.Length);
         // The adjusted northing of P2 lands just under its scene value of 5050.
         Assert.StartsWith("P2,5049.99", points[2]);
         Assert.EndsWith(",TRV", points[3]);
      }

      [Fact]
      public void ReportNamedAsTheTemporaryFileIsKept()
      {
         AdjustMeasuredTraverse("traverse");
         // The report named "traverse" still exists after the run and shows the same 0.025 m
         // misclosure.
         Assert.Contains("   Horizontal Misclosure: 0.025 m", File.ReadAllLines(Path.Combine(m_folder, "traverse.dat")));
      }
   }
}
