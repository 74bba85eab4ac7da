/* widechar */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using Brimeto.Notelib;
using Brimeto.SCS900.Driver.Instrument;
using Brimeto.SCS900.Driver.Instrument.Workflows;
using Brimeto.SCS900.Framework;
using Brimeto.SCS900.Framework.Data;
using Brimeto.SCS900.Framework.Position;
using Brimeto.SCS900.Framework.Workflow;
using Brimeto.SCS900.Resources;
using Brimeto.SCS900.UI;

/// <summary>
/// Hosts the traverse measurement step, showing a results grid with one row per range point and
/// driving a ShotPrismWorkflow that shoots those points in rounds. OnCreatePanel builds the
/// DataTable and grid, builds the workflow from the two range points and the station point, gives
/// it station info when the station is a DetailedKnownPoint, and starts it. The Add Round button
/// asks for another round. OnAction finishes the step by running a SetupInstrumentPositionTask.
/// When the data under "lWlCt" is a TraversePointSet, the task runs with a temporary setup-record
/// index.
/// </summary>
internal class TraverseMeasurementTask : NetworkMeasurementPanel
{
	private TraverseSetCollection setCollection;

	/// <summary>
	/// Built in OnCreatePanel. The same instance becomes Runner, is stored with SetData under
	/// ",5Zv31" and is handed to setupTask.
	/// </summary>
	private ShotPrismWorkflow workflow;

	/// <summary>
	/// Built from the traverse measurement settings and passed to the workflow's constructor.
	/// </summary>
	private TraverseParameters parameters;

	/// <summary>
	/// Run by OnAction. Its SaveOnKnownPtSetup event is relayed through this panel's event of the
	/// same name.
	/// </summary>
	private SetupInstrumentPositionTask setupTask;

	public override NLSmartString TaskName
	{
		get
		{
			return SCS900Strings.Workflow_TraverseMeasurement;
		}
	}

	/// <summary>
	/// Raised only from ForwardSaveOnKnownPtSetup, and the handler's bool goes back to setupTask.
	/// </summary>
	public event OnSaveOnKnownPtSetupDelegate SaveOnKnownPtSetup;

	public override WorkflowPanelTask.StatusItemVisible GetStatusItemVisibility()
	{
		return WorkflowPanelTask.StatusItemVisible.hideAll;
	}

	public TraverseMeasurementTask(IWorkflowArgs args)
		: base(args)
	{
	}

	/// <summary>
	/// The table must exist before the grid binds to it. The grid's column keys must equal the
	/// table's column names, so the two column lists change together.
	/// </summary>
	protected override bool OnCreatePanel(IGCExpandablePanel panel, IGCUIFactory UIFactory)
	{
		SetBusy(true);
		CreateResultsTable();
		HighlightBrush = new SolidBrush(Color.Gold);
		base.ShowCancelButton(false);
		setCollection = GetData("tW8H10[WfUid]") as TraverseSetCollection;
		StatusText = UIFactory.CreateStaticTextControl();
		StatusText.IsMultiLine = true;
		panel.AddControl(StatusText);
		ResultsGrid = UIFactory.CreateDataGrid();
		ResultsGrid.SetSelectedRowOnGridMouseDown = false;
		// These keys match the column names added in CreateResultsTable.
		ResultsGrid.AddTextColumn(SCS900Strings.Col_PointName, "uUouk");
		ResultsGrid.AddTextColumn(SCS900Strings.Lbl_Status, "dBzS7");
		StatusColumn = ResultsGrid.AddTextColumn(SCS900Strings.Col_Round, "nWqMu");
		// This uses the same FaceOrder test as CreateResultsTable, so grid and table get the three
		// delta columns together or not at all.
		if (WorkflowArgs.TraverseMeasurementSettingsArgs.FaceOrder.IntValue != 0)
		{
			ResultsGrid.AddTextColumn(SCS900Strings.Col_DeltaHA, "lP7Q3");
			ResultsGrid.AddTextColumn(SCS900Strings.Col_DeltaVA, "yPNXE");
			ResultsGrid.AddTextColumn(SCS900Strings.Col_DeltaSD, "DLGeM");
		}
		ResultsGrid.DataSource = ResultsTable;
		panel.AddControl(ResultsGrid);
		ButtonGroup = UIFactory.CreateButtonGroupControl();
		ButtonGroup.AddButton(SCS900Strings.Btn_AddRound, new EventHandler(OnAddRoundClicked));
		panel.AddControl(ButtonGroup);
		// Elements are added in this order: first range point, second range point, station point.
		// The workflow receives them in that order.
		SetupPointTable setupTable = new SetupPointTable(StringDecoder.Decode("", 59944));
		ResultsTable.Clear();
		// The fourth argument is passed as missing; the two standard-deviation tolerances come
		// from settings.
		parameters = new TraverseParameters((FaceOrder)WorkflowArgs.TraverseMeasurementSettingsArgs.FaceOrder.IntValue, (ReadingKind)WorkflowArgs.TraverseMeasurementSettingsArgs.RoundOrder.IntValue, WorkflowArgs.TraverseMeasurementSettingsArgs.NumberOfRounds.IntValue, NLConstants.NL_MISSING_DOUBLE, WorkflowArgs.TraverseMeasurementSettingsArgs.StdDevDistanceTol.DoubleValue, WorkflowArgs.TraverseMeasurementSettingsArgs.StdDevAngleTol.DoubleValue);
		RangePair range = GetData(StringDecoder.Decode("", 63398)) as RangePair;
		ITSSetupPoint stationPoint = GetData(StringDecoder.Decode("", 58372)) as ITSSetupPoint;
		setupTable.AddElement(range.First);
		setupTable.AddElement(range.Second);
		setupTable.AddElement(stationPoint);
		workflow = new ShotPrismWorkflow(setupTable.Elements, base.SafeInvoker, GetData("oWMT10[TaskLogger]") as IGCTaskLogger, parameters);
		Runner = workflow;
		setupTask = new SetupInstrumentPositionTask(base.Args, workflow, this);
		setupTask.SaveOnKnownPtSetup += ForwardSaveOnKnownPtSetup;
		DetailedSetupPoint firstPoint = range.First;
		// With MeasureOrder 0 a row gets three values: name, status and round text. Otherwise the
		// three delta cells are filled with missing placeholders. The round text is a fixed prefix
		// followed by MaxRounds, so with MaxRounds 3 the cell ends in "3".
		if (workflow.MeasureOrder == 0)
		{
			ResultsTable.Rows.Add(firstPoint.PointName, SCS900Strings.Lbl_Waiting, NLSmartString.FromFixedText(StringDecoder.Decode("", 61522) + workflow.MaxRounds));
		}
		else
		{
			ResultsTable.Rows.Add(firstPoint.PointName, SCS900Strings.Lbl_Waiting, NLSmartString.FromFixedText(StringDecoder.Decode("", 61522) + workflow.MaxRounds), NLConstants.NL_MISSING_SMARTSTRING, NLConstants.NL_MISSING_SMARTSTRING, NLConstants.NL_MISSING_SMARTSTRING);
		}
		DetailedSetupPoint secondPoint = range.Second;
		if (workflow.MeasureOrder == 0)
		{
			ResultsTable.Rows.Add(secondPoint.PointName, SCS900Strings.Lbl_Waiting, NLSmartString.FromFixedText(StringDecoder.Decode("", 61522) + workflow.MaxRounds));
		}
		else
		{
			ResultsTable.Rows.Add(secondPoint.PointName, SCS900Strings.Lbl_Waiting, NLSmartString.FromFixedText(StringDecoder.Decode("", 61522) + workflow.MaxRounds), NLConstants.NL_MISSING_SMARTSTRING, NLConstants.NL_MISSING_SMARTSTRING, NLConstants.NL_MISSING_SMARTSTRING);
		}
		// Publishes the workflow so other tasks in the same workflow can reach it through the data
		// store.
		base.SetData(",5Zv31", workflow);
		DetailedKnownPoint knownPoint;
		// Station info is set only for known points. Each location prefers the detail record
		// (KnownDetail or Details) and falls back to the point's own Location. The vertical height
		// also becomes the instrument height.
		if ((knownPoint = stationPoint as DetailedKnownPoint) != null)
		{
			NLLocation knownLocation = ((knownPoint.KnownDetail == null) ? knownPoint.Location : knownPoint.KnownDetail.Location);
			NLLocation firstLocation = ((firstPoint.Details == null) ? firstPoint.Location : firstPoint.Details.Location);
			workflow.SetStationInfo(knownLocation, firstLocation, knownPoint.PointName, firstPoint.PointName, ((SlopeSetupPoint)knownPoint).VerticalHeight);
			InstrumentsInterface.TheInstruments.InstrumentHeight = ((SlopeSetupPoint)knownPoint).VerticalHeight;
		}
		// Modes are configured and the setup initialized before the workflow starts in the Running
		// state. Lock events are subscribed only after that.
		ConfigureInstrumentModes();
		workflow.InitializeSetup();
		workflow.StartWorkflow(this, PanelState.Running);
		SubscribeLockEvents();
		return true;
	}

	/// <summary>
	/// Builds three fixed columns, and three more delta columns when FaceOrder is nonzero. The
	/// first column's type is resolved from a type name at run time.
	/// </summary>
	protected override void CreateResultsTable()
	{
		ResultsTable = new DataTable(StringDecoder.Decode("", 62333));
		ResultsTable.Columns.Add("uUouk", Type.GetType(StringDecoder.Decode("", 59696)));
		ResultsTable.Columns.Add("dBzS7", typeof(NLSmartString));
		ResultsTable.Columns.Add("nWqMu", typeof(NLSmartString));
		if (WorkflowArgs.TraverseMeasurementSettingsArgs.FaceOrder.IntValue != 0)
		{
			ResultsTable.Columns.Add("lP7Q3", typeof(NLSmartString));
			ResultsTable.Columns.Add("yPNXE", typeof(NLSmartString));
			ResultsTable.Columns.Add("DLGeM", typeof(NLSmartString));
		}
	}

	private bool ForwardSaveOnKnownPtSetup(List<ResectionShot> shots, WorkflowPanelTask task)
	{
		return SaveOnKnownPtSetup(shots, task);
	}

	private void OnAddRoundClicked(object sender, EventArgs args)
	{
		StartMeasurementRound();
	}

	/// <summary>
	/// Pause, RoundFailed and any unlisted type all give an empty string. InitResume and RoundRedo
	/// share the round-starting text, and the two measure prompts include the point's name.
	/// </summary>
	protected override NLSmartString GetMessageText(MeasurementMessageTypes messageType, SetupPoint point)
	{
		NLSmartString fixedText = NLSmartString.Empty;
		switch (messageType)
		{
		default:
			fixedText = NLSmartString.Empty;
			break;
		case MeasurementMessageTypes.InitResume:
			fixedText = SCS900Strings.Lbl_RoundStarting;
			break;
		case MeasurementMessageTypes.Measure:
			fixedText = SCS900Strings.Lbl_MeasurePointWhenReadyFormat(NLSmartString.FromFixedText(point.PointName));
			break;
		case MeasurementMessageTypes.AimMeasure:
			fixedText = SCS900Strings.Lbl_AimPointAndMeasureTravFormat(NLSmartString.FromFixedText(point.PointName));
			break;
		case MeasurementMessageTypes.Obstruction:
			fixedText = SCS900Strings.Err_TargetNotLockedTxt;
			break;
		case MeasurementMessageTypes.StartRestart:
			fixedText = SCS900Strings.Lbl_PressResumeToRestartTrav;
			break;
		case MeasurementMessageTypes.ShotFailed:
			fixedText = SCS900Strings.Err_UnableToMeasure;
			break;
		case MeasurementMessageTypes.TSError:
			fixedText = SCS900Strings.Err_UnknownError;
			break;
		case MeasurementMessageTypes.RoundRedo:
			fixedText = SCS900Strings.Lbl_RoundStarting;
			break;
		case MeasurementMessageTypes.Finished:
			fixedText = SCS900Strings.Lbl_TraverseMeasurementFinished;
			break;
		case MeasurementMessageTypes.Pause:
			break;
		case MeasurementMessageTypes.RoundFailed:
			break;
		}
		return fixedText;
	}

	/// <summary>
	/// Returns false without running the setup task when the base action refuses.
	/// </summary>
	protected override bool OnAction()
	{
		if (!base.OnAction())
		{
			return false;
		}
		// When no TraversePointSet is stored, the setup task runs with no record index set.
		if (!(GetData("lWlCt") is TraversePointSet))
		{
			return setupTask.Execute();
		}
		// The index is read before DeactivateSetup and set only while Execute runs. It is then
		// reset, so an index of 2 is visible to that one run and not afterwards.
		int setupIndex = (GetData("lWlCt") as TraversePointSet).TraverseSetupIndex;
		(GetData("lWlCt") as TraversePointSet).DeactivateSetup();
		base.SetIntParamValue(WorkflowArgs.TsSetupArgs.TraverseStationSetupRecordIndex, setupIndex);
		bool result = setupTask.Execute();
		base.ResetParamValue(WorkflowArgs.TsSetupArgs.TraverseStationSetupRecordIndex);
		return result;
	}
}
