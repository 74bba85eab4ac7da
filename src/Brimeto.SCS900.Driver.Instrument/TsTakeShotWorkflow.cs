/*
 * Runs a take-measurement step that branches on whether the instrument link is a manual
 * connection, which OnInit reads once into useFakeShot. The constructor wires initial and final
 * tasks through condition checkers on IsFakeShot and IsInstrumentShot, which are exact opposites,
 * so one of FakeShotPanelTask or TakeMeasurementTask runs. TakeMeasurementTask only posts a
 * TakeShotCommand whose callback raises the OK event, and its validation may first warn about a
 * multitrack prism not locked on its ID.
 */
using System;
using Brimeto.SCS900.Framework;
using Brimeto.SCS900.Framework.Position;
using Brimeto.SCS900.Framework.Workflow;
using Brimeto.SCS900.Resources;
using Brimeto.SCS900.UI;
using Brimeto.Notelib;
using Brimeto.SCS900.Driver.Instrument;

namespace Brimeto.SCS900.Driver.Instrument
{
    public class TsTakeShotWorkflow : TSBaseWorkflow
    {
        public override NLSmartString WorkflowName
        {
            get
            {
                return SCS900Strings.Task_TakeMeasurement;
            }
        }

        /// <summary>
        /// This reads the instruments interface each time rather than the cached useFakeShot.
        /// </summary>
        public override bool IsTransparentWindow
        {
            get
            {
                return !InstrumentsInterface.TheInstruments.IsManualConnection();
            }
        }

        public TsTakeShotWorkflow(IWorkflowArgs args)
            : base(args)
        {
            FakeShotPanelTask fakeTask = new FakeShotPanelTask(Args);
            TakeMeasurementTask tsTask = new TakeMeasurementTask(Args);

            // The checkers receive the methods themselves, not their results, so the choice can
            // follow useFakeShot as set later in OnInit.
            AddInitialTask(this.CreateConditionChecker(this.IsFakeShot), fakeTask);
            AddInitialTask(this.CreateConditionChecker(this.IsInstrumentShot), tsTask);
            SetFinalTask(fakeTask, this.CreateConditionChecker(this.IsFakeShot));
            SetFinalTask(tsTask, this.CreateConditionChecker(this.IsInstrumentShot));
        }

        protected override bool OnInit()
        {
            // If we're in Manual Connection, save it so we don't have to continually 
            // check at runtime.

            if (InstrumentsInterface.TheInstruments.IsManualConnection())
            {
                useFakeShot = true;
            }
            else
            {
                useFakeShot = false;
            }

            return base.OnInit();
        }

        /// <summary>
        /// Set by OnInit; before that, the instrument branch is the one selected.
        /// </summary>
        private bool useFakeShot = false;
        protected bool IsFakeShot()
        {
            return useFakeShot;
        }

        protected bool IsInstrumentShot()
        {
            return !useFakeShot;
        }

        protected override bool OnWorkflowCancel()
        {
            return base.OnWorkflowCancel();
        }

        protected override bool OnWorkflowAccept()
        {
            return true;
        }
    }
}

internal class TakeMeasurementTask : WorkflowPanelTask
{
    public override NLSmartString TaskName
    {
        get
        {
            return SCS900Strings.Task_TakeMeasurement;
        }
    }

    internal bool IsShotEnabled
    {
        get
        {
            // Missing data counts as false; a stored value of another type would make the cast
            // throw.
            return (bool)(GetData(TakeShotData.KEY_ISAVERAGESHOT) ?? false);
        }
    }

    public TakeMeasurementTask(IWorkflowArgs args)
        : base(args)
    {
        PostCommandOnly = true;
        // IsShotEnabled is read once here, so the command keeps the value present at construction.
        SetPostCommand(new TakeShotCommand(this, IsShotEnabled, new Action(SignalOk)));
    }
   
    protected override bool OnCreatePanel(IGCExpandablePanel panel, IGCUIFactory UIFactory)
    {
        return true;
    }

    protected override bool OnValidateData(out NLSmartString errorMsg)
    {
        errorMsg = null;

        // Validation fails only when no user estimate is flagged and the prerequisite check fails;
        // a missing flag counts as false.
        if ((false == (bool)(Args.GetData(KEY_USER_ESTIMATE) ?? false))
         && (false == CheckShotPrerequisites()))
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// Returns false only when the user answers yes to the not-locked warning; DR mode, a
    /// non-multitrack prism, another prism mode or a locked target ID each skip the warning.
    /// </summary>
    protected bool CheckShotPrerequisites()
    {
        if (InstrumentsInterface.TheInstruments.IsInDRMode) 
            return true;
        
        if (InstrumentsInterface.TheInstruments.GetCurrentPrismType() != PrismTypes.MULTITRACK)
            return true;

        if (InstrumentsInterface.TheInstruments.GetCurrentPrismMode() != InstrumentsInterface.PrismModes.IM_SIMPLE_ID_MEASURE)
            return true;

        if (InstrumentsInterface.TheInstruments.IsTargetIdLocked())
            return true;

        if (MessageBoxResultType.YES == ShowYesNoMessage(SCS900Strings.Err_NotLockedOnIDFormat(WorkflowArgs.ChangeTargetArgs.ChangeTargetPrismID.Value)))
            return false;

        return true;
    }

    protected override bool OnAction()
    {
        return true;
    }

    /// <summary>
    /// Given to TakeShotCommand as its completion callback.
    /// </summary>
    protected void SignalOk() 
    {
        PostOKEvent();
    }
}
