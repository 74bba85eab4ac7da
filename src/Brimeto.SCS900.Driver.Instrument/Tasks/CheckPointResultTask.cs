/*
 * A workflow panel step that shows a stored report and offers only an Accept button, with no
 * Cancel button. The panel is built from the report held in the workflow arguments, and accepting
 * does nothing more than let the workflow move on.
 */
using Brimeto.Notelib;
using Brimeto.SCS900.Framework.Data;
using Brimeto.SCS900.Framework.Workflow;
using Brimeto.SCS900.Framework.WorkflowArgs;
using Brimeto.SCS900.Resources;
using Brimeto.SCS900.UI;

#region CheckpointResultTask

class CheckPointResultTask : WorkflowPanelTask
{
    #region Constructure
    public CheckPointResultTask(IWorkflowArgs args)
        : base(args)
    {
    }
    #endregion

    #region Public overrides
    public override NLSmartString TaskName
    {
        get { return SCS900Strings.Task_CheckPointResult; }
    }
    #endregion

    #region Protected overrides
    protected override bool OnCreatePanel(IGCExpandablePanel panel, IGCUIFactory UIFactory)
    {
        UseTaskNameOnly(true);

        ShowCancelButton(false);

        SetActionButtonText(SCS900Strings.Btn_Accept);

        // The report must already be stored under CPResultReport_Report. Its group items are added
        // to the control in the order GetReportGroupItems returns them.
        Report theReport = GetData(WorkflowArgID.CPResultReport_Report) as Report;

        reportControl = UIFactory.CreateReportControl();

        foreach (ReportGroupItem itm in theReport.GetReportGroupItems())
        {
            reportControl.AddReportItem(itm);
        }

        panel.AddControl(reportControl);

        return true;

    }

    /// <summary>
    /// Returning true accepts with no further checks; in the network measurement workflow, that
    /// link leads back to pointsPanel.
    /// </summary>
    protected override bool OnAction()
    {
        return true;
    }
    #endregion


    #region Private Members

    IGCReportControl reportControl;

    #endregion
}
#endregion
