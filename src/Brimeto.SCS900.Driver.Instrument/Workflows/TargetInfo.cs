using Brimeto.SCS900.Framework.Position;
using Brimeto.SCS900.Resources;
using Brimeto.SCS900.Resources.Strings;

namespace Brimeto.SCS900.Driver.Instrument.Workflows
{
    #region TargetInfo
    /// <summary>
    /// Target settings fixed at construction. Subclasses supply the measure mode and the target
    /// height; the height is the only value that can change afterwards.
    /// </summary>
    public abstract class TargetInfo
    {
        private bool m_bIsAngleOnly;
        private bool m_bShouldUseAutolock;
        private InstrumentsInterface.PrismModes m_prismMode;
        private int m_iTargetId;

        /// <summary>
        /// Constructor
        /// </summary>
        public TargetInfo(bool bIsAngleOnly, bool bShouldUseAutolock, InstrumentsInterface.PrismModes prismMode, int targetId)
        {
            // Values are stored as given; targetId and the mode combination are not checked.
            m_bIsAngleOnly = bIsAngleOnly;
            m_bShouldUseAutolock = bShouldUseAutolock;
            m_prismMode = prismMode;
            m_iTargetId = targetId;
        }

        #region Public Properties
        /// <summary>
        /// Read only property to get the measurement type of the target is angle only or Angle+Distance
        /// </summary>
        public bool IsAngleOnly
        {
            get { return m_bIsAngleOnly; }
        }

        /// <summary>
        /// Read only property to get used for finding target is autolock or not
        /// </summary>
        public bool ShouldUseAutolock
        {
            get { return m_bShouldUseAutolock; }
        }

        /// <summary>
        /// Read only property to get the prism mode of the target
        /// </summary>
        public InstrumentsInterface.PrismModes PrismMode
        {
            get { return m_prismMode; }
        }

        /// <summary>
        /// Read only property to get the Target identifier
        /// </summary>
        public int TargetId
        {
            get { return m_iTargetId; }
        }

        /// <summary>
        /// Read only property to get the measure mode of the target
        /// </summary>
        public abstract MEASUREMODE MeasureMode
        {
            get;
        }

        /// <summary>
        /// Property to get or set the TargetHeight
        /// </summary>
        public abstract double TargetHeight{get;set;}
        #endregion

    }
    #endregion
}
