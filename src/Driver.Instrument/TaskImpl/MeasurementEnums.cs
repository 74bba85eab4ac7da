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
    Start, Started, Turning, AimPoint, AimPointAgain, Stop, Stopping, Restart, Resumed, NextRound, RoundReview, Completed,
    Remeasure, RemeasureMessage, CheckForRemeasure, MeasureError, MeasureFail, TargetNotLocked,
    WaitForOperatorObstruction, WaitForOperatorBlunderMeasure,
};
internal enum PanelState
{
    Off = 0,
    On = 1,
    Start, Network, Traverse, Running,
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
    Measuring, Turning, Waiting, NotCompared, InTolerance, OutOfTolerance, FirstFaceDone, Pass, Fail, Adjusted, Unmeasured,
    Face1Measured,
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
