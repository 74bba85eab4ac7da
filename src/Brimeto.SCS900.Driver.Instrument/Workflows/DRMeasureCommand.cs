using Brimeto.SCS900.Framework.Workflow;
using Brimeto.SCS900.Resources;
using Brimeto.SCS900.Driver.Instrument;
using Brimeto.Notelib;

internal class DRMeasureCommand : AsynchronousCommand
{
  private bool m_bLaserOnByDefault;
  private InstrumentsInterface.PrismModes m_prismModes;
  private int m_rowColumnState;

  public override bool HideCancelButton => true;

  public override bool IsCancelEnabled => false;

  protected override NLSmartString InitMsg => SCS900Strings.Lbl_ConfiguringInstrument;

  public DRMeasureCommand(WorkflowPanelTask parent) : base(parent) => this.Configure(false, InstrumentsInterface.PrismModes.IM_PRISM, 0);

  public void Configure(
    bool laserOnByDefault,
    InstrumentsInterface.PrismModes prismModes,
    int rowColumnState)
  {
    this.m_bLaserOnByDefault = laserOnByDefault;
    this.m_prismModes = prismModes;
    this.m_rowColumnState = rowColumnState;
  }

  protected override bool OnStart() => true;

  protected override bool OnExecute()
  {
    InstrumentsInterface.TheInstruments.SetMeasureMode(this.m_bLaserOnByDefault, this.m_prismModes, this.m_rowColumnState);
    InstrumentsInterface.TheInstruments.SetLaserPointerState(this.m_bLaserOnByDefault);
    return true;
  }

  protected override bool OnFinish() => true;

  protected override bool OnCancel() => true;
}
