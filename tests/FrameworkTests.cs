/*
 * Exercises framework pieces on their own: the CSV control-point store is read, appended to, used
 * for point naming and used for a closed-traverse adjustment. It also covers the angle and
 * distance formatters with a minimum validator, the application's option and licence checks, and
 * the logger's level filter. Each test instance owns one unique temporary path. Tests write to it
 * as they need, and Dispose deletes it.
 */
using System;
using System.IO;
using Brimeto.Notelib;
using Brimeto.SCS900.Framework.Application;
using Brimeto.SCS900.Framework.Converter;
using Brimeto.SCS900.Framework;
using Brimeto.SCS900.Framework.Data;
using Brimeto.SCS900.Framework.Position;
using Brimeto.SCS900.Framework.Utilities;
using Xunit;

namespace SCS900.Tests
{
   public class FrameworkTests : IDisposable
   {
      /// <summary>
      /// A fresh GUID per instance keeps the tests apart, because xUnit builds a new instance for
      /// every test method and so gives each one its own file.
      /// </summary>
      private readonly string m_path = Path.Combine(Path.GetTempPath(), "scs900-fw-" + Guid.NewGuid().ToString("N") + ".csv");

      public void Dispose()
      {
         // Tests that never write the path still end cleanly here, since File.Delete does not
         // throw when the file is missing.
         File.Delete(m_path);
      }

      [Fact]
      public void ControlPointFileIsReadAndAppendedPointsReachTheFile()
      {
         // The asserts show the column order name, y, x, z, code: 1000.5 lands in Location.y and
         // 2000.25 in Location.x. "bad line" gives no point under its text. CP2's empty z leaves
         // its vertical invalid.
         File.WriteAllText(m_path, "CP1,1000.5,2000.25,10.125,IRON\nbad line\nCP2,1010,2010,,\n");
         CsvShapeObjectDB db = new CsvShapeObjectDB(m_path);
         IGCPoint cp1 = db.GetPointByName("CP1");
         Assert.Equal(1000.5, cp1.Location.y);
         Assert.Equal(2000.25, cp1.Location.x);
         Assert.Equal(10.125, cp1.Location.z);
         Assert.Equal("IRON", cp1.Code);
         Assert.False(db.GetPointByName("CP2").Location.IsVerticalValid());
         Assert.Null(db.GetPointByName("bad line"));

         // NLLocation takes (x, y, z), and the append writes y before x, so (3000, 4000) becomes
         // "4000,3000" on disk. That matches the read order, so the reread point has y = 4000.
         db.AppendControlPoint(new NLLocation(3000.0, 4000.0, 5.5), "ST9", "STN");
         Assert.EndsWith("ST9,4000,3000,5.5,STN" + Environment.NewLine, File.ReadAllText(m_path));
         IGCPoint reread = new CsvShapeObjectDB(m_path).GetPointByName("ST9");
         Assert.Equal(4000.0, reread.Location.y);
         // The count is three: CP1, CP2 and the appended ST9. The unparsable line is not among
         // them, and the empty NLExtents passed here leaves none of the three out.
         Assert.Equal(3, new System.Collections.Generic.List<IGCPoint>(db.GetControlPoints(new NLExtents())).Count);
      }

      /// <summary>
      /// Every observation built here has elevation 10, zenith angle π/2 and equal target and
      /// instrument heights of 1.5. The sights are therefore horizontal, and the traverse asserts
      /// deal only with plan values.
      /// </summary>
      private static JOB_TS_SETUP_POINT Pt(jobPointSubType type, string name, double n, double e, double ha, double sd)
      {
         return new JOB_TS_SETUP_POINT { ePointRecSubType = type, wzPointName = name, wzPointDescription = "", dDesignN = n, dDesignE = e, dDesignElv = 10.0,
            dHA = ha, dVA = Math.PI / 2.0, dSD = sd, dTargetHeight = 1.5, dInstrumentHeight = 1.5 };
      }

      /// <summary>
      /// Saves the setup into the last group (NumberOfTsTraverseSetupGroups - 1), so
      /// AddTraverseSetupGroup must run before the first call. Indices 0, 1 and 2 hold the station,
      /// backsight and foresight, and SaveTsSetup commits them.
      /// </summary>
      private static void AddSetup(CsvShapeObjectDB db, JOB_TS_SETUP_POINT station, JOB_TS_SETUP_POINT backsight, JOB_TS_SETUP_POINT foresight)
      {
         ITsSetupRecord record = db.CreateTsTraverseSetupRecord(db.NumberOfTsTraverseSetupGroups - 1);
         record.SaveTsStationSetupPoint(TsSetupDataAttributes.TsSetupPoint, 0, station, 0);
         record.SaveTsStationSetupPoint(TsSetupDataAttributes.TsSetupPoint, 1, backsight, 0);
         record.SaveTsStationSetupPoint(TsSetupDataAttributes.TsSetupPoint, 2, foresight, 0);
         record.SaveTsSetup();
      }

      [Fact]
      public void ClosedTraverseIsAdjustedOntoTheKnownEnd()
      {
         // A(0,0) -> P1 (100 m east) -> E(100 N, 100 E); backsight BS due north of A, foresight F due east of E.
         // The leg P1-E is 2 cm long and the last angle 10" too large.
         const double m = NLConstants.NL_MISSING_DOUBLE;
         // One arc second is π/648000 radians, since 180° holds 648000 seconds.
         double tenSeconds = 10.0 * Math.PI / 648000.0;
         CsvShapeObjectDB db = new CsvShapeObjectDB(m_path);
         db.AddTraverseSetupGroup();
         // P1 carries NL_MISSING_DOUBLE for its coordinates wherever it appears, so it is the one
         // point the adjustment has to compute. A, BS, E and F have design coordinates.
         AddSetup(db, Pt(jobPointSubType.ptsType_TS_StationPoint, "A", 0, 0, 0, 0), Pt(jobPointSubType.ptsType_TS_BackSightPoint, "BS", 100, 0, 0, 100),
            Pt(jobPointSubType.ptsType_TS_ForeSightPoint, "P1", m, m, Math.PI / 2.0, 100));
         AddSetup(db, Pt(jobPointSubType.ptsType_TS_StationPoint, "P1", m, m, 0, 0), Pt(jobPointSubType.ptsType_TS_BackSightPoint, "A", 0, 0, 0, 100),
            Pt(jobPointSubType.ptsType_TS_ForeSightPoint, "E", 100, 100, Math.PI / 2.0, 100.02));
         AddSetup(db, Pt(jobPointSubType.ptsType_TS_StationPoint, "E", 100, 100, 0, 0), Pt(jobPointSubType.ptsType_TS_BackSightPoint, "P1", m, m, 0, 100.02),
            Pt(jobPointSubType.ptsType_TS_ForeSightPoint, "F", 100, 200, 1.5 * Math.PI + tenSeconds, 100));
         TraverseAdjustmentSettings settings = new TraverseAdjustmentSettings { AdjustmentType = TraverseAdjustType.TAT_COMPASS_ADJUSTMENT,
            AngularDistribution = TraverseErrorDistributionMethod.DQT_EQUAL_PROPORTION, VerticalDistribution = TraverseErrorDistributionMethod.DQT_PROPORTIONAL_TO_DISTANCE };

         Assert.True(db.GenerateTraverseReport(m_path + ".rpc", settings, new TraverseSiteSettings(), out TraverseReport report));
         File.Delete(m_path + ".rpc");
         // The 10" excess at E is the angular misclosure. The extra 2 cm lies on P1-E, the leg
         // running north, so it appears as a 0.02 northing misclosure.
         Assert.Equal(tenSeconds, report.BeforeAdjustment.AngularMisclosureBefore, 9);
         Assert.Equal(0.02, report.BeforeAdjustment.NorthingMisclosureBefore, 9);
         // Precision is total length over misclosure: (100 + 100.02) / 0.02 = 10001.
         Assert.Equal(10001.0, report.BeforeAdjustment.HorizontalPrecisionBefore);
         Assert.Equal(0.0, report.AfterAngularAdjustment.AngularMisclosureMid);
         // After both adjustment stages, the traverse closes exactly on the known end E.
         Assert.Equal(0.0, report.AfterDistanceAdjustment.NorthingMisclosureFinal, 9);
         Assert.Equal(0.0, report.AfterDistanceAdjustment.EastingMisclosureFinal, 9);
         TraverseResultPoint p1 = report.AdjustedPoints.Find(p => p.PointName == "P1");
         // P1 was computed rather than given, so it is marked for saving and is not fixed.
         Assert.True(p1.SaveIt && !p1.Fixed);
         // The compass adjustment spreads the -0.02 northing correction by leg length. The first
         // leg takes about 100 / 200.02 of it, so P1 moves about 0.01 south while X stays at 100.
         Assert.Equal(100.0, p1.X, 2);
         Assert.Equal(-0.01, p1.Y, 2);
         // The stations are listed in the order their setups were added.
         Assert.Equal(new[] { "A", "P1", "E" }, report.Header.Stations);
      }

      [Fact]
      public void NextFreePointNameCountsOnKeepingTheWidth()
      {
         File.WriteAllText(m_path, "CP09,1,1,1,\nCP10,2,2,2,\n");
         CsvShapeObjectDB db = new CsvShapeObjectDB(m_path);
         // CP10 already exists, so the next free name after CP09 is CP11, and the two-digit width
         // is kept.
         Assert.Equal("CP11", db.GetNextAvailablePointName("CP09"));
         // A name with no trailing number gets a 1 appended.
         Assert.Equal("BS1", db.IncrementPointName("BS"));
         // The refused name contains a comma, which is also the control-point file's column
         // separator.
         Assert.False(db.IsValidPointName("A,B", true));
      }

      [Fact]
      public void AngleIsShownInDmsAndReadBack()
      {
         // 123°45'06" converted to radians; the formatter works on radians.
         double angle = (123.0 + 45.0 / 60.0 + 6.0 / 3600.0) * Math.PI / 180.0;
         DoubleFormatter f = Formatters.Instance.GetDoubleFormatter(DoubleFormatTypes.HorizontalAngle);
         Assert.Equal("123°45'06\"", f.ToString(angle, false).ToString());
         // The last argument asks for one decimal of seconds, so 59.94" is shown as 59.9 and the
         // minutes and degrees stay zero-padded.
         Assert.Equal("0°00'59.9\"", f.ToString(59.94 * Math.PI / 648000.0, false, false, 1).ToString());
         Assert.Equal(angle, f.FromString("123°45'06\""), 12);
         // Space-separated degrees, minutes and seconds parse to the same value as the symbol
         // form.
         Assert.Equal(angle, f.FromString("123 45 06"), 12);
         Assert.Throws<FormatException>(() => f.FromString("12x"));
      }

      [Fact]
      public void DistanceIsShownInMetresAndTheValidatorRefusesLowValues()
      {
         DoubleFormatter f = Formatters.Instance.GetDoubleFormatter(DoubleFormatTypes.Distance);
         // The third argument adds the unit, and the value is rounded to three decimals: 1.23456
         // becomes 1.235.
         Assert.Equal("1.235 m", f.ToString(1.23456, false, true).ToString());
         // A missing value is shown as "?" when the second argument is false and as an empty
         // string when it is true.
         Assert.Equal("?", f.ToString(NLConstants.NL_MISSING_DOUBLE, false).ToString());
         Assert.Equal("", f.ToString(NLConstants.NL_MISSING_DOUBLE, true).ToString());
         // The unit suffix is accepted when the text is read back.
         Assert.Equal(1.5, f.FromString("1.500 m"));
         IDoubleFormatter min = Formatters.Instance.GetDoubleFormatter(DoubleFormatTypes.Height, new MinValidator<double>(0.1));
         // The validator turns a value below its minimum of 0.1 into a FormatException from
         // FromString.
         Assert.Throws<FormatException>(() => min.FromString("0.05"));
      }

      [Fact]
      public void NoOptionIsInstalledAndNoModuleLicensed()
      {
         // A fresh application with a new ComponentController reports no installed options, no
         // licensed module and no emulation.
         SCS900Application app = new SCS900Application(new ComponentController());
         Assert.False(app.IsOptionInstalled("DIACI"));
         Assert.False(app.IsOptionInstalled(UtilityModelSpecificOption.EmulatorInstruments.ToString()));
         Assert.False(app.VerifyLicensedForModule(SCS900AppModules.Elteza));
         Assert.False(app.Emulated);
      }

      [Fact]
      public void LoggerLeavesOutMessagesAboveItsLevel()
      {
         ApplicationLogger logger = new ApplicationLogger("Test", m_path);
         // DetailedLogging lies above the logger's starting level and is dropped. The ERROR entry
         // is formatted and reaches the file before the file is read.
         logger.Log(LoggingLevels.DetailedLogging, "detail");
         logger.LogFormatted(LoggingLevels.ERROR, "port {0}", 4);
         string text = File.ReadAllText(m_path);
         Assert.DoesNotContain("detail", text);
         Assert.Contains("port 4", text);
         // With the level set to Off, even ERROR messages stop reaching the file.
         logger.Level = LoggingLevels.Off;
         logger.Log(LoggingLevels.ERROR, "off");
         Assert.DoesNotContain("off", File.ReadAllText(m_path));
      }
   }
}
