using System.Linq;
using Brimeto.Notelib;
using Brimeto.SCS900.Driver.Instrument;
using static Brimeto.SCS900.Driver.Instrument.InstrumentsInterface;
using Brimeto.SCS900.Framework.Utilities;
using Brimeto.SCS900.Framework.Workflow;
using Brimeto.SCS900.Framework.WorkflowArgs;
using Brimeto.SCS900.Resources;
using Brimeto.SCS900.UI;

/// <summary>
/// Lets the user pick how to reach the instrument (Bluetooth, Cable or Radio) and writes the choice
/// into ConnectInstrumentArgs.LastConnectionTypeParam once the panel validates; other steps then
/// read it back through the Is…Connection helpers.
/// </summary>
class ConnectionTypeTask : WorkflowPanelTask
{
    /// <summary>
    /// Filled by InitEntryItems during OnCreatePanel; TaskName looks up display text here whenever
    /// a stored connection type is valid, so it depends on the panel having been created first.
    /// </summary>
    private EntryItemList<TSConnectionTypes> _EntryItems;
    private IGCComboBoxControl _ConnectionTypeCombo;

    public override NLSmartString TaskName
    {
        get
        {
            // Once a type has been stored, the title shows the label with that type's display
            // text; before then it shows a "select connection type" prompt.
            if (ConnectInstrumentArgs.LastConnectionTypeParam.IsValid)
                return SCS900Strings.ValueLabelWithValueFormat(SCS900Strings.Lbl_ConnectionType,
                    _EntryItems.GetByKey(ConnectInstrumentArgs.LastConnectionType).ToSmartString());

            return SCS900Strings.Task_SelectXFormat(SCS900Strings.Lbl_ConnectionTypeLC);
        }
    }

    public ConnectionTypeTask(IWorkflowArgs args) : base(args)
    {
        SetActionButtonText(SCS900Strings.Btn_Select);
    }

    protected override bool OnCreatePanel(IGCExpandablePanel panel, IGCUIFactory UIFactory)
    {
        // Must run before the combo is filled, because the loop below and the single-item check
        // both read _EntryItems.
        InitEntryItems();
        _ConnectionTypeCombo = UIFactory.CreateComboBoxControl();
        _ConnectionTypeCombo.LabelText = SCS900Strings.Lbl_ConnectionType;
        _ConnectionTypeCombo.AutoPopupInTask = true;
        _ConnectionTypeCombo.WidthType = UIControlWidthType.NORMAL;
        panel.AddControl(_ConnectionTypeCombo);

        // Items go in list order, and the one matching a previously stored type becomes the
        // selection, so returning to this step keeps the earlier choice.
        foreach (var Item in _EntryItems)
        {
            _ConnectionTypeCombo.AddItem(Item);
            if (ConnectInstrumentArgs.LastConnectionTypeParam.IsValid
                && ConnectInstrumentArgs.LastConnectionType == Item.Key)
                _ConnectionTypeCombo.SelectedItem = Item;
        }

        // if there is only 1 connection type - disable the UI
        if (_ConnectionTypeCombo.Items.Count() == 1)  // if only 1
        {
            // Only the model matched in InitEntryItems gets a one-entry list, and that entry is
            // Radio. So Radio is stored right away and the combo is locked.
            _ConnectionTypeCombo.SelectedIndex = 0;
            SetIntParamValue(ConnectInstrumentArgs.LastConnectionTypeParam, (int)TSConnectionTypes.Radio);
            _ConnectionTypeCombo.Enabled = false;
        }

        // default to radio when no connection type was chosen before
        if (!ConnectInstrumentArgs.LastConnectionTypeParam.IsValid)
                if (_ConnectionTypeCombo.Items.Count() > 1)
                        _ConnectionTypeCombo.SelectedItem = _EntryItems.GetByKey(TSConnectionTypes.Radio);

        return true;
    }

    /// <summary>
    /// Sets the field and also returns it; OnCreatePanel uses only the field. The add order
    /// (Bluetooth, Cable, Radio) is the order the user sees in the combo.
    /// </summary>
    private EntryItemList<TSConnectionTypes> InitEntryItems()
    {
        _EntryItems = new EntryItemList<TSConnectionTypes>();
        // For this one model ID, Radio is the only offered type; every other model gets all three.
        if (ConnectInstrumentArgs.LastInstrumentModel.GuidValue == ConstInstApiConnection.HiltiPosModelId)
        {
            _EntryItems.Add(TSConnectionTypes.Radio, SCS900Strings.Item_Radio);
            return _EntryItems;
        }
        _EntryItems.Add(TSConnectionTypes.Bluetooth, SCS900Strings.Item_Bluetooth);
        _EntryItems.Add(TSConnectionTypes.Cable, SCS900Strings.Item_Cable);
        _EntryItems.Add(TSConnectionTypes.Radio, SCS900Strings.Item_Radio);
        return _EntryItems;
    }

    /// <summary>
    /// Looks up the full model record for the stored model ID and rejects a type that model does
    /// not support. All three cases give the same error text. Only after the type passes is it
    /// saved.
    /// </summary>
    protected override bool OnValidateData(out NLSmartString errorMsg)
    {
        errorMsg = null;

        // Check if selected item supports this connection type
        InstrumentModel FullModel = TheInstruments.GetModelInfo(ConnectInstrumentArgs.LastInstrumentModel.GuidValue);
        // Reads the key of the combo's current selection; the three checks below each compare
        // against it.
        var ConnectionType = ((EntryItem<TSConnectionTypes>)_ConnectionTypeCombo.SelectedItem).Key;
        if (ConnectionType == TSConnectionTypes.Bluetooth &&
            FullModel.SupportsBluetooth == false)
        {
            errorMsg = SCS900Strings.Err_NoSupportForSelectedConnectType;
            return false;
        }

        if (ConnectionType == TSConnectionTypes.Radio &&
            FullModel.SupportsRadio == false)
        {
            errorMsg = SCS900Strings.Err_NoSupportForSelectedConnectType;
            return false;
        }

        if (ConnectionType == TSConnectionTypes.Cable &&
            FullModel.SupportsCable == false)
        {
            errorMsg = SCS900Strings.Err_NoSupportForSelectedConnectType;
            return false;
        }

        // Writes only when nothing was stored or the value changed. For example, with Cable stored
        // and Radio selected, IntValue differs from (int)Radio, so Radio is written; re-validating
        // with Radio still selected writes nothing.
        if (!ConnectInstrumentArgs.LastConnectionTypeParam.IsValid || ConnectInstrumentArgs.LastConnectionTypeParam.IntValue != (int)(_ConnectionTypeCombo.SelectedItem as EntryItem<TSConnectionTypes>).Key)
            SetIntParamValue(ConnectInstrumentArgs.LastConnectionTypeParam, (int)(_ConnectionTypeCombo.SelectedItem as EntryItem<TSConnectionTypes>).Key);
        return true;
    }

    protected override bool OnAction()
    {
        return true;
    }

    /// <summary>
    /// These helpers read the stored argument, not the combo, so they reflect the last validated
    /// choice.
    /// </summary>
    public bool IsBluetoothConnection()
    {
        return ConnectInstrumentArgs.LastConnectionType == TSConnectionTypes.Bluetooth;
    }

    public bool IsRadioConnection()
    {
        return ConnectInstrumentArgs.LastConnectionType == TSConnectionTypes.Radio;
    }

    public bool IsCableConnection()
    {
        return ConnectInstrumentArgs.LastConnectionType == TSConnectionTypes.Cable;
    }
}

/// <summary>
/// A step with no panel content whose hooks all succeed at once; PostCommandOnly is set in the
/// constructor so the workflow treats it as a command-only step.
/// </summary>
class ConnectInstrumentTask : WorkflowPanelTask
{
    private NLManualResetEvent _ThreadWaitEvent;

    public override NLSmartString TaskName { get { return SCS900Strings.Task_ConnectTs; } }

    public ConnectInstrumentTask(IWorkflowArgs args) : base(args)
    {
        // Created in the unsignaled state.
        _ThreadWaitEvent = new NLManualResetEvent(false);
        PostCommandOnly = true;
    }

    protected override bool OnCreatePanel(IGCExpandablePanel panel, IGCUIFactory UIFactory)
    {
        // no panel to show for communication
        return true;
    }

    protected override bool OnValidateData(out NLSmartString errorMsg)
    {
        errorMsg = null;
        return true;
    }

    protected override bool OnAction()
    {
        return true;
    }
}

/// <summary>
/// Same shape as ConnectInstrumentTask: no panel, command-only, every hook returns success, same
/// title.
/// </summary>
class ConnectInstrumentEventTask : WorkflowPanelTask
{
    private NLManualResetEvent _ThreadWaitEvent;

    public override NLSmartString TaskName { get { return SCS900Strings.Task_ConnectTs; } }

    public ConnectInstrumentEventTask(IWorkflowArgs args) : base(args)
    {
        _ThreadWaitEvent = new NLManualResetEvent(false);
        PostCommandOnly = true;
    }

    protected override bool OnCreatePanel(IGCExpandablePanel panel, IGCUIFactory UIFactory)
    {
        // no panel to show for communication
        return true;
    }

    protected override bool OnValidateData(out NLSmartString errorMsg)
    {
        errorMsg = null;
        return true;
    }

    protected override bool OnAction()
    {
        return true;
    }
}

/// <summary>
/// Task that presents the user with the combo of Radio channels possible
/// </summary>
class RadioChannelTask : WorkflowPanelTask
{
    /// <summary>
    /// The title refers to the radio network, while the combo label refers to the radio channel.
    /// </summary>
    public override NLSmartString TaskName
    {
        get { return SCS900Strings.Task_SelectXFormat(SCS900Strings.Lbl_RadioNetworkLC); }
    }

    private IGCComboBoxControl _RadioChannelCtrl;

    public RadioChannelTask(IWorkflowArgs args) : base(args)
    {
    }

    /// <summary>
    /// Fills the combo with the channel numbers 1 to 30 as smart strings, then selects the stored
    /// LastRadioChannel value so an earlier choice is shown again.
    /// </summary>
    protected override bool OnCreatePanel(IGCExpandablePanel panel, IGCUIFactory UIFactory)
    {
        _RadioChannelCtrl = UIFactory.CreateComboBoxControl();
        _RadioChannelCtrl.LabelText = SCS900Strings.Lbl_RadioChannel;
        _RadioChannelCtrl.AutoPopupInTask = true;
        panel.AddControl(_RadioChannelCtrl);

        // fill available channels list - 1..30
        for (int i = 1; i <= 30; i++)
            _RadioChannelCtrl.AddItem(NLSmartString.From(i));


        // select the previously-set value
        _RadioChannelCtrl.SelectedItem = ConnectInstrumentArgs.LastRadioChannel.Value; 
        
        return true;
    }

    /// <summary>
    /// Stores the selected channel as its smart-string text and marks the channel as set.
    /// </summary>
    protected override bool OnValidateData(out NLSmartString errorMsg)
    {
        errorMsg = null;

        // store the selected channel
        SetParamValue(
            ConnectInstrumentArgs.LastRadioChannel,
            _RadioChannelCtrl.SelectedItem.ToSmartString());
        // The flag is written only while it is still false, so later validations leave it alone
        // once it is true.
        if (ConnectInstrumentArgs.LastRadioChannelSet.BoolValue == false)
            SetBoolParamValue(ConnectInstrumentArgs.LastRadioChannelSet, true);

        return true;
    }

    protected override bool OnAction()
    {
        return true;
    }

}
