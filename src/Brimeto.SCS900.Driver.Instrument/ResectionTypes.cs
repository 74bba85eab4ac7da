/*
 * Shared enums for resection shots, face order and measurement messages, plus two callbacks that
 * receive the list of resection shots and the panel task when a setup is saved and return a bool.
 */
using System.Collections.Generic;
using Brimeto.SCS900.Framework.Workflow;

namespace Brimeto.SCS900.Driver.Instrument
{
    public enum ResectionShotType
    {
        Foresight = 0,
        Backsight = 1,
        Control = 2,
    }
}

namespace Brimeto.SCS900.Driver.Instrument.Workflows
{
    public enum FaceOrder
    {
        faceF1Only = 0,
        faceSweep = 1,
        faceAlternate = 2,
        /// <summary>
        /// An alias with the same value 0 as faceF1Only, so a switch cannot list both as separate
        /// case labels.
        /// </summary>
        Face1 = faceF1Only,
    }

    public enum MeasurementMessageTypes
    {
        EmptyMessage = 0,
        InitResume = 1,
        Measure = 2,
        AimMeasure = 3,
        Obstruction = 4,
        Pause = 5,
        StartRestart = 6,
        ShotFailed = 7,
        TSError = 8,
        RoundFailed = 9,
        RoundRedo = 10,
        Finished = 11,
    }

    public delegate bool OnSaveOnKnownPtSetupDelegate(List<ResectionShot> shots, WorkflowPanelTask task);

    /// <summary>
    /// Unlike the known-point callback, this one also receives a save flag alongside the shots.
    /// </summary>
    public delegate bool OnSaveResectionSetupDelegate(bool bSave, List<ResectionShot> shots, WorkflowPanelTask task);
}
