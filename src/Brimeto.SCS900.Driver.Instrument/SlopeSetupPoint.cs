/*
 * Known setup point whose height comes from a measured distance and a shot mode. The constructor
 * and SetSlope both store the distance and mode, then copy VerticalHeight into the inherited
 * Height.
 */
using Brimeto.Notelib;

class SlopeSetupPoint : SetupPointBase
{
    private double _slopeDistance;
    private ShotDirection _slopeMode;

    /// <summary>
    /// In Slope mode the distance is passed through NLHelper.ConvertSlopeToVerticalHeight; in any
    /// other mode it is returned unchanged as the height.
    /// </summary>
    public double VerticalHeight
    {
        get
        {
            if (this.SlopeMode == ShotDirection.Slope)
                return Brimeto.Notelib.NLHelper.ConvertSlopeToVerticalHeight(this.SlopeDistance);

            return this.SlopeDistance;
        }
    }

    public double SlopeDistance
    {
        get { return this._slopeDistance; }
        private set { this._slopeDistance = value; }
    }

    public ShotDirection SlopeMode
    {
        get { return this._slopeMode; }
        private set { this._slopeMode = value; }
    }

    public void SetSlope(double slopeDistance, ShotDirection slopeMode)
    {
        this.SlopeDistance = slopeDistance;
        this.SlopeMode = slopeMode;

        // Height is a stored copy, so it follows a new distance only when the distance is set here
        // or in the constructor.
        this.Height = this.VerticalHeight;
    }

    public override Brimeto.SCS900.Framework.Position.TSSetupPointType PointType
    {
        get { return Brimeto.SCS900.Framework.Position.TSSetupPointType.Known; }
    }

    public SlopeSetupPoint(string pointName, string pointCode, double slopeDistance, ShotDirection slopeMode, NLLocation location) : base(pointName, pointCode, location)
    {
        this.SlopeDistance = slopeDistance;
        this.SlopeMode = slopeMode;

        this.Height = this.VerticalHeight;
    }
}
