using System;

using Brimeto.Notelib;
using Brimeto.SCS900.Framework;
using Brimeto.SCS900.Framework.Converter;
using Converter = Brimeto.SCS900.Framework.Converter;
using Brimeto.SCS900.Framework.Data;
using Brimeto.SCS900.Framework.Workflow;
using Brimeto.SCS900.UI;
using Brimeto.SCS900.Resources;


namespace Brimeto.SCS900.Driver.Instrument
{
    ///<summary>
    /// Class Name:  TsSetupReportTask
    /// <para>Usage: This class is used to show the Setup report.
    /// Side Effects: None.</para>
    /// </summary>	
    /// 
    class TsSetupReportTask: WorkflowPanelTask
    {
        #region Constructors and finalizers

        /// <summary>
        /// Only OK remains, which means this report can only be acknowledged.
        /// </summary>
        public TsSetupReportTask(IWorkflowArgs args):base(args)
        {
            //Remove the Cancel button
            ShowCancelButton( false );
        }

        #endregion Constructors and finalizers 

        #region Private member variables

        /// <summary>
        /// These are created in OnCreatePanel. m_bmpControl stays null when no bitmap is shown.
        /// </summary>
        private IGCCompoundControl m_rootPanel = null;
        private IGCBitmapControl m_bmpControl = null;
        private IGCStaticTextControl m_infoMsgControl = null;
        private IGCReportControl m_rptControl = null;

        #endregion Private member variables

        #region WorkflowTask Methods

        public override NLSmartString TaskName 
        {  
            get {return SCS900Strings.Task_TsSetupReport;}
        }
  
        // This method gets called when the Workflow framework is ready to create the controls 
        // on the panel.		
        protected override bool OnCreatePanel(IGCExpandablePanel panel, IGCUIFactory UIFactory) 
        {
            // This shot count drives both the minimum-shot checks and the "points measured" row.
            int nShots = InstrumentsInterface.TheInstruments.GetTsSetupHelper().GetShotUsed();

            bool bResection = InstrumentsInterface.TheInstruments.GetTsSetupHelper().IsResection;

            // Flag indicates whether the instrument is within setup tolerance.
            // This is assumed to be false until the tolerance has been checked.
            bool bIsInTol = false;

            // Flag indicates whether the tolerance bitmap is shown.
            bool bShowBitmap = false;

            // These keep the missing-value marker on every error branch, and the report still
            // formats them, so the formatters must accept it.
            double dHA   = NLConstants.NL_MISSING_DOUBLE;
            double dHD   = NLConstants.NL_MISSING_DOUBLE;
            double dVD   = NLConstants.NL_MISSING_DOUBLE;
            double dDx   = NLConstants.NL_MISSING_DOUBLE;
            double dDy   = NLConstants.NL_MISSING_DOUBLE;
            double dDz   = NLConstants.NL_MISSING_DOUBLE;
        
            NLSmartString sInfoMessage;

            //We should have with at least three points to compute Resection 
            if ( InstrumentsInterface.TheInstruments.GetTsSetupHelper().IsResection == true && nShots < 2)
            {
                // A resection with zero or one shot ends here. No RMS values are fetched, so the
                // report below shows the missing-value defaults and no bitmap is drawn.
                sInfoMessage = SCS900Strings.Err_MorePointsNeeded_Resection;
                bIsInTol = false;
            }
            else if (!InstrumentsInterface.TheInstruments.GetTsSetupHelper().IsResection && nShots < 1)//There should be atleast one BS measured
            {
                // Only reached for non-resection setups with no shots, because the resection case
                // was caught above.
                sInfoMessage = SCS900Strings.Err_TsSetup_NeedToMeasure;
                bIsInTol = false;
            }

            // show this error only when we have atleast three shots for resections.
            // for regular observations the resection location will be invalid
            // we already show an error above. if this error was applied there
            // would be an additional message which would be displayed to the user.
            else if (!InstrumentsInterface.TheInstruments.GetTsSetupHelper().GetInstrumentLoc().IsValid())
            {
                // The bitmap is still shown, and because bIsInTol is false it is the
                // out-of-tolerance image.
                sInfoMessage = SCS900Strings.Err_CannotComputeResection;
                bIsInTol = false;
                bShowBitmap = true;
            }
            else
            {
                bShowBitmap = true;

                // A resection reports mean RMS values, while a backsight setup reports the
                // maximum. This must match the group label chosen further down, average for
                // resection and maximum otherwise.
                if ( bResection == true)
                    InstrumentsInterface.TheInstruments.GetTsSetupHelper().GetMeanHAHDVDRmsValues(out dHA, out dHD,  out dVD);
                else
                    InstrumentsInterface.TheInstruments.GetTsSetupHelper().GetMaxHAHDVDRmsValues(out dHA, out dHD,  out dVD);
                
                if ( bResection == true)
                    InstrumentsInterface.TheInstruments.GetTsSetupHelper().GetMeanDxDyDzRmsValues(out dDx, out dDy,  out dDz);
                else
                    InstrumentsInterface.TheInstruments.GetTsSetupHelper().GetMaxDxDyDzRmsValues(out dDx, out dDy,  out dDz);

                // At this point we have the instrument angles hoizontal distance and vertical distance
                // if any one of these instrument angle/distance is out of tolerance, then the 
                // setup is not complete.
                // if you have some error in computing the setup angle and shown the message, we 
                // should not be calling this function.
                bIsInTol = IsSetupInTolerance( dHA,dHD,dVD, false );

                // do not restrict the user if the setup is out of tolerance.
                // show a message.
                sInfoMessage = ( bIsInTol == true ) ? SCS900Strings.Info_SetupInTolerance:
                                                        SCS900Strings.Info_SetupOutOfTolerance;

            }
            // Create the root panel
            m_rootPanel = UIFactory.CreateCompoundControl();

            // Create two text controls, with the left one for bitmap image and right for instruction(the setMessage)
            if( bShowBitmap == true )
            {
                m_bmpControl = UIFactory.CreateBitmapControl();
                m_bmpControl.SetBitmap( (bIsInTol == true)?SCS900Bitmaps.In_Tolerance:SCS900Bitmaps.Out_Of_Tolerance, true, "");
            }


            m_infoMsgControl = UIFactory.CreateStaticTextControl();

            // instruction text/message
            m_infoMsgControl.IsMultiLine = true;
            m_infoMsgControl.HasBorder = false;
            m_infoMsgControl.StaticText = sInfoMessage;

            if( bShowBitmap == true)
            {
                // With the bitmap, the text takes 85 so the bitmap fits beside it. Without it, the
                // text takes the full 100.
                m_infoMsgControl.AutoWidth = 85; 
                // The bitmap is added before the text so that it sits to the left of the message.
                m_rootPanel.AddLeftControl(m_bmpControl);
            } else
                m_infoMsgControl.AutoWidth = 100; 

            m_rootPanel.AddLeftControl(m_infoMsgControl);

            // Create the control hierarchy
            panel.AddControl(m_rootPanel);
            m_rptControl = UIFactory.CreateReportControl();

            // Create a ReportGroup, which gets displayed on the screen
            ReportGroupItem parentItem = new ReportGroupItem(0,null,null);
            parentItem.AddItem(SCS900Strings.Lbl_NumberOfPointsMeasured, NLSmartString.From(nShots));
            m_rptControl.AddReportItem(parentItem);

            // create a report group for "Avg Errors" only for Resection 
            // else "Max Errors"
            ReportGroupItem dxdyGrp;
            if ( InstrumentsInterface.TheInstruments.GetTsSetupHelper().IsResection )
            {
                // HA and HD show for resection will be the average redos 
                dxdyGrp = new ReportGroupItem(0, SCS900Strings.Lbl_AverageErrors, null);
                dxdyGrp.AddItem(SCS900Strings.Lbl_HA, Converter.Formatters.Instance.GetDoubleFormatter(DoubleFormatTypes.DBLFMT_TS_REDO_SETUP_HZ_ANGLE).ToString(dHA));
                dxdyGrp.AddItem(SCS900Strings.Lbl_HD, Converter.Formatters.Instance.GetDoubleFormatter(DoubleFormatTypes.DBLFMT_TS_DXDYDZ).ToString(dHD, false, true));

                // The row order follows the coordinate order setting. dDy is shown as northing and
                // dDx as easting in both orders.
                if( WorkflowArgs.OpenWOWorkflowArgs.CoordinateOrder.IntValue == (int) CoordinateOrder.NorthingEasting )
                {
                    dxdyGrp.AddItem(SCS900Strings.Lbl_DeltaNorthing, Converter.Formatters.Instance.GetDoubleFormatter(DoubleFormatTypes.DBLFMT_TS_DXDYDZ).ToString(dDy, false, true));
                    dxdyGrp.AddItem(SCS900Strings.Lbl_DeltaEasting, Converter.Formatters.Instance.GetDoubleFormatter(DoubleFormatTypes.DBLFMT_TS_DXDYDZ).ToString(dDx, false, true));
                }
                else
                {
                    dxdyGrp.AddItem(SCS900Strings.Lbl_DeltaEasting, Converter.Formatters.Instance.GetDoubleFormatter(DoubleFormatTypes.DBLFMT_TS_DXDYDZ).ToString(dDx, false, true));
                    dxdyGrp.AddItem(SCS900Strings.Lbl_DeltaNorthing, Converter.Formatters.Instance.GetDoubleFormatter(DoubleFormatTypes.DBLFMT_TS_DXDYDZ).ToString(dDy, false, true));
                }
                dxdyGrp.AddItem(SCS900Strings.Lbl_DeltaZ, Converter.Formatters.Instance.GetDoubleFormatter(DoubleFormatTypes.DBLFMT_TS_DVDR).ToString(dDz, false, true));
                m_rptControl.AddReportItem(dxdyGrp);
            } else
            {
                // HA and HD show for regular observations will be the max redos 
                dxdyGrp = new ReportGroupItem(0, SCS900Strings.Lbl_MaximumErrors, null);
                dxdyGrp.AddItem(SCS900Strings.Lbl_HA, Converter.Formatters.Instance.GetDoubleFormatter(DoubleFormatTypes.DBLFMT_TS_REDO_SETUP_HZ_ANGLE).ToString(dHA));
                dxdyGrp.AddItem(SCS900Strings.Lbl_HD, Converter.Formatters.Instance.GetDoubleFormatter(DoubleFormatTypes.DBLFMT_TS_DXDYDZ).ToString(dHD, false, true));
                
                if( WorkflowArgs.OpenWOWorkflowArgs.CoordinateOrder.IntValue == (int) CoordinateOrder.NorthingEasting )
                {
                    dxdyGrp.AddItem(SCS900Strings.Lbl_DeltaNorthing, Converter.Formatters.Instance.GetDoubleFormatter(DoubleFormatTypes.DBLFMT_TS_DXDYDZ).ToString(dDy, false, true));
                    dxdyGrp.AddItem(SCS900Strings.Lbl_DeltaEasting, Converter.Formatters.Instance.GetDoubleFormatter(DoubleFormatTypes.DBLFMT_TS_DXDYDZ).ToString(dDx, false, true));
                }
                else
                {
                    dxdyGrp.AddItem(SCS900Strings.Lbl_DeltaEasting, Converter.Formatters.Instance.GetDoubleFormatter(DoubleFormatTypes.DBLFMT_TS_DXDYDZ).ToString(dDx, false, true));
                    dxdyGrp.AddItem(SCS900Strings.Lbl_DeltaNorthing, Converter.Formatters.Instance.GetDoubleFormatter(DoubleFormatTypes.DBLFMT_TS_DXDYDZ).ToString(dDy, false, true));
                }
                dxdyGrp.AddItem(SCS900Strings.Lbl_DeltaZ, Converter.Formatters.Instance.GetDoubleFormatter(DoubleFormatTypes.DBLFMT_TS_DVDR).ToString(dDz, false, true));
                m_rptControl.AddReportItem(dxdyGrp);
            }


            NLSmartString str;
            //Show the instrument point name, if this task is for Regular Observation
            if ( bResection == false)
            {
                // For a backsight setup, the station point name is shown instead of coordinates.
                str = SCS900Strings.Info_InstrumentPtNameFormat( WorkflowArgs.TsSetupArgs.LastStationPt.Value);
            }
            else//This task is for Resection, show the resection location
            {
                // If the resection cannot be computed, the invalid location is formatted and shown
                // anyway.
                NLLocation loc = NLLocation.GetInvalidLoc();
                if ( InstrumentsInterface.TheInstruments.GetTsSetupHelper().CanComputeResection() == true)
                    loc= InstrumentsInterface.TheInstruments.GetTsSetupHelper().ResectionLocation;
                
                NLSmartString sY    = Converter.Formatters.Instance.GetDoubleFormatter(DoubleFormatTypes.DBLFMT_NORTH_FORMAT).ToString(loc.y, false);
                NLSmartString sX    = Converter.Formatters.Instance.GetDoubleFormatter(DoubleFormatTypes.DBLFMT_EASTING_FORMAT).ToString(loc.x , false);
                NLSmartString sZ    = Converter.Formatters.Instance.GetDoubleFormatter(DoubleFormatTypes.DBLFMT_ELEVATION_FORMAT).ToString(loc.z , false);
             	
                str = SCS900Strings.Msg_RectionLocationFormat( sY, sX, sZ );
            }

            // add the resection location, irrespective of success or not.
            // this might be useful for troubleshooting
            ReportGroupItem resList = new ReportGroupItem(0, str, null);
            // This row is added on every path, including error paths, so the computed or invalid
            // location is always visible.
            m_rptControl.AddReportItem(resList);

            //Finally add the report control to the parent panel.
            panel.AddControl(m_rptControl);

            return true;
        }



        // This method is called to start the tasks logic. 
        // In this case we simply pop through the panel connected to this task
        protected override bool OnAction()
        {

            // All of the content is built in OnCreatePanel, so there is no work to do here.
            return true;
        }    

        // This is called when the OK button on the workflow panel is pressed
        // Validate data must be implemented because this is an interactive task
        protected override bool OnValidateData(out NLSmartString errorMsg)
        {
            // always return true because this task does not pop any panel. 
            errorMsg = null;
            // Nothing is entered on this panel, so there is nothing to reject, and errorMsg stays
            // null.
            return true;
        }
        #endregion WorkflowTask Methods

        #region Private methods

        /// <summary>
        /// Each of HA, HD and VD passes if it is missing or its absolute value is strictly below
        /// its tolerance, so a missing value never fails the check. With an angle tolerance of
        /// 0.001, an HA of -0.0008 passes, but an HA of exactly 0.001 fails.
        /// </summary>
        private bool IsSetupInTolerance(double  dHA, double dHD,double  dVD, bool isResection)
        {
            // Only in this branch can a single shot pass or a missing HA fail. The only call in
            // this class passes false, so these rules are not used from OnCreatePanel.
            if (isResection == true)
            {
                // a resection from a single shot is always accepted
                if (InstrumentsInterface.TheInstruments.GetTsSetupHelper().GetShotUsed() == 1)
                    return true;

                if (dHA == NLConstants.NL_MISSING_DOUBLE)
                    return false;
            }

            // RMS values 
            if( (dHA  == NLConstants.NL_MISSING_DOUBLE || Math.Abs(dHA)  < WorkflowArgs.TsSetupSettingsArgs.LastSetupAngleTol.DoubleValue)   &&
                (dHD  == NLConstants.NL_MISSING_DOUBLE || Math.Abs(dHD)  < WorkflowArgs.TsSetupSettingsArgs.LastSetupHTol.DoubleValue)  &&
                (dVD  == NLConstants.NL_MISSING_DOUBLE || Math.Abs(dVD)  < WorkflowArgs.TsSetupSettingsArgs.LastSetupVTol.DoubleValue))
                return true;


            return false;
        }

        #endregion Private methods
    }
}
