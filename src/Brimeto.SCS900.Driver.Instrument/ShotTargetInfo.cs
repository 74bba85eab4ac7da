/*
 * Describes a target that is measured by a shot, so MeasureMode is always MEASURED. The target
 * height is not kept in a field of its own but read from and written to the prism info passed at
 * construction. A null prism info reads as the missing-value marker, and writing a height then
 * creates one.
 */
using Brimeto.SCS900.Driver.Instrument;
using Brimeto.SCS900.Driver.Instrument.Workflows;
using Brimeto.SCS900.Framework.Position;
using Brimeto.Notelib;

#region ShotTargetInfo
internal class ShotTargetInfo : TargetInfo
{
    private ShotPrismInfo m_prismInfo;

    #region CONSTRUCTOR

    public ShotTargetInfo(bool bIsAngleOnly, bool bShouldUseAutolock, InstrumentsInterface.PrismModes prismMode,
            int iTargetId, ShotPrismInfo prismConst)
        : base(bIsAngleOnly, bShouldUseAutolock, prismMode, iTargetId)
    {
        m_prismInfo = prismConst;
    }

    #endregion

    #region Public Properties
    public override MEASUREMODE MeasureMode
    {
        get { return MEASUREMODE.MEASURED; }
    }

    public ShotPrismInfo ShotPrismInfo
    {
        get { return m_prismInfo; }
    }

    public override double TargetHeight
    {
        get
        {
            // With no prism info, NL_MISSING_DOUBLE is returned instead of throwing, so callers
            // must test for that marker.
            if (m_prismInfo == null)
            {
                return NLConstants.NL_MISSING_DOUBLE;
            }
            return m_prismInfo.dTargetHeight;
        }
        set
        {
            // A new ShotPrismInfo is created on the first write when none was given, so after a
            // write ShotPrismInfo is no longer null.
            if (m_prismInfo == null)
            {
                m_prismInfo = new ShotPrismInfo();
            }
            m_prismInfo.dTargetHeight = value;
        }
    }
    #endregion
}
#endregion
