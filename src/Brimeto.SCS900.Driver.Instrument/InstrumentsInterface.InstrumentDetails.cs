/*
 * Reads station data from the active instrument, reports the instrument's firmware and service
 * details as component items, and averages repeated total-station shots.
 * ReadStationSetupFromInstrument pulls a scratchpad record and applies it in a fixed order:
 * station and backsight, instrument height, HA adjustment, then backsight angle and scale factor.
 * GetComponentItems compares the installed firmware with a model-based required version, and
 * AddInstrumentDetails attaches serial and service entries to the result. ComputeRepetitionShots
 * fills the averaged shot and per-shot errors, then estimates position error by projecting two
 * shots from one start point.
 */
using Brimeto.Notelib;
using Brimeto.SCS900.Framework.Data;
using Brimeto.SCS900.Framework.Position;
using Brimeto.SCS900.Framework.Utilities;
using Brimeto.SCS900.Resources;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Brimeto.SCS900.Driver.Instrument
{
    public partial class InstrumentsInterface : IPositionInterface, IComponentObject
    {
        /// <summary>
        /// Returns false when there is no active connection, the connection lacks the combined
        /// generic, info-API and scratchpad capability flags, or the scratchpad data is not marked
        /// valid; returns true only after the station setup is applied and found valid.
        /// </summary>
        public bool ReadStationSetupFromInstrument()
        {
            NLLocation pt = default(NLLocation);
            InstrumentAPIWrapper.SCRATCHPADDATA scratchPadData = default(InstrumentAPIWrapper.SCRATCHPADDATA);
            // Set to false first so that a read which leaves the record untouched is treated as
            // invalid at the mcDataValid check below.
            scratchPadData.mcDataValid = false;

            InstrumentConnection curConnection = instrumentManager.ActiveConnection;
            if (curConnection == null)
            {
                return false;
            }

            if (!instrumentManager.ActiveConnection.IsInstrumentCapable(InstrumentCapabilities.syICGeneric | InstrumentCapabilities.syICInfoAPI | InstrumentCapabilities.syICScratchpad))
            {
                return false;
            }

            // A failed read is only logged here; whether to continue is decided solely by
            // mcDataValid.
            if (instrumentManager.ActiveConnection.GetScratchpadData(ref scratchPadData))
            {
                ApplicationLogger.Log(LoggingLevels.syDetails, Resources.SCS900Strings.Logging_TransferCurrentStationSetupToInstruments);
            }
            else
            {
                ApplicationLogger.Log(LoggingLevels.syDetails, Resources.SCS900Strings.Logging_UnableToGetDataFromInstrument);
            }

            if (!scratchPadData.mcDataValid)
            {
                return false;
            }

            NLLocation inst = new NLLocation(scratchPadData.mcData.dStationEasting, scratchPadData.mcData.dStationNorthing, scratchPadData.mcData.dStationElevation);

            pt = new NLLocation(scratchPadData.mcData.dReferenceEasting, scratchPadData.mcData.dReferenceNorthing, scratchPadData.mcData.dReferenceElevation);

            // Station, height and HA adjustment are all applied before StationSetupValid is
            // checked, so a false result can still leave these values changed.
            SetStationAndBacksight(inst, pt, scratchPadData.mcData.sInstrumentPointName, scratchPadData.mcData.sReferencePointName);

            InstrumentHeight = scratchPadData.mcData.dHi;

            instrumentManager.ActiveConnection.SetCurrentHAAdjust(scratchPadData.mcData.dHACorrection);

            if (!StationSetupValid)
            {
                return false;
            }

            // Runs only once the setup is valid, and uses the station just stored through
            // SetStationAndBacksight.
            SetHAToBacksight(TheInstruments.CurrentStation, NLConstants.NL_MISSING_DOUBLE, false);

            // The scale factor is derived from the station coordinates read from the scratchpad.
            GenerateTsScaleFactorFromProjection(inst);
            return true;
        }


        /// <summary>
        /// Returns null for a null or empty string; otherwise drops the first character before
        /// parsing, so "v4.46" is parsed as "4.46".
        /// </summary>
        private Version ParseFirmwareVersion(string versionText)
        {
            if (string.IsNullOrEmpty(versionText))
            {
                return null;
            }

            versionText = versionText.Substring(1);

            return VersionedComponentItem.VersionFromString(versionText);
        }

        /// <summary>
        /// Adds nothing when there is no active connection or the instrument name is empty. If
        /// either version string is non-empty it adds a versioned item with serial and service
        /// details; otherwise it adds an info item with empty text.
        /// </summary>
        void IComponentObject.GetComponentItems(List<Framework.Utilities.ComponentItem> components)
        {
            InstrumentConnection ic = instrumentManager.ActiveConnection;
            if (ic == null)
            {
                return;
            }

            InstrumentConnection instrument = instrumentManager.ActiveConnection;
            NLFixedTextSmartString name = NLSmartString.FromFixedText(instrument.GetName());

            string firmWareVersion;
            string requiredFirmwareVersion;
            // On the emulator the required version is the reported firmware itself, so the
            // comparison is between two equal values.
            if (TheInstruments.ConnectedToEmulator)
            {
                requiredFirmwareVersion = instrument.GetFirmwareVersion();
                firmWareVersion = requiredFirmwareVersion;
            }
            else
            {
                requiredFirmwareVersion = GetInstrumentModelName(instrument);
                firmWareVersion = instrument.GetFirmwareVersion();
            }

            if (name.IsEmpty())
            {
                return;
            }

            if (requiredFirmwareVersion.Length > 0 || firmWareVersion.Length > 0)
            {
                Version requiredVersion = ParseFirmwareVersion(requiredFirmwareVersion);
                Version installedVersion = ParseFirmwareVersion(firmWareVersion);
                VersionCompare versionComparison = VersionedComponentItem.CompareVersions(installedVersion, requiredVersion);

                ComponentItem newInstrumentComponent = VersionedComponentItem.Create(name, Resources.SCS900Strings.Value_InstrumentsFirmware, NLSmartString.FromFixedText(firmWareVersion), NLSmartString.FromFixedText(requiredFirmwareVersion), versionComparison);
                AddInstrumentDetails(newInstrumentComponent);

                components.Add(newInstrumentComponent);
                return;
            }

            components.Add(InfoComponentItem.Create(name, NLSmartString.Empty));
        }

        /// <summary>
        /// Maps the model group to a fixed required firmware string; Unknown and any group not
        /// listed return an empty string, which GetComponentItems treats as having no requirement.
        /// </summary>
        internal string GetInstrumentModelName(InstrumentConnection ic)
        {
            InstrumentModelGroups instrumentModel = GetInstrumentModelGroup(ic);

            switch (instrumentModel)
            {
                case InstrumentModelGroups.Unknown:
                    return "";

                case InstrumentModelGroups.SPS620:
                case InstrumentModelGroups.SPS720:
                case InstrumentModelGroups.SPS920:
                    return "v4.46";
                case InstrumentModelGroups.OrionHCC:
                    return "v2.53";
                case InstrumentModelGroups.OrionElteza:
                    return "v2.47";
                case InstrumentModelGroups.OrionSurvey:
                case InstrumentModelGroups.OrionUnknownDivision:
                    return "v2.51";
                case InstrumentModelGroups.OrionBC:
                    return "v3.98";
                default:
                    return "";
            }
        }

        /// <summary>
        /// Reads the active connection again and returns without changes if there is none.
        /// </summary>
        private void AddInstrumentDetails(ComponentItem newInstrumentComponent)
        {
            InstrumentConnection ic = instrumentManager.ActiveConnection;
            if (ic == null)
            {
                return;
            }

            string serialNo = ic.GetSerialNumber();

            // MaxValue marks "no service date"; it is only replaced when the capability check
            // passes and GetServiceInfo supplies a date.
            DateTime maintNextDate = DateTime.MaxValue;

            int remainingHoursBeforeMaint = 0;

            if (ic.IsInstrumentCapable(InstrumentCapabilities.syICClk | InstrumentCapabilities.syICDTR | InstrumentCapabilities.syICInfoAPI))
            {
                ic.GetServiceInfo(out maintNextDate, out remainingHoursBeforeMaint);
            }

            if (serialNo.Length > 0)
            {
                newInstrumentComponent.AddSubcomponent(Resources.SCS900Strings.Lbl_SerialNumber, NLSmartString.FromFixedText(serialNo));
            }

            // The service hours are shown only together with a service date, never on their own.
            if (maintNextDate != DateTime.MaxValue)
            {
                newInstrumentComponent.AddSubcomponent(Resources.SCS900Strings.Lbl_NextServiceDate, NLSmartString.From(maintNextDate, "d"));
                newInstrumentComponent.AddSubcomponent(Resources.SCS900Strings.Lbl_ServiceHoursLeft, NLSmartString.From(remainingHoursBeforeMaint, "n0"));
            }
        }

        /// <summary>
        /// Averages the shots into averagedShot, writes the averages and per-shot errors back into
        /// each TsRepShotData, and returns population standard deviations that divide by the shot
        /// count. The result is always true.
        /// </summary>
        public bool ComputeRepetitionShots(List<TsRepShotData> shots, ref TSShotData averagedShot, out double dHorzError, out double dVertError, out double dStdDevHA, out double dStdDevVA, out double dStdDevSD)
        {
            int shotCount = 0;

            bool bIsAngleOnly = false;

            double dSumVd = 0d;
            double dSumHd = 0d;
            double dSumSd = 0d;
            double dSumZa = 0d;

            double dAveVd = 0d;
            double dAveHd = 0d;
            double dAveSd = 0d;
            double dAveVa = 0d;
            double dAveHa = 0d;

            double dZenithAngle = 0d;
            double dAngleRight = 0d;

            for (int shotIndex = 0; shotIndex < shots.Count; shotIndex++)
            {
                TsRepShotData shot = shots[shotIndex];

                ComputeHdVd(ref shot.m_shotData);
                dAngleRight = shot.m_shotData.m_dAngleRight;
                dZenithAngle = shot.m_shotData.m_dZenithAngle;
                // The value from the last shot in the list decides whether the whole set is
                // handled as angle-only.
                bIsAngleOnly = shot.m_shotData.m_bAngleOnly;

                // The running horizontal-angle mean is updated incrementally. For example, with
                // shotCount 2, mean 1.0 and a new angle 1.3, the mean becomes (1.0 * 2 + 1.3) / 3
                // = 1.1. NormalizeAngles adjusts the pair first, and Mod2PI keeps the result in
                // the full-circle range.
                NLMath.NormalizeAngles(ref dAveHa, ref dAngleRight);
                dAveHa = NLMath.Mod2PI((dAveHa * shotCount + dAngleRight) / (shotCount + 1));

                dSumZa += dZenithAngle;
                dSumSd += shot.m_shotData.m_dSlopeDistance;
                dSumHd += shot.m_shotData.m_dHorizontalDistance;
                dSumVd += shot.m_shotData.m_dVerticalDistance;
                shotCount++;
            }

            dAveHa = NLMath.Mod2PI(dAveHa);

            dAveVa = dSumZa / shotCount;
            dAveSd = dSumSd / shotCount;
            dAveHd = dSumHd / shotCount;
            dAveVd = dSumVd / shotCount;

            // The raw and corrected fields get the same averaged values, and ComputeHdVd then
            // derives the averaged shot's distances from them.
            averagedShot.m_dAngleRight = averagedShot.m_dRawAngleRight = dAveHa;
            averagedShot.m_dZenithAngle = averagedShot.m_dRawZenithAngle = dAveVa;
            averagedShot.m_dSlopeDistance = averagedShot.m_dRawSlopeDistance = dAveSd;
            averagedShot.m_shotTimeInUTC = DateTime.UtcNow;
            averagedShot.m_shotTimeTickCount = NLHelpers.SafeGetTickCount();
            averagedShot.m_bIsInDRMode = IsInDRMode;
            averagedShot.m_bValidData = true;
            ComputeHdVd(ref averagedShot);

            double dSumSquareHa = 0d;
            double dSumSquareVa = 0d;
            double dSumSquareSd = 0d;
            double dSumSquareHoriDiff = 0d;
            double dSumSquareVertDiff = 0d;

            for (int index = 0; index < shots.Count(); index++)
            {
                TsRepShotData shot = shots[index];

                shot.m_dAveragedHA = dAveHa;
                shot.m_dAveragedVA = dAveVa;
                shot.m_dAveragedSD = dAveSd;

                double dShotHa = shot.m_shotData.m_dAngleRight;
                double dShotVa = shot.m_shotData.m_dZenithAngle;

                // The averaged angle is passed by reference and may be adjusted against each shot
                // before the difference is taken.
                NLMath.NormalizeAngles(ref dShotHa, ref dAveHa);
                shot.m_dErrorHA = NLMath.Abs(dShotHa - dAveHa);

                NLMath.NormalizeAngles(ref dShotVa, ref dAveVa);
                shot.m_dErrorVA = NLMath.Abs(dShotVa - dAveVa);

                if (bIsAngleOnly)
                {
                    // For angle-only shots the slope-distance error is stored as the missing-value
                    // constant instead of a difference.
                    shot.m_dErrorSD = NLConstants.NL_MISSING_DOUBLE;
                }
                else
                {
                    shot.m_dErrorSD = NLMath.Abs(shot.m_shotData.m_dSlopeDistance - dAveSd);
                }

                double dHoriDiff = NLMath.Abs(shot.m_shotData.m_dHorizontalDistance - dAveHd);
                double dVertDiff = NLMath.Abs(shot.m_shotData.m_dVerticalDistance - dAveVd);

                dSumSquareHa += shot.m_dErrorHA * shot.m_dErrorHA;
                dSumSquareVa += shot.m_dErrorVA * shot.m_dErrorVA;
                dSumSquareSd += shot.m_dErrorSD * shot.m_dErrorSD;
                dSumSquareHoriDiff += dHoriDiff * dHoriDiff;
                dSumSquareVertDiff += dVertDiff * dVertDiff;
            }

            dStdDevHA = Math.Sqrt(dSumSquareHa / shotCount);
            dStdDevVA = Math.Sqrt(dSumSquareVa / shotCount);
            dStdDevSD = Math.Sqrt(dSumSquareSd / shotCount);

            if (bIsAngleOnly)
            {
                // For angle-only sets, the returned slope deviation and the local average slope
                // distance are both replaced with the missing-value constant. Because dAveSd is
                // changed here, the perturbed shot below is built from that constant as well.
                dAveSd = NLConstants.NL_MISSING_DOUBLE;
                dStdDevSD = NLConstants.NL_MISSING_DOUBLE;
            }

            // Both shots are projected from this same fixed start point, so only the difference
            // between the resulting points is used.
            NLLocation startPt = new NLLocation(5000.0, 5000.0, 100.0);

            NLLocation averagedPt = TheInstruments.CalculateNextPtFromShot(startPt, averagedShot, 0d, 0d);

            // This second shot is the averaged shot shifted by one standard deviation in each of
            // angle right, zenith angle and slope distance.
            TSShotData newShot2 = new TSShotData();
            newShot2.m_dRawAngleRight = dAveHa + dStdDevHA;
            newShot2.m_dRawZenithAngle = dAveVa + dStdDevVA;
            newShot2.m_dRawSlopeDistance = dAveSd + dStdDevSD;
            newShot2.m_bIsInDRMode = IsInDRMode;
            newShot2.m_bValidData = true;
            ComputeHdVd(ref newShot2);

            NLLocation newPt = TheInstruments.CalculateNextPtFromShot(startPt, newShot2, 0d, 0d);

            // The horizontal error is the Inverse result between the averaged point and the
            // shifted point; the vertical error is the absolute difference of their z values.
            dHorzError = averagedPt.Inverse(newPt);

            dVertError = NLMath.Abs(newPt.z - averagedPt.z);

            return true;
        }
    }
}
