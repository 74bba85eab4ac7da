/*
 * Runs an averaging measurement on a total station as the post command of a workflow task. The
 * task first checks during validation whether the instrument is locked to the target ID. Its
 * nested asynchronous command then takes a face 1 and a face 2 shot for each measurement set,
 * flipping the instrument between them. The shots collect in a list that OnFinish averages, checks
 * against distance and angle tolerances and writes back to the workflow arguments. The task's
 * public round and face fields hold the point where a failed shot stopped, so a retry resumes
 * there, and a reset event carries cancellation into the shot loop.
 */
using System;
using System.Collections.Generic;

using System.Threading;
using Brimeto.SCS900.Framework;
using Brimeto.SCS900.Framework.Position;
using Brimeto.SCS900.Framework.Workflow;
using Brimeto.SCS900.Resources;
using Brimeto.SCS900.UI;
using Brimeto.Notelib;

namespace Brimeto.SCS900.Driver.Instrument
{
    public partial class TSTakeAveragingShotTask : WorkflowPanelTask
    {
        public override NLSmartString TaskName { get { return SCS900Strings.Task_TakeMeasurement; } }

        /// <summary>
        /// Set number, starting at 1, where the next run of the command begins; the command writes
        /// the set of a failed, uncancelled shot here so a retry resumes at that set.
        /// </summary>
        public int m_iCurrentRound = 1;
        /// <summary>
        /// When true, the next run skips the face 1 shot of the resumed set and starts with face 2;
        /// the command clears its own copy after that first set.
        /// </summary>
        public bool m_bFace2Shot = false;
        /// <summary>
        /// Set by OnValidateData when the user confirms the target ID warning; OnExecute then
        /// returns false without measuring.
        /// </summary>
        public bool m_bFailed = false;

        /// <summary>
        /// Only the post command does any work; the panel and OnAction do nothing beyond returning
        /// true.
        /// </summary>
        public TSTakeAveragingShotTask(IWorkflowArgs args)
            : base(args)
        {
            PostCommandOnly = true;
            SetPostCommand(new AveragingShotCommand(this));
        }

        protected override bool OnCreatePanel(IGCExpandablePanel panel, IGCUIFactory UIFactory)
        {
            return true;
        }

        /// <summary>
        /// Always returns true, so validation never blocks; a failed target ID check is passed on
        /// through m_bFailed instead. The check is skipped when the theodolite property is present
        /// and true.
        /// </summary>
        protected override bool OnValidateData(out NLSmartString errorMsg)
        {
            errorMsg = null;
            if ((Args.GetData(WorkflowProperties.WorkflowProperty_UseTheodoliteMeasurement) == null
                || (bool)Args.GetData(WorkflowProperties.WorkflowProperty_UseTheodoliteMeasurement) == false)
                && !VerifyTsHasLockedToTargetID()) // verify whether TS has been backsighted to a prism id
            {
                m_bFailed = true;
                return true;
            }

            return true;
        }

        /// <summary>
        /// Returns false only outside DR mode, with the autodetect prism type, simple ID measure
        /// mode and no locked target ID, and only when the user answers OK to the warning naming
        /// the expected prism ID; every other case returns true.
        /// </summary>
        protected bool VerifyTsHasLockedToTargetID()
        {
            if (!InstrumentsInterface.TheInstruments.IsInDRMode)
            {
                if (PrismTypes.PRISM_TYPE_AUTODETECT == InstrumentsInterface.TheInstruments.GetCurrentPrismType())
                {
                    if (InstrumentsInterface.PrismModes.IM_SIMPLE_ID_MEASURE == InstrumentsInterface.TheInstruments.GetCurrentPrismMode()
                        &&  ! InstrumentsInterface.TheInstruments.IsTargetIdLocked())
                    {
                        if (MessageBoxResultType.OK == ShowYesNoMessage(SCS900Strings.Err_NotLockedOnIDFormat(WorkflowArgs.ChangeTargetArgs.ChangeTargetPrismID.Value)))
                        {
                            return false;
                        }
                    }
                }
            }

            return true;
        }

        protected override bool OnAction()
        {
            return true;
        }

        protected void OnRetry()
        {
            SendOKEvent();
        }

        partial class AveragingShotCommand : AsynchronousCommand
        {
            /// <summary>
            /// Set by OnCancel. The shot loop tests it with WaitOne(0), which does not block, and
            /// also passes it to TakeShot.
            /// </summary>
            NLManualResetEvent m_eventWaitHandle;
            int m_iMeasurementsPerSet;
            /// <summary>
            /// Shots of both faces in the order taken, two for each completed set; the list is kept
            /// across retries because OnStart resets only the wait handle.
            /// </summary>
            List<TsRepShotData> m_repShots;
            /// <summary>
            /// True when a shot failed without a cancel, so OnFinish offers Cancel or Retry instead
            /// of averaging.
            /// </summary>
            bool m_bShowCancel = false;

            /// <summary>
            /// Invoked by OnFinish when the user picks Retry, and only if it has been set.
            /// </summary>
            System.Action m_tmpCallback;
            int m_iCurrentRound;
            bool m_bFace2Shot;
            TSTakeAveragingShotTask myTask;

            public override bool IsCancelEnabled { get { return true; } }

            protected override bool OnStart()
            {
                m_eventWaitHandle.Reset();

                return true;
            }

            protected override bool OnExecute()
            {
                TsRepShotData shotData;


                if (myTask.m_bFailed)
                {
                    return false;
                }

                m_bShowCancel = false;
                // The outer loop runs once: every path inside it either returns or reaches the
                // break at its end.
                for (bool rFaceShot = true; rFaceShot; )
                {
                    // With a manual connection no shots are taken and the command succeeds, so
                    // OnFinish averages whatever the list already holds.
                    if (InstrumentsInterface.TheInstruments.IsManualConnection())
                    {
                        return true;
                    }

                    int iMeasurementsPerSet = WorkflowArgs.AveragingModeSettingsArgs.AveragingModeMeasurementSets.IntValue;

                    if (InstrumentsInterface.TheInstruments.IsInDRMode)
                    {
                        iMeasurementsPerSet = WorkflowArgs.AveragingModeSettingsArgs.DRAveragingModeMeasurementSets.IntValue;
                    }

                    bool bUseTheodolite = false;
                    if (Args.GetData(WorkflowProperties.WorkflowProperty_UseTheodoliteMeasurement) != null)
                    {
                        bUseTheodolite = (bool)Args.GetData(WorkflowProperties.WorkflowProperty_UseTheodoliteMeasurement);
                    }
                    
                    // Resume point from an earlier failed run. Example with three sets: a face 2
                    // failure in set 2 stores round 2 and face2 true. The retry then skips set 2's
                    // face 1, which is already in the list, takes its face 2, and then both faces
                    // of set 3.
                    m_iCurrentRound = myTask.m_iCurrentRound;
                    m_bFace2Shot = myTask.m_bFace2Shot;

                    // Face 1 is set only when the run starts with a face 1 shot; on a face 2
                    // resume the instrument is left as it is.
                    if (!m_bFace2Shot)
                    {
                        InstrumentsInterface.TheInstruments.SetInstrumentInFace1();
                    }

                    for (int i = m_iCurrentRound; i <= iMeasurementsPerSet; ++i)
                    {
                        TSShotData face1ShotData = new TSShotData();
                        shotData = new TsRepShotData();
                        if (!m_bFace2Shot)
                        {
                            UpdateWaitMessageBox(SCS900Strings.Msg_TakingFace1MeasurementFormat(Brimeto.Notelib.NLSmartString.From(i), Brimeto.Notelib.NLSmartString.From(WorkflowArgs.AveragingModeSettingsArgs.AveragingModeMeasurementSets.IntValue)));

                            // Theodolite angle shots are not checked for failure; only TakeShot
                            // can end the run at this point.
                            if (bUseTheodolite)
                            {
                                InstrumentsInterface.TheInstruments.TakeAngleShot(out face1ShotData);
                            }
                            else if (!InstrumentsInterface.TheInstruments.TakeShot(out face1ShotData, m_eventWaitHandle))
                            {
                                // An unset event means the shot failed on its own rather than
                                // through a cancel, so the resume point is recorded and a retry
                                // prompt is requested; after a cancel nothing is recorded.
                                if (!m_eventWaitHandle.WaitOne(0))
                                {
                                    myTask.m_iCurrentRound = i;
                                    myTask.m_bFace2Shot = false;
                                    m_bShowCancel = true;
                                }
                                return false;
                            }

                            shotData.m_iTotalSet = iMeasurementsPerSet;
                            // The do-while(false) body runs exactly once.
                            do
                            {
                                shotData.m_iSet = i;
                                shotData.m_shotData = face1ShotData;
                                m_repShots.Add(shotData);

                                UpdateWaitMessageBox(SCS900Strings.Msg_TurnTsToFace2);

                                // A failed flip ends the run without recording a resume point or
                                // requesting the retry prompt.
                                if (!InstrumentsInterface.TheInstruments.Flip())
                                {
                                    return false;
                                }

                                // Cancel is checked before and after the two-second pause that
                                // follows each flip, so a cancel during the wait stops the run
                                // before the next shot.
                                if (m_eventWaitHandle.WaitOne(0))
                                    return false;

                                System.Threading.Thread.Sleep(2000);

                                if (m_eventWaitHandle.WaitOne(0))
                                    return false;
                            }
                            while (false);
                        }
                        // Clears the resume flag so that later sets start with face 1 again.
                        m_bFace2Shot = false;

                        UpdateWaitMessageBox(SCS900Strings.Msg_TakingFace2MeasurementFormat(Brimeto.Notelib.NLSmartString.From(i), Brimeto.Notelib.NLSmartString.From(WorkflowArgs.AveragingModeSettingsArgs.AveragingModeMeasurementSets.IntValue)));
                        TSShotData face2ShotData = new TSShotData();
                        shotData = new TsRepShotData();

                        if (bUseTheodolite)
                        {
                            InstrumentsInterface.TheInstruments.TakeAngleShot(out face2ShotData);
                        }
                        else if (!InstrumentsInterface.TheInstruments.TakeShot(out face2ShotData, m_eventWaitHandle))
                        {
                            // Same handling as for face 1, but it records face 2, so a retry
                            // repeats only this set's face 2 shot.
                            if (!m_eventWaitHandle.WaitOne(0))
                            {
                                myTask.m_iCurrentRound = i;
                                myTask.m_bFace2Shot = true;
                                m_bShowCancel = true;
                            }
                            return false;
                        }
                        shotData.m_iTotalSet = iMeasurementsPerSet;
                        do
                        {
                            shotData.m_iSet = i;
                            shotData.m_shotData = face2ShotData;
                            m_repShots.Add(shotData);

                            UpdateWaitMessageBox(SCS900Strings.Msg_TurnTsToFace1);

                            // Flips back to face 1, ready for the next set's first shot.
                            if (!InstrumentsInterface.TheInstruments.Flip())
                            {
                                return false;
                            }

                            if (m_eventWaitHandle.WaitOne(0))
                                return false;

                            System.Threading.Thread.Sleep(2000);

                            if (m_eventWaitHandle.WaitOne(0))
                                return false;
                        }
                        while (false);
                    }
                    break;
                }

                return true;
            }

            protected override bool OnFinish()
            {
                // compute the avged data
                double dAvgedZenithAngle;
                double dAvgedAngleRight;
                double dDevOfAngleRight;
                double dDevOfZenithAngle;
                double dDevOfDistance;

                bool bInTolerance;

                // After a cancel the instrument is returned to face 1 and nothing is averaged.
                if (IsCancelled)
                {
                    InstrumentsInterface.TheInstruments.SetInstrumentInFace1();
                    return false;
                }

                if (m_bShowCancel)
                {
                    // Cancel abandons the measurement. Retry runs the callback, and the method
                    // still returns false because no average was computed.
                    if (MessageBoxResultType.Cancel == ShowYesNoMessage(SCS900Strings.Err_FailedToTakeMeasurement, SCS900Strings.Btn_Cancel, SCS900Strings.Btn_Retry))
                    {
                        InstrumentsInterface.TheInstruments.SetInstrumentInFace1();
                        return false;
                    }

                    if (m_tmpCallback != null)
                    {
                        m_tmpCallback();
                    }

                    return false;
                }

                TSShotData shotData = new TSShotData();
                // Averages all collected shots into shotData and returns the averaged angles and
                // the deviations of angle right, zenith angle and distance.
                InstrumentsInterface.TheInstruments.ComputeRepetitionShots(m_repShots, ref shotData, out dAvgedAngleRight, out dAvgedZenithAngle, out dDevOfAngleRight, out dDevOfZenithAngle, out dDevOfDistance);
                // The result is out of tolerance if the distance deviation exceeds the distance
                // tolerance or either angle deviation exceeds the shared angle tolerance; a value
                // equal to its tolerance still passes.
                if (dDevOfDistance > WorkflowArgs.AveragingModeSettingsArgs.AveragingModeDistanceTolerance.DoubleValue)
                {
                    bInTolerance = false;
                }
                else if (dDevOfZenithAngle > WorkflowArgs.AveragingModeSettingsArgs.AveragingModeAngleTolerance.DoubleValue)
                {
                    bInTolerance = false;
                }
                else if (dDevOfAngleRight > WorkflowArgs.AveragingModeSettingsArgs.AveragingModeAngleTolerance.DoubleValue)
                {
                    bInTolerance = false;
                }
                else
                {
                    bInTolerance = true;
                }

                // Both the averaged shot and the list of individual shots are handed on to later
                // workflow steps.
                Args.SetData(WorkflowProperties.WorkflowProperty_AveragingMeasurement, shotData);
                Args.SetData(WorkflowProperties.WorkflowProperty_TsAveragingShots, m_repShots);

                // The averaged angles from ComputeRepetitionShots go into HorzError and VertError,
                // while the averaged HA, SD and VA values come from the averaged shot's raw
                // fields.
                SetDoubleParamValue(WorkflowArgs.AveragingModeSettingsArgs.HorzError, dAvgedAngleRight);
                SetDoubleParamValue(WorkflowArgs.AveragingModeSettingsArgs.VertError, dAvgedZenithAngle);
                SetDoubleParamValue(WorkflowArgs.AveragingModeSettingsArgs.AveragedHA, shotData.m_dRawAngleRight);
                SetDoubleParamValue(WorkflowArgs.AveragingModeSettingsArgs.AveragedSD, shotData.m_dRawSlopeDistance);
                SetDoubleParamValue(WorkflowArgs.AveragingModeSettingsArgs.AveragedVA, shotData.m_dRawZenithAngle);
                SetDoubleParamValue(WorkflowArgs.AveragingModeSettingsArgs.StdDevHA, dDevOfAngleRight);
                SetDoubleParamValue(WorkflowArgs.AveragingModeSettingsArgs.StdDevVA, dDevOfZenithAngle);
                SetDoubleParamValue(WorkflowArgs.AveragingModeSettingsArgs.StdDevSD, dDevOfDistance);

                SetBoolParamValue(WorkflowArgs.AveragingModeSettingsArgs.InTolerance, bInTolerance);

                return true;
            }

            /// <summary>
            /// The shot loop's checks treat the set event as a cancel, and the same event is passed
            /// to TakeShot; the message only changes the wait text.
            /// </summary>
            protected override bool OnCancel()
            {
                m_eventWaitHandle.Set();
                UpdateWaitMessageBox(SCS900Strings.Wait_Cancelling);

                return true;
            }
        }
    }
}
