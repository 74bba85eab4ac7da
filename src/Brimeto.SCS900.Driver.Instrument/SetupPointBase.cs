/*
 * Abstract base for a total-station setup point: it stores the name, code, location and height
 * that ITSSetupPoint exposes, and subclasses supply only PointType. The constructor sets name,
 * code and location but not Height, which stays 0 until a subclass or caller assigns it.
 */
using Brimeto.Notelib;

abstract class SetupPointBase : Brimeto.SCS900.Framework.Position.ITSSetupPoint
{
    private string _pointName;
    private string _pointCode;
    private NLLocation _location;
    private double _height;

    public SetupPointBase( string pointName, string pointCode, NLLocation location )
    {
        this.PointName = pointName;
        this.PointCode = pointCode;
        this.Location = location;            
    }

    public string PointName
    {
        get { return _pointName; }
        set { _pointName = value; }
    }

    public string PointCode
    {
        get { return _pointCode; }
        set { _pointCode = value; }
    }

    public Brimeto.Notelib.NLLocation Location
    {
        get { return _location; }
        set { _location = value; }
    }

    public abstract Brimeto.SCS900.Framework.Position.TSSetupPointType PointType { get; }

    public double Height
    {
        get { return _height; }
        set { _height = value; }
    }
}
