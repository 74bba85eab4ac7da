using System;

using Brimeto.SCS900.Driver.Instrument.Workflows;
using Brimeto.SCS900.Framework.Position;

namespace Brimeto.SCS900.Driver.Instrument
{
    /// <summary>
    /// Structure to store per input shot prism info
    /// </summary>
    public class ShotPrismInfo
    {
        /// <summary>
        /// Prism type
        /// </summary>
        public PrismTypes ePrismType;
        /// <summary>
        /// Custom prism name if a custom prism (ePrismType set to CUSTOM)
        /// </summary>
        public String		sCustomPrismName;
		/// <summary>
		/// Prism constant in US survey feet
		/// </summary>
		public double		dPrismConstant;
        /// <summary>
        /// Offset from prism centre to base  (US survey feet)
        /// </summary>
        public double dPrismOffset;
        /// <summary>
        /// Prism target height  (US survey feet)
        /// </summary>
        public double dTargetHeight;
        /// <summary>
        /// Shot target info
        /// </summary>
        private TargetInfo m_targetInfo;
        /// <summary>
        /// Datastructure default constructor
        /// </summary>
        public ShotPrismInfo()
        {
        }

        /// <summary>
        /// Copy constructor
        /// </summary>
        /// <param name="prismInfo">Prism Info structure to be copied</param>
        public ShotPrismInfo(ShotPrismInfo prismInfo)
        {
            // m_targetInfo is not copied, so the new instance's TargetInfo stays at its default
            // until SetTargetInfo is called. A null argument fails on the first dereference.
            // Distances are copied as they stand, still in US survey feet.
            this.ePrismType = prismInfo.ePrismType;
            this.sCustomPrismName = prismInfo.sCustomPrismName;
            this.dPrismConstant = prismInfo.dPrismConstant;
            this.dPrismOffset = prismInfo.dPrismOffset;
            this.dTargetHeight = prismInfo.dTargetHeight;
        }

        /// <summary>
        /// Sets the TargetInfo property of this ShotPrismInfo instance
        /// </summary>
        public void SetTargetInfo(TargetInfo targetInfo)
        {
            // This is the only place m_targetInfo changes. The TargetInfo property is read-only,
            // so callers must go through this method.
            m_targetInfo = targetInfo;
        }

        /// <summary>
        /// Returns the TargetInfo property of this ShotPrismInfo instance
        /// </summary>
        public TargetInfo TargetInfo
        {
            get
            {
                // Returns what SetTargetInfo last stored, or the field's default if it was never
                // called.
                return m_targetInfo;
            }
        }
    }
}
