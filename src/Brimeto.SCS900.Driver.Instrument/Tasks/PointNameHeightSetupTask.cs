/*
 * Collects the instrument station's point name and height for one total-station setup and passes
 * them on as a known point. OnCreatePanel reads the traverse collection from the workflow data,
 * plus the set being remeasured and its predecessor when they are present. It then pre-fills the
 * name field: from the remeasured set's station point, or from the last set's foresight point once
 * the traverse has any sets. Picking, adding or typing a known name links a database point through
 * ApplyPoint, and any text change drops that link. OnValidateData checks the name and turns the
 * height into a vertical value in mPtHeight, which OnAction packages with the point or with the
 * typed name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Brimeto.Notelib;
using Brimeto.SCS900.Driver.Instrument;
using Brimeto.SCS900.Framework.Converter;
using Brimeto.SCS900.Framework.Data;
using Brimeto.SCS900.Framework.Position;
using Brimeto.SCS900.Framework.Workflow;
using Brimeto.SCS900.Framework.WorkflowArgs;
using Brimeto.SCS900.Resources;
using Brimeto.SCS900.UI;

internal class PointNameHeightSetupTask : DrSetupTask
{
    private IGCStaticTextControl instrumentInfoLabel;

    private IGCBitmapButtonControl listButtonControl;

    private IGCBitmapButtonControl addButtonControl;

    private IGCEditableTextControl ptnameEditControl;

    private IGCEditableTextControl ptheightEditControl;

    private IGCComboBoxControl comboBoxControl;

    /// <summary>
    /// Database point that matches the name field. When it is null, OnAction falls back to the
    /// typed name with an invalid location.
    /// </summary>
    private IGCPoint mEditPoint;

    /// <summary>
    /// Vertical instrument height written by OnValidateData. Slope entries are converted before
    /// they are stored here, so OnAction only ever receives a vertical value.
    /// </summary>
    private double mPtHeight;

    private TraversePointTable pointTable;

    protected TraverseSetCollection traverse;

    /// <summary>
    /// Set handed over for remeasuring. When it is non-null, fControlPoint puts the panel into
    /// remeasure mode.
    /// </summary>
    private TraversePointSet thisTraversal;

    /// <summary>
    /// Set before the one being remeasured; it is null when the first row is remeasured. OnAction
    /// uses its foresight point as the known detail.
    /// </summary>
    private TraversePointSet ModifyingTraversal;

    /// <summary>
    /// True only while an existing set is being remeasured; it is recomputed on each panel
    /// creation.
    /// </summary>
    private bool fControlPoint;

    public override NLSmartString TaskName
    {
        get
        {
            return SCS900Strings.Lbl_InstrumentSetup;
        }
    }

    /// <summary>
    /// When true, editing the name adopts a matching database point. When false, an existing name
    /// is replaced with the next free name and an error is shown.
    /// </summary>
    public virtual bool IsValidForPanel
    {
        get
        {
            return true;
        }
    }

    public virtual ITSSetupPoint DefaultSetupPoint
    {
        get
        {
            return null;
        }
    }

    public override WorkflowPanelTask.StatusItemVisible GetStatusItemVisibility()
    {
        return WorkflowPanelTask.StatusItemVisible.SetupDone;
    }

    public PointNameHeightSetupTask(IWorkflowArgs args)
        : base(args)
    {
    }

    protected override bool OnCreatePanel(IGCExpandablePanel panel, IGCUIFactory UIFactory)
    {
        if (traverse == null)
        {
            // The collection is fetched only once and then kept on the instance across panel
            // re-creations.
            this.traverse = base.GetData(StringDecoder.Decode("", 63060)) as TraverseSetCollection;
        }
        base.UseTaskNameOnly(taskNameOnly: true);
        fControlPoint = false;
        thisTraversal = base.GetData(StringDecoder.Decode("", 57882)) as TraversePointSet;
        ModifyingTraversal = base.GetData(StringDecoder.Decode("", 57641)) as TraversePointSet;
        if (thisTraversal != null)
        {
            fControlPoint = true;
        }
        mEditPoint = null;
        pointTable = new TraversePointTable(StringDecoder.Decode("", 61978));
        instrumentInfoLabel = UIFactory.CreateStaticTextControl();
        instrumentInfoLabel.StaticText = SCS900Strings.Lbl_InstrumentInfo;
        instrumentInfoLabel.TextFontType = UIFontType.SmallTitle;
        panel.AddControl(instrumentInfoLabel);
        listButtonControl = UIFactory.CreateBitmapButtonControl(UIBitmapButton.Select, blnScreenButton: false);
        listButtonControl.Click += OnPickPointClicked;
        addButtonControl = UIFactory.CreateBitmapButtonControl(UIBitmapButton.Add, blnScreenButton: false);
        addButtonControl.Click += OnNewPointClicked;
        ptnameEditControl = UIFactory.CreateEditableTextControl();
        ptnameEditControl.LabelText = SCS900Strings.Lbl_InstrumentPt;
        if (fControlPoint)
        {
            ptnameEditControl.ValueText = NLSmartString.FromFixedText(thisTraversal.StationPoint.PointName);
            ptnameEditControl.Enabled = false;
        }
        else
        {
            // With no sets yet, the name can be chosen freely through the list and add buttons.
            // Later stations are pre-filled with the previous foresight and locked. Example: with
            // sets A→B and B→C already present, the new station field shows C.
            if (traverse.TraversePointSets.Count() == 0)
            {
                ptnameEditControl.AddBitmapButton(listButtonControl);
                ptnameEditControl.AddBitmapButton(addButtonControl);
            }
            else
            {
                ptnameEditControl.ValueText = NLSmartString.FromFixedText(traverse.TraversePointSets.Last().ForesightPoint.PointName);
                ptnameEditControl.Enabled = false;
            }
        }
        ptnameEditControl.ValueWidthType = UIControlWidthType.Medium;
        ptnameEditControl.ValueEdited += ptnameEditControl_ValueEdited;
        ptnameEditControl.TextChanged += ptnameEditControl_TextChanged;
        panel.AddControl(ptnameEditControl);
        // The height field accepts a minus sign; the range is checked later, in OnValidateData.
        ptheightEditControl = UIFactory.CreateEditableTextControl(blnNegSignNeeded: true);
        ptheightEditControl.LabelText = SCS900Strings.Lbl_InstrumentHeight;
        ptheightEditControl.ValueWidthType = UIControlWidthType.Medium;
        IDoubleFormatter doubleFormatter = Formatters.Instance.GetDoubleFormatter(DoubleFormatTypes.Distance);
        if (fControlPoint)
        {
            ptheightEditControl.ValueText = doubleFormatter.ToString(thisTraversal.StationPoint.Height, true, true);
        }
        else
        {
            if (traverse.TraversePointSets.Count() > 0)
            {
                ptheightEditControl.ValueText = doubleFormatter.ToString(traverse.TraversePointSets.Last().ForesightPoint.Height, true, true);
            }
        }
        panel.AddControl(ptheightEditControl);
        // OnValidateData compares only against the vertical item, so any other selection,
        // including none, is treated as slope height.
        comboBoxControl = UIFactory.CreateComboBoxControl();
        comboBoxControl.LabelText = SCS900Strings.Lbl_MeasurementMethod;
        comboBoxControl.AddItem(SCS900Strings.Item_SlopeHeight);
        comboBoxControl.AddItem(SCS900Strings.Item_VerticalHeight);
        panel.AddControl(comboBoxControl);
        return true;
    }

    /// <summary>
    /// Every keystroke unlinks the applied point, so a retyped name cannot carry a stale location
    /// into OnAction.
    /// </summary>
    private void ptnameEditControl_TextChanged(object sender, EventArgs e)
    {
        mEditPoint = null;
    }

    private void ptnameEditControl_ValueEdited(object sender, EventArgs e)
    {
        if (IsValidForPanel)
        {
            // The lookup uses the exact text. An unknown name leaves mEditPoint null and keeps the
            // name as typed.
            IGCPoint pointByName = InstrumentsInterface.m_theShapeObjectDB.GetPointByName(ptnameEditControl.ValueText.ToString());
            if (pointByName != null)
            {
                ApplyPoint(pointByName);
            }
            return;
        }
        if (InstrumentsInterface.m_theShapeObjectDB.GetPointByName(ptnameEditControl.ValueText.ToString()) != null)
        {
            string nextName = InstrumentsInterface.m_theShapeObjectDB.GetNextAvailablePointName(ptnameEditControl.ValueText.ToString());
            ptnameEditControl.ValueText = NLSmartString.FromFixedText(nextName);
            base.ShowErrorMessage(SCS900Strings.Err_PtNameExistsNextIsFormat(ptnameEditControl.ValueText));
        }
    }

    /// <summary>
    /// The point is assigned after the field is written. If that write raises TextChanged, the link
    /// therefore survives.
    /// </summary>
    protected virtual void ApplyPoint(IGCPoint inPoint)
    {
        ptnameEditControl.ValueText = NLSmartString.FromFixedText(inPoint.Name);
        mEditPoint = inPoint;
    }

    protected void OnNewPointClicked(object sender, EventArgs e)
    {
        // Only when the add-point workflow succeeds is the created point read back from its args
        // and applied.
        IWorkflow workflow = WorkflowManager.Instance.CreateWorkflow(WORKFLOW_TYPE.WF_ADD_GROUND_POINT);
        workflow.Args.SetData(StringDecoder.Decode("", 58059), 256u);
        workflow.Args.SetData(StringDecoder.Decode("", 62493), false);
        if (ExecuteWorkflow(workflow))
        {
            ApplyPoint(workflow.Args.GetData(StringDecoder.Decode("", 58503)) as IGCPoint);
        }
    }

    protected void OnPickPointClicked(object sender, EventArgs e)
    {
        // Selection uses the same filter value as the add workflow and disables measuring. The
        // chosen point returns in the args entry that was preset to null.
        IWorkflow workflow = WorkflowManager.Instance.CreateWorkflow(WORKFLOW_TYPE.WF_SELECT_OBJECTS);
        workflow.Args.SetData(StringDecoder.Decode("", 61660), 256u);
        workflow.Args.SetData(StringDecoder.Decode("", 63723), null);
        List<object> objects = new List<object>();
        workflow.Args.SetData(StringDecoder.Decode("", 57522), objects);
        SelectObjectsWorkflowArgs selectObjectsWorkflowArgs = (SelectObjectsWorkflowArgs)workflow.Args;
        selectObjectsWorkflowArgs.AllowPointMeasuring = false;
        if (ExecuteWorkflow(workflow))
        {
            ApplyPoint(workflow.Args.GetData(StringDecoder.Decode("", 63723)) as IGCPoint);
        }
        // Two args entries are reset after the workflow, whether or not the selection succeeded.
        workflow.Args.SetData(StringDecoder.Decode("", 57522), null);
        workflow.Args.SetData(StringDecoder.Decode("", 57735), null);
    }

    protected override bool OnValidateData(out NLSmartString errorMsg)
    {
        errorMsg = NLSmartString.Empty;
        IGCShapeObject shapeObject = null;
        // The point is looked up once and reused by every branch below.
        shapeObject = InstrumentsInterface.m_theShapeObjectDB.GetPointByName(ptnameEditControl.ValueText.ToString());
        // In remeasure mode and for later stations, the name is locked, so a match is simply
        // applied. Only the first station is validated against the database.
        if (fControlPoint)
        {
            if (shapeObject is IGCPoint)
            {
                ApplyPoint(shapeObject as IGCPoint);
            }
        }
        else if (traverse.TraversePointSets.Count() == 0)
        {
            // Rejects an empty name and the placeholder pick text.
            if (string.IsNullOrEmpty(ptnameEditControl.ValueText.ToString()) || SCS900Strings.Value_Pick.Equals(ptnameEditControl.ValueText))
            {
                errorMsg = SCS900Strings.Err_NotAValidValue;
                return false;
            }
            if (shapeObject is IGCPoint point)
            {
                // The first station is accepted only if it is a control point with a 3D location.
                if (!point.IsControlPoint() || !((INLPointLocation)point).Location.Is3d())
                {
                    errorMsg = SCS900Strings.Err_NotValidControlPoint;
                    return false;
                }
                ApplyPoint(point);
            }
            else if (shapeObject == null)
            {
                errorMsg = SCS900Strings.Err_ObjectNameDoesntExistFormat(ptnameEditControl.ValueText);
                return false;
            }
        }
        else if (shapeObject is IGCPoint)
        {
            ApplyPoint(shapeObject as IGCPoint);
        }
        if (ptheightEditControl.ValueText == NLSmartString.Empty)
        {
            errorMsg = SCS900Strings.Err_NotAValidValue;
            return false;
        }
        // min stays 0 for vertical height. For slope height, the formatter receives a MinValidator
        // holding the helper's minimum slope height.
        double min = 0.0;
        IDoubleFormatter doubleFormatter = Formatters.Instance.GetDoubleFormatter(DoubleFormatTypes.Distance);
        bool isSlopeHeight = true;
        if (comboBoxControl.SelectedItem == SCS900Strings.Item_VerticalHeight)
        {
            isSlopeHeight = false;
        }
        else
        {
            min = NLHelper.GetMinSlopeHeight();
            doubleFormatter = Formatters.Instance.GetDoubleFormatter(DoubleFormatTypes.Distance, new MinValidator<double>(min));
        }
        // The field is rewritten in formatted form before any conversion, so it keeps the slope
        // value as entered while mPtHeight holds the vertical equivalent.
        mPtHeight = doubleFormatter.FromString(ptheightEditControl.ValueText.ToString());
        ptheightEditControl.ValueText = doubleFormatter.ToString(mPtHeight, true, true);
        if (isSlopeHeight)
        {
            mPtHeight = NLHelper.ConvertSlopeToVerticalHeight(mPtHeight);
        }
        return true;
    }

    /// <summary>
    /// When leaving the panel, the face prompt workflow runs only if the instrument reports a
    /// vertical angle above π radians and has a servo.
    /// </summary>
    protected override void OnDestroyPanel()
    {
        if (InstrumentsInterface.TheInstruments.MeasureAngles(out var hAngle, out var vAngle, true) && vAngle > Math.PI && InstrumentsInterface.TheInstruments.HasServo)
        {
            IWorkflow workflow = WorkflowManager.Instance.CreateWorkflow(WORKFLOW_TYPE.WF_INSTRUMENT_FACE_PROMPT);
            workflow.Args.SetData(StringDecoder.Decode("", 63198), false);
            ExecuteWorkflow(workflow);
        }
    }

    protected override bool OnAction()
    {
        DetailedKnownPoint knownPoint = null;
        ShotDirection direction = default(ShotDirection);
        // A linked point supplies its stored location. Otherwise the typed name is used with an
        // invalid location, which is then filled in from the known detail.
        if (mEditPoint != null)
        {
            knownPoint = new DetailedKnownPoint(mEditPoint.Name, null, mPtHeight, direction, ((INLPointLocation)mEditPoint).Location);
            // When a non-first row is remeasured, KnownDetail is the previous set's foresight;
            // otherwise it is null.
            if (fControlPoint && ModifyingTraversal != null)
            {
                knownPoint.KnownDetail = ModifyingTraversal.ForesightPoint as TsSetupPoint;
            }
            else
            {
                knownPoint.KnownDetail = null;
            }
        }
        else
        {
            knownPoint = new DetailedKnownPoint(ptnameEditControl.ValueText.ToString(), null, mPtHeight, direction, NLLocation.GetInvalidLoc());
            if (fControlPoint && ModifyingTraversal != null)
            {
                knownPoint.KnownDetail = ModifyingTraversal.ForesightPoint as TsSetupPoint;
            }
            else if (traverse.TraversePointSets.Count() > 0)
            {
                knownPoint.KnownDetail = (traverse.TraversePointSets.Last().ForesightPoint as TsSetupPoint);
            }
            if (NLLocation.IsNullOrInvalid(knownPoint.Location))
            {
                knownPoint.Location = knownPoint.KnownDetail.Location;
            }
        }
        // Publishes the known point for later steps and records the station name as the last
        // station parameter.
        SetData(StringDecoder.Decode("", 58372), knownPoint);
        SetParamValue(TsSetupArgs.LastStationPt, NLSmartString.FromFixedText(knownPoint.PointName));
        return true;
    }
}
