/*
 * Computes a traverse between known design points from total-station setup records, and keeps the
 * result of each stage. Compute takes one station, backsight and foresight from each record. It
 * carries azimuths forward from the backsight azimuth and builds one leg per observed foresight.
 * It then calls Close three times: on the raw legs, after the angular misclosure is spread into
 * the azimuths, and after the coordinate misclosures are spread into per-leg corrections. Close
 * adds up leg vectors and corrections from the start and overwrites each leg's coordinates, so the
 * legs end up holding the last stage. The generic stage classes hold doubles here and formatted
 * text elsewhere.
 */
using System;
using System.Collections.Generic;
using Brimeto.Notelib;
using Brimeto.SCS900.Framework.Converter;
using Brimeto.SCS900.Framework.Position;

namespace Brimeto.SCS900.Framework.Data
{
   /// <summary>
   /// Chooses how Compute spreads the northing and easting misclosure; TAT_NONE leaves both
   /// corrections at zero.
   /// </summary>
   public enum TraverseAdjustType
   {
      TAT_NONE, TAT_COMPASS_ADJUSTMENT, TAT_TRANSIT_ADJUSTMENT
   }

   /// <summary>
   /// Used for both the angular and the vertical misclosure; DQT_NONE skips that distribution.
   /// </summary>
   public enum TraverseErrorDistributionMethod
   {
      DQT_PROPORTIONAL_TO_DISTANCE, DQT_EQUAL_PROPORTION, DQT_NONE
   }

   public enum TraverseStationReport
   {
      HorizontalDistance, HorizontalAdjustments, VerticalDistance, VerticalAdjustments
   }

   /// <summary>
   /// Read by Compute: the horizontal rule, and how the angular and vertical errors are spread over
   /// the legs.
   /// </summary>
   public class TraverseAdjustmentSettings
   {
      public TraverseAdjustType AdjustmentType { get; set; }
      public TraverseErrorDistributionMethod AngularDistribution { get; set; }
      public TraverseErrorDistributionMethod VerticalDistribution { get; set; }
   }

   /// <summary>Units of the site; only the scale factor enters the computation.</summary>
   public class TraverseSiteSettings
   {
      public Notelib.Units.AngleUnits AngleUnits { get; set; }
      public Notelib.Units.AzimuthFormats AzimuthFormats { get; set; }
      public Notelib.Units.GridCoordinate GridCoordinate { get; set; }
      public Notelib.Units.SurveyUnits SurveyUnits { get; set; }
      public double ScaleFactor { get; set; } = 1.0;
   }

   /// <summary>A point of the adjusted traverse; Fixed for the known start and end.</summary>
   public class TraverseResultPoint
   {
      /// <summary>
      /// X is the easting and Y the northing, as Compute passes them; computed points carry the
      /// missing-value marker in Z when the start has no valid elevation.
      /// </summary>
      public TraverseResultPoint(string pointName, string pointCode, double x, double y, double z, bool isFixed, bool saveIt)
      {
         PointName = pointName;
         PointCode = pointCode;
         X = x;
         Y = y;
         Z = z;
         Fixed = isFixed;
         SaveIt = saveIt;
      }

      public string PointName { get; private set; }
      public string PointCode { get; private set; }
      public double X { get; private set; }
      public double Y { get; private set; }
      public double Z { get; private set; }
      public bool Fixed { get; private set; }
      public bool SaveIt { get; set; }
   }

   /// <summary>
   /// Start, end and their reference points, with azimuths in radians; T is double in the raw
   /// report and NLSmartString in the formatted one. ForesightAzimuth is the missing marker and
   /// ForesightPointId is empty when the traverse ends on a foresight instead of closing the
   /// angles.
   /// </summary>
   public class TraverseHeader<T>
   {
      public List<string> Stations = new List<string>();
      public string StartingPointId, BacksightPointId, EndPointId, ForesightPointId;
      public T BacksightAzimuth, ForesightAzimuth;
   }

   /// <summary>
   /// Misclosures are computed minus known; precisions are the N of 1:N, capped at int.MaxValue.
   /// </summary>
   public class TraverseBeforeAdjustment<T>
   {
      public T AngularMisclosureBefore, EastingMisclosureBefore, NorthingMisclosureBefore, VerticalMisclosureBefore,
         HorizontalMisclosureBefore, TraverseLength, HorizontalPrecisionBefore, VerticalPrecisionBefore;
   }

   public class TraverseAfterAngularAdjustment<T>
   {
      public T AngularMisclosureMid, EastingMisclosureMid, NorthingMisclosureMid, VerticalMisclosureMid,
         HorizontalMisclosureMid, HorizontalPrecisionMid, VerticalPrecisionMid;
   }

   public class TraverseAfterDistanceAdjustment<T>
   {
      public T EastingMisclosureFinal, NorthingMisclosureFinal, VerticalMisclosureFinal;
   }

   /// <summary>One leg of the traverse: distances measured forward and back (reciprocal) and the adjustments made.</summary>
   public class TraverseLeg
   {
      public string FromStation, ToStation;
      /// <summary>
      /// The reverse values stay at the missing marker unless the next setup backsights this leg's
      /// from station with a slope distance.
      /// </summary>
      public double ForwardHz, ReverseHz = NLConstants.NL_MISSING_DOUBLE, ForwardVt, ReverseVt = NLConstants.NL_MISSING_DOUBLE;
      public double Azimuth, AzimuthCorrection, NorthingCorrection, EastingCorrection, VerticalCorrection;
      /// <summary>
      /// Coordinates at the leg's to end. Every Close rewrites them, so after Compute they hold the
      /// final adjusted values.
      /// </summary>
      public double Northing, Easting, Elevation;

      /// <summary>
      /// The average of the forward and reverse horizontal distances, or the forward one alone when
      /// no reverse was observed.
      /// </summary>
      public double MeanHz
      {
         get { return NLConstants.IsMissingValue(ReverseHz) ? ForwardHz : (ForwardHz + ReverseHz) / 2.0; }
      }

      /// <summary>
      /// The reverse height difference is measured from the far end, so its sign is opposite;
      /// subtracting it and halving averages the two. Example: forward +2.00 and reverse -1.98 give
      /// 1.99.
      /// </summary>
      public double MeanVt
      {
         get { return NLConstants.IsMissingValue(ReverseVt) ? ForwardVt : (ForwardVt - ReverseVt) / 2.0; }
      }
   }

   /// <summary>A closed traverse computed from the setups: misclosures before and after the angular and the distance
   /// adjustment (precisions as the N of 1:N), the legs and the adjusted points.</summary>
   public class TraverseReport
   {
      /// <summary>
      /// Cap for the precision ratios; a zero or missing misclosure also reports this value.
      /// </summary>
      private const double MaxPrecision = int.MaxValue;

      public TraverseHeader<double> Header = new TraverseHeader<double>();
      public TraverseBeforeAdjustment<double> BeforeAdjustment = new TraverseBeforeAdjustment<double>();
      public TraverseAfterAngularAdjustment<double> AfterAngularAdjustment = new TraverseAfterAngularAdjustment<double>();
      public TraverseAfterDistanceAdjustment<double> AfterDistanceAdjustment = new TraverseAfterDistanceAdjustment<double>();
      public List<TraverseLeg> Legs = new List<TraverseLeg>();
      public List<TraverseResultPoint> AdjustedPoints = new List<TraverseResultPoint>();

      /// <summary>
      /// The first station, backsight and foresight point found in one setup record.
      /// </summary>
      private sealed class Setup
      {
         public JOB_TS_SETUP_POINT Station, Backsight, Foresight;
      }

      /// <summary>
      /// Only the design northing and easting are required; the elevation may be missing.
      /// </summary>
      private static bool Known(JOB_TS_SETUP_POINT p)
      {
         return !NLConstants.IsMissingValue(p.dDesignN) && !NLConstants.IsMissingValue(p.dDesignE);
      }

      /// <summary>
      /// Easting goes to x and northing to y, the order in which Close reads them back.
      /// </summary>
      private static NLLocation Design(JOB_TS_SETUP_POINT p)
      {
         return new NLLocation(p.dDesignE, p.dDesignN, p.dDesignElv);
      }

      /// <summary>
      /// Returns the cap when the misclosure is missing or when length/|misclosure| would reach
      /// int.MaxValue; this also covers a zero misclosure without dividing. Example: length 1000
      /// and misclosure 0.05 give 20000.
      /// </summary>
      private static double Precision(double length, double misclosure)
      {
         if (NLConstants.IsMissingValue(misclosure) || Math.Abs(misclosure) * MaxPrecision <= length)
            return MaxPrecision;
         return Math.Round(length / Math.Abs(misclosure));
      }

      /// <summary>
      /// Maps an angle difference to (-π, π] so a small closing error keeps its sign: 359° becomes
      /// -1°.
      /// </summary>
      private static double Wrap(double angle)
      {
         angle = NLMath.Mod2PI(angle);
         return angle > Math.PI ? angle - 2.0 * Math.PI : angle;
      }

      /// <summary>The traverse of the setups (station, backsight, foresight each): it starts on a known station with a known
      /// backsight and ends on a known point, with a known foresight from there to close the angles. Null when it does not.</summary>
      public static TraverseReport Compute(IEnumerable<ITsSetupRecord> records, TraverseAdjustmentSettings settings, double scale)
      {
         List<Setup> setups = new List<Setup>();
         foreach (ITsSetupRecord record in records)
         {
            Setup s = new Setup();
            bool hasStation = false, hasBacksight = false, hasForesight = false;
            // Later points of a subtype already found are ignored; a reverse station or foresight
            // point counts if it comes first.
            for (int i = 0; i < record.SetupPointCount; i++)
            {
               int index = 0;
               JOB_TS_SETUP_POINT p = record.TempTsStationSetupPoint(i, ref index);
               if (!hasStation && (p.ePointRecSubType == jobPointSubType.ptsType_TS_StationPoint || p.ePointRecSubType == jobPointSubType.ptsType_TS_StationPoint_Reverse))
                  { s.Station = p; hasStation = true; }
               else if (!hasBacksight && p.ePointRecSubType == jobPointSubType.ptsType_TS_BackSightPoint)
                  { s.Backsight = p; hasBacksight = true; }
               else if (!hasForesight && (p.ePointRecSubType == jobPointSubType.ptsType_TS_ForeSightPoint || p.ePointRecSubType == jobPointSubType.ptsType_TS_ForeSightPoint_Reverse))
                  { s.Foresight = p; hasForesight = true; }
            }
            // A single incomplete record, or a foresight with no slope distance, rejects the whole
            // traverse.
            if (!hasStation || !hasBacksight || !hasForesight || NLConstants.IsMissingValue(s.Foresight.dSD))
               return null;
            setups.Add(s);
         }
         if (setups.Count == 0 || !Known(setups[0].Station) || !Known(setups[0].Backsight))
            return null;
         Setup last = setups[setups.Count - 1];
         // With two or more setups ending on a known station with a known foresight, that station
         // is the end and the last foresight closes the angles. Otherwise the last foresight must
         // itself be a known end point, and there is no angular check.
         bool closesAngles = setups.Count > 1 && Known(last.Station) && Known(last.Foresight);
         if (!closesAngles && !Known(last.Foresight))
            return null;

         TraverseReport report = new TraverseReport();
         NLLocation start = Design(setups[0].Station);
         NLLocation end = closesAngles ? Design(last.Station) : Design(last.Foresight);
         TraverseHeader<double> h = report.Header;
         h.StartingPointId = setups[0].Station.wzPointName;
         h.BacksightPointId = setups[0].Backsight.wzPointName;
         // The angle from NLLocation.Azimuth is subtracted from π/2 and wrapped, giving an angle
         // from north through east that matches the cos and sin use in Close.
         h.BacksightAzimuth = NLMath.Mod2PI(Math.PI / 2 - start.Azimuth(Design(setups[0].Backsight)));
         h.EndPointId = closesAngles ? last.Station.wzPointName : last.Foresight.wzPointName;
         h.ForesightPointId = closesAngles ? last.Foresight.wzPointName : string.Empty;
         h.ForesightAzimuth = closesAngles ? NLMath.Mod2PI(Math.PI / 2 - end.Azimuth(Design(last.Foresight))) : NLConstants.NL_MISSING_DOUBLE;

         // Azimuths carried from the backsight azimuth with the angles right (foresight less backsight reading).
         double azimuth = h.BacksightAzimuth;
         // When the angles close, the last setup only adds its angle; otherwise every setup's
         // foresight becomes a leg.
         int legCount = closesAngles ? setups.Count - 1 : setups.Count;
         for (int i = 0; i < setups.Count; i++)
         {
            Setup s = setups[i];
            h.Stations.Add(s.Station.wzPointName);
            // Angle right (foresight reading minus backsight reading) is added to the incoming
            // azimuth.
            azimuth = NLMath.Mod2PI(azimuth + s.Foresight.dHA - s.Backsight.dHA);
            // The break comes after the angle is added, so azimuth ends as the computed direction
            // from the last station to its foresight, which is compared with ForesightAzimuth
            // below.
            if (i == legCount)
               break;
            TraverseLeg leg = new TraverseLeg { FromStation = s.Station.wzPointName, ToStation = s.Foresight.wzPointName, Azimuth = azimuth };
            // dVA is used as a zenith angle. Its sine gives the horizontal part, which is scaled.
            // Its cosine, plus instrument height minus target height, gives the height difference,
            // which is not scaled.
            leg.ForwardHz = s.Foresight.dSD * Math.Sin(s.Foresight.dVA) * scale;
            leg.ForwardVt = s.Foresight.dSD * Math.Cos(s.Foresight.dVA) + s.Station.dInstrumentHeight - s.Foresight.dTargetHeight;
            // A reverse is taken only from the very next setup, and only when that setup's
            // backsight is this leg's from station.
            if (i + 1 < setups.Count && setups[i + 1].Backsight.wzPointName == leg.FromStation && !NLConstants.IsMissingValue(setups[i + 1].Backsight.dSD))
            {
               JOB_TS_SETUP_POINT back = setups[i + 1].Backsight;
               leg.ReverseHz = back.dSD * Math.Sin(back.dVA) * scale;
               leg.ReverseVt = back.dSD * Math.Cos(back.dVA) + setups[i + 1].Station.dInstrumentHeight - back.dTargetHeight;
            }
            report.Legs.Add(leg);
            // Turns the direction around so the next setup's backsight reading starts from the
            // back azimuth; Mod2PI on the next pass wraps it.
            azimuth += Math.PI;
         }
         double length = 0.0;
         foreach (TraverseLeg leg in report.Legs)
            length += leg.MeanHz;
         // Computed minus known closing azimuth; zero when the angles cannot be closed.
         double angular = closesAngles ? Wrap(azimuth - h.ForesightAzimuth) : 0.0;

         double dN, dE, dZ;
         // This first Close gives the raw misclosures, with every correction still zero.
         report.Close(start, end, out dN, out dE, out dZ);
         TraverseBeforeAdjustment<double> before = report.BeforeAdjustment;
         before.AngularMisclosureBefore = angular;
         before.NorthingMisclosureBefore = dN;
         before.EastingMisclosureBefore = dE;
         before.VerticalMisclosureBefore = dZ;
         before.HorizontalMisclosureBefore = Math.Sqrt(dN * dN + dE * dE);
         before.TraverseLength = length;
         before.HorizontalPrecisionBefore = Precision(length, before.HorizontalMisclosureBefore);
         before.VerticalPrecisionBefore = Precision(length, dZ);

         // Angular adjustment: the closing error goes into the azimuths, equally per angle or by the distance run.
         double run = 0.0;
         double remaining = angular;
         if (settings.AngularDistribution != TraverseErrorDistributionMethod.DQT_NONE && closesAngles)
         {
            for (int i = 0; i < report.Legs.Count; i++)
            {
               TraverseLeg leg = report.Legs[i];
               run += leg.MeanHz;
               double share = settings.AngularDistribution == TraverseErrorDistributionMethod.DQT_EQUAL_PROPORTION
                  ? (i + 1.0) / setups.Count : (length > 0.0 ? run / length : 0.0);
               leg.AzimuthCorrection = -angular * share;
               leg.Azimuth = NLMath.Mod2PI(leg.Azimuth + leg.AzimuthCorrection);
            }
            // The angular error is reported as fully used up once it has been distributed.
            remaining = 0.0;
         }
         // This second Close reflects the adjusted azimuths; its dN and dE drive the distance
         // adjustment below.
         report.Close(start, end, out dN, out dE, out dZ);
         TraverseAfterAngularAdjustment<double> mid = report.AfterAngularAdjustment;
         mid.AngularMisclosureMid = remaining;
         mid.NorthingMisclosureMid = dN;
         mid.EastingMisclosureMid = dE;
         mid.VerticalMisclosureMid = dZ;
         mid.HorizontalMisclosureMid = Math.Sqrt(dN * dN + dE * dE);
         mid.HorizontalPrecisionMid = Precision(length, mid.HorizontalMisclosureMid);
         mid.VerticalPrecisionMid = Precision(length, dZ);

         // Distance adjustment: compass rule by leg length, transit rule by the size of each coordinate difference.
         double sumN = 0.0, sumE = 0.0;
         foreach (TraverseLeg leg in report.Legs)
         {
            // Sums of absolute northing and easting differences, from the adjusted azimuths, for
            // the transit rule.
            sumN += Math.Abs(leg.MeanHz * Math.Cos(leg.Azimuth));
            sumE += Math.Abs(leg.MeanHz * Math.Sin(leg.Azimuth));
         }
         foreach (TraverseLeg leg in report.Legs)
         {
            // The compass weight is leg length over total length. Example: legs of 100 and 300
            // with dN 0.04 get -0.01 and -0.03; these add up to -dN, so the final northing
            // misclosure is near zero.
            double w = length > 0.0 ? leg.MeanHz / length : 0.0;
            if (settings.AdjustmentType == TraverseAdjustType.TAT_COMPASS_ADJUSTMENT)
            {
               leg.NorthingCorrection = -dN * w;
               leg.EastingCorrection = -dE * w;
            }
            else if (settings.AdjustmentType == TraverseAdjustType.TAT_TRANSIT_ADJUSTMENT)
            {
               leg.NorthingCorrection = sumN > 0.0 ? -dN * Math.Abs(leg.MeanHz * Math.Cos(leg.Azimuth)) / sumN : 0.0;
               leg.EastingCorrection = sumE > 0.0 ? -dE * Math.Abs(leg.MeanHz * Math.Sin(leg.Azimuth)) / sumE : 0.0;
            }
            // A missing dZ (no valid vertical at either end) leaves the vertical corrections at
            // zero.
            if (!NLConstants.IsMissingValue(dZ) && settings.VerticalDistribution != TraverseErrorDistributionMethod.DQT_NONE)
               leg.VerticalCorrection = -dZ * (settings.VerticalDistribution == TraverseErrorDistributionMethod.DQT_EQUAL_PROPORTION ? 1.0 / report.Legs.Count : w);
         }
         // This final Close also leaves the adjusted coordinates on the legs.
         report.Close(start, end, out dN, out dE, out dZ);
         report.AfterDistanceAdjustment.NorthingMisclosureFinal = dN;
         report.AfterDistanceAdjustment.EastingMisclosureFinal = dE;
         report.AfterDistanceAdjustment.VerticalMisclosureFinal = dZ;

         // The start keeps its design coordinates and is fixed and not saved.
         report.AdjustedPoints.Add(new TraverseResultPoint(h.StartingPointId, setups[0].Station.wzPointDescription, start.x, start.y, start.z, true, false));
         for (int i = 0; i < report.Legs.Count; i++)
         {
            TraverseLeg leg = report.Legs[i];
            // The last leg's target is the known end and is reported with its design coordinates,
            // not the computed ones. Intermediate points are computed, not fixed, and marked to
            // save.
            bool isEnd = i == report.Legs.Count - 1;
            // The point code comes from the foresight of the setup that opened the leg, since leg
            // i was built from setup i.
            string code = setups[i].Foresight.wzPointDescription;
            report.AdjustedPoints.Add(isEnd ? new TraverseResultPoint(leg.ToStation, code, end.x, end.y, end.z, true, false)
               : new TraverseResultPoint(leg.ToStation, code, leg.Easting, leg.Northing, leg.Elevation, false, true));
         }
         return report;
      }

      /// <summary>Runs the legs from the start with their corrections; gives the misclosures at the known end.</summary>
      private void Close(NLLocation start, NLLocation end, out double dN, out double dE, out double dZ)
      {
         double n = start.y, e = start.x, z = start.z;
         // Elevation is carried only when the start has a valid vertical.
         bool hasZ = start.IsVerticalValid();
         foreach (TraverseLeg leg in Legs)
         {
            n += leg.MeanHz * Math.Cos(leg.Azimuth) + leg.NorthingCorrection;
            e += leg.MeanHz * Math.Sin(leg.Azimuth) + leg.EastingCorrection;
            z += leg.MeanVt + leg.VerticalCorrection;
            leg.Northing = n;
            leg.Easting = e;
            leg.Elevation = hasZ ? z : NLConstants.NL_MISSING_DOUBLE;
         }
         dN = n - end.y;
         dE = e - end.x;
         dZ = hasZ && end.IsVerticalValid() ? z - end.z : NLConstants.NL_MISSING_DOUBLE;
      }
   }
}
