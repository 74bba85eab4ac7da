/*
 * Collects manually typed repetition shots on two faces and averages them once every set has been
 * entered. OnCreatePanel builds a face 1 group and a face 2 group of angle and distance fields,
 * and prefills face 2 with the face 1 angles turned through half a circle. OnValidateData checks
 * the face 1 entries and stores both faces in AveragingModeSettingsArgs parameters. OnAction reads
 * the shot values back from those parameters, so validation must store them before each action.
 * Each action appends one face 1 shot and one face 2 shot to m_repShots; after the last set the
 * instrument computes the average and spread, and the results and a tolerance flag go to workflow
 * data and parameters.
 */
using System;
using System.Collections.Generic;

using Brimeto.Notelib;
using Brimeto.SCS900.Framework;
using Brimeto.SCS900.Framework.Converter;
using Brimeto.SCS900.Framework.Converter.Validators;

using Brimeto.SCS900.Resources;

using Brimeto.SCS900.Framework.Workflow;
using Brimeto.SCS900.Framework.WorkflowArgs;

using Brimeto.SCS900.UI;

using Brimeto.SCS900.Framework.Position;
using Brimeto.SCS900.Driver.Instrument;

internal class ManualShotPanelTask : WorkflowPanelTask
{
    /* UI controls........ */
    private IGCStaticTextControl m_txtEnterFace1_ShotN = null;
    private IGCEditableTextControl m_txtHAF1 = null;
    private IGCEditableTextControl m_txtVAF1 = null;
    private IGCEditableTextControl m_txtSDF1 = null;
    private IGCStaticTextControl m_txtEnterFace2_ShotN = null;
    private IGCEditableTextControl m_txtHAF2 = null;
    private IGCEditableTextControl m_txtVAF2 = null;
    private IGCEditableTextControl m_txtSDF2 = null;
    /// <summary>
    /// True when the ReadingStakingPoint workflow argument is true; slope distances are then
    /// neither required nor stored, and the built shots carry the missing-value sentinel instead.
    /// </summary>
    private bool m_bAngleOnly = false; // remember this setting
    /* end UI controls */

    public override NLSmartString TaskName
    {
        get
        {
            return SCS900Strings.Task_FakeShot;
        }
    }

    public ManualShotPanelTask(IWorkflowArgs args)
        : base(args)
    {
    }

    /// <summary>
    /// 1-based index of the set being entered; OnAction advances it until it reaches m_iTotalSet.
    /// </summary>
    private int m_iFaceShot = 1;
    /// <summary>
    /// Number of sets to collect; OnCreatePanel replaces this initial value, using the DR-mode
    /// count when the instrument is in DR mode.
    /// </summary>
    private int m_iTotalSet = AveragingModeSettingsArgs.AveragingModeMeasurementSets.IntValue;
    /// <summary>
    /// Gains two shots per completed set, face 1 then face 2, across OnAction calls; with 3 sets it
    /// holds 6 entries when averaging runs.
    /// </summary>
    private List<TsRepShotData> m_repShots = new List<TsRepShotData>();

    protected override bool OnCreatePanel(IGCExpandablePanel panel, IGCUIFactory UIFactory)
    {
        this.m_txtEnterFace1_ShotN = UIFactory.CreateStaticTextControl();
        this.m_txtHAF1 = UIFactory.CreateEditableTextControl(true);
        this.m_txtVAF1 = UIFactory.CreateEditableTextControl(true);
        this.m_txtSDF1 = UIFactory.CreateEditableTextControl(true);

        panel.AddControl(m_txtEnterFace1_ShotN);
        panel.AddControl(m_txtHAF1);
        panel.AddControl(m_txtVAF1);
        panel.AddControl(m_txtSDF1);

        // The count is chosen before the headings are formatted, so they show the same set total
        // that OnAction later uses.
        if (InstrumentsInterface.TheInstruments.IsInDRMode)
        {
            m_iTotalSet = AveragingModeSettingsArgs.DRAveragingModeMeasurementSets.IntValue; //special available sets in dr shot mode
        }
        else
        {
            m_iTotalSet = AveragingModeSettingsArgs.AveragingModeMeasurementSets.IntValue;
        }

        this.m_txtEnterFace1_ShotN.StaticText = SCS900Strings.Txt_EnterFace1_ShotFormat(NLSmartString.From(m_iFaceShot), NLSmartString.From(m_iTotalSet));

        m_txtHAF1.LabelText = SCS900Strings.Lbl_HA;
        m_txtHAF1.ValueWidthType = UIControlWidthType.Double;
        m_txtHAF1.ValueText = ShotDataArgs.LastManualHA.ValueWithUnit;

        m_txtVAF1.LabelText = SCS900Strings.Lbl_VA;
        m_txtVAF1.ValueWidthType = UIControlWidthType.Double;
        m_txtVAF1.ValueText = ShotDataArgs.LastManualVA.ValueWithUnit;

        m_txtSDF1.LabelText = SCS900Strings.Lbl_SD;
        m_txtSDF1.ValueWidthType = UIControlWidthType.Double;
        m_txtSDF1.ValueText = ShotDataArgs.LastManualSD.ValueWithUnit;

        // These values feed the face 1 text when the instrument supplies them, and they also feed
        // the derived face 2 defaults below.
        double dHA = NLConstants.NL_MISSING_DOUBLE, dVA = NLConstants.NL_MISSING_DOUBLE, dSD = NLConstants.NL_MISSING_DOUBLE;
        // With no last manual shot from the instrument, the face 1 fields keep the ShotDataArgs
        // text set above, and only the face 2 defaults come from the stored LastManual F1
        // parameters.
        if (InstrumentsInterface.TheInstruments.GetLastManualShot(ref dHA, ref dVA, ref dSD) == false)
        {
            dHA = AveragingModeSettingsArgs.LastManualHAF1.DoubleValue;
            dVA = AveragingModeSettingsArgs.LastManualVAF1.DoubleValue;
            dSD = AveragingModeSettingsArgs.LastManualSDF1.DoubleValue;
        }
        else
        {
            m_txtHAF1.ValueText = Formatters.Instance.GetDoubleFormatter(DoubleFormatTypes.HorizontalAngle).ToString(dHA, true, false);
            m_txtVAF1.ValueText = Formatters.Instance.GetDoubleFormatter(DoubleFormatTypes.ZenithAngle).ToString(dVA, true, false);
            m_txtSDF1.ValueText = Formatters.Instance.GetDoubleFormatter(DoubleFormatTypes.SlopeDistance).ToString(dSD, true, false);
        }

        m_txtEnterFace2_ShotN = UIFactory.CreateStaticTextControl();
        m_txtHAF2 = UIFactory.CreateEditableTextControl(true);
        m_txtVAF2 = UIFactory.CreateEditableTextControl(true);
        m_txtSDF2 = UIFactory.CreateEditableTextControl(true);

        panel.AddControl(m_txtEnterFace2_ShotN);
        panel.AddControl(m_txtHAF2);
        panel.AddControl(m_txtVAF2);
        panel.AddControl(m_txtSDF2);

        m_txtEnterFace2_ShotN.StaticText = SCS900Strings.Txt_EnterFace2_ShotFormat(NLSmartString.From(m_iFaceShot), NLSmartString.From(m_iTotalSet));

        m_txtHAF2.LabelText = SCS900Strings.Lbl_HA;
        m_txtHAF2.ValueWidthType = UIControlWidthType.Double;

        m_txtVAF2.LabelText = SCS900Strings.Lbl_VA;
        m_txtVAF2.ValueWidthType = UIControlWidthType.Double;

        m_txtSDF2.LabelText = SCS900Strings.Lbl_SD;
        m_txtSDF2.ValueWidthType = UIControlWidthType.Double;

        // Face 2 defaults are the face 1 angles plus π, passed through Mod2PI; for example, HA 1.0
        // rad gives about 4.1416 rad. The slope distance is carried over unchanged.
        dHA = NLMath.Mod2PI(dHA + Math.PI);
        dVA = NLMath.Mod2PI(dVA + Math.PI);

        m_txtHAF2.ValueText = Formatters.Instance.GetDoubleFormatter(DoubleFormatTypes.HorizontalAngle).ToString(dHA, true, false);
        m_txtVAF2.ValueText = Formatters.Instance.GetDoubleFormatter(DoubleFormatTypes.ZenithAngle).ToString(dVA, true, false);
        m_txtSDF2.ValueText = Formatters.Instance.GetDoubleFormatter(DoubleFormatTypes.SlopeDistance).ToString(dSD, true, false);

        // The argument overrides the angle-only default only when it is present, and the cast
        // requires a boxed bool.
        if (Args.GetData(WorkflowArgNames.ReadingStakingPoint) != null)
        {
            m_bAngleOnly = (bool)Args.GetData(WorkflowArgNames.ReadingStakingPoint);
        }

        return true;
    }

    /// <summary>
    /// Face 1 HA and VA are always required; face 1 SD is required only when distances are
    /// measured. On success, the field text goes into the parameters that OnAction reads back, and
    /// the SD parameters are left untouched in angle-only mode.
    /// </summary>
    protected override bool OnValidateData(out NLSmartString errorMsg)
    {
        errorMsg = null;
        if (m_bAngleOnly == false)
        {
            if (m_txtHAF1.ValueText.IsEmpty() || m_txtVAF1.ValueText.IsEmpty() || m_txtSDF1.ValueText.IsEmpty())
            {
                errorMsg = SCS900Strings.Err_NotAValidValue;
                return false;
            }
        }
        if (m_txtHAF1.ValueText.IsEmpty() || m_txtVAF1.ValueText.IsEmpty())
        {
            errorMsg = SCS900Strings.Err_NotAValidValue;
            return false;
        }

        SetParamValue(AveragingModeSettingsArgs.LastManualHAF1, m_txtHAF1.ValueText);
        SetParamValue(AveragingModeSettingsArgs.LastManualVAF1, m_txtVAF1.ValueText);

        if (m_bAngleOnly == false)
        {
            SetParamValue(AveragingModeSettingsArgs.LastManualSDF1, m_txtSDF1.ValueText);
        }

        SetParamValue(AveragingModeSettingsArgs.LastManualHAF2, m_txtHAF2.ValueText);
        SetParamValue(AveragingModeSettingsArgs.LastManualVAF2, m_txtVAF2.ValueText);

        if (m_bAngleOnly == false)
        {
            SetParamValue(AveragingModeSettingsArgs.LastManualSDF2, m_txtSDF2.ValueText);
        }

        return true;
    }

    /// <summary>
    /// Builds one face pair for the current set from the stored parameters. While sets remain, it
    /// advances the counter and the headings and returns false. Once the last set is added and the
    /// averaged results are published, it returns true.
    /// </summary>
    protected override bool OnAction()
    {
        TsRepShotData shot1 = null, shot2 = null;

        TSShotData f1Shot = new TSShotData();
        TSShotData f2Shot = new TSShotData();
        double dAngleHA = AveragingModeSettingsArgs.LastManualHAF1.DoubleValue;
        double dAngleVA = AveragingModeSettingsArgs.LastManualVAF1.DoubleValue;
        double dAngleF2HA = AveragingModeSettingsArgs.LastManualHAF2.DoubleValue;
        double dAngleF2VA = AveragingModeSettingsArgs.LastManualVAF2.DoubleValue;

        f1Shot.m_dRawAngleRight = dAngleHA;
        f1Shot.m_dRawZenithAngle = dAngleVA;
        f2Shot.m_dRawAngleRight = dAngleF2HA;
        f2Shot.m_dRawZenithAngle = dAngleF2VA;

        if (m_bAngleOnly == false)
        {
            f1Shot.m_dRawSlopeDistance = AveragingModeSettingsArgs.LastManualSDF1.DoubleValue;
            f2Shot.m_dRawSlopeDistance = AveragingModeSettingsArgs.LastManualSDF2.DoubleValue;
        }
        else
        {
            f1Shot.m_dRawSlopeDistance = NLConstants.NL_MISSING_DOUBLE;
            f2Shot.m_dRawSlopeDistance = NLConstants.NL_MISSING_DOUBLE;
        }
        f1Shot.m_bAngleOnly = m_bAngleOnly;
        f2Shot.m_bAngleOnly = m_bAngleOnly;

        // Each shot takes its own UtcNow reading, so the two stamps can differ slightly.
        f1Shot.m_shotTimeInUTC = System.DateTime.UtcNow;
        f2Shot.m_shotTimeInUTC = System.DateTime.UtcNow;

        shot1 = new TsRepShotData();
        shot2 = new TsRepShotData();
        // Both faces of a pair carry the same set number and the same total.
        shot1.m_iTotalSet = shot2.m_iTotalSet = m_iTotalSet;
        shot1.m_iSet = shot2.m_iSet = m_iFaceShot;

        shot1.m_shotData = f1Shot;
        m_repShots.Add(shot1);
        shot2.m_shotData = f2Shot;
        m_repShots.Add(shot2);

        // Example with 2 sets: the first action records set 1 and the headings switch to set 2;
        // the second action records set 2 and moves on to averaging.
        if (m_iFaceShot < m_iTotalSet)
        {
            m_iFaceShot++;
            m_txtEnterFace1_ShotN.StaticText = SCS900Strings.Txt_EnterFace1_ShotFormat(NLSmartString.From(m_iFaceShot), NLSmartString.From(m_iTotalSet));
            m_txtEnterFace2_ShotN.StaticText = SCS900Strings.Txt_EnterFace2_ShotFormat(NLSmartString.From(m_iFaceShot), NLSmartString.From(m_iTotalSet));
            return false;
        }
        else
        {
            TSShotData ave = new TSShotData();
            bool inTolerance = false;

            double dAveSD = 0.0, dAveVertError = 0.0, dAveHorzError = 0.0, dStdDevVA = 0.0, dStdDevHA = 0.0;
            // Averaging runs over every shot collected since the panel was created; the mean goes
            // into ave, and the errors and spreads go into the out values.
            InstrumentsInterface.TheInstruments.ComputeRepetitionShots(m_repShots, ref ave, out dAveHorzError, out dAveVertError, out dStdDevHA, out dStdDevVA, out dAveSD);
            // The set is out of tolerance if either angle standard deviation exceeds the angle
            // tolerance or dAveSD exceeds the distance tolerance; otherwise it is in tolerance.
            if (dStdDevVA > AveragingModeSettingsArgs.AveragingModeAngleTolerance.DoubleValue)
            {
                inTolerance = false;
            }
            else if (dStdDevHA > AveragingModeSettingsArgs.AveragingModeAngleTolerance.DoubleValue)
            {
                inTolerance = false;
            }
            else if (dAveSD > AveragingModeSettingsArgs.AveragingModeDistanceTolerance.DoubleValue)
            {
                inTolerance = false;
            }
            else
            {
                inTolerance = true;
            }

            Args.SetData(WorkflowArgNames.RepetitionAverageShot, ave);
            Args.SetData(WorkflowArgNames.RepetitionRawShots, m_repShots);
            SetDoubleParamValue(AveragingModeSettingsArgs.HorzError, dAveHorzError);
            SetDoubleParamValue(AveragingModeSettingsArgs.VertError, dAveVertError);
            SetDoubleParamValue(AveragingModeSettingsArgs.StdDevHA, dStdDevHA);
            SetDoubleParamValue(AveragingModeSettingsArgs.StdDevVA, dStdDevVA);
            // The dAveSD value returned by the averaging call is what is stored as the SD standard
            // deviation.
            SetDoubleParamValue(AveragingModeSettingsArgs.StdDevSD, dAveSD);
            SetBoolParamValue(AveragingModeSettingsArgs.InTolerance, inTolerance);
            SetDoubleParamValue(AveragingModeSettingsArgs.AveragedHA, ave.m_dRawAngleRight);
            SetDoubleParamValue(AveragingModeSettingsArgs.AveragedSD, ave.m_dRawSlopeDistance);
            SetDoubleParamValue(AveragingModeSettingsArgs.AveragedVA, ave.m_dRawZenithAngle);
        }
        return true;
    }
} // class ManualShotPanelTask
