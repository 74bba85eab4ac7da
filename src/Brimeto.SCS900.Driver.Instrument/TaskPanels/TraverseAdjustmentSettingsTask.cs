/*
 * Shows a panel where the user picks the traverse adjustment type, the angular and elevation error
 * distribution, the horizontal and vertical precision tolerances and a raw data file name, each
 * prefilled from the workflow's TraverseAdjustmentSettingsArgs and stored data. OnValidateData
 * copies the control values into private fields. The nested TraverseReportCommand, registered as
 * the post command, reads those fields and the open work order's unit settings, generates the
 * traverse report through the shape object database, and stores a formatted report in
 * traverseReport. OnAction needs that report: it saves the chosen values back to the workflow
 * args, runs the report workflow, logs a summary and then runs the graphic workflow.
 */
using System;

using Brimeto.Notelib;
using Brimeto.SCS900.Framework.Converter;
using Brimeto.SCS900.Framework.Utilities;
using Brimeto.SCS900.Framework.Workflow;
using Brimeto.SCS900.Resources;
using Brimeto.SCS900.UI;
using Brimeto.SCS900.Framework.Data;
using System.IO;
using Brimeto.SCS900.Driver.Instrument;
using System.Linq;
using Brimeto.SCS900.Framework;

/// <summary>
/// Workflow panel task for traverse adjustment settings; its instance fields hold both the UI
/// controls and the values captured between validation, report generation and action.
/// </summary>
internal class TraverseAdjustmentSettingsTask : WorkflowPanelTask
{
	#region Constructors

	//-------------------------------------------------------------------------
	public TraverseAdjustmentSettingsTask(IWorkflowArgs theArgs) : base(theArgs)
	{
		SetActionButtonText(SCS900Strings.Btn_Accept);
		// The command keeps a reference to this task, so it can read the fields captured by
		// OnValidateData and write the resulting report back into traverseReport.
		SetPostCommand(new TraverseReportCommand(this));
		MoveBackButton(true);
		ShowCancelButton(false);
	}

	#endregion

	#region Overrides

	//-------------------------------------------------------------------------
	public override NLSmartString TaskName
	{
		get { return SCS900Strings.Task_TraverseAdjustmentSetting; }
	}

	//-------------------------------------------------------------------------
	protected override bool OnCreatePanel(IGCExpandablePanel panel, IGCUIFactory UIFactory)
	{
		m_adjustmentSelectionControl = UIFactory.CreateComboBoxControl();
		m_adjustmentSelectionControl.LabelText = SCS900Strings.Txt_AdjustmentType;
		m_adjustmentSelectionControl.WidthType = UIControlWidthType.UCW_1_3;
		m_adjustmentSelectionControl.OnSelectedItemChanged += new EventHandler(AdjustmentType_OnSelectedItemChanged);
		// Each item's int key is matched against the stored AdjustmentMethod, and the matching
		// item is selected. For example, a stored value of 2 selects the Transit entry. If the
		// parameter is not valid or no key matches, this loop selects nothing.
		foreach (EntryItem<int> item in AdjustmentTypeItems)
		{
			m_adjustmentSelectionControl.AddItem(item);

			if (WorkflowArgs.TraverseAdjustmentSettingsArgs.AdjustmentMethod.IsValid && WorkflowArgs.TraverseAdjustmentSettingsArgs.AdjustmentMethod.IntValue == item.Key)
				m_adjustmentSelectionControl.SelectedItem = item;
		}
		// Controls appear on the panel in the order they are added, so the sequence of AddControl
		// calls sets the screen layout.
		panel.AddControl(m_adjustmentSelectionControl);

		m_LabelForErrorDistribution = UIFactory.CreateStaticTextControl();
		m_LabelForErrorDistribution.StaticText = SCS900Strings.Lbl_ErrorDistribution;
		m_LabelForErrorDistribution.TextFontType = UIFontType.UFT_MEDIUM;
		panel.AddControl(m_LabelForErrorDistribution);

		m_AngularDistributionSelectControl = UIFactory.CreateComboBoxControl();
		m_AngularDistributionSelectControl.LabelText = SCS900Strings.Lbl_Angular;
		m_AngularDistributionSelectControl.WidthType = UIControlWidthType.UCW_1_3;
		m_AngularDistributionSelectControl.OnSelectedItemChanged += new EventHandler(AngularDistributionSelectControl_OnSelectedItemChanged);
		foreach (EntryItem<int> anItem in AngularDistributionItems)
		{
			m_AngularDistributionSelectControl.AddItem(anItem);

			if (WorkflowArgs.TraverseAdjustmentSettingsArgs.AngularDistribution.IsValid && WorkflowArgs.TraverseAdjustmentSettingsArgs.AngularDistribution.IntValue == anItem.Key)
				m_AngularDistributionSelectControl.SelectedItem = anItem;
		}
		panel.AddControl(m_AngularDistributionSelectControl);

		m_ElevationDistributionControl = UIFactory.CreateComboBoxControl();
		m_ElevationDistributionControl.LabelText = SCS900Strings.Lbl_Elevation;
		m_ElevationDistributionControl.WidthType = UIControlWidthType.UCW_1_3;
		m_ElevationDistributionControl.OnSelectedItemChanged += new EventHandler(ElevationnDistributionControl_OnSelectedItemChanged);
		foreach (EntryItem<int> anItem in ElevationDistributionItems)
		{
			m_ElevationDistributionControl.AddItem(anItem);

			if (WorkflowArgs.TraverseAdjustmentSettingsArgs.ElevationDistribution.IsValid && WorkflowArgs.TraverseAdjustmentSettingsArgs.ElevationDistribution.IntValue == anItem.Key)
				m_ElevationDistributionControl.SelectedItem = anItem;
		}
		panel.AddControl(m_ElevationDistributionControl);

		m_LabelForToleranceLevel = UIFactory.CreateStaticTextControl();
		m_LabelForToleranceLevel.StaticText = SCS900Strings.Lbl_Tolerance;
		m_LabelForToleranceLevel.TextFontType = UIFontType.UFT_MEDIUM;
		panel.AddControl(m_LabelForToleranceLevel);

		// A compound control pairs a static label on the left with an editable value on the right,
		// giving one row per precision.
		horizontalPrecisionControl = UIFactory.CreateCompoundControl();

		m_LabelforHorizontalPrecision = UIFactory.CreateStaticTextControl();
		m_LabelforHorizontalPrecision.StaticText = SCS900Strings.Txt_HorizontalPrecision;
		horizontalPrecisionControl.AddLeftControl(m_LabelforHorizontalPrecision);
		m_PrecisionTextControl = UIFactory.CreateEditableTextControl();
		m_PrecisionTextControl.LabelText = NLSmartString.FromFixedText(Constants.INIT_TEXT);
		m_PrecisionTextControl.ValueWidthType = UIControlWidthType.UCW_1_3;
		// The text box is prefilled only when the stored parameter is valid; otherwise it keeps
		// whatever default the factory gave it.
		if (WorkflowArgs.TraverseAdjustmentSettingsArgs.HorizontalPrecision.IsValid)
			m_PrecisionTextControl.ValueText = WorkflowArgs.TraverseAdjustmentSettingsArgs.HorizontalPrecision.Value;
		horizontalPrecisionControl.AddRightControl(m_PrecisionTextControl);
		panel.AddControl(horizontalPrecisionControl);

		verticalPrecisionControl = UIFactory.CreateCompoundControl();

		m_LabelForVerticalPrecision = UIFactory.CreateStaticTextControl();
		m_LabelForVerticalPrecision.StaticText = SCS900Strings.Txt_VerticalPrecision;
		verticalPrecisionControl.AddLeftControl(m_LabelForVerticalPrecision);
		m_VertPrecisionTextControl = UIFactory.CreateEditableTextControl();
		m_VertPrecisionTextControl.LabelText = NLSmartString.FromFixedText(Constants.INIT_TEXT);
		m_VertPrecisionTextControl.ValueWidthType = UIControlWidthType.UCW_1_3;
		if (WorkflowArgs.TraverseAdjustmentSettingsArgs.VerticalPrecision.IsValid)
			m_VertPrecisionTextControl.ValueText = WorkflowArgs.TraverseAdjustmentSettingsArgs.VerticalPrecision.Value;
		verticalPrecisionControl.AddRightControl(m_VertPrecisionTextControl);

		panel.AddControl(verticalPrecisionControl);

		m_LabelForRawDataFilename = UIFactory.CreateStaticTextControl();
		m_LabelForRawDataFilename.StaticText = SCS900Strings.Lbl_RawDataFilename;
		m_LabelForRawDataFilename.TextFontType = UIFontType.UFT_MEDIUM;
		panel.AddControl(m_LabelForRawDataFilename);

		m_RawDataFilenameLabel = UIFactory.CreateEditableTextControl();
		m_RawDataFilenameLabel.LabelText = SCS900Strings.Lbl_FileName;
		m_RawDataFilenameLabel.ValueWidthType = UIControlWidthType.UCW_2_3;
		// The raw data file name comes from shared workflow data under RWFileNameKey, the same key
		// OnAction writes back. The as-cast yields null when the entry is missing or is not a
		// string, and in that case the box is left empty.
		string aRWFileName = Args.GetData(WorkflowDataKeys.RWFileNameKey) as string;  
		if (aRWFileName != null)
			m_RawDataFilenameLabel.ValueText = NLSmartString.FromFixedText(aRWFileName);
		panel.AddControl(m_RawDataFilenameLabel);

		return true;
	}	

	//-------------------------------------------------------------------------
	private void AdjustmentType_OnSelectedItemChanged(object sender, EventArgs e)
	{
	}

	//-------------------------------------------------------------------------
	private void AngularDistributionSelectControl_OnSelectedItemChanged(object sender, EventArgs e)
	{
	}

	//-------------------------------------------------------------------------
	private void ElevationnDistributionControl_OnSelectedItemChanged(object sender, EventArgs e)
	{
	}


	//-------------------------------------------------------------------------
	protected override bool OnValidateData(out NLSmartString errorMsg)
	{
		// Null means no error. It is replaced only on the paths that return false.
		errorMsg = null;

		// The key of the selected combo item is kept as a plain int. The command later casts it to
		// an enum, and OnAction stores it with SetIntParamValue.
		mAdjustmentType = ((EntryItem<int>)m_adjustmentSelectionControl.SelectedItem).Key;

		mAngularDistribution = ((EntryItem<int>)m_AngularDistributionSelectControl.SelectedItem).Key;

		mElevationDistribution = ((EntryItem<int>)m_ElevationDistributionControl.SelectedItem).Key; 

	    // The edited text is converted with the formatter attached to the VerticalPrecision
	    // parameter itself, so the field holds whatever int that formatter parses from the text.
	    mVertPrecision = WorkflowArgs.TraverseAdjustmentSettingsArgs.VerticalPrecision.Formatter.FromString(m_VertPrecisionTextControl.ValueText.ToString());

		mHorizPrecision = WorkflowArgs.TraverseAdjustmentSettingsArgs.HorizontalPrecision.Formatter.FromString(m_PrecisionTextControl.ValueText.ToString());

        // Check for validity of FileName to generate reports
        string aFileName = m_RawDataFilenameLabel.ValueText.ToString(); 
        // This test runs before trimming, so a name made only of spaces gets past it. Such a name
        // becomes empty after Trim and is caught by the length test below, unless the character
        // check rejects it first.
        if (string.IsNullOrEmpty(aFileName))
        {
            // Cannot be empty
            errorMsg = SCS900Strings.Err_NoFileNameSpecified;
            return false;
        }
        else
        {
            aFileName = aFileName.Trim(); 
            // The helper returns the offending characters as a string. A non-empty result rejects
            // the name, and the message names both the trimmed file name and the characters found.
            string invalidCharacters = NLHelper.GetInvalidFileNameChars(aFileName);
            if (invalidCharacters.Length > 0)
            {
                errorMsg = SCS900Strings.Err_InvalidCharInFileNameFormat(NLSmartString.FromFixedText(aFileName), NLSmartString.FromFixedText(invalidCharacters));
                return false;
            }

            if (aFileName.Length <= 0)
            {
                errorMsg = SCS900Strings.Err_NoFileNameSpecified;
                return false;
            }
        }

		// The trimmed name is what OnAction saves and passes on to the report workflow.
		mFileName = aFileName;
		return true;
	}

	//-------------------------------------------------------------------------
	protected override bool OnAction()
	{
		// The report is produced by TraverseReportCommand.OnExecute. If it is still null, nothing
		// is saved and no child workflow starts.
		if (traverseReport == null)
		{
			ShowErrorMessage(SCS900Strings.Err_FailedToComputeTraverse);
			return false;
		}

		// The settings are written back to the workflow args only here, after a report exists.
		// WriteTraverseToTracker reads them from the args, so these calls must come before it.
		SetIntParamValue(WorkflowArgs.TraverseAdjustmentSettingsArgs.AdjustmentMethod, mAdjustmentType);
		SetIntParamValue(WorkflowArgs.TraverseAdjustmentSettingsArgs.AngularDistribution, mAngularDistribution);
		SetIntParamValue(WorkflowArgs.TraverseAdjustmentSettingsArgs.ElevationDistribution, mElevationDistribution);
		SetIntParamValue(WorkflowArgs.TraverseAdjustmentSettingsArgs.HorizontalPrecision, mHorizPrecision);
		SetIntParamValue(WorkflowArgs.TraverseAdjustmentSettingsArgs.VerticalPrecision, mVertPrecision);
		// Saving the trimmed name under RWFileNameKey lets the next OnCreatePanel prefill the file
		// name box with it.
		Args.SetData(WorkflowDataKeys.RWFileNameKey, mFileName);

		// The report folder is read from this task's args and handed to the child workflow along
		// with the report and the file name.
		string aReportFolder = Args.GetData(WorkflowDataKeys.ReportFolderKey) as string;

		IWorkflow aReportWorkflow = WorkflowManager.Instance.CreateWorkflow(WORKFLOW_TYPE.WT_TRAVERSE_REPORT);
		aReportWorkflow.Args.SetData(WorkflowDataKeys.TraverseReportKey, traverseReport);
		aReportWorkflow.Args.SetData(WorkflowDataKeys.ReportFolderKey, aReportFolder);
		aReportWorkflow.Args.SetData(WorkflowDataKeys.RWFileNameKey, mFileName);
		// A failed report workflow ends the action before anything is logged or the graphic
		// workflow runs.
		if (!ExecuteWorkflow(aReportWorkflow))
			return false;

		WriteTraverseToTracker(mFileName);

		// The graphic workflow receives the same formatted report object as the report workflow.
		IWorkflow aGraphicWorkflow = WorkflowManager.Instance.CreateWorkflow(WORKFLOW_TYPE.WT_TRAVERSE_GRAPHIC);
		aGraphicWorkflow.Args.SetData(WorkflowDataKeys.TraverseReportKey, traverseReport);
		if (!ExecuteWorkflow(aGraphicWorkflow))
			return false;

		return true;
	}

	/// <summary>
	/// Asynchronous command that computes the traverse report while a wait message is shown, then
	/// checks the outcome on finish.
	/// </summary>
	public class TraverseReportCommand : AsynchronousCommand
	{
		// Constructors
		public TraverseReportCommand(TraverseAdjustmentSettingsTask theTask) : base(theTask)
		{
			pTask = theTask;
		}

		protected override bool OnStart()
		{
			// Replaces the wait box text with the report-generation message before execution
			// starts.
			UpdateWaitMessageBox(SCS900Strings.Txt_GeneratingTraverseReport);
			return true;
		}

		/// <summary>
		/// Cancel is reported as successful, but the two properties below disable it and hide its
		/// button.
		/// </summary>
		protected override bool OnCancel()
		{
			return true;
		}

		public override bool IsCancelEnabled
		{
			get { return false; }
		}

		public override bool HideCancelButton
		{
			get { return true; }
		}

		protected override bool OnFinish()
		{
			// OnExecute returns false without setting the report on several paths, so OnFinish
			// checks the shared field and shows the error itself.
			if (pTask.traverseReport == null)
			{
				ShowErrorMessage(SCS900Strings.Err_FailedToComputeTraverse);
				return false;
			}
			return true;
		}

		protected override bool OnExecute()
		{
            // The folder comes from the command's own Args. A missing or empty folder stops
            // execution before any file is touched or any report is computed.
            string aReportFolder = Args.GetData(WorkflowDataKeys.ReportFolderKey) as string;
            if (string.IsNullOrEmpty(aReportFolder))
			{
				return (false);
			}

            string aReportFileName = Path.Combine(aReportFolder, Constants.SCS900_TRAVERSE_REPORT_RPC);            
            string aXmlReportFile = Path.Combine(aReportFolder, Constants.ROCVN_TRAVERSE_REPORT_RPC);

            // Any report files left by an earlier run are deleted first, so the folder holds only
            // what this run writes.
            if (File.Exists(aReportFileName))
                File.Delete(aReportFileName);

            if (File.Exists(aXmlReportFile))
                File.Delete(aXmlReportFile);

			TraverseAdjustmentSettings theTraverseAdjustmentSettings = new TraverseAdjustmentSettings();
			// These casts rely on the int keys in the static option lists having the same numeric
			// values as the TraverseAdjustType and TraverseErrorDistributionMethod members.
			theTraverseAdjustmentSettings.AdjustmentType = (TraverseAdjustType)(pTask.mAdjustmentType);
			theTraverseAdjustmentSettings.AngularDistribution = (TraverseErrorDistributionMethod)(pTask.mAngularDistribution);
			theTraverseAdjustmentSettings.VerticalDistribution = (TraverseErrorDistributionMethod)(pTask.mElevationDistribution );

			// The site settings cast the open work order's stored unit choices to the Notelib unit
			// enums and take the scale factor from the instrument interface.
			TraverseSiteSettings theSiteSettings = new TraverseSiteSettings();
			theSiteSettings.AngleUnits = (Brimeto.Notelib.Units.AngleUnits)(WorkflowArgs.OpenWOWorkflowArgs.AngleUnit.IntValue);
			theSiteSettings.AzimuthFormats = (Brimeto.Notelib.Units.AzimuthFormats)(WorkflowArgs.OpenWOWorkflowArgs.AzimuthFormat.IntValue);
			theSiteSettings.GridCoordinate = (Brimeto.Notelib.Units.GridCoordinate)(WorkflowArgs.OpenWOWorkflowArgs.GridCoord.IntValue);
			theSiteSettings.SurveyUnits = (Brimeto.Notelib.Units.SurveyUnits) (WorkflowArgs.OpenWOWorkflowArgs.SurveyUnit.IntValue);
			theSiteSettings.ScaleFactor = InstrumentsInterface.TheInstruments.GetScaleFactor(); 
			

			TraverseReport aTraverseReport;
			// The shape object database writes the report to aReportFileName and returns the raw
			// report through the out parameter. When it returns false, traverseReport is left as
			// it was.
			bool IsTraverseComputed = InstrumentsInterface.m_theShapeObjectDB.GenerateTraverseReport(aReportFileName, theTraverseAdjustmentSettings, theSiteSettings, out aTraverseReport);
			
			if (IsTraverseComputed == false)
				return false;

			// The raw report is wrapped with the shared formatter instance. This formatted object
			// is what OnFinish, OnAction and the logging code read.
			pTask.traverseReport = new TraverseReport_Formatted(Brimeto.SCS900.Framework.Converter.Formatters.Instance, aTraverseReport);

            ReportGroupItem[] aReportGroupItems; 
            // A second report is written to the XML file. The report group items it returns are
            // not used here, and its result does not affect the command's return value.
            InstrumentsInterface.m_theShapeObjectDB.WriteTraverseReportToFileForQA(pTask.traverseReport, aXmlReportFile, out aReportGroupItems);

			return true;
		}
		/// <summary>
		/// Owning task: the source of the captured settings and the destination of the computed
		/// report.
		/// </summary>
		TraverseAdjustmentSettingsTask pTask;
	}

    /// <summary>
    /// Out of tolerance means either check fails. Tolerances come from the parameters' IntValue,
    /// and the post-angular-adjustment precisions are parsed from their text with Convert.ToInt32,
    /// which throws if that text is not an integer. Example: tolerances of 5000 and 1000 with
    /// levels of 6000 and 800 fail the elevation test, so the result is true.
    /// </summary>
    private bool IsErrorDistributionOutOfTolerance(TraverseReport theTraverseReport)
    {
        double anAngularTolerance = WorkflowArgs.TraverseAdjustmentSettingsArgs.HorizontalPrecision.IntValue;
        double anElevationTolerance = WorkflowArgs.TraverseAdjustmentSettingsArgs.VerticalPrecision.IntValue;

        int PostAdjustedAngularLevel = Convert.ToInt32(theTraverseReport.AfterAngularAdjustment.HorizontalPrecisionMid.ToString());
        int PostAdjustedElevationLevel = Convert.ToInt32(theTraverseReport.AfterAngularAdjustment.VerticalPrecisionMid.ToString());

        // Both levels must reach their tolerances for the traverse to count as in tolerance.
        if (PostAdjustedAngularLevel >= anAngularTolerance && PostAdjustedElevationLevel >= anElevationTolerance)
        {
            return false;
        }
        return true;
    }

	/// <summary>
	/// Writes two logger sections: the chosen settings first, then the report summary. Without a
	/// logger in the workflow data the method returns without writing.
	/// </summary>
	private void WriteTraverseToTracker(string RWFile)
	{
		IGCTaskLogger theLogger = GetData(WorkflowDataKeys.LoggerKey) as IGCTaskLogger;

		if (theLogger == null)
		{
			return;
		}

		IGCTaskSection theSection = theLogger.StartSection(SCS900Strings.Task_TraverseAdjustmentSetting, LoggerFlags.LF_NoColumnHeader);

		// The int parameters are cast back to enums and mapped to display text by the two helper
		// methods below.
		theSection.AddText(SCS900Strings.Txt_AdjustmentType, GetTraverseAdjustType((TraverseAdjustType) (WorkflowArgs.TraverseAdjustmentSettingsArgs.AdjustmentMethod.IntValue)));
		theSection.AddText(SCS900Strings.Txt_AngularDistribution, GetTraverseErrorDistribution((TraverseErrorDistributionMethod)WorkflowArgs.TraverseAdjustmentSettingsArgs.AngularDistribution.IntValue));
		theSection.AddText(SCS900Strings.Txt_VerticalDistribution, GetTraverseErrorDistribution((TraverseErrorDistributionMethod)WorkflowArgs.TraverseAdjustmentSettingsArgs.ElevationDistribution.IntValue));
		theSection.AddText(SCS900Strings.Txt_HorizontalPrecision, SCS900Strings.Txt_PrecisionFormat(WorkflowArgs.TraverseAdjustmentSettingsArgs.HorizontalPrecision.Value));
		theSection.AddText(SCS900Strings.Txt_VerticalPrecision, SCS900Strings.Txt_PrecisionFormat(WorkflowArgs.TraverseAdjustmentSettingsArgs.VerticalPrecision.Value));
		theSection.Save();

		theSection = theLogger.StartSection(SCS900Strings.Workflow_TraverseReport, LoggerFlags.LF_NoColumnHeader);

		// The tolerance check works on the raw report inside the formatted wrapper, not on the
		// formatted strings.
		bool IsOutOfTolerance = IsErrorDistributionOutOfTolerance(traverseReport.RawReport);

		if (IsOutOfTolerance)
		{
			theSection.AddText(SCS900Strings.Txt_TraverseIsOutOfTolerance,NLSmartString.Empty);
		}
		else
		{
			theSection.AddText(SCS900Strings.Txt_TraverseIsInTolerance, NLSmartString.Empty);
		}

		theSection.AddText(SCS900Strings.Lbl_RawDataFilename, NLSmartString.FromFixedText(RWFile));

		//Before
		theSection.AddText( SCS900Strings.Txt_BeforeAdjustment, NLSmartString.Empty);
		theSection.AddText(SCS900Strings.Txt_AngularMisclosure, traverseReport.BeforeAdjustment.AngularMisclosureBefore);

		theSection.AddText(SCS900Strings.Txt_EastingMisclosure, traverseReport.BeforeAdjustment.EastingMisclosureBefore);
		theSection.AddText(SCS900Strings.Txt_NorthingMisclosure, traverseReport.BeforeAdjustment.NorthingMisclosureBefore);

		theSection.AddText(SCS900Strings.Txt_VerticalMisclosure, traverseReport.BeforeAdjustment.VerticalMisclosureBefore);
		theSection.AddText(SCS900Strings.Txt_HorizontalMisclosure, traverseReport.BeforeAdjustment.HorizontalMisclosureBefore);
		theSection.AddText(SCS900Strings.Txt_TraverseLength, traverseReport.BeforeAdjustment.TraverseLength);
		theSection.AddText(SCS900Strings.Txt_HorizontalPrecision, SCS900Strings.Txt_PrecisionFormat(traverseReport.BeforeAdjustment.HorizontalPrecisionBefore));
		
		// After angular adjustment
		theSection.AddText(SCS900Strings.Txt_AfterAngularAdjustment, NLSmartString.Empty);
		theSection.AddText(SCS900Strings.Txt_AngularMisclosure, traverseReport.AfterAngularAdjustment.AngularMisclosureMid);

		theSection.AddText(SCS900Strings.Txt_EastingMisclosure, traverseReport.AfterAngularAdjustment.EastingMisclosureMid);
		theSection.AddText(SCS900Strings.Txt_NorthingMisclosure, traverseReport.AfterAngularAdjustment.NorthingMisclosureMid);

		theSection.AddText(SCS900Strings.Txt_VerticalMisclosure, traverseReport.AfterAngularAdjustment.VerticalMisclosureMid);
		theSection.AddText(SCS900Strings.Txt_HorizontalMisclosure, traverseReport.AfterAngularAdjustment.HorizontalMisclosureMid);

		theSection.AddText(SCS900Strings.Txt_HorizontalPrecision, SCS900Strings.Txt_PrecisionFormat(traverseReport.AfterAngularAdjustment.HorizontalPrecisionMid));
		theSection.AddText(SCS900Strings.Txt_VerticalPrecision, SCS900Strings.Txt_PrecisionFormat(traverseReport.AfterAngularAdjustment.VerticalPrecisionMid));

		// After distance adjustment
		theSection.AddText(SCS900Strings.Txt_AfterDistanceAdjustment, NLSmartString.Empty);
		theSection.AddText(SCS900Strings.Txt_EastingMisclosure, traverseReport.AfterDistanceAdjustment.EastingMisclosureFinal);
		theSection.AddText(SCS900Strings.Txt_NorthingMisclosure, traverseReport.AfterDistanceAdjustment.NorthingMisclosureFinal);

		theSection.AddText(SCS900Strings.Txt_VerticalMisclosure, traverseReport.AfterDistanceAdjustment.VerticalMisclosureFinal);

		//Station Shot History
		theSection.AddText(SCS900Strings.Lbl_Stations, NLSmartString.Empty);
		// Stations are numbered from one, so index 0 is logged as station 1.
		for (int i = 0; i < traverseReport.Header.Stations.Count(); i++)
		{
			theSection.AddText(SCS900Strings.Txt_StationNoFormat(NLSmartString.FromFixedText((i + 1).ToString())), NLSmartString.FromFixedText((traverseReport.Header.Stations)[i]));
		}

		//Start point
		theSection.AddText(SCS900Strings.Lbl_StartPoint, NLSmartString.FromFixedText(traverseReport.Header.StartingPointId));

		//Backsight Info
		theSection.AddText(SCS900Strings.Lbl_BacksightPoint_Full, NLSmartString.FromFixedText(traverseReport.Header.BacksightPointId));
		theSection.AddText(SCS900Strings.Lbl_BacksightAzimuth, traverseReport.Header.BacksightAzimuth);

		//End point
		theSection.AddText(SCS900Strings.Lbl_EndPoint, NLSmartString.FromFixedText(traverseReport.Header.EndPointId));

		//Forsight info
		theSection.AddText(SCS900Strings.Lbl_ForesightPoint_Full, NLSmartString.FromFixedText(traverseReport.Header.ForesightPointId));
		theSection.AddText(SCS900Strings.Lbl_ForesightAzimuth, traverseReport.Header.ForesightAzimuth);

		// The scale factor is read again from the instrument and formatted with the scale factor
		// double formatter.
		theSection.AddText(SCS900Strings.Lbl_ScaleFactor, Brimeto.SCS900.Framework.Converter.Formatters.Instance.GetDoubleFormatter(DoubleFormatTypes.DFT_SCALEFACTOR).ToString(InstrumentsInterface.TheInstruments.GetScaleFactor(), false, false, 6));
		theSection.Save();
	}

	/// <summary>
	/// Every value other than the compass adjustment, including unexpected ones, is shown as
	/// Transit.
	/// </summary>
	private Brimeto.Notelib.NLSmartString GetTraverseAdjustType(TraverseAdjustType theTraverseAdjType)
	{
		if (theTraverseAdjType == TraverseAdjustType.TAT_COMPASS_ADJUSTMENT)
			return SCS900Strings.Txt_Compass;
		return SCS900Strings.Txt_Transit;
	}

	/// <summary>
	/// Any method other than the two named cases falls through to the None text, the same label the
	/// option lists use for key 2.
	/// </summary>
	private Brimeto.Notelib.NLSmartString GetTraverseErrorDistribution(TraverseErrorDistributionMethod theMethod)
	{
		switch (theMethod)
		{
			case TraverseErrorDistributionMethod.DQT_EQUAL_PROPORTION:
				return SCS900Strings.Txt_EqualProportions;
			case TraverseErrorDistributionMethod.DQT_PROPORTIONAL_TO_DISTANCE:
				return SCS900Strings.Txt_ProportionalToDistance;
		}

		return SCS900Strings.Value_Solution_None;
	}

	/// <summary>
	/// The order of the Add calls sets the order of the combo entries. Adjustment keys start at 1,
	/// while both distribution lists start at 0.
	/// </summary>
	static TraverseAdjustmentSettingsTask()
	{
		AdjustmentTypeItems.Add(1, SCS900Strings.Txt_Compass);
        AdjustmentTypeItems.Add(2, SCS900Strings.Txt_Transit);

		AngularDistributionItems.Add(0, SCS900Strings.Txt_ProportionalToDistance);
		AngularDistributionItems.Add(1, SCS900Strings.Txt_EqualProportions);
		AngularDistributionItems.Add(2, SCS900Strings.Value_Solution_None);

		ElevationDistributionItems.Add(0, SCS900Strings.Txt_ProportionalToDistance);
		ElevationDistributionItems.Add(1, SCS900Strings.Txt_EqualProportions);
		ElevationDistributionItems.Add(2, SCS900Strings.Value_Solution_None);
	}
	#endregion

	#region Private Fields
	/// <summary>
	/// These option lists are shared by every instance and filled once by the static constructor.
	/// Readonly fixes only the reference, not the list contents.
	/// </summary>
	public static readonly EntryItemList<int> AdjustmentTypeItems = new EntryItemList<int>();
	
	public static readonly EntryItemList<int> AngularDistributionItems = new EntryItemList<int>();
	
	public static readonly EntryItemList<int> ElevationDistributionItems = new EntryItemList<int>();
	
	private Brimeto.SCS900.UI.IGCComboBoxControl m_adjustmentSelectionControl;
	private Brimeto.SCS900.UI.IGCStaticTextControl m_LabelForErrorDistribution;
	private Brimeto.SCS900.UI.IGCComboBoxControl m_AngularDistributionSelectControl;
	private Brimeto.SCS900.UI.IGCComboBoxControl m_ElevationDistributionControl;
	private Brimeto.SCS900.UI.IGCStaticTextControl m_LabelForToleranceLevel;
	protected Brimeto.SCS900.UI.IGCCompoundControl horizontalPrecisionControl;
	protected Brimeto.SCS900.UI.IGCCompoundControl verticalPrecisionControl;
	private Brimeto.SCS900.UI.IGCStaticTextControl m_LabelforHorizontalPrecision;
	private Brimeto.SCS900.UI.IGCStaticTextControl m_LabelForVerticalPrecision;
	private Brimeto.SCS900.UI.IGCEditableTextControl m_PrecisionTextControl;
	private Brimeto.SCS900.UI.IGCEditableTextControl m_VertPrecisionTextControl;
	private Brimeto.SCS900.UI.IGCEditableTextControl m_RawDataFilenameLabel;
	private Brimeto.SCS900.UI.IGCStaticTextControl m_LabelForRawDataFilename;
	/// <summary>
	/// Values captured by OnValidateData, read by TraverseReportCommand.OnExecute and saved by
	/// OnAction.
	/// </summary>
	private string mFileName;
	private int mAdjustmentType;
	private int mAngularDistribution;
	private int mElevationDistribution;
	private int mVertPrecision;
	private int mHorizPrecision;

	/// <summary>
	/// Set by TraverseReportCommand.OnExecute on success, and read by OnFinish, OnAction and
	/// WriteTraverseToTracker.
	/// </summary>
	protected TraverseReport_Formatted traverseReport;

	#endregion
}
