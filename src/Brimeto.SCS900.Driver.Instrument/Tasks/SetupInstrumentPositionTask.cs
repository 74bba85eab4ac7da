/*
 * Completes a total-station setup from the prism shots gathered by a shot workflow. Execute
 * recomputes the resection and then runs OnAction. ApplyBacksight takes the shot count, reference
 * shot and locations from the shared setup helper. If there are no shots or no reference shot, it
 * invalidates the current station. Otherwise it sets the station, the backsight and the circle.
 * For a known-point setup, OnAction records the workflow's station and passes the shots to
 * SaveOnKnownPtSetup.
 */
using System.Collections.Generic;
using Brimeto.Notelib;
using Brimeto.SCS900.Driver.Instrument;
using Brimeto.SCS900.Driver.Instrument.Workflows;
using Brimeto.SCS900.Framework.Data;
using Brimeto.SCS900.Framework.Position;
using Brimeto.SCS900.Framework.Workflow;
using Brimeto.SCS900.Framework.WorkflowArgs;
using Brimeto.SCS900.Resources;

internal class SetupInstrumentPositionTask : TsSetupTask
{
	private ShotPrismWorkflow shotPrismWorkflow;

	private WorkflowPanelTask workflowPanelTask;

	public override NLSmartString TaskName => SCS900Strings.Task_SetupInstrumentPositon;

	public event OnSaveOnKnownPtSetupDelegate SaveOnKnownPtSetup;

	public SetupInstrumentPositionTask(IWorkflowArgs args, ShotPrismWorkflow workflow, WorkflowPanelTask panelTask)
		: base(args)
	{
		shotPrismWorkflow = workflow;
		workflowPanelTask = panelTask;
	}

	/// <summary>
	/// The base check runs both before and after the workflow recomputes from its shots, and a
	/// failure at any of the three steps returns false.
	/// </summary>
	protected override bool RecomputeResection()
	{
		if (!base.RecomputeResection())
		{
			return false;
		}
		if (!shotPrismWorkflow.RecomputeResectionFromShots(true))
		{
			return false;
		}
		return base.RecomputeResection();
	}

	protected override void ApplyBacksight()
	{
		int shotsUsed = InstrumentsInterface.TheInstruments.GetTsSetupHelper().GetShotUsed();
		if (shotsUsed <= 0)
		{
			if (InstrumentsInterface.TheInstruments.CurrentStation != null)
			{
				InstrumentsInterface.TheInstruments.CurrentStation.Invalidate();
			}
			return;
		}
		ResectionShot refShot = InstrumentsInterface.TheInstruments.GetTsSetupHelper().GetRefShot();
		if (refShot == null)
		{
			if (InstrumentsInterface.TheInstruments.CurrentStation != null)
			{
				InstrumentsInterface.TheInstruments.CurrentStation.Invalidate();
			}
			return;
		}
		// GetRefTargetLocation fills both values through its ref parameters.
		double horizontalAngle = NLConstants.NL_MISSING_DOUBLE;
		string targetName = "";
		NLLocation instrumentLocation = InstrumentsInterface.TheInstruments.GetTsSetupHelper().GetInstrumentLoc();
		NLLocation targetLocation = InstrumentsInterface.TheInstruments.GetTsSetupHelper().GetRefTargetLocation(ref horizontalAngle, ref targetName);
		InstrumentsInterface.TheInstruments.SetStationAndBacksight(instrumentLocation, targetLocation, TsSetupArgs.LastStationPt.StringValue, targetName);
		// The horizontal angle is applied without setting the instrument circle. The circle is
		// then set from the reference shot's raw right angle.
		InstrumentsInterface.TheInstruments.SetHAToBacksight(InstrumentsInterface.TheInstruments.CurrentStation, horizontalAngle, bSetInstrumentCircle: false);
		InstrumentsInterface.TheInstruments.SetBacksightCircle(refShot.PositionRawData.ShotData.m_dRawAngleRight);
	}

	protected override bool OnAction()
	{
		List<ResectionShot> shots = shotPrismWorkflow.GetResectionShots();
		// Resection setups, and setups with no subscriber, return true without resetting or saving
		// station data.
		if (InstrumentsInterface.TheInstruments.GetTsSetupHelper().IsResection)
		{
			return true;
		}
		if (SaveOnKnownPtSetup == null)
		{
			return true;
		}
		InstrumentsInterface.TheInstruments.ResetStationData();
		TSShotData shotData = new TSShotData();
		shotData.m_shotTimeInUTC = shotPrismWorkflow.LastUpdate;
		TsDeviceData deviceData = new TsDeviceData(shotData);
		InstrumentsInterface.TheInstruments.SetAtStationData(jobPointRecType.RefInfo, jobPointSubType.Standard, shotPrismWorkflow.StationName, string.Empty, shotPrismWorkflow.StationPosition, deviceData);
		// With several subscribers, only the last handler's return value decides the result.
		if (SaveOnKnownPtSetup(shots, workflowPanelTask))
		{
			return true;
		}
		return false;
	}

	public bool Execute()
	{
		// OnAction runs even when RecomputeResection returns false.
		RecomputeResection();
		return OnAction();
	}
}
