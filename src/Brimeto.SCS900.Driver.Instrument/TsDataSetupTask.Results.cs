/*
 * Builds and refreshes the shot-residual table behind the setup grid, reacts to its check boxes,
 * recomputes the resection and shows whether the result is in tolerance. After a check-box click
 * or a new shot, RecomputeResection works through the setup helper and then calls
 * UpdateShotErrorsStatistics. That method updates the result text and bitmap, then calls
 * SetupStation, which pushes the station and backsight to the instrument or invalidates the
 * station. PopulateShotRows then rewrites the rows from the helper's residuals.
 * InitializeResultSource must run before the grid binds to the table, and the table's column order
 * is shared by index with the row writes and the click handling.
 */
using System;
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
        /// <summary>
        /// Creates the grid's backing table with nine columns that the rest of the class addresses
        /// by index 0 to 8, so this order is fixed. The first column carries the shot name and the
        /// second the shot's use-in-calculation check state. The two delta columns swap places with
        /// the CoordinateOrder setting, and PopulateShotRows and OnCreatePanel read the same
        /// setting to stay aligned.
        /// </summary>
        private void InitializeResultSource()
        {
            m_dtValSource = new DataTable("RefPointSources");
            m_dtValSource.Columns.Add("UsePointPosition", Type.GetType("System.String"));
            m_dtValSource.Columns.Add("UsePointElevation", typeof(CheckBoxState));
            m_dtValSource.Columns.Add("HAError", typeof(NLSmartString));
            m_dtValSource.Columns.Add("HDError", typeof(NLSmartString));
            m_dtValSource.Columns.Add("UseHD", typeof(CheckBoxState));
            m_dtValSource.Columns.Add("VDError", typeof(NLSmartString));
            m_dtValSource.Columns.Add("UseVD", typeof(CheckBoxState));
            if (OpenWOWorkflowArgs.CoordinateOrder.IntValue == (int)CoordinateOrder.NorthingEasting)
            {
                m_dtValSource.Columns.Add("DeltaNorthing", typeof(NLSmartString));
                m_dtValSource.Columns.Add("DeltaEasting", typeof(NLSmartString));
            }
            else
            {
                m_dtValSource.Columns.Add("DeltaEasting", typeof(NLSmartString));
                m_dtValSource.Columns.Add("DeltaNorthing", typeof(NLSmartString));
            }
        }

        /// <summary>
        /// Fills the table from the setup helper with one row per shot, in the helper's shot order.
        /// Existing rows are overwritten in place, and new rows are appended once the index passes
        /// the current row count. Rows are never removed here. Ends by refreshing the panel so the
        /// grid shows the new values.
        /// </summary>
        protected void PopulateShotRows()
        {
            double hdResidual;
            double vdResidual;
            double haResidual;

            double deNResidual;
            double deEResidual;
            double deHResidual;
            DoubleFormatter distFormatter = Formatters.Instance.GetDoubleFormatter(DoubleFormatTypes.FloatDis);
            DoubleFormatter residualFormatter = Formatters.Instance.GetDoubleFormatter(DoubleFormatTypes.Residual);
            DoubleFormatter angleFormatter = Formatters.Instance.GetDoubleFormatter(DoubleFormatTypes.Angle);

            int shotCount = InstrumentsInterface.TheInstruments.GetTsSetupHelper().GetShotCount();
            int validRowCount = m_dtValSource.Rows.Count;
            for (int index = 0; index < shotCount; index++)
            {
                string strShotName = InstrumentsInterface.TheInstruments.GetTsSetupHelper().GetShotNameAt(index);

                // The helper returns residuals in the order HD, VD, HA and E, N, H, so the out
                // arguments are listed to match that order.
                InstrumentsInterface.TheInstruments.GetTsSetupHelper().GetHAHDVDResidualValues(strShotName, out hdResidual, out vdResidual, out haResidual);
                InstrumentsInterface.TheInstruments.GetTsSetupHelper().GetDxDyDzResidualValues(strShotName, out deEResidual, out deNResidual, out deHResidual);

                // HA uses the angle formatter, HD and both coordinate deltas use the floating
                // distance formatter, and VD uses the residual formatter.
                NLSmartString haError = angleFormatter.ToString(haResidual, false, false);
                NLSmartString hdError = distFormatter.ToString(hdResidual, false, false);
                NLSmartString vdError = residualFormatter.ToString(vdResidual, false, false);
                NLSmartString deN = distFormatter.ToString(deNResidual, false, false);
                NLSmartString deE = distFormatter.ToString(deEResidual, false, false);

                // The reference point's HA residual is shown as a fixed dash text instead of a
                // number.
                if (InstrumentsInterface.TheInstruments.GetTsSetupHelper().IsRefPt(strShotName))
                    haError = NLSmartString.FromFixedText("---");

                ResectionShot stShot = InstrumentsInterface.TheInstruments.GetTsSetupHelper().GetShotAt(index);
                CheckBoxState useInCal = (stShot.UseInCalc) ? CheckBoxState.CheckBoxChecked : CheckBoxState.CheckBoxUnchecked;
                CheckBoxState useHD, useVD;
                // The target location's dimension decides which boxes appear: a 1D target hides HD
                // and offers VD, a 3D target offers both, and any other target offers HD and hides
                // VD.
                if (stShot.TargetLoc.Is1d())
                {
                    useHD = CheckBoxState.CheckBoxHide;
                    useVD = (stShot.UseVD) ? CheckBoxState.CheckBoxChecked : CheckBoxState.CheckBoxUnchecked;
                }
                else if(stShot.TargetLoc.Is3d())
                {
                    useHD = (stShot.UseHD) ? CheckBoxState.CheckBoxChecked : CheckBoxState.CheckBoxUnchecked;
                    useVD = (stShot.UseVD) ? CheckBoxState.CheckBoxChecked : CheckBoxState.CheckBoxUnchecked;
                }
                else
                {
                    useHD = (stShot.UseHD) ? CheckBoxState.CheckBoxChecked : CheckBoxState.CheckBoxUnchecked;
                    useVD = CheckBoxState.CheckBoxHide;
                }

                // Row indexes match shot indexes. For example, with 3 rows and 5 shots, shots 0 to
                // 2 overwrite their rows and shots 3 and 4 are appended.
                if (index < validRowCount)
                {
                    m_dtValSource.Rows[index][0] = strShotName;
                    m_dtValSource.Rows[index][1] = useInCal;
                    m_dtValSource.Rows[index][2] = haError;
                    m_dtValSource.Rows[index][3] = hdError;
                    m_dtValSource.Rows[index][4] = useHD;
                    m_dtValSource.Rows[index][5] = vdError;
                    m_dtValSource.Rows[index][6] = useVD;

                    // Columns 7 and 8 hold the deltas in the order InitializeResultSource chose,
                    // so the same setting decides which value goes first.
                    if (OpenWOWorkflowArgs.CoordinateOrder.IntValue == (int)CoordinateOrder.NorthingEasting)
                    {   
                        m_dtValSource.Rows[index][7] = deN;
                        m_dtValSource.Rows[index][8] = deE;
                    }
                    else
                    {
                        m_dtValSource.Rows[index][7] = deE;
                        m_dtValSource.Rows[index][8] = deN;
                    }
                }
                else
                {
                    if (OpenWOWorkflowArgs.CoordinateOrder.IntValue == (int)CoordinateOrder.NorthingEasting)
                    {
                        m_dtValSource.Rows.Add(new object[] { strShotName, useInCal, haError, hdError, useHD, vdError, useVD, deN, deE });
                    }
                    else
                    {
                        m_dtValSource.Rows.Add(new object[] { strShotName, useInCal, haError, hdError, useHD, vdError, useVD, deE, deN });
                    }
                }
            }
            RefreshPanelDisplay();
        }

        /// <summary>
        /// Handles a check box toggled in the grid. The clicked row supplies the shot name, and its
        /// stored check state is taken as the new choice: Unchecked turns use off and any other
        /// state turns it on. Grid column 0 is the point-name box (table column 1), column 2 the HD
        /// box (table column 4), and column 3 the VD box (table column 6). The first flag passed to
        /// UseShot is true exactly when one of the HD or VD flags passed with it is true. Clicks in
        /// other columns change nothing but still trigger a recompute.
        /// </summary>
        private void OnCheckBoxClicked(object sender, DataGridCheckBoxEventArgs e)
        {
            int shotCount = InstrumentsInterface.TheInstruments.GetTsSetupHelper().GetShotCount();
            string strShotName = string.Empty;
            int index = -1;
            // The loop only locates the clicked row. Index stays -1 when RowNum is outside the
            // shot range, and then nothing is recomputed.
            for (int realIndex = 0; realIndex < shotCount; realIndex++)
            {
                DataRow dataRow = m_dtValSource.Rows[realIndex];
                if (e.RowNum == realIndex)
                {
                    strShotName = (string)dataRow[0];
                    if (e.ColNum == 0)
                    {
                        // A cell that does not hold a CheckBoxState is ignored.
                        if (dataRow[1].GetType() == typeof(CheckBoxState))
                        {
                            if (((CheckBoxState)dataRow[1]) == CheckBoxState.CheckBoxUnchecked)
                            {
                                // Dropping the reference point also resets the helper's angle
                                // offset to the missing-value marker.
                                if (InstrumentsInterface.TheInstruments.GetTsSetupHelper().IsRefPt(strShotName))
                                {
                                    InstrumentsInterface.TheInstruments.GetTsSetupHelper().SetAngleOffset(InvalidDouble, "");
                                }
                                InstrumentsInterface.TheInstruments.GetTsSetupHelper().UseShot(strShotName, false, false, false);
                            }
                            else
                                InstrumentsInterface.TheInstruments.GetTsSetupHelper().UseShot(strShotName, true, true, true);
                        }
                    }
                    else if (e.ColNum == 2)
                    {
                        // The VD state is kept, so turning HD off leaves the shot in use only if
                        // VD stays on.
                        bool useVD = (((CheckBoxState)dataRow[6]) == CheckBoxState.CheckBoxChecked);
                        if (dataRow[4].GetType() == typeof(CheckBoxState))
                        {
                            if (((CheckBoxState)dataRow[4]) == CheckBoxState.CheckBoxUnchecked)
                                InstrumentsInterface.TheInstruments.GetTsSetupHelper().UseShot(strShotName, useVD, false, useVD);
                            else
                                InstrumentsInterface.TheInstruments.GetTsSetupHelper().UseShot(strShotName, true, true, useVD);
                        }
                    }
                    else if (e.ColNum == 3)
                    {
                        // Mirrors the HD case: turning VD off keeps the shot in use only through
                        // HD, and turning it on uses the shot with HD unchanged.
                        bool bUseHD = (((CheckBoxState)dataRow[4]) == CheckBoxState.CheckBoxChecked);
                        if (dataRow[6].GetType() == typeof(CheckBoxState))
                        {
                            if (((CheckBoxState)dataRow[6]) == CheckBoxState.CheckBoxUnchecked)
                                InstrumentsInterface.TheInstruments.GetTsSetupHelper().UseShot(strShotName, bUseHD, bUseHD, false);
                            else
                                InstrumentsInterface.TheInstruments.GetTsSetupHelper().UseShot(strShotName, true, bUseHD, true);
                        }
                    }
                    index = realIndex;
                    break;
                }
            }
            if (index == -1)
                return;
            // The resection is recomputed before the rows are rebuilt so the table shows residuals
            // for the new shot selection.
            RecomputeResection();
            PopulateShotRows();
        }

        /// <summary>
        /// Recomputes the resection and its residuals in the setup helper. Returns false when the
        /// resection fails, the instrument location is invalid, or either residual recompute fails.
        /// For a 3D instrument location, a scale factor is generated from the projection, and when
        /// that succeeds the shots and resection are recomputed once more before the residuals. The
        /// result display is updated in every case, failures included.
        /// </summary>
        protected virtual bool RecomputeResection()
        {
            bool bResult = true;
            if (!InstrumentsInterface.TheInstruments.GetTsSetupHelper().ComputeResection()
                || !InstrumentsInterface.TheInstruments.GetTsSetupHelper().GetInstrumentLoc().IsValid())
            {
                bResult = false;
            }
            else
            {
                if (InstrumentsInterface.TheInstruments.GetTsSetupHelper().GetInstrumentLoc().Is3d())
                {
                    if (InstrumentsInterface.TheInstruments.GenerateTsScaleFactorFromProjection(
                        InstrumentsInterface.TheInstruments.GetTsSetupHelper().GetInstrumentLoc()) == true)
                        InstrumentsInterface.TheInstruments.GetTsSetupHelper().RecomputeShotAndResection();
                }
                // Because of the ||, the Dx/Dy/Dz errors are not recomputed when the HA/HD/VD
                // recompute fails.
                if (!InstrumentsInterface.TheInstruments.GetTsSetupHelper().ReComputeHAHDVDErrors()
                    || !InstrumentsInterface.TheInstruments.GetTsSetupHelper().ReComputeDxDyDzErrors())
                    bResult = false;
            }
            UpdateShotErrorsStatistics(bResult);
            return bResult;
        }

        /// <summary>
        /// Reads the residual RMS values from the setup helper in the order HA, HD, VD, then E, N,
        /// Z. It is virtual, so a subclass may supply other statistics.
        /// </summary>
        protected virtual void GetTsSetupErrorStatistics(out double haResidualRms, out double hdResidualRms, out double vdResidualRms, out double deEResidualRms, out double deNResidualRms, out double deZResidualRms)
        {
            InstrumentsInterface.TheInstruments.GetTsSetupHelper().GetMeanHAHDVDRmsValues(out haResidualRms, out hdResidualRms, 
                out vdResidualRms);
            InstrumentsInterface.TheInstruments.GetTsSetupHelper().GetMeanDxDyDzRmsValues(out deEResidualRms, out deNResidualRms, 
                out deZResidualRms);
        }

        /// <summary>
        /// Updates the result area from the helper's state, then always calls SetupStation, even
        /// when the panel controls do not exist yet. With fewer than two used shots, only the help
        /// text is shown at full width and m_bInTolerance keeps its previous value. With two or
        /// more, an invalid instrument location forces out-of-tolerance. Otherwise the RMS values
        /// are formatted and checked against the tolerances.
        /// </summary>
        private void UpdateShotErrorsStatistics(bool bSetupOk)
        {
            if (m_cResultCompound != null)
            {
                bool bEnoughShots = false;
                int shotUsed = InstrumentsInterface.TheInstruments.GetTsSetupHelper().GetShotUsed();
                if (shotUsed < 2)
                {
                    m_cResultHelpText.StaticText = SCS900Strings.Err_MorePointsNeeded_Resection;
                }
                else
                {
                    bEnoughShots = true;
                    if (InstrumentsInterface.TheInstruments.GetTsSetupHelper().GetInstrumentLoc().IsValid() == false)
                    {
                        m_cResultHelpText.StaticText = SCS900Strings.Err_CannotComputeResection;
                        m_cStatusBitmap.SetBitmap(SCS900Bitmaps.Out_Of_Tolerance);
                        m_bInTolerance = false;
                    }
                    else
                    {
                        double haResidualRms;
                        double hdResidualRms;
                        double vdResidualRms;
                        double deEResidualRms;
                        double deNResidualRms;
                        double deZResidualRms;
                        GetTsSetupErrorStatistics(out haResidualRms, out hdResidualRms, out vdResidualRms, out deEResidualRms, out deNResidualRms, out deZResidualRms);
                        NLSmartString strHA = Formatters.Instance.GetDoubleFormatter(DoubleFormatTypes.Angle).ToString(haResidualRms, false, false);
                        NLSmartString strHResRms = Formatters.Instance.GetDoubleFormatter(DoubleFormatTypes.FloatDis).ToString(hdResidualRms, false, false);
                        NLSmartString strVResRms = Formatters.Instance.GetDoubleFormatter(DoubleFormatTypes.Residual).ToString(vdResidualRms, false, false);
                        NLSmartString strNResRms = Formatters.Instance.GetDoubleFormatter(DoubleFormatTypes.FloatDis).ToString(deNResidualRms, false, false);
                        NLSmartString strEResRms = Formatters.Instance.GetDoubleFormatter(DoubleFormatTypes.FloatDis).ToString(deEResidualRms, false, false);

                        // Passing false for bHPointsUsed means the shortcut in AreRMSsInTolerance
                        // for missing distance values is not taken here. Any missing value is
                        // simply skipped.
                        m_bInTolerance = AreRMSsInTolerance(haResidualRms, hdResidualRms, vdResidualRms, false);
                        NLSmartString strSetupOk = (m_bInTolerance) ? SCS900Strings.Info_SetupInTolerance : SCS900Strings.Info_SetupOutOfTolerance;
                        // When ShowStatusText is true, the text shows the HA, HD and VD RMS
                        // values. Otherwise it also shows the easting and northing RMS values.
                        if (ShowStatusText)
                           m_cResultHelpText.StaticText = SCS900Strings.Info_HAHDDZFormat(strSetupOk, strHA, strHResRms, strVResRms);
                        else
                           m_cResultHelpText.StaticText = SCS900Strings.Info_HAHD_DeltaXYZFormat(strSetupOk, strHA, strHResRms, strEResRms, strNResRms, strVResRms);
                    }
                }
                if (bEnoughShots)
                {
                    // m_bShowCompoundCtrlContent records whether the bitmap-plus-text layout is
                    // installed, so the controls are rebuilt only when switching into that layout.
                    if (!m_bShowCompoundCtrlContent)
                    {
                        m_bShowCompoundCtrlContent = true;
                        m_cResultCompound.RemoveAllControls();
                        m_cResultCompound.AddLeftControl(m_cStatusBitmap);
                        m_cResultCompound.AddLeftControl(m_cResultHelpText);
                    }
                    m_cStatusBitmap.SetBitmap(m_bInTolerance ? SCS900Bitmaps.In_Tolerance : SCS900Bitmaps.Out_Of_Tolerance);
                    // The text is 85 wide beside the bitmap and 100 wide when it stands alone.
                    m_cResultHelpText.AutoWidth = 85;
                }
                else
                {
                    m_cResultCompound.RemoveAllControls();
                    m_bShowCompoundCtrlContent = false;
                    m_cResultHelpText.AutoWidth = 100;
                    m_cResultCompound.AddLeftControl(m_cResultHelpText);
                }
                m_cResultCompound.RefreshDisplay();
            }
            SetupStation();
        }

        /// <summary>
        /// Pushes the resection result to the instrument when at least two shots are used, the
        /// instrument location is valid and the helper has a reference shot. The station and
        /// backsight are set from the instrument and reference target locations, the horizontal
        /// angle to the backsight from refHA, and the backsight circle from the reference shot's
        /// raw angle-right reading. In every other case the current station, if there is one, is
        /// invalidated.
        /// </summary>
        private void SetupStation()
        {
            int shotUsed = InstrumentsInterface.TheInstruments.GetTsSetupHelper().GetShotUsed();
            if (shotUsed > 1 && InstrumentsInterface.TheInstruments.GetTsSetupHelper().GetInstrumentLoc().IsValid())
            {
                ResectionShot refShot = InstrumentsInterface.TheInstruments.GetTsSetupHelper().GetRefShot();
                if(refShot != null)
                {
                    // refHA and source start as the missing-value marker and an empty string, and
                    // they are passed by ref so GetRefTargetLocation can fill them.
                    double refHA = InvalidDouble;
                    string source = "";
                    NLLocation instLoc = InstrumentsInterface.TheInstruments.GetTsSetupHelper().GetInstrumentLoc();
                    NLLocation refLoc = InstrumentsInterface.TheInstruments.GetTsSetupHelper().GetRefTargetLocation(ref refHA, ref source);
			        InstrumentsInterface.TheInstruments.SetStationAndBacksight(instLoc,
										    refLoc, "",
										    source);
                    InstrumentsInterface.TheInstruments.SetHAToBacksight(InstrumentsInterface.TheInstruments.CurrentStation, refHA, false);
			        InstrumentsInterface.TheInstruments.SetBacksightCircle(refShot.PositionRawData.ShotData.m_dRawAngleRight);
                    return;
                }
            }
			if(InstrumentsInterface.TheInstruments.CurrentStation != null)
				InstrumentsInterface.TheInstruments.CurrentStation.Invalidate();
		}

        /// <summary>
        /// Returns false as soon as a supplied RMS value reaches its tolerance from
        /// TsSetupSettingsArgs, comparing absolute values, and returns true otherwise. Values equal
        /// to InvalidDouble are skipped. Reaching the tolerance counts as failing: with an angle
        /// tolerance of 0.001, an HA RMS of 0.001 or -0.0012 fails and 0.0009 passes. When
        /// bHPointsUsed is set and both distance values are missing, the angle check alone decides.
        /// </summary>
        private bool AreRMSsInTolerance(double hRMS,
            double deltaHRMS, double deltaVRMS, bool bHPointsUsed)
        {
			if(hRMS != InvalidDouble && Math.Abs(hRMS) >= TsSetupSettingsArgs.LastSetupAngleTol.DoubleValue)
				return false;

			if(bHPointsUsed && deltaHRMS == InvalidDouble && deltaVRMS == InvalidDouble)
				return true;

			if(deltaHRMS != InvalidDouble && Math.Abs(deltaHRMS) >= TsSetupSettingsArgs.LastSetupHTol.DoubleValue)
				return false;

			if(deltaVRMS != InvalidDouble && Math.Abs(deltaVRMS) >= TsSetupSettingsArgs.LastSetupVTol.DoubleValue)
				return false;

			return true;
        }
    }
}
