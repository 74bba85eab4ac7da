/// <summary>
/// Bundles the settings of a traverse: the face order and face layout, a count, and three
/// tolerances for horizontal, slope and angle values. The constructor sets all six through the
/// public setters, and every property stays writable afterwards, so a holder can change any one of
/// them. No value is checked, so a negative count or tolerance is stored as given.
/// </summary>
internal class TraverseParameters
{
    private Brimeto.SCS900.Driver.Instrument.Workflows.FaceOrder faceOrder;
    private ReadingKind faceLayout;
    private int count;
    /// <summary>
    /// The three tolerances are plain doubles, and this class fixes no unit for them.
    /// </summary>
    private double horizontalTolerance;
    private double slopeTolerance;
    private double angleTolerance;

    public Brimeto.SCS900.Driver.Instrument.Workflows.FaceOrder FaceOrder
    {
        get
        {
            return this.faceOrder;
        }
        set
        {
            this.faceOrder = value;
        }
    }

    public ReadingKind FaceLayout
    {
        get
        {
            return this.faceLayout;
        }
        set
        {
            this.faceLayout = value;
        }
    }

    public int Count
    {
        get
        {
            return this.count;
        }
        set
        {
            this.count = value;
        }
    }

    public double HorizontalTolerance
    {
        get
        {
            return this.horizontalTolerance;
        }
        set
        {
            this.horizontalTolerance = value;
        }
    }

    public double SlopeTolerance
    {
        get
        {
            return this.slopeTolerance;
        }
        set
        {
            this.slopeTolerance = value;
        }
    }

    public double AngleTolerance
    {
        get
        {
            return this.angleTolerance;
        }
        set
        {
            this.angleTolerance = value;
        }
    }

    public TraverseParameters(Brimeto.SCS900.Driver.Instrument.Workflows.FaceOrder iFaceOrder, ReadingKind iFaceLayout, int iCount, double iHorizontalTolerance, double iSlopeTolerance, double iAngleTolerance)
    {
        // Each setter only stores its value, so the order of these assignments does not matter.
        this.FaceOrder = iFaceOrder;
        this.FaceLayout = iFaceLayout;
        this.Count = iCount;
        this.HorizontalTolerance = iHorizontalTolerance;
        this.SlopeTolerance = iSlopeTolerance;
        this.AngleTolerance = iAngleTolerance;
    }
}
