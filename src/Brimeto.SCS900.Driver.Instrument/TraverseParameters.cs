internal class TraverseParameters
{
    private Brimeto.SCS900.Driver.Instrument.Workflows.FaceOrder faceOrder;
    private ReadingKind faceLayout;
    private int count;
    private double left;
    private double top;
    private double spacing;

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

    public double Left
    {
        get
        {
            return this.left;
        }
        set
        {
            this.left = value;
        }
    }

    public double Top
    {
        get
        {
            return this.top;
        }
        set
        {
            this.top = value;
        }
    }

    public double Spacing
    {
        get
        {
            return this.spacing;
        }
        set
        {
            this.spacing = value;
        }
    }

    public TraverseParameters(Brimeto.SCS900.Driver.Instrument.Workflows.FaceOrder iFaceOrder, ReadingKind iFaceLayout, int iCount, double iLeft, double iTop, double iSpacing)
    {
        this.FaceOrder = iFaceOrder;
        this.FaceLayout = iFaceLayout;
        this.Count = iCount;
        this.Left = iLeft;
        this.Top = iTop;
        this.Spacing = iSpacing;
    }
}
