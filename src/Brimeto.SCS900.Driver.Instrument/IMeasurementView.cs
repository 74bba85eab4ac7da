using System.Drawing;
using Brimeto.Notelib;
using Brimeto.SCS900.Framework.Workflow;

#region IMeasurementView
/// <summary>
/// Display and flow surface used while setting up and measuring: messages per setup point and
/// stage, steps, busy flag and panel state.
/// </summary>
internal interface IMeasurementView
{
    /// <summary>
    /// To set a message which will be displayed to the user
    /// </summary>
    void AddSetupMessage(
        SetupPoint point, MeasureStage setupType, NLSmartString message, Color clrMessCol);

    /// <summary>
    /// To set a message with a preset message type which will be diplayed to the user
    /// </summary>
    void AddSetupMessage(
        SetupPoint point, MeasureStage setupType, Measurement messageType);

    void ShowMessage(NLSmartString message);

    void ShowMessage(NLSmartString message, Color messageColor);

    void ShowStep(SetupPoint point, PanelStep messageType);
    /// <summary>
    /// Same as the plain overload, but also shows a message in the given colour.
    /// </summary>
    void ShowStep(SetupPoint point, PanelStep messageType, NLSmartString message, Color colorMessage);

    bool CanContinue();

    bool CanStart(IWorkflow subWorkflow);

    void ExecuteCommand(WorkflowCommand command);

    void WaitForSignals(
        NLManualResetEvent waitHandle, NLManualResetEvent manResetHandle, NLManualResetEvent instrWaitHandle);

    void SetBusy(bool busy);

    PanelState CurrentState { get; set; }
}
#endregion
