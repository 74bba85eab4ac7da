/*
 * A slope setup point that can also carry a TsSetupPoint detail record. The constructor only
 * passes its values to the base.
 */
using Brimeto.SCS900.Framework;
using Brimeto.SCS900.Framework.Data;
using Brimeto.SCS900.Framework.Position;
using Brimeto.Notelib;
using Brimeto.SCS900.Resources;
using Brimeto.SCS900.Driver.Instrument;
using Brimeto.SCS900.Driver.Instrument.Workflows;
using Brimeto.SCS900.Framework.Workflow;

#region DetailedKnownPoint
internal class DetailedKnownPoint : SlopeSetupPoint
{
    /// <summary>
    /// Stays null until KnownDetail is assigned, because the constructor never sets it.
    /// </summary>
    private TsSetupPoint m_knownDetail;

    #region Properties
    public TsSetupPoint KnownDetail
    {
        get { return m_knownDetail; }
        set { m_knownDetail = value; }
    }
    #endregion

    #region Constructors
    public DetailedKnownPoint(string pointName, string pointCode, double slopeDistance, ShotDirection direction, NLLocation location)
        : base(pointName, pointCode, slopeDistance, direction, location)
    {
    }
    #endregion
}
#endregion
