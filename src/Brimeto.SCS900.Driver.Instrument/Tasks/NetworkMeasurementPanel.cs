/*
 * Runs a network measurement session on screen. When the panel is created it reads the session
 * settings, builds a StationMeasurer over the setup points and adds one grid row per non-station
 * point. It then starts the measurer's workflow with this panel as its view. The measurer reports
 * back through the IMeasurementView members (step changes, per-point results, messages, commands),
 * possibly from another thread, and each of those marshals onto the UI thread before touching
 * controls. User buttons answer the measurer by setting the reset events it hands over in
 * WaitForSignals, and the Action button's meaning follows the last step shown.
 */
using System;
using System.Data;
using System.Drawing;
using System.Runtime.CompilerServices;
using Brimeto.Notelib;
using Brimeto.SCS900.Driver.Instrument;
using static Brimeto.SCS900.Driver.Instrument.InstrumentConnection;
using Brimeto.SCS900.Driver.Instrument.Workflows;
using Brimeto.SCS900.Framework.Converter;
using Brimeto.SCS900.Framework.Data;
using Brimeto.SCS900.Framework.Position;
using Brimeto.SCS900.Framework.Sounds;
using Brimeto.SCS900.Framework.Utilities;
using Brimeto.SCS900.Framework.Workflow;
using Brimeto.SCS900.Resources;
using Brimeto.SCS900.UI;

/// <summary>
/// Each grid row holds the name, status, round text "done/max" and, when the face-order setting is
/// non-zero, three delta columns; later code addresses these cells by index 0 to 5.
/// </summary>
internal class NetworkMeasurementPanel : WorkflowPanelTask, IMeasurementView
{
	protected IGCStaticTextControl StatusText;
	protected IGCDataGrid ResultsGrid;
	protected IGCButtonGroupControl ButtonGroup;
	protected DataTable ResultsTable;
	protected StationMeasurer Runner;
	/// <summary>
	/// These three events stay null until WaitForSignals supplies them, so OnAction, OnBack and the
	/// RemeasureMessage step rely on the measurer having called it first.
	/// </summary>
	private NLManualResetEvent m_nextEvent;
	private NLManualResetEvent m_remeasureEvent;
	private NLManualResetEvent m_redoMeasurement;
	/// <summary>
	/// Last step passed to ShowStep; repeated steps with the same value are dropped.
	/// </summary>
	private PanelStep m_LastPhase;
	/// <summary>
	/// Chooses what OnAction does; this is the nested PanelState, a different type from the global
	/// PanelState held in m_Stage.
	/// </summary>
	private PanelState m_ActionButtonDisplay;
	/// <summary>
	/// Backing delegate for AutolockChanged; SubscribeLockEvents assigns it outright, which
	/// replaces any handlers added earlier through the event.
	/// </summary>
	private Action<bool> CheckDistanceAvailability;
	protected IGCDataGridColumn StatusColumn;
	protected Brush HighlightBrush;
	private System.Windows.Forms.Timer m_EditStateAnimationTimer;
	private TraverseParameters m_Parameters;
	private global::PanelState m_Stage;

	protected override bool ShouldShowKeyboard
	{
		get
		{
			return false;
		}
	}

	/// <summary>
	/// Lock-state listeners are kept in CheckDistanceAvailability; both accessors are synchronized
	/// on the instance.
	/// </summary>
	public event Action<bool> AutolockChanged
	{
		[MethodImpl(MethodImplOptions.Synchronized)]
		add
		{
			this.CheckDistanceAvailability += value;
		}
		[MethodImpl(MethodImplOptions.Synchronized)]
		remove
		{
			this.CheckDistanceAvailability -= value;
		}
	}

	public override NLSmartString TaskName
	{
		get
		{
			return SCS900Strings.Task_NetworkMeasurement;
		}
	}

	public override WorkflowPanelTask.StatusItemVisible GetStatusItemVisibility()
	{
		return WorkflowPanelTask.StatusItemVisible.MEASURE_MODE;
	}

	/// <summary>
	/// True until the first prism lock is reported, so a "target lost" sound is not played before a
	/// target was ever locked.
	/// </summary>
	bool m_FirstDistanceShot = true;

	public NetworkMeasurementPanel(IWorkflowArgs args) : base(args)
	{
		this.m_nextEvent = null;
		this.m_remeasureEvent = null;
		this.m_redoMeasurement = null;
		this.m_LastPhase = PanelStep.Start;
		this.m_ActionButtonDisplay = PanelState.Retry;
	}

	/// <summary>
	/// Order matters here: the table must exist before the grid binds to it, the runner must exist
	/// before rows are built from its MaxRounds and before it is published, and station info plus
	/// instrument modes are set before StartWorkflow begins measuring.
	/// </summary>
	protected override bool OnCreatePanel(IGCExpandablePanel panel, IGCUIFactory UIFactory)
	{
		// SetBusy(true) arms m_FirstDistanceShot so lock-loss sounds stay quiet until a first
		// lock.
		this.SetBusy(true);
		this.CreateResultsTable();
		this.HighlightBrush = new SolidBrush(Color.Gold);
		base.ShowCancelButton(false);

		this.StatusText = UIFactory.CreateStaticTextControl();
		this.StatusText.IsMultiLine = true;
		panel.AddControl(this.StatusText);

		this.ResultsGrid = UIFactory.CreateDataGrid();
		this.ResultsGrid.SetSelectedRowOnGridMouseDown = false;
		this.ResultsGrid.AddTextColumn(SCS900Strings.Col_PointName, SCS900Strings.Col_PointName.ToString());
		this.ResultsGrid.AddTextColumn(SCS900Strings.Lbl_Status, SCS900Strings.Col_Status.ToString());
		this.StatusColumn = this.ResultsGrid.AddTextColumn(SCS900Strings.Col_Round, SCS900Strings.Col_Round.ToString());
		// Same test as in CreateResultsTable, so the grid gets delta columns exactly when the
		// table has them.
		if (Brimeto.SCS900.Framework.WorkflowArgs.NetworkMeasurementSettingsArgs.FaceOrder.IntValue != 0)
		{
			this.ResultsGrid.AddTextColumn(SCS900Strings.Col_DeltaHA, SCS900Strings.Col_DeltaHA.ToString());
			this.ResultsGrid.AddTextColumn(SCS900Strings.Col_DeltaVA, SCS900Strings.Col_DeltaVA.ToString());
			this.ResultsGrid.AddTextColumn(SCS900Strings.Col_DeltaSD, SCS900Strings.Col_DeltaSD.ToString());
		}
		this.ResultsGrid.DataSource = this.ResultsTable;
		panel.AddControl(this.ResultsGrid);

		this.ButtonGroup = UIFactory.CreateButtonGroupControl();
		this.ButtonGroup.AddButton(SCS900Strings.Btn_Map, new EventHandler(this.MapButton_Click));
		this.ButtonGroup.AddButton(SCS900Strings.Btn_Log, new EventHandler(this.LogButton_Click));
		this.ButtonGroup.AddButton(SCS900Strings.Btn_AddRound, new EventHandler(this.AddRoundButton_Click));
		panel.AddControl(this.ButtonGroup);

		SetupPointTable setupPoints = base.GetData(AppConstants.TURF_NM_DATA_ARG) as SetupPointTable;
		this.ResultsTable.Clear();
		// The fourth argument is passed as the missing-value constant rather than a setting.
		this.m_Parameters = new TraverseParameters((FaceOrder)Brimeto.SCS900.Framework.WorkflowArgs.NetworkMeasurementSettingsArgs.FaceOrder.IntValue, (ReadingKind)Brimeto.SCS900.Framework.WorkflowArgs.NetworkMeasurementSettingsArgs.RoundOrder.IntValue, Brimeto.SCS900.Framework.WorkflowArgs.NetworkMeasurementSettingsArgs.NumberOfRounds.IntValue, NLConstants.NL_MISSING_DOUBLE, Brimeto.SCS900.Framework.WorkflowArgs.NetworkMeasurementSettingsArgs.StdDevDistanceTol.DoubleValue, Brimeto.SCS900.Framework.WorkflowArgs.NetworkMeasurementSettingsArgs.StdDevAngleTol.DoubleValue);
		this.Runner = new StationMeasurer(setupPoints.Elements, base.SafeInvoker, base.GetData(AppConstants.TASK_LOGGER_ARG) as IGCTaskLogger, this.m_Parameters);

		// Station entries are skipped, so table rows are not aligned with setup point indexes;
		// later lookups match rows by point name.
		for (int i = 0; i < setupPoints.DataTable.Rows.Count; i++)
		{
			ITSSetupPoint setupPoint = setupPoints.GetElementAt(i);
			if (setupPoint.PointType == TSSetupPointType.STATION)
			{
				continue;
			}
			// With a MaxRounds of 3 each row starts as "0/3"; the Face1 row has three cells, the
			// other layout adds three missing-value delta cells.
			if (this.Runner.MeasureOrder == FaceOrder.Face1)
			{
				object[] rowdata = new object[]
				{
					setupPoint.PointName,
					SCS900Strings.Lbl_Waiting,
					NLSmartString.FromFixedText("0/" + this.Runner.MaxRounds)
				};
				this.ResultsTable.Rows.Add(rowdata);
			}
			else
			{
				object[] rowdata = new object[]
				{
					setupPoint.PointName,
					SCS900Strings.Lbl_Waiting,
					NLSmartString.FromFixedText("0/" + this.Runner.MaxRounds),
					NLConstants.NL_MISSING_SMARTSTRING,
					NLConstants.NL_MISSING_SMARTSTRING,
					NLConstants.NL_MISSING_SMARTSTRING
				};
				this.ResultsTable.Rows.Add(rowdata);
			}
		}
		// Publishes the runner under a shared key so other workflows can read the same measurer.
		base.SetData(AppConstants.TURF_NM_MEASUREMENT_MANAGER_ARG, this.Runner);

		// Station and backsight are handed to the runner only when the instrument reports a valid
		// setup.
		if (InstrumentsInterface.TheInstruments.StationSetupValid)
		{
			NLLocation station;
			NLLocation backsight;
			string stationName;
			string backsightName;
			InstrumentsInterface.TheInstruments.GetCurrentStationAndBacksight(out station, out backsight, out stationName, out backsightName);
			this.Runner.SetStationInfo(station, backsight, stationName, backsightName, InstrumentsInterface.TheInstruments.InstrumentHeight);
		}
		// The boolean result is not checked here; setup continues even when the instrument is not
		// connected.
		this.ConfigureInstrumentModes();
		this.Runner.InitializeSetup();
		this.Runner.StartWorkflow(this, global::PanelState.Start);
		this.SubscribeLockEvents();
		return true;
	}

	/// <summary>
	/// Removing before adding keeps the handler from being attached twice if this is called again.
	/// </summary>
	protected void SubscribeLockEvents()
	{
		InstrumentsInterface.TheInstruments.NewPrismLockedState -= new NewOnOffEventHandler(this.OnPrismLockedStateChanged);
		InstrumentsInterface.TheInstruments.NewPrismLockedState += new NewOnOffEventHandler(this.OnPrismLockedStateChanged);
		this.CheckDistanceAvailability = new Action<bool>(this.NotifyAutolockState);
	}

	/// <summary>
	/// Unhooks the instrument event so the instrument no longer calls into a destroyed panel, then
	/// frees the highlight brush.
	/// </summary>
	protected override void OnDestroyPanel()
	{
		InstrumentsInterface.TheInstruments.NewPrismLockedState -= new NewOnOffEventHandler(this.OnPrismLockedStateChanged);
		this.HighlightBrush.Dispose();
	}

	/// <summary>
	/// Forwards the instrument's lock state to whatever CheckDistanceAvailability currently holds,
	/// normally NotifyAutolockState.
	/// </summary>
	protected void OnPrismLockedStateChanged(object sender, OnOffEventsArg e)
	{
		if (this.CheckDistanceAvailability != null)
		{
			this.CheckDistanceAvailability(e.On);
		}
	}

	/// <summary>
	/// Only sets the first-shot flag; true means lock-loss sounds are held back until a lock is
	/// seen.
	/// </summary>
	public void SetBusy(bool busy)
	{
		m_FirstDistanceShot = busy;
	}

	public global::PanelState Stage
	{
		get
		{
			return m_Stage;
		}
		set
		{
			m_Stage = value;
		}
	}

	global::PanelState IMeasurementView.CurrentState { get { return Stage; } set { Stage = value; } }

	/// <summary>
	/// A gained lock always plays the locked sound and clears the first-shot flag. A lost lock
	/// plays the lost sound only when autolock is on, the instrument confirms it is not locked, and
	/// a lock has been seen since the last SetBusy(true).
	/// </summary>
	protected void NotifyAutolockState(bool state)
	{
		if (state)
		{
			m_FirstDistanceShot = false;
			InstrumentsInterface.TheInstruments.Application.SoundManager.PlayAsyncSound(SoundType.NM_TARGET_LOCKED_SND);
		}
		else if (InstrumentsInterface.TheInstruments.IsAutolockOn())
		{
			if (!InstrumentsInterface.TheInstruments.IsLockedOnTarget())
			{
				if (m_FirstDistanceShot == false)
				{
					InstrumentsInterface.TheInstruments.Application.SoundManager.PlayAsyncSound(SoundType.NM_TARGET_LOST_SND);
				}
			}
		}
	}

	/// <summary>
	/// Column order here fixes the cell indexes used throughout; the three delta columns exist only
	/// for a non-zero face-order setting.
	/// </summary>
	protected virtual void CreateResultsTable()
	{
		this.ResultsTable = new DataTable(SCS900Strings.Col_Status.ToString());
		this.ResultsTable.Columns.Add(SCS900Strings.Col_PointName.ToString(), Type.GetType(ComponentModelConstants.SYSTEM_STRING));
		this.ResultsTable.Columns.Add(SCS900Strings.Col_Status.ToString(), typeof(NLSmartString));
		this.ResultsTable.Columns.Add(SCS900Strings.Col_Round.ToString(), typeof(NLSmartString));
		if (Brimeto.SCS900.Framework.WorkflowArgs.NetworkMeasurementSettingsArgs.FaceOrder.IntValue != 0)
		{
			this.ResultsTable.Columns.Add(SCS900Strings.Col_DeltaHA.ToString(), typeof(NLSmartString));
			this.ResultsTable.Columns.Add(SCS900Strings.Col_DeltaVA.ToString(), typeof(NLSmartString));
			this.ResultsTable.Columns.Add(SCS900Strings.Col_DeltaSD.ToString(), typeof(NLSmartString));
		}
	}

	/// <summary>
	/// The map workflow receives the same runner instance, so it shows live measurement state.
	/// </summary>
	private void ShowMap()
	{
		IWorkflow workflow = WorkflowManager.Instance.CreateWorkflow(WORKFLOW_TYPE.NETWORK_MEASUREMENT_MAP);
		workflow.Args.SetData(SCS900TaskStringKey.NWMStatus_NMCE, this.Runner);
		base.ExecuteWorkflow(workflow);
	}

	private void ShowLog()
	{
		IWorkflow workflow = WorkflowManager.Instance.CreateWorkflow(WORKFLOW_TYPE.TASK_LOG);
		base.ExecuteWorkflow(workflow);
	}

	/// <summary>
	/// AdvanceRound can change MaxRounds, so each row's round text keeps its count and gets the new
	/// maximum: with MaxRounds now 4, "2/3" becomes "2/4". Cells without a slash are left as they
	/// are.
	/// </summary>
	protected void StartMeasurementRound()
	{
		this.Runner.AdvanceRound();
		for (int r = 0; r < this.ResultsTable.Rows.Count; r++)
		{
			NLSmartString rounds = this.ResultsTable.Rows[r][2] as NLSmartString;
			if (rounds != null)
			{
				int slashIndex;
				string roundsText = rounds.ToString();
				if ((slashIndex = roundsText.IndexOf('/')) != -1)
				{
					this.ResultsTable.Rows[r][2] = NLSmartString.FromFixedText(roundsText.Substring(0, slashIndex + 1) + this.Runner.MaxRounds);
				}
			}
		}
		// Highlights the round column; the timer below restores it after about one second.
		this.StatusColumn.SetTempBackBrush(this.HighlightBrush);

		// Any earlier highlight timer is stopped and disposed so only one can fire.
		if (this.m_EditStateAnimationTimer != null)
		{
			this.m_EditStateAnimationTimer.Enabled = false;
			this.m_EditStateAnimationTimer.Dispose();
		}
		m_EditStateAnimationTimer = TimerManager.CreateTimer(TimerType.REPEAT);
		m_EditStateAnimationTimer.Interval = 1000;
		m_EditStateAnimationTimer.Tick += new EventHandler(this.EditState_TimerTick);
		this.m_EditStateAnimationTimer.Enabled = true;

		// Restarts the measurer only if it has stopped, for example after finishing the earlier
		// rounds.
		if (!this.Runner.IsMeasuring)
		{
			this.Runner.StartWorkflow(this, global::PanelState.Start);
		}
	}

	/// <summary>
	/// Although the timer is REPEAT, the first tick disposes it, so the highlight is removed once,
	/// one interval after it was set.
	/// </summary>
	private void EditState_TimerTick(object sender, EventArgs e)
	{
		this.m_EditStateAnimationTimer.Enabled = false;
		this.m_EditStateAnimationTimer.Dispose();
		this.m_EditStateAnimationTimer = null;
		this.StatusColumn.RestoreBackBrush();
		base.RefreshPanelDisplay();
	}

	public void AddSetupMessage(SetupPoint point, MeasureStage stage, NLSmartString message, Color color)
	{
		this.UpdatePointRow(point, stage, null, message, color);
	}

	public void AddSetupMessage(SetupPoint point, MeasureStage stage, Measurement measurement)
	{
		this.UpdatePointRow(point, stage, measurement, null, Color.Black);
	}

	/// <summary>
	/// Can be called from the measurer's thread; in that case the call is re-posted to the UI
	/// thread through SafeInvoker with the same five arguments and returns without touching
	/// controls.
	/// </summary>
	public void UpdatePointRow(SetupPoint point, MeasureStage stage, Measurement measurement, NLSmartString message, Color color)
	{
		if (base.SafeInvoker.InvokeRequired)
		{
			ISafeInvoker invoker = base.SafeInvoker;
			PointStatusHandler method = new PointStatusHandler(this.UpdatePointRow);
			object[] args = new object[5];
			args[0] = point;
			args[1] = stage;
			args[2] = measurement;
			args[3] = message;
			args[4] = color;
			invoker.Invoke(method, args);
			return;
		}

		bool heightChanged = false;
		// A null or empty message leaves the status text unchanged; a change in control height is
		// remembered so the panel layout is refreshed once at the end.
		if (message != null && !message.IsEmpty())
		{
			int height = this.StatusText.Height;
			this.StatusText.StaticText = message;
			this.StatusText.TextColor = color;
			this.StatusText.RefreshDisplay();
			if (height != this.StatusText.Height)
			{
				heightChanged = true;
			}
		}

		// Rows are matched by point name and only the first match is updated, because of the break
		// at the end of the loop.
		for (int row = 0; row < this.ResultsTable.Rows.Count; row++)
		{
			DataRow dataRow = this.ResultsTable.Rows[row];
			string name = (string)dataRow[0];
			if (!name.Equals(point.PointName))
			{
				continue;
			}

			this.ResultsGrid.StartEditingRow(row);
			switch (stage)
			{
			case MeasureStage.Face1Measured:
				this.ResultsTable.Rows[row][1] = SCS900Strings.Lbl_F1Measured;
				this.ResultsGrid.SetCellForeColor(row, 1, Color.Black);
				break;
			case MeasureStage.Measuring:
				this.ResultsTable.Rows[row][1] = SCS900Strings.Lbl_MeasuringStatus;
				this.ResultsGrid.SetCellForeColor(row, 1, Color.Blue);
				break;
			case MeasureStage.Pass:
				this.ResultsTable.Rows[row][1] = SCS900Strings.Lbl_PassStatus;
				this.ResultsGrid.SetCellForeColor(row, 1, Color.Lime);
				break;
			case MeasureStage.Fail:
				this.ResultsTable.Rows[row][1] = SCS900Strings.Lbl_FailStatus;
				this.ResultsGrid.SetCellForeColor(row, 1, Color.Red);
				break;
			case MeasureStage.Unmeasured:
				this.ResultsTable.Rows[row][1] = SCS900Strings.Lbl_Waiting;
				this.ResultsGrid.SetCellForeColor(row, 1, Color.Black);
				break;
			// Adjusted leaves the status cell and its colour as they were.
			case MeasureStage.Adjusted:
				break;
			}

			// The measurement's PointNumber is written as the completed-round count, e.g. 2 with
			// MaxRounds 3 gives "2/3".
			if (measurement != null)
			{
				this.ResultsTable.Rows[row][2] = NLSmartString.FromFixedText(measurement.PointNumber.ToString() + "/" + this.Runner.MaxRounds);
				// Delta cells are filled only for a non-Face1 order and a final Pass or Fail
				// result; Northing and Easting are formatted as angles and Elevation as a
				// distance.
				if (this.Runner.MeasureOrder != FaceOrder.Face1 && (stage == MeasureStage.Pass || stage == MeasureStage.Fail))
				{
					this.ResultsTable.Rows[row][3] = Formatters.Instance.GetDoubleFormatter(DoubleFormatTypes.ANGLE).ToString(measurement.Northing);
					this.ResultsTable.Rows[row][4] = Formatters.Instance.GetDoubleFormatter(DoubleFormatTypes.ANGLE).ToString(measurement.Easting);
					this.ResultsTable.Rows[row][5] = Formatters.Instance.GetDoubleFormatter(DoubleFormatTypes.LINEAR_DISTANCE).ToString(measurement.Elevation, false, false);
				}
			}
			this.ResultsGrid.EndEditingRow(row);
			break;
		}

		if (heightChanged)
		{
			base.RefreshPanelDisplay();
		}
	}

	public void ShowMessage(NLSmartString status)
	{
		this.ShowMessage(status, Color.Black);
	}

	/// <summary>
	/// Marshals through the active form rather than SafeInvoker, then relayouts the panel only if
	/// the wrapped text changed the control's height.
	/// </summary>
	public void ShowMessage(NLSmartString status, Color color)
	{
		if (((IGCUIControl)base.GetUIFactory().GetActiveForm()).InvokeRequired)
		{
			IGCForm activeForm = base.GetUIFactory().GetActiveForm();
			StatusTextHandler method = new StatusTextHandler(this.ShowMessage);
			object[] args = new object[2];
			args[0] = status;
			args[1] = color;
			((IGCUIControl)activeForm).Invoke(method, args);
			return;
		}
		int height = this.StatusText.Height;
		this.StatusText.StaticText = status;
		this.StatusText.TextColor = color;
		this.StatusText.RefreshDisplay();
		if (height != this.StatusText.Height)
		{
			base.RefreshPanelDisplay();
		}
	}

	public void ShowStep(SetupPoint point, PanelStep step)
	{
		this.ShowStep(point, step, null, Color.Black);
	}

	/// <summary>
	/// The repeat check runs before marshaling, so a repeated step is dropped even when it carries
	/// a new message. Because m_LastPhase starts as Start, a Start step is ignored until some other
	/// step has been shown.
	/// </summary>
	public void ShowStep(SetupPoint point, PanelStep step, NLSmartString addtionalInfo, Color color)
	{
		if (step == this.m_LastPhase)
		{
			return;
		}
		if (((IGCUIControl)base.GetUIFactory().GetActiveForm()).InvokeRequired)
		{
			IGCForm activeForm = base.GetUIFactory().GetActiveForm();
			MeasureStateHandler method = new MeasureStateHandler(this.ShowStep);
			object[] args = new object[4];
			args[0] = point;
			args[1] = step;
			args[2] = addtionalInfo;
			args[3] = color;
			((IGCUIControl)activeForm).Invoke(method, args);
			return;
		}

		this.m_LastPhase = step;
		// A caller-supplied message wins; otherwise each case fills in a default from
		// GetMessageText.
		NLSmartString message = NLSmartString.Empty;
		if (addtionalInfo != null && !addtionalInfo.IsEmpty())
		{
			message = addtionalInfo;
		}
		switch (this.m_LastPhase)
		{
		// Start and Restart put the Action button in Resume mode with Pause text, so pressing it
		// signals the pause event and cancels the current shot.
		case PanelStep.Start:
		case PanelStep.Restart:
			if (message.IsEmpty())
			{
				message = this.GetMessageText(MeasurementMessageTypes.InitResume, point);
			}
			this.ShowMessage(message, color);
			this.m_ActionButtonDisplay = PanelState.Resume;
			base.SetActionButtonText(SCS900Strings.Btn_Pause);
			base.ShowBackButton(false);
			base.ShowOkButton(true);
			break;
		// Measuring only hides OK and shows a message if one was given; it changes neither the
		// Action mode nor the Back button.
		case PanelStep.Measuring:
			if (point != null)
			{
				if (!message.IsEmpty())
				{
					this.ShowMessage(message, color);
				}
				base.ShowOkButton(false);
			}
			break;
		// Backsight points get the plain measure prompt; other points also ask the user to aim
		// first. Action then means Retry, which sets the remeasure event.
		case PanelStep.Remeasure:
			if (point != null)
			{
				if (message.IsEmpty())
				{
					if (this.Runner.IsBacksightPoint(point))
					{
						message = this.GetMessageText(MeasurementMessageTypes.Measure, point);
					}
					else
					{
						message = this.GetMessageText(MeasurementMessageTypes.AimMeasure, point);
					}
				}
				this.ShowMessage(message, color);
				this.m_ActionButtonDisplay = PanelState.Retry;
				base.SetActionButtonText(SCS900Strings.Btn_Measure);
				base.ShowBackButton(true);
				base.ShowOkButton(true);
			}
			break;
		case PanelStep.WaitForOperatorBlunderMeasure:
			if (point != null)
			{
				if (message.IsEmpty())
				{
					message = this.GetMessageText(MeasurementMessageTypes.Measure, point);
				}
				this.ShowMessage(message, color);
				this.m_ActionButtonDisplay = PanelState.Retry;
				base.SetActionButtonText(SCS900Strings.Btn_Measure);
				base.ShowBackButton(true);
				base.ShowOkButton(true);
			}
			break;
		// Obstruction and MeasureError leave the Action mode untouched and hide OK.
		case PanelStep.WaitForOperatorObstruction:
			if (point != null)
			{
				if (message.IsEmpty())
				{
					message = this.GetMessageText(MeasurementMessageTypes.Obstruction, point);
				}
				this.ShowMessage(message, color);
				base.ShowBackButton(true);
				base.ShowOkButton(false);
			}
			break;
		case PanelStep.Paused:
			if (point != null)
			{
				if (!message.IsEmpty())
				{
					this.ShowMessage(message, color);
				}
				this.m_ActionButtonDisplay = PanelState.Resume;
				base.SetActionButtonText(SCS900Strings.Btn_Pause);
				base.ShowBackButton(false);
				base.ShowOkButton(true);
			}
			break;
		case PanelStep.Stopping:
			if (message.IsEmpty())
			{
				message = SCS900Strings.Lbl_StoppingNetworkMeasurement;
			}
			this.ShowMessage(message, color);
			break;
		// Here the button reads Resume but acts in Retry mode, setting the remeasure event.
		case PanelStep.CheckForRemeasure:
			if (message.IsEmpty())
			{
				message = this.GetMessageText(MeasurementMessageTypes.StartRestart, point);
			}
			this.ShowMessage(message, color);
			this.m_ActionButtonDisplay = PanelState.Retry;
			base.SetActionButtonText(SCS900Strings.Btn_Resume);
			base.ShowBackButton(true);
			base.ShowOkButton(true);
			break;
		case PanelStep.MeasureFail:
			if (message.IsEmpty())
			{
				message = this.GetMessageText(MeasurementMessageTypes.ShotFailed, point);
			}
			this.ShowMessage(message, color);
			this.m_ActionButtonDisplay = PanelState.Retry;
			base.SetActionButtonText(SCS900Strings.Btn_Retry);
			base.ShowBackButton(true);
			base.ShowOkButton(true);
			break;
		case PanelStep.MeasureError:
			if (message.IsEmpty())
			{
				message = this.GetMessageText(MeasurementMessageTypes.TSError, point);
			}
			this.ShowMessage(message, color);
			base.ShowBackButton(true);
			base.ShowOkButton(false);
			break;
		// Blocks on a Yes/No box. Yes marks the round for repeat and winds every row's count back
		// by one: CurrentRound 3 with MaxRounds 4 gives "2/4". The remeasure event is set whatever
		// the answer, so the waiting measurer continues.
		case PanelStep.RemeasureMessage:
			if (base.ShowYesNoMessage(SCS900Strings.Lbl_RemeasureRound) == MessageBoxResultType.YES)
			{
				this.Runner.IsRepeatRequested = true;
				for (int r = 0; r < this.ResultsTable.Rows.Count; r++)
				{
					this.ResultsTable.Rows[r][2] = NLSmartString.FromFixedText((this.Runner.CurrentRound - 1).ToString() + "/" + this.Runner.MaxRounds);
				}
			}
			this.m_remeasureEvent.Set();
			break;
		case PanelStep.NextRound:
			if (message.IsEmpty())
			{
				message = this.GetMessageText(MeasurementMessageTypes.RoundRedo, point);
			}
			this.ShowMessage(message, color);
			break;
		// Finish mode makes OnAction return true instead of signalling the measurer.
		case PanelStep.Stop:
			if (message.IsEmpty())
			{
				message = this.GetMessageText(MeasurementMessageTypes.Finished, point);
			}
			this.ShowMessage(message, color);
			this.m_ActionButtonDisplay = PanelState.Finish;
			base.SetActionButtonText(SCS900Strings.Btn_Next);
			base.ShowBackButton(true);
			base.ShowOkButton(true);
			break;
		}
		base.RefreshPanelButtons();
	}

	/// <summary>
	/// Measure and AimMeasure read point.PointName, so they need a non-null point; Pause and
	/// RoundFailed yield an empty string.
	/// </summary>
	protected virtual NLSmartString GetMessageText(MeasurementMessageTypes type, SetupPoint point)
	{
		NLSmartString result = NLSmartString.Empty;
		switch (type)
		{
		case MeasurementMessageTypes.InitResume:
			result = SCS900Strings.Lbl_RoundStarting;
			break;
		case MeasurementMessageTypes.Measure:
			result = SCS900Strings.Lbl_MeasurePointWhenReadyFormat(NLSmartString.FromFixedText(point.PointName));
			break;
		case MeasurementMessageTypes.AimMeasure:
			result = SCS900Strings.Lbl_AimPointAndMeasureFormat(NLSmartString.FromFixedText(point.PointName));
			break;
		case MeasurementMessageTypes.Obstruction:
			result = SCS900Strings.Err_TargetNotLockedTxt;
			break;
		case MeasurementMessageTypes.StartRestart:
			result = SCS900Strings.Lbl_PressResumeToRestartNM;
			break;
		case MeasurementMessageTypes.ShotFailed:
			result = SCS900Strings.Err_UnableToMeasure;
			break;
		case MeasurementMessageTypes.TSError:
			result = SCS900Strings.Err_UnknownError;
			break;
		case MeasurementMessageTypes.RoundRedo:
			result = SCS900Strings.Lbl_RoundStarting;
			break;
		case MeasurementMessageTypes.Finished:
			result = SCS900Strings.Lbl_NetworkMeasurementFinished;
			break;
		case MeasurementMessageTypes.Pause:
		case MeasurementMessageTypes.RoundFailed:
			break;
		}
		return result;
	}

	/// <summary>
	/// Called by the measurer to hand over the events it waits on; the third one is stored as
	/// m_redoMeasurement and set by the Resume action.
	/// </summary>
	public void WaitForSignals(NLManualResetEvent nextEventSignal, NLManualResetEvent remeasureEventSignal, NLManualResetEvent pauseEventSignal)
	{
		this.m_nextEvent = nextEventSignal;
		this.m_remeasureEvent = remeasureEventSignal;
		this.m_redoMeasurement = pauseEventSignal;
	}

	/// <summary>
	/// Commands from the measurer are run on the UI thread, and the call returns only once
	/// RunCommandUntilFinish completes.
	/// </summary>
	public void ExecuteCommand(WorkflowCommand command)
	{
		if (((IGCUIControl)base.GetUIFactory().GetActiveForm()).InvokeRequired)
		{
			IGCForm activeForm = base.GetUIFactory().GetActiveForm();
			CommandHandler method = new CommandHandler(this.ExecuteCommand);
			object[] args = new object[1];
			args[0] = command;
			((IGCUIControl)activeForm).Invoke(method, args);
			return;
		}
		base.RunCommandUntilFinish(command);
	}

	/// <summary>
	/// Returns false without changing anything when not connected, or when the standard EDM mode
	/// cannot be set; only after that succeeds are the shot EDM mode and measure mode set.
	/// </summary>
	protected bool ConfigureInstrumentModes()
	{
		if (!InstrumentsInterface.TheInstruments.ConnectedToInstrument)
		{
			return false;
		}
		if (!InstrumentsInterface.TheInstruments.SetEdmMode(InstrumentsInterface.EdmModes.STANDARD, true, true))
		{
			return false;
		}
		InstrumentsInterface.TheInstruments.SetShotEdmMode(InstrumentsInterface.EdmModes.STANDARD);
		InstrumentsInterface.TheInstruments.SetInstrumentMode(MEASUREMODE.NONE);
		return true;
	}

	/// <summary>
	/// Declining the prompt keeps the panel. Otherwise, if an angle reading succeeds with a
	/// vertical angle above π radians, the operator-error workflow runs with a false return
	/// argument. The instrument state is then restored and the next event set so the measurer stops
	/// waiting.
	/// </summary>
	protected override bool OnBack()
	{
		if (base.ShowYesNoMessage(SCS900Strings.Lbl_DiscardCurrentMeasurements) == MessageBoxResultType.NO)
		{
			return false;
		}
		double horizontalAngle;
		double verticalAngle;
		if (InstrumentsInterface.TheInstruments.MeasureAngles(out horizontalAngle, out verticalAngle, true) && verticalAngle > Math.PI)
		{
			IWorkflow workflow = WorkflowManager.Instance.CreateWorkflow(WORKFLOW_TYPE.NETWORK_MEASUREMENT_OPERATOR_ERROR);
			workflow.Args.SetData(AppConstants.NM_OPERATOR_ERROR_RETURN_ARG_STRING, false);
			base.ExecuteWorkflow(workflow);
		}
		this.Runner.RestoreInstrumentState();
		this.m_nextEvent.Set();
		return true;
	}

	/// <summary>
	/// Maps the current button mode to a signal for the measurer: Retry sets the remeasure event,
	/// Resume sets the pause event and cancels the running shot. Only Finish returns true; the
	/// other modes keep the panel open.
	/// </summary>
	protected override bool OnAction()
	{
		switch (this.m_ActionButtonDisplay)
		{
		case PanelState.Retry:
			this.m_remeasureEvent.Set();
			break;
		case PanelState.Resume:
			this.m_redoMeasurement.Set();
			this.Runner.CancelShot();
			break;
		case PanelState.Finish:
			return true;
		}
		return false;
	}

	/// <summary>
	/// True only with more than one round, more than one point and a resection result present; a
	/// null runner gives false.
	/// </summary>
	public bool HasActiveRun()
	{
		if (this.Runner != null && this.Runner.MaxRounds > 1 && this.Runner.HasMultiplePoints())
		{
			return this.Runner.GetResectionResult() != null;
		}
		return false;
	}

	/// <summary>
	/// Applies only when no active run exists; then the answer comes from whether the runner has a
	/// station. A null runner gives false.
	/// </summary>
	public bool IsNotComplete()
	{
		if (!this.HasActiveRun() && this.Runner != null)
		{
			return !this.Runner.HasStation;
		}
		return false;
	}

	/// <summary>
	/// Mirror of IsNotComplete: with no active run and a runner present it returns HasStation,
	/// otherwise false.
	/// </summary>
	public bool IsComplete()
	{
		if (!this.HasActiveRun() && this.Runner != null)
		{
			return this.Runner.HasStation;
		}
		return false;
	}

	/// <summary>
	/// Single-face sessions may always continue; otherwise any row whose status cell equals the
	/// Fail label blocks continuing.
	/// </summary>
	public bool CanContinue()
	{
		if (this.Runner.MeasureOrder == FaceOrder.Face1)
		{
			return true;
		}
		for (int r = 0; r < this.ResultsTable.Rows.Count; r++)
		{
			NLSmartString status = this.ResultsTable.Rows[r][1] as NLSmartString;
			if (status != null && status.Equals(SCS900Strings.Lbl_FailStatus))
			{
				return false;
			}
		}
		return true;
	}

	/// <summary>
	/// The start check is the result of running the given workflow.
	/// </summary>
	bool IMeasurementView.CanStart(IWorkflow workflow)
	{
		return base.ExecuteWorkflow(workflow);
	}

	private void MapButton_Click(object sender, EventArgs e)
	{
		this.ShowMap();
	}

	private void LogButton_Click(object sender, EventArgs e)
	{
		this.ShowLog();
	}

	private void AddRoundButton_Click(object sender, EventArgs e)
	{
		this.StartMeasurementRound();
	}

	/// <summary>
	/// Values for m_ActionButtonDisplay; each selects one branch of OnAction.
	/// </summary>
	private enum PanelState
	{
		Resume = 0,
		Retry = 1,
		Finish = 2
	}

	/// <summary>
	/// These delegates match the signatures of the methods they wrap, so Invoke can re-post those
	/// calls with boxed arguments.
	/// </summary>
	private delegate void PointStatusHandler(SetupPoint point, MeasureStage stage, Measurement measurement, NLSmartString message, Color color);

	private delegate void StatusTextHandler(NLSmartString status, Color color);

	private delegate void MeasureStateHandler(SetupPoint point, PanelStep step, NLSmartString addtionalInfo, Color color);

	private delegate void CommandHandler(WorkflowCommand command);
}
