/*
 * Drives the instrument station setup step and reports the result as either a resection setup or a
 * known-point setup. When the panel is created, the task hides Cancel, recomputes the resection
 * from the shots already stored under LocalData.TswsSetupData, and fills the shot rows. On accept,
 * the task resets the instrument's station data and stamps it with the setup's last update time.
 * It then raises the matching event and uses the handler's return value as its own result.
 * CheckSetupReady gives callers a readiness test without creating the panel.
 */
using System.Collections.Generic;
using Brimeto.Notelib;
using Brimeto.SCS900.Driver.Instrument;
using Brimeto.SCS900.Driver.Instrument.Workflows;
using Brimeto.SCS900.Framework;
using Brimeto.SCS900.Framework.Data;
using Brimeto.SCS900.Framework.Position;
using Brimeto.SCS900.Framework.Workflow;
using Brimeto.SCS900.Resources;
using Brimeto.SCS900.UI;

internal class InstrumentPositionTask : TsDataSetupTask
{
    public override NLSmartString TaskName
    {
        get
        {
            return SCS900Strings.Task_SetupInstrumentPositon;
        }
    }

    protected override bool ShowStatusText
    {
        get
        {
            return false;
        }
    }

    public event OnSaveResectionSetupDelegate ResectionSetupSaved;

    public event OnSaveOnKnownPtSetupDelegate KnownPointSetupSaved;

    public InstrumentPositionTask(IWorkflowArgs args) : base(args)
    {
        // Turns on the base class's check-box mode for this task.
        useCheckBoxes = true;
    }

    protected override bool OnCreatePanel(IGCExpandablePanel panel, IGCUIFactory UIFactory)
    {
        bool result;
        if (!base.OnCreatePanel(panel, UIFactory))
        {
            result = false;
        }
        else
        {
            // The cancel button is hidden, so this panel offers no Cancel.
            ShowCancelButton(false);
            // The resection is recomputed before PopulateShotRows, so the rows reflect the current
            // shot solution.
            RecomputeResection();
            PopulateShotRows();
            result = true;
        }
        return result;
    }

    /// <summary>
    /// Succeeds only if the base recompute passes, the stored StationMeasurer recomputes from its
    /// shots, and a second base recompute then passes. The second base call runs against the
    /// freshly recomputed shots. Any false stops the chain early.
    /// </summary>
    protected override bool RecomputeResection()
    {
        bool result;
        if (!base.RecomputeResection())
        {
            result = false;
        }
        else
        {
            // Unlike CheckSetupReady, this path has no null check on the cast result.
            StationMeasurer setupData = GetData(LocalData.TswsSetupData) as StationMeasurer;
            if (!setupData.RecomputeResectionFromShots(true))
            {
                result = false;
            }
            else
            {
                result = base.RecomputeResection();
            }
        }
        return result;
    }

    protected override void GetTsSetupErrorStatistics(out double resectionHrms, out double resectionDhrms, out double resecVrms, out double scandxrms, out double scandyrms, out double scandzrms)
    {
        StationMeasurer setupData = GetData(LocalData.TswsSetupData) as StationMeasurer;
        // A first station takes the base statistics. Any other station uses the setup helper's
        // maximum horizontal-angle, horizontal-distance and vertical RMS values and its maximum
        // dx, dy and dz RMS values.
        if (!setupData.IsFirstStation)
        {
            InstrumentsInterface.TheInstruments.GetTsSetupHelper().GetMaxHAHDVDRmsValues(out resectionHrms, out resectionDhrms, out resecVrms);
            InstrumentsInterface.TheInstruments.GetTsSetupHelper().GetMaxDxDyDzRmsValues(out scandxrms, out scandyrms, out scandzrms);
        }
        else
        {
            base.GetTsSetupErrorStatistics(out resectionHrms, out resectionDhrms, out resecVrms, out scandxrms, out scandyrms, out scandzrms);
        }
    }

    protected override bool OnAction()
    {
        bool result;
        if (!base.OnAction())
        {
            result = false;
        }
        else
        {
            StationMeasurer setupData = GetData(LocalData.TswsSetupData) as StationMeasurer;
            // The shot list is read once and passed to whichever event fires.
            List<ResectionShot> observations = setupData.GetResectionShots();
            // The setup helper's IsResection flag, not the stored setup data, picks which event is
            // raised.
            if (InstrumentsInterface.TheInstruments.GetTsSetupHelper().IsResection)
            {
                // With no subscriber, the task succeeds without touching the instrument's station
                // data.
                if (ResectionSetupSaved != null)
                {
                    InstrumentsInterface.TheInstruments.ResetStationData();

                    TSShotData tsshotdata = new TSShotData();
                    // Only the timestamp is filled in, so the station record carries the setup's
                    // last update time.
                    tsshotdata.m_shotTimeInUTC = setupData.LastUpdate;
                    TsDeviceData deviceData = new TsDeviceData(tsshotdata);

                    // A resection has no known station, so the name fields stay empty and the
                    // location is marked invalid.
                    InstrumentsInterface.TheInstruments.SetAtStationData(jobPointRecType.RO, jobPointSubType.Resection_Setup,
                                                          string.Empty, string.Empty,
                                                          NLLocation.GetInvalidLoc(),
                                                          deviceData);

                    // The first argument is true when the setup data has no station yet; the
                    // handler's return decides whether the action succeeds.
                    result = ResectionSetupSaved(!setupData.HasStation, observations, this);
                }
                else
                {
                    result = true;
                }
            }
            else if (KnownPointSetupSaved != null)
            {
                InstrumentsInterface.TheInstruments.ResetStationData();

                TSShotData tsshotdata = new TSShotData();
                tsshotdata.m_shotTimeInUTC = setupData.LastUpdate;
                TsDeviceData deviceData = new TsDeviceData(tsshotdata);

                // Unlike the resection branch, a known-point setup records the station's name and
                // position.
                InstrumentsInterface.TheInstruments.SetAtStationData(jobPointRecType.RO, jobPointSubType.On_Known_Pt_Setup,
                                                      setupData.StationName, string.Empty,
                                                      setupData.StationPosition, deviceData);

                result = KnownPointSetupSaved(observations, this);
            }
            else
            {
                result = true;
            }
        }
        return result;
    }

    public bool CheckSetupReady()
    {
        StationMeasurer setupData = GetData(LocalData.TswsSetupData) as StationMeasurer;
        if (setupData == null)
        {
            return false;
        }
        // The false argument is passed through unchanged to HasUsableShot.
        return setupData.HasUsableShot(false);
    }

    public bool IsSetupNotReady()
    {
        return !CheckSetupReady();
    }
}
