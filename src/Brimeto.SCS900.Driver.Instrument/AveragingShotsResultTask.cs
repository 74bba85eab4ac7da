/*
 * Shows the outcome of an averaging measurement on a workflow panel, reading every value from
 * AveragingModeSettingsArgs, where TSTakeManualAveragingShotTask.OnAction stores them.
 * OnCreatePanel builds a row with a tolerance bitmap and message beside it, followed by a
 * two-group report of averaged values and their spreads. Validation and action always succeed, so
 * the task only displays results and changes no state.
 */
namespace Brimeto.SCS900.Driver.Instrument
{
    using System;

    using Brimeto.Notelib;
    using Brimeto.SCS900.Framework;
    using Brimeto.SCS900.Framework.Converter;
    using Brimeto.SCS900.Framework.Data;
    using Brimeto.SCS900.Framework.Workflow;
    using Brimeto.SCS900.Framework.WorkflowArgs;
    using Brimeto.SCS900.Resources;
    using Brimeto.SCS900.UI;
    using NLSS = Brimeto.SCS900.Resources.SCS900Strings;
    using NLSBitmaps = Brimeto.SCS900.Resources.SCS900Bitmaps;

    public class AveragingShotsResultTask : WorkflowPanelTask
    {
        #region Declaration

        /// <summary>
        /// These controls are created and filled once in OnCreatePanel. No other method reads them
        /// afterwards.
        /// </summary>
        IGCCompoundControl m_compoundCtrl;
        IGCBitmapControl m_bitmapCtrl;
        IGCStaticTextControl m_staticTextCtrl;
        IGCReportControl m_reportCtrl;

        #endregion 

        public override NLSmartString TaskName
        {
            get { return NLSS.Task_TakeMeasurement; }
        }
        #region Constructor / Distructor
        public AveragingShotsResultTask(IWorkflowArgs args) :
            base(args)
        { }
        #endregion 

        protected override bool OnCreatePanel(IGCExpandablePanel panel, IGCUIFactory UIFactory)
        {
            m_compoundCtrl = UIFactory.CreateCompoundControl();

            m_bitmapCtrl = UIFactory.CreateBitmapControl();
            // InTolerance holds the result of TSTakeManualAveragingShotTask's comparison of the
            // standard deviations against the configured tolerances. It selects the bitmap here
            // and the message below.
            NLSmartBitmap bitmap = Convert.ToBoolean(AveragingModeSettingsArgs.InTolerance.BoolValue) == true ? NLSBitmaps.In_Tolerance : NLSBitmaps.Out_Of_Tolerance;
            m_bitmapCtrl.SetBitmap(bitmap, true, "");


            NLSmartString toleranceStr;
            // This is the same flag tested again, so the message always matches the bitmap chosen
            // above.
            if (Convert.ToBoolean(AveragingModeSettingsArgs.InTolerance.BoolValue))
                toleranceStr = NLSS.Msg_MeasurementsInTolerance;
            else
                toleranceStr = NLSS.Msg_MeasuresOutOfTolerance;

            m_staticTextCtrl = UIFactory.CreateStaticTextControl();

            m_staticTextCtrl.StaticText = toleranceStr;

            ReportGroupItem averagedGroup, errorsGroup;

            m_reportCtrl = UIFactory.CreateReportControl();

            // Both groups are built with id 0 and a null third argument. They differ only in their
            // title and their rows.
            averagedGroup = new ReportGroupItem((UInt32)0, NLSS.Lbl_AveragedMeasurements, null);
            // Each row formats the raw double through a shared formatter picked by
            // DoubleFormatTypes. HA, VA and SD use the same format type in both groups, so an
            // averaged value and its deviation display alike.
            averagedGroup.AddItem(NLSS.Lbl_HA, Formatters.Instance.GetDoubleFormatter(DoubleFormatTypes.DISTANCE_2).ToString(
                AveragingModeSettingsArgs.AveragedHA.DoubleValue, false, true));
            averagedGroup.AddItem(NLSS.Lbl_VA, Formatters.Instance.GetDoubleFormatter(DoubleFormatTypes.DISTANCE_3).ToString(
                AveragingModeSettingsArgs.AveragedVA.DoubleValue, false, true));
            averagedGroup.AddItem(NLSS.Lbl_SD, Formatters.Instance.GetDoubleFormatter(DoubleFormatTypes.DISTANCE).ToString(
                AveragingModeSettingsArgs.AveragedSD.DoubleValue, false, true));

            errorsGroup = new ReportGroupItem((UInt32)0, NLSS.Lbl_StdDeviation, null);
            errorsGroup.AddItem(NLSS.Lbl_HA, Formatters.Instance.GetDoubleFormatter(DoubleFormatTypes.DISTANCE_2).ToString(
                AveragingModeSettingsArgs.StdDevHA.DoubleValue, false, true));
            errorsGroup.AddItem(NLSS.Lbl_VA, Formatters.Instance.GetDoubleFormatter(DoubleFormatTypes.DISTANCE_3).ToString(
                AveragingModeSettingsArgs.StdDevVA.DoubleValue, false, true));
            errorsGroup.AddItem(NLSS.Lbl_SD, Formatters.Instance.GetDoubleFormatter(DoubleFormatTypes.DISTANCE).ToString(
                AveragingModeSettingsArgs.StdDevSD.DoubleValue, false, true));
            // The H and V error rows appear only in the deviation group. They come from the
            // horzError and vertError outputs of ComputeRepetitionShots, which play no part in the
            // tolerance test.
            errorsGroup.AddItem(NLSS.Lbl_H_Error, Formatters.Instance.GetDoubleFormatter(DoubleFormatTypes.DISTANCE).ToString(
                AveragingModeSettingsArgs.HorzError.DoubleValue, false, true));
            errorsGroup.AddItem(NLSS.Lbl_V_Error, Formatters.Instance.GetDoubleFormatter(DoubleFormatTypes.DISTANCE_5).ToString(
                AveragingModeSettingsArgs.VertError.DoubleValue, false, true));

            // The bitmap and the message share one compound control, so the icon sits next to its
            // explanatory text.
            m_compoundCtrl.AddLeftControl(m_bitmapCtrl);
            m_compoundCtrl.AddLeftControl(m_staticTextCtrl);

            m_reportCtrl.AddReportItem(averagedGroup);
            m_reportCtrl.AddReportItem(errorsGroup);

            // The compound row is added before the report, then the report follows.
            panel.AddControl(m_compoundCtrl);
            panel.AddControl(m_reportCtrl);

            return true;
        }

        /// <summary>
        /// There is no user input to check on a read-only results panel.
        /// </summary>
        protected override bool OnValidateData(out NLSmartString errorMsg)
        {
            errorMsg = null;
            return true;
        }

        /// <summary>
        /// Confirming the panel does no further work, because all results were stored by the task
        /// that took the shots.
        /// </summary>
        protected override bool OnAction()
        {
            return true;
        }
    }
}
