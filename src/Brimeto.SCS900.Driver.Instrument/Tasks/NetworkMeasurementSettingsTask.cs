/*
 * Builds a settings panel for network measurement with face order and round order combo boxes, a
 * number-of-rounds entry, and angle and distance tolerance entries, all pre-filled from
 * NetworkMeasurementSettingsArgs. Choosing a face order other than the first entry shows the
 * tolerance controls, and choosing the first entry hides them. OnValidateData reads the controls
 * into the m_selected fields, and OnAction writes those fields back to the workflow args, so
 * validation must run before the action. When a tolerance control is not visible, InvalidValue is
 * stored in place of a tolerance.
 */
using System;
using Brimeto.SCS900.Framework.Utilities;
using Brimeto.SCS900.Framework.Workflow;
using Brimeto.SCS900.Framework.WorkflowArgs;
using Brimeto.SCS900.UI;
using Brimeto.Notelib;
using Brimeto.SCS900.Resources;

class NetworkMeasurementSettingsPanelTask : WorkflowPanelTask
{
    /// <summary>
    /// Maps each stored integer key to its display label. The keys go into the args, and the labels
    /// appear in the combo boxes.
    /// </summary>
    public static readonly EntryItemList<int> FaceOrderItems;
    public static readonly EntryItemList<int> RoundOrderItems;

    /// <summary>
    /// Used only to fill the angle tolerance text when it is empty, formatted through the args
    /// formatter.
    /// </summary>
    private const double DefaultAngleTolerance = 2.42406840554768e-05;
    private const double DefaultDistanceTolerance = 0.04;
    /// <summary>
    /// Sentinel written to a tolerance arg in place of a parsed value when its control is not
    /// visible during validation.
    /// </summary>
    private const double InvalidValue = -9.99e+27;

    private IGCComboBoxControl m_faceOrder = null;
    private IGCComboBoxControl m_roundOrder = null;
    private IGCEditableTextControl m_numberOfRounds = null;
    private IGCStaticTextControl m_staticTextF1F2Tolerances = null;
    private IGCEditableTextControl m_stdDevAngleTol = null;
    private IGCEditableTextControl m_stdDevDistanceTol = null;

    /// <summary>
    /// Filled by OnValidateData and read by OnAction; they hold nothing meaningful until validation
    /// has run.
    /// </summary>
    private int m_selectedFaceOrder;
    private int m_selectedRoundOrder;
    private int m_selectedNumberOfRounds;
    private double m_selectedStdDevAngleTol;
    private double m_selectedStdDevDistanceTol;

    public override NLSmartString TaskName { get { return SCS900Strings.Task_NetworkMeasurementSettings; } }

    static NetworkMeasurementSettingsPanelTask()
    {
        // Keys are added in order 0, 1, 2, so each item's combo index equals its key, and the
        // panel relies on that when it tests SelectedIndex against 0.
        FaceOrderItems = new EntryItemList<int>();
        FaceOrderItems.Add(0, SCS900Strings.Item_F1Only);
        FaceOrderItems.Add(1, SCS900Strings.Item_F1F2Sweep);
        FaceOrderItems.Add(2, SCS900Strings.Item_F1F2Alternate);

        RoundOrderItems = new EntryItemList<int>();
        RoundOrderItems.Add(0, SCS900Strings.Item_RoundOrder_123123);
        RoundOrderItems.Add(1, SCS900Strings.Item_RoundOrder_123321);
    }

    /// <summary>
    /// Constructor
    /// </summary>
    public NetworkMeasurementSettingsPanelTask(IWorkflowArgs args) : base(args)
    {
    }

    /// <summary>
    /// Create task panel
    /// </summary>
    /// <param name="panel">panel</param>
    /// <param name="UIFactory">UI fectory</param>
    /// <returns>true</returns>
    protected override bool OnCreatePanel(IGCExpandablePanel panel, IGCUIFactory UIFactory)
    {
        m_faceOrder = UIFactory.CreateComboBoxControl();
        m_faceOrder.LabelText = SCS900Strings.Lbl_FaceOrder;
        m_faceOrder.WidthType = UIControlWidthType.Medium;
        // Subscribed before the items are added, so selections made while filling the list also
        // reach the handler.
        m_faceOrder.OnSelectedItemChanged += OnFaceOrderChanged;

        foreach (EntryItem<int> item in FaceOrderItems)
        {
            m_faceOrder.AddItem(item);
            // An item is preselected only if the stored arg is valid and matches its key. An
            // invalid arg leaves the combo at whatever selection it starts with.
            if (NetworkMeasurementSettingsArgs.FaceOrder.IsValid &&
                 NetworkMeasurementSettingsArgs.FaceOrder.IntValue == item.Key)
            {
                m_faceOrder.SelectedItem = item;
            }
        }
        panel.AddControl(m_faceOrder);

        m_roundOrder = UIFactory.CreateComboBoxControl();
        m_roundOrder.LabelText = SCS900Strings.Lbl_RoundOrder;
        m_roundOrder.WidthType = UIControlWidthType.Medium;
        foreach (EntryItem<int> item in RoundOrderItems)
        {
            m_roundOrder.AddItem(item);
            if (NetworkMeasurementSettingsArgs.RoundOrder.IsValid &&
                NetworkMeasurementSettingsArgs.RoundOrder.IntValue == item.Key)
            {
                m_roundOrder.SelectedItem = item;
            }
        }
        panel.AddControl(m_roundOrder);

        m_numberOfRounds = UIFactory.CreateEditableTextControl(true);
        m_numberOfRounds.LabelText = SCS900Strings.Lbl_NumberOfRounds;
        m_numberOfRounds.ValueWidthType = UIControlWidthType.Medium;
        // Unlike the distance tolerance below, this text and the angle text use Value rather than
        // ValueWithUnit.
        m_numberOfRounds.ValueText = NetworkMeasurementSettingsArgs.NumberOfRounds.Value;
        panel.AddControl(m_numberOfRounds);

        m_staticTextF1F2Tolerances = UIFactory.CreateStaticTextControl();
        m_staticTextF1F2Tolerances.StaticText = SCS900Strings.Lbl_F1F2DifferenceTolerances;
        panel.AddControl(m_staticTextF1F2Tolerances);

        m_stdDevAngleTol = UIFactory.CreateEditableTextControl(true);
        m_stdDevAngleTol.LabelText = SCS900Strings.Lbl_Angle;
        m_stdDevAngleTol.ValueWidthType = UIControlWidthType.Medium;
        m_stdDevAngleTol.ValueText = NetworkMeasurementSettingsArgs.StdDevAngleTol.Value;
        panel.AddControl(m_stdDevAngleTol);

        m_stdDevDistanceTol = UIFactory.CreateEditableTextControl(true);
        m_stdDevDistanceTol.LabelText = SCS900Strings.Lbl_Distance;
        m_stdDevDistanceTol.ValueWidthType = UIControlWidthType.Medium;
        m_stdDevDistanceTol.ValueText = NetworkMeasurementSettingsArgs.StdDevDistanceTol.ValueWithUnit;
        panel.AddControl(m_stdDevDistanceTol);

        // For example, a stored face order of 1 selects index 1, so the tolerance controls start
        // visible, while a face order of 0 starts them hidden.
        SetVisibleOfTolXXXsTexts(m_faceOrder.SelectedIndex != 0);

        return true;
    }

    /// <summary>
    /// Set TolXXXs' texts visible or not
    /// </summary>
    /// <param name="visible">true--visible; false--not visible</param>
    private void SetVisibleOfTolXXXsTexts(bool visible)
    {
        m_staticTextF1F2Tolerances.VisibleInLayout = visible;
        m_stdDevAngleTol.VisibleInLayout = visible;
        m_stdDevDistanceTol.VisibleInLayout = visible;

        // Runs whether the controls are being shown or hidden, so an empty tolerance gets its
        // default text even while it is out of the layout.
        if (m_stdDevAngleTol.ValueText.IsEmpty())
        {
            m_stdDevAngleTol.ValueText = NetworkMeasurementSettingsArgs.StdDevAngleTol.Formatter.ToString(DefaultAngleTolerance, true);
        }

        if (m_stdDevDistanceTol.ValueText.IsEmpty())
        {
            m_stdDevDistanceTol.ValueText = NetworkMeasurementSettingsArgs.StdDevDistanceTol.Formatter.ToString(DefaultDistanceTolerance, true);
        }
    }

    private void OnFaceOrderChanged(object sender, EventArgs e)
    {
        SetVisibleOfTolXXXsTexts(m_faceOrder.SelectedIndex != 0);
        // Refreshes the panel so that the layout reflects the visibility change just made.
        RefreshPanelDisplay();
    }

    /// <summary>
    /// Action -After check OK, set work flow args
    /// </summary>
    /// <returns>true--no error; false-error</returns>
    protected override bool OnAction()
    {
        // Marks the settings as defined before the individual values are written.
        this.SetBoolParamValue(NetworkMeasurementSettingsArgs.AreSettingsDefined, true);
        
        SetIntParamValue(NetworkMeasurementSettingsArgs.FaceOrder, m_selectedFaceOrder);
        SetIntParamValue(NetworkMeasurementSettingsArgs.RoundOrder, m_selectedRoundOrder);
        SetIntParamValue(NetworkMeasurementSettingsArgs.NumberOfRounds, m_selectedNumberOfRounds);
        SetDoubleParamValue(NetworkMeasurementSettingsArgs.StdDevAngleTol, m_selectedStdDevAngleTol);
        SetDoubleParamValue(NetworkMeasurementSettingsArgs.StdDevDistanceTol, m_selectedStdDevDistanceTol); 

        return true;
    }

    /// <summary>
    /// Validate data
    /// </summary>
    /// <param name="errorMsg">error message</param>
    /// <returns>true--no error; false--has error</returns>
    protected override bool OnValidateData(out NLSmartString errorMsg)
    {
        errorMsg = null;

        // The casts assume that each combo box holds EntryItem<int> items, which is all these
        // lists contain.
        m_selectedFaceOrder = ((EntryItem<int>)this.m_faceOrder.SelectedItem).Key;
        m_selectedRoundOrder = ((EntryItem<int>)this.m_roundOrder.SelectedItem).Key;
        // The rounds text is parsed by the args formatter with no separate range check here.
        m_selectedNumberOfRounds = NetworkMeasurementSettingsArgs.NumberOfRounds.Formatter.FromString(this.m_numberOfRounds.ValueText.ToString());

        // Only a visible tolerance is parsed; a hidden one becomes InvalidValue in the else
        // branch.
        if (this.m_stdDevAngleTol.Visible)
        {
            string angleTol = this.m_stdDevAngleTol.ValueText.ToString();
            // Angle text beginning with "<" fails validation with Err_NotAValidValue before any
            // parsing is tried. The distance text has no such check.
            if (angleTol.StartsWith("<"))
            {
                errorMsg = SCS900Strings.Err_NotAValidValue;
                return false;
            }
            m_selectedStdDevAngleTol = NetworkMeasurementSettingsArgs.StdDevAngleTol.Formatter.FromString(this.m_stdDevAngleTol.ValueText.ToString());
        }
        else
        {
            m_selectedStdDevAngleTol = InvalidValue;
        }

        if (this.m_stdDevDistanceTol.Visible)
        {
            m_selectedStdDevDistanceTol = NetworkMeasurementSettingsArgs.StdDevDistanceTol.Formatter.FromString(this.m_stdDevDistanceTol.ValueText.ToString());
        }
        else
        {
            m_selectedStdDevDistanceTol = InvalidValue;
        }

        return true;
    }
}
