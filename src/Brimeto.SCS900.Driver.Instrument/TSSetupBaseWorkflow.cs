/*
 * Holds the shared save step for total-station setups that derived workflows call: one method
 * saves a resection setup and the other saves a setup on a known point. Each reads the instrument
 * and reference target locations from the setup helper and may run a benchmark or
 * instrument-height workflow to fill in the elevation. It then pushes station, backsight, scale
 * factor and heights to the instrument and copies the results into the TsSetupArgs parameters.
 * Next it sends the scratchpad data in a retry loop and builds a settings report group that marks
 * a failed send. Last, it writes the resection shots and station records. m_dComputedElevation
 * carries the elevation from before replacement out of a save method into its report builder, so
 * the report must be built after the station has been set.
 */
using System;
using System.Collections.Generic;

using Brimeto.Notelib;

using Brimeto.SCS900.Framework.Workflow;
using Brimeto.SCS900.Resources;
using Brimeto.SCS900.Framework.WorkflowArgs;
using Brimeto.SCS900.UI;
using Brimeto.SCS900.Framework.Converter;
using Brimeto.SCS900.Framework.Data;

using Param = Brimeto.SCS900.Framework.Workflow.Param;
using Brimeto.SCS900.Framework;
using Brimeto.SCS900.Framework.Position;

namespace Brimeto.SCS900.Driver.Instrument
{
    /// <summary>
    /// Subclasser -- do not use directly!
    /// This class provides shared functionality for the targetted instrument TsSetup positionless
    /// and TsSetup normal.
    /// </summary>
    public abstract class TSSetupBaseWorkflow : TSBaseWorkflow
    {
        /// <summary>
        /// Both flags are passed unchanged to WriteStationDataRecord at the end of each save
        /// method. They start false and nothing in this class assigns them, so a derived class has
        /// to set them before calling a save method for either to be true.
        /// </summary>
        protected bool m_bNetworkMeasurement = false;
        protected bool m_bTraversemeasurement = false;

        /// <summary>
        /// Holds the elevation the instrument location had before the benchmark branch replaced its
        /// z with the captured height. It stays NL_MISSING_DOUBLE unless SetElevationBenchmark was
        /// on, and the report methods read it only when that same option is on.
        /// </summary>
        private double m_dComputedElevation = NLConstants.NL_MISSING_DOUBLE;
        
        public TSSetupBaseWorkflow( IWorkflowArgs args ) : base( args )
        {
        }

        /// <summary>
        /// Store the setup instrument and station values.
        /// Also save any shots made for resection.
        /// </summary>
        /// <param name="bShouldPromptToSaveInstrumentPoint"></param>
        /// <param name="allShots"></param>
        /// <param name="task"></param>
        /// <returns></returns>
        protected bool SaveResectionSetup(bool bShouldPromptToSaveInstrumentPoint, List<ResectionShot> allShots, WorkflowPanelTask task)
        {
            // Returns false if the benchmark, height or point-info workflow returns false, or if
            // no measured elevation comes back; all of these happen before SetStationAndBacksight,
            // so the instrument gets no station. Otherwise it runs the whole save chain and
            // returns true even when the scratchpad send failed, which only shows up in the
            // report. sEnteredStationPoint stays empty unless the user saves the instrument point,
            // while sStationPoint ends up with either the entered name or the default label.
            string sStationPoint = "";
            string sEnteredStationPoint = String.Empty;
            string sStationCode = String.Empty;
            // This stays 0 unless the instrument point is saved. In that case the zero is still
            // written to LastHI and InstrumentHeight further down.
            double dInstrumentHeight = 0;

            // get instrument location
            NLLocation instrumentLocation = InstrumentsInterface.TheInstruments.GetTsSetupHelper().GetInstrumentLoc();
            string sStationName = "";
            // GetRefTargetLocation fills refElev and sStationName through its ref parameters along
            // with returning the target location.
            double refElev = NLConstants.NL_MISSING_DOUBLE;

            // get the reference target location
            NLLocation refTargetLocation = InstrumentsInterface.TheInstruments.GetTsSetupHelper().GetRefTargetLocation(ref refElev, ref sStationName);

            // Update the Station location with the benchmark measurement if needed
            if (!instrumentLocation.Is3d() && !WorkflowArgs.TsSetupArgs.SetElevationBenchmark.BoolValue)
            {
                IWorkflow benchmarkWF = WorkflowManager.Instance.CreateWorkflow(WORKFLOW_TYPE.CAPTURESURVEYBENCHMARK);
                if (!ExecuteWorkflow(benchmarkWF))
                    return false;

                // A missing MEASURED_ELEV value is treated the same as a failed workflow and ends
                // the save with false.
                if (benchmarkWF.Args.GetData(CaptureSurveyBenchmarkWorkflowArgs.MEASURED_ELEV) != null)
                {
                    double benchmarkElevation = (double)benchmarkWF.Args.GetData(CaptureSurveyBenchmarkWorkflowArgs.MEASURED_ELEV);
                    instrumentLocation = new NLLocation(instrumentLocation.x, instrumentLocation.y, benchmarkElevation);
                }
                else
                    return false;
            }
            else if (WorkflowArgs.TsSetupArgs.SetElevationBenchmark.BoolValue)
            {
                IWorkflow captureInstrHtWf = WorkflowManager.Instance.CreateWorkflow(WORKFLOW_TYPE.CAPTURESURVEYATSTATIONHI);

                if (!ExecuteWorkflow(captureInstrHtWf))
                    return false;

                double instrHt = (double)captureInstrHtWf.Args.GetData(CaptureSurveyAtStationHIWorkflowArgs.HEIGHT);                

                //store the measured benchmark elev for later use
                m_dComputedElevation = instrumentLocation.z;

                // From here on the station z is the value from the HEIGHT argument, and the report
                // later labels that value the measured benchmark elevation.
                instrumentLocation = new NLLocation(instrumentLocation.x, instrumentLocation.y, instrHt);
            }

            // Offer to save instrument point if useful
            if (bShouldPromptToSaveInstrumentPoint)
            {
                // Throughout this class y is the northing and x is the easting, and each axis is
                // formatted with its own display formatter.
                NLSmartString strN = Formatters.Instance.GetDoubleFormatter(DoubleFormatTypes.NorthingDisplay).ToString(instrumentLocation.y, false);
                NLSmartString strE = Formatters.Instance.GetDoubleFormatter(DoubleFormatTypes.EastingDisplay).ToString(instrumentLocation.x, false);
                NLSmartString strZ = Formatters.Instance.GetDoubleFormatter(DoubleFormatTypes.ElevationDisplay).ToString(instrumentLocation.z, false);

                NLSmartString strInstrumentLocationFormat;

                // The prompt lists northing first when the work order uses NorthEast order and
                // easting first for any other order.
                if (WorkflowArgs.OpenWOWorkflowArgs.CoordinateOrder.IntValue == (int)CoordinateOrder.NorthEast)
                    strInstrumentLocationFormat = SCS900Strings.Msg_InstrumentLocationNEZFormat(strN, strE, strZ);
                else
                    strInstrumentLocationFormat = SCS900Strings.Msg_InstrumentLocationENZFormat(strE, strN, strZ);

                NLSmartString msgSaveInstrPoint = SCS900Strings.Msg_SaveInstrumentPtFormat(strInstrumentLocationFormat);

                if (ShowMessageBox(msgSaveInstrPoint, MessageBoxType.YesNo) == MessageBoxResultType.Yes)
                {
                    IWorkflow queryPtInfoWfa = WorkflowManager.Instance.CreateWorkflow(WORKFLOW_TYPE.QUERYPOINTINFO);

                    // The point-info workflow is seeded with the current location before it runs.
                    queryPtInfoWfa.Args.SetData(QueryPointInfoWorkflowArgs.LOCATION, instrumentLocation);

                    if (!ExecuteWorkflow(queryPtInfoWfa))
                        return false;

                    // After that workflow, the point name, code and height are read from
                    // TsSetupArgs. The name goes into both variables, so sEnteredStationPoint is
                    // no longer empty and the default label is skipped.
                    sEnteredStationPoint = sStationPoint = WorkflowArgs.TsSetupArgs.LastStationPt.StringValue;
                    sStationCode = WorkflowArgs.TsSetupArgs.LastStationPtCode.StringValue;

                    // save the values
                    dInstrumentHeight = WorkflowArgs.TsSetupArgs.LastHI.DoubleValue;
                    InstrumentsInterface.TheInstruments.UpdateAtStationHI(dInstrumentHeight);
                    // The station z is lowered by the entered height; for example, z 105.50 with
                    // LastHI 1.50 gives 104.00. This adjusted location is the one sent to the
                    // instrument and stored below.
                    instrumentLocation = new NLLocation(instrumentLocation.x, instrumentLocation.y, instrumentLocation.z - WorkflowArgs.TsSetupArgs.LastHI.DoubleValue);
                }
            }

            // if no instrument point was given, then put in a default name for the suppressed log entry
            if (sEnteredStationPoint == String.Empty)
                sStationPoint = SCS900Strings.Lbl_InstrumentPtName.ToString();

            // set instrument and reference station info
            InstrumentsInterface.TheInstruments.SetStationAndBacksight(instrumentLocation, refTargetLocation, sStationPoint, sStationName);

            // set workflow params and instrument station and height in the TS
            SetDoubleParamValue(WorkflowArgs.TsSetupArgs.LastStationN, instrumentLocation.y);
            SetDoubleParamValue(WorkflowArgs.TsSetupArgs.LastStationE, instrumentLocation.x);
            SetDoubleParamValue(WorkflowArgs.TsSetupArgs.LastStationZ, instrumentLocation.z);
            SetDoubleParamValue(WorkflowArgs.TsSetupArgs.LastReferenceN, refTargetLocation.y);
            SetDoubleParamValue(WorkflowArgs.TsSetupArgs.LastReferenceE, refTargetLocation.x);
            SetDoubleParamValue(WorkflowArgs.TsSetupArgs.LastReferenceZ, refTargetLocation.z);
            // LastHI is overwritten with dInstrumentHeight, so when the point was not saved it
            // becomes 0.
            SetDoubleParamValue(WorkflowArgs.TsSetupArgs.LastHI, dInstrumentHeight);
            SetParamValue( WorkflowArgs.TsSetupArgs.LastStationPt, NLSmartString.FromFixedText(sStationPoint));
            SetParamValue( WorkflowArgs.TsSetupArgs.LastRefPt, NLSmartString.FromFixedText(sStationName));
            SetParamValue( WorkflowArgs.TsSetupArgs.LastSetupSiteName, WorkflowArgs.OpenWOWorkflowArgs.SelectedSite.Value);
            SetParamValue(WorkflowArgs.TsSetupArgs.LastSetupTsSerialNumber, NLSmartString.FromFixedText(InstrumentsInterface.TheInstruments.GetInstrumentSerialNumber()));
            
            // The scale factor is generated from the final station location, after any change to
            // its elevation. The report later shows it through GetScaleFactor.
            InstrumentsInterface.TheInstruments.GenerateTsScaleFactorFromProjection(instrumentLocation);

            // Sets the horizontal angle to the backsight from the station just set, using the
            // reference elevation returned by the setup helper.
            InstrumentsInterface.TheInstruments.SetHAToBacksight(InstrumentsInterface.TheInstruments.CurrentStation, refElev, true);
            InstrumentsInterface.TheInstruments.InstrumentHeight = dInstrumentHeight;
            InstrumentsInterface.TheInstruments.HR = WorkflowArgs.TsSetupArgs.LastHR.DoubleValue;
            // set the instrument station and height
            bool bSucceeded = false;
            SendScratchpadDataCommand sendScratchpadDataWfc;

            // Each pass builds a new command and runs it to completion. The loop ends on success,
            // or when a failed command reports no Retry; in that case bSucceeded stays false.
            do // send this in a bit of a time-out loop
            {
                sendScratchpadDataWfc = new SendScratchpadDataCommand(task);
                task.RunCommandUntilFinish(sendScratchpadDataWfc);
                if (sendScratchpadDataWfc.IsSuccess)
                {
                    bSucceeded = true;
                    break;
                }
            }
            while (sendScratchpadDataWfc.Retry);

            // This is called after the station and InstrumentHeight are set, because the report
            // reads both. A failed send only adds a line to the report and does not stop the save.
            AppendReferenceToSettingsJournalFile(bSucceeded);

            // The backsight station record gets a new shot stamped with the current UTC time
            // rather than a measured shot.
            TSShotData shotData = new TSShotData();
            shotData.m_shotTimeInUTC = DateTime.UtcNow;
            TsDeviceData deviceData = new TsDeviceData(shotData);

            // This call uses sEnteredStationPoint and sStationCode. When the point was not saved,
            // the record gets an empty name and code instead of the default label.
            InstrumentsInterface.TheInstruments.AddBacksightStationDataAtHead(jobPointRecType.Converged, jobPointSubType.IntermediateForResectionMethod, sEnteredStationPoint, sStationCode,
                instrumentLocation, deviceData, dInstrumentHeight);

            // add resection shots in following order ; first to latest
            // a) instrument; b) resection shots; and, c) resection target in field book
            // w. resection shots in item (b) being arranged in the order of measurements made
            // w.r.t.: ControlPoint (being observed)/time of observation.        

            List<ResectionShot> listShots;

            if (allShots != null)
                listShots = allShots;   // use the direct route for beacon/grid positionin
            else
            {   // otherwise... get list of measurements here
                listShots = new List<ResectionShot>();
                InstrumentsInterface.TheInstruments.GetTsSetupHelper().GetAllShots(ref listShots);
            }

            // The flag depends only on where the list came from, so an empty list passed by the
            // caller still counts as caller supplied and adds no backsight data point.
            if (allShots == null)
                InstrumentsInterface.TheInstruments.AddResectionShots(listShots, true); // true: addBackSightDataPoint
            else
                InstrumentsInterface.TheInstruments.AddResectionShots(listShots, false); // false: don't add BackSightDataPoint (for beacons/gps cases)

            // write the setup record(s) to the internal Notelib database (rec record 9 and 29)
            InstrumentsInterface.TheInstruments.WriteStationDataRecord(m_bNetworkMeasurement, m_bTraversemeasurement);

            InstrumentsInterface.TheInstruments.SendInvalidData();
            return true;
        }


        /// <summary>
        /// Builds the resection settings report from mean RMS values and stores it in Args under
        /// SETTINGS_REPORT_DATA. Nothing in this method writes a file. The report reads
        /// CurrentStation and InstrumentHeight, so it is only correct after the save method has set
        /// both.
        /// </summary>
        void AppendReferenceToSettingsJournalFile(bool ReferenceSent)
        {
            double dHar, dDz, dHdr, dVdr;

            // Items are added in the order the report lists them: control points, precisions,
            // instrument point and type, coordinates, elevation, height, scale factor, and the
            // failure line last.
            ReportGroupItem reportParamVals = new ReportGroupItem(0, null, null);

            // get selected station
            NLLocation station = InstrumentsInterface.TheInstruments.CurrentStation.Location;
            TsSetupHelper tsSetupHelper = InstrumentsInterface.TheInstruments.GetTsSetupHelper();

            // get Deltas
            tsSetupHelper.GetMeanDxDyDzRmsValues(out double dDx, out double dDy, out dDz);

            // get HAR/Delta measurements
            tsSetupHelper.GetMeanHAHDVDRmsValues(out dHar, out dHdr, out dVdr);

            List<string> names = new List<string>();
            tsSetupHelper.GetControlPointNames(ref names);

            // add control point names
            for (int i = 0; i < names.Count; ++i)
                reportParamVals.AddItem(SCS900Strings.Log_ControlPtName, NLSmartString.FromFixedText(names[i]));

            reportParamVals.AddItem(SCS900Strings.Log_Precision_Horz, Formatters.Instance.GetDoubleFormatter(DoubleFormatTypes.Hdist).ToString(dHdr, false, true));
            reportParamVals.AddItem(SCS900Strings.Log_Precision_HA, Formatters.Instance.GetDoubleFormatter(DoubleFormatTypes.Angle).ToString(dHar, false));
            reportParamVals.AddItem(SCS900Strings.Log_Precision_Dx, Formatters.Instance.GetDoubleFormatter(DoubleFormatTypes.EastingDisplay).ToString(dDx, false, true));
            reportParamVals.AddItem(SCS900Strings.Log_Precision_Dy, Formatters.Instance.GetDoubleFormatter(DoubleFormatTypes.NorthingDisplay).ToString(dDy, false, true));
            reportParamVals.AddItem(SCS900Strings.Log_Precision_Dz, Formatters.Instance.GetDoubleFormatter(DoubleFormatTypes.ElevationDisplay).ToString(dDz, false, true));
            // LastStationPt holds whatever SaveResectionSetup wrote, which is the entered name or
            // the default label.
            reportParamVals.AddItem(SCS900Strings.Lbl_InstrumentPt, WorkflowArgs.TsSetupArgs.LastStationPt.Value);
            reportParamVals.AddItem(SCS900Strings.Log_InstrumentType, NLSmartString.FromFixedText(InstrumentsInterface.TheInstruments.GetInstrumentName()));

            // The coordinate lines follow the same order rule as the save prompt: northing first
            // only for NorthEast.
            if (WorkflowArgs.OpenWOWorkflowArgs.CoordinateOrder.IntValue == (int)CoordinateOrder.NorthEast)
            {
                reportParamVals.AddItem(SCS900Strings.Lbl_Northing, Formatters.Instance.GetDoubleFormatter(DoubleFormatTypes.NorthingDisplay).ToString(station.y, false, true));
                reportParamVals.AddItem(SCS900Strings.Lbl_Easting, Formatters.Instance.GetDoubleFormatter(DoubleFormatTypes.EastingDisplay).ToString(station.x, false, true));
            }
            else
            {
                reportParamVals.AddItem(SCS900Strings.Lbl_Easting, Formatters.Instance.GetDoubleFormatter(DoubleFormatTypes.EastingDisplay).ToString(station.x, false, true));
                reportParamVals.AddItem(SCS900Strings.Lbl_Northing, Formatters.Instance.GetDoubleFormatter(DoubleFormatTypes.NorthingDisplay).ToString(station.y, false, true));
            }
            // With the benchmark option on, the report shows both the elevation from before
            // replacement and station.z, the captured value. With it off, only station.z is shown
            // as the plain elevation.
            if (WorkflowArgs.TsSetupArgs.SetElevationBenchmark.BoolValue)
            {
                reportParamVals.AddItem(SCS900Strings.Lbl_ComputedElevation, Formatters.Instance.GetDoubleFormatter(DoubleFormatTypes.ElevationDisplay).ToString(m_dComputedElevation, false, true));
                reportParamVals.AddItem(SCS900Strings.Lbl_MeasuredBenchmarkElev, Formatters.Instance.GetDoubleFormatter(DoubleFormatTypes.ElevationDisplay).ToString(station.z, false, true));
            }
            else
                reportParamVals.AddItem(SCS900Strings.Lbl_Elevation, Formatters.Instance.GetDoubleFormatter(DoubleFormatTypes.ElevationDisplay).ToString(station.z, false, true));

            reportParamVals.AddItem(SCS900Strings.Lbl_InstrumentVerticalHeight, Formatters.Instance.GetDoubleFormatter(DoubleFormatTypes.ElevationDisplay).ToString(InstrumentsInterface.TheInstruments.InstrumentHeight, false, true));

            // ScaleFactor Entered/Computed based on Workflow Configuration
            if (WorkflowArgs.AtmosphericCorrectionsArgs.ApplyScaleFactor.BoolValue)
                reportParamVals.AddItem(SCS900Strings.Lbl_ScaleFactorEntered, Formatters.Instance.GetDoubleFormatter(DoubleFormatTypes.ScaleFactor).ToString(InstrumentsInterface.TheInstruments.GetScaleFactor(), false, false, 6));
            else
                reportParamVals.AddItem(SCS900Strings.Lbl_ScaleFactorComputed, Formatters.Instance.GetDoubleFormatter(DoubleFormatTypes.ScaleFactor).ToString(InstrumentsInterface.TheInstruments.GetScaleFactor(), false, false, 6));

            // A successful send adds no line here, so the write-to-instrument line appears only
            // when the scratchpad send failed.
            if (!ReferenceSent)
            {
                // Record writing failed, add an appropriate line
                reportParamVals.AddItem(SCS900Strings.Lbl_WriteToInstrument, SCS900Strings.Btn_No);
            }

            // The resection and known-point reports use this same key, so whichever save method
            // runs sets the report data.
            Args.SetData(BaseSurveySetupWorkflowArgs.SETTINGS_REPORT_DATA, reportParamVals);
        }

        /// <summary>
        /// Store the setup instrument and station values.
        /// Also save any shots made for resection.
        /// </summary>
        /// <param name="allShots"></param>
        /// <param name="task"></param>
        /// <returns></returns>
        protected bool SaveOnKnownPtSetup(List<ResectionShot> allShots, WorkflowPanelTask task)
        {

            // Unlike SaveResectionSetup, this method returns false before changing anything if the
            // instrument location is null, the reference target is invalid or its elevation is
            // missing. It never prompts to save the instrument point and takes the station name
            // from LastStationPt. It takes the height from LastHI without writing it back and adds
            // no backsight station record at the head.
            double refElev = NLConstants.NL_MISSING_DOUBLE;
            string sStationName = "";

            // get instrument location
            NLLocation instrumentLocation = InstrumentsInterface.TheInstruments.GetTsSetupHelper().GetInstrumentLoc();

            if (instrumentLocation == null)
                return false;

            // get the reference target location
            NLLocation refTargetLocation = InstrumentsInterface.TheInstruments.GetTsSetupHelper().GetRefTargetLocation(ref refElev, ref sStationName);

            // The check compares refElev with the missing-value constant, and that value is what
            // GetRefTargetLocation returns when it has no reference elevation.
            if (!refTargetLocation.IsValid() || refElev == NLConstants.NL_MISSING_DOUBLE)
                return false;

            // This uses the same three-case elevation logic as the resection save. The benchmark
            // option again moves the old z into m_dComputedElevation.
            if (!instrumentLocation.Is3d() && !WorkflowArgs.TsSetupArgs.SetElevationBenchmark.BoolValue)
            {
                IWorkflow benchmarkWF = WorkflowManager.Instance.CreateWorkflow(WORKFLOW_TYPE.CAPTURESURVEYBENCHMARK);
                if (!ExecuteWorkflow(benchmarkWF))
                    return false;

                if (benchmarkWF.Args.GetData(CaptureSurveyBenchmarkWorkflowArgs.MEASURED_ELEV) != null)
                {
                    double benchmarkElevation = (double)benchmarkWF.Args.GetData(CaptureSurveyBenchmarkWorkflowArgs.MEASURED_ELEV);
                    instrumentLocation = new NLLocation(instrumentLocation.x, instrumentLocation.y, benchmarkElevation);
                }
                else
                    return false;
            }
            else if (WorkflowArgs.TsSetupArgs.SetElevationBenchmark.BoolValue)
            {
                IWorkflow captureInstrHtWf = WorkflowManager.Instance.CreateWorkflow(WORKFLOW_TYPE.CAPTURESURVEYATSTATIONHI);

                if (!ExecuteWorkflow(captureInstrHtWf))
                    return false;

                double instrHt = (double)captureInstrHtWf.Args.GetData(CaptureSurveyAtStationHIWorkflowArgs.HEIGHT);

                //store the measured benchmark elev for later use
                m_dComputedElevation = instrumentLocation.z;

                instrumentLocation = new NLLocation( instrumentLocation.x, instrumentLocation.y, instrHt );
            }

            // set instrument and reference station info
            InstrumentsInterface.TheInstruments.SetStationAndBacksight(instrumentLocation, refTargetLocation, WorkflowArgs.TsSetupArgs.LastStationPt.StringValue, sStationName);

            // set workflow params and instrument station and height in the TS
            SetDoubleParamValue(WorkflowArgs.TsSetupArgs.LastStationN, instrumentLocation.y);
            SetDoubleParamValue(WorkflowArgs.TsSetupArgs.LastStationE, instrumentLocation.x);
            SetDoubleParamValue(WorkflowArgs.TsSetupArgs.LastStationZ, instrumentLocation.z);
            SetDoubleParamValue(WorkflowArgs.TsSetupArgs.LastReferenceN, refTargetLocation.y);
            SetDoubleParamValue(WorkflowArgs.TsSetupArgs.LastReferenceE, refTargetLocation.x);
            SetDoubleParamValue(WorkflowArgs.TsSetupArgs.LastReferenceZ, refTargetLocation.z);
            // LastHI and LastStationPt are only read in this method and are never assigned.
            SetParamValue(WorkflowArgs.TsSetupArgs.LastRefPt, NLSmartString.FromFixedText(sStationName));
            SetParamValue(WorkflowArgs.TsSetupArgs.LastSetupSiteName, WorkflowArgs.OpenWOWorkflowArgs.SelectedSite.Value);
            SetParamValue(WorkflowArgs.TsSetupArgs.LastSetupTsSerialNumber, NLSmartString.FromFixedText(InstrumentsInterface.TheInstruments.GetInstrumentSerialNumber()));

            InstrumentsInterface.TheInstruments.GenerateTsScaleFactorFromProjection(instrumentLocation);

            InstrumentsInterface.TheInstruments.SetHAToBacksight(InstrumentsInterface.TheInstruments.CurrentStation, refElev, true);
            // The height is the LastHI value from before this call, and the report reads it back
            // from InstrumentHeight.
            InstrumentsInterface.TheInstruments.InstrumentHeight = WorkflowArgs.TsSetupArgs.LastHI.DoubleValue;
            InstrumentsInterface.TheInstruments.HR = WorkflowArgs.TsSetupArgs.LastHR.DoubleValue;
            // set the instrument station and height
            bool bSucceeded = false;
            SendScratchpadDataCommand sendScratchpadDataWfc;

            // Same retry rule as the resection save: it stops on success or when a failed command
            // reports no Retry.
            do // send this in a bit of a time-out loop
            {
                sendScratchpadDataWfc = new SendScratchpadDataCommand(task);
                task.RunCommandUntilFinish(sendScratchpadDataWfc);
                if (sendScratchpadDataWfc.IsSuccess)
                {
                    bSucceeded = true;
                    break;
                }
            }
            while (sendScratchpadDataWfc.Retry);

            // This has to follow SetStationAndBacksight and the InstrumentHeight assignment,
            // because the report reads CurrentStation and InstrumentHeight.
            AppendOnKnownPtReferenceToSettingsJournalFile(bSucceeded);

            // add resection shots in following order ; first to latest
            // a) instrument; b) resection shots; and, c) resection target in field book
            // w. resection shots in item (b) being arranged in the order of measurements made
            // w.r.t.: ControlPoint (being observed)/time of observation.

            List<ResectionShot> listShots;

            if (allShots != null)
                listShots = allShots;
            else
            {
                listShots = new List<ResectionShot>();
                InstrumentsInterface.TheInstruments.GetTsSetupHelper().GetAllShots(ref listShots);
            }

            // The flag is true only when the shots were fetched from the setup helper, which adds
            // the backsight data point. A list passed by the caller, even an empty one, gives
            // false.
            InstrumentsInterface.TheInstruments.AddResectionShots(listShots, (allShots == null));

            // write the setup record(s) to the internal Notelib database (rec record 9 and 29)
            InstrumentsInterface.TheInstruments.WriteStationDataRecord(m_bNetworkMeasurement, m_bTraversemeasurement);

            InstrumentsInterface.TheInstruments.SendInvalidData();

            return true;
        }

        /// <summary>
        /// Builds the known-point report from the maximum RMS values rather than the means, and
        /// lists the instrument point first. It stores the report under the same
        /// SETTINGS_REPORT_DATA key as the resection report.
        /// </summary>
        void AppendOnKnownPtReferenceToSettingsJournalFile(bool ReferenceSent)
        {
            double horz, dx, dy;

            // get selected station
            TsSetupHelper tsSetupHelper = InstrumentsInterface.TheInstruments.GetTsSetupHelper();

            // Horz residual
            tsSetupHelper.GetMaxHAHDVDRmsValues(out horz, out double horzDist, out double vertDist);
            // get Delta Values
            tsSetupHelper.GetMaxDxDyDzRmsValues(out dx, out dy, out double dz);

            NLLocation station = InstrumentsInterface.TheInstruments.CurrentStation.Location;

            ReportGroupItem reportParamVals = new ReportGroupItem(0, null, null);

            reportParamVals.AddItem(SCS900Strings.Lbl_InstrumentPt, WorkflowArgs.TsSetupArgs.LastStationPt.Value);

            // Adds one report line for each control point name, and none if the helper returns an
            // empty list.
            List<string> names = new List<string>();
            tsSetupHelper.GetControlPointNames(ref names);

            // List control point names
            for (int i = 0; i < names.Count; ++i)
                reportParamVals.AddItem(SCS900Strings.Log_ControlPtName, NLSmartString.FromFixedText(names[i]));

            reportParamVals.AddItem(SCS900Strings.Log_Precision_Horz, Formatters.Instance.GetDoubleFormatter(DoubleFormatTypes.Hdist).ToString(horzDist, false, true));
            // Record horizontal accuracies and elevation for log
            reportParamVals.AddItem(SCS900Strings.Log_Precision_HA, Formatters.Instance.GetDoubleFormatter(DoubleFormatTypes.Angle).ToString(horz, false));
            reportParamVals.AddItem(SCS900Strings.Log_Precision_Dx, Formatters.Instance.GetDoubleFormatter(DoubleFormatTypes.EastingDisplay).ToString(dx, false, true));
            reportParamVals.AddItem(SCS900Strings.Log_Precision_Dy, Formatters.Instance.GetDoubleFormatter(DoubleFormatTypes.NorthingDisplay).ToString(dy, false, true));
            reportParamVals.AddItem(SCS900Strings.Log_Precision_Dz, Formatters.Instance.GetDoubleFormatter(DoubleFormatTypes.ElevationDisplay).ToString(dz, false, true));
            reportParamVals.AddItem(SCS900Strings.Log_InstrumentType, NLSmartString.FromFixedText(InstrumentsInterface.TheInstruments.GetInstrumentName()));

            // Record station coorinates for log            
            if (WorkflowArgs.OpenWOWorkflowArgs.CoordinateOrder.IntValue == (int)CoordinateOrder.NorthEast)
            {
                reportParamVals.AddItem(SCS900Strings.Lbl_Northing, Formatters.Instance.GetDoubleFormatter(DoubleFormatTypes.NorthingDisplay).ToString(station.y, false, true));
                reportParamVals.AddItem(SCS900Strings.Lbl_Easting, Formatters.Instance.GetDoubleFormatter(DoubleFormatTypes.EastingDisplay).ToString(station.x, false, true));
            }
            else
            {
                reportParamVals.AddItem(SCS900Strings.Lbl_Easting, Formatters.Instance.GetDoubleFormatter(DoubleFormatTypes.EastingDisplay).ToString(station.x, false, true));
                reportParamVals.AddItem(SCS900Strings.Lbl_Northing, Formatters.Instance.GetDoubleFormatter(DoubleFormatTypes.NorthingDisplay).ToString(station.y, false, true));
            }

            // The benchmark option picks the two-line elevation form, pairing the elevation from
            // before replacement with the captured station z.
            if (WorkflowArgs.TsSetupArgs.SetElevationBenchmark.BoolValue)
            {
                reportParamVals.AddItem(SCS900Strings.Lbl_ComputedElevation, Formatters.Instance.GetDoubleFormatter(DoubleFormatTypes.ElevationDisplay).ToString(m_dComputedElevation, false, true));
                reportParamVals.AddItem(SCS900Strings.Lbl_MeasuredBenchmarkElev, Formatters.Instance.GetDoubleFormatter(DoubleFormatTypes.ElevationDisplay).ToString(station.z, false, true));
            }
            else
                reportParamVals.AddItem(SCS900Strings.Lbl_Elevation, Formatters.Instance.GetDoubleFormatter(DoubleFormatTypes.ElevationDisplay).ToString(station.z, false, true));

            reportParamVals.AddItem(SCS900Strings.Lbl_InstrumentVerticalHeight, Formatters.Instance.GetDoubleFormatter(DoubleFormatTypes.ElevationDisplay).ToString(InstrumentsInterface.TheInstruments.InstrumentHeight, false, true));

            // ScaleFactor Entered/Computed based on Workflow Configuration
            if (WorkflowArgs.AtmosphericCorrectionsArgs.ApplyScaleFactor.BoolValue)
                reportParamVals.AddItem(SCS900Strings.Lbl_ScaleFactorEntered, Formatters.Instance.GetDoubleFormatter(DoubleFormatTypes.ScaleFactor).ToString(InstrumentsInterface.TheInstruments.GetScaleFactor(), false, false, 6));
            else
                reportParamVals.AddItem(SCS900Strings.Lbl_ScaleFactorComputed, Formatters.Instance.GetDoubleFormatter(DoubleFormatTypes.ScaleFactor).ToString(InstrumentsInterface.TheInstruments.GetScaleFactor(), false, false, 6));

            // The failure line is added only when the scratchpad send did not succeed.
            if (!ReferenceSent)
            {
                // Record writing failed, add an appropriate line
                reportParamVals.AddItem(SCS900Strings.Lbl_WriteToInstrument, SCS900Strings.Btn_No);
            }

            Args.SetData(BaseSurveySetupWorkflowArgs.SETTINGS_REPORT_DATA, reportParamVals);
        }
    }
}
