#region Enums
internal enum PanelStep
{
    Idle = 0,
    Starting = 1,
    Measuring = 2,
    Aiming = 3,
    Obstructed = 4,
    Paused = 5,
    Restarting = 6,
    ShotFailed = 7,
    InstrumentError = 8,
    RoundFailed = 9,
    RoundRedo = 10,
    Finished = 11,
    Saving = 12,
    Closed = 13,
    /// <summary>
    /// Unnumbered members count on from the previous one: Start is 14 and MeasureError is 22.
    /// Because MeasureFail is 7, the next two members take 8 and 9, the same values as
    /// InstrumentError and RoundFailed.
    /// </summary>
    Start, Stop, Stopping, Restart, NextRound, Remeasure, RemeasureMessage, CheckForRemeasure, MeasureError, MeasureFail = ShotFailed,
    WaitForOperatorObstruction, WaitForOperatorBlunderMeasure,
    // the steps the station measurer raises, as the measurement panel shows them
    Started = Start, Resumed = Restart, Turning = Measuring, AimPoint = Remeasure, AimPointAgain = WaitForOperatorBlunderMeasure,
    TargetNotLocked = WaitForOperatorObstruction, RoundReview = RemeasureMessage, Completed = Stop,
};
internal enum PanelState
{
    Off = 0,
    On = 1,
    /// <summary>
    /// Start is 2 and Running is 3, so Network equals 2 and Traverse equals 3.
    /// </summary>
    Start, Running,
    // the kinds of measurement the station measurer logs, as the panels start it
    Network = Start, Traverse = Running,
};
internal enum MeasureStage
{
    Start = 0,
    Face1 = 1,
    Face2 = 2,
    Distance = 3,
    Angle = 4,
    Height = 5,
    Complete = 6,
    /// <summary>
    /// Continues from Complete: Measuring is 7 and Face1Measured is 15. The aliases below take
    /// those values, e.g. InTolerance is 11.
    /// </summary>
    Measuring, Turning, Waiting, NotCompared, Pass, Fail, Adjusted, Unmeasured, Face1Measured,
    // the results the station measurer raises, as the measurement panel shows them
    InTolerance = Pass, OutOfTolerance = Fail, FirstFaceDone = Face1Measured,
};
internal enum ResultKind
{
    First = 0,
    Second = 1,
    Third = 2,
};
internal enum ReadingKind
{
    Primary = 0,
    Secondary = 1,
    Reversed,
}
#endregion
