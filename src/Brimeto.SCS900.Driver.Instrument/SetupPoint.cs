/*
 * Represents a point used in a station setup, marked as backsight or foresight by a flag given at
 * construction. One constructor takes a location and leaves the shot data empty. The other takes
 * shot data and passes the invalid-location marker to the base, so the position comes only through
 * ShotData. The point type and shot data are fixed once built, while Target can be assigned later.
 * DetailedSetupPoint adds an assignable Details record and otherwise forwards to these two
 * constructors.
 */
using Brimeto.SCS900.Framework;
using Brimeto.SCS900.Framework.Data;
using Brimeto.SCS900.Framework.Position;
using Brimeto.Notelib;
using Brimeto.SCS900.Resources;
using Brimeto.SCS900.Driver.Instrument;
using Brimeto.SCS900.Driver.Instrument.Workflows;
using Brimeto.SCS900.Framework.Workflow;

#region SetupPoint
internal class SetupPoint : SetupPointBase
{
    #region Data Members        
    private TSSetupPointType m_eSetupType;
    /// <summary>
    /// Readonly, so each constructor sets it exactly once: either null or the shot data passed in.
    /// </summary>
    private readonly TSShotData m_tsShotData;
    private TargetInfo m_targetInfo;
    #endregion

    #region Constructors
    public SetupPoint(bool bIsBS, string strName, string strDesc, NLLocation loc) :
        base(strName, strDesc, loc)
    {
        // true gives BACKSIGHT and false gives FORESIGHT. No other type can be set here.
        m_eSetupType = bIsBS ? TSSetupPointType.BACKSIGHT : TSSetupPointType.FORESIGHT;
        m_tsShotData = null;
    }

    /// <summary>
    /// The base receives NLLocation.GetInvalidLoc() rather than a real location, so the point's
    /// position must come from the shot data.
    /// </summary>
    public SetupPoint(bool bIsBS, string strName, string strDesc, TSShotData shotData) :
        base(strName, strDesc, NLLocation.GetInvalidLoc())
    {
        m_eSetupType = bIsBS ? TSSetupPointType.BACKSIGHT : TSSetupPointType.FORESIGHT;
        m_tsShotData = shotData;
    }
    #endregion

    #region Public Properties
    /// <summary>
    /// Get the type of the setup point
    /// </summary>
    public override TSSetupPointType PointType
    {
        get { return m_eSetupType; }
    }

    /// <summary>
    /// Null until a caller assigns it, since neither constructor sets it.
    /// </summary>
    public TargetInfo Target
    {
        get { return m_targetInfo; }
        set { m_targetInfo = value; }
    }

    public TSShotData ShotData
    {
        get { return m_tsShotData; }
    }
    #endregion
}
#endregion
#region DetailedSetupPoint
internal class DetailedSetupPoint : SetupPoint
{
    /// <summary>
    /// Null until Details is set, because neither constructor assigns it.
    /// </summary>
    private TsSetupPoint m_details;

    public TsSetupPoint Details
    {
        get { return m_details; }
        set { m_details = value; }
    }

    public DetailedSetupPoint(bool bIsBS, string name, string description, NLLocation loc)
        : base(bIsBS, name, description, loc)
    {
    }

    public DetailedSetupPoint(bool bIsBS, string name, string description, TSShotData data)
        : base(bIsBS, name, description, data)
    {
    }
}
#endregion
