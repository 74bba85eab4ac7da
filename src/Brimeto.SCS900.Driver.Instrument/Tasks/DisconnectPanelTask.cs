using Brimeto.SCS900.Resources;
using Brimeto.SCS900.Framework.Workflow;
using Brimeto.SCS900.UI;
using Brimeto.SCS900.Driver.Instrument;


/// <summary>
/// Task that disconnects from the instrument.
/// </summary>
class DisconnectPanelTask : WorkflowPanelTask
{
    public override Brimeto.Notelib.NLSmartString TaskName { get { return SCS900Strings.Task_GpsStatus; } }
    public DisconnectPanelTask(IWorkflowArgs args)
        : base(args)
    {
        // The disconnect happens only in the post command set here. The panel adds no controls,
        // and its validation and action always pass.
        PostCommandOnly = true;
        SetPostCommand(new DisconnectCommand(this));
    }

	#region implementation of WorkflowPanelTask. 
	/// <summary>
	/// This method is called when the panel is required for this TaskType.
	/// </summary>
	protected override bool OnCreatePanel(IGCExpandablePanel panel, IGCUIFactory UIFactory)
	{
		return true;
	}

	/// <summary>
	/// This method validates the results of the panel.
	/// </summary>
	protected override bool OnValidateData(out Brimeto.Notelib.NLSmartString errorMsg)
	{
		errorMsg = null;
		return true;
	}

	/// <summary>
	/// This method is called to perform the task.
	/// </summary>
	protected override bool OnAction()
	{
		return true;
	}

	#endregion
	/// <summary>
	/// Runs the disconnect behind a wait message. Cancel is disabled and its button hidden, so the
	/// user cannot interrupt a disconnect once it has started.
	/// </summary>
	private class DisconnectCommand : AsynchronousCommand
	{
		public override bool IsCancelEnabled
		{
            get { return false; }
		}
        public override bool HideCancelButton
        {
            get { return true; }
        }
        public DisconnectCommand(WorkflowPanelTask task)
            : base(task)
		{
		}
		protected override bool OnStart()
		{
			UpdateWaitMessageBox(SCS900Strings.Wait_PleaseWait);
			return true;
		}

		protected override bool OnExecute()
		{
			InstrumentsInterface.TheInstruments.DisconnectFromInstrument(false, true);
			return true;
		}
		protected override bool OnFinish()
		{
			return true;
		}
		protected override bool OnCancel()
		{
			return true;
		}
	}
}
