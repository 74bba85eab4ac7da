/*
 * Base class for total station single-task workflows, where the right function key opens the
 * traverse measurement settings workflow.
 */
using System;
using Brimeto.SCS900.Framework;
using Brimeto.SCS900.Framework.Workflow;
using Brimeto.SCS900.Resources;

namespace Brimeto.SCS900.Driver.Instrument.Workflows
{
    public abstract class TSSingleTaskWorkflow : SingleTaskWorkflow
    {
        public TSSingleTaskWorkflow(IWorkflowArgs args, WorkflowPanelTask task)
            : base(args, task)
        {
        }

        protected override void OnRightfunctionKey(object sender, EventArgs args)
        {
            // The settings open only when all three checks pass: an instrument is connected, it is
            // an S-series instrument, and the connection is not lost. Otherwise the key does
            // nothing.
            if (InstrumentsInterface.TheInstruments.ConnectedToInstrument
                    && InstrumentsInterface.TheInstruments.IsBrimetoSSeriesInstrument()
                    && !InstrumentsInterface.TheInstruments.IsConnectionLost())
            {
                IWorkflow settingsWorkflow = WorkflowManager.Instance.CreateWorkflow(WORKFLOW_TYPE.TS_TRAVERSE_MEASUREMENT_SETTINGS);
                ExecuteWorkflow(settingsWorkflow);
            }
        }
    }
}
