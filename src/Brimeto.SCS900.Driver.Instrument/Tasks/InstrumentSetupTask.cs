/*
 * Builds and validates the instrument setup panel for one traverse step, with a backsight section
 * and a foresight section that each hold a point name, an angle-only checkbox, a target type, a
 * target height and an autolock checkbox. OnCreatePanel reads the traverse collection and any
 * previous and edited point sets from the task data, then prefills the controls in one of three
 * modes: editing an existing set, creating the first set, or continuing after earlier sets, where
 * the backsight is fixed to the last station. The select, pick and target buttons launch child
 * workflows whose results are written back into the point, prism info, prism mode and prism id
 * fields. OnValidateData checks names, control points and heights and converts slope heights to
 * vertical heights. OnAction then packs both shots into a RangePair stored in the task data, using
 * the target heights that only OnValidateData parses; until validation runs they stay at the
 * invalid-height sentinel.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Brimeto.Notelib;
using Brimeto.SCS900.Driver.Instrument;
using Brimeto.SCS900.Driver.Instrument.Workflows;
using Brimeto.SCS900.Framework.Converter;
using Brimeto.SCS900.Framework.Data;
using Brimeto.SCS900.Framework.Position;
using Brimeto.SCS900.Framework.Workflow;
using Brimeto.SCS900.Framework.WorkflowArgs;
using Brimeto.SCS900.Resources;
using Brimeto.SCS900.UI;

/// <summary>
/// Derives from PointNameHeightSetupTask and overrides the panel life cycle (create, validate,
/// action, destroy) for a two-shot traverse setup.
/// </summary>
internal class InstrumentSetupTask : PointNameHeightSetupTask
{
	/// <summary>
	/// Sentinel for a target height that has not been parsed yet; LoadPanelDefaults sets both
	/// heights to it, and validation skips the slope-to-vertical conversion when a parsed height
	/// equals it.
	/// </summary>
	private const double InvalidHeight = -9.99e+27;

	/// <summary>
	/// Backs IsValidForPanel; LoadPanelDefaults resets it to false, and AutoNameBlur reads it to
	/// choose between resolving the typed backsight name and proposing a fresh one.
	/// </summary>
	private bool isValidForPanel;
	private IGCStaticTextControl titleText;
	private IGCBitmapButtonControl settingsButton;
	private IGCCompoundControl titleBar;
	private IGCBitmapButtonControl backsightSelectButton;
	private IGCBitmapButtonControl backsightPickButton;
	private IGCEditableTextControl backsightNameText;
	private IGCEditableTextControl backsightHeightText;
	private IGCClickableTextControl backsightTargetText;
	private IGCBitmapButtonControl foresightSelectButton;
	private IGCBitmapButtonControl foresightPickButton;
	private IGCEditableTextControl foresightNameText;
	private IGCEditableTextControl foresightCodeText;
	private IGCEditableTextControl foresightHeightText;
	private IGCClickableTextControl foresightTargetText;
	private IGCCheckBoxGroupControl backsightAngleOnlyGroup;
	private IGCCheckBoxGroupControl foresightAngleOnlyGroup;
	private IGCCheckBoxGroupControl backsightAutoLockGroup;
	private IGCCheckBoxGroupControl foresightAutoLockGroup;
	private IGCComboBoxControl foresightPointTypeCombo;
	/// <summary>
	/// Database points chosen by select or pick, or resolved from the typed name during validation;
	/// when null, OnAction builds the shot from the typed name and an invalid location instead.
	/// </summary>
	private IGCPoint backsightPoint;
	private IGCPoint foresightPoint;
	/// <summary>
	/// Prism info, mode and id for each side, copied from the seeding setup point in OnCreatePanel
	/// or filled by LoadPrismConstants, and handed to ShotTargetInfo in OnAction.
	/// </summary>
	private ShotPrismInfo backsightPrismInfo;
	private ShotPrismInfo foresightPrismInfo;
	private InstrumentsInterface.PrismModes backsightPrismMode;
	private InstrumentsInterface.PrismModes foresightPrismMode;
	private int backsightPrismId;
	private int foresightPrismId;
	/// <summary>
	/// Indices returned by AddCheckBox; IsChecked and SetChecked need them to address the single
	/// box in each group.
	/// </summary>
	private int backsightAngleOnlyItem;
	private int foresightAngleOnlyItem;
	private int backsightAutoLockItem;
	private int foresightAutoLockItem;
	/// <summary>
	/// Heights in vertical terms once OnValidateData has parsed them; reflectorless slope heights
	/// are converted before being stored here.
	/// </summary>
	private double backsightTargetHeight;
	private double foresightTargetHeight;
	/// <summary>
	/// Fetched from the task data only while null, so a collection assigned before panel creation
	/// is kept.
	/// </summary>
	protected TraverseSetCollection traverseCollection;
	internal IGCExpandablePanel panel;
	internal IGCUIFactory uiFactory;
	/// <summary>
	/// previousPointSet supplies backsight details in edit mode; a non-null editedPointSet switches
	/// the whole panel into editing.
	/// </summary>
	private TraversePointSet previousPointSet;
	private TraversePointSet editedPointSet;
	private bool isEditing;
	/// <summary>
	/// Side that the change-target workflow applies to; the click handlers set it before launching,
	/// and LoadPrismConstants reads it when the workflow returns.
	/// </summary>
	private TSSetupPointType changingTargetType;

	public override NLSmartString TaskName
	{
		get
		{
			return SCS900Strings.Lbl_InstrumentSetup;
		}
	}

	public override bool IsValidForPanel
	{
		get
		{
			return isValidForPanel;
		}
	}

	public override WorkflowPanelTask.StatusItemVisible GetStatusItemVisibility()
	{
		return WorkflowPanelTask.StatusItemVisible.Instrument;
	}

	private IDoubleFormatter m_aDoubleFormatter = Formatters.Instance.GetDoubleFormatter(DoubleFormatTypes.Distance);

	public InstrumentSetupTask(IWorkflowArgs args)
		: base(args)
	{
		// The action button triggers OnAction, which measures both shots.
		SetActionButtonText(SCS900Strings.Btn_Measure);
	}

	/// <summary>
	/// Clears per-panel state so that recreating the panel does not carry over points, prism info
	/// or heights from an earlier display; the backsight prism mode restarts as a prism.
	/// </summary>
	private void LoadPanelDefaults()
	{
		this.backsightPoint = null;
		this.foresightPoint = null;
		this.backsightPrismInfo = null;
		this.foresightPrismInfo = null;
		this.backsightPrismMode = InstrumentsInterface.PrismModes.IM_PRISM;
		this.foresightPrismMode = 0;
		this.backsightTargetHeight = InvalidHeight;
		this.foresightTargetHeight = InvalidHeight;
		this.isEditing = false;
		this.isValidForPanel = false;
	}

	protected override bool OnCreatePanel(IGCExpandablePanel panel, IGCUIFactory UIFactory)
	{
		// Must run before the prefilling below, which overwrites some of these defaults from
		// existing setup points.
		LoadPanelDefaults();
		this.panel = panel;
		this.uiFactory = UIFactory;
		if (traverseCollection == null)
		{
			traverseCollection = base.GetData(StringDecoder.Decode("", 63060)) as TraverseSetCollection;
		}
		previousPointSet = base.GetData(StringDecoder.Decode("", 57641)) as TraversePointSet;
		editedPointSet = base.GetData(StringDecoder.Decode("", 57882)) as TraversePointSet;
		// The mere presence of an edited point set decides editing mode for every branch that
		// follows.
		if (editedPointSet != null)
		{
			isEditing = true;
		}
		// The standard title is hidden and replaced by a custom title bar holding the traverse
		// caption on the left and the settings button on the right.
		panel.ShouldHideTitle = true;

		base.UseTaskNameOnly(false);
		titleText = UIFactory.CreateStaticTextControl();
		titleText.StaticText = SCS900Strings.Workflow_TraverseMeasurement;
		titleText.TextFontType = UIFontType.Title;
		settingsButton = UIFactory.CreateBitmapButtonControl(UIBitmapButton.Settings);
		// The settings button opens the traverse measurement settings workflow through
		// OpenMeasDlg.
		settingsButton.Click += SetupPointMeas_Click;
		titleBar = UIFactory.CreateCompoundControl();
		titleBar.ShouldShowDivider = true;
		titleBar.AddLeftControl(titleText);
		titleBar.AddRightControl(settingsButton);
		panel.AddControl(titleBar);

		IGCStaticTextControl backsightSection = UIFactory.CreateStaticTextControl();
		backsightSection.StaticText = SCS900Strings.Lbl_BacksightPointSection;
		backsightSection.TextFontType = UIFontType.SectionHeader;
		panel.AddControl(backsightSection);

		backsightSelectButton = UIFactory.CreateBitmapButtonControl(UIBitmapButton.Select, false);
		backsightSelectButton.Click += OnSelectPointClicked;
		// The side tag in ApplicationData lets the shared select and pick handlers know which name
		// field and point field to fill.
		backsightSelectButton.ApplicationData = TSSetupPointType.TS_BACKSIGHT;
		backsightPickButton = UIFactory.CreateBitmapButtonControl(UIBitmapButton.Pick, false);
		backsightPickButton.Click += OnPickPointClicked2;
		backsightPickButton.ApplicationData = TSSetupPointType.TS_BACKSIGHT;

		backsightNameText = UIFactory.CreateEditableTextControl();
		backsightNameText.LabelText = SCS900Strings.Lbl_PointName;
		backsightNameText.ValueWidthType = UIControlWidthType.Wide;
		backsightNameText.ApplicationData = TSSetupPointType.TS_BACKSIGHT;
		// Editing shows the edited set's backsight read-only; on the first set the user must
		// choose the backsight through the select and pick buttons; otherwise the backsight is the
		// last set's station, locked. For example, with sets A and B already recorded, the name
		// shown is B's station point name.
		if (isEditing)
		{
			backsightNameText.ValueText = NLSmartString.FromFixedText(editedPointSet.BacksightPoint.PointName);
			backsightNameText.Enabled = false;
		}
		else if (traverseCollection.TraversePointSets.Count() == 0)
		{
			backsightNameText.AddBitmapButton(backsightSelectButton);
			backsightNameText.AddBitmapButton(backsightPickButton);
		}
		else
		{
			backsightNameText.ValueText = NLSmartString.FromFixedText(traverseCollection.TraversePointSets.Last().StationPoint.PointName);
			backsightNameText.Enabled = false;
		}
		panel.AddControl(backsightNameText);

		// Setup point whose target settings seed the backsight controls: the edited set's
		// backsight when editing, the last set's backsight when continuing, and null on the first
		// set.
		TsSetupPoint backsightSetupPoint = null;
		if (isEditing)
		{
			backsightSetupPoint = editedPointSet.BacksightPoint as TsSetupPoint;
		}
		else if (traverseCollection.TraversePointSets.Count() > 0)
		{
			backsightSetupPoint = traverseCollection.TraversePointSets.Last().BacksightPoint as TsSetupPoint;
		}

		backsightAngleOnlyGroup = UIFactory.CreateCheckBoxGroupControl();
		backsightAngleOnlyGroup.ItemClick += OnBacksightAngleOnlyClick;
		backsightAngleOnlyItem = backsightAngleOnlyGroup.AddCheckBox(SCS900Strings.Item_Ts_AngleOnly);
		panel.AddControl(backsightAngleOnlyGroup);
		// When editing, the box mirrors HasNoDesignElevation and is shown only if the backsight is
		// already angle-only or the edited set is the first one; when continuing it is hidden; on
		// the first set it is left as created.
		if (isEditing)
		{
			backsightAngleOnlyGroup.SetChecked(backsightAngleOnlyItem, backsightSetupPoint.HasNoDesignElevation);
			if (backsightSetupPoint.HasNoDesignElevation || editedPointSet == traverseCollection.TraversePointSets.First())
			{
				backsightAngleOnlyGroup.VisibleInLayout = true;
			}
			else
			{
				backsightAngleOnlyGroup.VisibleInLayout = false;
			}
		}
		else if (traverseCollection.TraversePointSets.Count() > 0)
		{
			backsightAngleOnlyGroup.VisibleInLayout = false;
		}

		backsightTargetText = UIFactory.CreateClickableTextControl();
		backsightTargetText.LabelText = SCS900Strings.Lbl_TargetType;
		// A custom prism shows its stored custom name, other types the instrument's prism name;
		// the prism info, mode and id are also copied so OnAction can reuse them if the user never
		// changes the target. An empty target text later makes validation open the change-target
		// workflow.
		if (backsightSetupPoint != null)
		{
			if (backsightSetupPoint.PrismInfo != null)
			{
				if (backsightSetupPoint.PrismInfo.ePrismType == PrismTypes.NLNR_CUSTOM)
				{
					backsightTargetText.ValueText = NLSmartString.FromFixedText(backsightSetupPoint.PrismInfo.sCustomPrismName);
				}
				else
				{
					backsightTargetText.ValueText = InstrumentsInterface.TheInstruments.GetPrismName(backsightSetupPoint.PrismInfo.ePrismType);
				}
				backsightPrismInfo = backsightSetupPoint.PrismInfo;
				backsightPrismMode = backsightSetupPoint.PrismMode;
				backsightPrismId = backsightSetupPoint.PrismId;
			}
			else
			{
				backsightTargetText.ValueText = NLSmartString.Empty;
			}
		}
		else
		{
			backsightTargetText.ValueText = NLSmartString.Empty;
		}
		backsightTargetText.ButtonClicked += BacksightTarget_Click;
		panel.AddControl(backsightTargetText);

		backsightHeightText = UIFactory.CreateEditableTextControl(true);
		backsightHeightText.LabelText = SCS900Strings.Lbl_TargetHeight;
		bool isSlopeHeight = false;
		// The label doubles as state: OnValidateData compares it against the slope-height string
		// to decide whether to apply the minimum slope height check.
		if (backsightPrismInfo != null && backsightPrismInfo.ePrismType == PrismTypes.NLNR_REFLECTORLESS_MODE)
		{
			backsightHeightText.LabelText = SCS900Strings.lbl_SlopeHeight;
			isSlopeHeight = true;
		}
		backsightHeightText.ValueWidthType = UIControlWidthType.Wide;
		IDoubleFormatter theDoubleFormatter = Formatters.Instance.GetDoubleFormatter(DoubleFormatTypes.X4Y4Z4);
		// Editing shows the stored backsight height; continuing shows the last station's height,
		// converted to a slope height when the target is reflectorless; on the first set the field
		// starts empty.
		if (isEditing)
		{
			backsightHeightText.ValueText = theDoubleFormatter.ToString(backsightSetupPoint.Height, true, true);
		}
		else if (traverseCollection.TraversePointSets.Count() > 0)
		{
			double stationHeight = traverseCollection.TraversePointSets.Last().StationPoint.Height;
			if (isSlopeHeight)
			{
				backsightHeightText.ValueText = theDoubleFormatter.ToString(NLHelper.ConvertVerticalToSlopeHeight(stationHeight), true, true);
			}
			else
			{
				backsightHeightText.ValueText = theDoubleFormatter.ToString(stationHeight, true, true);
			}
		}
		panel.AddControl(backsightHeightText);

		backsightAutoLockGroup = UIFactory.CreateCheckBoxGroupControl();
		backsightAutoLockItem = backsightAutoLockGroup.AddCheckBox(SCS900Strings.Btn_Autolock);
		// Autolock defaults to checked when there is no earlier setup point to copy it from.
		if (backsightSetupPoint != null)
		{
			backsightAutoLockGroup.SetChecked(backsightAutoLockItem, backsightSetupPoint.AutoLock);
		}
		else
		{
			backsightAutoLockGroup.SetChecked(backsightAutoLockItem, true);
		}
		panel.AddControl(backsightAutoLockGroup);

		IGCStaticTextControl foresightSection = UIFactory.CreateStaticTextControl();
		foresightSection.StaticText = SCS900Strings.Lbl_ForesightPointSection;
		foresightSection.TextFontType = UIFontType.SectionHeader;
		panel.AddControl(foresightSection);

		// The point type combo exists only when continuing without editing, so it stays null in
		// the other modes; every later read of it sits behind the same conditions or a null check.
		if (traverseCollection.TraversePointSets.Count() > 0 && !isEditing)
		{
			foresightPointTypeCombo = UIFactory.CreateComboBoxControl();
			foresightPointTypeCombo.LabelText = SCS900Strings.Lbl_PointType;
			foresightPointTypeCombo.AddItem(SCS900Strings.Item_NewPoint);
			foresightPointTypeCombo.AddItem(SCS900Strings.Item_ExistingPoint);
			foresightPointTypeCombo.OnSelectedItemChanged += FSPointType_Change;
			panel.AddControl(foresightPointTypeCombo);
		}

		// Seeds the foresight target controls from the edited set's foresight or, when continuing,
		// from the last set's foresight.
		TsSetupPoint foresightSetupPoint = null;
		if (isEditing)
		{
			foresightSetupPoint = editedPointSet.ForesightPoint as TsSetupPoint;
		}
		else if (traverseCollection.TraversePointSets.Count() > 0)
		{
			foresightSetupPoint = traverseCollection.TraversePointSets.Last().ForesightPoint as TsSetupPoint;
		}

		foresightNameText = UIFactory.CreateEditableTextControl();
		foresightNameText.LabelText = SCS900Strings.Lbl_PointName;
		foresightNameText.ValueWidthType = UIControlWidthType.Wide;
		foresightNameText.ApplicationData = TSSetupPointType.TS_BACKSIGHT;
		// The foresight name is prefilled and locked only while editing; otherwise it is typed, or
		// set through the buttons that InputSetup adds.
		if (isEditing)
		{
			foresightNameText.ValueText = NLSmartString.FromFixedText(foresightSetupPoint.PointName);
			foresightNameText.Enabled = false;
		}
		panel.AddControl(foresightNameText);

		foresightCodeText = UIFactory.CreateEditableTextControl();
		foresightCodeText.LabelText = SCS900Strings.Lbl_PointCode;
		foresightCodeText.ValueWidthType = UIControlWidthType.Wide;
		if (isEditing)
		{
			foresightCodeText.ValueText = NLSmartString.FromFixedText(foresightSetupPoint.PointCode);
		}
		// The code control is created in every mode because InputSetup inserts the name control
		// before it and toggles its visibility, but it is added to the panel only when not
		// editing.
		if (!isEditing)
		{
			panel.AddControl(foresightCodeText);
		}

		foresightAngleOnlyGroup = UIFactory.CreateCheckBoxGroupControl();
		foresightAngleOnlyGroup.ItemClick += OnForesightAngleOnlyClick;
		foresightAngleOnlyItem = foresightAngleOnlyGroup.AddCheckBox(SCS900Strings.Item_Ts_AngleOnly);
		if (isEditing)
		{
			foresightAngleOnlyGroup.SetChecked(foresightAngleOnlyItem, foresightSetupPoint.HasNoDesignElevation);
		}
		panel.AddControl(foresightAngleOnlyGroup);
		// Hidden by default; when editing it is shown only if the station and foresight both
		// matched control and the edited set is the last one, and InputSetup shows it for an
		// existing foresight point.
		foresightAngleOnlyGroup.VisibleInLayout = false;
		if (isEditing)
		{
			bool showAngleOnly = (editedPointSet.StationPoint as TsSetupPoint).ControlMatched
				&& foresightSetupPoint.ControlMatched
				&& editedPointSet == traverseCollection.TraversePointSets.Last();
			if (showAngleOnly)
			{
				foresightAngleOnlyGroup.VisibleInLayout = true;
			}
		}

		foresightTargetText = UIFactory.CreateClickableTextControl();
		foresightTargetText.LabelText = SCS900Strings.Lbl_TargetType;
		// Same target seeding as the backsight: the text comes from the custom name or the prism
		// name, and the prism info, mode and id are copied into the foresight fields.
		if (foresightSetupPoint != null)
		{
			if (foresightSetupPoint.PrismInfo != null)
			{
				if (foresightSetupPoint.PrismInfo.ePrismType == PrismTypes.NLNR_CUSTOM)
				{
					foresightTargetText.ValueText = NLSmartString.FromFixedText(foresightSetupPoint.PrismInfo.sCustomPrismName);
				}
				else
				{
					foresightTargetText.ValueText = InstrumentsInterface.TheInstruments.GetPrismName(foresightSetupPoint.PrismInfo.ePrismType);
				}
				foresightPrismInfo = foresightSetupPoint.PrismInfo;
				foresightPrismMode = foresightSetupPoint.PrismMode;
				foresightPrismId = foresightSetupPoint.PrismId;
			}
			else
			{
				foresightTargetText.ValueText = NLSmartString.Empty;
			}
		}
		else
		{
			foresightTargetText.ValueText = NLSmartString.Empty;
		}
		foresightTargetText.ButtonClicked += ForesightTarget_Click;
		panel.AddControl(foresightTargetText);

		// As for the backsight, a reflectorless foresight target relabels the height as a slope
		// height, which validation later reads back.
		foresightHeightText = UIFactory.CreateEditableTextControl(true);
		foresightHeightText.LabelText = SCS900Strings.Lbl_TargetHeight;
		if (foresightPrismInfo != null && foresightPrismInfo.ePrismType == PrismTypes.NLNR_REFLECTORLESS_MODE)
		{
			foresightHeightText.LabelText = SCS900Strings.lbl_SlopeHeight;
		}
		foresightHeightText.ValueWidthType = UIControlWidthType.Wide;
		if (isEditing)
		{
			foresightHeightText.ValueText = theDoubleFormatter.ToString(foresightSetupPoint.Height, true, true);
		}
		panel.AddControl(foresightHeightText);

		foresightAutoLockGroup = UIFactory.CreateCheckBoxGroupControl();
		foresightAutoLockItem = foresightAutoLockGroup.AddCheckBox(SCS900Strings.Btn_Autolock);
		// Autolock defaults to checked when there is no earlier foresight point to copy it from.
		if (foresightSetupPoint != null)
		{
			foresightAutoLockGroup.SetChecked(foresightAutoLockItem, foresightSetupPoint.AutoLock);
		}
		else
		{
			foresightAutoLockGroup.SetChecked(foresightAutoLockItem, true);
		}
		panel.AddControl(foresightAutoLockGroup);
		return true;
	}

	/// <summary>
	/// Rebuilds the foresight name control, because the select and pick buttons can only be added
	/// to a fresh control; the old one is removed and disposed first, so any text typed into it is
	/// lost.
	/// </summary>
	private void InputSetup()
	{
		panel.RemoveControl(foresightNameText);
		((IDisposable)foresightNameText).Dispose();
		foresightNameText = uiFactory.CreateEditableTextControl();
		foresightNameText.LabelText = SCS900Strings.Lbl_PointName;
		foresightNameText.ValueWidthType = UIControlWidthType.Wide;
		foresightSelectButton = uiFactory.CreateBitmapButtonControl(UIBitmapButton.Select, false);
		foresightSelectButton.Click += OnSelectPointClicked;
		foresightSelectButton.ApplicationData = TSSetupPointType.TS_FORESIGHT;
		foresightPickButton = uiFactory.CreateBitmapButtonControl(UIBitmapButton.Pick, false);
		foresightPickButton.Click += OnPickPointClicked2;
		foresightPickButton.ApplicationData = TSSetupPointType.TS_FORESIGHT;

		// Existing point mode adds side-tagged select and pick buttons, shows angle-only and hides
		// the code; new point mode drops any chosen point, hides angle-only and shows the code
		// field.
		if (foresightPointTypeCombo.SelectedItem == SCS900Strings.Item_ExistingPoint)
		{
			foresightNameText.AddBitmapButton(foresightSelectButton);
			foresightNameText.AddBitmapButton(foresightPickButton);
			foresightAngleOnlyGroup.VisibleInLayout = true;
			foresightCodeText.VisibleInLayout = false;
		}
		else if (foresightPointTypeCombo.SelectedItem == SCS900Strings.Item_NewPoint)
		{
			foresightPoint = null;
			foresightAngleOnlyGroup.VisibleInLayout = false;
			foresightCodeText.VisibleInLayout = true;
		}

		// Restores the name only if a point is still held and existing point mode is selected; new
		// point mode has just cleared foresightPoint, so it never restores there.
		if (foresightPoint != null && foresightPointTypeCombo.SelectedItem == SCS900Strings.Item_ExistingPoint)
		{
			foresightNameText.ValueText = NLSmartString.FromFixedText(foresightPoint.Name);
		}
		// Inserting before the code control keeps the name field in its original position within
		// the foresight section.
		panel.AddControlBefore(foresightNameText, foresightCodeText);
	}

	private void FSPointType_Change(object sender, EventArgs e)
	{
		this.InputSetup();
		// Redraws the panel so the replaced control and the changed visibilities take effect.
		base.RefreshPanelDisplay(true);
	}

	/// <summary>
	/// Returns the result of ExecuteWorkflow, which OnAction uses to abort when the settings are
	/// still undefined and the dialog returns false.
	/// </summary>
	private bool OpenMeasDlg()
	{
		return base.ExecuteWorkflow(WorkflowManager.Instance.CreateWorkflow(WORKFLOW_TYPE.TRAVERSE_MEASUREMENT_SETTINGS));
	}

	private void SetupPointMeas_Click(object sender, EventArgs e)
	{
		this.OpenMeasDlg();
	}

	private void EnableBacksightTarget(bool bEnabled)
	{
		backsightHeightText.Enabled = bEnabled;
		backsightTargetText.Enabled = bEnabled;
	}

	/// <summary>
	/// Checking angle-only disables the height and target controls for that side, and
	/// OnValidateData skips the height and target checks while the box is checked.
	/// </summary>
	private void OnBacksightAngleOnlyClick(int nItem)
	{
		bool bAngleOnly = backsightAngleOnlyGroup.IsChecked(backsightAngleOnlyItem);
		EnableBacksightTarget(!bAngleOnly);
	}

	private void EnableForesightTarget(bool bEnabled)
	{
		foresightHeightText.Enabled = bEnabled;
		foresightTargetText.Enabled = bEnabled;
	}

	private void OnForesightAngleOnlyClick(int nItem)
	{
		bool bAngleOnly = foresightAngleOnlyGroup.IsChecked(foresightAngleOnlyItem);
		EnableForesightTarget(!bAngleOnly);
	}

	/// <summary>
	/// Completion callback of the change-target workflow. It first shows the new target's name on
	/// the side given by changingTargetType, then creates prism info if needed and stores the type;
	/// for a known type it also takes the constant from the instrument, zeroes the offset, keeps a
	/// custom name and relabels the height field.
	/// </summary>
	private void LoadPrismConstants()
	{
		if (ChangeTargetArgs.GetChangeTargetType == PrismTypes.NLNR_CUSTOM)
		{
			switch (changingTargetType)
			{
				case TSSetupPointType.TS_BACKSIGHT:
					backsightTargetText.ValueText = ChangeTargetArgs.CustomTargetName.Value;
					break;
				case TSSetupPointType.TS_FORESIGHT:
					foresightTargetText.ValueText = ChangeTargetArgs.CustomTargetName.Value;
					break;
			}
		}
		else
		{
			switch (changingTargetType)
			{
				case TSSetupPointType.TS_BACKSIGHT:
					backsightTargetText.ValueText = InstrumentsInterface.TheInstruments.GetPrismName(ChangeTargetArgs.GetChangeTargetType);
					break;
				case TSSetupPointType.TS_FORESIGHT:
					foresightTargetText.ValueText = InstrumentsInterface.TheInstruments.GetPrismName(ChangeTargetArgs.GetChangeTargetType);
					break;
			}
		}

		// The prism mode and target id are taken from the instrument's current state even when the
		// type is unknown, so these two are refreshed on every change.
		switch (changingTargetType)
		{
			case TSSetupPointType.TS_BACKSIGHT:
				if (backsightPrismInfo == null)
				{
					backsightPrismInfo = new ShotPrismInfo();
				}
				backsightPrismInfo.ePrismType = (PrismTypes)ChangeTargetArgs.ChangeTargetType.IntValue;
				if (backsightPrismInfo.ePrismType != PrismTypes.NLNR_UNKNOWN_PRISM)
				{
					backsightPrismInfo.dPrismConstant = InstrumentsInterface.TheInstruments.GetPrismConstant(backsightPrismInfo.ePrismType);
					backsightPrismInfo.dPrismOffset = 0d;
					if (backsightPrismInfo.ePrismType == PrismTypes.NLNR_CUSTOM)
					{
						backsightPrismInfo.sCustomPrismName = ChangeTargetArgs.CustomTargetName.StringValue;
					}
					// Switching the label between slope height and target height decides whether
					// validation later applies the minimum slope check and the slope-to-vertical
					// conversion.
					if (backsightPrismInfo.ePrismType == PrismTypes.NLNR_REFLECTORLESS_MODE)
					{
						backsightHeightText.LabelText = SCS900Strings.lbl_SlopeHeight;
					}
					else
					{
						backsightHeightText.LabelText = SCS900Strings.Lbl_TargetHeight;
					}
				}
				backsightPrismMode = InstrumentsInterface.TheInstruments.GetCurrentPrismMode();
				backsightPrismId = InstrumentsInterface.TheInstruments.GetCurrentTargetId();
				break;
			case TSSetupPointType.TS_FORESIGHT:
				if (foresightPrismInfo == null)
				{
					foresightPrismInfo = new ShotPrismInfo();
				}
				foresightPrismInfo.ePrismType = (PrismTypes)ChangeTargetArgs.ChangeTargetType.IntValue;
				if (foresightPrismInfo.ePrismType != PrismTypes.NLNR_UNKNOWN_PRISM)
				{
					foresightPrismInfo.dPrismConstant = InstrumentsInterface.TheInstruments.GetPrismConstant(foresightPrismInfo.ePrismType);
					foresightPrismInfo.dPrismOffset = 0d;
					if (foresightPrismInfo.ePrismType == PrismTypes.NLNR_CUSTOM)
					{
						foresightPrismInfo.sCustomPrismName = ChangeTargetArgs.CustomTargetName.StringValue;
					}
					if (foresightPrismInfo.ePrismType == PrismTypes.NLNR_REFLECTORLESS_MODE)
					{
						foresightHeightText.LabelText = SCS900Strings.lbl_SlopeHeight;
					}
					else
					{
						foresightHeightText.LabelText = SCS900Strings.Lbl_TargetHeight;
					}
				}
				foresightPrismMode = InstrumentsInterface.TheInstruments.GetCurrentPrismMode();
				foresightPrismId = InstrumentsInterface.TheInstruments.GetCurrentTargetId();
				break;
		}
	}

	private void OpenChangeTarget()
	{
		IWorkflow theWorkflow = WorkflowManager.Instance.CreateWorkflow(WORKFLOW_TYPE.CHANGE_TARGET);
		// LoadPrismConstants is handed to ExecuteWorkflow as the callback, so it depends on
		// changingTargetType having been set by the caller.
		base.ExecuteWorkflow(theWorkflow, new Action(LoadPrismConstants));
	}

	/// <summary>
	/// Besides the button, OnValidateData calls this with null arguments when the backsight target
	/// is still empty.
	/// </summary>
	private void BacksightTarget_Click(object sender, EventArgs e)
	{
		changingTargetType = TSSetupPointType.TS_BACKSIGHT;
		OpenChangeTarget();
	}

	private void ForesightTarget_Click(object sender, EventArgs e)
	{
		changingTargetType = TSSetupPointType.TS_FORESIGHT;
		OpenChangeTarget();
	}

	/// <summary>
	/// Writes the point's name into the field for the given side and keeps the point; theSetupPoint
	/// must be non-null because its Name is read, and a side value other than the two handled ones
	/// changes nothing.
	/// </summary>
	protected void SetPickedPoint(IGCPoint theSetupPoint, TSSetupPointType eSetupPointType)
	{
		if (eSetupPointType == TSSetupPointType.TS_BACKSIGHT)
		{
			backsightNameText.ValueText = NLSmartString.FromFixedText(theSetupPoint.Name);
			backsightPoint = theSetupPoint;
		}
		if (eSetupPointType == TSSetupPointType.TS_FORESIGHT)
		{
			foresightNameText.ValueText = NLSmartString.FromFixedText(theSetupPoint.Name);
			foresightPoint = theSetupPoint;
		}
	}

	/// <summary>
	/// Reads the side from the sending button's ApplicationData, so the sender must be a bitmap
	/// button tagged with a TSSetupPointType or the cast throws.
	/// </summary>
	private void ClearData(object sender, EventArgs e)
	{
		TSSetupPointType eSetupPointType = (TSSetupPointType)((IGCBitmapButtonControl)sender).ApplicationData;
		switch (eSetupPointType)
		{
			case TSSetupPointType.TS_BACKSIGHT:
				backsightPoint = null;
				return;
			case TSSetupPointType.TS_FORESIGHT:
				foresightPoint = null;
				return;
		}
	}

	/// <summary>
	/// For the backsight, a valid panel resolves the typed name to an existing point, while
	/// otherwise a name that is already taken is replaced by the next available name with an error
	/// message. For the foresight, existing point mode resolves the name, and otherwise, outside
	/// editing, a taken name is replaced the same way.
	/// </summary>
	private void AutoNameBlur(object sender, EventArgs e)
	{
		TSSetupPointType eSetupPointType = (TSSetupPointType)((IGCBitmapButtonControl)sender).ApplicationData;
		switch (eSetupPointType)
		{
			case TSSetupPointType.TS_BACKSIGHT:
				if (IsValidForPanel)
				{
					IGCPoint thePoint = InstrumentsInterface.m_theShapeObjectDB.GetPointByName(backsightNameText.ValueText.ToString());
					if (thePoint != null)
					{
						SetPickedPoint(thePoint, eSetupPointType);
					}
				}
				else if (InstrumentsInterface.m_theShapeObjectDB.GetPointByName(backsightNameText.ValueText.ToString()) != null)
				{
					string newPtName = InstrumentsInterface.m_theShapeObjectDB.GetNextAvailablePointName(backsightNameText.ValueText.ToString());
					backsightNameText.ValueText = NLSmartString.FromFixedText(newPtName);
					base.ShowErrorMessage(SCS900Strings.Err_PtNameExistsNextIsFormat(backsightNameText.ValueText));
				}
				break;
			case TSSetupPointType.TS_FORESIGHT:
				if (foresightPointTypeCombo != null && foresightPointTypeCombo.SelectedItem == SCS900Strings.Item_ExistingPoint)
				{
					IGCPoint thePoint = InstrumentsInterface.m_theShapeObjectDB.GetPointByName(foresightNameText.ValueText.ToString());
					if (thePoint != null)
					{
						SetPickedPoint(thePoint, eSetupPointType);
					}
				}
				else if (!isEditing && InstrumentsInterface.m_theShapeObjectDB.GetPointByName(foresightNameText.ValueText.ToString()) != null)
				{
					string newPtName = InstrumentsInterface.m_theShapeObjectDB.GetNextAvailablePointName(foresightNameText.ValueText.ToString());
					foresightNameText.ValueText = NLSmartString.FromFixedText(newPtName);
					base.ShowErrorMessage(SCS900Strings.Err_PtNameExistsNextIsFormat(foresightNameText.ValueText));
				}
				break;
		}
	}

	/// <summary>
	/// Launches the point attribute name selection workflow with two preset arguments, and only on
	/// success reads the chosen point from its arguments and assigns it to the side tagged on the
	/// sender.
	/// </summary>
	protected void OnPickPointClicked2(object sender, EventArgs e)
	{
		IWorkflow workflow = WorkflowManager.Instance.CreateWorkflow(WORKFLOW_TYPE.POINT_ATTRIBUTE_NAME_SELECT);
		workflow.Args.SetData(StringDecoder.Decode("", 58059), 256u);
		workflow.Args.SetData(StringDecoder.Decode("", 62493), false);
		if (base.ExecuteWorkflow(workflow))
		{
			TSSetupPointType eSetupPointType = (TSSetupPointType)((IGCBitmapButtonControl)sender).ApplicationData;
			SetPickedPoint(workflow.Args.GetData(StringDecoder.Decode("", 58503)) as IGCPoint, eSetupPointType);
		}
	}

	/// <summary>
	/// Runs the shape and point selection with an empty object list and point measuring disabled;
	/// on success the selected point is assigned to the sender's side.
	/// </summary>
	protected void OnSelectPointClicked(object sender, EventArgs e)
	{
		IWorkflow theWorkflow = WorkflowManager.Instance.CreateWorkflow(WORKFLOW_TYPE.SHAPE_AND_POINT_SELECT);
		theWorkflow.Args.SetData(StringDecoder.Decode("", 61660), 256u);
		theWorkflow.Args.SetData(StringDecoder.Decode("", 63723), null);
		List<object> objects = new List<object>();
		theWorkflow.Args.SetData(StringDecoder.Decode("", 57522), objects);
		((SelectObjectsWorkflowArgs)theWorkflow.Args).AllowPointMeasuring = false;
		TSSetupPointType eSetupPointType = (TSSetupPointType)((IGCBitmapButtonControl)sender).ApplicationData;
		if (base.ExecuteWorkflow(theWorkflow))
		{
			SetPickedPoint(theWorkflow.Args.GetData(StringDecoder.Decode("", 63723)) as IGCPoint, eSetupPointType);
		}
		// The list arguments are cleared after the workflow whatever its result, so the selection
		// list is not kept in the arguments.
		theWorkflow.Args.SetData(StringDecoder.Decode("", 57522), null);
		theWorkflow.Args.SetData(StringDecoder.Decode("", 57735), null);
	}

	/// <summary>
	/// Runs ordered checks and returns false at the first failure with errorMsg set; some failures
	/// instead rewrite the name with a suggested name or open the change-target workflow with an
	/// empty message. On success both target heights hold vertical values ready for OnAction.
	/// </summary>
	protected override bool OnValidateData(out NLSmartString errorMsg)
	{
		errorMsg = NLSmartString.Empty;
		IDoubleFormatter theDoubleFormatter = Formatters.Instance.GetDoubleFormatter(DoubleFormatTypes.X4Y4Z4);

		IGCShapeObject stationPoint = InstrumentsInterface.m_theShapeObjectDB.GetPointByName(backsightNameText.ValueText.ToString());
		// In edit mode the typed backsight name, which is locked, is resolved here so OnAction
		// receives the database point.
		if (isEditing && stationPoint is IGCPoint)
		{
			backsightPoint = stationPoint as IGCPoint;
		}
		// Only on the first set is the backsight chosen by the user, so only then must its name be
		// non-empty, differ from the Pick placeholder and resolve to a control point with a 3D
		// location.
		if (traverseCollection.TraversePointSets.Count() == 0)
		{
			if (string.IsNullOrEmpty(backsightNameText.ValueText.ToString()) || SCS900Strings.Value_Pick.Equals(backsightNameText.ValueText))
			{
				errorMsg = SCS900Strings.Err_NotAValidValue;
				return false;
			}
			if (stationPoint is IGCPoint)
			{
				IGCPoint thePoint = stationPoint as IGCPoint;
				if (!thePoint.IsControlPoint() || !thePoint.Location.Is3d())
				{
					errorMsg = SCS900Strings.Err_NotValidControlPoint;
					return false;
				}
				// A point picked earlier is kept; the resolved point fills the field only when
				// none is held.
				if (backsightPoint == null)
				{
					backsightPoint = thePoint;
				}
			}
			else if (stationPoint == null)
			{
				errorMsg = SCS900Strings.Err_ObjectNameDoesntExistFormat(backsightNameText.ValueText);
				return false;
			}
		}

		// Unless angle-only, a height is required, and an empty target opens the change-target
		// workflow and fails without a message so the user can pick one first.
		if (!backsightAngleOnlyGroup.IsChecked(backsightAngleOnlyItem))
		{
			if (backsightHeightText.ValueText == NLSmartString.Empty)
			{
				errorMsg = SCS900Strings.Err_NotAValidValue;
				return false;
			}
			if (backsightTargetText.ValueText.IsEmpty())
			{
				this.BacksightTarget_Click(null, null);
				return false;
			}
			// Parsing and then formatting again writes the canonical text back into the field; a
			// reflectorless height is then converted from slope to vertical, except when it equals
			// the sentinel.
			backsightTargetHeight = theDoubleFormatter.FromString(backsightHeightText.ValueText.ToString());
			backsightHeightText.ValueText = theDoubleFormatter.ToString(backsightTargetHeight, true, true);
			if (backsightPrismInfo.ePrismType == PrismTypes.NLNR_REFLECTORLESS_MODE && backsightTargetHeight != InvalidHeight)
			{
				backsightTargetHeight = NLHelper.ConvertSlopeToVerticalHeight(backsightTargetHeight);
			}
		}

		IGCShapeObject theForesightObject = InstrumentsInterface.m_theShapeObjectDB.GetPointByName(foresightNameText.ValueText.ToString());
		// In edit mode the locked foresight name is resolved to its database point when one
		// exists.
		if (isEditing)
		{
			if (theForesightObject is IGCPoint)
			{
				foresightPoint = theForesightObject as IGCPoint;
			}
		}
		else if (traverseCollection.TraversePointSets.Count() > 0 && foresightPointTypeCombo.SelectedItem == SCS900Strings.Item_ExistingPoint)
		{
			if (string.IsNullOrEmpty(foresightNameText.ValueText.ToString()) || SCS900Strings.Value_Pick.Equals(foresightNameText.ValueText))
			{
				errorMsg = SCS900Strings.Err_NotAValidValue;
				return false;
			}
			if (theForesightObject is IGCPoint)
			{
				IGCPoint theForesightPoint = theForesightObject as IGCPoint;
				if (!theForesightPoint.IsControlPoint() || !theForesightPoint.Location.Is3d())
				{
					errorMsg = SCS900Strings.Err_NotValidControlPoint;
					return false;
				}
				if (foresightPoint == null)
				{
					foresightPoint = theForesightPoint;
				}
			}
			else if (theForesightObject == null)
			{
				errorMsg = SCS900Strings.Err_ObjectNameDoesntExistFormat(foresightNameText.ValueText);
				return false;
			}
		}

		// New point mode requires a name that matches no earlier foresight in the collection and
		// no point already in the database. On a clash the message names the clash and the
		// suggestion, and the suggestion is written into the field so submitting again can pass.
		if (!isEditing && traverseCollection.TraversePointSets.Count() > 0 && foresightPointTypeCombo.SelectedItem == SCS900Strings.Item_NewPoint)
		{
			theForesightObject = InstrumentsInterface.m_theShapeObjectDB.GetPointByName(foresightNameText.ValueText.ToString());
			if (string.IsNullOrEmpty(foresightNameText.ValueText.ToString()) || SCS900Strings.Value_Pick.Equals(foresightNameText.ValueText))
			{
				errorMsg = SCS900Strings.Err_NotAValidValue;
				return false;
			}
			foreach (ITSTraversePointSet pointSet in traverseCollection.TraversePointSets)
			{
				string foresightName = pointSet.ForesightPoint.PointName;
				if (foresightName.ToString().Equals(foresightNameText.ValueText.ToString()))
				{
					// If the typed name already equals the next available name for the clashing
					// point, suggesting it again would return the same text, so the name is
					// incremented instead.
					if (foresightNameText.ValueText.ToString().Equals(InstrumentsInterface.m_theShapeObjectDB.GetNextAvailablePointName(foresightName)))
					{
						errorMsg = SCS900Strings.Err_Next_PointFormat(NLSmartString.FromFixedText(foresightName), NLSmartString.FromFixedText(InstrumentsInterface.m_theShapeObjectDB.IncrementPointName(foresightName)));
						foresightNameText.ValueText = NLSmartString.FromFixedText(InstrumentsInterface.m_theShapeObjectDB.IncrementPointName(foresightName));
						return false;
					}
					errorMsg = SCS900Strings.Err_Next_PointFormat(NLSmartString.FromFixedText(foresightName), NLSmartString.FromFixedText(InstrumentsInterface.m_theShapeObjectDB.GetNextAvailablePointName(foresightName)));
					foresightNameText.ValueText = NLSmartString.FromFixedText(InstrumentsInterface.m_theShapeObjectDB.GetNextAvailablePointName(foresightName));
					return false;
				}
			}
			// A database point with the typed name gets the same treatment: the suggestion is
			// built from that point's string form and written into the field.
			if (theForesightObject is IGCPoint)
			{
				IGCPoint fs = theForesightObject as IGCPoint;
				if (fs != null)
				{
					errorMsg = SCS900Strings.Err_Next_PointFormat(NLSmartString.FromFixedText(fs.ToString()), NLSmartString.FromFixedText(InstrumentsInterface.m_theShapeObjectDB.GetNextAvailablePointName(fs.ToString())));
					foresightNameText.ValueText = NLSmartString.FromFixedText(InstrumentsInterface.m_theShapeObjectDB.GetNextAvailablePointName(fs.ToString()));
					return false;
				}
			}
		}

		// When a slope height is shown, the text is parsed again through a formatter bounded below
		// by the minimum slope height.
		if (backsightHeightText.LabelText == SCS900Strings.lbl_SlopeHeight)
		{
			double minSlopeHeight = NLHelper.GetMinSlopeHeight();
			IDoubleFormatter newDoubleFormatter = Formatters.Instance.GetDoubleFormatter(DoubleFormatTypes.X4Y4Z4, new MinValidator<double>(minSlopeHeight));
			newDoubleFormatter.FromString(backsightHeightText.ValueText.ToString());
		}
		if (foresightHeightText.LabelText == SCS900Strings.lbl_SlopeHeight)
		{
			double minSlopeHeight = NLHelper.GetMinSlopeHeight();
			IDoubleFormatter newDoubleFormatter = Formatters.Instance.GetDoubleFormatter(DoubleFormatTypes.X4Y4Z4, new MinValidator<double>(minSlopeHeight));
			newDoubleFormatter.FromString(foresightHeightText.ValueText.ToString());
		}

		// A foresight name is required in every mode, including editing and the first set.
		if (foresightNameText.ValueText == NLSmartString.Empty)
		{
			errorMsg = SCS900Strings.Err_NotAValidValue;
			return false;
		}
		// The same height and target rules as the backsight apply unless the foresight is
		// angle-only, including the slope-to-vertical conversion for a reflectorless target.
		if (!foresightAngleOnlyGroup.IsChecked(foresightAngleOnlyItem))
		{
			if (foresightHeightText.ValueText == NLSmartString.Empty)
			{
				errorMsg = SCS900Strings.Err_NotAValidValue;
				return false;
			}
			if (foresightTargetText.ValueText.IsEmpty())
			{
				this.ForesightTarget_Click(null, null);
				return false;
			}
			foresightTargetHeight = theDoubleFormatter.FromString(foresightHeightText.ValueText.ToString());
			foresightHeightText.ValueText = theDoubleFormatter.ToString(foresightTargetHeight, true, true);
			if (foresightPrismInfo.ePrismType == PrismTypes.NLNR_REFLECTORLESS_MODE && foresightTargetHeight != InvalidHeight)
			{
				foresightTargetHeight = NLHelper.ConvertSlopeToVerticalHeight(foresightTargetHeight);
			}
		}
		return true;
	}

	protected override void OnDestroyPanel()
	{
	}

	/// <summary>
	/// Ensures traverse settings exist, opening the settings workflow when they do not and aborting
	/// if it returns false. It then builds the backsight and foresight shots with their targets and
	/// stores them as a RangePair in the task data, and returns true.
	/// </summary>
	protected override bool OnAction()
	{
		if (!TraverseMeasurementSettingsArgs.AreSettingsDefined.BoolValue)
		{
			if (!this.OpenMeasDlg())
			{
				return false;
			}
		}
		RangePair shots = new RangePair();
		DetailedSetupPoint BsShotInfo;
		DetailedSetupPoint FsShotInfo;
		if (backsightPoint != null)
		{
			// With a known backsight point, details come only from the previous set while editing;
			// otherwise they are left null.
			BsShotInfo = new DetailedSetupPoint(true, backsightPoint.Name, null, backsightPoint.Location);
			if (isEditing && previousPointSet != null)
			{
				BsShotInfo.Details = previousPointSet.StationPoint as TsSetupPoint;
			}
			else
			{
				BsShotInfo.Details = null;
			}
		}
		else
		{
			// Without a point, the shot is built from the typed name; its details come from the
			// previous set when editing, or from the last set's station when continuing.
			BsShotInfo = new DetailedSetupPoint(true, backsightNameText.ValueText.ToString(), null, NLLocation.GetInvalidLoc());
			if (isEditing && previousPointSet != null)
			{
				BsShotInfo.Details = previousPointSet.StationPoint as TsSetupPoint;
			}
			else if (traverseCollection.TraversePointSets.Count() > 0)
			{
				BsShotInfo.Details = traverseCollection.TraversePointSets.Last().StationPoint as TsSetupPoint;
			}
			// The invalid placeholder location is replaced by the location held in the details.
			if (NLLocation.IsNullOrInvalid(BsShotInfo.Location))
			{
				BsShotInfo.Location = BsShotInfo.Details.Location;
			}
		}
		// The validated vertical height is stored in the prism info; when there is no prism info,
		// the shot's target is built with null.
		if (backsightPrismInfo != null)
		{
			backsightPrismInfo.dTargetHeight = backsightTargetHeight;
		}
		BsShotInfo.Target = new ShotTargetInfo(backsightAngleOnlyGroup.IsChecked(backsightAngleOnlyItem), backsightAutoLockGroup.IsChecked(backsightAutoLockItem), backsightPrismMode, backsightPrismId, backsightPrismInfo);
		shots.First = BsShotInfo;

		if (foresightPoint != null)
		{
			// The point's Description attribute fills the same slot that carries the typed code
			// for a new foresight point.
			string psDescription = (string)foresightPoint[PointAttributes.Description];
			FsShotInfo = new DetailedSetupPoint(false, foresightPoint.Name, psDescription, foresightPoint.Location);
		}
		else
		{
			FsShotInfo = new DetailedSetupPoint(false, foresightNameText.ValueText.ToString(), foresightCodeText.ValueText.ToString(), NLLocation.GetInvalidLoc());
		}
		if (foresightPrismInfo != null)
		{
			foresightPrismInfo.dTargetHeight = foresightTargetHeight;
		}
		FsShotInfo.Target = new ShotTargetInfo(foresightAngleOnlyGroup.IsChecked(foresightAngleOnlyItem), foresightAutoLockGroup.IsChecked(foresightAutoLockItem), foresightPrismMode, foresightPrismId, foresightPrismInfo);
		// The foresight shot never carries setup details, unlike the backsight.
		FsShotInfo.Details = null;
		shots.Second = FsShotInfo;
		base.SetData(StringDecoder.Decode("", 63398), shots);
		return true;
	}
}
