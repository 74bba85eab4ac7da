/*
 * These three workflow panel tasks collect the settings for connecting an instrument: a network ID
 * chosen from a combo box, a Bluetooth device chosen from a scanned list, and a Bluetooth PIN
 * typed as text. Each task builds its controls in OnCreatePanel, fills them from the shared
 * ConnectInstrumentArgs parameters, and writes the user's choice back to those parameters in
 * OnValidateData. The Bluetooth device task registers an asynchronous, cancellable scan as its
 * pre-command and runs it again when the user picks the scan entry. That scan fills the task's
 * public device list, which the combo box mirrors behind a leading scan entry. OnAction does
 * nothing in any of the tasks.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Brimeto.Notelib;
using Brimeto.SCS900.Driver.Instrument;
using Brimeto.SCS900.Framework;
using Brimeto.SCS900.Framework.Workflow;
using Brimeto.SCS900.Resources;
using Brimeto.SCS900.UI;

internal class NetworkIdPanelTask : WorkflowPanelTask
{
    #region Private Members
    IGCComboBoxControl      _networkIDComboBox;
    #endregion
    public override NLSmartString TaskName
    {
        get { return SCS900Strings.Lbl_NetworkID; }
    }

    #region Construction

    public NetworkIdPanelTask(IWorkflowArgs args) : base(args)
    {
        SetActionButtonText(SCS900Strings.Btn_Connect);
    }

    protected override bool OnCreatePanel(IGCExpandablePanel panel, IGCUIFactory UIFactory)
    {
        _networkIDComboBox = UIFactory.CreateComboBoxControl();
        _networkIDComboBox.LabelText = SCS900Strings.Lbl_NetworkID;
        _networkIDComboBox.AutoPopupInTask = true;
        panel.AddControl(_networkIDComboBox);

        foreach (NLSmartString ssStr in EnumerateNetworkIds())
            _networkIDComboBox.AddItem(ssStr);
        // With more than one ID, the stored network ID is preselected. If it is not in the list,
        // SelectedIndex stays negative and the first ID (1) is used. A single ID (the Elteza POS
        // case) is forced and the control is disabled.
        if (_networkIDComboBox.Items.Count() > 1)
        {
            _networkIDComboBox.SelectedItem = WorkflowArgs.ConnectInstrumentArgs.LastNetworkID.Value;
            if (_networkIDComboBox.SelectedIndex < 0)
                _networkIDComboBox.SelectedIndex = 0;
        }
        else
        {
            _networkIDComboBox.SelectedIndex = 0;
            _networkIDComboBox.Enabled = false;
        }
        return true;
    }

    protected override bool OnValidateData(out NLSmartString errorMsg)      // Optional
    {
        errorMsg = null;

        // The stored ID is overwritten only once the flag is already set, so the first validation
        // only sets the flag and leaves LastNetworkID unchanged. With a single item, nothing is
        // written.
        if (WorkflowArgs.ConnectInstrumentArgs.LastNetworkIDSet.BoolValue)
        {
            // Setting LastNetworkID only if it was already set before (Look into LastNetworkIDSet)
            if (_networkIDComboBox.Items.Count() > 1)
                SetParamValue(WorkflowArgs.ConnectInstrumentArgs.LastNetworkID, _networkIDComboBox.SelectedItem.ToSmartString());
        }

        if (!WorkflowArgs.ConnectInstrumentArgs.LastNetworkIDSet.BoolValue)
            SetBoolParamValue(WorkflowArgs.ConnectInstrumentArgs.LastNetworkIDSet, true);

        return true;
    }

    public IEnumerable<NLSmartString> EnumerateNetworkIds()
    {
        // The Elteza POS model accepts only network ID 158, so the list holds just that one entry.
        if (WorkflowArgs.ConnectInstrumentArgs.LastInstrumentModel.GuidValue == ConstInstApiConnection.EltezaPosModelId)
        {
            yield return NLSmartString.From(158);
            yield break;
        }
        // The bound excludes 255, giving 254 entries, IDs 1 through 254.
        for (int networkID = 1; networkID < 255; ++networkID)
        {
            yield return NLSmartString.From(networkID);
        }
    }

    public bool IsNetworkIdOverridden()
    {
        // Elteza POS always counts as overridden. Otherwise the result is the flag's value, or
        // false when the flag holds no valid value.
        if (WorkflowArgs.ConnectInstrumentArgs.LastInstrumentModel.GuidValue == ConstInstApiConnection.EltezaPosModelId)
            return true;
        if (!WorkflowArgs.ConnectInstrumentArgs.LastNetworkIDSet.IsValid)
            return false;
        return WorkflowArgs.ConnectInstrumentArgs.LastNetworkIDSet.BoolValue;
    }

    #endregion
    #region Event Handlers
    protected override bool OnAction()
    {
        return true;
    }

    #endregion
}
/// <summary>
/// Get BT device
/// </summary>
internal class BluetoothDevicePanelTask : WorkflowPanelTask
{
    #region Private Members
    IGCComboBoxControl _deviceNameComboBox;
    #endregion

    /// <summary>
    /// OnValidateData assigns this only when a scan has produced devices. With the remembered-name
    /// fallback it keeps its previous value.
    /// </summary>
    public BluetoothDevice      SelectedDevice;

    public override NLSmartString TaskName
    {
        get { return GetDefaultSettingTaskName(SCS900Strings.Lbl_BluetoothDevice, WorkflowArgs.ConnectInstrumentArgs.LastBtDeviceName); }
    }

    /// <summary>
    /// The scan clears this list and then replaces it through an out parameter, so other holders of
    /// the old reference see it emptied, not refilled.
    /// </summary>
    public List<BluetoothDevice> devices            = new List<BluetoothDevice>();
    /// <summary>
    /// Only IsSearchAllowed and IsSearchBlocked read this flag.
    /// </summary>
    public bool                 SearchAllowed       = true;

    #region Construction

    public BluetoothDevicePanelTask(IWorkflowArgs args) : base(args)
    {
        SetPreCommand(new ScanBluetoothCommand(this), OnRefresh);
        EnableRefresh(true);
    }

    protected override bool OnCreatePanel(IGCExpandablePanel panel, IGCUIFactory UIFactory)
    {
        _deviceNameComboBox = UIFactory.CreateComboBoxControl();

        _deviceNameComboBox.WidthType       = UIControlWidthType.Wide;
        _deviceNameComboBox.LabelText       = SCS900Strings.Lbl_DeviceName;
        _deviceNameComboBox.AutoPopupInTask = true;
        _deviceNameComboBox.FavoriteEnabled = true;
        panel.AddControl(_deviceNameComboBox);

        ResetComboBoxItems();

        _deviceNameComboBox.OnSelectedItemChanged += DeviceNameComboBox_SelectedItemChanged;

        return true;
    }

    protected void RefreshDevices()
    {
        // This runs on every selection change but acts only when the scan entry is chosen. If the
        // scan fails or is cancelled, the selection returns to index 0 and the list is left as it
        // was.
        bool isDeviceScan = _deviceNameComboBox.SelectedItem.ToSmartString() == SCS900Strings.Item_ScanForDevice;
        if (isDeviceScan)
        {
            // Scan for devices
            var pcmd = new ScanBluetoothCommand(this);
            RunCommandUntilFinish(pcmd);
            if (pcmd.IsCancelled || !pcmd.IsSuccess)
            {
                _deviceNameComboBox.SelectedIndex = 0;
                return;
            }

            // After a successful scan the items are rebuilt and the selection goes back to the
            // scan entry, so the user must pick a device.
            ResetComboBoxItems();
            RefreshPanelDisplay();
        }
    }

    /// <summary>
    /// Index 0 always holds the scan entry, and indices 1 to n hold device names in the order of
    /// devices. OnValidateData relies on this alignment when it maps SelectedIndex - 1 into
    /// devices.
    /// </summary>
    private void ResetComboBoxItems()
    {
        _deviceNameComboBox.RemoveAll();
        _deviceNameComboBox.AddItem(SCS900Strings.Item_ScanForDevice, true, false);
        if (devices.Count > 0)
        {
            for (int i = 0; i < devices.Count; ++i)
                _deviceNameComboBox.AddItem(NLSmartString.FromFixedText(devices[i].Name));
            _deviceNameComboBox.SelectedIndex = 0;
        }
        // If previously connected device not found, add it to the list
        else if (WorkflowArgs.ConnectInstrumentArgs.LastBtDeviceName.IsValid)
        {
            // With no scan results, the remembered device name is shown at index 1 and selected,
            // even though no device object backs it.
            _deviceNameComboBox.AddItem(WorkflowArgs.ConnectInstrumentArgs.LastBtDeviceName.Value as NLSmartString);
            _deviceNameComboBox.SelectedItem = WorkflowArgs.ConnectInstrumentArgs.LastBtDeviceName.Value as NLSmartString;
            _deviceNameComboBox.SelectedIndex = 1;
        }
        else
            _deviceNameComboBox.SelectedIndex = 0;
    }

    private void OnRefresh()
    {
        ResetComboBoxItems();
    }
    protected override bool OnValidateData(out NLSmartString errorMsg)      // Optional
    {
        errorMsg = null;

        // Picking the scan entry blocks validation and reopens the list for a real choice.
        bool scanfordevice  = _deviceNameComboBox.SelectedItem.ToSmartString() == SCS900Strings.Item_ScanForDevice;
        if (scanfordevice)
        {
            _deviceNameComboBox.OpenComboBox();
            return false;
        }

        SetParamValue(WorkflowArgs.ConnectInstrumentArgs.LastBtDeviceName, _deviceNameComboBox.SelectedItem.ToSmartString());
        if (WorkflowArgs.ConnectInstrumentArgs.LastBtDeviceNameSet.BoolValue == false)
            SetBoolParamValue(WorkflowArgs.ConnectInstrumentArgs.LastBtDeviceNameSet, true);

        // An empty device name fails validation, but only after the name and flag have already
        // been stored.
        if (WorkflowArgs.ConnectInstrumentArgs.LastBtDeviceName.StringValue.Length <= 0)
            return false;

        // Without scan results, the remembered name passes without updating SelectedDevice or the
        // stored address.
        if (devices.Count <= 0)
            return true;

        // The offset skips the scan entry. For example, SelectedIndex 2 maps to devices[1], the
        // second scanned device.
        SelectedDevice = devices[_deviceNameComboBox.SelectedIndex - 1];

        {
            ulong address = SelectedDevice.Address;
            // The wrapper writes the address as text into this builder, which starts with a
            // capacity of 25. The resulting string is stored as the last device address.
            var sbAddress = new System.Text.StringBuilder(25);
            InstrumentAPIWrapper.BTDeviceToString(ref address, sbAddress);

            SetParamValue(WorkflowArgs.ConnectInstrumentArgs.LastBtDeviceAddress, NLSmartString.FromFixedText(sbAddress.ToString()));
        }

        return true;
    }

    #endregion
    #region Event Handlers
    protected override bool OnAction()
    {
        return true;
    }

    public bool IsSearchAllowed()
    {
        return SearchAllowed;
    }

    public bool IsSearchBlocked()
    {
        return !SearchAllowed;
    }

    private void DeviceNameComboBox_SelectedItemChanged(object sender, EventArgs e)
    {
        RefreshDevices();
    }
    #endregion

    private class ScanBluetoothCommand : Brimeto.SCS900.Framework.Workflow.AsynchronousCommand
    {
        readonly BluetoothDevicePanelTask _task;
        /// <summary>
        /// OnExecute and OnCancel share this event. It is reset before each scan so that an earlier
        /// cancellation does not stop a new scan.
        /// </summary>
        readonly NLManualResetEvent _canceller   = new NLManualResetEvent(false);
        public override bool IsCancelEnabled
        {
            get { return true; }
        }

        public ScanBluetoothCommand(BluetoothDevicePanelTask task)
            : base(task)
        {
            _task = task;
        }

        protected override bool OnStart()
        {
            UpdateWaitMessageBox(SCS900Strings.Wait_BluetoothQueryDevices);
            return true;
        }

        protected override bool OnExecute()
        {
            _task.devices.Clear();
            _canceller.Reset();
            // The scan's result becomes the command's success value, and the out argument replaces
            // the task's device list.
            return InstrumentsInterface.TheInstruments.ScanForBtInstruments(out _task.devices, _canceller);
        }

        protected override bool OnFinish()
        {
            int count = _task.devices.Count;
            // Finding no devices is reported as an error and fails the command, even if the scan
            // itself succeeded. RefreshDevices then resets the selection.
            if (count <= 0)
            {
                ShowErrorMessage(SCS900Strings.Err_NoBluetoothDevicesFound);
                return false;
            }
            return true;
        }

        protected override bool OnCancel()
        {
            UpdateWaitMessageBox(SCS900Strings.Wait_Cancelling);
            // Setting the event signals the running scan to stop early.
            _canceller.Set();
            return true;
        }
    }
}

internal class BluetoothPinPanelTask : WorkflowPanelTask
{
    #region Private Members
    IGCEditableTextControl _BluetoothPin;
    #endregion
    public override NLSmartString TaskName
    {
        get { return SCS900Strings.Lbl_BluetoothPin; }
    }

    #region Construction

    public BluetoothPinPanelTask(IWorkflowArgs args) : base(args)
    {
    }

    protected override bool OnCreatePanel(IGCExpandablePanel panel, IGCUIFactory UIFactory)
    {
        _BluetoothPin = UIFactory.CreateEditableTextControl(true);
        _BluetoothPin.LabelText = SCS900Strings.Lbl_BluetoothPin;
        // The field is preloaded with the last stored PIN.
        _BluetoothPin.ValueText = WorkflowArgs.ConnectInstrumentArgs.LastBtDevicePin.Value as NLSmartString;
        panel.AddControl(_BluetoothPin);

        return true;
    }

    #endregion
    #region Event Handlers
    protected override bool OnAction()
    {
        return true;
    }

    protected override bool OnValidateData(out NLSmartString errorMsg)      // Optional
    {
        errorMsg = null;

        // The typed PIN is stored as entered, and validation always passes, including for an empty
        // value.
        SetParamValue(WorkflowArgs.ConnectInstrumentArgs.LastBtDevicePin, _BluetoothPin.ValueText);

        return true;
    }

    #endregion
}
