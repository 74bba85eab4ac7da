/*
 * Measures a foresight point on the shared instrument from a panel whose point type is fixed to
 * foresight; the user picks DR, DR with target offset, or standard measuring. RefreshPanelLayout
 * reconfigures the instrument through one reused DRMeasureCommand only when the combo disagrees
 * with the instrument's DR state. After switching into DR, it leaves the command set to turn the
 * laser off, and OnDestroyPanel replays that if the panel closes in DR mode. OnAction sets prism
 * type and instrument mode, runs a single-measurement workflow and restores the earlier prism
 * type. It keeps the resulting shot data, which CreatePointRecord attaches to the new SetupPoint.
 */
using Brimeto.SCS900.UI;
using Brimeto.SCS900.Framework.Position;
using Brimeto.SCS900.Framework;
using Brimeto.SCS900.Framework.Workflow;
using Brimeto.SCS900.Framework.WorkflowArgs;
using Brimeto.Notelib;
using Brimeto.SCS900.Resources;
using Brimeto.SCS900.Driver.Instrument;
using Brimeto.SCS900.Driver.Instrument.Translations;

internal class ForesightTask : AddPointTask
{
  /// <summary>
  /// Reset to an empty TSShotData before each measurement and replaced by the workflow's result
  /// only when the workflow succeeds.
  /// </summary>
  private TSShotData m_ShotData;
  /// <summary>
  /// One instance serves both to switch into the selected mode and, after a DR switch, to switch
  /// back when the panel is destroyed.
  /// </summary>
  private DRMeasureCommand m_setMeasureModeCommand;

  public override NLSmartString TaskName => SCS900Strings.Task_Measure_Point;

  public override bool CreatesPoint => false;

  public override WorkflowPanelTask.StatusItemVisible GetStatusItemVisibility() => WorkflowPanelTask.StatusItemVisible.None;

  public ForesightTask(IWorkflowArgs args) : base(args)
  {
    this.m_setMeasureModeCommand = new DRMeasureCommand(this);
  }

  protected override void LayoutPanelControls(IGCExpandablePanel panel)
  {
    this.SetActionButtonText(SCS900Strings.Btn_Measure);
    // The type combo is locked to foresight, so this task records no other point type.
    this.PointTypeCombo.SelectedIndex = this.ForesightIndex;
    this.PointTypeCombo.Enabled = false;
    panel.AddControl(this.PointTypeCombo);
    panel.AddControl(this.PointNameField);
    panel.AddControl(this.PointCodeField);
    panel.AddControl(this.MeasurementInfoText);
    panel.AddControl(this.MeasurementCompound);
    panel.AddControl(this.AngleOnlyCheckGroup);
    panel.AddControl(this.MeasureModeCombo);
  }

  /// <summary>
  /// A leveled-setup workflow runs when a station setup is already valid, otherwise a full station
  /// setup with SaveSettingsOnly cleared; the result is whether that workflow ran.
  /// </summary>
  private bool SetupEDMMaster()
  {
    if (InstrumentsInterface.TheInstruments.StationSetupValid)
    {
      IWorkflow leveledWorkflow = WorkflowManager.Instance.CreateWorkflow(WORKFLOW_TYPE.LeveledSetupWorkflow);
      return this.ExecuteWorkflow(leveledWorkflow);
    }
    IWorkflow workflow = WorkflowManager.Instance.CreateWorkflow(WORKFLOW_TYPE.StationSetupWorkflow);
    workflow.Args.SetData(SearchTargetArgs.SaveSettingsOnly, false);
    return this.ExecuteWorkflow(workflow);
  }

  protected override SetupPoint CreatePointRecord(bool option, string pointName, string pointCode) => new SetupPoint(option, pointName, pointCode, this.m_ShotData);

  protected override void RefreshPanelLayout()
  {
    // No instrument call is needed when the combo already matches the instrument: DR selected and
    // in DR mode, or standing selected and not in DR mode.
    if (this.MeasureModeCombo.SelectedIndex == this.DrIndex && InstrumentsInterface.TheInstruments.IsInDRMode)
    {
      this.RefreshPanelDisplay();
      return;
    }
    if (this.MeasureModeCombo.SelectedIndex == this.StandingIndex && !InstrumentsInterface.TheInstruments.IsInDRMode)
    {
      this.RefreshPanelDisplay();
      return;
    }
    bool laserOn;
    InstrumentsInterface.PrismModes prismMode;
    int targetId;
    // For example, DR gives laser on, IM_PRISM and target 0; any other mode uses the selected
    // prism's mode and target when PrismInfo is set, else IM_PRISM and 0.
    if (this.MeasureModeCombo.SelectedIndex == this.DrIndex)
    {
      laserOn = true;
      prismMode = InstrumentsInterface.PrismModes.IM_PRISM;
      targetId = 0;
    }
    else if (this.PrismInfo != null)
    {
      laserOn = false;
      prismMode = this.PrismMode;
      targetId = this.TargetId;
    }
    else
    {
      laserOn = false;
      prismMode = InstrumentsInterface.PrismModes.IM_PRISM;
      targetId = 0;
    }
    this.m_setMeasureModeCommand.Configure(laserOn, prismMode, targetId);
    // Blocks until the instrument has switched, so the display refresh below shows the new state.
    this.RunCommandUntilFinish(this.m_setMeasureModeCommand);
    this.RefreshPanelDisplay();
    // Prepares the switch back (laser off, prism settings) that OnDestroyPanel runs if the panel
    // closes while DR is still selected.
    if (laserOn)
      this.m_setMeasureModeCommand.Configure(false, this.PrismInfo != null ? this.PrismMode : InstrumentsInterface.PrismModes.IM_PRISM, this.PrismInfo != null ? this.TargetId : 0);
  }

  protected override bool OnAction()
  {
    IWorkflow workflow = null;
    bool angleOnly = this.AngleOnlyCheckGroup.IsChecked(this.AngleOnlyIndex);
    // Saved so it can be restored after the measurement workflow, whether or not that workflow
    // succeeds.
    PrismTypes currentPrism = InstrumentsInterface.TheInstruments.GetCurrentPrismType();
    if (this.MeasureModeCombo.SelectedIndex == this.DrIndex)
    {
      InstrumentsInterface.TheInstruments.SetCurrentPrismType(PrismTypes.PRISM_TIP);
      InstrumentsInterface.TheInstruments.SetInstrumentMode(MEASUREMODE.DR);
    }
    else if (this.MeasureModeCombo.SelectedIndex == this.DrTargetIndex)
    {
      InstrumentsInterface.TheInstruments.SetCurrentPrismType(PrismTypes.PRISM_TIP);
      InstrumentsInterface.TheInstruments.SetInstrumentMode(MEASUREMODE.DistOffset, TsSetupArgs.LastDrOffset.DoubleValue);
    }
    else
    {
      // Only distance measurements with autolock on but no lock reach this check. A dual EDM echo
      // aborts at once. Otherwise the user must press OK and the setup workflow must succeed
      // before measuring goes on.
      if (!angleOnly && InstrumentsInterface.TheInstruments.IsAutolockOn() && !InstrumentsInterface.TheInstruments.IsLockedOnTarget())
      {
        if (InstrumentsInterface.TheInstruments.GetDualEdmEchoDetectedFlag())
        {
          this.ShowInfoMessage(SCS900Strings.Err_UnableToMeasureDualEdmDetected);
          return false;
        }
        if (this.ShowMessageBox(Brimeto.SCS900.Resources.SCS900Strings.Title_Info, SCS900Strings.Err_TargetNotLockedFormat(SCS900Strings.Btn_OK), MessageBoxType.OK_Cancel) != MessageBoxResultType.OK || !this.SetupEDMMaster())
          return false;
      }
      // Without a selected prism, PRISM_THOMMEN is used.
      InstrumentsInterface.TheInstruments.SetCurrentPrismType(this.PrismInfo == null ? PrismTypes.PRISM_THOMMEN : this.PrismInfo.ePrismType);
      InstrumentsInterface.TheInstruments.SetInstrumentMode(MEASUREMODE.Standard);
    }
    if (this.MeasureModeCombo.SelectedIndex == this.DrIndex)
      this.ApplyDrSettings();
    this.m_ShotData = new TSShotData();
    workflow = WorkflowManager.Instance.CreateWorkflow(WORKFLOW_TYPE.SingleMeasurementWorkflow);
    // The angle-only flag is passed under the append-settings key.
    workflow.Args.SetData(TranslationStrings.Key_AppendSettings, angleOnly);
    workflow.Args.SetData(TranslationStrings.Key_RawDataOnly, false);
    bool executed = this.ExecuteWorkflow(workflow);
    // Restored before the result is checked, so a failed or cancelled measurement also leaves the
    // prism type unchanged.
    InstrumentsInterface.TheInstruments.SetCurrentPrismType(currentPrism);
    if (this.MeasureModeCombo.SelectedIndex == this.DrIndex)
      this.ApplyDrSettingsFromFields();
    if (!executed)
      return false;
    this.m_ShotData = (TSShotData) workflow.Args.GetData(TranslationStrings.Key_TSShotData);
    // ComputeHdVd updates the shot data in place through the ref argument before the base action
    // runs.
    InstrumentsInterface.TheInstruments.ComputeHdVd(ref this.m_ShotData);
    return base.OnAction();
  }

  protected override void OnDestroyPanel()
  {
    // Replays whatever the command last held; after a DR switch in RefreshPanelLayout that is
    // laser off with the prism settings.
    if (this.MeasureModeCombo.SelectedIndex != this.DrIndex)
      return;
    this.RunCommandUntilFinish(this.m_setMeasureModeCommand);
  }
}
