/*
 * Plain public-field containers for error values of single points and of totals; they hold no
 * logic, so units and meaning come from the code that fills them.
 */
namespace Brimeto.SCS900.Driver.Instrument
{
    public class PointErrors
    {
        public double dHError;
        public bool bUseH;
        public double dVError;
        public bool bUseV;
        public double dDeltaN;
        public double dDeltaE;
        public double dDeltaEl;
    }

    public class TotalErrors
    {
        public double dHA;
        public double dHD;
        public double dDeltaN;
        public double dDeltaE;
        public double dDeltaEl;
    }
}
