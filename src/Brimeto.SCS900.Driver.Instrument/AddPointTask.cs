/*
 * Builds the panel that adds a point to the total-station setup list, or edits the point in
 * SetupPoint, and turns what the user entered into a setup point with its target settings.
 * OnCreatePanel creates the controls and attaches them to combo items, so each point type and each
 * measurement method shows only its own fields. Typing, picking or choosing a name can load a
 * database point into m_pointReferredTo, which fills and locks the coordinate fields.
 * OnValidateData parses the heights into fields that OnAction reads, so validation must run before
 * the action. OnAction then builds the target info, updates or appends the setup point, and writes
 * the DR values back to the workflow parameters.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Brimeto.Notelib;
using Brimeto.SCS900.Driver.Instrument.Workflows;
using Brimeto.SCS900.Framework.Data;
using Brimeto.SCS900.Framework.WorkflowArgs;
using Brimeto.SCS900.Framework.Converter;
using Brimeto.SCS900.Framework.Position;
using Brimeto.SCS900.UI;
using Brimeto.SCS900.UI.GridControl;
using Brimeto.SCS900.Resources;
using Brimeto.SCS900.Framework.Workflow;

namespace Brimeto.SCS900.Driver.Instrument
{
    /// <summary>
    /// Setup task for one instrument, backsight or foresight point. The point name and coordinate
    /// controls exist only when SetupPoint is null; otherwise only the measurement or instrument
    /// height controls are built.
    /// </summary>
    internal class AddPointTask : DrSetupTask
    {
        /// <summary>
        /// Sentinel stored in place of a value that was not entered or does not apply, such as
        /// missing northing and easting, a blank elevation, or the target height of an angle-only
        /// shot.
        /// </summary>
        private const double InvalidValue = -9.99e+27;

        /// <summary>
        /// Selecting an item in this combo shows the controls that LayoutPanelControls attached to
        /// that item.
        /// </summary>
        protected IGCComboBoxControl PointTypeCombo;
        protected IGCBitmapButtonControl PickPointButton;
        protected IGCBitmapButtonControl ChoosePointButton;
        protected IGCEditableTextControl PointNameField;
        protected IGCEditableTextControl PointCodeField;
        protected IGCEditableTextControl NorthingField;
        protected IGCEditableTextControl EastingField;
        protected IGCEditableTextControl ElevationField;
        protected IGCCompoundControl MeasurementCompound;
        protected IGCStaticTextControl InstrumentInfoText;
        protected IGCEditableTextControl InstrumentHeightField;
        protected IGCComboBoxControl MeasureMethodCombo;
        protected IGCStaticTextControl MeasurementInfoText;
        protected IGCComboBoxControl MeasureModeCombo;
        protected IGCClickableTextControl PrismTargetText;
        protected IGCCheckBoxGroupControl AutolockCheckGroup;
        protected IGCCheckBoxGroupControl AngleOnlyCheckGroup;
        protected IGCEditableTextControl TargetHeightField;
        protected IGCButtonGroupControl UseLastSettingsGroup;
        /// <summary>
        /// Database point whose coordinates fill the fields. It is null while the user types
        /// coordinates by hand, and it is cleared on every change to the name text.
        /// </summary>
        private IGCPoint m_pointReferredTo;
        /// <summary>
        /// Target chosen in the change-target workflow or loaded from earlier settings. It is null
        /// until one is set, and OnAction writes the validated target height into it.
        /// </summary>
        protected ShotPrismInfo PrismInfo;
        /// <summary>
        /// PrismMode and TargetId come from the instrument after a target change, or from loaded
        /// target info, and are passed on into the new target info.
        /// </summary>
        protected InstrumentsInterface.PrismModes PrismMode;
        protected int TargetId;
        /// <summary>
        /// These indices are the values AddItem returned and are compared with SelectedIndex.
        /// InstrumentPointIndex is set only when the list has no instrument point yet.
        /// </summary>
        protected int InstrumentPointIndex;
        protected int BacksightIndex;
        protected int ForesightIndex;
        protected int AngleOnlyIndex;
        protected int AutolockIndex;
        protected int StandingIndex;
        protected int DrIndex;
        protected int DrTargetIndex;
        /// <summary>
        /// Instrument height and its direction, parsed by OnValidateData and read by OnAction for
        /// an instrument point.
        /// </summary>
        private double m_instrumentHeight;
        private ShotDirection m_instrumentHeightDirection;
        /// <summary>
        /// Target height in vertical terms, or InvalidValue when the active height field is
        /// disabled. OnValidateData sets it.
        /// </summary>
        private double m_measuredToHeight;
        /// <summary>
        /// DR values read from TsSetupArgs when the panel is created. In this class they are
        /// assigned only there, so OnAction writes the same values back.
        /// </summary>
        private double m_drTargetHeight;
        private bool m_useWeakSignal;
        private double m_maxDRDistance;
        private double m_minDRDistance;
        private double m_stdError;
        private SetupPointTable m_setupPoints;

        /// <summary>
        /// A non-null value switches OnCreatePanel, OnValidateData and OnAction from adding a point
        /// to editing this one.
        /// </summary>
        public virtual ITSSetupPoint SetupPoint
        {
            get
            {
                return null;
            }
        }

        /// <summary>
        /// When true, the name field gets the pick and choose buttons, a typed name of an existing
        /// point loads that point, and OnAction appends new points to the database. When false, a
        /// name that already exists is replaced with the next free name.
        /// </summary>
        public virtual bool CreatesPoint
        {
            get
            {
                return true;
            }
        }

        public override NLSmartString TaskName
        {
            get { return SCS900Strings.Btn_AddPoint; }
        }

        /// <summary>
        /// Compares against the instrument point label, so backsight, foresight and any other
        /// selection all count as a target point.
        /// </summary>
        private bool IsTargetPoint
        {
            get { return PointTypeCombo.SelectedItem != SCS900Strings.Lbl_InstrumentPt; }
        }

        public AddPointTask(IWorkflowArgs args)
            : base(args)
        {
        }

        #region Create Panel

        /// <summary>
        /// Resets the point and prism state and loads the DR defaults, then builds every control.
        /// LayoutPanelControls runs last because it attaches controls created throughout this
        /// method.
        /// </summary>
        protected override bool OnCreatePanel(IGCExpandablePanel panel, IGCUIFactory UIFactory)
        {
            UseTaskNameOnly(true);

            // The panel starts with no referred point and no target, so validation asks for a
            // target until one is chosen or loaded.
            m_pointReferredTo = null;
            PrismInfo = null;
            // Later code uses m_setupPoints without null checks, so the workflow data must hold a
            // SetupPointTable here.
            m_setupPoints = GetData(WDATA.SetupPoints) as SetupPointTable;

            m_drTargetHeight = TsSetupArgs.LastDRTargetHt.DoubleValue;
            m_useWeakSignal = TsSetupArgs.UseWeakSignal.BoolValue;
            m_maxDRDistance = TsSetupArgs.LastDrMaxDist.DoubleValue;
            m_minDRDistance = TsSetupArgs.LastDrMinDist.DoubleValue;
            m_stdError = TsSetupArgs.LastDrStdDev.DoubleValue;

            if (SetupPoint == null)
            {
                PointTypeCombo = UIFactory.CreateComboBoxControl();
                PointTypeCombo.LabelText = SCS900Strings.Lbl_PointType;

                // The instrument point option is offered only while the list has none.
                // LayoutPanelControls repeats the same test before attaching controls to
                // InstrumentPointIndex.
                if (!m_setupPoints.HasInstrumentPoint())
                {
                    InstrumentPointIndex = PointTypeCombo.AddItem(SCS900Strings.Lbl_InstrumentPt);
                }

                BacksightIndex = PointTypeCombo.AddItem(SCS900Strings.ReptRec_Backsight);
                ForesightIndex = PointTypeCombo.AddItem(SCS900Strings.ReptRec_Foresight);

                // Backsight is preselected whether or not the instrument point option exists.
                PointTypeCombo.SelectedIndex = BacksightIndex;

                PickPointButton = UIFactory.CreateBitmapButtonControl(UIBitmapButton.RightArrow32, false);
                PickPointButton.Click += OnPickPointClicked;
                ChoosePointButton = UIFactory.CreateBitmapButtonControl(UIBitmapButton.Memo, false);
                ChoosePointButton.Click += OnChoosePointClicked;

                PointNameField = UIFactory.CreateEditableTextControl();
                PointNameField.LabelText = SCS900Strings.Lbl_PointName;

                // Without CreatesPoint there are no pick or choose buttons, so the name can only
                // be typed.
                if (CreatesPoint)
                {
                    PointNameField.AddBitmapButton(PickPointButton);
                    PointNameField.AddBitmapButton(ChoosePointButton);
                }

                PointNameField.ValueWidthType = UIControlWidthType.UseAllSpace;
                // TextChanged clears and unlocks the fields on every change to the text.
                // ValueEdited runs the database lookup in OnPointNameEdited.
                PointNameField.TextChanged += OnPointNameChanged;
                PointNameField.ValueEdited += OnPointNameEdited;

                PointCodeField = UIFactory.CreateEditableTextControl();
                PointCodeField.LabelText = SCS900Strings.Lbl_PointCode;
                PointCodeField.ValueWidthType = UIControlWidthType.UseAllSpace;
                NorthingField = UIFactory.CreateEditableTextControl();
                NorthingField.LabelText = SCS900Strings.Lbl_Northing;
                NorthingField.ValueWidthType = UIControlWidthType.UseAllSpace;
                EastingField = UIFactory.CreateEditableTextControl();
                EastingField.LabelText = SCS900Strings.Lbl_Easting;
                EastingField.ValueWidthType = UIControlWidthType.UseAllSpace;
                ElevationField = UIFactory.CreateEditableTextControl();
                ElevationField.LabelText = SCS900Strings.Lbl_Elevation;
                ElevationField.ValueWidthType = UIControlWidthType.UseAllSpace;
            }

            MeasurementCompound = UIFactory.CreateCompoundControl();
            MeasurementInfoText = UIFactory.CreateStaticTextControl();
            MeasurementInfoText.StaticText = SCS900Strings.Lbl_MeasurementInfo;
            MeasurementInfoText.TextFontType = UIFontType.Field;

            // The use-last-settings button appears only when earlier target info is stored under
            // TsSetupResults; OnAction stores it there.
            if (GetData(WDATA.TsSetupResults) != null)
            {
                IGCStaticTextControl editeMethodLabel = UIFactory.CreateStaticTextControl();
                editeMethodLabel.StaticText = NLSmartString.FromFixedText(GRIDLABELS.MeasMethod);

                MeasurementCompound.AddLeftControl(editeMethodLabel);

                UseLastSettingsGroup = UIFactory.CreateButtonGroupControl();
                UseLastSettingsGroup.AddButton(SCS900Strings.Lbl_UseLastSettings, UseLstSettingButtonClick);
                MeasurementCompound.AddRightControl(UseLastSettingsGroup);
            }

            AngleOnlyCheckGroup = UIFactory.CreateCheckBoxGroupControl();
            // Toggling angle only enables or disables the target height controls through
            // EnableTargetHeightUI.
            AngleOnlyCheckGroup.ItemClick += OnTargetSneakModeChanged;

            // The checkbox for toggling angle only mode.
            AngleOnlyIndex = AngleOnlyCheckGroup.AddCheckBox(SCS900Strings.Item_Ts_AngleOnly);

            MeasureModeCombo = UIFactory.CreateComboBoxControl();
            MeasureModeCombo.OnSelectedItemChanged += OnMeasurementMethodChanged;
            MeasureModeCombo.LabelText = SCS900Strings.Lbl_MeasurementMethod;

            // Each measurement method gets its own set of controls attached below, and OnAction
            // branches on these same indices.
            StandingIndex = MeasureModeCombo.AddItem(SCS900Strings.Lbl_Standing);
            DrIndex = MeasureModeCombo.AddItem(SCS900Strings.Lbl_DR);
            DrTargetIndex = MeasureModeCombo.AddItem(SCS900Strings.Menu_DR_Target);

            TargetHeightField = UIFactory.CreateEditableTextControl(true);
            TargetHeightField.LabelText = SCS900Strings.Lbl_TargetHeight;
            TargetHeightField.ValueWidthType = UIControlWidthType.UseAllSpace;

            PrismTargetText = UIFactory.CreateClickableTextControl();
            PrismTargetText.LabelText = SCS900Strings.Lbl_TargetType;
            PrismTargetText.ValueText = NLSmartString.Empty;
            PrismTargetText.ButtonClicked += OnTargetTypeClicked;

            AutolockCheckGroup = UIFactory.CreateCheckBoxGroupControl();
            AutolockIndex = AutolockCheckGroup.AddCheckBox(SCS900Strings.Btn_Autolock);

            IGCUIControl[] children = CreateControls(UIFactory, true);

            // Copies the DR controls without OffsetText, so plain DR hides the offset while DR
            // target shows all of them. This matches OnAction, where only DR target passes
            // LastDrOffset.
            List<IGCUIControl> pntTypeCbChildren = new List<IGCUIControl>();

            for (int i = 0; i < children.Count(); i++)
            {
                if (children[i] == OffsetText)
                {
                    continue;
                }

                pntTypeCbChildren.Add(children[i]);
            }

            // A standing shot needs only the target height, the target type and autolock.
            MeasureModeCombo.AttachControls(StandingIndex, new IGCUIControl[] { TargetHeightField, PrismTargetText, AutolockCheckGroup });
            MeasureModeCombo.AttachControls(DrTargetIndex, children);
            MeasureModeCombo.AttachControls(DrIndex, pntTypeCbChildren.ToArray());

            InstrumentInfoText = UIFactory.CreateStaticTextControl();
            InstrumentInfoText.StaticText = SCS900Strings.Lbl_InstrumentInfo;
            InstrumentInfoText.TextFontType = UIFontType.Field;

            InstrumentHeightField = UIFactory.CreateEditableTextControl(true);
            InstrumentHeightField.LabelText = SCS900Strings.Lbl_InstrumentHeight;
            InstrumentHeightField.ValueWidthType = UIControlWidthType.UseAllSpace;

            MeasureMethodCombo = UIFactory.CreateComboBoxControl();
            MeasureMethodCombo.LabelText = SCS900Strings.Lbl_MeasurementMethod;
            MeasureMethodCombo.AddItem(SCS900Strings.Item_VerticalHeight);
            MeasureMethodCombo.AddItem(SCS900Strings.Item_SlopeHeight);

            LayoutPanelControls(panel);

            // Brings the enabled state of the height controls in line with the checkbox before the
            // panel is shown.
            bool isAngleOnly = AngleOnlyCheckGroup.IsChecked(AngleOnlyIndex);
            EnableTargetHeightUI(!isAngleOnly);

            return true;
        }

        #endregion

        #region Control Events

        /// <summary>
        /// Also covers TargetHeightText and OffsetText, the DR height and offset fields. When a
        /// height field is disabled, OnValidateData records InvalidValue for that height.
        /// </summary>
        private void EnableTargetHeightUI(bool enable)
        {
            TargetHeightField.Enabled = enable;
            PrismTargetText.Enabled = enable;
            TargetHeightText.Enabled = enable;
            OffsetText.Enabled = enable;
        }

        /// <summary>
        /// Runs on any item click in the angle-only group and reads only the angle-only box, so the
        /// height controls are enabled exactly when angle only is unchecked.
        /// </summary>
        private void OnTargetSneakModeChanged(int controlIndex)
        {
            bool isChecked = AngleOnlyCheckGroup.IsChecked(AngleOnlyIndex);
            EnableTargetHeightUI(!isChecked);
        }

        /// <summary>
        /// Attaches the point fields to each point type item. Backsight and foresight get the same
        /// measurement controls, while the instrument point gets the instrument height and method
        /// controls instead.
        /// </summary>
        protected virtual void LayoutPanelControls(IGCExpandablePanel panel)
        {
            // A coordinate order of 1 puts northing above easting; any other value puts easting
            // first.
            bool northingFirst = OpenWOWorkflowArgs.CoordinateOrder.IntValue == 1;

            if (!m_setupPoints.HasInstrumentPoint())
            {
                PointTypeCombo.AttachControls(InstrumentPointIndex,
                                              new IGCUIControl[]
                                              {
                                                  PointNameField,
                                                  PointCodeField,
                                                  northingFirst ? NorthingField : EastingField,
                                                  northingFirst ? EastingField : NorthingField,
                                                  ElevationField,
                                                  InstrumentInfoText,
                                                  InstrumentHeightField,
                                                  MeasureMethodCombo
                                              });
            }

            PointTypeCombo.AttachControls(BacksightIndex,
                                          new IGCUIControl[]
                                          {
                                              PointNameField,
                                              PointCodeField,
                                              northingFirst ? NorthingField : EastingField,
                                              northingFirst ? EastingField : NorthingField,
                                              ElevationField,
                                              MeasurementInfoText,
                                              MeasurementCompound,
                                              AngleOnlyCheckGroup,
                                              MeasureModeCombo
                                          });

            PointTypeCombo.AttachControls(ForesightIndex,
                                          new IGCUIControl[]
                                          {
                                              PointNameField,
                                              PointCodeField,
                                              northingFirst ? NorthingField : EastingField,
                                              northingFirst ? EastingField : NorthingField,
                                              ElevationField,
                                              MeasurementInfoText,
                                              MeasurementCompound,
                                              AngleOnlyCheckGroup,
                                              MeasureModeCombo
                                          });

            panel.AddControl(PointTypeCombo);
        }

        /// <summary>
        /// Dropping the referred point on any name change keeps coordinates loaded for one name
        /// from staying with another name.
        /// </summary>
        private void OnPointNameChanged(object sender, EventArgs e)
        {
            PointCodeField.ValueText = NLSmartString.Empty;
            NorthingField.ValueText = NLSmartString.Empty;
            EastingField.ValueText = NLSmartString.Empty;
            ElevationField.ValueText = NLSmartString.Empty;

            PointCodeField.Enabled = true;
            NorthingField.Enabled = true;
            EastingField.Enabled = true;
            ElevationField.Enabled = true;

            m_pointReferredTo = null;
        }

        #endregion

        /// <summary>
        /// With CreatesPoint, an existing name loads that point. Without it, an existing name is
        /// replaced and reported, because such a point must have a new name.
        /// </summary>
        private void OnPointNameEdited(object sender, EventArgs e)
        {
            if (CreatesPoint)
            {
                IGCPoint point = InstrumentsInterface.m_theShapeObjectDB.GetPointByName(PointNameField.ValueText.ToString());

                if (point != null)
                {
                    UpdateUiPointReferredTo(point);
                }

                // An unknown name leaves the fields as typed, and OnAction later creates a
                // database point for it.
                return;
            }

            if (InstrumentsInterface.m_theShapeObjectDB.GetPointByName(PointNameField.ValueText.ToString()) != null)
            {
                string name
                    = InstrumentsInterface.m_theShapeObjectDB.GetNextAvailablePointName
                      (PointNameField.ValueText.ToString());

                PointNameField.ValueText = NLSmartString.FromFixedText(name);

                ShowErrorMessage(SCS900Strings.Err_PtNameExistsNextIsFormat
                                 (PointNameField.ValueText));
            }
        }

        /// <summary>
        /// Sets the name first: if that assignment raises TextChanged, OnPointNameChanged clears
        /// the fields and the reference, and the lines after it refill them and set
        /// m_pointReferredTo last.
        /// </summary>
        private void UpdateUiPointReferredTo(IGCPoint pt)
        {
            PointNameField.ValueText = NLSmartString.FromFixedText(pt.Name);

            // The code comes from the Description attribute; the as cast gives null when that
            // attribute is not a string.
            PointCodeField.ValueText = NLSmartString.FromFixedText(pt[PointAttributes.Description] as string);

            // Northing is shown from y, easting from x and elevation from z, each with its own
            // formatter.
            NorthingField.ValueText
                = Formatters.Instance.GetDoubleFormatter(DoubleFormatTypes.Northing).ToString(pt.Location.y, true, true);

            EastingField.ValueText
                = Formatters.Instance.GetDoubleFormatter(DoubleFormatTypes.Easting).ToString(pt.Location.x, true, true);

            ElevationField.ValueText
                = Formatters.Instance.GetDoubleFormatter(DoubleFormatTypes.Elevation).ToString(pt.Location.z, true, true);

            // Locked fields ensure GetLocation and validation use the database point's values, not
            // edited text.
            NorthingField.Enabled = false;
            EastingField.Enabled = false;
            ElevationField.Enabled = false;
            PointCodeField.Enabled = false;

            m_pointReferredTo = pt;
        }

        /// <summary>
        /// Every type except foresight passes the fixed filter 385u; foresight passes
        /// uint.MaxValue, which has every bit set. IsTargetPoint is passed along so the selection
        /// workflow knows the point type.
        /// </summary>
        private void OnChoosePointClicked(object sender, EventArgs e)
        {
            bool needsControlPoint = PointTypeCombo.SelectedItem != SCS900Strings.ReptRec_Foresight;

            IWorkflow workflow = WorkflowManager.Instance.CreateWorkflow(WORKFLOW_TYPE.SelectPoint);

            workflow.Args.SetData(WDATA.PointFilter, needsControlPoint ? 385u : uint.MaxValue);
            workflow.Args.SetData(WDATA.IsTargetPoint, IsTargetPoint);

            // The fields change only when the selection workflow reports success.
            if (ExecuteWorkflow(workflow))
            {
                UpdateUiPointReferredTo(workflow.Args.GetData(WDATA.SelectedPoint) as IGCPoint);
            }
        }

        /// <summary>
        /// Opens object selection with the instrument point as reference location, or an invalid
        /// location if there is none. The locations of all points already in the setup list are
        /// passed as excluded.
        /// </summary>
        private void OnPickPointClicked(object sender, EventArgs e)
        {
            bool needsControlPoint = PointTypeCombo.SelectedItem != SCS900Strings.ReptRec_Foresight;

            IWorkflow workflow = WorkflowManager.Instance.CreateWorkflow(WORKFLOW_TYPE.SelectObjects);

            workflow.Args.SetData(WDATA.ObjectFilter, needsControlPoint ? 385u : uint.MaxValue);
            workflow.Args.SetData(WDATA.Pt, null);
            workflow.Args.SetData(WDATA.ReferenceLocation,
                                  m_setupPoints.FindInstrumentPoint() != null
                                      ? m_setupPoints.FindInstrumentPoint().Location
                                      : NLLocation.GetInvalidLoc());

            List<object> locations = new List<object>();

            for (int i = 0; i < m_setupPoints.DataTable.Rows.Count; i++)
            {
                locations.Add(m_setupPoints.GetElementAt(i).Location);
            }

            workflow.Args.SetData(WDATA.ExcludedLocations, locations);

            ((SelectObjectsWorkflowArgs)workflow.Args).AllowPointMeasuring = false;

            if (ExecuteWorkflow(workflow))
            {
                UpdateUiPointReferredTo(workflow.Args.GetData(WDATA.Pt) as IGCPoint);
            }

            // Clears the reference and excluded locations once the workflow has finished, whatever
            // its result.
            workflow.Args.SetData(WDATA.ExcludedLocations, null);
            workflow.Args.SetData(WDATA.ReferenceLocation, null);
        }

        private void OnMeasurementMethodChanged(object sender, EventArgs eventArgs)
        {
            RefreshPanelLayout();
        }

        /// <summary>
        /// Overridable hook for method changes; here it only redraws the panel.
        /// </summary>
        protected virtual void RefreshPanelLayout()
        {
            RefreshPanelDisplay();
        }

        /// <summary>
        /// Runs after the change-target workflow. The displayed name is a custom name or the
        /// instrument's prism name. A new PrismInfo is built from the chosen type, and for any type
        /// but None it gets the instrument's prism constant and a zero offset.
        /// </summary>
        private void OnTargetChanged()
        {
            PrismTypes targetType = ChangeTargetArgs.GetChangeTargetType;

            if (targetType != PrismTypes.CustomOffset)
            {
                PrismTargetText.ValueText = InstrumentsInterface.TheInstruments.GetPrismName(ChangeTargetArgs.GetChangeTargetType);
            }
            else
            {
                PrismTargetText.ValueText = ChangeTargetArgs.CustomTargetName.Value;
            }

            PrismInfo = new ShotPrismInfo();
            PrismInfo.ePrismType = (PrismTypes)ChangeTargetArgs.ChangeTargetType.IntValue;

            if (PrismInfo.ePrismType != PrismTypes.None)
            {
                PrismInfo.dPrismConstant = InstrumentsInterface.TheInstruments.GetPrismConstant(PrismInfo.ePrismType);
                PrismInfo.dPrismOffset = 0d;

                if (PrismInfo.ePrismType == PrismTypes.CustomOffset)
                {
                    PrismInfo.sCustomPrismName = ChangeTargetArgs.CustomTargetName.StringValue;
                }

                // A vertical elevation rod is entered as a slope height; OnValidateData converts
                // it back to vertical.
                if (PrismInfo.ePrismType == PrismTypes.VerticalElevationRod)
                {
                    TargetHeightField.LabelText = SCS900Strings.lbl_SlopeHeight;
                }
                else
                {
                    TargetHeightField.LabelText = SCS900Strings.Lbl_TargetHeight;
                }
            }

            // Read from the instrument after every target change, including the None type.
            PrismMode = InstrumentsInterface.TheInstruments.GetCurrentPrismMode();
            TargetId = InstrumentsInterface.TheInstruments.GetCurrentTargetId();
        }

        private void OnTargetTypeClicked(object sender, EventArgs e)
        {
            IWorkflow workflow = WorkflowManager.Instance.CreateWorkflow(WORKFLOW_TYPE.ChangeTarget);
            ExecuteWorkflow(workflow, OnTargetChanged);
        }

        protected void ShowInstrumentHeight(double height, ShotDirection direction)
        {
            // A vertical direction selects the vertical height item; any other direction selects
            // slope height.
            InstrumentHeightField.ValueText = Formatters.Instance.GetDoubleFormatter(DoubleFormatTypes.Height).ToString(height);

            MeasureMethodCombo.SelectedItem = direction == ShotDirection.Vertical
                                                  ? SCS900Strings.Item_VerticalHeight
                                                  : SCS900Strings.Item_SlopeHeight;
        }

        /// <summary>
        /// Calculated target info selects DR or DR target and fills the DR fields. Shot target info
        /// selects standing and fills the target fields. A null argument leaves the panel
        /// unchanged.
        /// </summary>
        protected void LoadTargetInfo(TargetInfo targetInfo)
        {
            if (targetInfo == null)
            {
                return;
            }

            CalculatedTargetInfo calculatedInfo = targetInfo as CalculatedTargetInfo;

            if (calculatedInfo != null)
            {
                PrismMode = calculatedInfo.PrismMode;
                TargetId = calculatedInfo.TargetId;

                // Only MEASUREMODE.DR selects plain DR; any other mode selects DR target and also
                // shows the offset.
                if (calculatedInfo.MeasureMode == MEASUREMODE.DR)
                {
                    MeasureModeCombo.SetSelectedIndexAndRefresh(DrIndex);
                }
                else
                {
                    MeasureModeCombo.SetSelectedIndexAndRefresh(DrTargetIndex);
                    OffsetText.ValueText = Formatters.Instance.GetDoubleFormatter(DoubleFormatTypes.Dist).ToString(calculatedInfo.DrOffset, true, true);
                }

                TargetHeightText.ValueText = Formatters.Instance.GetDoubleFormatter(DoubleFormatTypes.Height).ToString(calculatedInfo.TargetHeight, true, true);
                WeakSignalBoxes.SetChecked(0, calculatedInfo.UseWeakSignal);
                MinDistanceText.ValueText = Formatters.Instance.GetDoubleFormatter(DoubleFormatTypes.Dist).ToString(calculatedInfo.DrMinDistance, true, true);
                MaxDistanceText.ValueText = Formatters.Instance.GetDoubleFormatter(DoubleFormatTypes.Dist).ToString(calculatedInfo.DrMaxDistance, true, true);
                StdDevText.ValueText = Formatters.Instance.GetDoubleFormatter(DoubleFormatTypes.Dist).ToString(calculatedInfo.DrStdDev, true, true);
            }
            else
            {
                ShotTargetInfo shotInfo = targetInfo as ShotTargetInfo;

                AngleOnlyCheckGroup.SetChecked(AngleOnlyIndex, shotInfo.IsAngleOnly);
                MeasureModeCombo.SetSelectedIndexAndRefresh(StandingIndex);

                double targetHeight = shotInfo.TargetHeight;

                // Stored heights are vertical, so a vertical elevation rod shows its height
                // converted to slope, the reverse of the conversion in OnValidateData.
                if (shotInfo.ShotPrismInfo != null && shotInfo.ShotPrismInfo.ePrismType == PrismTypes.VerticalElevationRod)
                {
                    targetHeight = NLHelper.ConvertVerticalToSlopeHeight(targetHeight);
                    TargetHeightField.LabelText = SCS900Strings.lbl_SlopeHeight;
                }
                else
                {
                    TargetHeightField.LabelText = SCS900Strings.Lbl_TargetHeight;
                }

                TargetHeightField.ValueText = Formatters.Instance.GetDoubleFormatter(DoubleFormatTypes.Height).ToString(targetHeight, true, true);

                if (shotInfo.ShotPrismInfo == null)
                {
                    PrismTargetText.ValueText = NLSmartString.Empty;
                }
                else if (shotInfo.ShotPrismInfo.ePrismType == PrismTypes.CustomOffset)
                {
                    PrismTargetText.ValueText = NLSmartString.FromFixedText(shotInfo.ShotPrismInfo.sCustomPrismName);
                }
                else
                {
                    PrismTargetText.ValueText = InstrumentsInterface.TheInstruments.GetPrismName(shotInfo.ShotPrismInfo.ePrismType);
                }

                AutolockCheckGroup.SetChecked(AutolockIndex, shotInfo.ShouldUseAutolock);

                if (shotInfo.ShotPrismInfo != null)
                {
                    // Builds a new instance, so when OnAction writes the target height into
                    // PrismInfo it changes that instance and not the stored prism info.
                    PrismInfo = new ShotPrismInfo(shotInfo.ShotPrismInfo);
                }
                else
                {
                    PrismInfo = null;
                }

                PrismMode = shotInfo.PrismMode;
                TargetId = shotInfo.TargetId;
            }

            // Sets angle only from the base TargetInfo, so both branches end with the stored
            // value.
            AngleOnlyCheckGroup.SetChecked(AngleOnlyIndex, targetInfo.IsAngleOnly);
        }

        /// <summary>
        /// Fills the panel from the stored TsSetupResults, updates the height controls for angle
        /// only, redraws and scrolls to the bottom.
        /// </summary>
        private void LoadLastSettings()
        {
            TargetInfo targetInfo = GetData(WDATA.TsSetupResults) as TargetInfo;

            LoadTargetInfo(targetInfo);
            EnableTargetHeightUI(!targetInfo.IsAngleOnly);
            RefreshPanelDisplay();
            ScrollToBottom();
        }

        #region OnValidateData

        /// <summary>
        /// In add mode it checks, in this order, a non-empty name, a database lookup when all
        /// coordinates are blank, a valid name, that the name is not already in the list, control
        /// point rules and a usable location. It then parses the instrument height, or validates
        /// the DR fields, or the standing target height, and stores the results for OnAction.
        /// </summary>
        protected override bool OnValidateData(out NLSmartString errorMsg)
        {
            errorMsg = null;

            if (SetupPoint == null)
            {
                if (PointNameField.ValueText.IsEmpty())
                {
                    errorMsg = SCS900Strings.Err_ValueCannotBeEmpty;
                    return false;
                }

                // When all three coordinates are blank, the lookup that editing the name would
                // trigger runs here, so a typed name of an existing point still loads its
                // coordinates.
                if (NorthingField.ValueText.IsEmpty() && EastingField.ValueText.IsEmpty() &&
                                                         ElevationField.ValueText.IsEmpty())
                {
                    OnPointNameEdited(null, null);
                }

                // Ensure the point name is valid
                if (InstrumentsInterface.m_theShapeObjectDB.IsValidPointName
                    (PointNameField.ValueText.ToString(), true) == false)
                {
                    errorMsg = InstrumentsInterface.m_theShapeObjectDB.InvalidNameMsg
                               (SCS900Strings.Substring_Point);

                    return false;
                }

                // Make sure the point is added only once
                if (m_setupPoints.ContainsPointName(PointNameField.ValueText.ToString()) == true)
                {
                    errorMsg = SCS900Strings.Msg_SelectedPtInListFormat(PointNameField.ValueText);
                    return false;
                }

                if (CreatesPoint)
                {
                    // Make sure the control point is a true controlPt
                    if (m_pointReferredTo != null)
                    {
                        if (m_pointReferredTo.IsControlPoint() == false)
                        {
                            if (PointTypeCombo.SelectedItem != SCS900Strings.ReptRec_Foresight)
                            {
                                errorMsg = SCS900Strings.Err_NotControlPointForNM;
                                return false;
                            }
                        }
                    }

                    NLLocation location = GetLocation();

                    // An instrument point whose location is one-dimensional is rejected.
                    if (PointTypeCombo.SelectedItem == SCS900Strings.Lbl_InstrumentPt)
                    {
                        if (location.Is1d())
                        {
                            errorMsg = SCS900Strings.Err_NotAValidValue;
                            return false;
                        }
                    }
                }
            }

            bool isInstrPt;

            if (SetupPoint != null)
            {
                isInstrPt = SetupPoint.PointType == TSSetupPointType.InstrumentPoint;
            }
            else
            {
                isInstrPt = PointTypeCombo.SelectedItem == SCS900Strings.Lbl_InstrumentPt;
            }

            // An instrument point needs only its height; the target checks below are skipped.
            if (isInstrPt)
            {
                if (InstrumentHeightField.ValueText.IsEmpty())
                {
                    errorMsg = SCS900Strings.Err_NotAValidValue;
                    return false;
                }

                IDoubleFormatter dFormatter = Formatters.Instance.GetDoubleFormatter(DoubleFormatTypes.Height);

                bool isSlopeMeasured = false;

                // Any selection other than the vertical item counts as slope.
                if (MeasureMethodCombo.SelectedItem == SCS900Strings.Item_VerticalHeight)
                {
                    isSlopeMeasured = false;
                }
                else
                {
                    isSlopeMeasured = true;
                }

                // For a slope height, the formatter is built with a MinValidator set to
                // NLHelper.GetMinSlopeHeight.
                if (isSlopeMeasured)
                {
                    double minSlopeHeight = NLHelper.GetMinSlopeHeight();
                    dFormatter = Formatters.Instance.GetDoubleFormatter(DoubleFormatTypes.Height, new MinValidator<double>(minSlopeHeight));
                }

                m_instrumentHeight = dFormatter.FromString(InstrumentHeightField.ValueText.ToString());
                m_instrumentHeightDirection = isSlopeMeasured ? ShotDirection.Slope : ShotDirection.Vertical;

                return true;
            }

            // Both DR methods defer to the base validation, then take the DR target height, or
            // InvalidValue when its field is disabled.
            if ((MeasureModeCombo.SelectedIndex == DrIndex) ||
                (MeasureModeCombo.SelectedIndex == DrTargetIndex))
            {
                if (!base.OnValidateData(out errorMsg))
                {
                    return false;
                }

                if (TargetHeightText.Enabled)
                {
                    m_measuredToHeight = Formatters.Instance.GetDoubleFormatter(DoubleFormatTypes.Height).FromString(TargetHeightText.ValueText.ToString());
                }
                else
                {
                    m_measuredToHeight = InvalidValue;
                }

                return true;
            }

            // validate the target height
            if (TargetHeightField.Enabled)
            {
                if (PrismTargetText.ValueText.IsEmpty())
                {
                    OnTargetTypeClicked(null, null);
                    return false;
                }

                IDoubleFormatter dFormatter = Formatters.Instance.GetDoubleFormatter(DoubleFormatTypes.Height);

                m_measuredToHeight = dFormatter.FromString(TargetHeightField.ValueText.ToString());

                // A vertical elevation rod was entered as a slope height; converting it here keeps
                // m_measuredToHeight vertical.
                if (PrismInfo.ePrismType == PrismTypes.VerticalElevationRod)
                {
                    m_measuredToHeight = NLHelper.ConvertSlopeToVerticalHeight(m_measuredToHeight);
                }
            }
            else
            {
                m_measuredToHeight = InvalidValue;
            }

            return true;
        }

        #endregion

        /// <summary>
        /// Sends the saved TsSetupArgs DR values to the instrument. Each setting is sent only when
        /// the instrument reports that capability, and the DR limits are sent if it has either the
        /// configurable or the self-adjusting capability.
        /// </summary>
        protected void ApplyDrSettings()
        {
            if (InstrumentsInterface.TheInstruments.IsInstrumentCapable(InstrumentCapabilities.IC_WEAKSIGNAL))
            {
                InstrumentsInterface.TheInstruments.SetWeakSignalMode(TsSetupArgs.UseWeakSignal.BoolValue);
            }

            if (InstrumentsInterface.TheInstruments.IsInstrumentCapable(InstrumentCapabilities.IC_CONFIGURABLEDRSETTINGS) ||
                InstrumentsInterface.TheInstruments.IsInstrumentCapable(InstrumentCapabilities.IC_SELFADJDRSETTINGS))
            {
                InstrumentsInterface.TheInstruments.SetDRSettings(TsSetupArgs.LastDrMinDist.DoubleValue,
                                                                  TsSetupArgs.LastDrMaxDist.DoubleValue,
                                                                  TsSetupArgs.LastDrStdDev.DoubleValue);
            }
        }

        /// <summary>
        /// Same as ApplyDrSettings, but sends the values captured when the panel was created.
        /// </summary>
        protected void ApplyDrSettingsFromFields()
        {
            if (InstrumentsInterface.TheInstruments.IsInstrumentCapable(InstrumentCapabilities.IC_WEAKSIGNAL))
            {
                InstrumentsInterface.TheInstruments.SetWeakSignalMode(m_useWeakSignal);
            }

            if (InstrumentsInterface.TheInstruments.IsInstrumentCapable(InstrumentCapabilities.IC_CONFIGURABLEDRSETTINGS) ||
                InstrumentsInterface.TheInstruments.IsInstrumentCapable(InstrumentCapabilities.IC_SELFADJDRSETTINGS))
            {
                InstrumentsInterface.TheInstruments.SetDRSettings(m_minDRDistance, m_maxDRDistance, m_stdError);
            }
        }

        /// <summary>
        /// The referred point's coordinates take precedence. A target point with blank northing and
        /// easting becomes elevation only; for example, an elevation of 100 gives InvalidValue,
        /// InvalidValue, 100. Otherwise northing and easting are parsed, and a blank elevation
        /// becomes InvalidValue.
        /// </summary>
        private NLLocation GetLocation()
        {
            double x, y, z;

            if (m_pointReferredTo != null)
            {
                x = m_pointReferredTo.Location.x;
                y = m_pointReferredTo.Location.y;
                z = m_pointReferredTo.Location.z;

                return new NLLocation(x, y, z);
            }

            if (IsTargetPoint && NorthingField.ValueText.IsEmpty() && EastingField.ValueText.IsEmpty())
            {
                y = InvalidValue;
                x = InvalidValue;
                z
                    = Formatters.Instance.GetDoubleFormatter
                      (DoubleFormatTypes.Elevation).FromString
                      (ElevationField.ValueText.ToString());

                return new NLLocation(x, y, z);
            }

            y
                = Formatters.Instance.GetDoubleFormatter
                  (DoubleFormatTypes.Northing).FromString
                  (NorthingField.ValueText.ToString());

            x
                = Formatters.Instance.GetDoubleFormatter
                  (DoubleFormatTypes.Easting).FromString
                  (EastingField.ValueText.ToString());

            if (ElevationField.ValueText.IsEmpty() == false)
            {
                z
                    = Formatters.Instance.GetDoubleFormatter
                      (DoubleFormatTypes.Elevation).FromString
                      (ElevationField.ValueText.ToString());
            }
            else
            {
                z = InvalidValue;
            }

            return new NLLocation(x, y, z);
        }

        /// <summary>
        /// Overridable factory for target points; isBackPt is true for a backsight and false for a
        /// foresight.
        /// </summary>
        protected virtual SetupPoint CreatePointRecord(bool isBackPt, string ptName, string ptCode)
        {
            return new SetupPoint(isBackPt, ptName, ptCode, GetLocation());
        }

        /// <summary>
        /// Relies on the heights OnValidateData stored. It builds target info for target points,
        /// updates the edited point or appends a new one, stores the target info for reuse and
        /// writes the DR values back to the parameters.
        /// </summary>
        protected override bool OnAction()
        {
            ITSSetupPoint setupPoint = SetupPoint;

            bool isInstrPt;

            if (setupPoint != null)
            {
                isInstrPt = setupPoint.PointType == TSSetupPointType.InstrumentPoint;
            }
            else
            {
                isInstrPt = PointTypeCombo.SelectedItem == SCS900Strings.Lbl_InstrumentPt;
            }

            TargetInfo targetInfo = null;

            // An instrument point gets no target info, so TsSetupResults keeps its previous value.
            if (!isInstrPt)
            {
                bool angleOnly = AngleOnlyCheckGroup.IsChecked(AngleOnlyIndex);

                if (MeasureModeCombo.SelectedIndex == StandingIndex)
                {
                    bool autolock = AutolockCheckGroup.IsChecked(AutolockIndex);

                    // The validated height is written into the prism; an angle-only shot passes no
                    // prism at all.
                    if (PrismInfo != null)
                    {
                        PrismInfo.dTargetHeight = m_measuredToHeight;
                    }

                    targetInfo = new ShotTargetInfo(angleOnly, autolock, PrismMode, TargetId, angleOnly ? null : PrismInfo);
                }
                else if (MeasureModeCombo.SelectedIndex == DrIndex)
                {
                    // Plain DR reads the standard deviation from its field and the min and max
                    // distance and weak signal from TsSetupArgs, and passes InvalidValue as the
                    // offset.
                    double stdDev = Formatters.Instance.GetDoubleFormatter(DoubleFormatTypes.Dist).FromString(StdDevText.ValueText.ToString());

                    targetInfo = new CalculatedTargetInfo(angleOnly,
                                                          PrismMode,
                                                          TargetId,
                                                          angleOnly ? InvalidValue : m_measuredToHeight,
                                                          TsSetupArgs.LastDrMinDist.DoubleValue,
                                                          TsSetupArgs.LastDrMaxDist.DoubleValue,
                                                          TsSetupArgs.UseWeakSignal.BoolValue,
                                                          stdDev,
                                                          InvalidValue);
                }
                else
                {
                    // DR target is built like plain DR but passes the stored LastDrOffset as the
                    // offset.
                    double stdDev = Formatters.Instance.GetDoubleFormatter(DoubleFormatTypes.Dist).FromString(StdDevText.ValueText.ToString());

                    targetInfo = new CalculatedTargetInfo(angleOnly,
                                                          PrismMode,
                                                          TargetId,
                                                          angleOnly ? InvalidValue : m_measuredToHeight,
                                                          TsSetupArgs.LastDrMinDist.DoubleValue,
                                                          TsSetupArgs.LastDrMaxDist.DoubleValue,
                                                          TsSetupArgs.UseWeakSignal.BoolValue,
                                                          stdDev,
                                                          TsSetupArgs.LastDrOffset.DoubleValue);
                }
            }

            if (setupPoint != null)
            {
                // Editing an instrument point updates its height and direction in place; editing a
                // target point replaces its target info.
                if (isInstrPt)
                {
                    SlopeSetupPoint slopePoint = setupPoint as SlopeSetupPoint;
                    slopePoint.SetSlope(m_instrumentHeight, m_instrumentHeightDirection);
                }
                else
                {
                    SetupPoint targetPoint = setupPoint as SetupPoint;
                    targetPoint.Target = targetInfo;
                }

                // WDATA.EditIndex must hold the row index of the edited point as an int.
                m_setupPoints.RefreshRowAt((int)GetData(WDATA.EditIndex));
            }
            else
            {
                string ptName = PointNameField.ValueText.ToString();
                string ptCode = PointCodeField.ValueText.ToString();

                if (isInstrPt)
                {
                    NLLocation location = GetLocation();

                    setupPoint = new SlopeSetupPoint(ptName,
                                                     ptCode,
                                                     m_instrumentHeight,
                                                     m_instrumentHeightDirection,
                                                     location);
                }
                else
                {
                    SetupPoint pointRecord
                        = CreatePointRecord
                          (PointTypeCombo.SelectedItem == SCS900Strings.ReptRec_Backsight,
                           ptName,
                           ptCode);

                    pointRecord.Target = targetInfo;
                    setupPoint = pointRecord;

                    // If the point to be owned, is not in the data base, then add it
                    if (CreatesPoint)
                    {
                        // Only a point typed by hand is appended to the database as a control
                        // point. If that fails, an error is shown and the method returns before
                        // AddElement, so the setup list is unchanged.
                        if (m_pointReferredTo == null)
                        {
                            // Create a new point and save it in the database.
                            IGCPoint point = InstrumentsInterface.m_theShapeObjectDB.AppendControlPoint(pointRecord.Location, ptName, ptCode);

                            if (point == null)
                            {
                                ShowErrorMessage(SCS900Strings.Err_FailedToCreatePt);
                                return false;
                            }
                        }
                    }
                }

                m_setupPoints.AddElement(setupPoint);
            }

            if (targetInfo != null)
            {
                // Kept so the use-last-settings button can reload these target settings.
                SetData(WDATA.TsSetupResults, targetInfo);
            }

            // Writes back the DR values read when the panel was created.
            SetDoubleParamValue(TsSetupArgs.LastDRTargetHt, m_drTargetHeight);
            SetBoolParamValue(TsSetupArgs.UseWeakSignal, m_useWeakSignal);
            SetDoubleParamValue(TsSetupArgs.LastDrMaxDist, m_maxDRDistance);
            SetDoubleParamValue(TsSetupArgs.LastDrMinDist, m_minDRDistance);
            SetDoubleParamValue(TsSetupArgs.LastDrStdDev, m_stdError);

            return true;
        }

        /// <summary>
        /// This is the functionality when "Use last settings" button is clicked
        /// </summary>
        private void UseLstSettingButtonClick(object sender, EventArgs eventArgs)
        {
            LoadLastSettings();
        }
    }
}
