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

class BrandSelectionTask : WorkflowPanelTask
{
    public override NLSmartString TaskName { get { return SCS900Strings.Task_SelectXFormat(SCS900Strings.Lbl_BrandLC); } }

    private IGCComboBoxControl brandsCombo;
    internal static string DefaultBrandKey = "+++";

    public BrandSelectionTask(IWorkflowArgs args)
        : base(args)
    {
        SetActionButtonText(SCS900Strings.Btn_Select);

        ConnectInstrumentArgs cia = (ConnectInstrumentArgs)args;

        // Preselect the brand of the last used model.
        InstrumentModel info = InstrumentsInterface.TheInstruments.GetModelInfo(ConnectInstrumentArgs.LastInstrumentModel.GuidValue);
        if (info != null)
        {
            cia.LastInstrumentBrand = info.BrandDisplayName;
        }
    }

    #region Panel Related

    protected override bool OnCreatePanel(IGCExpandablePanel panel, IGCUIFactory UIFactory)
    {
        // List of brands to display the in combo box.
        List<InstrumentModel> list;

        // Get the list of all supported brands.
        InstrumentsInterface.TheInstruments.GetSupportedInstrumentModels(out list);

        // If the application is emulated and the option is not installed,
        // then remove all physical models from the list.
        if (InstrumentsInterface.TheInstruments.Application.Emulated && !InstrumentsInterface.TheInstruments.Application.IsOptionInstalled(UtilityModelSpecificOption.EmulatorInstruments.ToString()))
        {
            list.RemoveAll(e => !e.Emulated);
        }

        // Add the combo box to the panel.
        brandsCombo = CreateComboBoxControl(SCS900Strings.Lbl_Brand);

        // Get the last model chosen.
        Guid lastModelId = ConnectInstrumentArgs.LastInstrumentModel.GuidValue;
        InstrumentModel lastModel = list.SingleOrDefault(e => e.DriverModelId == lastModelId);

        // Go through the list add each brand choice to the combo box.
        // Also if the brand is the one of the last model, set it as the current one.
        foreach (InstrumentModel model in list.GroupBy(e => e.BrandDisplayName).Select(e => e.First()))
        {
            int addedIdx = brandsCombo.AddItem(model.BrandDisplayName);
            if (lastModel != null && lastModel.BrandDisplayName.ToString() == model.BrandDisplayName.ToString())
                brandsCombo.SelectedIndex = addedIdx;
        }

        if (brandsCombo.SelectedIndex < 0)
        {
            foreach (var item in brandsCombo.Items)
            {
                if (item.ToString() == DefaultBrandKey)
                {
                    brandsCombo.SelectedItem = item;
                    break;
                }
            }
        }

        //
        // Check if to open the combo box. It is opened if there is more than 
        // one brand that was loaded. Also a situation when not in the Automated Workflow mode.
        //
        brandsCombo.AutoPopupInTask = (brandsCombo.Items.Count() > 1 && !ConnectInstrumentArgs.HasLastConnectInfo.BoolValue);
        if (brandsCombo.AutoPopupInTask)
        {
            ((ConnectInstrumentArgs)Args).LastInstrumentBrand = null;
        }

        panel.AddControl(brandsCombo);

        // With a single model and no brand chosen yet, take the brand of that model.
        if (list.Count == 1)
        {
            if (!HasLastInstrumentBrand())
            {
                ((ConnectInstrumentArgs)Args).LastInstrumentBrand = list[0].BrandDisplayName;
            }
        }

        return true;
    }

    /// <summary>
    /// Indicates if a brand has been chosen.
    /// </summary>
    /// <returns>
    /// True if a brand has been chosen.
    ///</returns>
    public bool HasLastInstrumentBrand()
    {
        return ((ConnectInstrumentArgs)Args).LastInstrumentBrand != null;
    }

    protected override bool OnValidateData(out NLSmartString errorMsg)
    {
        errorMsg = null;

        if (((ConnectInstrumentArgs)Args).LastInstrumentBrand != (NLSmartString)brandsCombo.SelectedItem)
        {
            ((ConnectInstrumentArgs)Args).LastInstrumentBrand = (NLSmartString)brandsCombo.SelectedItem;
            ResetParamValue(ConnectInstrumentArgs.LastInstrumentModel);
        }
        return true;
    }

    protected override bool OnAction()
    {
        return true;
    }

    #endregion
}
