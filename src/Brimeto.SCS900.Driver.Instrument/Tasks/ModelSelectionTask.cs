/*
 * Lists the instrument models of one brand in a combo box, preselects the model used last, and
 * writes the chosen model's id into the shared LastInstrumentModel parameter on validation. The
 * brand comes from the connect-instrument args filled in by the brand selection task; an empty
 * brand falls back to the default brand key. Other public helpers all read that stored model id
 * back, to tell whether it is emulated or physical, to start a manual connection to it, or to
 * record a connection type for one particular model id.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Brimeto.Notelib;
using Brimeto.SCS900.Driver.Instrument;
using Brimeto.SCS900.Framework;
using Brimeto.SCS900.Framework.Workflow;
using Brimeto.SCS900.Framework.WorkflowArgs;
using Brimeto.SCS900.Resources;
using Brimeto.SCS900.UI;
using InstrumentModel = Brimeto.SCS900.Driver.Instrument.InstrumentsInterface.InstrumentModel;
using ConnectionModes = Brimeto.SCS900.Driver.Instrument.InstrumentsInterface.ConnectionModes;
using InstrumentConnectionEventArgs = Brimeto.SCS900.Driver.Instrument.InstrumentsInterface.InstrumentConnectionEventArgs;

class ModelSelectionTask : WorkflowPanelTask
{
    public override NLSmartString TaskName { get { return SCS900Strings.Task_SelectXFormat(SCS900Strings.Lbl_ModelLC); } }

    private IGCComboBoxControl modelsCombo;
    /// <summary>
    /// Static, so one re-entry guard is shared by every instance; it stops
    /// InitializeConnectionModel from starting a second initialization while one is still running.
    /// </summary>
    private static bool connectionInitializing;

    public ModelSelectionTask(IWorkflowArgs args)
        : base(args)
    {
        SetActionButtonText(SCS900Strings.Btn_Select);
    }

    protected override bool OnCreatePanel(IGCExpandablePanel panel, IGCUIFactory UIFactory)
    {
        List<InstrumentModel> list;

        InstrumentsInterface.TheInstruments.GetSupportedInstrumentModels(out list);

        // When emulated and the emulator option is not installed, only emulated models are kept,
        // matching the filter the brand task applies.
        if (InstrumentsInterface.TheInstruments.Application.Emulated && !InstrumentsInterface.TheInstruments.Application.IsOptionInstalled(UtilityModelSpecificOption.EmulatorInstruments.ToString()))
        {
            list.RemoveAll(e => !e.Emulated);
        }

        modelsCombo = CreateComboBoxControl(SCS900Strings.Lbl_Model);

        modelsCombo.AutoPopupInTask = true;

        string brand;
        if (NLSmartString.IsNullOrEmpty(((ConnectInstrumentArgs)Args).LastInstrumentBrand))
            brand = BrandSelectionTask.DefaultBrandKey;
        else
            brand = ((ConnectInstrumentArgs)Args).LastInstrumentBrand.ToString();

        if (list.Count > 0)
        {
            // If no remaining model carries the stored brand, such as one removed by the emulator
            // filter, the first model's brand is used so the combo is not left empty.
            if (list.Count(e => e.BrandDisplayName.ToString() == brand) == 0)
            {
                brand = list[0].BrandDisplayName.ToString();
            }
        }

        // Get the instrument model that is to be selected - if any.
        Guid lastSelectedInstrumentTypeGUID = ConnectInstrumentArgs.LastInstrumentModel.GuidValue;

        // Go to through the list of instrument models and add them to the combo box
        // with the appropriate display name.
        foreach (InstrumentModel model in list.Where(e => e.BrandDisplayName.ToString() == brand))
        {
            // The model objects themselves are added, which is why SelectedItem is later cast back
            // to InstrumentModel.
            int idx = modelsCombo.AddItem(model);

            // Any instrument model has been chosen - setting it to be current.
            if (model.DriverModelId == lastSelectedInstrumentTypeGUID)
                modelsCombo.SelectedIndex = idx;
        }

        // If the item that was meant to be the current one wasn't found,
        // then first item is selected by default.
        if (modelsCombo.SelectedIndex < 0)
            modelsCombo.SelectedIndex = 0;

        panel.AddControl(modelsCombo);

        // With a single model, store it as the chosen one.
        if ((modelsCombo.Items.Count() == 1))
            setLastInstrumentModelBasic((InstrumentModel)modelsCombo.SelectedItem);

        return true;
    }

    private void setLastInstrumentModelBasic(InstrumentModel instModel)
    {
        SetParamGuidValue(ConnectInstrumentArgs.LastInstrumentModel, instModel.DriverModelId);
    }

    protected override bool OnValidateData(out NLSmartString errorMsg)
    {
        errorMsg = null;

        //
        // Find if the last model was changed.
        // If so, the selected model is stored.
        //
        InstrumentModel info = (InstrumentModel)modelsCombo.SelectedItem;

        // The parameter is written only when the selection differs from the stored id.
        if (ConnectInstrumentArgs.LastInstrumentModel.GuidValue != info.DriverModelId)
        {
            setLastInstrumentModelBasic(info);
        }

        // The stored id is updated first, then the base validation gives the result.
        return base.OnValidateData(out errorMsg);
    }

    protected override bool OnAction()
    {
        return true;
    }

    /// <summary>
    /// Check if the selected model is emulated.
    /// </summary>
    /// <returns>
    /// True if the selected model is emulated.
    ///</returns>
    public bool IsSelectedModelEmulated()
    {
        // GetModelInfo returns null for an unknown id, so this and IsSelectedModelPhysical can
        // both be false.
        InstrumentModel mInfo = InstrumentsInterface.TheInstruments.GetModelInfo(ConnectInstrumentArgs.LastInstrumentModel.GuidValue);
        return mInfo != null && mInfo.Emulated;
    }

    public bool IsSelectedModelPhysical()
    {
        InstrumentModel mInfo = InstrumentsInterface.TheInstruments.GetModelInfo(ConnectInstrumentArgs.LastInstrumentModel.GuidValue);
        return mInfo != null && !mInfo.Emulated;
    }

    public bool ConnectToSelectedInstrument()
    {
        InstrumentModel mInfo = InstrumentsInterface.TheInstruments.GetModelInfo(ConnectInstrumentArgs.LastInstrumentModel.GuidValue);

        // The event starts unsignalled and is handed to ConnectToInstrument; this method does not
        // wait on it.
        NLManualResetEvent mre = new NLManualResetEvent(false);

        // The handler is attached only for the length of the ConnectToInstrument call, so
        // connection events raised after it returns are not handled here.
        InstrumentsInterface.TheInstruments.NewInstrumentConnectionFound += InitializeConnectionModel;
        bool connecting = InstrumentsInterface.TheInstruments.ConnectToInstrument(mInfo, ConnectionModes.Manual, mre);
        InstrumentsInterface.TheInstruments.NewInstrumentConnectionFound -= InitializeConnectionModel;
        return connecting;
    }

    public bool StoreManualConnectionType()
    {
        // Only that one model id gets a connection type stored; for any other model nothing is
        // written and false is returned.
        if (ConnectInstrumentArgs.LastInstrumentModel.GuidValue != ConstInstApiConnection.HiltiPosModelId)
            return false;

        SetIntParamValue(ConnectInstrumentArgs.LastConnectionTypeParam, 2);
        return true;
    }

    private static void InitializeConnectionModel(object sender, InstrumentConnectionEventArgs e)
    {
        if (connectionInitializing) return;
        connectionInitializing = true;
        InstrumentsInterface.TheInstruments.InitializeConnection(e.Connection);
        connectionInitializing = false;
    }
}
