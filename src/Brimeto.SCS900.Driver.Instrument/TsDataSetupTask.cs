/*
 * Builds the setup panel and drives the shot workflow of the total-station data setup task.
 * OnCreatePanel resets the tolerance and layout flags, creates the backing table, binds the shot
 * grid to it, and adds the result area, the optional buttons and the optional elevation check box.
 * Adding a shot runs a sub-workflow and hands the measured shot to the instrument, then recomputes
 * the resection and rebuilds the rows. OnAction lets the task finish only with at least two used
 * shots and a valid instrument location, and it asks for confirmation when the result is out of
 * tolerance.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Brimeto.Notelib;
using Brimeto.SCS900.Driver.Instrument;
using Brimeto.SCS900.Framework;
using Brimeto.SCS900.Framework.Converter;
using Brimeto.SCS900.Framework.Data;
using Brimeto.SCS900.Framework.Position;
using Brimeto.SCS900.Framework.WorkflowArgs;
using Brimeto.SCS900.Framework.Workflow;
using Brimeto.SCS900.Resources;
using Brimeto.SCS900.UI;

namespace Brimeto.SCS900.Driver.Instrument
{
	partial class TsDataSetupTask
	{
		public override NLSmartString TaskName
		{
			get { return SCS900Strings.Workflow_Ts_DataSetup; }
		}

		/// <summary>
		/// Decides whether the Add Point, Settings and Report buttons are created and which format
		/// the result text uses. A subclass returning false gets no buttons and the text that
		/// includes coordinate deltas.
		/// </summary>
		protected virtual bool ShowStatusText
		{
			get { return true; }
		}

		public TsDataSetupTask(IWorkflowArgs args) : base(args)
		{

		}

		protected override bool OnCreatePanel(IGCExpandablePanel panel,
			IGCUIFactory UIFactory)
		{
			m_bInTolerance = false;
			m_bShowCompoundCtrlContent = false;
			m_UIFactory = UIFactory;
			// The table must exist before the grid is bound to it below.
			InitializeResultSource();

			m_cResultCompound = UIFactory.CreateCompoundControl();
			m_cStatusBitmap = UIFactory.CreateBitmapControl();
			m_cStatusBitmap.SetBitmap(m_bInTolerance ?
				SCS900Bitmaps.In_Tolerance : SCS900Bitmaps.Out_Of_Tolerance);

			m_cResultHelpText = UIFactory.CreateStaticTextControl();
			m_cResultHelpText.IsMultiLine = true;
			m_cResultHelpText.HasBorder = false;
			m_cResultHelpText.AutoWidth = 100;
			// Before any shot is added, the result area shows only a prompt naming the Add Point
			// button.
			m_cResultHelpText.StaticText = SCS900Strings.Info_AddRefPtFormat(SCS900Strings.Btn_AddPoint);

			m_cResultCompound.AddLeftControl(m_cResultHelpText);
			
            panel.AddControl(m_cResultCompound);


			if (ShowStatusText)
			{
				m_cControlGroup = UIFactory.CreateButtonGroupControl();
				m_cControlGroup.AddButton(SCS900Strings.Btn_AddPoint, delegate(object sender, EventArgs e)
				                                                      {
				                                                      	AddPointShot();
				                                                      });
				m_cControlGroup.AddButton(SCS900Strings.Btn_Settings, delegate(object sender, EventArgs e)
				                                                      {
				                                                      	OpenSettingsWorkflow();
				                                                      });
				m_cControlGroup.AddButton(SCS900Strings.Btn_Report, delegate(object sender, EventArgs e)
				                                                    {
				                                                    	OpenReportWorkflow();
				                                                    });
				panel.AddControl(m_cControlGroup);
			}
			
			m_cShotDataGrid = UIFactory.CreateDataGrid();
			m_cShotDataGrid.SetSelectedRowOnGridMouseDown = false;
			// Each check-box column pairs a check-state field with a text field. The point-name
			// column shows the shot name from UsePointPosition with the use-in-calculation state
			// from UsePointElevation. The grid column order here gives the ColNum values that
			// OnCheckBoxClicked relies on.
			m_cShotDataGrid.AddCheckBoxColumn(SCS900Strings.Col_PointName, "UsePointElevation", "UsePointPosition");
			m_cShotDataGrid.AddTextColumn(SCS900Strings.Col_HAError, "HAError");
			m_cShotDataGrid.AddCheckBoxColumn(SCS900Strings.Col_HDError, "UseHD", "HDError");
			m_cShotDataGrid.AddCheckBoxColumn(SCS900Strings.Col_VDError, "UseVD", "VDError");
			
			// The delta column order follows the same CoordinateOrder setting used when the table
			// was built.
			if(OpenWOWorkflowArgs.CoordinateOrder.IntValue == (int)CoordinateOrder.NorthingEasting)
			{
				m_cShotDataGrid.AddTextColumn(SCS900Strings.Col_DeltaNorthing, "DeltaNorthing");
				m_cShotDataGrid.AddTextColumn(SCS900Strings.Col_DeltaEasting, "DeltaEasting");
			}
			else
			{
				m_cShotDataGrid.AddTextColumn(SCS900Strings.Col_DeltaEasting, "DeltaEasting");
				m_cShotDataGrid.AddTextColumn(SCS900Strings.Col_DeltaNorthing, "DeltaNorthing");
			}

			m_cShotDataGrid.DataSource = m_dtValSource;
			m_cShotDataGrid.OnCheckBoxClicked += OnCheckBoxClicked;
			panel.AddControl(m_cShotDataGrid);


			if (!useCheckBoxes)
			{
				m_cOverwriteInstrument = UIFactory.CreateCheckBoxGroupControl();
				m_cOverwriteInstrument.AddCheckBox(SCS900Strings.Item_OverwriteInstrumentElevation);
				m_cOverwriteInstrument.SetChecked(0, false);
				m_cOverwriteInstrument.ItemClick += OnElevationItemClick;
				panel.AddControl(m_cOverwriteInstrument);
			}
			return true;
		}

		/// <summary>
		/// Asks for confirmation when the box is checked and unchecks it unless the answer is Yes.
		/// Unchecking needs no prompt. The final state of the box is stored in
		/// TsSetupArgs.SetElevationBenchmark either way.
		/// </summary>
		protected void OnElevationItemClick(int nIndex)
		{
			if (m_cOverwriteInstrument.IsChecked(nIndex))
			{
				if (m_UIFactory.ShowMessageBox(SCS900Strings.Title_Question, SCS900Strings.Info_BenchmarkElevationQuestion, MessageBoxType.YesNo) != MessageBoxResultType.Yes)
				{
					m_cOverwriteInstrument.SetChecked(nIndex, false);
				}
				RefreshPanelDisplay();
			}
			SetBoolParamValue(TsSetupArgs.SetElevationBenchmark, m_cOverwriteInstrument.IsChecked(nIndex));
		}

		protected override bool OnValidateData(out NLSmartString errorMsg)
		{
			errorMsg = null;
			return true;
		}

		protected void OpenSettingsWorkflow()
		{
			IWorkflow settingFlow = WorkflowManager.Instance.CreateWorkflow(WORKFLOW_TYPE.TSSETTINGS);
			// Returns early when the settings workflow does not complete. Otherwise the current
			// RMS values are checked again against the tolerances without recomputing the
			// resection.
			if (!ExecuteWorkflow(settingFlow))
				return;
			UpdateShotErrorsStatistics(true);
			RefreshPanelDisplay();
		}

		/// <summary>
		/// Runs the shot sub-workflow and adds the measured point to the instrument's setup shots.
		/// </summary>
		protected void AddPointShot()
		{
			IWorkflow addShotFlow = WorkflowManager.Instance.CreateWorkflow(WORKFLOW_TYPE.TSSHOTFLOW);
			addShotFlow.Args.SetData(TsSetupArgs.IsTsSetup, m_bIsTsSetup);
			addShotFlow.Args.SetData(ShotFlowArgs.IsCommonFlow, false);

			bool bExecuted = ExecuteWorkflow(addShotFlow);
			// The IsTsSetup flag is read back even when the sub-workflow is cancelled, so its
			// value carries over to the next call.
			m_bIsTsSetup = (bool)addShotFlow.Args.GetData(TsSetupArgs.IsTsSetup);
			if (!bExecuted)
				return;

			IGCPoint point = (IGCPoint)addShotFlow.Args.GetData(ShotFlowArgs.Point);

			// The point name is stored as LastRefPt and then read back from there as the shot
			// name.
			SetParamValue(TsSetupArgs.LastRefPt, NLSmartString.FromFixedText(point.Name));

			TSShotData shotData = (TSShotData)addShotFlow.Args.GetData(ShotFlowArgs.ShotData);
			List<TsRepShotData> allShots;
			// Uses the list stored in the task arguments, or an empty list when none is stored.
			if (Args.GetData(ShotFlowArgs.TsRepShotDataList) == null)
				allShots = new List<TsRepShotData>();
			else
			{
				allShots = (List<TsRepShotData>)Args.GetData(ShotFlowArgs.TsRepShotDataList);
			}

			string strPointName = TsSetupArgs.LastRefPt.StringValue;
			string strDescription = string.Empty;
			strDescription = (String)point[PointAttributes.Description];
			NLLocation loc = point.Location;

			ShotPrismInfo ShotInfo = new ShotPrismInfo();
			ShotInfo.ePrismType = (PrismTypes)ChangeTargetArgs.ChangeTargetType.IntValue;
			// Prism details are filled only for a known prism type. The target height comes from
			// the instrument's HR and the prism offset is zero.
			if (ShotInfo.ePrismType != PrismTypes.Unknown)
			{
				ShotInfo.dPrismConstant = InstrumentsInterface.TheInstruments.GetPrismConstant(ShotInfo.ePrismType);
				ShotInfo.dTargetHeight = InstrumentsInterface.TheInstruments.HR;
				ShotInfo.dPrismOffset = 0;
				if(ShotInfo.ePrismType == PrismTypes.Custom3D)
					ShotInfo.sCustomPrismName = ChangeTargetArgs.CustomTargetName.StringValue;
			}
			InstrumentsInterface.TheInstruments.AddShot(strPointName, strDescription, loc, shotData,
			                                            InstrumentsInterface.TheInstruments.HR, allShots, ShotInfo);


			// Residuals must be recomputed before PopulateShotRows reads them.
			RecomputeResection();
			PopulateShotRows();
		}

		protected void OpenReportWorkflow()
		{
			IWorkflow reportFlow = WorkflowManager.Instance.CreateWorkflow(WORKFLOW_TYPE.GENERIC_REPORT_SELECTOR);
			ExecuteWorkflow(reportFlow);
		}

		/// <summary>
		/// Gates completion: fewer than two used shots or an invalid instrument location blocks it
		/// with an error message. m_bInTolerance is the value last set by the result update, and
		/// when it is false the user must answer Yes to finish.
		/// </summary>
		protected override bool OnAction()
		{
			if (InstrumentsInterface.TheInstruments.GetTsSetupHelper().GetShotUsed() < 2)
			{
				ShowErrorMessage(SCS900Strings.Err_MorePointsNeeded_Resection);
				return false;
			}

			if (InstrumentsInterface.TheInstruments.GetTsSetupHelper().GetInstrumentLoc().IsValid() == false)
			{
				ShowErrorMessage(SCS900Strings.Err_CannotComputeResection);
				return false;
			}

            if (!m_bInTolerance)
            {
				if(ShowMessageBox(SCS900Strings.Msg_CompleteTsSetup, MessageBoxType.YesNo) != MessageBoxResultType.Yes)
					return false;
            }

            return true;
		}
	}
}
