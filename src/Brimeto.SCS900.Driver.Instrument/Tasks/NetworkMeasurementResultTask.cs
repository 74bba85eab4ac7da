/*
 * Shows and logs the statistics of a network measurement. OnCreatePanel takes the StationMeasurer
 * from the task data and reads its resection result. It builds two report groups, one for the
 * standard deviation of the measurements and one for the standard deviation of the mean, each with
 * horizontal angle, vertical angle, slope, horizontal and vertical distance. It then places them
 * in a report control. OnAction writes the round count, the number of targets and the same groups
 * to the task log, so it relies on OnCreatePanel having run first. IsPendingOk and IsOkReady
 * report whether the measurer has a station yet.
 */
using System;
using System.Linq;
using Brimeto.Notelib;
using Brimeto.SCS900.Framework;
using Brimeto.SCS900.Framework.Converter;
using Brimeto.SCS900.Framework.Data;
using Brimeto.SCS900.Framework.Workflow;
using Brimeto.SCS900.Resources;
using Brimeto.SCS900.Resources.Strings;
using Brimeto.SCS900.UI;

internal class NetworkMeasurementResultTask : WorkflowPanelTask
{
    #region Data Members
    private IGCReportControl m_report;
    private Report m_reportItems;
    private StationMeasurer m_measurer = null;
    #endregion

    #region Constructors
    public NetworkMeasurementResultTask(IWorkflowArgs wfArgs)
        : base(wfArgs)
    {
    }

    #endregion

    #region Public Properties

    public override NLSmartString TaskName
    {
        get
        {
            return SCS900Strings.Task_NetworkMeasurementResult;
        }
    }
    #endregion

    protected override bool OnCreatePanel(IGCExpandablePanel panel, IGCUIFactory UIFactory)
    {
        base.ShowCancelButton(false);
        m_reportItems = new Report();
        // Kept in a field because OnAction, IsPendingOk and IsOkReady read it after the panel is
        // built.
        m_measurer = GetData(SCS900TaskStringKey.NWMStatus_NMCE) as StationMeasurer;
        
        {
            // The result is fetched once, and both groups read their values from this single
            // object.
            SolutionParameters solution = m_measurer.GetResectionResult();

            {
                ReportGroupItem sigmaDirection = new ReportGroupItem(0, SCS900Strings.Lbl_StandardDeviationOfMeasurements, NLSmartString.Empty);
                // Angles use the no-thousand-separator formatter with the one-argument ToString.
                // Distances use formatters chosen by kind (slope distance, local coordinate,
                // elevation) with two extra flags.
                sigmaDirection.AddItem(SCS900Strings.Lbl_SigmaHA, Formatters.Instance.GetDoubleFormatter(DoubleFormatTypes.NoThousandSeparator).ToString(solution.StdDevHA));
                sigmaDirection.AddItem(SCS900Strings.Lbl_SigmaVA, Formatters.Instance.GetDoubleFormatter(DoubleFormatTypes.NoThousandSeparator).ToString(solution.StdDevVA));
                sigmaDirection.AddItem(SCS900Strings.Lbl_SigmaSD, Formatters.Instance.GetDoubleFormatter(DoubleFormatTypes.SlopeDistance).ToString(solution.StdDevSD, false, true));
                sigmaDirection.AddItem(SCS900Strings.Lbl_SigmaHD, Formatters.Instance.GetDoubleFormatter(DoubleFormatTypes.LocalCoord).ToString(solution.StdDevHD, false, true));
                sigmaDirection.AddItem(SCS900Strings.Lbl_SigmaVD, Formatters.Instance.GetDoubleFormatter(DoubleFormatTypes.Elevation).ToString(solution.StdDevVD, false, true));
                m_reportItems.AddGroupItem(sigmaDirection);
            }

            {
                // The same five quantities as the group above, taken from the MeanError fields
                // instead of StdDev, with the same formatter for each.
                ReportGroupItem sigma = new ReportGroupItem(0, SCS900Strings.Lbl_StandardDeviationOfMean, NLSmartString.Empty);
                sigma.AddItem(SCS900Strings.Lbl_SigmaHA, Formatters.Instance.GetDoubleFormatter(DoubleFormatTypes.NoThousandSeparator).ToString(solution.MeanErrorHA));
                sigma.AddItem(SCS900Strings.Lbl_SigmaVA, Formatters.Instance.GetDoubleFormatter(DoubleFormatTypes.NoThousandSeparator).ToString(solution.MeanErrorVA));
                sigma.AddItem(SCS900Strings.Lbl_SigmaSD, Formatters.Instance.GetDoubleFormatter(DoubleFormatTypes.SlopeDistance).ToString(solution.MeanErrorSD, false, true));
                sigma.AddItem(SCS900Strings.Lbl_SigmaHD, Formatters.Instance.GetDoubleFormatter(DoubleFormatTypes.LocalCoord).ToString(solution.MeanErrorHD, false, true));
                sigma.AddItem(SCS900Strings.Lbl_SigmaVD, Formatters.Instance.GetDoubleFormatter(DoubleFormatTypes.Elevation).ToString(solution.MeanErrorVD, false, true));
                m_reportItems.AddGroupItem(sigma);
            }
        }

        m_report = UIFactory.CreateReportControl();
        // The groups are added in the order they were built: measurement deviations first, then
        // deviations of the mean.
        foreach (ReportGroupItem reportItem in m_reportItems.GetReportGroupItems())
        {
            m_report.AddReportItem(reportItem);
        }
        panel.AddControl(m_report);
        return true;
    }

    protected override bool OnAction()
    {
        // Without a logger of this type the action returns false and nothing is logged.
        IGCTaskLogger logger = GetData(AppConstants.TASK_LOGGER_ARG) as IGCTaskLogger;
        if (logger == null)
        {
            return false;
        }

        IGCTaskSection section = logger.StartSection(SCS900Strings.Task_NetworkMeasurementResult, LoggerFlags.InteractiveLog);

        {
            // MaxRounds and the Count() of SetupPoints are cast to uint. Count() enumerates the
            // whole sequence each time it is called.
            section.AddUInt32(SCS900Strings.Lbl_NumberOfRounds, (uint)m_measurer.MaxRounds);
            section.AddUInt32(SCS900Strings.Lbl_NumOfTargets, (uint)m_measurer.SetupPoints.Count());

            // Reuses the groups built in OnCreatePanel, so the logged values are the same
            // formatted strings the panel shows.
            foreach (var reportGroupItem in m_reportItems.GetReportGroupItems())
            {
                section.AddReportGroupItem(reportGroupItem);
            }
            // Saved only after the counts and all groups have been added to the section.
            section.Save();
        }

        return true;
    }
    #region Public Methods

    public bool IsPendingOk()
    {
        // True only when a measurer exists and has no station yet. With no measurer, both this
        // method and IsOkReady return false.
        return m_measurer != null && !m_measurer.HasStation;
    }

    public bool IsOkReady()
    {
        // The opposite of IsPendingOk whenever a measurer exists, so exactly one of the two is
        // true in that case.
        return m_measurer != null && m_measurer.HasStation;
    }
    #endregion
}
