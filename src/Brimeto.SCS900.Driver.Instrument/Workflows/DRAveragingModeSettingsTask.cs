namespace Brimeto.SCS900.Driver.Instrument.Workflows
{
   using Brimeto.Notelib;
   using Brimeto.SCS900.Driver.Instrument;
using Brimeto.SCS900.Framework;
   using Brimeto.SCS900.Framework.Converter;
   using Brimeto.SCS900.Framework.Position;
   using Brimeto.SCS900.Framework.Workflow;
   using Brimeto.SCS900.Framework.WorkflowArgs;
   using Brimeto.SCS900.Resources;
   using Brimeto.SCS900.UI;
   using System;

   /// <summary>
   /// Add a task to set the regular or DR mode and DR averaging offset
   /// </summary>
   public class DRAveragingModeSettingsTask : Brimeto.SCS900.Framework.Workflow.WorkflowPanelTask
   {
      #region Fields

      /// <summary>
      /// Protected Target Height edit box
      /// </summary>
      protected IGCEditableTextControl m_targetHtCtrl;
      
      /// <summary>
      /// Protected Measurement Offset edit box
      /// </summary>
      protected IGCEditableTextControl m_offsetCtrl;

      /// <summary>
      /// Protected Weak Signal Mode selection box
      /// </summary>
      protected IGCCheckBoxGroupControl m_weakSignalCtrl;

      /// <summary>
      /// Protected Mimimum Distance edit control
      /// </summary>
      protected IGCEditableTextControl m_minDistanceCtrl;

      /// <summary>
      /// Protected Maximum Distance edit control
      /// </summary>
      protected IGCEditableTextControl m_maxDistanceCtrl;

      /// <summary>
      /// Protected Standard Deviation edit control
      /// </summary>
      protected IGCEditableTextControl m_stdDevCtrl;

      /// <summary>
      /// Stores the maxMeasureButton
      /// </summary>
      private IGCBitmapButtonControl maxMeasureButton;

      /// <summary>
      /// Stores the minMeasureButton
      /// </summary>
      private IGCBitmapButtonControl minMeasureButton;

      /// <summary>
      /// Stores IGCEditableTextControl
      /// </summary>
      private IGCEditableTextControl measurementSetsCtrl;

      /// <summary>
      /// Stores IGCEditableTextControl
      /// </summary>
      private IGCEditableTextControl angleToleranceCtrl;

      /// <summary>
      /// Stores IGCEditableTextControl
      /// </summary>
      private IGCEditableTextControl distanceToleranceCtrl;
      #endregion

      #region Public Methods

      /// <inheritdoc/>
      public override NLSmartString TaskName
      {
         get { return SCS900Strings.Task_AveragingModeSettings; }
      }

      /// <summary>
      /// The constructor of the class
      /// </summary>
      /// <param name="args">The class will clone the args.</param>
      public DRAveragingModeSettingsTask(Brimeto.SCS900.Framework.Workflow.IWorkflowArgs args) : base(args)
      {
      }

      /// <inheritdoc/>
      protected override bool OnCreatePanel(IGCExpandablePanel panel, IGCUIFactory UIFactory)
      {
         // Instrument target height edit box
         m_targetHtCtrl = UIFactory.CreateEditableTextControl(true);
         m_targetHtCtrl.LabelText = SCS900Strings.Lbl_TargetHeight;
         m_targetHtCtrl.ValueWidthType = UIControlWidthType.LabeledControlWidth;
         m_targetHtCtrl.ValueText = TsSetupArgs.LastDRTargetHt.ValueWithUnit;
         panel.AddControl(m_targetHtCtrl);

         // Offset edit box
         m_offsetCtrl = UIFactory.CreateEditableTextControl(true);
         m_offsetCtrl.LabelText = SCS900Strings.Lbl_Offset;
         m_offsetCtrl.ValueText = TsSetupArgs.LastDRAveragingOffset.ValueWithUnit;
         m_offsetCtrl.ValueWidthType = UIControlWidthType.LabeledControlWidth;
         panel.AddControl(m_offsetCtrl);

         // Measurement count edit box
         measurementSetsCtrl = UIFactory.CreateEditableTextControl(true);
         measurementSetsCtrl.LabelText = SCS900Strings.Lbl_MeasurementSets;
         measurementSetsCtrl.ValueText = NLSmartString.From(AveragingModeSettingsArgs.DRAveragingModeMeasurementSets.IntValue);
         measurementSetsCtrl.ValueWidthType = UIControlWidthType.LabeledControlWidth;
         panel.AddControl(measurementSetsCtrl);

         // Angle tolerance edit box
         angleToleranceCtrl = UIFactory.CreateEditableTextControl(true);
         angleToleranceCtrl.LabelText = SCS900Strings.Lbl_AngleTolerance;
         angleToleranceCtrl.ValueText = AveragingModeSettingsArgs.DRAveragingModeAngleTolerance.ValueWithUnit;
         angleToleranceCtrl.ValueWidthType = UIControlWidthType.LabeledControlWidth;
         panel.AddControl(angleToleranceCtrl);

         // Distance tolerance edit box
         distanceToleranceCtrl = UIFactory.CreateEditableTextControl(true);
         distanceToleranceCtrl.LabelText = SCS900Strings.Lbl_DistanceTolerance;
         distanceToleranceCtrl.ValueText = AveragingModeSettingsArgs.DRAveragingModeDistanceTolerance.ValueWithUnit;
         distanceToleranceCtrl.ValueWidthType = UIControlWidthType.LabeledControlWidth;
         panel.AddControl(distanceToleranceCtrl);

         // Only total stations having weak beam option have weak signal option
         if (InstrumentsInterface.TheInstruments.IsInstrumentCapable(InstrumentCapabilities.WEAK_BEAM))
         {
            m_weakSignalCtrl = UIFactory.CreateCheckBoxGroupControl();
            m_weakSignalCtrl.AddCheckBox(SCS900Strings.Lbl_WeakSignal);
            m_weakSignalCtrl.SetChecked(0, TsSetupArgs.UseWeakSignal.BoolValue);
            panel.AddControl(m_weakSignalCtrl);
         }
         
         if (InstrumentsInterface.TheInstruments.IsInstrumentCapable(InstrumentCapabilities.AGC_MIN_RANGE))
         {
            // Minimum distance edit box
            m_minDistanceCtrl = UIFactory.CreateEditableTextControl(true);
            m_minDistanceCtrl.LabelText = SCS900Strings.Lbl_MinDistance;
            m_minDistanceCtrl.ValueWidthType = UIControlWidthType.LabeledControlWidth;
            m_minDistanceCtrl.ValueText = TsSetupArgs.LastDrMinDist.ValueWithUnit;
            minMeasureButton = UIFactory.CreateBitmapButtonControl(UIBitmapButton.Measure, false);
            minMeasureButton.Click += minMeasure_Click;
            m_minDistanceCtrl.AddBitmapButton(minMeasureButton);
            panel.AddControl(m_minDistanceCtrl);

            // Maximum distance edit box
            m_maxDistanceCtrl = UIFactory.CreateEditableTextControl(true);
            m_maxDistanceCtrl.LabelText = SCS900Strings.Lbl_MaxDistance;
            m_maxDistanceCtrl.ValueWidthType = UIControlWidthType.LabeledControlWidth;
            m_maxDistanceCtrl.ValueText = TsSetupArgs.LastDrMaxDist.ValueWithUnit;
            maxMeasureButton = UIFactory.CreateBitmapButtonControl(UIBitmapButton.Measure, false);
            maxMeasureButton.Click += maxMeasure_Click;
            m_maxDistanceCtrl.AddBitmapButton(maxMeasureButton);
            panel.AddControl(m_maxDistanceCtrl);
         }

         // Standard deviation edit box
         if (InstrumentsInterface.TheInstruments.IsInstrumentCapable(InstrumentCapabilities.DR_CUSTOM_STD))
         {
            m_stdDevCtrl = UIFactory.CreateEditableTextControl(true);
            m_stdDevCtrl.LabelText = SCS900Strings.LblStandardDeviation;
            m_stdDevCtrl.ValueText = TsSetupArgs.LastDrStdDev.ValueWithUnit;
            m_stdDevCtrl.ValueWidthType = UIControlWidthType.LabeledControlWidth;
            panel.AddControl(m_stdDevCtrl);
         }

         return true;
      }

      /// <inheritdoc/>
      protected override bool OnValidateData(out NLSmartString errorMsg)
      {
         errorMsg = null;

         double targetHt = Formatters.Instance.GetDoubleFormatter(DoubleFormatTypes.EDM_PRECISION_FORMAT).FromString(m_targetHtCtrl.ValueText.ToString());
         double maxDistance;
         double minDistance;
         double stdDev;

         SetDoubleParamValue(TsSetupArgs.LastDRTargetHt, targetHt);


         // Adjust now for use in the right validate code
         IDoubleFormatter formatter = Formatters.Instance.GetDoubleFormatter(DoubleFormatTypes.DECIMAL_PLACES_4);

         if (InstrumentsInterface.TheInstruments.IsInstrumentCapable(InstrumentCapabilities.WEAK_BEAM))
         {
            SetBoolParamValue(TsSetupArgs.UseWeakSignal, m_weakSignalCtrl.IsChecked(0));
         }

         if (InstrumentsInterface.TheInstruments.IsInstrumentCapable(InstrumentCapabilities.AGC_MIN_RANGE))
         {
            maxDistance = formatter.FromString(m_maxDistanceCtrl.ValueText.ToString());
            minDistance = formatter.FromString(m_minDistanceCtrl.ValueText.ToString());

            if (maxDistance < minDistance)
            {
               errorMsg = SCS900Strings.Err_MinDistGreaterThanMax;
               return false;
            }
            
            SetDoubleParamValue(TsSetupArgs.LastDrMaxDist, maxDistance);
            SetDoubleParamValue(TsSetupArgs.LastDrMinDist, minDistance);
         }

         if (InstrumentsInterface.TheInstruments.IsInstrumentCapable(InstrumentCapabilities.DR_CUSTOM_STD))
         {
            stdDev = formatter.FromString(m_stdDevCtrl.ValueText.ToString());
            SetDoubleParamValue(TsSetupArgs.LastDrStdDev, stdDev);
         }

         SetParamValue(AveragingModeSettingsArgs.DRAveragingModeMeasurementSets, measurementSetsCtrl.ValueText);
         
         SetParamValue(TsSetupArgs.LastDRAveragingOffset, m_offsetCtrl.ValueText);
         
         string valueText = angleToleranceCtrl.ValueText.ToString();
         if (valueText.StartsWith("<"))
         {
            errorMsg = SCS900Strings.Err_NotAValidValue;
            return false;
         }

         SetDoubleParamValue(
            AveragingModeSettingsArgs.DRAveragingModeAngleTolerance,
            Formatters.Instance.GetDoubleFormatter(DoubleFormatTypes.ANGLE_DECIMAL_1).
                              FromString(angleToleranceCtrl.ValueText.ToString()));

         SetDoubleParamValue(
            AveragingModeSettingsArgs.DRAveragingModeDistanceTolerance,
            Formatters.Instance.GetDoubleFormatter(DoubleFormatTypes.EDM_PRECISION_FORMAT).
                              FromString(distanceToleranceCtrl.ValueText.ToString()));

         return true;
      }

      #region Button event handler
      /// <summary>
      /// Switches the instrument to prism mode and returns a command 
      /// that restores the previous prism mode and target.
      /// </summary>
      /// <returns>The command restoring the previous mode.</returns>
      private DRMeasureCommand SetPrismMeasureMode()
      {
         DRMeasureCommand command = new DRMeasureCommand(this);
         bool drMode = InstrumentsInterface.TheInstruments.IsInDRMode;
         InstrumentsInterface.PrismModes prismMode = InstrumentsInterface.TheInstruments.GetCurrentPrismMode();
         int targetId = InstrumentsInterface.TheInstruments.GetCurrentTargetId();

         command.Configure(true, InstrumentsInterface.PrismModes.IM_PRISM, 0);
         RunCommandUntilFinish(command);

         command.Configure(drMode, prismMode, targetId);
         return command;
      }

      /// <summary>
      /// Set instrument to prism ED measurement mode with standard accuracy mode, 
      /// runs irregular workflow to measure target distance. 
      /// Returns the result to the minimal range (m_minDistanceCtrl)
      /// </summary>
      /// <param name="sender">source of event</param>
      /// <param name="e">additional parameter</param>
      protected void minMeasure_Click(object sender, EventArgs e)
      {
         IWorkflow shotMeasurementWorkflow = null;
         DRMeasureCommand restoreCommand = null;
         bool inDRMode = InstrumentsInterface.TheInstruments.IsInDRMode;

         if (!inDRMode)
         {
            restoreCommand = SetPrismMeasureMode();
         }

         ResetRangeLimit(2d, 5000d);

         InstrumentsInterface.EdmModes oldShotEdmMode = InstrumentsInterface.TheInstruments.ShotEdmMode;
         InstrumentsInterface.TheInstruments.SetShotEdmMode(InstrumentsInterface.EdmModes.STANDARD);
         shotMeasurementWorkflow = WorkflowManager.Instance.CreateWorkflow(WORKFLOW_TYPE.ACQ_SD_ONLY);
         shotMeasurementWorkflow.Args.SetData(WorkflowArgs.AcqDistanceArgs.AlwaysProvidesLastMeasurementValues, true);
         shotMeasurementWorkflow.Args.SetData(WorkflowArgs.AcqDistanceArgs.UpdateS900ForEDMData, false);

         if (ExecuteWorkflow(shotMeasurementWorkflow) != true)
         {
            InstrumentsInterface.TheInstruments.SetShotEdmMode(oldShotEdmMode);
            if (!inDRMode)
               RunCommandUntilFinish(restoreCommand);
            return;
         }

         TSShotData newShotData = (TSShotData)shotMeasurementWorkflow.Args.GetData(ShtWorkflowArgs.CookedShotData);
         m_minDistanceCtrl.ValueText = Formatters.Instance.GetDoubleFormatter(DoubleFormatTypes.DECIMAL_PLACES_1).ToString(newShotData.m_dSlopeDistance);
         InstrumentsInterface.TheInstruments.SetShotEdmMode(oldShotEdmMode);

         if (!inDRMode)
         {
            RunCommandUntilFinish(restoreCommand);
         }
      }

      /// <summary>
      /// Set instrument to prism ED measurement mode with standard accuracy mode, 
      /// runs irregular workflow to measure target distance. 
      /// Returns the result to the maximal range (m_maxDistanceCtrl)
      /// </summary>
      /// <param name="sender">source of event</param>
      /// <param name="e">additional parameter</param>
      protected void maxMeasure_Click(object sender, EventArgs e)
      {
         IWorkflow shotMeasurementWorkflow = null;
         DRMeasureCommand restoreCommand = null;
         bool inDRMode = InstrumentsInterface.TheInstruments.IsInDRMode;

         if (!inDRMode)
         {
            restoreCommand = SetPrismMeasureMode();
         }

         ResetRangeLimit(2d, 5000d);

         InstrumentsInterface.EdmModes oldShotEdmMode = InstrumentsInterface.TheInstruments.ShotEdmMode;
         InstrumentsInterface.TheInstruments.SetShotEdmMode(InstrumentsInterface.EdmModes.STANDARD);
         shotMeasurementWorkflow = WorkflowManager.Instance.CreateWorkflow(WORKFLOW_TYPE.ACQ_SD_ONLY);
         shotMeasurementWorkflow.Args.SetData(WorkflowArgs.AcqDistanceArgs.AlwaysProvidesLastMeasurementValues, true);
         shotMeasurementWorkflow.Args.SetData(WorkflowArgs.AcqDistanceArgs.UpdateS900ForEDMData, false);

         if (ExecuteWorkflow(shotMeasurementWorkflow) != true)
         {
            InstrumentsInterface.TheInstruments.SetShotEdmMode(oldShotEdmMode);
            if (!inDRMode)
               RunCommandUntilFinish(restoreCommand);
            return;
         }

         TSShotData newShotData = (TSShotData)shotMeasurementWorkflow.Args.GetData(ShtWorkflowArgs.CookedShotData);
         m_maxDistanceCtrl.ValueText = Formatters.Instance.GetDoubleFormatter(DoubleFormatTypes.DECIMAL_PLACES_1).ToString(newShotData.m_dSlopeDistance);
         InstrumentsInterface.TheInstruments.SetShotEdmMode(oldShotEdmMode);

         if (!inDRMode)
         {
            RunCommandUntilFinish(restoreCommand);
         }
      }

      /// <summary>
      /// Resets the DR range limit and stores it when the instrument accepts it.
      /// </summary>
      /// <param name="dMin">Minimum distance for DR mode.</param>
      /// <param name="dMax">Maximum distance for DR mode.</param>
      public void ResetRangeLimit(double dMin, double dMax)
      {
         // Reset DR distance to signal good again in case distance was changed in workflow
         if (InstrumentsInterface.TheInstruments.SetDRSettings(dMin, dMax, NLConstants.NL_MISSING_DOUBLE) == true)
         {
            SetDoubleParamValue(TsSetupArgs.LastDrMaxDist, dMax);
            SetDoubleParamValue(TsSetupArgs.LastDrMinDist, dMin);
         }
      }
      #endregion


      /// <inheritdoc/>
      protected override bool OnAction()
      {
         // Set weak signal only for total station with weak beam option
         if (InstrumentsInterface.TheInstruments.IsInstrumentCapable(InstrumentCapabilities.WEAK_BEAM))
         {
            bool OK = InstrumentsInterface.TheInstruments.SetWeakSignalMode(TsSetupArgs.UseWeakSignal.BoolValue);
         }

         // set DR tolerance only for robotic instrument
         if (InstrumentsInterface.TheInstruments.IsInstrumentCapable(InstrumentCapabilities.AGC_MIN_RANGE) ||
             InstrumentsInterface.TheInstruments.IsInstrumentCapable(InstrumentCapabilities.DR_CUSTOM_STD))
         {
            InstrumentsInterface.TheInstruments.SetDRSettings(TsSetupArgs.LastDrMinDist.DoubleValue, 
                                                              TsSetupArgs.LastDrMaxDist.DoubleValue, 
                                                              TsSetupArgs.LastDrStdDev.DoubleValue);
         }

         InstrumentsInterface.TheInstruments.HR = TsSetupArgs.LastDRTargetHt.DoubleValue;

         // Set DR averaging offset
         InstrumentsInterface.TheInstruments.SetTsDrOffset(TsSetupArgs.LastDRAveragingOffset.DoubleValue);

         return true;
      }

      #endregion
   }
}
