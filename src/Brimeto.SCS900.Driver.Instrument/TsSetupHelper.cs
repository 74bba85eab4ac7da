/*
 * Keeps an ordered list of total-station shots to known control points and works out residuals for
 * them against an instrument location that a derived class supplies through GetInstrumentLoc.
 * Shots enter through AddShot, which keeps the list sorted by ascending grid-adjusted horizontal
 * angle and, for the first shot or when no angle offset is set, tries to make the new shot the
 * reference point. ReComputeHAHDVDErrors fills computed angles and distances to targets, chooses a
 * reference point, then derives RMS and maximum horizontal, vertical and angle errors.
 * ReComputeDxDyDzErrors projects each shot from the instrument into a measured location and
 * derives coordinate residuals from it. RESIDUAL_RESET_VALUE marks any angle, distance, residual
 * or statistic that has no value, and each calculation checks for it before using a number. The
 * per-shot UseInCalc, UseHD and UseVD flags decide which shots and which components count.
 */
using System.Collections.Generic;
using System;

namespace Brimeto.SCS900.Driver.Instrument
{
    /// <summary>
    /// Abstract base: derived classes supply the resection computation and the instrument location
    /// that all residual calculations here are measured from.
    /// </summary>
    public abstract class TsSetupHelper
    {
        /// <summary>
        /// Sentinel compared by exact equality throughout; any field or result holding it counts as
        /// "no value" and is skipped by the statistics.
        /// </summary>
        private const double RESIDUAL_RESET_VALUE = -9.99e+27;

        public abstract bool ComputeResection();
        public abstract bool CanComputeResection();
        /// <summary>
        /// Every Compute* and residual method calls this and gives up with false when the returned
        /// location is not valid.
        /// </summary>
        public abstract Brimeto.Notelib.NLLocation GetInstrumentLoc();
        public abstract void SetInstrumentLoc(Brimeto.Notelib.NLLocation loc);
        public abstract bool RecomputeShotAndResection();

        #region Members
        /// <summary>
        /// Starts as an invalid location, set in the constructor.
        /// </summary>
        private Brimeto.Notelib.NLLocation m_ResectionLocation;
        private bool m_bIsResection;
        #endregion

        #region Properties
        public Brimeto.Notelib.NLLocation ResectionLocation
        {
            get { return m_ResectionLocation; }
            set { m_ResectionLocation = value; }
        }
        public bool IsResection
        {
            get
            {
                return m_bIsResection;
            }
            set
            {
                m_bIsResection = value;
            }
        }
        #endregion

        #region Public methods
        /// <summary>
        /// Assigns the internal list itself to the caller's variable, so adding to or removing from
        /// it changes this helper's shots.
        /// </summary>
        public void GetAllShots(ref List<ResectionShot> resectionShots)
        {
            resectionShots = Shots;
        }
        public double GetHAOffset()
        {
            return m_dHAOffset;
        }
        public string GetRefPtName()
        {
            return m_sRefPtName;
        }
        public void SetInstHeight(double dH)
        {
            m_dHI = dH;
        }
        public bool IsRefPt(string sName)
        {
            return sName == m_sRefPtName;
        }
        /// <summary>
        /// Always returns true; any field not yet recomputed comes back as the sentinel. North/east
        /// map to the y/x mean errors.
        /// </summary>
        public bool GetTotalErrors(out TotalErrors errors)
        {
            errors = new TotalErrors();
            errors.dHD = m_dMeanHDError;
            errors.dDeltaN = m_dMeanDyError;
            errors.dDeltaEl = m_dMeanDzError;
            errors.dDeltaE = m_dMeanDxError;
            errors.dHA = m_dMeanHAOffsetError;
            return true;
        }
        /// <summary>
        /// Only the first shot with a matching name is reported; returns false when no shot has
        /// that name. The vertical error depends on VDToTarget from ComputeHDs.
        /// </summary>
        public bool GetPointErrors(string pointName, out List<PointErrors> ptErrors)
        {
            ptErrors = new List<PointErrors>();
            foreach (ResectionShot shot in Shots)
            {
                if (shot.ControlPointName != pointName)
                    continue;

                PointErrors errors = new PointErrors();
                errors.bUseH = shot.UseHD;
                errors.bUseV = shot.UseVD;
                errors.dHError = shot.HDDelta;
                errors.dVError = GetVertDiff(shot);
                ptErrors.Add(errors);
                return true;
            }
            return false;
        }
        #endregion

        /// <summary>
        /// All twelve statistics start as the sentinel and stay so until the matching ReCompute
        /// method runs.
        /// </summary>
        protected double m_dMeanHDError = RESIDUAL_RESET_VALUE;
        protected double m_dMeanVDError = RESIDUAL_RESET_VALUE;
        protected double m_dMeanHAOffsetError = RESIDUAL_RESET_VALUE;
        protected double m_dMeanDxError = RESIDUAL_RESET_VALUE;
        protected double m_dMeanDyError = RESIDUAL_RESET_VALUE;
        protected double m_dMeanDzError = RESIDUAL_RESET_VALUE;
        protected double m_dMaxHDError = RESIDUAL_RESET_VALUE;
        protected double m_dMaxVDError = RESIDUAL_RESET_VALUE;
        protected double m_dMaxHAOffsetError = RESIDUAL_RESET_VALUE;
        protected double m_dMaxDxError = RESIDUAL_RESET_VALUE;
        protected double m_dMaxDyError = RESIDUAL_RESET_VALUE;
        protected double m_dMaxDzError = RESIDUAL_RESET_VALUE;

        /// <summary>
        /// Fields without an initializer keep the C# defaults: m_iLastShotIndex 0, m_dHAOffset 0.0,
        /// m_sRefPtName null.
        /// </summary>
        public TsSetupHelper()
        {
            ResectionLocation = Notelib.NLLocation.GetInvalidLoc();
            Shots = new System.Collections.Generic.List<ResectionShot>();
        }
        /// <summary>
        /// Error is the computed azimuth to the target (HADelta, filled by ComputeHAs) minus the
        /// measured grid-adjusted angle, after NormalizeAngles puts both in a comparable range. If
        /// normalizing leaves them as they are, HADelta 1.00 and HA 0.90 give 0.10. Returns the
        /// sentinel for a null shot or when either angle is unset.
        /// </summary>
        public double ComputeShotAngleError(ResectionShot shot)
        {
            double dMeasureHA;

            if (shot == null)
                return RESIDUAL_RESET_VALUE;

            double dCalcHA = shot.HADelta;
            dMeasureHA = shot.HA;

            if (dCalcHA == RESIDUAL_RESET_VALUE || dMeasureHA == RESIDUAL_RESET_VALUE)
                return RESIDUAL_RESET_VALUE;

            Brimeto.Notelib.NLMath.NormalizeAngles(ref dCalcHA, ref dMeasureHA);

            return (dCalcHA - dMeasureHA);
        }

        /// <summary>
        /// Convenience overload: empty repeated-shot list, default prism info and no target offset.
        /// </summary>
        public void AddShot(string pointName,
                                            string pointCode,
                                            Brimeto.Notelib.NLLocation targetLoc,
                                            Brimeto.SCS900.Framework.Position.TSShotData shotData,
                                            double dHR)
        {
            ShotPrismInfo prismInfo = new ShotPrismInfo();
            List<Brimeto.SCS900.Framework.Position.TsRepShotData> shotList = new List<Brimeto.SCS900.Framework.Position.TsRepShotData>();

            AddShot(pointName,
                        pointCode,
                        targetLoc,
                        shotData,
                        dHR,
                        shotList,
                        prismInfo,
                        RESIDUAL_RESET_VALUE);
        }

        /// <summary>
        /// Same as the main overload but keeps the caller's repeated-shot list; prism info is
        /// default and the target offset is the sentinel.
        /// </summary>
        public void AddShot(string pointName,
                                            string pointCode,
                                            Brimeto.Notelib.NLLocation targetLoc,
                                            Brimeto.SCS900.Framework.Position.TSShotData shotData,
                                            double dHR,
                                            System.Collections.Generic.List<Brimeto.SCS900.Framework.Position.TsRepShotData> shotList)
        {
            ShotPrismInfo prismInfo = new ShotPrismInfo();
            AddShot(pointName,
                         pointCode,
                         targetLoc,
                         shotData,
                         dHR,
                         shotList,
                         prismInfo,
                         RESIDUAL_RESET_VALUE);
        }

        public void AddShot(string pointName,
                                         string pointCode,
                                         Brimeto.Notelib.NLLocation targetLoc,
                                         Brimeto.SCS900.Framework.Position.TSShotData shotData,
                                         double dHR,
                                         System.Collections.Generic.List<Brimeto.SCS900.Framework.Position.TsRepShotData> shotList,
                                         ShotPrismInfo prismInfo,
                                         double drOffset)
        {
            // New shots are always typed Backsight and start fully enabled for the calculations.
            ResectionShot newShot = new ResectionShot(ResectionShotType.Backsight);

            newShot.UseInCalc = true;
            newShot.UseHD = true;
            newShot.UseVD = true;
            newShot.AngleOnly = shotData.m_bAngleOnly;
            // A shot counts as having a distance only when the raw slope distance is set;
            // ComputeElevations uses this to choose between the measured VD and a zenith-derived
            // one.
            newShot.HasDistance = (shotData.m_dSlopeDistance != RESIDUAL_RESET_VALUE);
            newShot.PositionRawData = new Brimeto.SCS900.Framework.Position.TsDeviceData(shotData);
            // Measured HA is π/2 minus the angle-right reading, then grid-adjusted; a reading of 0
            // gives π/2 before the adjustment. HAReading keeps the raw reading.
            newShot.HA = Brimeto.SCS900.Framework.Converter.Formatters.Instance.AdjustForGridDirection(Math.PI / 2.0 - shotData.m_dAngleRight);
            newShot.HAReading = shotData.m_dAngleRight;
            newShot.HD = shotData.m_dHorizontalDistance;
            newShot.VD = shotData.m_dVerticalDistance;
            newShot.m_shotDataList = shotList;
            newShot.HR = dHR;
            newShot.TargetLoc = targetLoc;
            newShot.PrismInfo = prismInfo;
            newShot.ControlPointName = pointName;
            newShot.ControlPointCode = pointCode;
            newShot.DRTargetOffset = drOffset;

            // A height-only target has no usable direction, so all three angle values are cleared
            // and it drops out of every angle error.
            if (targetLoc != null)
            {
                if (targetLoc.Is1d())
                {
                    newShot.HA = RESIDUAL_RESET_VALUE;
                    newShot.HAReading = RESIDUAL_RESET_VALUE;
                    newShot.HADelta = RESIDUAL_RESET_VALUE;
                }
            }

            // A new shot to a point replaces an earlier shot to the same point.
            RemoveDuplicates(pointName);

            // The first shot, or any shot added while no offset is set, becomes the reference; if
            // its angle error comes back as the sentinel, SetAngleOffset clears both name and
            // offset instead.
            if (Shots.Count == 0 || m_dHAOffset == RESIDUAL_RESET_VALUE)
            {
                SetAngleOffset(ComputeShotAngleError(newShot), newShot.ControlPointName);
            }
            // Fast path: a shot whose HA is greater than the current last one is appended, keeping
            // the list in ascending HA order.
            if (Shots.Count == 0 || Shots[Shots.Count - 1].HA < newShot.HA)
            {
                Shots.Add(newShot);
                return;
            }

            // Walks back from the end to the first earlier shot with smaller HA and inserts after
            // it. Example: HAs [0.2, 0.5, 0.9] and new 0.4: 0.5 ≥ 0.4 moves back, 0.2 < 0.4
            // inserts at 1, giving [0.2, 0.4, 0.5, 0.9]. An equal HA goes before the existing
            // equal ones; a 1D shot with sentinel HA ends at the front.
            bool newShotInserted = false;
            int index = Shots.Count - 1;
            while (index > 0)
            {
                if (Shots[index-1].HA >= newShot.HA)
                {
                    index--;
                    continue;
                }
                Shots.Insert(index, newShot);
                newShotInserted = true;
                break;
            }
            // Reached when every earlier HA is ≥ the new one, so the new shot has the smallest HA.
            if (!newShotInserted)
                Shots.Insert(0, newShot);
        }
        /// <summary>
        /// A lone shot matching ignoring case clears the list; otherwise the loop compares exactly
        /// and removes only the last matching shot, scanning from the end.
        /// </summary>
        public void RemoveDuplicates(string shotName)
        {
            if (Shots.Count == 1 && Shots[0].ControlPointName.Equals(shotName, StringComparison.OrdinalIgnoreCase))
                Shots.Clear();

            for (int index = Shots.Count - 1; index >= 0; --index)
            {
                if (Shots[index].ControlPointName == shotName)
                {
                    Shots.RemoveAt(index);
                    return;
                }
            }
        }
        /// <summary>
        /// HD and VD statistics go back to the sentinel, but the HA mean and max go to 0.0: the
        /// max-HA pass compares absolute values, and starting from zero lets the first real
        /// difference replace it. The HA mean stays 0.0 when too few shots qualify.
        /// </summary>
        public void InvalidateHAHDVDRmsValues()
        {
            m_dMaxHDError = RESIDUAL_RESET_VALUE;
            m_dMaxVDError = RESIDUAL_RESET_VALUE;
            m_dMeanHAOffsetError = 0.0;
            m_dMeanVDError = RESIDUAL_RESET_VALUE;
            m_dMaxHAOffsetError = 0.0;
            m_dMeanHDError = RESIDUAL_RESET_VALUE;
        }
        /// <summary>
        /// Resets all six coordinate statistics, mean and max.
        /// </summary>
        public void InvalidateDxDyDzRmsValues()
        {
            m_dMeanDxError = RESIDUAL_RESET_VALUE;
            m_dMaxDyError = RESIDUAL_RESET_VALUE;
            m_dMeanDzError = RESIDUAL_RESET_VALUE;
            m_dMeanDyError = RESIDUAL_RESET_VALUE;
            m_dMaxDzError = RESIDUAL_RESET_VALUE;
            m_dMaxDxError = RESIDUAL_RESET_VALUE;
        }
        /// <summary>
        /// Each shot's repeated-shot list is cleared before the shot list itself, while the shots
        /// can still be reached; then all statistics, the reference name and the offset are
        /// cleared.
        /// </summary>
        public void ResetAll()
        {
            for (int index = 0; index < Shots.Count; ++index)
            {
                if (Shots[index].m_shotDataList != null)
                    Shots[index].m_shotDataList.Clear();
            }
            Shots.Clear();
            InvalidateHAHDVDRmsValues();
            InvalidateDxDyDzRmsValues();
            m_sRefPtName = "";
            m_dHAOffset = RESIDUAL_RESET_VALUE;
        }
        /// <summary>
        /// m_iLastShotIndex of -1 means there is nothing to undo; resetting it after removal makes
        /// a second call do nothing.
        /// </summary>
        public void RemoveLastShot()
        {
            if (Shots.Count == 0 || m_iLastShotIndex == -1)
                return;
            Shots.RemoveAt(m_iLastShotIndex);
            m_iLastShotIndex = -1;
        }
        /// <summary>
        /// When there is no last shot the ref arguments keep their incoming values and an invalid
        /// location comes back.
        /// </summary>
        public Brimeto.Notelib.NLLocation GetLastTargetLocation(ref double dLastTargetHAReading, ref string sPtName)
        {
            if (m_iLastShotIndex < 0)
                return Brimeto.Notelib.NLLocation.GetInvalidLoc();
            dLastTargetHAReading = Shots[m_iLastShotIndex].HAReading;
            sPtName = Shots[m_iLastShotIndex].ControlPointName;
            return Shots[m_iLastShotIndex].TargetLoc;
        }
        /// <summary>
        /// Finds the shot for the reference point with an exact, case-sensitive match; outputs stay
        /// unchanged when none matches.
        /// </summary>
        public Brimeto.Notelib.NLLocation GetRefTargetLocation(ref double dRefTargetHAReading, ref string sPtName)
        {
            for (int index = 0; index < Shots.Count; ++index)
            {
                if (Shots[index].ControlPointName.Equals(m_sRefPtName))
                {
                    dRefTargetHAReading = Shots[index].HAReading;
                    sPtName = m_sRefPtName;
                    return Shots[index].TargetLoc;
                }
            }
            return Brimeto.Notelib.NLLocation.GetInvalidLoc();
        }
        /// <summary>
        /// Returns null when no shot matches the current reference name.
        /// </summary>
        public ResectionShot GetRefShot()
        {
            for (int index = 0; index < Shots.Count; ++index)
            {
                if (Shots[index].ControlPointName.Equals(m_sRefPtName))
                    return Shots[index];
            }
            return null;
        }
        /// <summary>
        /// Re-enables every shot and both distance components, undoing any UseShot exclusions.
        /// </summary>
        public void UseAllShot()
        {
            for (int index = 0; index < Shots.Count; ++index)
            {
                Shots[index].UseInCalc = true;
                Shots[index].UseHD = true;
                Shots[index].UseVD = true;
            }
        }
        /// <summary>
        /// Refuses while m_iLastShotIndex is -1, even if the named point exists. Only the first
        /// exact match is changed; returns false when none matches.
        /// </summary>
        public bool UseShot(string ptName, bool bPt, bool bHD, bool bVD)
        {
            if (Shots.Count == 0 || m_iLastShotIndex == -1)
                return false;

            for (int index = 0; index < Shots.Count; ++index)
            {
                if (Shots[index].ControlPointName.Equals(ptName))
                {
                    Shots[index].UseInCalc = bPt;
                    Shots[index].UseHD = bHD;
                    Shots[index].UseVD = bVD;
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// Index-based queries treat an out-of-range index as an unused shot rather than throwing.
        /// </summary>
        public bool IsShotUsed(int index)
        {
            if (index < 0 || index >= Shots.Count)
                return false;
            return Shots[index].UseInCalc;
        }
        public bool IsShotHDUsed(int index)
        {
            if (index < 0 || index >= Shots.Count)
                return false;
            return Shots[index].UseHD;
        }
        public bool IsShotVDUsed(int index)
        {
            if (index < 0 || index >= Shots.Count)
                return false;
            return Shots[index].UseVD;
        }
        /// <summary>
        /// Out-of-range index gives an empty name, which the name-based lookups below compare
        /// against.
        /// </summary>
        public string GetShotNameAt(int i)
        {
            if (i < 0 || i >= Shots.Count)
                return string.Empty;
            else
                return Shots[i].ControlPointName;
        }
        public ResectionShot GetShotAt(int i)
        {
            if (i < 0 || i >= Shots.Count)
                return null;
            else
                return Shots[i];
        }
        public int GetShotCount()
        {
            return Shots.Count;
        }
        /// <summary>
        /// Counts shots with UseInCalc set; the ReCompute entry points stop when this is zero.
        /// </summary>
        public int GetShotUsed()
        {
            int count = 0;
            for (int index = 0; index < Shots.Count; ++index)
            {
                if (Shots[index].UseInCalc)
                    ++count;
            }
            return count;
        }
        /// <summary>
        /// False means either that no shot has this name or that the shot is excluded; callers
        /// cannot tell the two apart.
        /// </summary>
        public bool IsShotUsed(string sPtName)
        {
            for (int index = 0; index < Shots.Count; ++index)
            {
                if (GetShotNameAt(index) == sPtName)
                    return Shots[index].UseInCalc;
            }
            return false;
        }
        public bool IsShotHDUsed(string sPtName)
        {
            for (int index = 0; index < Shots.Count; ++index)
            {
                if (GetShotNameAt(index) == sPtName)
                    return Shots[index].UseHD;
            }
            return false;
        }
        public bool IsShotVDUsed(string sPtName)
        {
            for (int index = 0; index < Shots.Count; ++index)
            {
                if (GetShotNameAt(index) == sPtName)
                    return Shots[index].UseVD;
            }
            return false;
        }
        /// <summary>
        /// Both out flags are false when the name is not found.
        /// </summary>
        public bool IsShotUsed(string sPtName, out bool bHD, out bool bVD)
        {
            bHD = false;
            bVD = false;
            for (int index = 0; index < Shots.Count; ++index)
            {
                if (GetShotNameAt(index) == sPtName)
                {
                    bHD = Shots[index].UseHD;
                    bVD = Shots[index].UseVD;
                    return Shots[index].UseInCalc;
                }
            }
            return false;
        }
        public bool Is1DShot(int i)
        {
            if (i < 0 || i >= Shots.Count)
                return false;
            return Shots[i].TargetLoc.Is1d();
        }
        /// <summary>
        /// 2D means a valid horizontal position without a valid height.
        /// </summary>
        public bool Is2DShot(int i)
        {
            if (i < 0 || i >= Shots.Count)
                return false;
            return Shots[i].TargetLoc.IsValid() && !Shots[i].TargetLoc.IsVerticalValid();
        }
        /// <summary>
        /// The list is cleared first, then filled with names of shots that are in use.
        /// </summary>
        public void GetControlPointNames(ref List<string> points)
        {
            points.Clear();
            for (int index = 0; index < Shots.Count; ++index)
            {
                if (Shots[index].UseInCalc)
                    points.Add(Shots[index].ControlPointName);
            }
        }
        /// <summary>
        /// Matches on horizontal position only and ignores excluded shots.
        /// </summary>
        public bool IsExistingTargetLocation(Brimeto.Notelib.NLLocation loc)
        {
            for (int index = 0; index < Shots.Count; ++index)
            {
                if (Shots[index].TargetLoc.IsEqual2d(loc) && Shots[index].UseInCalc)
                    return true;
            }
            return false;
        }
        /// <summary>
        /// Appends without clearing, unlike GetControlPointNames, so the caller's existing entries
        /// are kept.
        /// </summary>
        public void GetAllTargetLocations(List<Brimeto.Notelib.NLLocation> points)
        {
            for (int index = 0; index < Shots.Count; ++index)
            {
                if (Shots[index].UseInCalc)
                    points.Add(Shots[index].TargetLoc);
            }
        }

        #region Protected members
        /// <summary>
        /// Kept in ascending HA order by AddShot; every index-based method refers to this order.
        /// </summary>
        protected List<ResectionShot> Shots;
        /// <summary>
        /// Index of the most recent shot, -1 when none; RemoveLastShot, GetLastTargetLocation and
        /// UseShot depend on it.
        /// </summary>
        protected int m_iLastShotIndex;
        protected string m_sRefPtName;
        /// <summary>
        /// Angle error of the reference shot, set together with m_sRefPtName through
        /// SetAngleOffset.
        /// </summary>
        protected double m_dHAOffset;
        /// <summary>
        /// Instrument height; the sentinel is read as 0 in ComputeElevations but used as stored
        /// elsewhere.
        /// </summary>
        protected double m_dHI;
        #endregion

        #region Calculation methods
        /// <summary>
        /// Averages the instrument elevation implied by each used, vertically valid shot: target z
        /// − (vd + HI − HR). Example: z 105.0, vd 3.2, HI 1.5, HR 2.0 gives 105.0 − 2.7 = 102.3.
        /// Returns the sentinel when no shot qualifies.
        /// </summary>
        protected double ComputeElevations()
        {
            double dSum = 0.0;
            uint count = 0;
            double dInstHeight = m_dHI == RESIDUAL_RESET_VALUE ? 0.0 : m_dHI;

            foreach (ResectionShot shot in Shots)
            {
                if (!shot.TargetLoc.IsVerticalValid() || !shot.UseInCalc || !shot.UseVD)
                    continue;

                double vd = shot.VD;
                // Without a measured distance, vd comes from the horizontal inverse to the target
                // and the zenith angle, hd·cos z / sin z; hd 100 with zenith π/4 gives vd 100.
                // Needs a valid resection location, target and HR.
                if (!shot.HasDistance)
                {
                    if (!ResectionLocation.IsValid() || !shot.TargetLoc.IsValid() || shot.HR == RESIDUAL_RESET_VALUE)
                        continue;

                    double hd = ResectionLocation.Inverse(shot.TargetLoc);
                    if (hd == RESIDUAL_RESET_VALUE)
                        continue;

                    double zenithAngle = shot.PositionRawData.ShotData.m_dZenithAngle;
                    double zenithDiff = Math.PI / 2.0 - zenithAngle;
                    vd = hd * Math.Sin(zenithDiff) / Math.Sin(zenithAngle);
                }

                // This writes 0 into the shot itself, so later calls see HR as 0 rather than
                // unset.
                if (shot.HR == RESIDUAL_RESET_VALUE)
                    shot.HR = 0.0;

                dSum += shot.TargetLoc.z - (vd + (dInstHeight - shot.HR));
                ++count;
            }

            if (count > 0U)
                return dSum / count;
            return RESIDUAL_RESET_VALUE;
        }
        public bool ComputeHDs()
        {
            return ComputeHDs(-1);
        }
        /// <summary>
        /// Index -1 processes every shot; any other value processes that one shot without a bounds
        /// check. Fills HDToTarget and VDToTarget, which GetHorizDiff and GetVertDiff read.
        /// </summary>
        public bool ComputeHDs(int index)
        {
            Brimeto.Notelib.NLLocation instrumentLoc = GetInstrumentLoc();
            if (!instrumentLoc.IsValid())
                return false;

            int first = 0;
            int last = Shots.Count - 1;
            if (index > -1)
            {
                first = index;
                last = index;
            }

            for (int i = first; i <= last; ++i)
            {
                ResectionShot shot = Shots[i];
                if (shot.TargetLoc.IsValid())
                    shot.HDToTarget = instrumentLoc.Inverse(shot.TargetLoc);
                else
                    shot.HDToTarget = RESIDUAL_RESET_VALUE;

                double dVD = RESIDUAL_RESET_VALUE;
                // VDToTarget is only set when the instrument has a valid height and
                // VerticalDistance succeeds; otherwise it is the sentinel.
                if (instrumentLoc.IsVerticalValid() && instrumentLoc.VerticalDistance(shot.TargetLoc, out dVD))
                    shot.VDToTarget = dVD;
                else
                    shot.VDToTarget = RESIDUAL_RESET_VALUE;
            }
            return true;
        }
        public bool ComputeHAs()
        {
            return ComputeHAs(-1);
        }
        /// <summary>
        /// HADelta gets the azimuth from the instrument to the target through Inverse's out
        /// argument; the returned distance is ignored. Invalid targets get the sentinel.
        /// </summary>
        public bool ComputeHAs(int index)
        {
            Brimeto.Notelib.NLLocation instrumentLoc = GetInstrumentLoc();
            if (!instrumentLoc.IsValid())
                return false;

            if (index > -1)
            {
                double dHA = RESIDUAL_RESET_VALUE;
                if (Shots[index].TargetLoc.IsValid())
                    instrumentLoc.Inverse(Shots[index].TargetLoc, out dHA);
                Shots[index].HADelta = dHA;
                return true;
            }

            double dDelta = RESIDUAL_RESET_VALUE;
            for (int i = 0; i < Shots.Count; ++i)
            {
                dDelta = RESIDUAL_RESET_VALUE;
                if (Shots[i].TargetLoc.IsValid())
                    instrumentLoc.Inverse(Shots[i].TargetLoc, out dDelta);
                Shots[i].HADelta = dDelta;
            }
            return true;
        }
        public bool ComputeMeasuredLocs()
        {
            return ComputeMeasuredLocs(-1);
        }
        /// <summary>
        /// Index -1 projects every shot; otherwise only the given one. Uses the current angle
        /// offset, so the reference should be chosen first.
        /// </summary>
        public bool ComputeMeasuredLocs(int index)
        {
            Brimeto.Notelib.NLLocation instrumentLoc = GetInstrumentLoc();
            if (!instrumentLoc.IsValid())
                return false;

            if (index > -1)
            {
                Shots[index].MeasuredLoc = GetMeasuredLocFromShot(instrumentLoc, Shots[index].PositionRawData.ShotData, Shots[index].HR);
                return true;
            }

            for (int i = 0; i < Shots.Count; ++i)
            {
                Shots[i].MeasuredLoc = GetMeasuredLocFromShot(instrumentLoc, Shots[i].PositionRawData.ShotData, Shots[i].HR);
            }
            return true;
        }
        /// <summary>
        /// Offset and reference name are always set or cleared together; an empty name or sentinel
        /// angle clears both.
        /// </summary>
        public void SetAngleOffset(double dAngle, string sShotName)
        {
            if (sShotName == "" || dAngle == RESIDUAL_RESET_VALUE)
            {
                m_sRefPtName = "";
                m_dHAOffset = RESIDUAL_RESET_VALUE;
                return;
            }
            m_dHAOffset = dAngle;
            m_sRefPtName = sShotName;
        }
        /// <summary>
        /// Recalculates the offset from the current reference shot's latest angle error. index
        /// stays -1 and the result is false when there are no shots or the reference name matches
        /// none.
        /// </summary>
        public bool RecomputeAngleOffset(out int index)
        {
            index = -1;
            if (Shots.Count == 0)
                return false;

            for (int i = 0; i < Shots.Count; ++i)
            {
                if (Shots[i].ControlPointName.Equals(m_sRefPtName))
                {
                    SetAngleOffset(ComputeShotAngleError(Shots[i]), Shots[i].ControlPointName);
                    index = i;
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// RMS over used shots with a residual. Example: HD residuals 0.03 and −0.04 give √((0.0009
        /// + 0.0016) / 2) ≈ 0.035. When no residual exists the field keeps its previous value.
        /// </summary>
        public bool ReComputeMeanHDVDError()
        {
            if (!ComputeHDs())
                return false;

            double RmsHorizontalError = 0.0;
            double RmsVerticalError = 0.0;
            int hdCount = 0;
            int vdCount = 0;

            for (int index = 0; index < Shots.Count; ++index)
            {
                if (!Shots[index].UseInCalc)
                    continue;

                double hdDiff = GetHorizDiff(Shots[index]);
                if (hdDiff != RESIDUAL_RESET_VALUE)
                {
                    RmsHorizontalError += hdDiff * hdDiff;
                    ++hdCount;
                }

                double vdDiff = GetVertDiff(Shots[index]);
                if (vdDiff != RESIDUAL_RESET_VALUE)
                {
                    RmsVerticalError += vdDiff * vdDiff;
                    ++vdCount;
                }
            }

            if (hdCount > 0)
            {
                RmsHorizontalError /= hdCount;
                m_dMeanHDError = Math.Sqrt(RmsHorizontalError);
            }
            if (vdCount > 0)
            {
                RmsVerticalError /= vdCount;
                m_dMeanVDError = Math.Sqrt(RmsVerticalError);
            }
            return true;
        }
        /// <summary>
        /// If the reference cannot be refreshed, the first used shot becomes the reference before
        /// the deviations are summed.
        /// </summary>
        public bool ReComputeMeanHAError()
        {
            double systematicOffset = 0.0;
            int count = 0;
            int index;

            if (!RecomputeAngleOffset(out index) || index == -1)
            {
                for (int i = 0; i < Shots.Count; ++i)
                {
                    if (Shots[i].UseInCalc)
                    {
                        SetAngleOffset(ComputeShotAngleError(Shots[i]), Shots[i].ControlPointName);
                        break;
                    }
                }
            }

            double haOffset = GetHAOffset();
            for (int i = 0; i < Shots.Count; ++i)
            {
                if (!Shots[i].UseInCalc)
                    continue;

                double shotAngleError = ComputeShotAngleError(Shots[i]);
                if (shotAngleError == RESIDUAL_RESET_VALUE)
                    continue;

                // The reference shot's own deviation is zero, since the offset is its error.
                systematicOffset += Math.Abs(shotAngleError - haOffset);
                ++count;
            }

            // Mean absolute deviation from the offset, divided by count − 1 above two shots.
            // Example: deviations 0, 0.002, 0.003 sum 0.005; count 3 becomes 2, giving 0.0025.
            // With one shot the field is left as it was.
            if (count > 1)
            {
                if (count > 2)
                    --count;
                systematicOffset /= count;
                m_dMeanHAOffsetError = systematicOffset;
            }
            return true;
        }
        /// <summary>
        /// The order matters: HADelta must be filled before any angle error is read, the reference
        /// point before the mean and max HA passes, and ComputeHDs (run inside
        /// ReComputeMeanHDVDError) before the max pass reads HDToTarget and VDToTarget.
        /// </summary>
        public bool ReComputeHAHDVDErrors()
        {
            InvalidateHAHDVDRmsValues();
            if (Shots.Count == 0)
                return false;
            if (GetShotUsed() == 0)
                return false;
            if (!ComputeHAs())
                return false;
            UpdateReferencePoint();
            if (!ReComputeMeanHDVDError())
                return false;
            if (!ReComputeMeanHAError())
                return false;
            ReComputeMaxHAHDVDErrors();
            return true;
        }
        /// <summary>
        /// Math.Sqrt(x * x) is the absolute value, so HD and VD maxima are magnitudes; sentinel
        /// starts are beaten by any real value.
        /// </summary>
        public void ReComputeMaxHAHDVDErrors()
        {
            for (int index = 0; index < Shots.Count; ++index)
            {
                if (!Shots[index].UseInCalc)
                    continue;

                double hdDiff = GetHorizDiff(Shots[index]);
                if (hdDiff != RESIDUAL_RESET_VALUE)
                {
                    hdDiff = Math.Sqrt(hdDiff * hdDiff);
                    if (hdDiff > m_dMaxHDError)
                        m_dMaxHDError = hdDiff;
                }

                double vdDiff = GetVertDiff(Shots[index]);
                if (vdDiff != RESIDUAL_RESET_VALUE)
                {
                    vdDiff = Math.Sqrt(vdDiff * vdDiff);
                    if (vdDiff > m_dMaxVDError)
                        m_dMaxVDError = vdDiff;
                }

                // The reference shot is skipped for HA because its difference from its own offset
                // is zero.
                if (m_sRefPtName == Shots[index].ControlPointName)
                    continue;

                double shotAngleError = ComputeShotAngleError(Shots[index]);
                double haOffset = GetHAOffset();
                if (shotAngleError == RESIDUAL_RESET_VALUE || haOffset == RESIDUAL_RESET_VALUE)
                    continue;

                // Keeps the signed difference with the largest magnitude; differences 0.002 and
                // −0.005 leave −0.005.
                double dif = shotAngleError - haOffset;
                if (Math.Abs(dif) > Math.Abs(m_dMaxHAOffsetError))
                    m_dMaxHAOffsetError = dif;
            }
        }
        /// <summary>
        /// Dx and Dy count only when both exist; Dz counts on its own. With no horizontal pair all
        /// three means become the sentinel, even if heights were available.
        /// </summary>
        public bool ReComputeMeanDxDyDzError()
        {
            double xerror = 0.0;
            double yerror = 0.0;
            double zerror = 0.0;
            uint horizontalCount = 0;
            uint verticalCount = 0;

            for (int index = 0; index < Shots.Count; ++index)
            {
                ResectionShot shot = Shots[index];
                if (!shot.UseInCalc)
                    continue;

                double dxDiff = GetDxDiff(shot);
                double dyDiff = GetDyDiff(shot);
                double dzDiff = GetDzDiff(shot);

                if (dxDiff != RESIDUAL_RESET_VALUE && dyDiff != RESIDUAL_RESET_VALUE)
                {
                    ++horizontalCount;
                    xerror += dxDiff * dxDiff;
                    yerror += dyDiff * dyDiff;
                }
                if (dzDiff != RESIDUAL_RESET_VALUE)
                {
                    ++verticalCount;
                    zerror += dzDiff * dzDiff;
                }
            }

            if (horizontalCount == 0U)
            {
                m_dMeanDxError = RESIDUAL_RESET_VALUE;
                m_dMeanDyError = RESIDUAL_RESET_VALUE;
                m_dMeanDzError = RESIDUAL_RESET_VALUE;
                return true;
            }

            // Example: Dx residuals 0.01 and −0.03 give √((0.0001 + 0.0009) / 2) ≈ 0.022.
            m_dMeanDxError = Math.Sqrt(xerror / horizontalCount);
            m_dMeanDyError = Math.Sqrt(yerror / horizontalCount);
            if (verticalCount == 0U)
                m_dMeanDzError = RESIDUAL_RESET_VALUE;
            else
                m_dMeanDzError = Math.Sqrt(zerror / verticalCount);
            return true;
        }
        /// <summary>
        /// Maxima of absolute residuals; starting from the sentinel, each stays the sentinel when
        /// no shot contributes.
        /// </summary>
        public bool ReComputeMaxDxDyDzError()
        {
            double dMaxDx = RESIDUAL_RESET_VALUE;
            double dMaxDy = RESIDUAL_RESET_VALUE;
            double dMaxDz = RESIDUAL_RESET_VALUE;

            for (int index = 0; index < Shots.Count; ++index)
            {
                ResectionShot shot = Shots[index];
                if (!shot.UseInCalc)
                    continue;

                double dxDiff = GetDxDiff(shot);
                double dyDiff = GetDyDiff(shot);
                double dzDiff = GetDzDiff(shot);

                if (dxDiff != RESIDUAL_RESET_VALUE && dyDiff != RESIDUAL_RESET_VALUE)
                {
                    dMaxDx = Math.Max(Math.Sqrt(dxDiff * dxDiff), dMaxDx);
                    dMaxDy = Math.Max(Math.Sqrt(dyDiff * dyDiff), dMaxDy);
                }
                if (dzDiff != RESIDUAL_RESET_VALUE)
                    dMaxDz = Math.Max(Math.Sqrt(dzDiff * dzDiff), dMaxDz);
            }

            m_dMaxDxError = dMaxDx;
            m_dMaxDyError = dMaxDy;
            m_dMaxDzError = dMaxDz;
            return true;
        }
        /// <summary>
        /// Measured locations must be projected before the residual passes read MeasuredLoc.
        /// </summary>
        public bool ReComputeDxDyDzErrors()
        {
            InvalidateDxDyDzRmsValues();
            if (Shots.Count == 0)
                return false;
            if (GetShotUsed() == 0)
                return false;
            if (!ComputeMeasuredLocs())
                return false;
            if (!ReComputeMeanDxDyDzError())
                return false;
            if (!ReComputeMaxDxDyDzError())
                return false;
            return true;
        }
        /// <summary>
        /// Azimuth is the grid-adjusted π/2 − angle right plus the current offset, reduced to
        /// 0..2π. Falls back to a 2D traverse when the instrument is not 3D or the shot has no VD.
        /// </summary>
        public Brimeto.Notelib.NLLocation GetMeasuredLocFromShot(Brimeto.Notelib.NLLocation instrumentLoc, Brimeto.SCS900.Framework.Position.TSShotData shotData, double dHR)
        {
            if (!instrumentLoc.IsValid() || shotData.m_dHorizontalDistance == RESIDUAL_RESET_VALUE)
                return Brimeto.Notelib.NLLocation.GetInvalidLoc();

            double HD = shotData.m_dHorizontalDistance;
            double azimuth = Brimeto.Notelib.NLMath.Mod2PI(Math.PI / 2.0 - shotData.m_dAngleRight);
            azimuth = Brimeto.SCS900.Framework.Converter.Formatters.Instance.AdjustForGridDirection(azimuth);
            double azDiff = GetHAOffset();
            Brimeto.Notelib.NLMath.NormalizeAngles(ref azimuth, ref azDiff);
            azimuth = Brimeto.Notelib.NLMath.Mod2PI(azimuth + azDiff);

            if (!instrumentLoc.Is3d() || shotData.m_dVerticalDistance == RESIDUAL_RESET_VALUE)
                return instrumentLoc.Traverse2D(azimuth, HD);

            if (dHR == RESIDUAL_RESET_VALUE)
                dHR = 0.0;

            // Height change from instrument to target: VD + HI − HR; VD 2.0, HI 1.5, HR 1.8 gives
            // 1.7.
            double dV = shotData.m_dVerticalDistance + m_dHI - dHR;
            return instrumentLoc.Traverse3D(azimuth, HD, dV);
        }
        /// <summary>
        /// Tries each used shot with a valid target as the reference, projects all used shots with
        /// that offset, and keeps the candidate with the lowest score. Needs at least two shots.
        /// </summary>
        public bool UpdateReferencePoint()
        {
            if (Shots.Count < 2)
                return false;

            double bestRmsError = double.MaxValue;
            int bestGuessIndex = 0;

            for (int tempRefPointIndex = 0; tempRefPointIndex < Shots.Count; ++tempRefPointIndex)
            {
                ResectionShot refShot = Shots[tempRefPointIndex];
                if (!refShot.UseInCalc || !refShot.TargetLoc.IsValid())
                {
                    // Keeps the fallback index off a skipped shot: with shots 0 and 1 unusable, it
                    // moves to 1 then to 2, wrapping to 0 past the end.
                    if (bestGuessIndex == tempRefPointIndex)
                        ++bestGuessIndex;
                    if (bestGuessIndex >= Shots.Count)
                        bestGuessIndex = 0;
                    continue;
                }

                SetAngleOffset(ComputeShotAngleError(refShot), refShot.ControlPointName);
                if (GetHAOffset() == RESIDUAL_RESET_VALUE)
                    continue;

                double rmserror = 0.0;
                int count = 0;
                for (int index = 0; index < Shots.Count; ++index)
                {
                    if (!Shots[index].UseInCalc || !Shots[index].TargetLoc.IsValid())
                        continue;

                    Brimeto.Notelib.NLLocation measuredLoc = GetMeasuredLocFromShot(GetInstrumentLoc(), Shots[index].PositionRawData.ShotData, Shots[index].HR);
                    if (measuredLoc.IsValid())
                    {
                        rmserror += measuredLoc.Inverse(Shots[index].TargetLoc);
                        ++count;
                    }
                }
                // Score is the square root of the mean horizontal distance between measured and
                // target points; distances 0.01 and 0.04 give √0.025 ≈ 0.158.
                rmserror = Math.Sqrt(rmserror / count);

                if (rmserror < bestRmsError)
                {
                    bestRmsError = rmserror;
                    bestGuessIndex = tempRefPointIndex;
                }
            }

            // Restores the winning shot as reference, since the loop leaves the last candidate's
            // offset set.
            SetAngleOffset(ComputeShotAngleError(Shots[bestGuessIndex]), Shots[bestGuessIndex].ControlPointName);
            return true;
        }
        #endregion

        #region utilities methods
        /// <summary>
        /// Measured minus target easting; sentinel unless HD is in use and both locations are
        /// valid.
        /// </summary>
        public double GetDxDiff(ResectionShot shot)
        {
            if (shot == null)
                return RESIDUAL_RESET_VALUE;

            if (!shot.UseHD || !shot.MeasuredLoc.IsValid() || !shot.TargetLoc.IsValid())
                return RESIDUAL_RESET_VALUE;

            return shot.MeasuredLoc.x - shot.TargetLoc.x;
        }

        public double GetDyDiff(ResectionShot shot)
        {
            if (shot == null)
                return RESIDUAL_RESET_VALUE;

            if (!shot.UseHD || !shot.MeasuredLoc.IsValid() || !shot.TargetLoc.IsValid())
                return RESIDUAL_RESET_VALUE;

            return shot.MeasuredLoc.y - shot.TargetLoc.y;
        }

        /// <summary>
        /// Measured minus target height; requires UseVD and valid heights on both locations.
        /// </summary>
        public double GetDzDiff(ResectionShot shot)
        {
            if (shot == null)
                return RESIDUAL_RESET_VALUE;

            if (!shot.UseVD || !shot.MeasuredLoc.IsVerticalValid() || !shot.TargetLoc.IsVerticalValid())
                return RESIDUAL_RESET_VALUE;

            return shot.MeasuredLoc.z - shot.TargetLoc.z;
        }

        ///< get horizontal residual
        public double GetHorizDiff(ResectionShot shot)
        {
            // Measured HD minus HDToTarget from ComputeHDs; 50.012 against 50.000 gives 0.012.
            // Angle-only shots and unset distances give the sentinel.
            if (shot == null)
                return RESIDUAL_RESET_VALUE;

            if (!shot.UseHD)
                return RESIDUAL_RESET_VALUE;

            if (shot.AngleOnly || shot.HDToTarget == RESIDUAL_RESET_VALUE)
                return RESIDUAL_RESET_VALUE;

            return shot.HD - shot.HDToTarget;
        }

        ///< get vertical residual
        public double GetVertDiff(ResectionShot shot)
        {
            // VD − HR − (VDToTarget − HI); VD 2.13, HR 1.60, VDToTarget 2.00, HI 1.50 gives 0.03.
            double vdDiff = RESIDUAL_RESET_VALUE;

            if (shot == null)
                return RESIDUAL_RESET_VALUE;

            if (!shot.UseVD)
                return RESIDUAL_RESET_VALUE;

            if (shot.VD == RESIDUAL_RESET_VALUE || shot.AngleOnly)
                return vdDiff;

            if (shot.VDToTarget != RESIDUAL_RESET_VALUE)
                vdDiff = shot.VD - shot.HR - (shot.VDToTarget - m_dHI);

            // For height-only targets with a distance, the height difference comes from target and
            // instrument z instead and overrides the value above.
            if (shot.TargetLoc.Is1d() && shot.HasDistance && GetInstrumentLoc().IsValid())
            {
                double heightDifference = shot.TargetLoc.z - GetInstrumentLoc().z;
                vdDiff = shot.VD - shot.HR - (heightDifference - m_dHI);
            }

            return vdDiff;
        }

        /// <summary>
        /// Uses the first shot with this exact name and refreshes only that shot's distances and
        /// angle before reading residuals. Returns true without an HA residual when HD is unused.
        /// </summary>
        public bool GetHAHDVDResidualValues(string sName, out double dResidualHD, out double dResidualVD, out double dResidualHA)
        {
            dResidualHD = dResidualVD = dResidualHA = RESIDUAL_RESET_VALUE;

            if (Shots.Count < 1)
                return false;

            int shotIndex = -1;
            for (int index = 0; index < Shots.Count; ++index)
            {
                if (Shots[index].ControlPointName == sName)
                {
                    shotIndex = index;
                    break;
                }
            }

            if (shotIndex == -1)
                return false;
            if (!Shots[shotIndex].UseInCalc)
                return false;
            if (!ComputeHDs(shotIndex) || !ComputeHAs(shotIndex))
                return false;

            if (Shots[shotIndex].UseHD)
                dResidualHD = GetHorizDiff(Shots[shotIndex]);
            if (Shots[shotIndex].UseVD)
                dResidualVD = GetVertDiff(Shots[shotIndex]);

            if (!Shots[shotIndex].UseHD)
                return true;

            double shotAngleError = ComputeShotAngleError(Shots[shotIndex]);
            double systematicOffset = GetHAOffset();

            // The reference shot gets no HA residual because the offset is its own error.
            if (m_sRefPtName == Shots[shotIndex].ControlPointName)
                dResidualHA = RESIDUAL_RESET_VALUE;
            else if (shotAngleError == RESIDUAL_RESET_VALUE || systematicOffset == RESIDUAL_RESET_VALUE)
                dResidualHA = RESIDUAL_RESET_VALUE;
            else
                dResidualHA = shotAngleError - systematicOffset;

            return true;
        }
        ///< get dx , dy , dz
        public bool GetDxDyDzResidualValues(string sName, out double dResidualDx, out double dResidualDy, out double dResidualDz)
        {
            // Only the matching shot's measured location is recomputed, using the current offset.
            dResidualDx = dResidualDy = dResidualDz = RESIDUAL_RESET_VALUE;

            if (Shots.Count < 1)
                return false;

            int shotIndex = -1;
            for (int i = 0; i < Shots.Count; ++i)
            {
                if (Shots[i].ControlPointName == sName)
                {
                    shotIndex = i;
                    break;
                }
            }

            if (shotIndex == -1)
                return false;
            if (!Shots[shotIndex].UseInCalc)
                return false;
            if (!ComputeMeasuredLocs(shotIndex))
                return false;

            if (Shots[shotIndex].UseHD)
            {
                dResidualDx = GetDxDiff(Shots[shotIndex]);
                dResidualDy = GetDyDiff(Shots[shotIndex]);
            }
            if (Shots[shotIndex].UseVD)
                dResidualDz = GetDzDiff(Shots[shotIndex]);

            return true;
        }
        public void GetMeanHAHDVDRmsValues(out double dRmsHA, out double dRmsHorizontal, out double dRmsVertical)
        {
            // Returns stored values; they are the sentinel (or 0.0 for HA) until the matching
            // ReCompute method has run.
            dRmsHA = m_dMeanHAOffsetError;
            dRmsHorizontal = m_dMeanHDError;
            dRmsVertical = m_dMeanVDError;
        }
        public void GetMaxHAHDVDRmsValues(out double dRmsHA, out double dRmsHorizontal, out double dRmsVertical)
        {
            dRmsHA = m_dMaxHAOffsetError;
            dRmsHorizontal = m_dMaxHDError;
            dRmsVertical = m_dMaxVDError;
        }
        public void GetMeanDxDyDzRmsValues(out double dDx, out double dDy, out double dDz)
        {
            dDx = m_dMeanDxError;
            dDy = m_dMeanDyError;
            dDz = m_dMeanDzError;
        }
        public void GetMaxDxDyDzRmsValues(out double dDx, out double dDy, out double dDz)
        {
            dDx = m_dMaxDxError;
            dDy = m_dMaxDyError;
            dDz = m_dMaxDzError;
        }
        #endregion
    }
}
