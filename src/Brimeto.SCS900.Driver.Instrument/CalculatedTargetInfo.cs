using Brimeto.SCS900.Driver.Instrument;
using Brimeto.SCS900.Driver.Instrument.Workflows;
using Brimeto.SCS900.Framework.Position;
using Brimeto.Notelib;

#region CalculatedTargetInfo
internal class CalculatedTargetInfo : TargetInfo
{
    private double m_dSigmaHorizontal;
    private double m_dSigmaVertical;
    private bool m_bIsConfirmed;
    private double m_dDistanceCorrection;
    private double m_dTargetHeight;
    private double m_dRefraction;

    #region Constructors
    /// <summary>
    /// Constructor
    /// </summary>
    public CalculatedTargetInfo(bool bIsAngleOnly, InstrumentsInterface.PrismModes prismMode, int targetId,
            double targetHeight, double sigmaHorizontal, double sigmaVertical, bool isConfirmed, double distanceCorrection, double refraction)
        : base(bIsAngleOnly, false, prismMode, targetId)
    {
        SigmaVertical = sigmaVertical;
        SigmaHorizontal = sigmaHorizontal;
        IsConfirmed = isConfirmed;
        TargetHeight = targetHeight;
        DistanceCorrection = distanceCorrection;
        Refraction = refraction;
    }
    #endregion

    #region Public Properties
    /// <summary>
    /// Gets the measure mode of the target
    /// </summary>
    public override MEASUREMODE MeasureMode
    {
        get { return (Refraction == NLConstants.NL_MISSING_DOUBLE ? MEASUREMODE.KNOWN_POSITION : MEASUREMODE.PRISM_KPOS_APX); }
    }

    public double SigmaHorizontal
    {
        get { return m_dSigmaHorizontal; }
        private set { m_dSigmaHorizontal = value; }
    }

    public double SigmaVertical
    {
        get { return m_dSigmaVertical; }
        private set { m_dSigmaVertical = value; }
    }

    public bool IsConfirmed
    {
        get { return m_bIsConfirmed; }
        private set { m_bIsConfirmed = value; }
    }

    public double DistanceCorrection
    {
        get { return m_dDistanceCorrection; }
        private set { m_dDistanceCorrection = value; }
    }

    /// <summary>
    /// Gets/ Sets the Target Height of the current point
    /// </summary>
    public override double TargetHeight
    {
        get { return m_dTargetHeight; }
        set { m_dTargetHeight = value; }
    }

    public double Refraction
    {
        get { return m_dRefraction; }
        private set { m_dRefraction = value; }
    }
    #endregion
}
#endregion
