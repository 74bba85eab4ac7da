/*
 * Asynchronous command that pushes a stored measure-mode setting to the shared instrument.
 * Configure records the laser flag, prism mode and target id, and OnExecute applies the mode first
 * and then sets the laser pointer from the same flag. The cancel button is hidden and disabled, so
 * a started command runs to completion.
 */
using Brimeto.SCS900.Framework.Workflow;
using Brimeto.SCS900.Resources;
using Brimeto.SCS900.Driver.Instrument;
using Brimeto.Notelib;

internal class DRMeasureCommand : AsynchronousCommand
{
  private bool m_bLaserOnByDefault;
  private InstrumentsInterface.PrismModes m_prismMode;
  private int m_targetId;

  public override bool HideCancelButton => true;

  public override bool IsCancelEnabled => false;

  protected override NLSmartString InitMsg => SCS900Strings.Lbl_ConfiguringInstrument;

  /// <summary>
  /// Until Configure is called again, the command holds laser off, IM_PRISM and target 0.
  /// </summary>
  public DRMeasureCommand(WorkflowPanelTask parent) : base(parent) => this.Configure(false, InstrumentsInterface.PrismModes.IM_PRISM, 0);

  public void Configure(
    bool laserOnByDefault,
    InstrumentsInterface.PrismModes prismMode,
    int targetId)
  {
    this.m_bLaserOnByDefault = laserOnByDefault;
    this.m_prismMode = prismMode;
    this.m_targetId = targetId;
  }

  protected override bool OnStart() => true;

  protected override bool OnExecute()
  {
    InstrumentsInterface.TheInstruments.SetMeasureMode(this.m_bLaserOnByDefault, this.m_prismMode, this.m_targetId);
    InstrumentsInterface.TheInstruments.SetLaserPointerState(this.m_bLaserOnByDefault);
    return true;
  }

  protected override bool OnFinish() => true;

  protected override bool OnCancel() => true;
}
