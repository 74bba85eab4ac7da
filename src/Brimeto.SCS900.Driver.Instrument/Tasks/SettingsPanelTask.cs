/*
 * Builds a read-only summary panel for a traverse adjustment from the formatted report stored in
 * the workflow args. The panel shows a tolerance icon with a message, then one report control
 * holding three groups: before adjustment, after angular adjustment and after distance adjustment.
 * The tolerance decisions compare the configured horizontal and vertical precision settings with
 * the after-angular-adjustment precisions from the raw report, truncated to int. The task takes no
 * input, so action and validation always succeed.
 */
using Brimeto.Notelib;
using Brimeto.SCS900.Driver.Instrument;
using Brimeto.SCS900.Framework;
using Brimeto.SCS900.Framework.Data;
using Brimeto.SCS900.Framework.Workflow;
using Brimeto.SCS900.Framework.WorkflowArgs;
using Brimeto.SCS900.Resources;
using Brimeto.SCS900.UI;

class SettingsPanelTask : WorkflowPanelTask
{
    #region Method Regions
      public override NLSmartString TaskName
      {
          get { return SCS900Strings.Task_SummaryReport; }
      }

      #region Panel Items

      /// <summary>
      /// Created in OnCreatePanel, together with the other controls below; none exist before the
      /// panel is built.
      /// </summary>
      private IGCBitmapControl m_bitmap_InTolerance;

      private IGCStaticTextControl m_txt_RunInTolerance;

      private IGCCompoundControl m_comp_BitmapRunGroup;
      private IGCReportControl m_report;

      #endregion

      public SettingsPanelTask(IWorkflowArgs args)
        : base(args)
      {
      }

      /// <summary>
      /// Nothing is entered on this panel, so there is nothing to commit and the action always
      /// succeeds.
      /// </summary>
      protected override bool OnAction()
      {
        return true;
      }

      /// <summary>
      /// Always valid, with a null error message.
      /// </summary>
      protected override bool OnValidateData(out NLSmartString errorMsg)
      {
        errorMsg = null;
        return true;
      }

      /// <summary>
      /// Returns true only when the truncated horizontal precision is strictly below the setting;
      /// for example, setting 5000 and a value of 4999.9 gives 4999 &lt; 5000, so true, while
      /// exactly 5000 gives false.
      /// </summary>
      private bool IsInitialAngularToleranceOk(TraverseReport report)
      {
        int maxPrecision = TraverseAdjustmentSettingsArgs.HorizontalPrecision.IntValue;
        int currentPrecision = (int)report.AfterAngularAdjustment.HorizontalPrecisionMid;
        if (currentPrecision < maxPrecision)
        {
          return true;
        }
        return false;
      }

      /// <summary>
      /// Same test as the horizontal check, but it reads the vertical setting and the vertical
      /// mid-adjustment precision.
      /// </summary>
      private bool IsInitialLinearToleranceOk(TraverseReport report)
      {
        int maxPrecision = TraverseAdjustmentSettingsArgs.VerticalPrecision.IntValue;
        int currentPrecision = (int)report.AfterAngularAdjustment.VerticalPrecisionMid;
        if (currentPrecision < maxPrecision)
        {
          return true;
        }
        return false;
      }


      protected override bool OnCreatePanel(IGCExpandablePanel panel, IGCUIFactory UIFactory)
      {
        // The "as" cast yields null if the args hold no data under this key or hold another type;
        // the method then returns false before any control is created.
        TraverseReport_Formatted reportData = Args.GetData(TsDataKeys.IS_WORKFLOW_INPUT_DATA) as TraverseReport_Formatted;
        if (reportData == null)
        {
          return false;
        }
        // Evaluated on the raw report, not the formatted values; true selects the out-of-tolerance
        // icon and text below.
        bool outOfTolerance = ValidatePrecisions(reportData.RawReport);

        {
          // The icon is added before the text as a left control of the group, and the group is
          // added to the panel before the report control.
          m_comp_BitmapRunGroup = UIFactory.CreateCompoundControl();
          m_bitmap_InTolerance = UIFactory.CreateBitmapControl();
          m_bitmap_InTolerance.SetBitmap(outOfTolerance ? SCS900Bitmaps.Out_Of_Tolerance : SCS900Bitmaps.In_Tolerance, true, "");
          m_comp_BitmapRunGroup.AddLeftControl(m_bitmap_InTolerance);
          m_txt_RunInTolerance = UIFactory.CreateStaticTextControl();
          m_txt_RunInTolerance.IsMultiLine = true;
          m_txt_RunInTolerance.HasBorder = false;
          m_txt_RunInTolerance.AutoWidth = 85;
          m_comp_BitmapRunGroup.AddLeftControl(m_txt_RunInTolerance);
          panel.AddControl(m_comp_BitmapRunGroup);
          if (outOfTolerance)
          {
            m_txt_RunInTolerance.StaticText = SCS900Strings.Txt_TraverseIsOutOfTolerance;
          }
          else
          {
            m_txt_RunInTolerance.StaticText = SCS900Strings.Txt_TraverseIsInTolerance;
          }
        }

        m_report = UIFactory.CreateReportControl();
        panel.AddControl(m_report);

        // Groups are numbered 1 to 3 in the order they are added; misclosures and length are
        // passed as they are, while precisions go through the precision format string.
        ReportGroupItem beforePart = new ReportGroupItem(1, SCS900Strings.Txt_BeforeAdjustment, null);
        beforePart.AddItem(SCS900Strings.Txt_AngularMisclosure, reportData.BeforeAdjustment.AngularMisclosureBefore);
        beforePart.AddItem(SCS900Strings.Txt_EastingMisclosure, reportData.BeforeAdjustment.EastingMisclosureBefore);
        beforePart.AddItem(SCS900Strings.Txt_NorthingMisclosure, reportData.BeforeAdjustment.NorthingMisclosureBefore);
        beforePart.AddItem(SCS900Strings.Txt_VerticalMisclosure, reportData.BeforeAdjustment.VerticalMisclosureBefore);
        beforePart.AddItem(SCS900Strings.Txt_HorizontalMisclosure, reportData.BeforeAdjustment.HorizontalMisclosureBefore);
        beforePart.AddItem(SCS900Strings.Txt_TraverseLength, reportData.BeforeAdjustment.TraverseLength);
        beforePart.AddItem(SCS900Strings.Txt_HorizontalPrecision, SCS900Strings.Txt_PrecisionFormat(reportData.BeforeAdjustment.HorizontalPrecisionBefore));
        beforePart.AddItem(SCS900Strings.Txt_VerticalPrecision, SCS900Strings.Txt_PrecisionFormat(reportData.BeforeAdjustment.VerticalPrecisionBefore));
        m_report.AddReportItem(beforePart);

        ReportGroupItem afterAngularAdjustPart = new ReportGroupItem(2, SCS900Strings.Txt_AfterAngularAdjustment, null);
        afterAngularAdjustPart.AddItem(SCS900Strings.Txt_AngularMisclosure, reportData.AfterAngularAdjustment.AngularMisclosureMid);
        afterAngularAdjustPart.AddItem(SCS900Strings.Txt_EastingMisclosure, reportData.AfterAngularAdjustment.EastingMisclosureMid);
        afterAngularAdjustPart.AddItem(SCS900Strings.Txt_NorthingMisclosure, reportData.AfterAngularAdjustment.NorthingMisclosureMid);
        afterAngularAdjustPart.AddItem(SCS900Strings.Txt_VerticalMisclosure, reportData.AfterAngularAdjustment.VerticalMisclosureMid);
        afterAngularAdjustPart.AddItem(SCS900Strings.Txt_HorizontalMisclosure, reportData.AfterAngularAdjustment.HorizontalMisclosureMid);
        // When the check returns true, the precision row is added with the extra true argument;
        // otherwise it is added without it. The horizontal and vertical rows are decided
        // independently.
        if (IsInitialAngularToleranceOk(reportData.RawReport))
        {
          afterAngularAdjustPart.AddItem(SCS900Strings.Txt_HorizontalPrecision, SCS900Strings.Txt_PrecisionFormat(reportData.AfterAngularAdjustment.HorizontalPrecisionMid), true);
        }
        else
        {
          afterAngularAdjustPart.AddItem(SCS900Strings.Txt_HorizontalPrecision, SCS900Strings.Txt_PrecisionFormat(reportData.AfterAngularAdjustment.HorizontalPrecisionMid));
        }
        if (IsInitialLinearToleranceOk(reportData.RawReport))
        {
          afterAngularAdjustPart.AddItem(SCS900Strings.Txt_VerticalPrecision, SCS900Strings.Txt_PrecisionFormat(reportData.AfterAngularAdjustment.VerticalPrecisionMid), true);
        }
        else
        {
          afterAngularAdjustPart.AddItem(SCS900Strings.Txt_VerticalPrecision, SCS900Strings.Txt_PrecisionFormat(reportData.AfterAngularAdjustment.VerticalPrecisionMid));
        }
        m_report.AddReportItem(afterAngularAdjustPart);

        // This last group lists only the final easting, northing and vertical misclosures, with no
        // angular or precision rows.
        ReportGroupItem afterDistanceAdjustPart = new ReportGroupItem(3, SCS900Strings.Txt_AfterDistanceAdjustment, null);
        afterDistanceAdjustPart.AddItem(SCS900Strings.Txt_EastingMisclosure, reportData.AfterDistanceAdjustment.EastingMisclosureFinal);
        afterDistanceAdjustPart.AddItem(SCS900Strings.Txt_NorthingMisclosure, reportData.AfterDistanceAdjustment.NorthingMisclosureFinal);
        afterDistanceAdjustPart.AddItem(SCS900Strings.Txt_VerticalMisclosure, reportData.AfterDistanceAdjustment.VerticalMisclosureFinal);
        m_report.AddReportItem(afterDistanceAdjustPart);
        return true;
      }

      /// <summary>
      /// Same result as IsInitialAngularToleranceOk || IsInitialLinearToleranceOk: one precision
      /// below its setting is enough. For example, with both settings at 5000, horizontal 6000 and
      /// vertical 4800 give true.
      /// </summary>
      private bool ValidatePrecisions(TraverseReport report)
      {
        int maxHorizontalPrecision = TraverseAdjustmentSettingsArgs.HorizontalPrecision.IntValue;
        int maxVerticalPrecision = TraverseAdjustmentSettingsArgs.VerticalPrecision.IntValue;
        int horizontalPrecision = (int) report.AfterAngularAdjustment.HorizontalPrecisionMid;
        int verticalPrecision = (int) report.AfterAngularAdjustment.VerticalPrecisionMid;
        if(horizontalPrecision < maxHorizontalPrecision || verticalPrecision < maxVerticalPrecision)
          return true;
        return false;
      }

      #endregion
}
