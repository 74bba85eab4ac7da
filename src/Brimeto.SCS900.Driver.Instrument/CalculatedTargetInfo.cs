/*
 * Describes a target that is not shot directly but set up from known values: a distance window, a
 * weak-signal flag, a standard deviation, a target height and an offset. Every value is stored
 * once by the constructor, and only TargetHeight stays writable afterwards. The base is always
 * given false for autolock, so ShouldUseAutolock is false for every target of this kind.
 * MeasureMode is not stored; it is derived on each read from whether DrOffset holds the
 * missing-value marker.
 */
using Brimeto.SCS900.Driver.Instrument;
using Brimeto.SCS900.Driver.Instrument.Workflows;
using Brimeto.SCS900.Framework.Position;
using Brimeto.Notelib;

#region CalculatedTargetInfo
internal class CalculatedTargetInfo : TargetInfo
{
    private double m_dDrMinDistance;
    private double m_dDrMaxDistance;
    private bool m_bUseWeakSignal;
    private double m_dDrStdDev;
    private double m_dTargetHeight;
    private double m_dDrOffset;

    #region Constructors
    /// <summary>
    /// Constructor
    /// </summary>
    public CalculatedTargetInfo(bool bIsAngleOnly, InstrumentsInterface.PrismModes prismMode, int targetId,
            double targetHeight, double drMinDistance, double drMaxDistance, bool useWeakSignal, double drStdDev, double drOffset)
        : base(bIsAngleOnly, false, prismMode, targetId)
    {
        // The values are copied through the private setters with no checks, so a minimum larger
        // than the maximum, or a negative deviation, is kept as given.
        DrMaxDistance = drMaxDistance;
        DrMinDistance = drMinDistance;
        UseWeakSignal = useWeakSignal;
        TargetHeight = targetHeight;
        DrStdDev = drStdDev;
        DrOffset = drOffset;
    }
    #endregion

    #region Public Properties
    /// <summary>
    /// Gets the measure mode of the target
    /// </summary>
    public override MEASUREMODE MeasureMode
    {
        // If DrOffset equals NL_MISSING_DOUBLE the mode is KNOWN_POSITION. Any other value,
        // including 0.0, gives PRISM_KPOS_APX.
        get { return (DrOffset == NLConstants.NL_MISSING_DOUBLE ? MEASUREMODE.KNOWN_POSITION : MEASUREMODE.PRISM_KPOS_APX); }
    }

    public double DrMinDistance
    {
        get { return m_dDrMinDistance; }
        private set { m_dDrMinDistance = value; }
    }

    public double DrMaxDistance
    {
        get { return m_dDrMaxDistance; }
        private set { m_dDrMaxDistance = value; }
    }

    public bool UseWeakSignal
    {
        get { return m_bUseWeakSignal; }
        private set { m_bUseWeakSignal = value; }
    }

    public double DrStdDev
    {
        get { return m_dDrStdDev; }
        private set { m_dDrStdDev = value; }
    }

    /// <summary>
    /// Gets/ Sets the Target Height of the current point
    /// </summary>
    public override double TargetHeight
    {
        get { return m_dTargetHeight; }
        // Unlike the other properties, this setter is public, so the height can change after
        // construction and a later read of DrOffset or MeasureMode is unaffected by it.
        set { m_dTargetHeight = value; }
    }

    public double DrOffset
    {
        get { return m_dDrOffset; }
        private set { m_dDrOffset = value; }
    }
    #endregion
}
#endregion
