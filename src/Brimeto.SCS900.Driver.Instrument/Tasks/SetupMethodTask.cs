using Brimeto.SCS900.Driver.Instrument;
using Brimeto.SCS900.Framework.Workflow;
using Brimeto.SCS900.Resources;
using Brimeto.SCS900.UI;
using Brimeto.Notelib;
using Brimeto.SCS900.Framework.WorkflowArgs;
using Brimeto.SCS900.Framework.Utilities;
using Brimeto.SCS900.Framework.Position;


/// ****************************************************************************
/// <summary>
/// This task select method for TS setup.
/// </summary>
/// ****************************************************************************
class SetupMethodTask : WorkflowPanelTask
{
	#region Variables
	/// <summary>
	/// The keys are stored in LastSetupMethod and compared with literals: 0 arbitrary point, 1
	/// known point, 2 from instrument, 3 last setup, 4 control network, 5 traverse. Changing a key
	/// breaks the stored choice.
	/// </summary>
	EntryItemList<int> _setupMethodsList;
	IGCRadioButtonGroupControl _setupMethodsRB;

    // if "Prev tolerances" is selected, the tolerances have been already set at the previous setup -- just
    // put the instrument to those tolerance settings.
    bool m_PrevTolerancesSelected = false;
	/// <summary>
	/// Set only in OnValidateData and never reset here.
	/// </summary>
	bool _setupMethodSelected = false;

    IGCStaticTextControl _prevSetupSpecsMsg;
	#endregion


	#region WorkflowPanelTask overrides

	/// ************************************************************************
	/// <summary>
	/// Property to retrieve the task name string.
	/// </summary>
	/// ************************************************************************
	public override NLSmartString TaskName
	{
		get
		{
			// The list is built in OnCreatePanel, so it must exist before this is read while
			// LastSetupMethod is valid.
			if (TsSetupArgs.LastSetupMethod.IsValid)
			{
				return SCS900Strings.ValueLabelWithValueFormat(SCS900Strings.Lbl_LastTsSetup, _setupMethodsList.GetByKey(TsSetupArgs.LastSetupMethod.IntValue).ToSmartString());
			}
			else
			{
				return SCS900Strings.Task_SelectXFormat(SCS900Strings.Lbl_LastTsSetupLC);
			}

		}
	}

	/// ************************************************************************
	/// <summary>
	/// Constructor to add task.
	/// </summary>
	/// ************************************************************************
	public SetupMethodTask(IWorkflowArgs args)
		: base(args)
	{

	}


	/// <summary>
	/// This method is called when the panel is required for this TaskType.
	/// </summary>
	protected override bool OnCreatePanel(IGCExpandablePanel panel, IGCUIFactory UIFactory)
	{
		// An unboxing cast, so the flag must be stored as a bool.
		bool ContinuousUpdatesAvailable = (bool)GetData(TSBaseWorkflow.g_ContinuousUpdatesAvailableFlag);
		if (ContinuousUpdatesAvailable)
		{
			// Only allows continuous for single point computing strategy
			if (TsSetupArgs.LastSetupComputingStrategy.IntValue != (int)TsSetupComputingStrategies.SinglePoint)
			{
				ContinuousUpdatesAvailable = false;
			}
		}
		SetActionButtonText(SCS900Strings.Btn_Select);
		_setupMethodsList = new EntryItemList<int>();
		_setupMethodsList.Add(1, SCS900Strings.Item_SetupAtKnownLoc);
		_setupMethodsList.Add(0, SCS900Strings.Item_SetupAtAbitraryLoc);
        // The extra methods, including "use last setup", are offered only when continuous updates
        // are off.
        if (ContinuousUpdatesAvailable == false)
        {
            if (InstrumentsInterface.TheInstruments.IsBrimetoSSeriesInstrument() == false)
            {
                _setupMethodsList.Add(4, SCS900Strings.Item_MeasureControlNetwork);
                _setupMethodsList.Add(5, SCS900Strings.Item_MeasureTraverse);
            }

            if (!InstrumentsInterface.TheInstruments.IsInstrumentCapable(InstrumentCapabilities.NoEncoder))
            {
                _setupMethodsList.Add(2, SCS900Strings.Item_GetStaLocFromInstrument);
            }

            // "Use last setup" is offered only for the same site and the same instrument serial
            // number, and only when both the last station point and the last reference point are
            // set.
            if ((TsSetupArgs.LastSetupSiteName.Value == OpenWOWorkflowArgs.SelectedSite.Value) &&
                (TsSetupArgs.LastSetupTsSerialNumber.StringValue == InstrumentsInterface.TheInstruments.GetInstrumentSerialNumber()) 
                && TsSetupArgs.LastStationPt.Value.IsEmpty() == false && TsSetupArgs.LastRefPt.Value.IsEmpty() == false)
            {
                _setupMethodsList.Add(3, SCS900Strings.Item_UseLastTsSetupLoc);
            }
        }
		_setupMethodsRB = UIFactory.CreateRadioButtonGroupControl();

		bool FoundPrevSetupMethod = false;
		foreach (EntryItem<int> Item in _setupMethodsList)
		{
			_setupMethodsRB.AddRadioButton(Item);

			// Preselects the last method if it is still offered; otherwise no button starts
			// selected.
			if (TsSetupArgs.LastSetupMethod.IsValid && (TsSetupArgs.LastSetupMethod.IntValue == Item.Key))
			{
				_setupMethodsRB.SelectedItem = Item;
			}
			if (Item.Key == 3) // the "quick setup" link
			{
				FoundPrevSetupMethod = true;
			}
		}

		// When key 3 is not in the list, the Txt_LastTsSetup message is added below the radio
		// group.
		if (!FoundPrevSetupMethod)
		{
			_prevSetupSpecsMsg = UIFactory.CreateStaticTextControl();
		}
		

        panel.AddControl(_setupMethodsRB);

		if (!FoundPrevSetupMethod)
		{
			panel.AddControl(_prevSetupSpecsMsg);
			_prevSetupSpecsMsg.StaticText = SCS900Strings.Txt_LastTsSetup;
			_prevSetupSpecsMsg.IsMultiLine = true;
		}
		return true;
	}

	/// ************************************************************************
	/// <summary>
	/// This method validates the results of the panel.
	/// </summary>
	/// ************************************************************************
	protected override bool OnValidateData(out NLSmartString errorMsg)
	{
		errorMsg = null;

		// Save the value initially.
		SetIntParamValue(TsSetupArgs.LastSetupMethod, ((EntryItem<int>)_setupMethodsRB.SelectedItem).Key);

		// Key 3 means the tolerances from the previous setup are reused.
		if (TsSetupArgs.LastSetupMethod.IntValue == 3)  // last setup is on the list...
		{
			m_PrevTolerancesSelected = true;
		}
		else
		{
			m_PrevTolerancesSelected = false;
		}

		// flag that a setup method has been selected.
		_setupMethodSelected = true;

		return true;
	}

	/// ************************************************************************
	/// <summary>
	/// This method is called to perform the task.
	/// 
	/// Performing the task may involve starting other workflows.
	/// </summary>
	/// ************************************************************************
	protected override bool OnAction()
	{
		// The flag is written on every action, so a true left by an earlier setup is cleared when
		// another method is chosen.
		if (m_PrevTolerancesSelected == true)
		{
			SetBoolParamValue(TsSetupSettingsArgs.LastToleranceSettingReady, true);
		}
		else
		{
			SetBoolParamValue(TsSetupSettingsArgs.LastToleranceSettingReady, false);
		}
		return true;
	}
	#endregion WorkflowPanelTask overrides

	#region Public members

	/// <summary>
	/// Indicates if a setup method was selected, used to indicate showing an error message if the user is trying to proceed and no setup
	/// method has been selected.
	/// </summary>
	public bool IsValidated()
	{
		return _setupMethodSelected;
	}

	/// <summary>
	/// Indicates if the previous tolerances were selected by the user and are ready.
	/// </summary>
    public bool IsToleranceReady()
    {
        // This and IsToleranceNotNeeded read the same flag but split on m_PrevTolerancesSelected,
        // so at most one of them returns true.
        if ((TsSetupArgs.LastSetupMethod.IsValid) 
            && m_PrevTolerancesSelected)
        {
            return TsSetupSettingsArgs.LastToleranceSettingReady.BoolValue;
        }
        else
        {
            return false;
        }
    }

	/// <summary>
	/// Indicates if the tolerances are ready without the previous tolerances being selected.
	/// </summary>
    public bool IsToleranceNotNeeded()
    {
        if ((TsSetupArgs.LastSetupMethod.IsValid) 
            && !m_PrevTolerancesSelected)
        {
            return TsSetupSettingsArgs.LastToleranceSettingReady.BoolValue;
        }
        else
        {
            return false;
        }
    }
	#endregion // Public methods
} // SetupMethodTask
