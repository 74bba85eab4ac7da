/*
 * Drives a manual averaging measurement on a total station, taking a shot on face 1 and then on
 * face 2 for each configured set. The workflow calls OnAction once per shot. Each call runs a
 * single-shot sub-workflow, keeps its data, advances the face and set counters, and returns false
 * until every set is done. The final call passes all shots to ComputeRepetitionShots, checks the
 * standard deviations against the angle and distance tolerances, and writes the averages into
 * AveragingModeSettingsArgs for display. OnCreatePanel reads DR mode and the repeat flag, and it
 * switches autolock off. The last OnAction restores autolock.
 */
namespace Brimeto.SCS900.Driver.Instrument
{
    using System.Collections.Generic;
    using System.Windows.Forms;

    using Brimeto.Notelib;
    using Brimeto.SCS900.Framework;
    using Brimeto.SCS900.Framework.Converter;
    using Brimeto.SCS900.Framework.Data;
    using Brimeto.SCS900.Framework.Position;
    using Brimeto.SCS900.Framework.Workflow;
    using Brimeto.SCS900.Framework.WorkflowArgs;
    using Brimeto.SCS900.Resources;
    using Brimeto.SCS900.UI;
    using NLSS = Brimeto.SCS900.Resources.SCS900Strings;
    using NLSBitmaps = Brimeto.SCS900.Resources.SCS900Bitmaps;

    public class TSTakeManualAveragingShotTask : WorkflowPanelTask
    {
        #region Member Variables

        public override NLSmartString TaskName
        {
            get { return NLSS.Task_TakeMeasurement; }
        } 

        #endregion 

        #region Declaration

        /// <summary>
        /// These are public controls: a fixed aiming instruction and a face/set progress label that
        /// OnAction rewrites after each shot.
        /// </summary>
        public IGCStaticTextControl staticTextCtrl;
        public IGCStaticTextControl faceMeasurementTextCtrl;
        /// <summary>
        /// The initializer always reads the non-DR setting. OnCreatePanel replaces the value with
        /// the DR setting when the instrument is in DR mode.
        /// </summary>
        int m_iNoOfAveragingSets = AveragingModeSettingsArgs.AveragingModeMeasurementSets.IntValue;
        /// <summary>
        /// The set counter is 1-based. It goes past m_iNoOfAveragingSets only after the face-2 shot
        /// of the last set, which is how OnAction detects completion.
        /// </summary>
        int m_iCurrSetNo = 1;
        bool m_bRepeatLastMeasure;
        /// <summary>
        /// When this is false, the next shot is taken on face 1. OnAction flips it after every
        /// shot.
        /// </summary>
        bool m_bSecondFace;
        /// <summary>
        /// The list receives one entry per shot, so it holds two per set. It is handed whole to
        /// ComputeRepetitionShots and to the TS_REP_SHOT_LIST argument.
        /// </summary>
        List<TsRepShotData> m_shots = new List<TsRepShotData>();

        #endregion 

        #region Constructor / Distructor
        public TSTakeManualAveragingShotTask(IWorkflowArgs args) :
            base(args)
        { } 
        #endregion 

        protected override bool OnCreatePanel(IGCExpandablePanel panel, IGCUIFactory UIFactory)
        {
            staticTextCtrl = UIFactory.CreateStaticTextControl();
            staticTextCtrl.IsMultiLine = true;

            staticTextCtrl.StaticText = NLSS.Msg_AimTargetAndMeasureFormat(NLSS.Btn_Measure); 
            staticTextCtrl.HasBorder = false;

            panel.AddControl(staticTextCtrl);

            //used to display the number of the currently acquired averaging D or DR shots
            if (InstrumentsInterface.TheInstruments.IsInDRMode)
            {
                m_iNoOfAveragingSets = AveragingModeSettingsArgs.DRAveragingModeMeasurementSets.IntValue;
            }
            else
            {
                m_iNoOfAveragingSets = AveragingModeSettingsArgs.AveragingModeMeasurementSets.IntValue;
            }

            faceMeasurementTextCtrl = UIFactory.CreateStaticTextControl();
            faceMeasurementTextCtrl.IsMultiLine = true;
            faceMeasurementTextCtrl.StaticText = NLSS.Msg_Face1MeasurementFormat(NLSmartString.From(m_iCurrSetNo), NLSmartString.From(m_iNoOfAveragingSets));
            faceMeasurementTextCtrl.HasBorder = false;

            panel.AddControl(faceMeasurementTextCtrl);

            // The check is needed because casting a null object to bool would throw. When the
            // argument is absent, m_bRepeatLastMeasure keeps its default of false.
            if (base.Args.GetData(WorkflowArg.IS_REPEAT_LAST_MEASURE) != null)
            {
                m_bRepeatLastMeasure = (bool)base.Args.GetData(WorkflowArg.IS_REPEAT_LAST_MEASURE);
            }

            // The current autolock state is remembered before autolock is disabled for the manual
            // shots. OnAction turns it back on only on its final, successful pass.
            m_bAutoLockStatus = InstrumentsInterface.TheInstruments.IsAutolockOn();
            if (m_bAutoLockStatus == true)
            {
                InstrumentsInterface.TheInstruments.SetAutolock(false);
            }

            return true;
        }

        protected override bool OnValidateData(out NLSmartString errorMsg)
        {
            errorMsg = null;
            return true;
        }

        /// <summary>
        /// This runs once per shot. With 2 sets it runs four times, as 1F1, 1F2, 2F1, 2F2,
        /// returning false three times and true on the fourth. A failed sub-workflow returns false
        /// before the shot is stored or the counters move.
        /// </summary>
        protected override bool OnAction()
        {
            double horzError = 0, vertError = 0, stdDevHA = 0, stdDevVA = 0, stdDevSD = 0;
            double horzErrorTolerance, distanceErrorTolerance;
            // The entity is stamped with the set number before the counters advance, so both faces
            // of a set carry the same m_iSet.
            TsRepShotData shotEntity = new TsRepShotData();
            shotEntity.m_iTotalSet = m_iNoOfAveragingSets;
            shotEntity.m_iSet = m_iCurrSetNo;

            if (!m_bSecondFace)
            {
                // The face is forced only for the very first shot of the sequence. Later shots
                // depend on the servo turn below or on the operator.
                if (m_iCurrSetNo == 1)
                {
                    //If first tie shot stands on FACE2 ? move Telescope to FACE1.
                    InstrumentsInterface.TheInstruments.SetInstrumentInFace1();
                }
            }

            //1. takes the averaging shot
            IWorkflow workflow = WorkflowManager.Instance.CreateWorkflow(WORKFLOW_TYPE.WFTYPE_TS_REP_SINGLE_SHOT);

            // These flags tell the single-shot workflow that it runs nested in an averaging
            // sequence and whether to repeat the last measurement.
            workflow.Args.SetData(WorkflowArg.IS_FIRST_MODULE, false);

            workflow.Args.SetData(WorkflowArg.IS_REPEAT_LAST_MEASURE, m_bRepeatLastMeasure);

            workflow.Args.SetData(WorkflowArg.IS_AVERAGING_SHOT, true);

            if (false == ExecuteWorkflow(workflow))
            {
                return false;
            }

            //1.2 gets last shot data
            shotEntity.m_shotData = (TSShotData)workflow.Args.GetData(WorkflowArg.TS_SHOT_DATA);

            // The shot entity is stored only after the sub-workflow succeeds.
            m_shots.Add(shotEntity);

            // After a face-2 shot the flag returns to false and the set number increments. For
            // example, with set 1 on face 2, the flag becomes false and the set becomes 2.
            m_bSecondFace = !m_bSecondFace;
            if (!m_bSecondFace) m_iCurrSetNo++;
            // Once the last set is finished the label is not updated, because no further shot
            // follows.
            if (m_iCurrSetNo <= m_iNoOfAveragingSets)
            {
                if (m_bSecondFace)
                {
                    faceMeasurementTextCtrl.StaticText = NLSS.Msg_Face2MeasurementFormat(NLSmartString.From(m_iCurrSetNo), NLSmartString.From(m_iNoOfAveragingSets));
                }
                else
                {
                    faceMeasurementTextCtrl.StaticText = NLSS.Msg_Face1MeasurementFormat(NLSmartString.From(m_iCurrSetNo), NLSmartString.From(m_iNoOfAveragingSets));
                }
            }

            if (InstrumentsInterface.TheInstruments.HasServo == true)
            {
                //2. transform sweeps reticle on target
                workflow = WorkflowManager.Instance.CreateWorkflow(WORKFLOW_TYPE.WFTYPE_SERVO_TURN_TS_REP);
                // The flag passed here is the already flipped face, so the servo turns to the face
                // of the next shot. It does this even after the final shot, before computing.
                workflow.Args.SetData(WorkflowArg.IS_TS_FACE_LEFT, m_bSecondFace);
                if (false == ExecuteWorkflow(workflow))
                {
                    return false;
                }
            }

            // Returning false keeps the workflow on this panel for another shot. Execution
            // continues to the computation only when m_iCurrSetNo exceeds the set count, for
            // example when it reaches 3 of 2.
            if (m_iCurrSetNo <= m_iNoOfAveragingSets)
            {
                return false;
            }

            TSShotData shotData = new TSShotData();

            //8. computes shots
            InstrumentsInterface.TheInstruments.ComputeRepetitionShots(m_shots, ref shotData, out horzError, out vertError,
                out stdDevHA, out stdDevVA, out stdDevSD);

            // The averaged shot and the full list of individual shots are returned to the calling
            // workflow through its arguments.
            base.Args.SetData(WorkflowArg.TS_SHOT_DATA, shotData);

            base.Args.SetData(WorkflowArg.TS_REP_SHOT_LIST, m_shots);

            // The DR-mode tolerances replace the standard ones when the instrument is in DR mode,
            // matching the set count chosen in OnCreatePanel.
            horzErrorTolerance = AveragingModeSettingsArgs.AveragingModeAngleTolerance.DoubleValue;
            distanceErrorTolerance = AveragingModeSettingsArgs.AveragingModeDistanceTolerance.DoubleValue;
            if (InstrumentsInterface.TheInstruments.IsInDRMode == true)
            {
                horzErrorTolerance = AveragingModeSettingsArgs.DRAveragingModeAngleTolerance.DoubleValue;
                distanceErrorTolerance = AveragingModeSettingsArgs.DRAveragingModeDistanceTolerance.DoubleValue;
            }

            bool inTolerance = true;
            // Both angular deviations are compared with the angle tolerance and SD with the
            // distance tolerance. For example, with an angle tolerance of 0.001, a VA deviation of
            // 0.002 alone marks the measurement out of tolerance.
            if (stdDevHA > horzErrorTolerance || stdDevVA > horzErrorTolerance ||
                stdDevSD > distanceErrorTolerance)
            {
                inTolerance = false;
            }

            // These stored parameters are the values AveragingShotsResultTask reads to build its
            // report and choose its tolerance icon.
            base.SetDoubleParamValue(AveragingModeSettingsArgs.HorzError, horzError);
            base.SetDoubleParamValue(AveragingModeSettingsArgs.AveragedHA, shotData.m_dRawAngleRight);
            base.SetDoubleParamValue(AveragingModeSettingsArgs.VertError, vertError);
            base.SetDoubleParamValue(AveragingModeSettingsArgs.StdDevHA, stdDevHA);
            base.SetDoubleParamValue(AveragingModeSettingsArgs.StdDevVA, stdDevVA);
            base.SetDoubleParamValue(AveragingModeSettingsArgs.AveragedVA, shotData.m_dRawZenithAngle);
            base.SetDoubleParamValue(AveragingModeSettingsArgs.AveragedSD, shotData.m_dRawSlopeDistance);
            base.SetBoolParamValue(AveragingModeSettingsArgs.InTolerance, inTolerance);
            base.SetDoubleParamValue(AveragingModeSettingsArgs.StdDevSD, stdDevSD);

            // Autolock is re-enabled only when OnCreatePanel found it on and switched it off.
            if (m_bAutoLockStatus == true)
            {
                InstrumentsInterface.TheInstruments.SetAutolock(true);
            }
            return true;
        }

        #region Declaration

        /// <summary>
        /// This field is declared here, apart from the others, but it is set in OnCreatePanel and
        /// read again at the end of OnAction.
        /// </summary>
        bool m_bAutoLockStatus = false;

        #endregion 
    }
}
