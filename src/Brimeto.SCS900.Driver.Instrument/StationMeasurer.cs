/*
 * Measures a total-station setup: the given points are split into one station point and a list of
 * setup points, and a thread-pool worker then measures every setup point for a number of rounds,
 * on one or both faces, storing each shot per point in a ShotBuffer. After each control-point shot
 * the resection helper is updated and, when it solves, the new station is published. Face
 * differences are checked against tolerances, coloured and logged. Pause, resume and abort are
 * three manual-reset events that StartWorkflow hands to the view, and UI events are raised through
 * SafeInvoker. Callers run InitializeSetup before StartWorkflow; after the last round
 * ComputeStatistics fills the result that GetResectionResult returns.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Threading;
using Brimeto.Notelib;
using Brimeto.SCS900.Driver.Instrument;
using Brimeto.SCS900.Driver.Instrument.Workflows;
using Brimeto.SCS900.Framework.Converter;
using Brimeto.SCS900.Framework.Data;
using Brimeto.SCS900.Framework.Position;
using Brimeto.SCS900.Framework.Sounds;
using Brimeto.SCS900.Framework.Workflow;
using Brimeto.SCS900.Framework.WorkflowArgs;
using Brimeto.SCS900.Resources;

/// <summary>
/// Measures the setup points of a station in rounds and computes the station from the recorded shots.
/// </summary>
internal class StationMeasurer
{
    /// <summary>
    /// The value used for an undefined measurement.
    /// </summary>
    private const double NullValue = -9.99e+27;

    /// <summary>
    /// The instrument height used when there is no station point.
    /// </summary>
    protected double FallbackHeight;

    /// <summary>
    /// Used to call back onto the main thread.
    /// </summary>
    public ISafeInvoker SafeInvoker;

    /// <summary>
    /// The point whose type is instrument setup. It stays null when there is none, and then heights
    /// fall back to zero or FallbackHeight.
    /// </summary>
    private SlopeSetupPoint stationPoint;
    private List<SetupPoint> setupPoints;
    /// <summary>
    /// One buffer per setup point, created on the first StoreShot for that point and cleared by
    /// ResetState. Most readers test ContainsKey first, because points without shots have no entry.
    /// </summary>
    private Dictionary<SetupPoint, ShotBuffer> shotBuffers;
    /// <summary>
    /// Holds pause, resume and abort for WaitAny. WaitForResume tests abort separately after the
    /// wait, so the order here does not decide the result.
    /// </summary>
    private NLEventWaitHandle[] waitHandles;
    private NLManualResetEvent abortEvent;
    private NLManualResetEvent resumeEvent;
    private NLManualResetEvent pauseEvent;
    private StationInfo stationInfo;
    private Color shotColor;
    /// <summary>
    /// Stays null until StartWorkflow creates it. TakeShot and CancelShot rely on it being set.
    /// </summary>
    private TakeShotCommand takeShotCommand;
    private DateTime lastUpdate;
    private bool measuring;
    private SetupPoint selectedPoint;
    /// <summary>
    /// drawnLocation, drawnDelta, selectedPoint, selectedColor and stationLocation form the display
    /// state that GetDisplayState hands to the drawing code.
    /// </summary>
    private NLLocation drawnLocation;
    private NLLocation drawnDelta;
    private Color selectedColor;
    private NLLocation stationLocation;
    private SolutionParameters solution;
    private IGCTaskLogger logger;
    /// <summary>
    /// Kept so that a repeated round can give the same known station back to a freshly initialized
    /// setup helper.
    /// </summary>
    private NLLocation knownStationLocation;
    /// <summary>
    /// NullValue means no height has been set. Execute re-applies the height after a repeat only
    /// when it differs from NullValue.
    /// </summary>
    private double instHeight;
    /// <summary>
    /// The horizontal-angle adjustment captured at construction. GetPointSummaries corrects shots
    /// when the instrument's current adjustment has changed since then.
    /// </summary>
    private double haAdjust;
    /// <summary>
    /// One-based. Execute starts from this value, so a later call continues after the rounds
    /// already done.
    /// </summary>
    private int currentRound;
    private bool secondFace;

    /// <summary>
    /// Initializes a new instance of the <see cref="StationMeasurer"/> class.
    /// </summary>
    /// <param name="points">The station point and the setup points to measure.</param>
    /// <param name="safeInvoker">Used to call back onto the main thread.</param>
    /// <param name="logger">Used to log the measurements.</param>
    /// <param name="parameters">The measurement settings.</param>
    public StationMeasurer(IEnumerable<ITSSetupPoint> points, ISafeInvoker safeInvoker, IGCTaskLogger logger, TraverseParameters parameters)
    {
        this.SafeInvoker = safeInvoker;
        this.logger = logger;
        // All three events start unsignalled. The view sets them after StartWorkflow passes them
        // on, and the worker thread waits on or polls them.
        this.abortEvent = new NLManualResetEvent(false);
        this.resumeEvent = new NLManualResetEvent(false);
        this.pauseEvent = new NLManualResetEvent(false);
        this.waitHandles = new NLEventWaitHandle[] { this.pauseEvent, this.resumeEvent, this.abortEvent };
        this.MeasureOrder = parameters.FaceOrder;
        this.FaceDirection = parameters.FaceLayout;
        this.MaxRounds = parameters.Count;
        this.HorizontalTolerance = parameters.HorizontalTolerance;
        this.SlopeTolerance = parameters.SlopeTolerance;
        this.VerticalTolerance = parameters.AngleTolerance;
        this.IsRepeatRequested = false;
        this.setupPoints = new List<SetupPoint>();

        // Points keep the order of the input, and that order is the measuring order in
        // MeasureRound. With several instrument-setup points the last one wins, and the cast
        // yields null if it is not a SlopeSetupPoint.
        foreach (ITSSetupPoint point in points)
        {
            if (point.PointType == TSSetupPointType.TSSetupPointTypeInstrumentSetup)
            {
                this.stationPoint = point as SlopeSetupPoint;
            }
            else if (point is SetupPoint)
            {
                this.setupPoints.Add(point as SetupPoint);
            }
        }

        this.stationInfo = new StationInfo();
        this.shotBuffers = new Dictionary<SetupPoint, ShotBuffer>();
        this.currentRound = 1;
        this.secondFace = false;
        this.shotColor = Color.LightGray;
        this.measuring = false;
        // Read once here so GetPointSummaries can tell whether the instrument's adjustment has
        // changed during the session.
        this.haAdjust = InstrumentsInterface.TheInstruments.GetCurrentHAAdjust();
        this.knownStationLocation = null;
        this.instHeight = NullValue;
        this.takeShotCommand = null;
    }

    /// <summary>
    /// Raised when the computed station changes.
    /// </summary>
    public event LocationCallback StationChanged;

    /// <summary>
    /// Raised when a setup point is selected for measurement.
    /// </summary>
    public event SetupPointCallback PointSelected;

    /// <summary>
    /// Raised when a measured point is to be drawn.
    /// </summary>
    public event ColoredLocationCallback PointDrawn;

    /// <summary>
    /// Gets or sets the order in which the faces are measured.
    /// </summary>
    public FaceOrder MeasureOrder { get; set; }

    /// <summary>
    /// Gets or sets the direction in which the points are measured.
    /// </summary>
    public ReadingKind FaceDirection { get; set; }

    /// <summary>
    /// Gets or sets the number of rounds to measure.
    /// </summary>
    public int MaxRounds { get; set; }

    /// <summary>
    /// Gets or sets the horizontal tolerance.
    /// </summary>
    public double HorizontalTolerance { get; set; }

    /// <summary>
    /// Gets or sets the tolerance for the angle differences between the faces.
    /// </summary>
    public double VerticalTolerance { get; set; }

    /// <summary>
    /// Gets or sets the tolerance for the slope distance difference between the faces.
    /// </summary>
    public double SlopeTolerance { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether there is no known station point.
    /// </summary>
    public bool IsFirstStation { get; set; }

    /// <summary>
    /// Gets the setup points to measure.
    /// </summary>
    public IEnumerable<SetupPoint> SetupPoints
    {
        get
        {
            return this.setupPoints;
        }
    }

    /// <summary>
    /// Gets a value indicating whether there is a station point.
    /// </summary>
    public bool HasStation
    {
        get
        {
            return this.stationPoint != null;
        }
    }

    /// <summary>
    /// Gets the name of the station point, or null.
    /// </summary>
    public string StationName
    {
        get
        {
            if (this.stationPoint == null)
            {
                return null;
            }

            return this.stationPoint.PointName;
        }
    }

    /// <summary>
    /// Gets the location of the station point, or null.
    /// </summary>
    public NLLocation StationPosition
    {
        get
        {
            if (this.stationPoint == null)
            {
                return null;
            }

            return this.stationPoint.Location;
        }
    }

    /// <summary>
    /// Gets the time of the last reset.
    /// </summary>
    public DateTime LastUpdate
    {
        get
        {
            return this.lastUpdate;
        }
    }

    /// <summary>
    /// Gets a value indicating whether the rounds are being measured.
    /// </summary>
    public bool IsMeasuring
    {
        get
        {
            return this.measuring;
        }
    }

    /// <summary>
    /// Gets or sets a value indicating whether the user asked to repeat the last round.
    /// </summary>
    public bool IsRepeatRequested { get; set; }

    /// <summary>
    /// Gets the round being measured.
    /// </summary>
    public int CurrentRound
    {
        get
        {
            return this.currentRound;
        }
    }

    /// <summary>
    /// Gets a value indicating whether the second face is being measured.
    /// </summary>
    public bool IsSecondFace
    {
        get
        {
            return this.secondFace;
        }
    }

    /// <summary>
    /// Gets the shots recorded for a setup point.
    /// </summary>
    /// <param name="point">The setup point.</param>
    /// <returns>The recorded shots, or null.</returns>
    public ShotBuffer GetShotRecord(SetupPoint point)
    {
        // Returns null for a point that has not been shot yet, instead of throwing from the
        // dictionary indexer.
        if (this.shotBuffers.ContainsKey(point))
        {
            return this.shotBuffers[point];
        }

        return null;
    }

    /// <summary>
    /// Stores the station of a previous setup.
    /// </summary>
    public void SetStationInfo(NLLocation stationPosition, NLLocation backsightPosition, string stationName, string backsightName, double height)
    {
        // InitializeSetup and RestoreInstrumentState read this. It counts as complete only when
        // both the station position and the station name are non-null.
        this.stationInfo = new StationInfo(stationPosition, backsightPosition, stationName, backsightName, height);
    }

    /// <summary>
    /// Turns the instrument to a setup point.
    /// </summary>
    /// <param name="point">The setup point.</param>
    /// <returns>A value indicating whether the instrument turned.</returns>
    public static bool MeasurePoint(SetupPoint point)
    {
        // No buffer and no view are passed. The turn can therefore only follow the point's
        // recorded shot or its location, and no busy indicator is shown.
        return TurnToPoint(point, null, null);
    }

    /// <summary>
    /// Turns the instrument to the angles of the shot already recorded for a point.
    /// </summary>
    private static bool TurnToRecordedShot(SetupPoint point, IMeasurementView view)
    {
        if (!InstrumentsInterface.TheInstruments.ConnectedToInstrument)
        {
            return false;
        }

        // Recorded data must be flagged valid; otherwise there are no angles to turn to.
        if (!point.ShotData.m_bValidData)
        {
            return false;
        }

        double horizontalAngle = point.ShotData.m_dAngleRight;
        double verticalAngle = point.ShotData.m_dZenithAngle;
        double currentHA;
        double currentVA;

        if (!InstrumentsInterface.TheInstruments.MeasureAngles(out currentHA, out currentVA, false))
        {
            return false;
        }

        // A zenith above pi means the telescope is on the second face. The recorded reading is
        // mirrored to that face by adding pi to the horizontal angle and taking 2π minus the
        // zenith. Example: HA 0.5 and VA 1.5 become about 3.64 and 4.78.
        if (currentVA > Math.PI)
        {
            horizontalAngle += Math.PI;
            verticalAngle = (2 * Math.PI) - verticalAngle;
        }

        if (view != null)
        {
            // The busy state is set before the turn. This method clears it only when the turn
            // fails.
            view.SetBusy(true);
        }

        if (InstrumentsInterface.TheInstruments.TurnTo(horizontalAngle, verticalAngle, false))
        {
            return true;
        }

        if (view != null)
        {
            view.SetBusy(false);
        }

        InstrumentsInterface.TheInstruments.Application.SoundManager.PlayAsyncSound(SoundType.Error);
        return false;
    }

    /// <summary>
    /// Turns the instrument to a setup point, from its recorded shot, its location or its previous shots.
    /// </summary>
    private static bool TurnToPoint(SetupPoint point, ShotBuffer buffer, IMeasurementView view)
    {
        // Any point that has shot data goes down the recorded-shot path, even when that data is
        // flagged invalid, which then returns false.
        if (point.ShotData != null)
        {
            return TurnToRecordedShot(point, view);
        }

        if (!InstrumentsInterface.TheInstruments.ConnectedToInstrument)
        {
            return false;
        }

        NLLocation instrumentLocation;
        string instrumentName;
        InstrumentsInterface.TheInstruments.GetCurrentInstrumentPt(out instrumentLocation, out instrumentName);
        // When the instrument stands on the point there is no direction to turn to.
        if (instrumentLocation.IsEqual(point.Location))
        {
            return false;
        }

        NLLocation target = point.Location;
        double height = InstrumentsInterface.TheInstruments.InstrumentHeight;
        double targetHeight = point.Target.TargetHeight;
        // An undefined instrument height counts as zero in the height difference below.
        if (height == NullValue)
        {
            height = 0.0;
        }

        double horizontalAngle = NullValue;
        double verticalAngle = NullValue;

        // The design location is used when the target height is known, or when there are no
        // earlier shots to steer by. The target z is shifted by target height minus instrument
        // height: z 100, target 1.8 and instrument 1.5 give 100.3.
        if (target.Is3d() && (targetHeight != NullValue || buffer == null))
        {
            if (targetHeight == NullValue)
            {
                targetHeight = 0.0;
            }

            target = new NLLocation(target.x, target.y, target.z + targetHeight - height);
            horizontalAngle = InstrumentsInterface.TheInstruments.ComputeHAToDesign(target);
            verticalAngle = InstrumentsInterface.TheInstruments.ComputeVAToDesign(target);
        }
        else if (buffer != null)
        {
            // Without a usable 3D target, the next shot stored for the point supplies both angles.
            // If the buffer has no shot, both stay NullValue.
            TSShotData shot;
            if (buffer.TryTakeNextShot(out shot))
            {
                horizontalAngle = shot.m_dAngleRight;
                verticalAngle = shot.m_dZenithAngle;
            }
        }
        else
        {
            // A 1D location only carries a height, so no horizontal direction can be computed from
            // it.
            if (target.Is1d())
            {
                return false;
            }

            // A 2D location gives only the horizontal angle; the vertical angle is filled from the
            // current reading below.
            horizontalAngle = InstrumentsInterface.TheInstruments.ComputeHAToDesign(target);
        }

        double currentHA;
        double currentVA;
        // The computed angles are face-one values. They are converted to the second face only when
        // the current reading succeeded and shows a zenith above pi, and the vertical angle is
        // mirrored only when it is known.
        if (InstrumentsInterface.TheInstruments.MeasureAngles(out currentHA, out currentVA, false) && currentVA > Math.PI)
        {
            horizontalAngle += Math.PI;
            if (verticalAngle != NullValue)
            {
                verticalAngle = (2 * Math.PI) - verticalAngle;
            }
        }

        // An unknown vertical angle keeps the telescope's current zenith, so only the horizontal
        // circle moves.
        if (verticalAngle == NullValue)
        {
            verticalAngle = currentVA;
        }

        if (view != null)
        {
            view.SetBusy(true);
        }

        if (InstrumentsInterface.TheInstruments.TurnTo(horizontalAngle, verticalAngle, false))
        {
            return true;
        }

        if (view != null)
        {
            view.SetBusy(false);
        }

        InstrumentsInterface.TheInstruments.Application.SoundManager.PlayAsyncSound(SoundType.Error);
        return false;
    }

    /// <summary>
    /// Waits while the measurement is paused and while the instrument is disconnected.
    /// </summary>
    private bool CheckPause(IMeasurementView view)
    {
        // A pending pause is honoured first. False means the user aborted while paused.
        if (this.pauseEvent.WaitOne(0) && !this.WaitForResume(view))
        {
            return false;
        }

        if (InstrumentsInterface.TheInstruments.ConnectedToInstrument)
        {
            return true;
        }

        // With no instrument connection, the error is shown and the method blocks until the user
        // resumes, pauses or aborts. The connection is not checked again afterwards.
        return this.WaitForResume(view, SCS900Strings.Err_UnableToMeasure);
    }

    private bool WaitForResume(IMeasurementView view)
    {
        return this.WaitForResume(view, null);
    }

    /// <summary>
    /// Waits for the user to resume, pause or abort.
    /// </summary>
    /// <returns>False if the measurement was aborted.</returns>
    private bool WaitForResume(IMeasurementView view, NLSmartString message)
    {
        bool result = true;
        bool paused = false;

        if (message != null)
        {
            this.ShowMessage(view, message, Color.Black);
        }

        // The pending pause is cleared here. Otherwise WaitAny would return at once on the same
        // pause signal.
        if (this.pauseEvent.WaitOne(0))
        {
            paused = true;
            view.ShowStep(null, PanelStep.Paused);
            this.pauseEvent.Reset();
        }

        try
        {
            // Blocks until any of the three events is set, so a second pause press also ends the
            // wait, just like resume.
            NLEventWaitHandle.WaitAny(this.waitHandles);
            if (this.abortEvent.WaitOne(0))
            {
                result = false;
            }
            else if (paused)
            {
                view.ShowStep(null, PanelStep.Resumed);
            }

            // All three events are reset, so the next check or wait starts with no stale signal.
            this.abortEvent.Reset();
            this.resumeEvent.Reset();
            this.pauseEvent.Reset();
            return result;
        }
        catch
        {
            return false;
        }
    }

    /// <summary>
    /// Checks whether the measurement was aborted and clears all signals.
    /// </summary>
    private bool CheckAbort()
    {
        // A non-blocking poll. Resetting all three events also discards a pending pause or resume,
        // which WaitForLock relies on so that only abort ends its loop.
        bool aborted = this.abortEvent.WaitOne(0);
        this.abortEvent.Reset();
        this.resumeEvent.Reset();
        this.pauseEvent.Reset();
        return aborted;
    }

    /// <summary>
    /// Flips the instrument to the requested face if needed.
    /// </summary>
    private bool SetFace(SetupPoint point, bool onSecondFace, IMeasurementView view)
    {
        if (!this.CheckPause(view))
        {
            return false;
        }

        this.ShowMessage(view, SCS900Strings.Lbl_InstrumentTurning);
        view.ShowStep(point, PanelStep.Turning);

        double currentHA;
        double currentVA;
        if (!InstrumentsInterface.TheInstruments.MeasureAngles(out currentHA, out currentVA, false))
        {
            // If the angles cannot be read, false is returned, and callers treat that like an
            // abort of the round.
            return false;
        }

        // Face one means a zenith below pi and face two a zenith above it. The instrument flips
        // only when the current face is the wrong one: wanting face one with a VA of 4.7 causes a
        // flip. A zenith of exactly pi never flips.
        if ((!onSecondFace && currentVA > Math.PI) || (onSecondFace && currentVA < Math.PI))
        {
            // The busy state is shown only while the instrument is locked on a target. The same
            // check after the flip decides whether to clear it.
            if (InstrumentsInterface.TheInstruments.IsLockedOnTarget())
            {
                view.SetBusy(true);
            }

            InstrumentsInterface.TheInstruments.Flip();
            // A fixed two-second wait after the flip, before aiming or measuring continues.
            Thread.Sleep(2000);

            if (InstrumentsInterface.TheInstruments.IsLockedOnTarget())
            {
                view.SetBusy(false);
            }
        }

        return true;
    }

    /// <summary>
    /// Computes the differences between the two faces of a round.
    /// </summary>
    private bool ComputeFaceDifferences(SetupPoint point, int index, out double deltaHA, out double deltaVA, out double deltaSD)
    {
        // NullValue marks a difference that could not be computed. IsWithinTolerance skips such
        // values.
        deltaHA = deltaVA = deltaSD = NullValue;

        // The station point is never compared face to face.
        if (point.PointType == TSSetupPointType.TSSetupPointTypeInstrumentSetup)
        {
            return false;
        }

        if (!this.shotBuffers.ContainsKey(point))
        {
            return false;
        }

        // The index is zero-based, so round 1 reads slot 0. Both faces must be present in that
        // slot.
        TSShotData primary = this.shotBuffers[point].GetPrimaryAt(index);
        TSShotData secondary = this.shotBuffers[point].GetSecondaryAt(index);
        if (primary == null || secondary == null)
        {
            return false;
        }

        double primaryHA = primary.m_dAngleRight;
        double secondaryHA = secondary.m_dAngleRight;
        // Both angles are normalized together before subtracting, so readings on either side of
        // zero do not give a difference near 2π.
        NLMath.NormalizeAngles(ref primaryHA, ref secondaryHA);
        deltaHA = primaryHA - secondaryHA;
        deltaVA = primary.m_dZenithAngle - secondary.m_dZenithAngle;

        // The slope difference is computed only when both shots carry a distance. If either is
        // angle-only, deltaSD stays NullValue.
        if (!primary.m_bAngleOnly && !secondary.m_bAngleOnly)
        {
            deltaSD = primary.m_dSlopeDistance - secondary.m_dSlopeDistance;
        }

        return true;
    }

    /// <summary>
    /// Averages the shots.
    /// </summary>
    /// <param name="shots">The shots.</param>
    /// <param name="avgShot">The average shot.</param>
    /// <returns>
    /// A value indicating whether this method is successful or not.
    /// </returns>
    public bool AverageShots(List<TSShotData> shots, out TSShotData avgShot)
    {
        // The output is invalidated first, so a false return still hands back an invalid shot
        // rather than stale values.
        avgShot = new TSShotData();
        avgShot.Invalidate();

        if (shots.Count <= 0)
        {
            return false;
        }

        double averageHA = 0;
        double totalVA = 0;
        double totalSD = 0;
        double totalRawSD = 0;
        double totalHD = 0;
        double totalVD = 0;
        bool angleOnly = false;
        int count = 0;
        int distanceCount = 0;

        for (int i = 0; i < shots.Count; i++)
        {
            TSShotData shot = shots[i];
            // After the loop this holds the flag of the last shot only.
            angleOnly = shot.m_bAngleOnly;

            double ha = shot.m_dAngleRight;
            NLMath.NormalizeAngles(ref averageHA, ref ha);
            // A running mean of the horizontal angle, with each reading normalized against the
            // current mean. The first shot sets the mean outright; with two shots averaging 1.0, a
            // third at 1.3 gives (2 + 1.3) / 3 = 1.1.
            averageHA = NLMath.Mod2PI(((averageHA * count) + ha) / (count + 1));
            totalVA += shot.m_dZenithAngle;

            if (!shot.m_bAngleOnly)
            {
                totalRawSD += shot.m_dRawSlopeDistance;
                totalSD += shot.m_dSlopeDistance;
                totalHD += shot.m_dHorizontalDistance;
                totalVD += shot.m_dVerticalDistance;
                distanceCount++;
            }

            count++;
        }

        avgShot.m_dRawAngleRight = avgShot.m_dAngleRight = NLMath.Mod2PI(averageHA);
        avgShot.m_dRawZenithAngle = avgShot.m_dZenithAngle = totalVA / count;

        // Distances are averaged over the shots that have them. If no shot has a distance, the
        // distance fields keep their invalidated values.
        if (distanceCount != 0)
        {
            avgShot.m_dRawSlopeDistance = totalRawSD / distanceCount;
            avgShot.m_dSlopeDistance = totalSD / distanceCount;
            avgShot.m_dHorizontalDistance = totalHD / distanceCount;
            avgShot.m_dVerticalDistance = totalVD / distanceCount;
        }

        avgShot.m_bAngleOnly = angleOnly;
        return true;
    }

    /// <summary>
    /// Runs the shot workflow until a shot is taken or the measurement is aborted.
    /// </summary>
    private bool TakeShot(int round, SetupPoint point, bool onSecondFace, IMeasurementView view, out TSShotData shot)
    {
        shot = null;

        if (!this.CheckPause(view))
        {
            return false;
        }

        // The message shows the face (1 or 2), the round and the total number of rounds.
        NLSmartString message = SCS900Strings.Lbl_TakingNetworkMeasurementFormat(
            NLSmartString.From(onSecondFace ? 2 : 1),
            NLSmartString.From(round),
            NLSmartString.From(this.MaxRounds));
        view.AddSetupMessage(point, MeasureStage.Measuring, message, Color.Black);
        Thread.Sleep(500);

        // Calculated targets measure with the user prism type. DR offset mode is used when an
        // offset is defined, plain DR mode otherwise.
        if (point.Target is CalculatedTargetInfo)
        {
            InstrumentsInterface.TheInstruments.SetCurrentPrismType(PrismTypes.PrismTypeUser);
            CalculatedTargetInfo target = (CalculatedTargetInfo)point.Target;
            if (target.DrOffset != NullValue)
            {
                InstrumentsInterface.TheInstruments.SetInstrumentMode(MEASUREMODE.IM_DR_OFFSET_MEASURE, target.DrOffset);
            }
            else
            {
                InstrumentsInterface.TheInstruments.SetInstrumentMode(MEASUREMODE.IM_DR_STANDARD_MEASURE);
            }
        }
        else
        {
            // Every other target is read as a ShotTargetInfo; without prism info the prism type is
            // unknown.
            ShotTargetInfo target = point.Target as ShotTargetInfo;
            InstrumentsInterface.TheInstruments.SetCurrentPrismType(
                target.ShotPrismInfo != null ? target.ShotPrismInfo.ePrismType : PrismTypes.PrismTypeUnknown);
            InstrumentsInterface.TheInstruments.SetInstrumentMode(MEASUREMODE.IM_STANDARD_MEASURE);
        }

        InstrumentsInterface.TheInstruments.SetCurrentPrismMode(point.Target.PrismMode);
        // Autolock is enabled only when an auto tracker is present and the target asks for it.
        if (InstrumentsInterface.TheInstruments.HasAutoTracker())
        {
            InstrumentsInterface.TheInstruments.SetAutolock(point.Target.ShouldUseAutolock);
        }
        else
        {
            InstrumentsInterface.TheInstruments.SetAutolock(false);
        }

        Thread.Sleep(1000);

        // One workflow is created per shot and reused for every retry in the loop below.
        IWorkflow workflow = WorkflowManager.Instance.CreateWorkflow(WORKFLOW_TYPE.WORKFLOW_TYPE_TS_MEASURE_SHOT);
        workflow.Args.SetData(SCS900Data.Tag_IsAngleShot, point.Target.IsAngleOnly);
        workflow.Args.SetData(StringDecoder.Decode("", 57795), false);

        bool success = false;
        // The loop repeats until a shot succeeds. After each failure it waits for the user, and
        // only an abort ends it with false.
        while (!success)
        {
            workflow.Args.HideUI = !InstrumentsInterface.TheInstruments.IsManualConnection();
            // The pause event is passed as the cancel event, so pressing pause cancels a running
            // shot and the failure path below handles it.
            workflow.Args.SetData(SCS900Data.Tag_TSCancelEvent, this.pauseEvent);
            workflow.Args.SetData(StringDecoder.Decode("", 62834), false);

            // When pause is already set, no attempt is made; success stays false and the code goes
            // straight to waiting.
            if (!this.pauseEvent.WaitOne(0))
            {
                if (InstrumentsInterface.TheInstruments.IsManualConnection())
                {
                    // With a manual connection the view runs the workflow; otherwise the command
                    // created in StartWorkflow runs it with the UI hidden.
                    success = view.CanStart(workflow);
                }
                else
                {
                    this.takeShotCommand.SetArgs(workflow.Args);
                    success = this.takeShotCommand.Run();
                }
            }

            // The UI flag and the cancel event are restored after every attempt, so they never
            // outlive the shot.
            workflow.Args.HideUI = false;
            workflow.Args.SetData(SCS900Data.Tag_TSCancelEvent, null);
            workflow.Args.SetData(StringDecoder.Decode("", 62834), true);

            if (!success)
            {
                // The shot-failed step is shown only when the failure was not caused by a pause.
                if (!this.pauseEvent.WaitOne(0))
                {
                    view.ShowStep(null, PanelStep.ShotFailed);
                }

                if (!this.WaitForResume(view))
                {
                    return false;
                }

                view.ShowStep(point, PanelStep.Measuring);
            }
        }

        // The shot is read from the workflow data. It is null if the workflow did not store a
        // TSShotData.
        shot = workflow.Args.GetData(SCS900Data.Tag_TSShotData) as TSShotData;

        // DR mode is switched back to standard measuring so it does not carry over to the next
        // point.
        if (InstrumentsInterface.TheInstruments.IsInDRMode)
        {
            InstrumentsInterface.TheInstruments.SetInstrumentMode(MEASUREMODE.IM_STANDARD_MEASURE);
        }

        return true;
    }

    /// <summary>
    /// Gets a value indicating whether the instrument can be turned to the point automatically.
    /// </summary>
    public virtual bool IsBacksightPoint(SetupPoint point)
    {
        NLLocation station;
        NLLocation backsight;
        string stationName;
        string backsightName;
        InstrumentsInterface.TheInstruments.GetCurrentStationAndBacksight(out station, out backsight, out stationName, out backsightName);

        // Once the instrument has a valid station and backsight, any point can be turned to
        // automatically. Before that, only a backsight point with recorded shot data can.
        if (station != null && station.IsValid() && backsight != null && backsight.IsValid())
        {
            return true;
        }

        return point.ShotData != null && point.PointType == TSSetupPointType.TSSetupPointTypeBacksight;
    }

    /// <summary>
    /// Turns the instrument to a setup point.
    /// </summary>
    private bool TurnToSetupPoint(SetupPoint point, IMeasurementView view, out bool turned)
    {
        turned = false;

        if (!this.CheckPause(view))
        {
            return false;
        }

        view.ShowStep(point, PanelStep.Turning);
        view.AddSetupMessage(point, MeasureStage.Turning, NLSmartString.Empty, Color.Black);
        // The height is set before turning, because TurnToPoint reads the instrument height to
        // shift the target for the vertical angle.
        InstrumentsInterface.TheInstruments.InstrumentHeight = this.GetInstHeight();
        // Earlier shots from the buffer are passed so a point without a 3D design location can
        // still be found. The method returns true even when the turn fails; turned carries that
        // result.
        turned = TurnToPoint(point, this.shotBuffers.ContainsKey(point) ? this.shotBuffers[point] : null, view);
        return true;
    }

    /// <summary>
    /// Checks whether the instrument is locked on the target of a point.
    /// </summary>
    private bool CheckTargetLock(SetupPoint point, out bool wrongTarget)
    {
        wrongTarget = false;

        // An emulator connection always counts as locked.
        if (InstrumentsInterface.TheInstruments.ConnectedToEmulator)
        {
            return true;
        }

        // With autolock off there is no lock to check.
        if (!InstrumentsInterface.TheInstruments.IsAutolockOn())
        {
            return true;
        }

        if (!InstrumentsInterface.TheInstruments.IsLockedOnTarget())
        {
            return false;
        }

        if (point == null)
        {
            return false;
        }

        ShotTargetInfo target = point.Target as ShotTargetInfo;
        // Without prism information the plain lock is enough.
        if (target == null || target.ShotPrismInfo == null)
        {
            return true;
        }

        // An active target in simple-ID mode must also be locked on its ID. Otherwise wrongTarget
        // is set so the caller can name the expected target ID.
        if (target.ShotPrismInfo.ePrismType == PrismTypes.PrismTypeActiveTarget
            && target.PrismMode == InstrumentsInterface.PrismModes.IM_SIMPLE_ID_MEASURE
            && !InstrumentsInterface.TheInstruments.IsTargetIdLocked())
        {
            wrongTarget = true;
            return false;
        }

        return true;
    }

    /// <summary>
    /// Waits until the instrument is locked on the target or the measurement is aborted.
    /// </summary>
    private bool WaitForLock(SetupPoint point, IMeasurementView view, bool wrongTarget)
    {
        NLSmartString message;
        if (wrongTarget)
        {
            message = SCS900Strings.Err_NotLockedOnID2Format(NLSmartString.From(point.Target.TargetId));
        }
        else
        {
            message = SCS900Strings.Err_TargetNotLockedTxt;
        }

        view.ShowStep(point, PanelStep.TargetNotLocked, message, Color.Red);
        view.AddSetupMessage(point, MeasureStage.Waiting, NLSmartString.Empty, Color.Black);

        bool unused;
        // Polls the lock every 200 ms. CheckAbort discards pause and resume signals, so only abort
        // or a lock ends this loop.
        while (!this.CheckTargetLock(point, out unused))
        {
            if (this.CheckAbort())
            {
                return false;
            }

            Thread.Sleep(200);
        }

        // A short settle time after the lock is found, before measuring.
        Thread.Sleep(500);
        view.ShowStep(point, PanelStep.Measuring);
        return true;
    }

    /// <summary>
    /// Lets the user aim at the point and checks the target lock until it succeeds.
    /// </summary>
    private bool AimAndLock(SetupPoint point, IMeasurementView view, bool aimAgain, bool skipLockCheck)
    {
        // A manual aiming step, shown when the target does not use autolock or when aiming must be
        // repeated. The user confirms by resuming, and an abort returns false.
        if (!point.Target.ShouldUseAutolock || aimAgain)
        {
            view.ShowStep(point, aimAgain ? PanelStep.AimPointAgain : PanelStep.AimPoint, NLSmartString.Empty, Color.Red);
            view.AddSetupMessage(point, MeasureStage.Waiting, NLSmartString.Empty, Color.Black);
            if (!this.WaitForResume(view))
            {
                return false;
            }
        }

        view.ShowStep(point, PanelStep.Measuring);

        // Angle-only shots without autolock need no lock check.
        if (skipLockCheck)
        {
            return true;
        }

        bool wrongTarget;
        if (this.CheckTargetLock(point, out wrongTarget))
        {
            return true;
        }

        NLSmartString message;
        if (!wrongTarget)
        {
            message = SCS900Strings.Err_TargetNotLockedTxt;
        }
        else
        {
            message = SCS900Strings.Err_NotLockedOnID2Format(NLSmartString.From(point.Target.TargetId));
        }

        // After two seconds the method recurses with aimAgain set, so the user re-aims. The
        // recursion ends only on a lock or an abort, and each failed try adds a call level.
        this.ShowMessage(view, message, Color.Red);
        Thread.Sleep(2000);
        return this.AimAndLock(point, view, true, skipLockCheck);
    }

    /// <summary>
    /// Switches the instrument to the mode required by the target of a point.
    /// </summary>
    protected virtual bool ActivateTargetMode(SetupPoint point)
    {
        // Calculated targets need DR mode and the laser pointer before the target settings are
        // sent. This class always reports success.
        CalculatedTargetInfo target = point.Target as CalculatedTargetInfo;
        if (target != null)
        {
            InstrumentsInterface.TheInstruments.SetDRMode(true);
            InstrumentsInterface.TheInstruments.SetLaserPointerState(true);
        }

        this.ApplyTargetSettings(point);
        return true;
    }

    /// <summary>
    /// Sends the target settings of a point to the instrument.
    /// </summary>
    private void ApplyTargetSettings(SetupPoint point)
    {
        // Nothing is sent without an instrument connection.
        if (!InstrumentsInterface.TheInstruments.ConnectedToInstrument)
        {
            return;
        }

        CalculatedTargetInfo calculatedTarget = point.Target as CalculatedTargetInfo;
        if (calculatedTarget != null)
        {
            // Calculated targets send only the weak-signal flag and the DR range and deviation
            // settings.
            InstrumentsInterface.TheInstruments.SetWeakSignalMode(calculatedTarget.UseWeakSignal);
            InstrumentsInterface.TheInstruments.SetDRSettings(
                calculatedTarget.DrMinDistance, calculatedTarget.DrMaxDistance, calculatedTarget.DrStdDev);
            return;
        }

        ShotTargetInfo target = point.Target as ShotTargetInfo;
        // Angle-only targets have no prism to configure.
        if (target == null || target.IsAngleOnly)
        {
            return;
        }

        // A negative target ID is sent as 1.
        InstrumentsInterface.TheInstruments.SetTargetId(target.TargetId < 0 ? 1 : target.TargetId, target.PrismMode);
        InstrumentsInterface.TheInstruments.SetCurrentPrismMode(target.PrismMode);
        InstrumentsInterface.TheInstruments.SetCurrentPrismType(
            target.ShotPrismInfo != null ? target.ShotPrismInfo.ePrismType : PrismTypes.PrismTypeUnknown);

        // Only user prisms carry their own constant; other prism types leave the instrument's
        // constant as it is.
        if (target.ShotPrismInfo != null && target.ShotPrismInfo.ePrismType == PrismTypes.PrismTypeUser)
        {
            InstrumentsInterface.TheInstruments.SetInstrumentPrismConstant(target.ShotPrismInfo.dPrismConstant);
        }

        if (target.ShotPrismInfo != null && target.ShotPrismInfo.ePrismType == PrismTypes.PrismTypeCustom)
        {
            // For a custom prism, the name is passed through the change-target workflow arguments.
            WorkflowArgsQuickModifier modifier =
                WorkflowManager.Instance.CreateWorkflowArgsQuickModifier(typeof(ChangeTargetArgs));
            modifier.SetValue(
                ChangeTargetArgs.CustomTargetName, NLSmartString.FromFixedText(target.ShotPrismInfo.sCustomPrismName));
        }
    }

    /// <summary>
    /// Turns the instrument to a point on the requested face and makes sure it is aimed.
    /// </summary>
    private bool AimPoint(SetupPoint point, bool onSecondFace, IMeasurementView view, bool alreadyAimed)
    {
        // When the instrument cannot turn to the point automatically, the face is set and the user
        // aims. Angle-only targets without autolock skip the lock check.
        if (!this.IsBacksightPoint(point))
        {
            if (!this.SetFace(point, onSecondFace, view))
            {
                return false;
            }

            if (!this.ActivateTargetMode(point))
            {
                return false;
            }

            bool skipLock = false;
            if (point.Target.IsAngleOnly && !point.Target.ShouldUseAutolock)
            {
                skipLock = true;
            }

            return this.AimAndLock(point, view, alreadyAimed, skipLock);
        }

        bool turned = false;
        // On the automatic path the instrument turns first, unless the point is already aimed, as
        // for the second face in alternate order. The turn therefore uses the face in effect
        // before SetFace.
        if (!alreadyAimed && !this.TurnToSetupPoint(point, view, out turned))
        {
            return false;
        }

        if (!this.SetFace(point, onSecondFace, view))
        {
            return false;
        }

        if (!this.ActivateTargetMode(point))
        {
            return false;
        }

        // The turn failed: the user is told, and after two seconds aims manually.
        if (!turned && !alreadyAimed)
        {
            this.ShowMessage(view, SCS900Strings.Err_UnableToTurnInstrument);
            Thread.Sleep(2000);

            bool skipLockCheck = false;
            if (point.Target.IsAngleOnly && !point.Target.ShouldUseAutolock)
            {
                skipLockCheck = true;
            }

            return this.AimAndLock(point, view, alreadyAimed, skipLockCheck);
        }

        // A point with autolock and a horizontal position is measured on autolock. Autolock is
        // switched on if needed, and the method waits for a lock when the first check fails.
        if (point.Target.ShouldUseAutolock && !point.Location.Is1d())
        {
            view.ShowStep(point, PanelStep.Measuring);
            if (!InstrumentsInterface.TheInstruments.IsAutolockOn())
            {
                InstrumentsInterface.TheInstruments.SetAutolock(true);
            }

            bool wrongTarget = false;
            return this.CheckTargetLock(point, out wrongTarget) || this.WaitForLock(point, view, wrongTarget);
        }

        // In the remaining cases the user aims manually, and angle-only targets skip the lock
        // check.
        return this.AimAndLock(point, view, alreadyAimed, point.Target.IsAngleOnly);
    }

    /// <summary>
    /// Gets the instrument height of the station.
    /// </summary>
    public double GetInstHeight()
    {
        if (this.stationPoint == null)
        {
            // Without a station point the height comes from FallbackHeight, which this class never
            // sets itself.
            return this.FallbackHeight;
        }

        return this.stationPoint.VerticalHeight;
    }

    /// <summary>
    /// Stores a shot of a round.
    /// </summary>
    private void StoreShot(int round, SetupPoint point, bool onSecondFace, TSShotData shot)
    {
        ShotBuffer buffer;
        if (this.shotBuffers.ContainsKey(point))
        {
            buffer = this.shotBuffers[point];
        }
        else
        {
            // Each new buffer gets this measurer as its owner.
            buffer = new ShotBuffer(this);
        }

        // Rounds are one-based, so round 1 goes to slot 0 on the face being measured.
        if (!onSecondFace)
        {
            buffer.SetPrimary(round - 1, shot);
        }
        else
        {
            buffer.SetSecondary(round - 1, shot);
        }

        // Adds a new buffer to the dictionary, or writes the existing one back.
        this.shotBuffers[point] = buffer;
    }

    /// <summary>
    /// Aims at a point, takes its shot and updates the station.
    /// </summary>
    private bool MeasureSetupPoint(int round, SetupPoint point, bool onSecondFace, IMeasurementView view, bool alreadyAimed)
    {
        // An aim failure means an abort, and it ends the round.
        if (!this.AimPoint(point, onSecondFace, view, alreadyAimed))
        {
            return false;
        }

        view.AddSetupMessage(point, MeasureStage.Measuring, NLSmartString.Empty, Color.Black);
        // Blue marks the shot in progress until ReportFaceDifferences recolours it.
        this.shotColor = Color.Blue;
        this.SelectPoint(point);
        Thread.Sleep(500);
        Thread.Sleep(1000);

        TSShotData shot;
        if (!this.TakeShot(round, point, onSecondFace, view, out shot))
        {
            return false;
        }

        // The shot is stored first, because AddResectionShot and the face comparison both read it
        // back from the buffer.
        this.StoreShot(round, point, onSecondFace, shot);

        // The station is published only when this control shot produced a resection solution.
        if (this.AddResectionShot(round, point))
        {
            this.NotifyStationChanged(InstrumentsInterface.TheInstruments.GetCurrentStationLocation());
        }

        // This sets shotColor from the tolerance result, and DrawPoint below uses that colour.
        this.ReportFaceDifferences(round, point, onSecondFace, view);

        NLLocation station;
        NLLocation backsight;
        string stationName;
        string backsightName;
        InstrumentsInterface.TheInstruments.GetCurrentStationAndBacksight(out station, out backsight, out stationName, out backsightName);

        // A computed location can be drawn only once a valid station and backsight exist.
        if (station != null && station.IsValid() && backsight != null && backsight.IsValid())
        {
            NLLocation location = InstrumentsInterface.TheInstruments.CalculateNextPtFromShot(
                station,
                shot,
                point.Target.TargetHeight,
                this.stationPoint == null ? 0.0 : this.stationPoint.VerticalHeight);
            this.DrawPoint(point, location, this.shotColor);
        }

        Thread.Sleep(500);
        return true;
    }

    /// <summary>
    /// Recomputes the horizontal and vertical distances of all recorded shots.
    /// </summary>
    private bool RecomputeShots()
    {
        foreach (SetupPoint point in this.setupPoints)
        {
            if (!this.shotBuffers.ContainsKey(point))
            {
                continue;
            }

            ShotBuffer buffer = this.shotBuffers[point];

            // Every stored shot on both faces has its horizontal and vertical distances re-derived
            // by the instrument and is written back at the same index.
            for (int i = 0; i < buffer.PrimaryCount(); i++)
            {
                TSShotData shot = buffer.GetPrimaryAt(i);
                InstrumentsInterface.TheInstruments.ComputeHdVd(ref shot);
                buffer.SetPrimary(i, shot);
            }

            for (int i = 0; i < buffer.SecondaryCount(); i++)
            {
                TSShotData shot = buffer.GetSecondaryAt(i);
                InstrumentsInterface.TheInstruments.ComputeHdVd(ref shot);
                buffer.SetSecondary(i, shot);
            }
        }

        return true;
    }

    /// <summary>
    /// Adds the shots of all control points again and recomputes the resection.
    /// </summary>
    /// <param name="keepShotUsage">A value indicating whether to keep which parts of each shot are used.</param>
    public bool RecomputeResectionFromShots(bool keepShotUsage)
    {
        if (!this.RecomputeShots())
        {
            return false;
        }

        // Only control points with at least one stored shot are added again.
        foreach (SetupPoint point in this.setupPoints)
        {
            if (point.PointType != TSSetupPointType.TSSetupPointTypeControl)
            {
                continue;
            }

            if (!this.shotBuffers.ContainsKey(point))
            {
                continue;
            }

            ShotBuffer buffer = this.shotBuffers[point];
            TSShotData shot;
            if (!buffer.TryTakeNextShot(out shot))
            {
                continue;
            }

            bool useAngles = false;
            bool useDistance = false;
            bool used = false;

            // With keepShotUsage, the old usage flags are read before AddShot replaces the shot,
            // and then put back. Without it, AddShot's defaults apply.
            if (keepShotUsage)
            {
                used = InstrumentsInterface.TheInstruments.GetTsSetupHelper().IsShotUsed(point.PointName, out useAngles, out useDistance);
            }

            InstrumentsInterface.TheInstruments.GetTsSetupHelper().AddShot(
                point.PointName,
                point.PointCode,
                point.Location,
                shot,
                point.Target.TargetHeight,
                buffer.BuildReport(),
                this.CreateShotPrismInfo(point),
                NullValue);

            if (keepShotUsage)
            {
                InstrumentsInterface.TheInstruments.GetTsSetupHelper().UseShot(point.PointName, used, useAngles, useDistance);
            }
        }

        return InstrumentsInterface.TheInstruments.GetTsSetupHelper().ComputeResection();
    }

    /// <summary>
    /// Adds the latest shot of a control point to the resection and sets the computed station.
    /// </summary>
    /// <returns>A value indicating whether a station was computed.</returns>
    private bool AddResectionShot(int round, SetupPoint point)
    {
        // Returns false, meaning no new station, for points and states that cannot add to the
        // resection: no helper, a point that is not a control point, an empty name or no shot.
        TsSetupHelper setupHelper = InstrumentsInterface.TheInstruments.GetTsSetupHelper();
        if (setupHelper == null)
        {
            return false;
        }

        if (point.PointType != TSSetupPointType.TSSetupPointTypeControl)
        {
            return false;
        }

        if (point.PointName.Length == 0)
        {
            return false;
        }

        if (!this.shotBuffers.ContainsKey(point))
        {
            return false;
        }

        TSShotData shot;
        if (!this.shotBuffers[point].TryTakeNextShot(out shot))
        {
            return false;
        }

        ShotPrismInfo prismInfo = this.CreateShotPrismInfo(point);
        List<TsRepShotData> report;
        // The per-round report is attached only once the round is complete for this point; until
        // then an empty list is passed.
        if (this.shotBuffers[point].IsComplete(round))
        {
            report = this.shotBuffers[point].BuildReport();
        }
        else
        {
            report = new List<TsRepShotData>();
        }

        InstrumentsInterface.TheInstruments.GetTsSetupHelper().AddShot(
            point.PointName,
            point.PointCode,
            point.Location,
            shot,
            point.Target.TargetHeight,
            report,
            prismInfo,
            InstrumentsInterface.TheInstruments.TSDROFFSET);

        if (!InstrumentsInterface.TheInstruments.GetTsSetupHelper().ComputeResection())
        {
            return false;
        }

        NLLocation station = InstrumentsInterface.TheInstruments.GetTsSetupHelper().GetInstrumentLoc();

        // For a resection, the scale factor is derived from the solved station, and then all
        // control shots are recomputed and the resection solved again with that scale.
        if (InstrumentsInterface.TheInstruments.GetTsSetupHelper().IsResection)
        {
            InstrumentsInterface.TheInstruments.GenerateTsScaleFactorFromProjection(station);
            if (!this.RecomputeResectionFromShots(false))
            {
                return false;
            }
        }

        // The error figures must also be recomputed for the result to count.
        if (!InstrumentsInterface.TheInstruments.GetTsSetupHelper().ReComputeHAHDVDErrors()
            || !InstrumentsInterface.TheInstruments.GetTsSetupHelper().ReComputeDxDyDzErrors())
        {
            return false;
        }

        // The reference shot supplies the backsight location and name, and its raw horizontal
        // reading sets the backsight circle.
        ResectionShot referenceShot = InstrumentsInterface.TheInstruments.GetTsSetupHelper().GetRefShot();
        if (referenceShot == null)
        {
            return false;
        }

        // For a resection, or when there is no station point, the station takes the decoded
        // default name; otherwise it takes the station point's name.
        string stationName = StringDecoder.Decode("", 59864);
        if (!InstrumentsInterface.TheInstruments.GetTsSetupHelper().IsResection && this.stationPoint != null)
        {
            stationName = this.stationPoint.PointName;
        }

        InstrumentsInterface.TheInstruments.SetStationAndBacksight(station, referenceShot.TargetLoc, stationName, referenceShot.ControlPointName);
        InstrumentsInterface.TheInstruments.SetHAToBacksight(InstrumentsInterface.TheInstruments.CurrentStation, NullValue, false);
        InstrumentsInterface.TheInstruments.SetBacksightCircle(referenceShot.PositionRawData.ShotData.m_dRawAngleRight);
        return true;
    }

    /// <summary>
    /// Checks the face differences against the tolerances.
    /// </summary>
    private bool IsWithinTolerance(double deltaHA, double deltaVA, double deltaSD)
    {
        // Both angle differences are checked against VerticalTolerance, which holds the angle
        // tolerance from the parameters. A difference beyond the tolerance by no more than
        // IsSmallNumber's margin still passes. NullValue entries are skipped, since their huge
        // magnitude would always fail.
        if (deltaHA != NullValue
            && Math.Abs(deltaHA) > this.VerticalTolerance
            && !NLMath.IsSmallNumber(Math.Abs(deltaHA) - this.VerticalTolerance))
        {
            return false;
        }

        if (deltaVA != NullValue
            && Math.Abs(deltaVA) > this.VerticalTolerance
            && !NLMath.IsSmallNumber(Math.Abs(deltaVA) - this.VerticalTolerance))
        {
            return false;
        }

        // Slope differences use SlopeTolerance with a distance-sized margin: with a tolerance of
        // 0.005, a difference of 0.008 fails.
        if (deltaSD != NullValue
            && Math.Abs(deltaSD) > this.SlopeTolerance
            && !NLMath.IsZeroDistance(Math.Abs(deltaSD) - this.SlopeTolerance))
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// Shows and logs the differences between the faces of a round.
    /// </summary>
    private bool ReportFaceDifferences(int round, SetupPoint point, bool onSecondFace, IMeasurementView view)
    {
        MeasureStage stage = MeasureStage.NotCompared;
        double deltaHA;
        double deltaVA;
        double deltaSD;

        // The round is passed as a zero-based slot. A comparison is possible only once both faces
        // of that slot exist.
        if (this.ComputeFaceDifferences(point, round - 1, out deltaHA, out deltaVA, out deltaSD))
        {
            if (this.IsWithinTolerance(deltaHA, deltaVA, deltaSD))
            {
                stage = MeasureStage.InTolerance;
                this.shotColor = Color.Green;
            }
            else
            {
                stage = MeasureStage.OutOfTolerance;
                this.shotColor = Color.Red;
            }

            double drOffset = NullValue;
            if (point.Target is CalculatedTargetInfo)
            {
                CalculatedTargetInfo target = point.Target as CalculatedTargetInfo;
                drOffset = target.DrOffset;
            }

            // Only compared shots are logged. The DR offset is logged only for calculated targets
            // that have one defined.
            this.LogShot(point.PointName, round, stage, deltaHA, deltaVA, deltaSD, view.CurrentState, drOffset);
        }
        else
        {
            // Without a comparison, a first-face shot is reported as FirstFaceDone. A second face
            // lacking its partner stays NotCompared.
            if (!onSecondFace)
            {
                stage = MeasureStage.FirstFaceDone;
            }

            this.shotColor = Color.LightGray;
        }

        // The deltas stay NullValue when no comparison was possible.
        Measurement measurement = new Measurement(round, deltaHA, deltaVA, deltaSD);
        view.AddSetupMessage(point, stage, measurement);
        return true;
    }

    /// <summary>
    /// Writes the face differences of a shot to the task log.
    /// </summary>
    private void LogShot(string pointName, int round, MeasureStage stage, double deltaHA, double deltaVA, double deltaSD, PanelState state, double drOffset)
    {
        IGCTaskSection section = null;

        // Only network and traverse measurements are logged; any other panel state writes nothing.
        if (state == PanelState.Network)
        {
            section = this.logger.StartSection(SCS900Strings.Log_NetworkMeasurementShot, LoggerFlags.Timestamp);
        }
        else if (state == PanelState.Traverse)
        {
            section = this.logger.StartSection(SCS900Strings.Log_TraverseMeasurementShot, LoggerFlags.Timestamp);
        }

        if (section == null)
        {
            return;
        }

        section.AddText(SCS900Strings.Lbl_PointName, NLSmartString.FromFixedText(pointName));
        section.AddUInt32(SCS900Strings.Lbl_Round, (uint)round);
        section.AddText(
            SCS900Strings.Lbl_PointStatus,
            stage == MeasureStage.OutOfTolerance ? SCS900Strings.Lbl_FailStatus : SCS900Strings.Lbl_PassStatus);
        section.AddText(
            SCS900Strings.Lbl_DeltaHA,
            Formatters.Instance.GetDoubleFormatter(DoubleFormatTypes.AngleDelta).ToString(deltaHA, false, true));
        section.AddText(
            SCS900Strings.Lbl_DeltaVA,
            Formatters.Instance.GetDoubleFormatter(DoubleFormatTypes.AngleDelta).ToString(deltaVA, false, true));
        section.AddText(
            SCS900Strings.Lbl_DeltaSD,
            Formatters.Instance.GetDoubleFormatter(DoubleFormatTypes.DistanceDelta).ToString(deltaSD, false, true));

        if (drOffset != NullValue)
        {
            section.AddText(
                SCS900Strings.Lbl_DRTargetOffset,
                Formatters.Instance.GetDoubleFormatter(DoubleFormatTypes.DistanceDelta).ToString(drOffset, false, true));
        }

        section.Save();
    }

    /// <summary>
    /// Measures all setup points for one round in the configured face order.
    /// </summary>
    private bool MeasureRound(int round, IMeasurementView view)
    {
        switch (this.MeasureOrder)
        {
            // Sweep measures all points on face one in list order, then all on face two, in
            // reverse when the layout is Reversed. This order is the same every round.
            case FaceOrder.faceSweep:
                this.secondFace = false;
                foreach (SetupPoint point in this.setupPoints)
                {
                    if (!this.MeasureSetupPoint(round, point, false, view, false))
                    {
                        return false;
                    }
                }

                // The secondFace field mirrors the face in progress so IsSecondFace can report it.
                this.secondFace = true;
                for (int i = 0; i < this.setupPoints.Count; i++)
                {
                    int index = i;
                    if (this.FaceDirection == ReadingKind.Reversed)
                    {
                        index = this.setupPoints.Count - i - 1;
                    }

                    if (!this.MeasureSetupPoint(round, this.setupPoints[index], true, view, false))
                    {
                        return false;
                    }
                }

                return true;

            // Alternate measures each point on both faces in turn. The second face is marked
            // already aimed, so it is not turned to again. In the Reversed layout, even rounds run
            // the list backwards: A, B, C then C, B, A.
            case FaceOrder.faceAlternate:
                for (int i = 0; i < this.setupPoints.Count; i++)
                {
                    int index = i;
                    if (this.FaceDirection == ReadingKind.Reversed && round % 2 == 0)
                    {
                        index = this.setupPoints.Count - i - 1;
                    }

                    SetupPoint point = this.setupPoints[index];

                    this.secondFace = false;
                    if (!this.MeasureSetupPoint(round, point, false, view, false))
                    {
                        return false;
                    }

                    this.secondFace = true;
                    if (!this.MeasureSetupPoint(round, point, true, view, true))
                    {
                        return false;
                    }
                }

                return true;

            // Any other order measures face one only, with the same even-round reversal as
            // alternate.
            default:
                this.secondFace = false;
                for (int i = 0; i < this.setupPoints.Count; i++)
                {
                    int index = i;
                    if (this.FaceDirection == ReadingKind.Reversed && round % 2 == 0)
                    {
                        index = this.setupPoints.Count - i - 1;
                    }

                    if (!this.MeasureSetupPoint(round, this.setupPoints[index], false, view, false))
                    {
                        return false;
                    }
                }

                return true;
        }
    }

    /// <summary>
    /// Gets a value indicating whether there is at least one usable control point.
    /// </summary>
    public bool CanProceed(bool includeAngleOnly)
    {
        return this.HasEnoughPoints(includeAngleOnly, 1);
    }

    /// <summary>
    /// Gets a value indicating whether there are enough control points.
    /// </summary>
    /// <param name="includeAngleOnly">A value indicating whether angle only points count.</param>
    /// <param name="minimum">The number of points needed.</param>
    public bool HasEnoughPoints(bool includeAngleOnly, int minimum)
    {
        int count = 0;

        // Counts control points only. With three control points of which one is angle-only, the
        // count is 2 when angle-only points are excluded and 3 when they are included.
        for (int i = 0; i < this.setupPoints.Count; i++)
        {
            if (this.setupPoints[i].PointType != TSSetupPointType.TSSetupPointTypeControl)
            {
                continue;
            }

            if (includeAngleOnly || !this.setupPoints[i].Target.IsAngleOnly)
            {
                count++;
            }
        }

        return count >= minimum;
    }

    /// <summary>
    /// Clears all measurements and results.
    /// </summary>
    protected void ResetState()
    {
        // Every result and drawing field returns to its start value, and the round counter goes
        // back to 1. The setup points and the stored station info are kept.
        this.lastUpdate = DateTime.UtcNow;
        this.selectedPoint = null;
        this.drawnDelta = null;
        this.drawnLocation = null;
        this.stationLocation = null;
        this.selectedColor = Color.LightGray;
        this.solution = null;
        this.knownStationLocation = null;
        this.instHeight = NullValue;
        this.currentRound = 1;
        this.secondFace = false;
        this.shotColor = Color.LightGray;
        this.shotBuffers.Clear();
    }

    /// <summary>
    /// Prepares the instrument setup before measuring, or restores the previous station if it is unchanged.
    /// </summary>
    public virtual void InitializeSetup()
    {
        this.ResetState();

        // The previous station is restored, without touching the setup helper, only when all of
        // these hold: there is a station point, the stored info is complete, its name, position
        // and height all equal the station point's (MatchesStation returns false), and there is no
        // control point at all.
        if (this.stationPoint != null
            && this.stationInfo.IsComplete
            && !this.stationInfo.MatchesStation(this.stationPoint.PointName, this.stationPoint.Location, this.stationPoint.VerticalHeight)
            && !this.CanProceed(true))
        {
            this.RestoreInstrumentState();
            return;
        }

        // Otherwise a fresh setup is built. Without a station point this counts as a first
        // station, with height zero and no known location.
        InstrumentsInterface.TheInstruments.InvalidateStationSetup();
        this.IsFirstStation = this.stationPoint == null;
        InstrumentsInterface.TheInstruments.InitializeTsSetupHeper(this.IsFirstStation);
        this.instHeight = this.stationPoint == null ? 0.0 : this.stationPoint.VerticalHeight;
        InstrumentsInterface.TheInstruments.GetTsSetupHelper().SetInstHeight(this.instHeight);

        if (this.IsFirstStation)
        {
            return;
        }

        NLLocation location;
        if (this.stationPoint != null)
        {
            location = this.stationPoint.Location;
        }
        else
        {
            location = this.stationInfo.StationPosition;
        }

        // An invalid station location leaves knownStationLocation null, so a repeated round will
        // not set it.
        if (location == null || !location.IsValid())
        {
            return;
        }

        // Kept so Execute can give the same location to the setup helper again when a round is
        // repeated.
        this.knownStationLocation = location;
        InstrumentsInterface.TheInstruments.GetTsSetupHelper().SetInstrumentLoc(location);
        InstrumentsInterface.TheInstruments.GenerateTsScaleFactorFromProjection(location);
    }

    /// <summary>
    /// Sets the instrument back to the stored station.
    /// </summary>
    public void RestoreInstrumentState()
    {
        // The current setup is invalidated even when there is nothing to restore.
        InstrumentsInterface.TheInstruments.InvalidateStationSetup();

        if (!this.stationInfo.IsComplete)
        {
            return;
        }

        InstrumentsInterface.TheInstruments.InstrumentHeight = this.stationInfo.InstHeight;
        InstrumentsInterface.TheInstruments.SetStationAndBacksight(
            this.stationInfo.StationPosition,
            this.stationInfo.BacksightPosition,
            this.stationInfo.StationName,
            this.stationInfo.BacksightName);
        InstrumentsInterface.TheInstruments.SetHAToBacksight(InstrumentsInterface.TheInstruments.CurrentStation, NullValue, false);
        InstrumentsInterface.TheInstruments.GenerateTsScaleFactorFromProjection(this.stationInfo.StationPosition);
    }

    /// <summary>
    /// Starts measuring the rounds on a worker thread.
    /// </summary>
    /// <param name="view">The panel that shows the progress.</param>
    /// <param name="state">The kind of measurement.</param>
    public bool StartWorkflow(IMeasurementView view, PanelState state)
    {
        // The view must be a WorkflowPanelTask, or the cast throws InvalidCastException.
        this.takeShotCommand = new TakeShotCommand((WorkflowPanelTask)view, false, null);
        // The view receives the three events it signals for abort, resume and pause.
        view.WaitForSignals(this.abortEvent, this.resumeEvent, this.pauseEvent);
        view.ShowStep(null, PanelStep.Started);
        view.CurrentState = state;
        // Measuring runs on a thread-pool thread, and this method returns true at once.
        ThreadPool.QueueUserWorkItem(workItemState => this.Execute(view));
        return true;
    }

    /// <summary>
    /// Measures the rounds and computes the statistics when all rounds are done.
    /// </summary>
    private void Execute(IMeasurementView view)
    {
        this.measuring = true;
        bool success = true;
        // Starts from currentRound, so a call after an earlier run continues after the rounds
        // already done.
        int round = this.currentRound;

        // MaxRounds is read on every pass, so AdvanceRound during a run adds one more round.
        while (round <= this.MaxRounds)
        {
            success = this.MeasureRound(round, view);
            if (!success)
            {
                break;
            }

            // Sweep rounds are accepted without asking; for other orders the view decides whether
            // the user must review the round.
            if (!this.IsRoundAccepted(view))
            {
                bool repeat = false;
                // An abort during the review sets success to false. A repeat request is only
                // possible when the review was not aborted.
                if (!this.ConfirmRound(view, out repeat))
                {
                    success = false;
                }

                if (repeat)
                {
                    // For a repeat, the setup helper is rebuilt with the known station and height,
                    // so the resection no longer includes the discarded round.
                    if (InstrumentsInterface.TheInstruments.GetTsSetupHelper() != null)
                    {
                        InstrumentsInterface.TheInstruments.InvalidateStationSetup();
                        InstrumentsInterface.TheInstruments.InitializeTsSetupHeper(this.IsFirstStation);

                        if (this.knownStationLocation != null)
                        {
                            InstrumentsInterface.TheInstruments.GetTsSetupHelper().SetInstrumentLoc(this.knownStationLocation);
                        }

                        if (this.instHeight != NullValue)
                        {
                            InstrumentsInterface.TheInstruments.GetTsSetupHelper().SetInstHeight(this.instHeight);
                        }
                    }

                    // The last shot of every point is removed, and the remaining shots are added
                    // to the resection again, using the previous round as the last complete one.
                    foreach (SetupPoint point in this.setupPoints)
                    {
                        this.shotBuffers[point].RemoveLast();
                        if (InstrumentsInterface.TheInstruments.GetTsSetupHelper() != null)
                        {
                            this.AddResectionShot(round - 1, point);
                        }
                    }

                    // Decrementing here, followed by the increment below, measures the same round
                    // again.
                    round--;
                }
                else if (!success)
                {
                    break;
                }
            }

            // currentRound is advanced together with the local counter, so IsMeasuring readers and
            // later runs see the next round.
            this.currentRound = round = round + 1;
        }

        this.measuring = false;

        // After an abort, the solution is left as it was, and null after ResetState.
        if (!success)
        {
            return;
        }

        view.ShowStep(null, PanelStep.Completed);

        int pointCount;
        double sdHA;
        double sdVA;
        double sdSD;
        double sdHD;
        double sdVD;
        double meanErrorHA;
        double meanErrorVA;
        double meanErrorSD;
        double meanErrorHD;
        double meanErrorVD;

        // Statistics need every point to have all MaxRounds shots; otherwise no solution is
        // stored.
        if (this.ComputeStatistics(
            this.MaxRounds,
            out pointCount,
            out sdHA,
            out sdVA,
            out sdSD,
            out sdHD,
            out sdVD,
            out meanErrorHA,
            out meanErrorVA,
            out meanErrorSD,
            out meanErrorHD,
            out meanErrorVD))
        {
            this.solution = new SolutionParameters(
                sdHA, sdVA, sdSD, sdHD, sdVD, meanErrorHA, meanErrorVA, meanErrorSD, meanErrorHD, meanErrorVD);
        }
    }

    /// <summary>
    /// Gets a value indicating whether the round can be accepted without asking the user.
    /// </summary>
    private bool IsRoundAccepted(IMeasurementView view)
    {
        // In sweep order the round is always accepted.
        if (this.MeasureOrder == FaceOrder.faceSweep)
        {
            return true;
        }

        return view.CanContinue();
    }

    /// <summary>
    /// Asks the user whether to keep or repeat the round.
    /// </summary>
    private bool ConfirmRound(IMeasurementView view, out bool repeat)
    {
        repeat = false;
        view.ShowStep(null, PanelStep.RoundReview);

        if (!this.WaitForResume(view))
        {
            return false;
        }

        // The UI sets the repeat request through the property while the worker waits, and it is
        // consumed here so it applies once.
        if (this.IsRepeatRequested)
        {
            repeat = true;
            this.IsRepeatRequested = false;
        }

        return true;
    }

    /// <summary>
    /// Adds a round to the measurement.
    /// </summary>
    public bool AdvanceRound()
    {
        // Always succeeds. The running Execute loop picks up the new limit.
        this.MaxRounds += 1;
        return true;
    }

    private void ShowMessage(IMeasurementView view, NLSmartString message)
    {
        view.ShowMessage(message);
    }

    private void ShowMessage(IMeasurementView view, NLSmartString message, Color color)
    {
        view.ShowMessage(message, color);
    }

    /// <summary>
    /// Gets what is to be drawn for the current measurement.
    /// </summary>
    public void GetDisplayState(out NLLocation station, out SetupPoint point, out NLLocation location, out NLLocation delta, out Color color)
    {
        station = this.stationLocation;
        point = this.selectedPoint;
        // Null drawing fields are handed out as invalid locations, so callers need not test for
        // null.
        location = this.drawnLocation != null ? this.drawnLocation : NLLocation.GetInvalidLoc();
        delta = this.drawnDelta != null ? this.drawnDelta : NLLocation.GetInvalidLoc();
        color = this.selectedColor;
    }

    /// <summary>
    /// Stores the computed location of a point and notifies the listeners on the main thread.
    /// </summary>
    private void DrawPoint(SetupPoint point, NLLocation location, Color color)
    {
        this.selectedPoint = point;
        this.selectedColor = color;
        this.drawnLocation = location;
        // The delta is the computed location minus the point's known location.
        this.drawnDelta = this.ComputeDelta(point, location);

        if (this.PointDrawn != null)
        {
            // The event receives shotColor as read when the invoker runs the action, not the color
            // argument.
            this.SafeInvoker.Invoke(new Action(() => this.PointDrawn(point, location, this.shotColor)), new object[0]);
        }
    }

    /// <summary>
    /// Selects a point and notifies the listeners on the main thread.
    /// </summary>
    private void SelectPoint(SetupPoint point)
    {
        this.selectedColor = Color.Blue;
        this.selectedPoint = point;

        if (this.PointSelected != null)
        {
            // The event is raised on the main thread through SafeInvoker; InvokePointSelected
            // reads selectedPoint at that time.
            this.SafeInvoker.Invoke(new Action(this.InvokePointSelected), new object[0]);
        }
    }

    /// <summary>
    /// Stores the computed station and notifies the listeners on the main thread.
    /// </summary>
    private void NotifyStationChanged(NLLocation location)
    {
        this.stationLocation = location;

        if (this.StationChanged != null)
        {
            this.SafeInvoker.Invoke(new Action(this.InvokeStationChanged), new object[0]);
        }
    }

    /// <summary>
    /// Computes the difference between the computed and the known location of a point.
    /// </summary>
    private NLLocation ComputeDelta(SetupPoint point, NLLocation location)
    {
        // Both locations must be 3D. Example: a computed location of (10.02, 5.00, 3.01) against a
        // known (10, 5, 3) gives (0.02, 0, 0.01).
        if (!location.Is3d() || point == null || !point.Location.Is3d())
        {
            return NLLocation.GetInvalidLoc();
        }

        double x = location.x - point.Location.x;
        double y = location.y - point.Location.y;
        double z = location.z - point.Location.z;
        return new NLLocation(x, y, z);
    }

    /// <summary>
    /// Gets a value indicating whether there is more than one setup point.
    /// </summary>
    public bool HasMultiplePoints()
    {
        return this.setupPoints.Count > 1;
    }

    /// <summary>
    /// Gets the statistics of the last completed measurement.
    /// </summary>
    public SolutionParameters GetResectionResult()
    {
        return this.solution;
    }

    /// <summary>
    /// Computes the standard deviations and the errors of the means of all rounds.
    /// </summary>
    /// <param name="rounds">The number of rounds each point must have.</param>
    /// <returns>False if a point does not have all rounds or there are too few shots.</returns>
    public bool ComputeStatistics(
        int rounds,
        out int pointCount,
        out double sdHA,
        out double sdVA,
        out double sdSD,
        out double sdHD,
        out double sdVD,
        out double meanErrorHA,
        out double meanErrorVA,
        out double meanErrorSD,
        out double meanErrorHD,
        out double meanErrorVD)
    {
        pointCount = 0;
        sdHA = 0.0;
        sdVA = 0.0;
        sdSD = 0.0;
        sdHD = 0.0;
        sdVD = 0.0;
        meanErrorHA = 0.0;
        meanErrorVA = 0.0;
        meanErrorSD = 0.0;
        meanErrorHD = 0.0;
        meanErrorVD = 0.0;

        // With face-one-only order, each round contributes one shot per point; otherwise it
        // contributes two.
        bool faceOneOnly = this.MeasureOrder == FaceOrder.faceF1Only;
        List<double> angles = new List<double>();
        List<double> distances = new List<double>();
        List<double> angleMeans = new List<double>();
        List<double> distanceMeans = new List<double>();
        int angleCount = 0;
        int distanceCount = 0;
        int distancePoints = 0;

        for (int p = 0; p < this.setupPoints.Count; p++)
        {
            SetupPoint point = this.setupPoints[p];
            // Every setup point must already have a buffer, or the indexer throws
            // KeyNotFoundException.
            ShotBuffer buffer = this.shotBuffers[point];

            // Each point must hold exactly the given number of shots on face one, and on face two
            // too unless only face one is measured.
            if (buffer.PrimaryCount() != rounds)
            {
                return false;
            }

            if (!faceOneOnly && buffer.SecondaryCount() != rounds)
            {
                return false;
            }

            TSShotData nextShot;
            buffer.TryTakeNextShot(out nextShot);

            bool hasDistance = !point.Target.IsAngleOnly;
            double sumHA = 0.0;
            double sumVA = 0.0;
            double sumSD = 0.0;
            double sumHD = 0.0;
            double sumVD = 0.0;

            // Angles are appended as HA, VA pairs and distances as SD, HD, VD triples, point by
            // point, so each point's shots occupy one contiguous block.
            for (int r = 0; r < rounds; r++)
            {
                for (int face = 0; face < (faceOneOnly ? 1 : 2); face++)
                {
                    TSShotData shot = face == 0 ? buffer.GetPrimaryAt(r) : buffer.GetSecondaryAt(r);

                    double ha = shot.m_dAngleRight;
                    double va = shot.m_dZenithAngle;
                    sumHA += ha;
                    sumVA += va;
                    angles.Add(ha);
                    angles.Add(va);
                    angleCount++;

                    if (hasDistance)
                    {
                        double sd = shot.m_dSlopeDistance;
                        double hd = shot.m_dHorizontalDistance;
                        double vd = shot.m_dVerticalDistance;
                        sumSD += sd;
                        sumHD += hd;
                        sumVD += vd;
                        distances.Add(sd);
                        distances.Add(hd);
                        distances.Add(vd);
                        distanceCount++;
                    }
                }
            }

            // The sums are stored here and divided into means once the number of shots per point
            // is known.
            angleMeans.Add(sumHA);
            angleMeans.Add(sumVA);
            pointCount = pointCount + 1;

            if (hasDistance)
            {
                distanceMeans.Add(sumSD);
                distanceMeans.Add(sumHD);
                distanceMeans.Add(sumVD);
                distancePoints++;
            }
        }

        // Every point contributes the same number of shots: with 3 points, 2 rounds and both
        // faces, that is 12 / 3 = 4. Fewer than 2 shots per point leaves no spread to estimate.
        int shotsPerPoint = angleCount / pointCount;
        if (shotsPerPoint < 2)
        {
            return false;
        }

        for (int k = 0; k < angleMeans.Count; k++)
        {
            angleMeans[k] = angleMeans[k] / shotsPerPoint;
        }

        int distancesPerPoint = 0;
        // Distance means are formed only with more than one distance point: 2 points with 4
        // distance shots each give 8 / 2 = 4 per point.
        if (distancePoints > 1)
        {
            distancesPerPoint = distanceCount / distancePoints;
            for (int k = 0; k < distanceMeans.Count; k++)
            {
                distanceMeans[k] = distanceMeans[k] / distancesPerPoint;
            }
        }

        List<double> haResiduals = new List<double>();
        List<double> vaResiduals = new List<double>();
        List<double> sdResiduals = new List<double>();
        List<double> hdResiduals = new List<double>();
        List<double> vdResiduals = new List<double>();

        for (int p = 0; p < pointCount; p++)
        {
            for (int s = 0; s < shotsPerPoint; s++)
            {
                // The index of point p, shot s is p × shotsPerPoint × 2 + 2s. With 4 shots per
                // point, p = 1 and s = 2 gives 12. The residual, mean minus shot, overwrites the
                // raw angle.
                int index = (p * shotsPerPoint * 2) + (2 * s);
                double ha = angleMeans[2 * p] - angles[index];
                double va = angleMeans[(2 * p) + 1] - angles[index + 1];
                angles[index] = ha;
                angles[index + 1] = va;

                // Residuals are summed across points for each shot position, so a common offset
                // shared by all points at that position can be removed below.
                if (p == 0)
                {
                    haResiduals.Add(ha);
                    vaResiduals.Add(va);
                }
                else
                {
                    haResiduals[s] = haResiduals[s] + ha;
                    vaResiduals[s] = vaResiduals[s] + va;
                }
            }
        }

        if (distancesPerPoint > 1)
        {
            for (int p = 0; p < distancePoints; p++)
            {
                for (int s = 0; s < distancesPerPoint; s++)
                {
                    // The distance list holds only distance points, so the block index counts
                    // distance points only, with three values per shot.
                    int index = (p * distancesPerPoint * 3) + (3 * s);
                    double sd = distanceMeans[3 * p] - distances[index];
                    double hd = distanceMeans[(3 * p) + 1] - distances[index + 1];
                    double vd = distanceMeans[(3 * p) + 2] - distances[index + 2];
                    distances[index] = sd;
                    distances[index + 1] = hd;
                    distances[index + 2] = vd;

                    if (p == 0)
                    {
                        sdResiduals.Add(sd);
                        hdResiduals.Add(hd);
                        vdResiduals.Add(vd);
                    }
                    else
                    {
                        sdResiduals[s] = sdResiduals[s] + sd;
                        hdResiduals[s] = hdResiduals[s] + hd;
                        vdResiduals[s] = vdResiduals[s] + vd;
                    }
                }
            }
        }

        double squaresHA = 0.0;
        double squaresVA = 0.0;
        double squaresSD = 0.0;
        double squaresHD = 0.0;
        double squaresVD = 0.0;

        for (int p = 0; p < pointCount; p++)
        {
            for (int s = 0; s < shotsPerPoint; s++)
            {
                int index = (p * shotsPerPoint * 2) + (2 * s);
                // Each residual has the mean residual of its shot position removed before
                // squaring.
                double ha = angles[index] - (haResiduals[s] / pointCount);
                double va = angles[index + 1] - (vaResiduals[s] / pointCount);
                squaresHA += Math.Pow(ha, 2.0);
                squaresVA += Math.Pow(va, 2.0);
            }
        }

        if (distancesPerPoint > 1)
        {
            for (int p = 0; p < distancePoints; p++)
            {
                for (int s = 0; s < distancesPerPoint; s++)
                {
                    int index = (p * distancesPerPoint * 3) + (3 * s);
                    double sd = distances[index] - (sdResiduals[s] / distancePoints);
                    double hd = distances[index + 1] - (hdResiduals[s] / distancePoints);
                    double vd = distances[index + 2] - (vdResiduals[s] / distancePoints);
                    squaresSD += Math.Pow(sd, 2.0);
                    squaresHD += Math.Pow(hd, 2.0);
                    squaresVD += Math.Pow(vd, 2.0);
                }
            }
        }

        // The degrees of freedom are (points − 1) × (shots − 1). With 3 points and 4 shots that is
        // 6; a square sum of 0.000006 gives a deviation of 0.001 and a mean error of 0.001 / √4 =
        // 0.0005.
        sdHA = Math.Sqrt(squaresHA / ((pointCount - 1.0) * (shotsPerPoint - 1.0)));
        sdVA = Math.Sqrt(squaresVA / ((pointCount - 1.0) * (shotsPerPoint - 1.0)));
        meanErrorHA = sdHA / Math.Sqrt((double)shotsPerPoint);
        meanErrorVA = sdVA / Math.Sqrt((double)shotsPerPoint);

        // Without at least two distance points, each with at least two distance shots, the
        // distance figures are reported as NullValue while the angle figures are still returned.
        if (distancesPerPoint <= 1 || distancePoints <= 1)
        {
            sdSD = NullValue;
            sdHD = NullValue;
            sdVD = NullValue;
            meanErrorSD = NullValue;
            meanErrorHD = NullValue;
            meanErrorVD = NullValue;
            return true;
        }

        sdSD = Math.Sqrt(squaresSD / ((distancePoints - 1.0) * (distancesPerPoint - 1.0)));
        sdHD = Math.Sqrt(squaresHD / ((distancePoints - 1.0) * (distancesPerPoint - 1.0)));
        sdVD = Math.Sqrt(squaresVD / ((distancePoints - 1.0) * (distancesPerPoint - 1.0)));
        meanErrorSD = sdSD / Math.Sqrt((double)distancesPerPoint);
        meanErrorHD = sdHD / Math.Sqrt((double)distancesPerPoint);
        meanErrorVD = sdVD / Math.Sqrt((double)distancesPerPoint);
        return true;
    }

    /// <summary>
    /// Computes the locations of the measured backsight points from the current station.
    /// </summary>
    public List<FileReference> GetPointSummaries()
    {
        List<FileReference> summaries = new List<FileReference>();
        NLLocation instrumentLocation = InstrumentsInterface.TheInstruments.GetTsSetupHelper().GetInstrumentLoc();

        // When the helper has no 3D station, the current station is used if it is valid.
        if (!instrumentLocation.Is3d())
        {
            NLLocation station;
            NLLocation backsight;
            string stationName;
            string backsightName;
            InstrumentsInterface.TheInstruments.GetCurrentStationAndBacksight(out station, out backsight, out stationName, out backsightName);

            if (station.IsValid())
            {
                instrumentLocation = station;
            }
        }

        foreach (SetupPoint point in this.setupPoints)
        {
            // Only backsight points with recorded shot data, a distance and a stored shot get a
            // summary.
            if (point.PointType != TSSetupPointType.TSSetupPointTypeBacksight || point.ShotData == null)
            {
                continue;
            }

            if (point.Target.IsAngleOnly)
            {
                continue;
            }

            TSShotData shot;
            if (!this.shotBuffers.ContainsKey(point) || !this.shotBuffers[point].TryTakeNextShot(out shot))
            {
                continue;
            }

            // If the horizontal-angle adjustment has changed since construction, the shot's angle
            // is shifted by the angle between the old and the new adjustment before the location
            // is computed.
            if (!NLMath.IsZeroAngle(this.haAdjust - InstrumentsInterface.TheInstruments.GetCurrentHAAdjust()))
            {
                shot.m_dAngleRight -= NLMath.AngleRight(this.haAdjust, InstrumentsInterface.TheInstruments.GetCurrentHAAdjust());
            }

            NLLocation location = InstrumentsInterface.TheInstruments.CalculateNextPtFromShot(
                instrumentLocation,
                shot,
                point.Target.TargetHeight,
                this.stationPoint == null ? 0.0 : this.stationPoint.VerticalHeight);
            summaries.Add(new FileReference(point.PointName, point.PointCode, location));
        }

        return summaries;
    }

    /// <summary>
    /// Gets a value indicating whether a backsight point has a recorded shot.
    /// </summary>
    /// <param name="includeAngleOnly">A value indicating whether angle only points count.</param>
    public bool HasUsableShot(bool includeAngleOnly)
    {
        foreach (SetupPoint point in this.setupPoints)
        {
            if (point.PointType != TSSetupPointType.TSSetupPointTypeBacksight || point.ShotData == null)
            {
                continue;
            }

            if (!point.Target.IsAngleOnly || includeAngleOnly)
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Builds the resection shots of all measured points.
    /// </summary>
    public List<ResectionShot> GetResectionShots()
    {
        NLLocation station;
        NLLocation backsight;
        string stationName;
        string backsightName;
        InstrumentsInterface.TheInstruments.GetCurrentStationAndBacksight(out station, out backsight, out stationName, out backsightName);

        List<ResectionShot> shots = new List<ResectionShot>();

        foreach (SetupPoint point in this.setupPoints)
        {
            if (!this.shotBuffers.ContainsKey(point))
            {
                continue;
            }

            TSShotData shot;
            if (!this.shotBuffers[point].TryTakeNextShot(out shot))
            {
                continue;
            }

            ShotPrismInfo prismInfo = this.CreateShotPrismInfo(point);
            List<TsRepShotData> report = this.shotBuffers[point].BuildReport();
            // Control points become control shots; every other point type becomes a backsight
            // shot.
            ResectionShotType type = point.PointType == TSSetupPointType.TSSetupPointTypeControl
                ? ResectionShotType.Control
                : ResectionShotType.Backsight;
            // The measured location stays empty unless a valid station and backsight exist to
            // compute it from.
            NLLocation measured = new NLLocation();

            if (station != null && station.IsValid() && backsight != null && backsight.IsValid())
            {
                measured = InstrumentsInterface.TheInstruments.CalculateNextPtFromShot(
                    station,
                    shot,
                    point.Target.TargetHeight,
                    this.stationPoint == null ? 0.0 : this.stationPoint.VerticalHeight);
            }

            // A point with a missing or invalid location is looked up by name in the point
            // database. If nothing is found, its own location is used.
            IGCPoint control = NLLocation.IsNullOrInvalid(point.Location) ? InstrumentsInterface.m_theShapeObjectDB.GetPointByName(point.PointName) : null;
            shots.Add(this.CreateResectionShot(
                type, point.PointName, point.PointCode, control != null ? control.Location : point.Location, measured, shot, point.Target.TargetHeight, report, prismInfo));
        }

        return shots;
    }

    /// <summary>
    /// Creates the prism information of the target of a point.
    /// </summary>
    protected virtual ShotPrismInfo CreateShotPrismInfo(SetupPoint point)
    {
        ShotPrismInfo prismInfo = new ShotPrismInfo();

        // Angle-only targets and targets without prism information get default prism info.
        if (point.Target.IsAngleOnly)
        {
            return prismInfo;
        }

        ShotTargetInfo target = point.Target as ShotTargetInfo;
        if (target == null || target.ShotPrismInfo == null)
        {
            return prismInfo;
        }

        prismInfo.ePrismType = target.ShotPrismInfo.ePrismType;

        // A custom prism's constant is looked up by its name; a user prism uses its own constant;
        // other types use the instrument's constant for the type.
        if (prismInfo.ePrismType == PrismTypes.PrismTypeCustom)
        {
            prismInfo.sCustomPrismName = target.ShotPrismInfo.sCustomPrismName;
            prismInfo.dPrismConstant = InstrumentsInterface.TheInstruments.GetCustomPrismConstant(
                prismInfo.ePrismType, prismInfo.sCustomPrismName);
        }
        else
        {
            prismInfo.dPrismConstant = prismInfo.ePrismType == PrismTypes.PrismTypeUser
                ? target.ShotPrismInfo.dPrismConstant
                : InstrumentsInterface.TheInstruments.GetPrismConstant(prismInfo.ePrismType);
        }

        prismInfo.dPrismOffset = 0.0;
        prismInfo.dTargetHeight = target.TargetHeight;
        return prismInfo;
    }

    private ResectionShot CreateResectionShot(
        ResectionShotType type,
        string name,
        string code,
        NLLocation target,
        NLLocation measured,
        TSShotData shot,
        double targetHeight,
        List<TsRepShotData> report,
        ShotPrismInfo prismInfo)
    {
        ResectionShot resectionShot = new ResectionShot(type);
        resectionShot.ControlPointName = name;
        resectionShot.ControlPointCode = code;
        resectionShot.TargetLoc = target;
        resectionShot.MeasuredLoc = measured;
        // The reading is turned into a direction as π/2 minus the angle, then adjusted for the
        // grid direction. A reading of 0 gives π/2 before the adjustment.
        resectionShot.HA = Formatters.Instance.AdjustForGridDirection((Math.PI / 2) - shot.m_dAngleRight);
        resectionShot.HD = shot.m_dHorizontalDistance;
        resectionShot.VD = shot.m_dVerticalDistance;
        resectionShot.HR = targetHeight;
        // A distance counts as present unless the slope distance holds the undefined sentinel.
        resectionShot.HasDistance = shot.m_dSlopeDistance != NullValue;
        resectionShot.HAReading = shot.m_dAngleRight;
        resectionShot.UseInCalc = true;
        resectionShot.UseHD = true;
        resectionShot.UseVD = true;
        resectionShot.AngleOnly = shot.m_bAngleOnly;
        resectionShot.PositionRawData = new TsDeviceData(shot);
        resectionShot.m_shotDataList = report;
        resectionShot.PrismInfo = prismInfo;

        // A 1D target has only a height, so all horizontal angle fields are set to NullValue.
        if (target != null && target.Is1d())
        {
            resectionShot.HA = NullValue;
            resectionShot.HAReading = NullValue;
            resectionShot.HADelta = NullValue;
        }

        return resectionShot;
    }

    /// <summary>
    /// Cancels the running shot.
    /// </summary>
    public void CancelShot()
    {
        // Valid only after StartWorkflow has created the command.
        this.takeShotCommand.RequestCancel();
    }

    /// <summary>
    /// Raises the point selected event. This method is called on the main thread.
    /// </summary>
    private void InvokePointSelected()
    {
        // Invoked through SafeInvoker, and only after SelectPoint has checked that a handler
        // exists.
        this.PointSelected(this.selectedPoint);
    }

    /// <summary>
    /// Raises the station changed event. This method is called on the main thread.
    /// </summary>
    private void InvokeStationChanged()
    {
        this.StationChanged(this.stationLocation);
    }

    /// <summary>
    /// The station of a previous setup.
    /// </summary>
    private class StationInfo
    {
        /// <summary>
        /// The default instance is incomplete: no position, no name and an undefined height.
        /// </summary>
        public StationInfo()
            : this(null, null, null, null, NullValue)
        {
        }

        public StationInfo(NLLocation stationPosition, NLLocation backsightPosition, string stationName, string backsightName, double instHeight)
        {
            this.StationPosition = stationPosition;
            this.BacksightPosition = backsightPosition;
            this.StationName = stationName;
            this.BacksightName = backsightName;
            this.InstHeight = instHeight;
        }

        public bool IsComplete
        {
            get
            {
                return this.StationPosition != null && this.StationName != null;
            }
        }

        public NLLocation StationPosition { get; private set; }

        public NLLocation BacksightPosition { get; private set; }

        public string StationName { get; private set; }

        public string BacksightName { get; private set; }

        public double InstHeight { get; private set; }

        /// <summary>
        /// Compares the stored station with a station.
        /// </summary>
        /// <returns>True if the name, the position or the height differ.</returns>
        public bool MatchesStation(string name, NLLocation position, double height)
        {
            // Returns true as soon as the name, the position or the height differs, and false only
            // when all three match, with heights equal within IsZeroDistance. The stored name and
            // position must be non-null, so callers check IsComplete first.
            if (!this.StationName.Equals(name))
            {
                return true;
            }

            if (!this.StationPosition.Equals(position))
            {
                return true;
            }

            return !NLMath.IsZeroDistance(this.InstHeight - height);
        }
    }
}
