using System.Collections.Generic;

using Brimeto.SCS900.Driver.Instrument;
using Brimeto.SCS900.Driver.Instrument.Workflows;
using Brimeto.SCS900.Framework.Data;
using Brimeto.SCS900.Framework.Workflow;
using Brimeto.SCS900.Resources;
using Brimeto.SCS900.UI;
using Brimeto.Notelib;
using Brimeto.SCS900.Framework.Position;
using Brimeto.SCS900.Framework.WorkflowArgs;


/// ****************************************************************************
/// <summary>
/// This task gathers input necessary to setup the instrument position.
/// </summary>
/// ****************************************************************************
class KnownPointSetupTask : TsSetupTask
{
    /// <summary>
    /// Sentinel for "no reading". It is compared with ==, so only this exact assigned value counts
    /// as missing.
    /// </summary>
    private const double MISSING_DOUBLE = -9.99e+27;

    /// ************************************************************************
    /// <summary>
    /// Raised to save the setup on the known point.
    /// </summary>
    /// ************************************************************************
    public event OnSaveOnKnownPtSetupDelegate SaveOnKnownPoint;

    #region Properties

    /// ************************************************************************
    /// <summary>
    /// Name of this task.
    /// </summary>
    /// ************************************************************************
    public override NLSmartString TaskName { get { return SCS900Strings.Task_SetupInstrumentPositon; } }

    /// ************************************************************************
    /// <summary>
    /// This task does not show horizontal angle and distance only.
    /// </summary>
    /// ************************************************************************
    protected override bool ShowsHahdOnly { get { return false; } }

    #endregion Properties

    /// ************************************************************************
    /// <summary>
    /// Constructor to add task.
    /// </summary>
    /// ************************************************************************
    public KnownPointSetupTask(IWorkflowArgs Args)
        : base(Args)
    {
        // isGridEnabled is set before the panel is built, so it is already in place when
        // OnCreatePanel runs.
        isGridEnabled = true;
    }

    /// ************************************************************************
    /// <summary>
    /// This method is called when the panel is required for this TaskType.
    /// </summary>
    /// ************************************************************************
    protected override bool OnCreatePanel(IGCExpandablePanel panel, IGCUIFactory UIFactory)
    {
        // When the base panel fails, nothing else is shown and no resection is computed.
        if (!base.OnCreatePanel(panel, UIFactory))
        {
            return false;
        }

        // The cancel button is hidden so this step can only be left forward or back. The resection
        // is recomputed before the rows are refreshed.
        ShowCancelButton(false);
        RecomputeResection();
        RefreshShotRows();

        return true;
    }

    /// ************************************************************************
    /// <summary>
    /// Recomputes the resection of the station.
    /// </summary>
    /// ************************************************************************
    protected override bool RecomputeResection()
    {
        // The base check runs both before and after the shot-based recompute. A false result at
        // either point stops the method.
        if (!base.RecomputeResection())
        {
            return false;
        }

        StationMeasurer setupHelperPackage = GetData(WorkflowData.SetupHelperPackage) as StationMeasurer;

        if (!setupHelperPackage.RecomputeResectionFromShots(true))
        {
            return false;
        }

        return base.RecomputeResection();
    }

    /// ************************************************************************
    /// <summary>
    /// This method is called to perform the task.
    /// </summary>
    /// ************************************************************************
    protected override bool OnAction()
    {
        // Station includes both instrument and reference stations.
        NLLocation RefStationLoc = new NLLocation();
        NLLocation InstrumentLoc = new NLLocation();
        double RefHAReading = MISSING_DOUBLE;
        string RefPointName = "";

        // get what the current values are for the instrument and reference locations.
        InstrumentLoc = InstrumentsInterface.TheInstruments.GetTsSetupHelper().GetInstrumentLoc();
        RefStationLoc = InstrumentsInterface.TheInstruments.GetTsSetupHelper().GetRefTargetLocation(ref RefHAReading, ref RefPointName);

        // These checks run before base.OnAction, so nothing is committed when the instrument
        // location, the reference location or the reference reading is missing.
        if (InstrumentLoc == null || 
            !RefStationLoc.IsValid() || 
            RefHAReading == MISSING_DOUBLE)
        {
            base.ShowErrorMessage(SCS900Strings.Lbl_NotEnoughInformationToComplete);
            return false;    // nothing to do here...
        }

        if (!base.OnAction())
        {
            return false;
        }

        StationMeasurer setupHelperPackage = GetData(WorkflowData.SetupHelperPackage) as StationMeasurer;

        // Reference The listing of reference stations
        List<ResectionShot> ResectionShotList = setupHelperPackage.GetResectionShots();

        // With no handler attached the task succeeds without resetting station data or changing
        // the instrument height.
        if (SaveOnKnownPoint == null)
        {
            return true;
        }
        else
        {
            // Station data is replaced before the handler runs, so the handler sees the station
            // from the measurer, with the shot time taken from its last update.
            InstrumentsInterface.TheInstruments.ResetStationData();
            TSShotData LastShot = new TSShotData();
            LastShot.m_shotTimeInUTC = setupHelperPackage.LastUpdate;
            TsDeviceData PassedData = new TsDeviceData(LastShot);
            InstrumentsInterface.TheInstruments.SetAtStationData(jobPointRecType.Data, jobPointSubType.RowData, setupHelperPackage.StationName, string.Empty, setupHelperPackage.StationPosition, PassedData);

            // The previous height is kept so it can be put back if saving fails. Only LastHI is
            // rolled back; the station data set above stays.
            double PrevInstrumentHeight = TsSetupArgs.LastHI.DoubleValue;
            SetDoubleParamValue(TsSetupArgs.LastHI, setupHelperPackage.GetInstHeight());

            if (SaveOnKnownPoint(ResectionShotList, this))
            {
                return true;
            }
            else
            {
                // restore what was there before.
                SetDoubleParamValue(TsSetupArgs.LastHI, PrevInstrumentHeight);
                return false;
            }
        }
    }

    #region public methods

    /// ************************************************************************
    /// <summary>
    /// This method checks whether the setup data holds a usable shot.
    /// </summary>
    /// ************************************************************************
    public bool IsSetupDataValid()
    {
        StationMeasurer setupHelperPackage = GetData(WorkflowData.SetupHelperPackage) as StationMeasurer;

        // False when no StationMeasurer is stored under SetupHelperPackage.
        if (setupHelperPackage != null)
        {
            return setupHelperPackage.HasUsableShot(false);
        }

        return false;
    }

    /// ************************************************************************
    /// <summary>
    /// This method checks the opposite of the validity of the setup data.
    /// </summary>
    /// ************************************************************************
    public bool IsSetupDataMissing()
    {
        return !IsSetupDataValid();
    }


    #endregion public methods
} //KnownPointSetupTask
