/*
 * Settings panel for traverse measurement, prefilled from TraverseMeasurementSettingsArgs. It
 * offers face order, round order, number of rounds and two F1/F2 difference tolerances. Choosing
 * any face order but the first item shows the tolerance fields, and empty fields receive fixed
 * default text. OnValidateData parses the controls into private fields, and OnAction writes those
 * fields back to the args, so the saved values are whatever the last validation cached. Hidden
 * tolerances are stored as NL_MISSING_DOUBLE.
 */
using System;
using Brimeto.Notelib;
using Brimeto.SCS900.Framework.Utilities;
using Brimeto.SCS900.Framework.Workflow;
using Brimeto.SCS900.Resources;
using Brimeto.SCS900.UI;
using Brimeto.SCS900.Framework.WorkflowArgs;

class TraverseMeasurementSettingsTask : WorkflowPanelTask
{
    /// <summary>
    /// The integer keys in these shared option lists are the values persisted in FaceOrder and
    /// RoundOrder: 0, 1 and 2 for face order, and 0 and 1 for round order.
    /// </summary>
    public static readonly EntryItemList<int> FaceOrderItems;
    public static readonly EntryItemList<int> RoundOrderItems;

    static TraverseMeasurementSettingsTask()
    {
        FaceOrderItems = new EntryItemList<int>();
        // Key 0 must stay the first entry, because face-combo index 0 is what hides the tolerance
        // fields.
        FaceOrderItems.Add(0, SCS900Strings.Item_F1Only);

        FaceOrderItems.Add(1, SCS900Strings.Item_F1F2Sweep);

        FaceOrderItems.Add(2, SCS900Strings.Item_F1F2Alternate);

        RoundOrderItems = new EntryItemList<int>();
        RoundOrderItems.Add(0, SCS900Strings.Item_RoundOrder_123123);

        RoundOrderItems.Add(1, SCS900Strings.Item_RoundOrder_123321);
    }

    public override Brimeto.Notelib.NLSmartString TaskName
    {
        get { return SCS900Strings.Task_TraverseMeasurementSetting; }
    }
    private IGCComboBoxControl _faceOrderControl;
    private IGCComboBoxControl _roundOrderControl;
    private IGCEditableTextControl _roundstextControl;
    private IGCStaticTextControl _tolerancesheader;
    private IGCEditableTextControl _anglestextControl;
    private IGCEditableTextControl _distancetextControl;

    /// <summary>
    /// Values parsed by OnValidateData and written out by OnAction; they carry no meaning before
    /// the first validation.
    /// </summary>
    private int _faceOrderValue;
    private int _roundOrderValue;
    private int _numberOfRoundsValue;
    private double _stdDevAngleTolValue;
    private double _stdDevDistanceTolValue;

    public TraverseMeasurementSettingsTask(IWorkflowArgs args) : base(args)
    {
    }

    protected override bool OnCreatePanel(IGCExpandablePanel panel, IGCUIFactory UIFactory)
    {
        this._faceOrderControl = UIFactory.CreateComboBoxControl();
        this._faceOrderControl.LabelText = SCS900Strings.Lbl_FaceOrder;
        this._faceOrderControl.WidthType = UIControlWidthType.Long;
        this._faceOrderControl.OnSelectedItemChanged += new EventHandler(DoFaceModeChange);            
        // Every item is added, and the one whose key equals a valid stored FaceOrder becomes
        // selected. If there is no valid stored value, nothing is selected here.
        foreach ( var item in FaceOrderItems )
        {                
            this._faceOrderControl.AddItem(item);                
           if(TraverseMeasurementSettingsArgs.FaceOrder.IsValid 
               && TraverseMeasurementSettingsArgs.FaceOrder.IntValue == item.Key)
               this._faceOrderControl.SelectedItem = item;
        }
        panel.AddControl(this._faceOrderControl);

        this._roundOrderControl = UIFactory.CreateComboBoxControl();
        this._roundOrderControl.LabelText = SCS900Strings.Lbl_RoundOrder;
        this._roundOrderControl.WidthType = UIControlWidthType.Long;            
        foreach (var item in RoundOrderItems)
        {               
            this._roundOrderControl.AddItem(item);            
            if (TraverseMeasurementSettingsArgs.RoundOrder.IsValid && TraverseMeasurementSettingsArgs.RoundOrder.IntValue == item.Key)
               this._roundOrderControl.SelectedItem = item;
        }            
        panel.AddControl(this._roundOrderControl);
        
        this._roundstextControl = UIFactory.CreateEditableTextControl(true);
        this._roundstextControl.LabelText = SCS900Strings.Lbl_NumberOfRounds;
        this._roundstextControl.ValueWidthType = UIControlWidthType.Medium;
        this._roundstextControl.ValueText = TraverseMeasurementSettingsArgs.NumberOfRounds.Value;
        panel.AddControl(this._roundstextControl);
       
        this._tolerancesheader = UIFactory.CreateStaticTextControl();
        this._tolerancesheader.StaticText = SCS900Strings.Lbl_F1F2DifferenceTolerances;
        panel.AddControl(this._tolerancesheader);
        
        this._anglestextControl = UIFactory.CreateEditableTextControl(true);
        this._anglestextControl.LabelText = SCS900Strings.Lbl_Angle;
        this._anglestextControl.ValueWidthType = UIControlWidthType.Medium;
        this._anglestextControl.ValueText = TraverseMeasurementSettingsArgs.StdDevAngleTol.Value;            
        panel.AddControl(this._anglestextControl);

        this._distancetextControl = UIFactory.CreateEditableTextControl(true);
        this._distancetextControl.LabelText = SCS900Strings.Lbl_Distance;
        this._distancetextControl.ValueWidthType = UIControlWidthType.Medium;
        // Unlike the rounds and angle fields, the distance field shows its value with its unit.
        this._distancetextControl.ValueText = TraverseMeasurementSettingsArgs.StdDevDistanceTol.ValueWithUnit;
        panel.AddControl(this._distancetextControl);
        
        // Sets the initial visibility from the preselected face order. DoFaceModeChange touches
        // all three tolerance controls, so this call has to follow their creation.
        DoFaceModeChange(this._faceOrderControl.SelectedIndex != 0);
        
        return true;
    }

    /// <summary>
    /// Hides the tolerance header and fields when the first face order is selected. The empty-field
    /// defaults are filled whether or not the fields are shown, so a hidden field still carries
    /// text.
    /// </summary>
    private void DoFaceModeChange(bool showRoundOptions)
    {
        this._tolerancesheader.VisibleInLayout = showRoundOptions;
        this._anglestextControl.VisibleInLayout = showRoundOptions;
        this._distancetextControl.VisibleInLayout = showRoundOptions;

        if (this._anglestextControl.ValueText.IsEmpty())
        {
            this._anglestextControl.ValueText = TraverseMeasurementSettingsArgs.StdDevAngleTol.Formatter.ToString(2.42406840554768E-05, true);
        }

        if (this._distancetextControl.ValueText.IsEmpty())
        {
            this._distancetextControl.ValueText = TraverseMeasurementSettingsArgs.StdDevDistanceTol.Formatter.ToString(0.04, true);
        }
    }

    /// <summary>
    /// Handler for face order changes: it recomputes visibility from the new index, then calls
    /// RefreshPanelDisplay.
    /// </summary>
    private void DoFaceModeChange(object sender, EventArgs e)
    {
        DoFaceModeChange(this._faceOrderControl.SelectedIndex != 0);
        RefreshPanelDisplay();
    }
    protected override bool OnValidateData(out NLSmartString errorMsg)
    {
        errorMsg = null;
        // Reads the key of the selected entry, 0 to 2 for face order and 0 to 1 for round order,
        // not its display text.
        this._faceOrderValue = ((EntryItem<int>)this._faceOrderControl.SelectedItem).Key;
        this._roundOrderValue = ((EntryItem<int>)this._roundOrderControl.SelectedItem).Key;
        // The number of rounds is parsed on every validation, whatever face order is chosen.
        this._numberOfRoundsValue = TraverseMeasurementSettingsArgs.NumberOfRounds.Formatter.FromString(this._roundstextControl.ValueText.ToString());

        if (this._anglestextControl.Visible)
        {
            string angleText = this._anglestextControl.ValueText.ToString();
            // Angle text beginning with "<" is rejected with Err_NotAValidValue before parsing;
            // the distance field gets no such check.
            if (angleText.StartsWith("<"))
            {
                errorMsg = Brimeto.SCS900.Resources.SCS900Strings.Err_NotAValidValue;
                return false;
            }
            this._stdDevAngleTolValue = TraverseMeasurementSettingsArgs.StdDevAngleTol.Formatter.FromString(this._anglestextControl.ValueText.ToString());     
        }
        else
        {             
            // A hidden tolerance is recorded as NL_MISSING_DOUBLE rather than as the default text
            // still held in the field.
            this._stdDevAngleTolValue = NLConstants.NL_MISSING_DOUBLE;                                     
        }
        if (this._distancetextControl.Visible)
        {
            this._stdDevDistanceTolValue = TraverseMeasurementSettingsArgs.StdDevDistanceTol.Formatter.FromString(this._distancetextControl.ValueText.ToString());
        }
        else
        {                
            this._stdDevDistanceTolValue = NLConstants.NL_MISSING_DOUBLE;
        }

        return true;
    }

    protected override bool OnAction()
    {
        // Marks the settings as defined, then stores the cached values. It reads no controls, so
        // it relies on OnValidateData having filled the fields.
        this.SetBoolParamValue(TraverseMeasurementSettingsArgs.AreSettingsDefined, true);
        this.SetIntParamValue(TraverseMeasurementSettingsArgs.FaceOrder, this._faceOrderValue);            
        this.SetIntParamValue(TraverseMeasurementSettingsArgs.RoundOrder, this._roundOrderValue);            
        this.SetDoubleParamValue(TraverseMeasurementSettingsArgs.StdDevAngleTol, this._stdDevAngleTolValue);            
        this.SetIntParamValue(TraverseMeasurementSettingsArgs.NumberOfRounds, this._numberOfRoundsValue);            
        this.SetDoubleParamValue(TraverseMeasurementSettingsArgs.StdDevDistanceTol, this._stdDevDistanceTolValue);            

        return true;
    }
}
