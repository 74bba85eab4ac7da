/*
 * Shows the station information for a traverse, read from the formatted report in the workflow
 * args. Everything goes into one report control: a numbered list of stations, then an untitled
 * group with the start point, backsight point and backsight azimuth, then an untitled group with
 * the end point, foresight point and foresight azimuth. There is no input, so OnAction always
 * succeeds.
 */
using Brimeto.Notelib;
using Brimeto.SCS900.Driver.Instrument;
using Brimeto.SCS900.Framework.Data;
using Brimeto.SCS900.UI;
using System;
using Brimeto.SCS900.Framework;
using Brimeto.SCS900.Framework.Workflow;
using Brimeto.SCS900.Resources;
using System.Linq;

class TraverseDataPanelTask : WorkflowPanelTask
{
      public override NLSmartString TaskName
      {
          get { return SCS900Strings.Task_TraverseStationInfo; }
      }

      #region Panel Items

      private IGCReportControl m_report;

      protected IGCButtonGroupControl m_buttonGroup;

      #endregion

      public TraverseDataPanelTask(IWorkflowArgs args) : base(args)
      {
      }

      protected override bool OnAction()
      {
        return true;
      }

      protected override bool OnCreatePanel(IGCExpandablePanel panel, IGCUIFactory UIFactory)
      {
        // If the args hold no report of this type, false is returned and no control is created.
        TraverseReport_Formatted reportData = Args.GetData(TsDataKeys.IS_WORKFLOW_INPUT_DATA) as TraverseReport_Formatted;
        if (reportData == null)
        {
          return false;
        }
        m_report = UIFactory.CreateReportControl();
        ReportGroupItem stationsReportPart = new ReportGroupItem(0, SCS900Strings.Lbl_Stations, null);

        int stationNumber;

        // Stations are read by index, and Count() is evaluated again on each pass. Numbering is
        // one-based, so index 0 is shown as station "1".
        for (int index = 0; index < reportData.Header.Stations.Count(); index++)
        {
          stationNumber = index + 1;
          stationsReportPart.AddItem(SCS900Strings.Txt_StationNoFormat(NLSmartString.FromFixedText(stationNumber.ToString())), NLSmartString.FromFixedText(reportData.Header.Stations[index]));
        }

        m_report.AddReportItem(stationsReportPart);

        // Id 0 and an empty title, the same as the foresight group below, so both point groups
        // appear without a heading.
        ReportGroupItem backsightPart = new ReportGroupItem(0, NLSmartString.Empty, null);
        backsightPart.AddItem(SCS900Strings.Lbl_StartPoint, NLSmartString.FromFixedText(reportData.Header.StartingPointId));
        backsightPart.AddItem(SCS900Strings.Lbl_BacksightPoint_Full, NLSmartString.FromFixedText(reportData.Header.BacksightPointId));
        backsightPart.AddItem(SCS900Strings.Lbl_BacksightAzimuth, reportData.Header.BacksightAzimuth);
        m_report.AddReportItem(backsightPart);

        ReportGroupItem foresightPart = new ReportGroupItem(0, NLSmartString.Empty, null);
        foresightPart.AddItem(SCS900Strings.Lbl_EndPoint, NLSmartString.FromFixedText(reportData.Header.EndPointId));
        foresightPart.AddItem(SCS900Strings.Lbl_ForesightPoint_Full, NLSmartString.FromFixedText(reportData.Header.ForesightPointId));
        foresightPart.AddItem(SCS900Strings.Lbl_ForesightAzimuth, reportData.Header.ForesightAzimuth);
        m_report.AddReportItem(foresightPart);
        // The report control is added to the panel only after all three groups have been filled.
        panel.AddControl(m_report);

       return true;
      }
}
