/*
 * Holds an instrument location that is given directly rather than solved from shots, and fills in
 * only its elevation from the shots when needed. SetInstrumentLoc must come before
 * ComputeResection, which reads the horizontal-only flag it sets.
 */
namespace Brimeto.SCS900.Driver.Instrument
{
    using Brimeto.Notelib;

    public class BackSightHelper : TsSetupHelper
    {
        /// <summary>
        /// True when SetInstrumentLoc gets a valid location whose vertical part is invalid, so
        /// ComputeResection will derive the elevation.
        /// </summary>
        private bool m_HorizOnlyMethod;
        private NLLocation m_InstrumentLoc;

        protected NLLocation InstrumentLoc
        {
            get
            {
                return this.m_InstrumentLoc;
            }
            set
            {
                this.m_InstrumentLoc = value;
            }
        }

        public BackSightHelper()
        {
            base.IsResection = false;
            // Stays invalid until SetInstrumentLoc supplies a location.
            this.InstrumentLoc = NLLocation.GetInvalidLoc();
        }

        public override NLLocation GetInstrumentLoc()
        {
            return this.InstrumentLoc;
        }

        public override void SetInstrumentLoc(NLLocation loc)
        {
            this.InstrumentLoc = loc;
            this.m_HorizOnlyMethod = loc.IsValid() && !loc.IsVerticalValid();
        }

        public override bool CanComputeResection()
        {
            // Counts shots that are marked for use and have a valid target location; a single such
            // shot is enough.
            uint usableShotCount = 0;
            foreach (ResectionShot shot in base.Shots)
            {
                if (shot.UseInCalc && shot.TargetLoc.IsValid())
                {
                    usableShotCount++;
                }
            }
            return (usableShotCount != 0);
        }

        public override bool ComputeResection()
        {
            // A 3D location that was not flagged horizontal-only is kept as given.
            if (!this.m_HorizOnlyMethod && this.InstrumentLoc.Is3d())
            {
                return true;
            }
            if (this.InstrumentLoc.Is1d())
            {
                return false;
            }
            double elevation = this.ComputeElevations();
            // Keeps x and y and replaces only the elevation with the computed value.
            this.InstrumentLoc = new NLLocation(this.InstrumentLoc.x, this.InstrumentLoc.y, elevation);
            return true;
        }

        public override bool RecomputeShotAndResection()
        {
            // Reports success without recomputing anything.
            return true;
        }
    }
}
