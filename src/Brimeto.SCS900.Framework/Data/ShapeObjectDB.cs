/*
 * Keeps a job's control points in a comma-separated text file and its setup records in memory.
 * CsvShapeObjectDB reads the file once in its constructor into a list that every lookup searches.
 * AppendControlPoint both appends a line and adds to that list, so the two agree only while this
 * object alone writes the file. Traverse setups live in numbered groups: AddTraverseSetupGroup
 * must make a group before records go into it, and the report works on the active records of the
 * newest group. The uncalibrated projection converts nothing.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Xml;
using Brimeto.Notelib;
using Brimeto.SCS900.Framework.Converter;
using Brimeto.SCS900.Framework.Position;
using Brimeto.SCS900.UI;

namespace Brimeto.SCS900.Framework.Data
{
   public enum PointAttributes
   {
      Name, Code, Description
   }

   /// <summary>An object of the job database; its attributes are read by name.</summary>
   public interface IGCShapeObject
   {
      object this[PointAttributes attribute] { get; }
   }

   /// <summary>A control point: a named grid position with a code.</summary>
   public interface IGCPoint : IGCShapeObject, INLPointLocation
   {
      string Name { get; }
      string Code { get; }
      bool IsControlPoint();
   }

   /// <summary>Grid to geodetic conversion of the job's coordinate system.</summary>
   public interface IProjectionEngine
   {
      bool IsCalibrated();
      bool PlaneToGeodeticCoordinate(double northing, double easting, double elevation, out double latitude, out double longitude, out double height);
      bool GetScaleAndConvergence(double northing, double easting, double elevation, ref double scale, ref double tsScaleFactor, ref double convergence);
   }

   /// <summary>The coordinate system of a job without calibration: grid coordinates only, no geodetic conversion.</summary>
   public class UncalibratedProjection : IProjectionEngine
   {
      public bool IsCalibrated()
      {
         return false;
      }

      public bool PlaneToGeodeticCoordinate(double northing, double easting, double elevation, out double latitude, out double longitude, out double height)
      {
         // The outputs are set to the missing value and the result is false, so callers can tell
         // that no conversion happened.
         latitude = longitude = height = NLConstants.NL_MISSING_DOUBLE;
         return false;
      }

      public bool GetScaleAndConvergence(double northing, double easting, double elevation, ref double scale, ref double tsScaleFactor, ref double convergence)
      {
         // The ref values are left as they were passed in.
         return false;
      }
   }

   /// <summary>The job's points.</summary>
   public interface IShapeObjectDB
   {
      IEnumerable<IGCPoint> GetControlPoints(NLExtents extents);
      IGCPoint GetPointByName(string name);
      IGCPoint AppendControlPoint(NLLocation location, string name, string code);
      string GetNextAvailablePointName(string name);
      string IncrementPointName(string name);
      bool IsValidPointName(string name, bool allowStakeoutNames);
      NLSmartString InvalidNameMsg(NLSmartString entity);
      IProjectionEngine GetProjectionEngine();
      int NumberOfTsTraverseSetupGroups { get; }
      int AddTraverseSetupGroup();
      ITsSetupRecord CreateTsStationSetupRecord();
      ITsSetupRecord CreateTsTraverseSetupRecord(int group);
      IEnumerable<ITsSetupRecord> LoadActiveTsTraverseSetupRecords(int group);
      bool GenerateTraverseReport(string reportFile, TraverseAdjustmentSettings settings, TraverseSiteSettings site, out TraverseReport report);
      void WriteTraverseReportToFileForQA(TraverseReport_Formatted report, string xmlFile, out ReportGroupItem[] groups);
   }

   public class GCPoint : IGCPoint
   {
      public GCPoint(string name, NLLocation location, string code)
      {
         Name = name;
         Location = location;
         // A null code is stored as empty text, so Code is never null.
         Code = code ?? string.Empty;
      }

      public string Name { get; private set; }
      public string Code { get; private set; }
      public NLLocation Location { get; private set; }

      public bool IsControlPoint()
      {
         return true;
      }

      public object this[PointAttributes attribute]
      {
         // Only Name gives the name; Code, Description and any other value give the code.
         get { return attribute == PointAttributes.Name ? Name : Code; }
      }
   }

   /// <summary>The control points kept in a text file, one point a line: name,northing,easting,elevation,code.
   /// The file is read when the database is made; each appended point adds a line.</summary>
   public class CsvShapeObjectDB : IShapeObjectDB
   {
      private static readonly CultureInfo s_culture = CultureInfo.InvariantCulture;
      private readonly string m_path;
      private readonly List<IGCPoint> m_points = new List<IGCPoint>();
      private readonly IProjectionEngine m_projection = new UncalibratedProjection();
      private readonly List<TsSetupRecord> m_stationSetups = new List<TsSetupRecord>();
      private readonly List<List<TsSetupRecord>> m_traverseGroups = new List<List<TsSetupRecord>>();

      public CsvShapeObjectDB(string path)
      {
         m_path = path;
         if (!File.Exists(path))
            return;
         foreach (string line in File.ReadAllLines(path))
         {
            string[] f = line.Split(',');
            double n, e, z;
            // A line is skipped without notice if it has fewer than four fields (the elevation
            // field must be present, even if empty), an empty name, or an unreadable northing or
            // easting; a blank or bad elevation is kept as missing.
            if (f.Length < 4 || f[0].Trim().Length == 0 || !TryRead(f[1], out n) || !TryRead(f[2], out e))
               continue;
            if (!TryRead(f[3], out z))
               z = NLConstants.NL_MISSING_DOUBLE;
            // The file holds northing before easting, but NLLocation takes easting first:
            // CP1,5000,2000,100,BM gives x 2000, y 5000, z 100. Points with duplicate names are
            // all kept.
            m_points.Add(new GCPoint(f[0].Trim(), new NLLocation(e, n, z), f.Length > 4 ? f[4].Trim() : string.Empty));
         }
      }

      private static bool TryRead(string text, out double value)
      {
         return double.TryParse(text.Trim(), NumberStyles.Float, s_culture, out value);
      }

      public IEnumerable<IGCPoint> GetControlPoints(NLExtents extents)
      {
         // Returns a copy of every point, so callers can enumerate it while points are appended.
         return m_points.ToArray();
      }

      public IGCPoint GetPointByName(string name)
      {
         // The match is ordinal, so case counts; with duplicate names the first one read wins, and
         // the result is null when none matches.
         return m_points.Find(p => string.Equals(p.Name, name, StringComparison.Ordinal));
      }

      /// <summary>The name, or when a point has it already the first free name counting on from it.</summary>
      public string GetNextAvailablePointName(string name)
      {
         // With CP1 and CP2 taken, CP1 steps to CP2 and then CP3, which is returned.
         while (GetPointByName(name) != null)
            name = IncrementPointName(name);
         return name;
      }

      /// <summary>Adds one to the number the name ends with, keeping its width (CP09 to CP10); a name without one gets 1.</summary>
      public string IncrementPointName(string name)
      {
         int start = name.Length;
         while (start > 0 && char.IsDigit(name[start - 1]))
            start--;
         // A name with no trailing digits gets 1 added, and an empty name gives 1.
         if (start == name.Length)
            return name + "1";
         string digits = name.Substring(start);
         // Decimal holds far longer digit runs than int does; CP099 gives 100, padded to three
         // digits, so CP100, and CP9 gives CP10 because padding never shortens.
         string next = (decimal.Parse(digits, s_culture) + 1).ToString(s_culture);
         return name.Substring(0, start) + next.PadLeft(digits.Length, '0');
      }

      /// <summary>A name must have text and no comma (the field separator of the file) or control character.</summary>
      public bool IsValidPointName(string name, bool allowStakeoutNames)
      {
         // Null, empty and whitespace-only names are refused.
         if (string.IsNullOrEmpty(name) || name.Trim().Length == 0)
            return false;
         foreach (char c in name)
         {
            // A comma would split the name across fields when the file is read back.
            if (c == ',' || char.IsControl(c))
               return false;
         }
         return true;
      }

      public NLSmartString InvalidNameMsg(NLSmartString entity)
      {
         return NLSmartString.FromFixedText("The " + entity + " name must not be empty and must not hold a comma.");
      }

      public IProjectionEngine GetProjectionEngine()
      {
         return m_projection;
      }

      public int NumberOfTsTraverseSetupGroups
      {
         get { return m_traverseGroups.Count; }
      }

      /// <summary>Starts a new traverse; returns its group index.</summary>
      public int AddTraverseSetupGroup()
      {
         m_traverseGroups.Add(new List<TsSetupRecord>());
         // Groups are only ever added, so the index stays valid for the life of this object.
         return m_traverseGroups.Count - 1;
      }

      public ITsSetupRecord CreateTsStationSetupRecord()
      {
         TsSetupRecord record = new TsSetupRecord();
         // Station setups are kept only in this object's memory; nothing here writes them to the
         // file.
         m_stationSetups.Add(record);
         return record;
      }

      public ITsSetupRecord CreateTsTraverseSetupRecord(int group)
      {
         TsSetupRecord record = new TsSetupRecord { IsTraverse = true };
         // The group must already exist, or the list indexer throws ArgumentOutOfRangeException.
         m_traverseGroups[group].Add(record);
         return record;
      }

      /// <summary>The saved setups of the traverse group that are not taken back, in the order they were made.</summary>
      public IEnumerable<ITsSetupRecord> LoadActiveTsTraverseSetupRecords(int group)
      {
         List<ITsSetupRecord> records = new List<ITsSetupRecord>();
         // An unknown group index gives an empty list rather than an error.
         if (group >= 0 && group < m_traverseGroups.Count)
            records.AddRange(m_traverseGroups[group].FindAll(r => r.IsSaved && r.IsActive));
         return records;
      }

      /// <summary>Computes the last traverse and writes its report as text; false when the setups make no closed traverse.</summary>
      public bool GenerateTraverseReport(string reportFile, TraverseAdjustmentSettings settings, TraverseSiteSettings site, out TraverseReport report)
      {
         // The newest group is used; with no groups the index is -1 and an empty record list goes
         // to Compute.
         report = TraverseReport.Compute(LoadActiveTsTraverseSetupRecords(m_traverseGroups.Count - 1), settings, site.ScaleFactor);
         if (report == null)
            return false;
         // Nothing is written when Compute gives no report.
         List<string> lines = new List<string>();
         foreach (ReportGroupItem group in new TraverseReport_Formatted(Formatters.Instance, report).ToReportGroups())
         {
            lines.Add(group.Title.ToString());
            foreach (KeyValuePair<NLSmartString, NLSmartString> item in group.Items)
               lines.Add("   " + item.Key + ": " + item.Value);
         }
         File.WriteAllLines(reportFile, lines.ToArray());
         return true;
      }

      /// <summary>Writes the report groups to an XML file for quality assurance and gives them back.</summary>
      public void WriteTraverseReportToFileForQA(TraverseReport_Formatted report, string xmlFile, out ReportGroupItem[] groups)
      {
         groups = report.ToReportGroups();
         // The using block closes the writer, which ends the document and flushes the file; the
         // layout is TraverseReport, then Group with a Title, then Item with a Label and a Value.
         using (XmlWriter writer = XmlWriter.Create(xmlFile, new XmlWriterSettings { Indent = true }))
         {
            writer.WriteStartElement("TraverseReport");
            foreach (ReportGroupItem group in groups)
            {
               writer.WriteStartElement("Group");
               writer.WriteAttributeString("Title", group.Title.ToString());
               foreach (KeyValuePair<NLSmartString, NLSmartString> item in group.Items)
               {
                  writer.WriteStartElement("Item");
                  writer.WriteAttributeString("Label", item.Key.ToString());
                  writer.WriteAttributeString("Value", item.Value.ToString());
                  writer.WriteEndElement();
               }
               writer.WriteEndElement();
            }
            writer.WriteEndElement();
         }
      }

      public IGCPoint AppendControlPoint(NLLocation location, string name, string code)
      {
         // The location is built anew so that later changes to the caller's value do not reach the
         // stored point.
         GCPoint point = new GCPoint(name, new NLLocation(location.x, location.y, location.z), code);
         // A missing elevation is written as an empty field, which the constructor reads back as
         // missing; the R format keeps each double exact on the round trip.
         string z = location.IsVerticalValid() ? location.z.ToString("R", s_culture) : string.Empty;
         // The fields are name, northing (y), easting (x), elevation and code, the order in which
         // the constructor reads them.
         string line = string.Format(s_culture, "{0},{1:R},{2:R},{3},{4}", name, location.y, location.x, z, point.Code);
         string folder = Path.GetDirectoryName(Path.GetFullPath(m_path));
         Directory.CreateDirectory(folder);
         // When the file does not end in a line break, one is written first so the new point does
         // not join the last line; this reads the whole file on each append.
         bool needsNewLine = File.Exists(m_path) && new FileInfo(m_path).Length > 0 && !File.ReadAllText(m_path).EndsWith("\n");
         File.AppendAllText(m_path, (needsNewLine ? Environment.NewLine : string.Empty) + line + Environment.NewLine);
         // The point joins the list only after the write returns, so an exception from the write
         // leaves the list unchanged; the name is written as given, and a duplicate is still found
         // as the earlier point.
         m_points.Add(point);
         return point;
      }
   }
}
