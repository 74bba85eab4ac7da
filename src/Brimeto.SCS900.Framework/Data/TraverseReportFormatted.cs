/*
 * Turns a computed TraverseReport into display text and report groups. The constructor gets angle,
 * distance and plain-number formatters, copies the header names, and formats each stage's
 * misclosures. It then builds one StationReport_Formatted per leg from the leg's distances,
 * corrections and final coordinates. The list of station names and the adjusted points are shared
 * with the raw report, not copied. ToReportGroups arranges the formatted values, with labels from
 * the string resources, into four groups.
 */
using System.Collections.Generic;
using Brimeto.Notelib;
using Brimeto.SCS900.Framework.Converter;
using Brimeto.SCS900.Resources;
using Brimeto.SCS900.UI;

namespace Brimeto.SCS900.Framework.Data
{
   /// <summary>A formatted value for the cells of the station report tables.</summary>
   public class FormattedValue : INLFormattableSmartString
   {
      private readonly NLSmartString m_text;

      public FormattedValue(NLSmartString text)
      {
         m_text = text;
      }

      public NLSmartString ToSmartString()
      {
         return m_text;
      }

      public override string ToString()
      {
         return m_text.ToString();
      }
   }

   /// <summary>
   /// Per-leg cells of the horizontal distance table, filled in by the TraverseReport_Formatted
   /// constructor.
   /// </summary>
   public class ReducedHorizontalDistanceReport
   {
      public string stationName;
      public INLFormattableSmartString reverseDistanceHz, forwardComponentHz, forwardDifferencefromMeanHz, reciprocalComponentHz,
         reciprocalDifferencefromMeanHz, meanedForwardDistanceHz;
   }

   /// <summary>
   /// Vertical counterpart: its reverse cell keeps the sign as measured from the far end, and its
   /// reciprocal cell holds the negated value.
   /// </summary>
   public class ReducedVerticalDistanceReport
   {
      public string stationName;
      public INLFormattableSmartString reverseDistanceVt, forwardComponentVt, forwardDifferencefromMeanVt, reciprocalComponentVt,
         reciprocalDifferencefromMeanVt, meanedForwardDistanceVt;
   }

   /// <summary>
   /// AzimuthAdjusted holds the correction and AdjustedAzimuth the corrected azimuth; the northing
   /// and easting pairs are split the same way.
   /// </summary>
   public class HorizontalAdjustmentReport
   {
      public string FromStationName;
      public INLFormattableSmartString AzimuthAdjusted, AdjustedAzimuth, NorthingAdjustment, AdjustedNorthing, EastingAdjustment, AdjustedEasting;
   }

   /// <summary>
   /// adjustedVertical is the corrected height difference of the leg, not an elevation.
   /// </summary>
   public class VerticalAdjustmentReport
   {
      public string FromStationName;
      public INLFormattableSmartString verticalAdjustment, adjustedVertical;
   }

   /// <summary>One leg of the traverse as the station tables show it: reverse (raw), forward and reciprocal (reduced)
   /// distances with their differences from the mean, and the adjustments.</summary>
   public class StationReport_Formatted
   {
      public ReducedHorizontalDistanceReport m_ReducedHDReport = new ReducedHorizontalDistanceReport();
      public ReducedVerticalDistanceReport m_ReducedVDReport = new ReducedVerticalDistanceReport();
      public HorizontalAdjustmentReport m_HAdjustment = new HorizontalAdjustmentReport();
      public VerticalAdjustmentReport m_VAdjustment = new VerticalAdjustmentReport();
   }

   /// <summary>The traverse report in the text shown to the user.</summary>
   public class TraverseReport_Formatted
   {
      /// <summary>
      /// The source report is kept alongside its text.
      /// </summary>
      public TraverseReport RawReport;
      public TraverseHeader<NLSmartString> Header = new TraverseHeader<NLSmartString>();
      public TraverseBeforeAdjustment<NLSmartString> BeforeAdjustment = new TraverseBeforeAdjustment<NLSmartString>();
      public TraverseAfterAngularAdjustment<NLSmartString> AfterAngularAdjustment = new TraverseAfterAngularAdjustment<NLSmartString>();
      public TraverseAfterDistanceAdjustment<NLSmartString> AfterDistanceAdjustment = new TraverseAfterDistanceAdjustment<NLSmartString>();
      public List<StationReport_Formatted> StationReports = new List<StationReport_Formatted>();
      public List<TraverseResultPoint> AdjustedPoints = new List<TraverseResultPoint>();

      /// <summary>
      /// Leaves every part at its empty initial value, with RawReport null.
      /// </summary>
      public TraverseReport_Formatted()
      {
      }

      public TraverseReport_Formatted(Formatters formatters, TraverseReport report)
      {
         // Angles use the angle formatter; misclosures, lengths and leg values use the distance
         // formatter; precisions use the NONE formatter with 0 as the last argument.
         IDoubleFormatter a = formatters.GetDoubleFormatter(DoubleFormatTypes.Angle);
         IDoubleFormatter d = formatters.GetDoubleFormatter(DoubleFormatTypes.Distance);
         IDoubleFormatter n = formatters.GetDoubleFormatter(DoubleFormatTypes.NONE);
         RawReport = report;
         AdjustedPoints = report.AdjustedPoints;
         TraverseHeader<double> h = report.Header;
         // These are the same list instances as in the raw report, so a later change to either
         // shows in both.
         Header.Stations = h.Stations;
         Header.StartingPointId = h.StartingPointId;
         Header.BacksightPointId = h.BacksightPointId;
         Header.EndPointId = h.EndPointId;
         Header.ForesightPointId = h.ForesightPointId;
         Header.BacksightAzimuth = a.ToString(h.BacksightAzimuth);
         // ForesightAzimuth is the missing marker when the traverse does not close the angles; the
         // formatter receives it unchanged.
         Header.ForesightAzimuth = a.ToString(h.ForesightAzimuth);
         TraverseBeforeAdjustment<double> b = report.BeforeAdjustment;
         BeforeAdjustment.AngularMisclosureBefore = a.ToString(b.AngularMisclosureBefore);
         BeforeAdjustment.EastingMisclosureBefore = d.ToString(b.EastingMisclosureBefore, false, true);
         BeforeAdjustment.NorthingMisclosureBefore = d.ToString(b.NorthingMisclosureBefore, false, true);
         BeforeAdjustment.VerticalMisclosureBefore = d.ToString(b.VerticalMisclosureBefore, false, true);
         BeforeAdjustment.HorizontalMisclosureBefore = d.ToString(b.HorizontalMisclosureBefore, false, true);
         BeforeAdjustment.TraverseLength = d.ToString(b.TraverseLength, false, true);
         // Only the number N is formatted here; the 1:N text is built in ToReportGroups.
         BeforeAdjustment.HorizontalPrecisionBefore = n.ToString(b.HorizontalPrecisionBefore, false, false, 0);
         BeforeAdjustment.VerticalPrecisionBefore = n.ToString(b.VerticalPrecisionBefore, false, false, 0);
         TraverseAfterAngularAdjustment<double> m = report.AfterAngularAdjustment;
         AfterAngularAdjustment.AngularMisclosureMid = a.ToString(m.AngularMisclosureMid);
         AfterAngularAdjustment.EastingMisclosureMid = d.ToString(m.EastingMisclosureMid, false, true);
         AfterAngularAdjustment.NorthingMisclosureMid = d.ToString(m.NorthingMisclosureMid, false, true);
         AfterAngularAdjustment.VerticalMisclosureMid = d.ToString(m.VerticalMisclosureMid, false, true);
         AfterAngularAdjustment.HorizontalMisclosureMid = d.ToString(m.HorizontalMisclosureMid, false, true);
         AfterAngularAdjustment.HorizontalPrecisionMid = n.ToString(m.HorizontalPrecisionMid, false, false, 0);
         AfterAngularAdjustment.VerticalPrecisionMid = n.ToString(m.VerticalPrecisionMid, false, false, 0);
         TraverseAfterDistanceAdjustment<double> f = report.AfterDistanceAdjustment;
         AfterDistanceAdjustment.EastingMisclosureFinal = d.ToString(f.EastingMisclosureFinal, false, true);
         AfterDistanceAdjustment.NorthingMisclosureFinal = d.ToString(f.NorthingMisclosureFinal, false, true);
         AfterDistanceAdjustment.VerticalMisclosureFinal = d.ToString(f.VerticalMisclosureFinal, false, true);
         foreach (TraverseLeg leg in report.Legs)
         {
            StationReport_Formatted s = new StationReport_Formatted();
            // The reverse height difference is negated to point forward like the others. The
            // missing marker is passed through without negation so it stays recognisable.
            double meanHz = leg.MeanHz, meanVt = leg.MeanVt, reciprocalVt = NLConstants.IsMissingValue(leg.ReverseVt) ? leg.ReverseVt : -leg.ReverseVt;
            s.m_ReducedHDReport.stationName = s.m_ReducedVDReport.stationName = leg.FromStation;
            s.m_ReducedHDReport.reverseDistanceHz = V(d, leg.ReverseHz);
            s.m_ReducedHDReport.forwardComponentHz = V(d, leg.ForwardHz);
            // This is zero when no reverse exists, because the mean is then the forward value.
            s.m_ReducedHDReport.forwardDifferencefromMeanHz = V(d, leg.ForwardHz - meanHz);
            s.m_ReducedHDReport.reciprocalComponentHz = V(d, leg.ReverseHz);
            // The guard keeps a missing reverse from being subtracted from the mean.
            s.m_ReducedHDReport.reciprocalDifferencefromMeanHz = V(d, NLConstants.IsMissingValue(leg.ReverseHz) ? leg.ReverseHz : leg.ReverseHz - meanHz);
            s.m_ReducedHDReport.meanedForwardDistanceHz = V(d, meanHz);
            s.m_ReducedVDReport.reverseDistanceVt = V(d, leg.ReverseVt);
            s.m_ReducedVDReport.forwardComponentVt = V(d, leg.ForwardVt);
            s.m_ReducedVDReport.forwardDifferencefromMeanVt = V(d, leg.ForwardVt - meanVt);
            s.m_ReducedVDReport.reciprocalComponentVt = V(d, reciprocalVt);
            s.m_ReducedVDReport.reciprocalDifferencefromMeanVt = V(d, NLConstants.IsMissingValue(reciprocalVt) ? reciprocalVt : reciprocalVt - meanVt);
            s.m_ReducedVDReport.meanedForwardDistanceVt = V(d, meanVt);
            s.m_HAdjustment.FromStationName = s.m_VAdjustment.FromStationName = leg.FromStation;
            s.m_HAdjustment.AzimuthAdjusted = V(a, leg.AzimuthCorrection);
            s.m_HAdjustment.AdjustedAzimuth = V(a, leg.Azimuth);
            s.m_HAdjustment.NorthingAdjustment = V(d, leg.NorthingCorrection);
            // Northing and easting are the values the last Close left on the leg, which is the to
            // station's adjusted position.
            s.m_HAdjustment.AdjustedNorthing = V(d, leg.Northing);
            s.m_HAdjustment.EastingAdjustment = V(d, leg.EastingCorrection);
            s.m_HAdjustment.AdjustedEasting = V(d, leg.Easting);
            s.m_VAdjustment.verticalAdjustment = V(d, leg.VerticalCorrection);
            s.m_VAdjustment.adjustedVertical = V(d, leg.MeanVt + leg.VerticalCorrection);
            StationReports.Add(s);
         }
      }

      /// <summary>The report as groups: before adjustment, after the angular and after the distance adjustment, the stations.</summary>
      internal ReportGroupItem[] ToReportGroups()
      {
         // The stage groups are numbered 1 to 3 and the station group 0, and the array returned
         // puts the stations first.
         ReportGroupItem before = new ReportGroupItem(1, SCS900Strings.Txt_BeforeAdjustment, null);
         before.AddItem(SCS900Strings.Txt_AngularMisclosure, BeforeAdjustment.AngularMisclosureBefore);
         before.AddItem(SCS900Strings.Txt_EastingMisclosure, BeforeAdjustment.EastingMisclosureBefore);
         before.AddItem(SCS900Strings.Txt_NorthingMisclosure, BeforeAdjustment.NorthingMisclosureBefore);
         before.AddItem(SCS900Strings.Txt_VerticalMisclosure, BeforeAdjustment.VerticalMisclosureBefore);
         before.AddItem(SCS900Strings.Txt_HorizontalMisclosure, BeforeAdjustment.HorizontalMisclosureBefore);
         before.AddItem(SCS900Strings.Txt_TraverseLength, BeforeAdjustment.TraverseLength);
         // Precisions go through the resource format that builds the 1:N text.
         before.AddItem(SCS900Strings.Txt_HorizontalPrecision, SCS900Strings.Txt_PrecisionFormat(BeforeAdjustment.HorizontalPrecisionBefore));
         before.AddItem(SCS900Strings.Txt_VerticalPrecision, SCS900Strings.Txt_PrecisionFormat(BeforeAdjustment.VerticalPrecisionBefore));
         ReportGroupItem mid = new ReportGroupItem(2, SCS900Strings.Txt_AfterAngularAdjustment, null);
         mid.AddItem(SCS900Strings.Txt_AngularMisclosure, AfterAngularAdjustment.AngularMisclosureMid);
         mid.AddItem(SCS900Strings.Txt_EastingMisclosure, AfterAngularAdjustment.EastingMisclosureMid);
         mid.AddItem(SCS900Strings.Txt_NorthingMisclosure, AfterAngularAdjustment.NorthingMisclosureMid);
         mid.AddItem(SCS900Strings.Txt_VerticalMisclosure, AfterAngularAdjustment.VerticalMisclosureMid);
         mid.AddItem(SCS900Strings.Txt_HorizontalMisclosure, AfterAngularAdjustment.HorizontalMisclosureMid);
         mid.AddItem(SCS900Strings.Txt_HorizontalPrecision, SCS900Strings.Txt_PrecisionFormat(AfterAngularAdjustment.HorizontalPrecisionMid));
         mid.AddItem(SCS900Strings.Txt_VerticalPrecision, SCS900Strings.Txt_PrecisionFormat(AfterAngularAdjustment.VerticalPrecisionMid));
         ReportGroupItem final = new ReportGroupItem(3, SCS900Strings.Txt_AfterDistanceAdjustment, null);
         final.AddItem(SCS900Strings.Txt_EastingMisclosure, AfterDistanceAdjustment.EastingMisclosureFinal);
         final.AddItem(SCS900Strings.Txt_NorthingMisclosure, AfterDistanceAdjustment.NorthingMisclosureFinal);
         final.AddItem(SCS900Strings.Txt_VerticalMisclosure, AfterDistanceAdjustment.VerticalMisclosureFinal);
         ReportGroupItem stations = new ReportGroupItem(0, SCS900Strings.Lbl_Stations, null);
         // Stations are numbered from 1 in the order they were occupied, and each name is wrapped
         // as fixed text.
         for (int i = 0; i < Header.Stations.Count; i++)
            stations.AddItem(SCS900Strings.Txt_StationNoFormat(i + 1), NLSmartString.FromFixedText(Header.Stations[i]));
         stations.AddItem(SCS900Strings.Lbl_StartPoint, NLSmartString.FromFixedText(Header.StartingPointId));
         stations.AddItem(SCS900Strings.Lbl_BacksightPoint_Full, NLSmartString.FromFixedText(Header.BacksightPointId));
         stations.AddItem(SCS900Strings.Lbl_BacksightAzimuth, Header.BacksightAzimuth);
         stations.AddItem(SCS900Strings.Lbl_EndPoint, NLSmartString.FromFixedText(Header.EndPointId));
         stations.AddItem(SCS900Strings.Lbl_ForesightPoint_Full, NLSmartString.FromFixedText(Header.ForesightPointId));
         stations.AddItem(SCS900Strings.Lbl_ForesightAzimuth, Header.ForesightAzimuth);
         // Display order: stations, then before adjustment, after the angular adjustment, and
         // after the distance adjustment.
         return new[] { stations, before, mid, final };
      }

      /// <summary>
      /// Wraps formatter output for the station table cells.
      /// </summary>
      private static INLFormattableSmartString V(IDoubleFormatter formatter, double value)
      {
         return new FormattedValue(formatter.ToString(value));
      }
   }
}
