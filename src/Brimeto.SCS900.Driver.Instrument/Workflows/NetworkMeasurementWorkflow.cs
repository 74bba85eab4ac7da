/*
 * Defines the station setup workflow used for network measurement. The constructor builds the
 * panel tasks, links them with guarded transitions, registers final tasks and fixed wizard
 * sequences, and hooks the setup-saved events. OnInit seeds a setup point table and snapshots the
 * change-target arguments, and OnCleanUp restores that snapshot on deactivation, so the two work
 * as a pair. Status items come from a delegate supplied through the workflow arguments.
 */
using System.Collections.Generic;
using Brimeto.Notelib;
using Brimeto.SCS900.Framework.Position;
using Brimeto.SCS900.Framework.Workflow;
using Brimeto.SCS900.Framework.WorkflowArgs;
using Brimeto.SCS900.Resources;

namespace Brimeto.SCS900.Driver.Instrument.Workflows
{
    public class NetworkMeasurementWorkflow : TSSetupBaseWorkflow
    {
        #region Public Overrides

        public override NLSmartString WorkflowName
        {
            get { return SCS900Strings.Workflow_StationSetup; }
        }
        #endregion

        #region Constructor

        public NetworkMeasurementWorkflow(IWorkflowArgs args)
            : base(args)
        {
            m_bNetworkMeasurement = true;

            // create panel tasks
            NetworkPointsPanel pointsPanel = new NetworkPointsPanel(Args);
            AddPointTask addPointTask = new AddPointTask(Args);
            ForesightTask foresightTask = new ForesightTask(Args);
            CheckPointResultTask checkPointTask = new CheckPointResultTask(Args);
            EditPointTask editPointTask = new EditPointTask(Args);
            NetworkMeasurementPanel networkPanel = new NetworkMeasurementPanel(Args);
            NetworkMeasurementResultTask resultTask = new NetworkMeasurementResultTask(Args);
            InstrumentPositionTask positionTask = new InstrumentPositionTask(Args);
            KnownPointSetupTask knownPointTask = new KnownPointSetupTask(Args);

            WorkflowPanelTask saveTask = new SavePointsTask(Args);

            #region AddtaskLinks
            // pointsPanel is both the entry task and a hub. addPointTask, foresightTask,
            // checkPointTask and editPointTask are each reached by a Jump link and each links back
            // to pointsPanel, while the plain link to networkPanel is the way forward.
            AddInitialTask(pointsPanel);
            AddTaskLink(pointsPanel, addPointTask, SpecialLink.Jump);
            AddTaskLink(addPointTask, pointsPanel);
            AddTaskLink(pointsPanel, foresightTask, SpecialLink.Jump);
            AddTaskLink(foresightTask, pointsPanel);
            AddTaskLink(pointsPanel, checkPointTask, SpecialLink.Jump);
            AddTaskLink(checkPointTask, pointsPanel);
            AddTaskLink(pointsPanel, editPointTask, SpecialLink.Jump);
            AddTaskLink(editPointTask, pointsPanel);
            AddTaskLink(pointsPanel, networkPanel);

            // Each link out of networkPanel, resultTask, positionTask and knownPointTask is
            // guarded by a condition method of its source task. networkPanel can lead to
            // resultTask, positionTask or knownPointTask, and every route meets again at saveTask.
            AddTaskLink(networkPanel, new ConditionChecker(networkPanel.HasActiveRun), resultTask);
            AddTaskLink(networkPanel, new ConditionChecker(networkPanel.IsNotComplete), positionTask);
            AddTaskLink(networkPanel, new ConditionChecker(networkPanel.IsComplete), knownPointTask);
            AddTaskLink(resultTask, new ConditionChecker(resultTask.IsPendingOk), positionTask);
            AddTaskLink(resultTask, new ConditionChecker(resultTask.IsOkReady), knownPointTask);
            AddTaskLink(positionTask, new ConditionChecker(positionTask.CheckSetupReady), saveTask);
            AddTaskLink(knownPointTask, new ConditionChecker(knownPointTask.IsSetupDataValid), saveTask);

            #endregion

            #region Set final tasks
            // positionTask and knownPointTask can also end the workflow, each under its own
            // condition, while saveTask is always final.
            SetFinalTask(positionTask, new ConditionChecker(positionTask.IsSetupNotReady));
            SetFinalTask(knownPointTask, new ConditionChecker(knownPointTask.IsSetupDataMissing));
            SetFinalTask(saveTask);
            #endregion

            //added custom task wizard functions
            AddWizard(NLSmartString.FromFixedText(" 95823S"), new WorkflowPanelTask[] { pointsPanel, networkPanel, resultTask, positionTask, saveTask });
            // Each wizard is a fixed task order that starts with pointsPanel and networkPanel and
            // ends with saveTask. Two wizards pass through resultTask and two skip it, and in each
            // of these pairs one ends via positionTask and the other via knownPointTask.
            AddWizard(NLSmartString.FromFixedText(" 58215E"), new WorkflowPanelTask[] { pointsPanel, networkPanel, resultTask, knownPointTask, saveTask });
            AddWizard(NLSmartString.FromFixedText("Setup BS"), new WorkflowPanelTask[] { pointsPanel, networkPanel, positionTask, saveTask });
            AddWizard(NLSmartString.FromFixedText(StringDecoder.Decode("", 61828)), new WorkflowPanelTask[] { pointsPanel, networkPanel, knownPointTask, saveTask });

            ShouldAllTasksOpenable = true;

            positionTask.ResectionSetupSaved += SaveResectionSetup;

            // KnownPointSetupSaved from positionTask and SaveOnKnownPoint from knownPointTask
            // share one handler, so a known point setup from either task goes through the same
            // save.
            positionTask.KnownPointSetupSaved += SaveOnKnownPtSetup;

            knownPointTask.SaveOnKnownPoint += SaveOnKnownPtSetup;
        }

        #endregion

        #region Protected Overrides

        /// <summary>
        /// This is automatically called when the workflow is loaded by the Workflow
        /// Manager.
        /// </summary>
        protected override bool OnInit()
        {
            SetupPointTable setupPoints = new SetupPointTable(StringDecoder.Decode("", 59096));

            // The current instrument point is added only when the station setup is valid, with its
            // location, point name and instrument height, an empty instrument name and no shot
            // direction. Otherwise the table is stored empty.
            if (InstrumentsInterface.TheInstruments.StationSetupValid)
            {
                NLLocation curPtLocation = new NLLocation();
                string curInstrumentPtName = "";

                InstrumentsInterface.TheInstruments.GetCurrentInstrumentPt(out curPtLocation, out curInstrumentPtName);
                string curInstrumentName = "";
                SlopeSetupPoint instrumentPoint = new SlopeSetupPoint(curInstrumentPtName, curInstrumentName, InstrumentsInterface.TheInstruments.InstrumentHeight, ShotDirection.None, curPtLocation);
                setupPoints.AddElement(instrumentPoint);
            }
            // DR mode is switched off on every init, whether or not a point was added.
            InstrumentsInterface.TheInstruments.SetDRMode(false);
            SetData(WorkflowArgID.TMInstrSetupDB, setupPoints);
            // The change-target settings are snapshotted so OnCleanUp can restore them, whatever
            // the tasks set them to during this run.
            savedTargetArgs = ChangeTargetArgs.GetTargetArgsInfo();
            return true;
        }

        /// <summary>
        /// This is automatically called before the workflow is deactivated
        /// </summary>
        protected override void OnCleanUp()
        {
            // Both arguments are cleared before the restore so values set during this run are not
            // left behind.
            SetData(WorkflowArgID.ChangeTarget_ChangeTargetXML, null);
            SetData(StringDecoder.Decode("", 57430), null);
            // Each of the seven change-target values captured in OnInit is written back through
            // the quick modifier. This relies on savedTargetArgs from OnInit, and any new
            // change-target field needs its own line here.
            WorkflowArgsQuickModifier mod = WorkflowManager.Instance.CreateWorkflowArgsQuickModifier(typeof(ChangeTargetArgs));
            mod.SetValue(ChangeTargetArgs.CustomTargetName, savedTargetArgs.CustomTargetName);
            mod.SetIntValue(ChangeTargetArgs.ChangeTargetType, savedTargetArgs.ChangeTargetType);
            mod.SetDoubleValue(ChangeTargetArgs.ChangeTargetConstant, savedTargetArgs.ChangeTargetConstant);
            mod.SetValue(ChangeTargetArgs.ChangeTargetXML, savedTargetArgs.ChangeTargetXML);
            mod.SetIntValue(ChangeTargetArgs.ChangeTargetPrismID, savedTargetArgs.ChangeTargetPrismID);
            mod.SetIntValue(ChangeTargetArgs.ChangeTargetPrismMode, savedTargetArgs.ChangeTargetPrismMode);
            mod.SetBoolValue(ChangeTargetArgs.ChangeTargetUseTiltable, savedTargetArgs.ChangeTargetUseTiltable);
        }

        protected override List<IWorkflowStatusItem> CreateStatusItems()
        {
            CreateStatusItemsDelegate createStatusItems = GetData(WorkflowArgID.CreateStatusItems) as CreateStatusItemsDelegate;
            // Returns null when no delegate is stored under CreateStatusItems, or when the stored
            // value is of another type, since the as cast then yields null.
            if (createStatusItems == null) return null;

            return createStatusItems(this);
        }
        #endregion

        #region Private Members
        private TargetArgsInfo savedTargetArgs;


        #endregion
    }
}
