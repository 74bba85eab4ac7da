/*
 * Shows and stores the averaging-mode measurement settings: measurement set count, angle and
 * distance tolerance, and the autolock option. When built for MC mode it also shows the target
 * height and target type, and it reads and writes the CTCT angle tolerance instead of the normal
 * one. OnCreatePanel fills the controls from the shared workflow argument parameters.
 * OnValidateData parses the edited text and writes it back to those parameters. OnAction then
 * passes the stored averaging-mode height to the instrument as HR. The two click handlers start
 * the target workflows and refresh the target name and height label.
 */
using System;

using Brimeto.SCS900.Framework.Workflow;
using Brimeto.SCS900.UI;
using Brimeto.SCS900.Framework.Position;
using Brimeto.SCS900.Resources;
using Brimeto.SCS900.Framework.WorkflowArgs;
using Brimeto.SCS900.Framework.Converter;
using Brimeto.Notelib;

namespace Brimeto.SCS900.Driver.Instrument
{
	public class AveragingModeSettingsTask : WorkflowPanelTask
	{
		/// <summary>
		/// Height and target controls (this field through mBtnSelectTarget) are created only when
		/// mForMC is set, so they stay null otherwise.
		/// </summary>
		IGCEditableTextControl mEditableHeight = null;
		IGCClickableTextControl mClickableTargetType = null;
		IGCBitmapButtonControl mBtnSelectTarget = null;
		IGCEditableTextControl mEditableMeasurementSet = null;
		IGCEditableTextControl mEditableAngleTolerance = null;
		IGCEditableTextControl mEditableDistanceTolerance = null;
		IGCCheckBoxGroupControl mGroupControlUse = null;
		/// <summary>
		/// Set only by the two-argument constructor. It selects the task title, whether the height
		/// and target controls exist, and which angle tolerance parameter is used.
		/// </summary>
		private bool mForMC = false;
		//========================================================//
		/// <summary>
		/// Task name of AveragingModeSettingsTask
		/// </summary>
		public override NLSmartString TaskName
		{
			get 
			{
				// The MC variant gets its own title; the workflow name itself always uses the
				// non-MC string.
				if(this.mForMC)
					return SCS900Strings.Task_Target_AveragingModeSettings;
				else
				return SCS900Strings.Task_AveragingModeSettings;
			}
		}
		//========================================================//
		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="args">Workflow Args</param>
		public AveragingModeSettingsTask(IWorkflowArgs args) : base(args)
		{
		}
		//========================================================//
		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="args">Workflow Args</param>
        /// <param name="bForMC">Is implemented for model compensate mode</param>
		public AveragingModeSettingsTask(IWorkflowArgs args, bool bForMC) : base(args)
		{
			mForMC = bForMC;
		}
		//========================================================//
		/// <summary>
		/// Create panel to be displayed.
		/// </summary>
		/// <param name="panel">Expandable panel</param>
		/// <param name="UIFactory">Interface for creating UI controls</param>
		/// <returns>false if OnInit fails, true otherwise</returns>
		protected  override bool OnCreatePanel(IGCExpandablePanel panel, IGCUIFactory UIFactory)
		{
			// Everything later that reads mEditableHeight or mClickableTargetType is guarded by
			// mForMC, or is reached only through handlers subscribed inside this block.
			if(this.mForMC)
            {
				mEditableHeight = UIFactory.CreateEditableTextControl(true);
				// The parameter is held as a vertical height. It is converted for display below
				// when the target type needs it.
				double height = Brimeto.SCS900.Framework.WorkflowArgs.TsSetupArgs.LastAveragingModeHt.DoubleValue;
				// Get appropriate formatter
				IDoubleFormatter formatter = Formatters.Instance.GetDoubleFormatter(DoubleFormatTypes.SCSDistShort);
				// When the target type's integer value is 14, the field is labelled and edited as
				// a slope height. OnValidateData converts it back with the same test, so the
				// stored value stays vertical.
				if (Brimeto.SCS900.Framework.WorkflowArgs.ChangeTargetArgs.ChangeTargetType.IntValue == 14)
				{
					mEditableHeight.LabelText = SCS900Strings.lbl_SlopeHeight;
					height = NLHelper.ConvertVerticalToSlopeHeight(height);
				}
				else
				{
					mEditableHeight.LabelText = SCS900Strings.Lbl_TargetHeight;
				}
				// Update fields
				mEditableHeight.ValueText = formatter.ToString(height, true, true);
				mEditableHeight.ValueWidthType = UIControlWidthType.PercentOfRemander;
				panel.AddControl(mEditableHeight);
			
				// Target type
				mClickableTargetType = UIFactory.CreateClickableTextControl();
				mClickableTargetType.LabelText = SCS900Strings.Lbl_TargetType;
				mClickableTargetType.ValueWidthType = UIControlWidthType.PercentOfRemander;
				// A custom target has no prism name, so its user-given name is shown instead. The
				// same choice is repeated in btnSelectTarget_Click after the target changes.
				if (Brimeto.SCS900.Framework.WorkflowArgs.ChangeTargetArgs.GetChangeTargetType == PrismTypes.Custom)
				{
					mClickableTargetType.ValueText = Brimeto.SCS900.Framework.WorkflowArgs.ChangeTargetArgs.CustomTargetName.Value;
				}
				else
				{
					mClickableTargetType.ValueText
						= InstrumentsInterface.TheInstruments.GetPrismName(
						Brimeto.SCS900.Framework.WorkflowArgs.ChangeTargetArgs.GetChangeTargetType);
				}
				panel.AddControl(mClickableTargetType);

				// The select button is attached to the height field rather than added to the
				// panel. It and the target-type control each get their own handler.
				mBtnSelectTarget = UIFactory.CreateBitmapButtonControl(UIBitmapButton.Select, false);
				mClickableTargetType.ButtonClicked += new EventHandler(btnSelectTarget_Click);
				mBtnSelectTarget.Click += new EventHandler(btnTargetType_Click);

				mEditableHeight.AddBitmapButton(mBtnSelectTarget);
			}
		
			mEditableMeasurementSet = UIFactory.CreateEditableTextControl(true);
			mEditableMeasurementSet.LabelText = SCS900Strings.Lbl_MeasurementSets;
			// The stored count is shown as plain integer text and written back unparsed through
			// SetParamValue during validation.
			mEditableMeasurementSet.ValueText = NLSmartString.From(Brimeto.SCS900.Framework.WorkflowArgs.AveragingModeSettingsArgs.AveragingModeMeasurementSets.IntValue);
			mEditableMeasurementSet.ValueWidthType = UIControlWidthType.PercentOfRemander;
			panel.AddControl(mEditableMeasurementSet);
			mEditableAngleTolerance = UIFactory.CreateEditableTextControl(true);
			mEditableAngleTolerance.LabelText = SCS900Strings.Lbl_AngleTolerance;
            // The parameter chosen here must match the one written at validation, or MC and normal
            // settings would be mixed.
            if (this.mForMC)
            {
			    mEditableAngleTolerance.ValueText = Brimeto.SCS900.Framework.WorkflowArgs.AveragingModeSettingsArgs.CTCT_AveragingModeAngleTolerance.ValueWithUnit;
			}
			else
			{
                mEditableAngleTolerance.ValueText = Brimeto.SCS900.Framework.WorkflowArgs.AveragingModeSettingsArgs.AveragingModeAngleTolerance.ValueWithUnit;
			}
	
			mEditableAngleTolerance.ValueWidthType = UIControlWidthType.PercentOfRemander;
			panel.AddControl(mEditableAngleTolerance);
			mEditableDistanceTolerance = UIFactory.CreateEditableTextControl(true);
			mEditableDistanceTolerance.LabelText = SCS900Strings.Lbl_DistanceTolerance;
			// Distance tolerance is shared by both modes, unlike the angle tolerance.
			mEditableDistanceTolerance.ValueText = Brimeto.SCS900.Framework.WorkflowArgs.AveragingModeSettingsArgs.AveragingModeDistanceTolerance.ValueWithUnit;
			mEditableDistanceTolerance.ValueWidthType = UIControlWidthType.PercentOfRemander;
			panel.AddControl(mEditableDistanceTolerance);

			mGroupControlUse = UIFactory.CreateCheckBoxGroupControl();
			mGroupControlUse.AddCheckBox(SCS900Strings.Item_UseAutolock);
			mGroupControlUse.SetChecked(0, Brimeto.SCS900.Framework.WorkflowArgs.AveragingModeSettingsArgs.AveragingModeUseAutolock.BoolValue);
			// Without a servo the autolock box is disabled. OnValidateData then skips writing it,
			// so the previously stored value is kept.
			if (!InstrumentsInterface.TheInstruments.HasServo)
			{
				mGroupControlUse.Enabled = false;
			}
			panel.AddControl(mGroupControlUse);
			return true;
		}
		//========================================================//
        /// <summary>
        /// Validate data input and update arguments if exists.
        /// </summary>
        /// <param name="errorMsg">Error message if validation fails</param>
        /// <returns>false if validation failed, true otherwise</returns>
		protected override bool OnValidateData(out NLSmartString errorMsg)
		{
			errorMsg = null;
			double minHeight;
			IDoubleFormatter formatter;
			if(this.mForMC)
			{
				// minHeight stays unused unless the slope case below sets it for the validator.
				minHeight = NLConstants.NL_MISSING_DOUBLE;

				// Get appropriate formatter
				formatter = Formatters.Instance.GetDoubleFormatter(DoubleFormatTypes.SCSDistShort);
				// Validate and store height
				if (Brimeto.SCS900.Framework.WorkflowArgs.ChangeTargetArgs.ChangeTargetType.IntValue == 14)
				{
					// Only the slope-height case gets a lower bound. In the vertical case the
					// plain formatter without a validator is used.
					minHeight = NLHelper.GetMinSlopeHeight();
					// Set validation
					formatter = Formatters.Instance.GetDoubleFormatter(DoubleFormatTypes.SCSDistShort, new MinValidator<double>(minHeight));
				}
				double height = formatter.FromString(mEditableHeight.ValueText.ToString());
				if (Brimeto.SCS900.Framework.WorkflowArgs.ChangeTargetArgs.ChangeTargetType.IntValue == 14)
				{
					// Reverses the display conversion, so LastAveragingModeHt always receives a
					// vertical height.
					height = NLHelper.ConvertSlopeToVerticalHeight(height);
				}
				SetDoubleParamValue(Brimeto.SCS900.Framework.WorkflowArgs.TsSetupArgs.LastAveragingModeHt, height);
			}
			SetParamValue(
				Brimeto.SCS900.Framework.WorkflowArgs.AveragingModeSettingsArgs.AveragingModeMeasurementSets,
			    mEditableMeasurementSet.ValueText);
			// Angle text beginning with "<" is rejected here. This happens after the height and
			// measurement sets are stored but before any tolerance or autolock value is written.
			if (mEditableAngleTolerance.ValueText.ToString().StartsWith("<"))
			{
				errorMsg = SCS900Strings.Err_NotAValidValue;
				return false;
			}

			// Get appropriate formatter
			formatter = Formatters.Instance.GetDoubleFormatter(Brimeto.SCS900.Framework.Converter.DoubleFormatTypes.SCSAngle);
			double angleTolerance = formatter.FromString(mEditableAngleTolerance.ValueText.ToString());
			// Writes to the same parameter that OnCreatePanel read for the active mode.
			SetDoubleParamValue(this.mForMC ? Brimeto.SCS900.Framework.WorkflowArgs.AveragingModeSettingsArgs.CTCT_AveragingModeAngleTolerance : Brimeto.SCS900.Framework.WorkflowArgs.AveragingModeSettingsArgs.AveragingModeAngleTolerance, angleTolerance);
			formatter = Formatters.Instance.GetDoubleFormatter(Brimeto.SCS900.Framework.Converter.DoubleFormatTypes.SCSDist);
			double tolerance = formatter.FromString(mEditableDistanceTolerance.ValueText.ToString());
			SetDoubleParamValue(Brimeto.SCS900.Framework.WorkflowArgs.AveragingModeSettingsArgs.AveragingModeDistanceTolerance, tolerance);
			// Enabled is false only when the instrument has no servo (set in OnCreatePanel).
			if (mGroupControlUse.Enabled)
			{
				SetBoolParamValue(Brimeto.SCS900.Framework.WorkflowArgs.AveragingModeSettingsArgs.AveragingModeUseAutolock, mGroupControlUse.IsChecked(0));
			}
			return true;
		}
		//========================================================//
		/// <summary>
		/// On Action
		/// </summary>
		/// <returns>Always true</returns>
		protected override bool OnAction()
		{
			// Pass together these values
			InstrumentsInterface.TheInstruments.HR = Brimeto.SCS900.Framework.WorkflowArgs.TsSetupArgs.LastAveragingModeHt.DoubleValue;
			// In non-MC mode the height is not edited here, so HR receives whatever height was
			// stored earlier.
			return true;
		}
		/// <summary>
		/// Subscribed to the target-type control's ButtonClicked. It runs the target-constant
		/// workflow, and if ExecuteWorkflow returns false it leaves the display untouched.
		/// Otherwise it reloads the target name and the height label, because the type may have
		/// switched between slope and vertical height.
		/// </summary>
		private void btnSelectTarget_Click(object sender, EventArgs e)
		{
			IWorkflow workflow = WorkflowManager.Instance.CreateWorkflow(WORKFLOW_TYPE.WORKFLOW_TARGET_CONSTANT);
			if (!this.ExecuteWorkflow(workflow))
				return;
			
			// Update target type
			if (Brimeto.SCS900.Framework.WorkflowArgs.ChangeTargetArgs.GetChangeTargetType == PrismTypes.Custom)
			{
				mClickableTargetType.ValueText = Brimeto.SCS900.Framework.WorkflowArgs.ChangeTargetArgs.CustomTargetName.Value;
			}
			else
			{
				mClickableTargetType.ValueText = InstrumentsInterface.TheInstruments.GetPrismName(Brimeto.SCS900.Framework.WorkflowArgs.ChangeTargetArgs.GetChangeTargetType);
			}
			this.RefreshLabel();
			base.RefreshPanelDisplay();
		}

		/// <summary>
		/// Subscribed to the height field's select button. It runs the target-type change workflow
		/// in observation measurement mode; its result is not checked and the panel is not
		/// refreshed afterwards.
		/// </summary>
		private void btnTargetType_Click(object sender, EventArgs e)
		{
			IWorkflow workflow = WorkflowManager.Instance.CreateWorkflow(WORKFLOW_TYPE.TARGET_TYPE_CHANGE_WF);
			workflow.Args.SetData(WORKFLOWARGS.WORKFLOWARGS_MEASUREMENTMODE_UPDATE_DATA, MEASUREMODE.OBSERVATION);
			this.ExecuteWorkflow(workflow);
		}

		/// <summary>
		/// Assumes mEditableHeight exists, which holds because its only caller is a handler wired
		/// in MC mode. It uses the same type-14 test as OnCreatePanel but does not convert the
		/// height value already in the field.
		/// </summary>
		protected void RefreshLabel()
		{

			if (Brimeto.SCS900.Framework.WorkflowArgs.ChangeTargetArgs.ChangeTargetType.IntValue == 14)
			{
				mEditableHeight.LabelText = SCS900Strings.lbl_SlopeHeight;
			}
			else
			{
				mEditableHeight.LabelText = SCS900Strings.Lbl_TargetHeight;
			}
		}
	}
}
