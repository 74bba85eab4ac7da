/*
 * Base class for panel-based total-station workflows that handles the right function key. When an
 * instrument is connected, is an S-series model and its connection is not reported lost, the key
 * creates the setup workflow and runs it; otherwise the key does nothing.
 */
using Brimeto.Notelib;
using Brimeto.SCS900.Framework;
using Brimeto.SCS900.Framework.Workflow;
using Brimeto.SCS900.Resources;
using Brimeto.SCS900.UI;
using System;

namespace Brimeto.SCS900.Driver.Instrument
{
  public abstract class TSBaseWorkflow : PanelBasedWorkflow
  {
    public const string g_ContinuousUpdatesAvailableFlag = "ContinuousUpdatesAvailable";

    public TSBaseWorkflow(IWorkflowArgs args)
      : base(args)
    {
    }

    protected override void OnRightfunctionKey(object sender, EventArgs args)
    {
      // The && chain short-circuits, so the model and lost-connection checks are only queried once
      // a connection is reported.
      if (InstrumentsInterface.TheInstruments.ConnectedToInstrument && InstrumentsInterface.TheInstruments.IsBrimetoSSeriesInstrument() && !InstrumentsInterface.TheInstruments.IsConnectionLost())
      {
        IWorkflow workflow = WorkflowManager.Instance.CreateWorkflow(WORKFLOW_TYPE.WF_SETUP);
        ExecuteWorkflow(workflow);
      }
    }
  }
}
