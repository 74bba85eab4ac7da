/*
 * Holds per-prism lookup data and the raw-shot corrections that depend on it. GetPrismConstant,
 * GetLEDConstant, the Is... predicates and GetAvailablePrismIds are lookups on PrismTypes.
 * AdjustShotData reads the shared prismType, prismMode, DR state and TSDROFFSET to correct a
 * shot's slope distance and zenith angle in place. InitializeTsSetupHeper creates the resection or
 * backsight helper held in m_setupHelper, which AddShot then feeds and recomputes, so it must be
 * called before AddShot. The corrections that use the zenith mirror face-two readings (zenith
 * above π) into face one, correct them, and mirror the result back.
 */
using System;
using System.Collections.Generic;
using Brimeto.Notelib;
using Brimeto.SCS900.Framework.Position;
using Brimeto.SCS900.Framework.Utilities;
using Brimeto.SCS900.Framework.WorkflowArgs;

namespace Brimeto.SCS900.Driver.Instrument
{
    /// <summary>
    /// This class acts as interface between user code (SCS900 based programs,
    /// programs based on Total Station IM layer components) (high level) and
    /// instruments (low level).<br/>
    /// Based on instrument type and other parameters, this class will create the right
    /// TS resection algorithm object, connect to them, and available add control points
    /// and target locations.<br/>
    /// Check documentation for details.
    /// </summary>
    public partial class InstrumentsInterface : IPositionInterface, IComponentObject
    {
        #region Public IPositionInterface methods

        /// <summary>
        /// Gets the prism constant value.
        /// </summary>
        /// <param name="ePrism">The prism.</param>
        /// <returns>The prism constant</returns>
        public double GetPrismConstant(PrismTypes ePrism)
        {
            // In DR mode every prism type gets 0, but DR only counts when GetDRState itself
            // returns true and reports the flag set.
            bool drMode = false;
            InstrumentConnection connection = instrumentManager.ActiveConnection;
            if (connection != null && instrumentManager.ActiveConnection.GetDRState(out drMode) && drMode)
            {
                return 0.0;
            }

            // Fixed constants per type; types that are not listed, such as PaddlePrism, fall
            // through to 0.
            switch (ePrism)
            {
                case PrismTypes.Rmt360Prism:
                case PrismTypes.RmtMiniPrism:
                case PrismTypes.Prism360:
                case PrismTypes.MultiTrack360Target:
                case PrismTypes.Prism360RedDot:
                case PrismTypes.Prism360Slim:
                    return 0.002;

                case PrismTypes.MachineTarget:
                    return 0.01;

                case PrismTypes.RmtTarget:
                case PrismTypes.RmtTargetHighPower:
                case PrismTypes.PrismZeroConstant:
                case PrismTypes.Reflectorless:
                    return 0.0;

                case PrismTypes.UserDefined:
                    // The stored user value is divided by 1000 to bring it to the scale of the
                    // fixed constants; for example, 30 becomes 0.03.
                    return ChangeTargetArgs.ChangeTargetConstant.DoubleValue / 1000.0;

                case PrismTypes.Custom:
                    // Looks up the constant stored under the current custom target name and scales
                    // it by 1/1000 in the same way.
                    return ChangeTargetArgs.GetCustomTargetConstant(ChangeTargetArgs.CustomTargetName.StringValue) / 1000.0;

                case PrismTypes.TraversePrism:
                case PrismTypes.RoundPrism:
                    return -0.035;

                case PrismTypes.ActiveTarget:
                    return 0.022;

                case PrismTypes.ActiveTrack360:
                    return 0.042;

                case PrismTypes.MiniPrism:
                    return -0.0175;

                case PrismTypes.PrecisionPrism:
                    return 0.002;
            }
            return 0.0;
        }

        /// <summary>
        /// Gets the LED constant value.
        /// </summary>
        /// <param name="ePrism">The prism.</param>
        /// <returns></returns>
        public double GetLEDConstant(PrismTypes ePrism)
        {
            // Only the two active target types have a non-zero LED constant.
            switch (ePrism)
            {
                case PrismTypes.ActiveTrack360:
                    return 0.041;

                case PrismTypes.ActiveTarget:
                    return 0.018;

                default:
                    return 0.0;
            }
        }

        /// <summary>
        /// Gets the available prisms with IDs.
        /// </summary>
        /// <param name="ePrism">The prism type to use to determine which set of IDs are
        /// going to be returned (e.g. active prisms, RMT, etc.)</param>
        /// <param name="ids">List of available prism IDs.</param>
        public void GetAvailablePrismIds(PrismTypes ePrism, List<int> ids)
        {
            // Appends to the caller's list without clearing it, so calling twice duplicates the
            // IDs; types that are not listed add nothing.
            switch (ePrism)
            {
                case PrismTypes.Rmt360Prism:
                case PrismTypes.RmtMiniPrism:
                    ids.Add(4);
                    break;

                case PrismTypes.RmtTarget:
                case PrismTypes.RmtTargetHighPower:
                    // Even IDs only: 0, 2, 4 and 6.
                    for (int id = 0; id <= 6; id += 2)
                    {
                        ids.Add(id);
                    }
                    break;

                case PrismTypes.MultiTrack360Target:
                case PrismTypes.MachineTarget:
                case PrismTypes.ActiveTarget:
                    // IDs 1 through 8.
                    for (int id = 1; id <= 8; id++)
                    {
                        ids.Add(id);
                    }
                    break;

                case PrismTypes.ActiveTrack360:
                    for (int id = 1; id <= 16; id++)
                    {
                        ids.Add(id);
                    }
                    break;
            }
        }

        /// <summary>
        /// Determines whether is RMT prism prism.
        /// </summary>
        /// <param name="ePrism">The prism.</param>
        /// <returns>
        ///   <c>true</c> if prism is RMT prism; otherwise, <c>false</c>.
        /// </returns>
        public bool IsRMTPrism(PrismTypes ePrism)
        {
            return ePrism == PrismTypes.Rmt360Prism
                || ePrism == PrismTypes.RmtTargetHighPower
                || ePrism == PrismTypes.RmtMiniPrism
                || ePrism == PrismTypes.RmtTarget;
        }

        public bool IsPrismWithID(PrismTypes ePrism)
        {
            // These four are exactly the types for which GetAvailablePrismIds returns IDs starting
            // at 1.
            return ePrism == PrismTypes.MultiTrack360Target
                || ePrism == PrismTypes.MachineTarget
                || ePrism == PrismTypes.ActiveTrack360
                || ePrism == PrismTypes.ActiveTarget;
        }

        /// <summary>
        /// Determines whether is passive prism.
        /// </summary>
        /// <param name="ePrism">The prism.</param>
        /// <returns>
        ///   <c>true</c> if is passive prism; otherwise, <c>false</c>.
        /// </returns>
        public bool IsPassivePrism(PrismTypes ePrism)
        {
            // The 360, RMT and active types and Reflectorless are not counted as passive here.
            return ePrism == PrismTypes.PrismZeroConstant
                || ePrism == PrismTypes.UserDefined
                || ePrism == PrismTypes.TraversePrism
                || ePrism == PrismTypes.MiniPrism
                || ePrism == PrismTypes.RoundPrism
                || ePrism == PrismTypes.Custom;
        }

        public bool IsATSMeasuringModeSupportedPrism(PrismTypes ePrism)
        {
            // Both types accepted here are also in the IsPrismWithID set.
            return ePrism == PrismTypes.ActiveTrack360 || ePrism == PrismTypes.MachineTarget;
        }

        /// <summary>
        /// Initialize TS setup helper if needed.
        /// </summary>
        /// <param name="bResection"><c>true</c> to create a resection helper,
        /// <c>false</c> to create a backsight helper.</param>
        public void InitializeTsSetupHeper(bool bResection)
        {
            // Any existing helper is reset and dropped first, so switching between resection and
            // backsight does not carry over earlier shots.
            if (m_setupHelper != null)
            {
                m_setupHelper.ResetAll();
                m_setupHelper = null;
            }

            if (bResection)
            {
                m_setupHelper = new ResectionHelper();
                // The resection helper starts with instrument height 0, while the backsight helper
                // gets the InstrumentHeight value current at the time of this call.
                m_setupHelper.SetInstHeight(0.0);
            }
            else
            {
                m_setupHelper = new BackSightHelper();
                m_setupHelper.SetInstHeight(InstrumentHeight);
            }
        }

        /// <summary>
        /// Gets the TS setup helper.
        /// </summary>
        /// <returns>TsSetupHelper object corresponding for Resection or
        /// Backsight corrections.
        /// </returns>
        public TsSetupHelper GetTsSetupHelper()
        {
            return m_setupHelper;
        }

        /// <summary>
        /// Adds control point into resection helper. This is available 
        /// only if resection component is there.
        /// </summary>
        /// <param name="ctrlPtName">Control point name</param>
        /// <param name="ctrlPtCode">Point code</param>
        /// <param name="targetLoc">target location</param>
        /// <param name="shotData">shot data</param>
        /// <param name="dHR">H Rod</param>
        /// <param name="shotList">shot list</param>
        /// <param name="prismInfo">Prism info</param>
        public void AddShot(string ctrlPtName, string ctrlPtCode, NLLocation targetLoc,
            TSShotData shotData, double dHR, List<TsRepShotData> shotList, ShotPrismInfo prismInfo)
        {
            // shotData is passed by ref to ComputeHdVd first, so the helper receives the values
            // that call leaves in it; m_setupHelper must already exist from
            // InitializeTsSetupHeper.
            ComputeHdVd(ref shotData);
            m_setupHelper.AddShot(ctrlPtName, ctrlPtCode, targetLoc, shotData, dHR,
                shotList, prismInfo, TSDROFFSET);
            // The resection is recomputed after every added shot.
            m_setupHelper.ComputeResection();
        }

        /// <summary>
        /// Adjusts the raw shot data from instrument based on
        /// Prism in use.
        /// </summary>
        /// <param name="shotData">raw shot data from instrument.
        /// This is an in,out parameter.</param>
        public void AdjustShotData(ref TSShotData shotData)
        {
            // Without an active connection the shot is left unchanged.
            InstrumentConnection connection = instrumentManager.ActiveConnection;
            if (connection == null)
            {
                return;
            }

            bool drMode = false;
            instrumentManager.ActiveConnection.GetDRState(out drMode);
            // In DR mode no prism correction is applied. Only STDMODE and ATRMODE shots get
            // TSDROFFSET added; a missing offset or any other mode leaves the shot as it is.
            if (drMode)
            {
                if (CurrentMeasureMode == MEASUREMODE.STDMODE || CurrentMeasureMode == MEASUREMODE.ATRMODE)
                {
                    if (TSDROFFSET == NLConstants.NL_MISSING_DOUBLE)
                    {
                        return;
                    }
                    shotData.m_dRawSlopeDistance += TSDROFFSET;
                }
                return;
            }

            // When the instrument has AtrPowerSearch the prism constant is zeroed for every branch
            // below, although the ActiveTrack360 branch does not use it.
            double prismConstant = GetPrismConstant(prismType);
            if (IsInstrumentCapable(InstrumentCapabilities.AtrPowerSearch))
            {
                prismConstant = 0.0;
            }
            // A missing slope distance is returned untouched before any branch runs.
            if (shotData.m_dRawSlopeDistance == NLConstants.NL_MISSING_DOUBLE)
            {
                return;
            }

            if (prismType == PrismTypes.Prism360 || prismType == PrismTypes.MultiTrack360Target ||
                prismType == PrismTypes.Prism360RedDot || prismType == PrismTypes.Prism360Slim)
            {
                // A face-two zenith is mirrored with 2π − zenith for the computation; the original
                // angle decides at the end whether the result is mirrored back.
                double zenith = shotData.m_dRawZenithAngle;
                if (zenith > Math.PI)
                {
                    zenith = NLMath.Mod2PI(2.0 * Math.PI - zenith);
                }
                // Both offsets are polynomials in the zenith, and the prism constant enters
                // through the horizontal offset. For example, at zenith π/2 both polynomials are
                // within about 0.00001 of zero, so with the 0.002 constant a slope of 100 gives a
                // horizontal part of about 100.002, and the zenith stays near π/2.
                double horizontalOffset = -0.00544364081387558 * zenith * zenith + 0.0171017019896531 * zenith - 0.013424821050095 - prismConstant;
                double verticalOffset = -0.0182449143622567 * zenith + 0.0286590444629203;
                // Returns unchanged when the zenith does not compare greater than the missing
                // marker or the slope is negative; NaN fails both tests as well.
                if (!(zenith > NLConstants.NL_MISSING_DOUBLE))
                {
                    return;
                }
                if (!(shotData.m_dRawSlopeDistance >= 0.0))
                {
                    return;
                }
                double horizontalDist = shotData.m_dRawSlopeDistance * Math.Sin(zenith) - horizontalOffset;
                double verticalDist = shotData.m_dRawSlopeDistance * Math.Cos(zenith) - verticalOffset;
                // The zenith is rebuilt from the offset horizontal and vertical parts with
                // RobustAtan2, and the slope from the square root of their squared sum.
                double correctedZenith = Math.PI / 2.0 - NLMath.RobustAtan2(verticalDist, horizontalDist);
                if (shotData.m_dRawZenithAngle > Math.PI)
                {
                    shotData.m_dRawZenithAngle = 2.0 * Math.PI - correctedZenith;
                }
                else
                {
                    shotData.m_dRawZenithAngle = correctedZenith;
                }
                shotData.m_dRawSlopeDistance = Math.Sqrt(horizontalDist * horizontalDist + verticalDist * verticalDist);
                return;
            }

            if (prismType == PrismTypes.ActiveTrack360)
            {
                double zenith = shotData.m_dRawZenithAngle;
                double slopeDist = shotData.m_dRawSlopeDistance;
                if (zenith > Math.PI)
                {
                    zenith = NLMath.Mod2PI(2.0 * Math.PI - zenith);
                }
                // ActiveTrack360 adds a fixed 0.0415 to the horizontal part instead of the prism
                // constant. For example, a slope of 50 at zenith π/2 gives a horizontal part of
                // 50.0415 and a vertical part of about 0, so the slope becomes 50.0415.
                double ledOffset = 0.0415;
                double horizontalDist = slopeDist * Math.Sin(zenith) + ledOffset;
                double verticalDist = slopeDist * Math.Cos(zenith);
                double correctedSlopeDist = Math.Sqrt(horizontalDist * horizontalDist + verticalDist * verticalDist);
                double correctedZenith = Math.PI / 2.0 - NLMath.RobustAtan2(verticalDist, horizontalDist);
                if (shotData.m_dRawZenithAngle > Math.PI)
                {
                    shotData.m_dRawZenithAngle = 2.0 * Math.PI - correctedZenith;
                }
                else
                {
                    shotData.m_dRawZenithAngle = correctedZenith;
                }
                shotData.m_dRawSlopeDistance = correctedSlopeDist;
                return;
            }

            if (prismType == PrismTypes.ActiveTarget)
            {
                double zenith = shotData.m_dRawZenithAngle;
                if (zenith > Math.PI)
                {
                    zenith = NLMath.Mod2PI(2.0 * Math.PI - zenith);
                }
                // The prism constant is added to the slope before the slope is used as the divisor
                // of the zenith term.
                shotData.m_dRawSlopeDistance += prismConstant;
                // The zenith shift is 0.018·cos(z)/slope; for example, z = π/3 with a slope of 10
                // adds 0.0009 rad, and at z = π/2 the shift is zero.
                double correctedZenith = zenith + 0.018 * Math.Cos(zenith) / shotData.m_dRawSlopeDistance;
                if (shotData.m_dRawZenithAngle > Math.PI)
                {
                    shotData.m_dRawZenithAngle = 2.0 * Math.PI - correctedZenith;
                }
                else
                {
                    shotData.m_dRawZenithAngle = correctedZenith;
                }
                return;
            }

            // Every remaining type except MachineTarget only gets its prism constant added to the
            // slope.
            if (prismType != PrismTypes.MachineTarget)
            {
                shotData.m_dRawSlopeDistance += prismConstant;
                return;
            }

            double machineZenith = shotData.m_dRawZenithAngle;
            double quadCoeff;
            double linearCoeff;
            double constCoeff;
            double ledConstant;
            // && binds tighter than ||, so IM_LIGHTHOUSE alone selects the first coefficient set.
            // IM_LIGHTHOUSE_SEMI_ACTIVE also needs the connection's EDM mode to be LIGHTHOUSE, and
            // GetEdmMode is only called in that second case.
            if (prismMode == InstrumentsInterface.PrismModes.IM_LIGHTHOUSE ||
                prismMode == InstrumentsInterface.PrismModes.IM_LIGHTHOUSE_SEMI_ACTIVE &&
                instrumentManager.ActiveConnection.GetEdmMode() == EDMMODE.LIGHTHOUSE)
            {
                quadCoeff = -12.0774850901667;
                linearCoeff = 37.9298060376605;
                constCoeff = 29.799;
                ledConstant = 0.015;
            }
            else
            {
                quadCoeff = -15.4818768605492;
                linearCoeff = 48.6568492020542;
                constCoeff = 38.228;
                ledConstant = 0.022;
            }
            if (machineZenith > Math.PI)
            {
                machineZenith = NLMath.Mod2PI(2.0 * Math.PI - machineZenith);
            }
            // The quadratic is divided by 1000 before it is added. For example, at zenith π/2
            // either coefficient set gives about 0.000001 to 0.000002, so a slope of 20 with the
            // 0.01 MachineTarget constant becomes about 20.01.
            double distanceCorrection = (quadCoeff * machineZenith * machineZenith + linearCoeff * machineZenith - constCoeff) / 1000.0;
            shotData.m_dRawSlopeDistance += distanceCorrection + prismConstant;
            // The zenith shift uses the slope after both corrections, together with the LED
            // constant of the chosen set.
            double correctedMachineZenith = machineZenith + ledConstant * Math.Cos(machineZenith) / shotData.m_dRawSlopeDistance;
            if (shotData.m_dRawZenithAngle > Math.PI)
            {
                shotData.m_dRawZenithAngle = 2.0 * Math.PI - correctedMachineZenith;
            }
            else
            {
                shotData.m_dRawZenithAngle = correctedMachineZenith;
            }
        }
        #endregion
    }
}
