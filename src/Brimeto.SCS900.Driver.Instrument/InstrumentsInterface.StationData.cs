/*
 * Builds stake-out direction text and horizontal/vertical differences between two locations, and
 * keeps the station setup records: one at-station record plus an ordered list of backsight
 * records. ResetStationData clears both, SetAtStationData and UpdateAtStationHI fill the
 * at-station record, and AddResectionShots turns resection shots into backsight records through
 * AddBacksightStationData, adding the reference shot last. AddBacksightStationDataAtHead takes its
 * timing from the at-station record's raw data, so that data must be set first.
 */
namespace Brimeto.SCS900.Driver.Instrument {
	public partial class InstrumentsInterface : Brimeto.SCS900.Framework.Position.IPositionInterface, Brimeto.SCS900.Framework.Utilities.IComponentObject {
		/// <summary>
		/// Returns text with a near/far part and a left/right part, computed from the source,
		/// instrument and target locations. The instrument location comes from the current station
		/// when setup is valid, otherwise from the setup helper, and otherwise stays invalid. An
		/// invalid source or a null target gives an empty string.
		/// </summary>
		public Brimeto.Notelib.NLSmartString GetTSDirectionText(Brimeto.Notelib.NLLocation sourceLoc, Brimeto.Notelib.NLLocation targetLoc) {
			Brimeto.Notelib.NLSmartString inOutText = default(Brimeto.Notelib.NLSmartString);
			Brimeto.Notelib.NLSmartString leftRightText;
			Brimeto.Notelib.NLLocation instrumentLoc = Brimeto.Notelib.NLLocation.GetInvalidLoc();
			if (StationSetupValid) {
				instrumentLoc = CurrentStation.Location;
			} else if (GetTsSetupHelper() != null) {
				instrumentLoc = GetTsSetupHelper().GetInstrumentLoc();
			}
			if (sourceLoc == null || !sourceLoc.IsValid()) {
				return Brimeto.Notelib.NLSmartString.Empty;
			}
			double dInOut = Brimeto.Notelib.NLConstants.NL_MISSING_DOUBLE;
			double dLeftRight = Brimeto.Notelib.NLConstants.NL_MISSING_DOUBLE;
			if (targetLoc == null) {
				return Brimeto.Notelib.NLSmartString.Empty;
			}
			// For an invalid target both distances stay missing and are still formatted, because a
			// missing value is never treated as negative and falls to the come-near and go-right
			// labels.
			if (targetLoc.IsValid()) {
				Brimeto.Notelib.NLMath.ComputeDownAndOut(sourceLoc, instrumentLoc, targetLoc, out dInOut, out dLeftRight);
			}
			Brimeto.SCS900.Framework.Converter.DoubleFormatTypes formatType = Brimeto.SCS900.Framework.Converter.DoubleFormatTypes.Distance;
			// A negative value picks the go-far label and shows its magnitude, so -1.2 reads as go
			// far 1.2; zero and positive values pick come near.
			if (dInOut < 0d && dInOut != Brimeto.Notelib.NLConstants.NL_MISSING_DOUBLE) {
				dInOut = Brimeto.Notelib.NLMath.Abs(dInOut);
				inOutText = Brimeto.SCS900.Resources.SCS900Strings.ValueLabelWithValueFormat(Brimeto.SCS900.Resources.SCS900Strings.Lbl_GoFar, Brimeto.SCS900.Framework.Converter.Formatters.Instance.GetDoubleFormatter(formatType).ToString(dInOut, false, false));
			} else {
				inOutText = Brimeto.SCS900.Resources.SCS900Strings.ValueLabelWithValueFormat(Brimeto.SCS900.Resources.SCS900Strings.Lbl_ComeNear, Brimeto.SCS900.Framework.Converter.Formatters.Instance.GetDoubleFormatter(formatType).ToString(dInOut, false, false));
			}
			// Outside remote mode the sign is flipped before a label is chosen, so an offset of
			// 0.5 reads as go left 0.5 there and go right 0.5 in remote mode.
			if (dLeftRight != Brimeto.Notelib.NLConstants.NL_MISSING_DOUBLE && !IsInRemoteMode()) {
				dLeftRight = -dLeftRight;
			}
			if (dLeftRight < 0d && dLeftRight != Brimeto.Notelib.NLConstants.NL_MISSING_DOUBLE) {
				dLeftRight = Brimeto.Notelib.NLMath.Abs(dLeftRight);
				leftRightText = Brimeto.SCS900.Resources.SCS900Strings.ValueLabelWithValueFormat(Brimeto.SCS900.Resources.SCS900Strings.Lbl_GoLeft, Brimeto.SCS900.Framework.Converter.Formatters.Instance.GetDoubleFormatter(formatType).ToString(dLeftRight, false, false));
			} else {
				leftRightText = Brimeto.SCS900.Resources.SCS900Strings.ValueLabelWithValueFormat(Brimeto.SCS900.Resources.SCS900Strings.Lbl_GoRight, Brimeto.SCS900.Framework.Converter.Formatters.Instance.GetDoubleFormatter(formatType).ToString(dLeftRight, false, false));
			}
			return Brimeto.SCS900.Resources.SCS900Strings.Lbl_ComeGoFormat(inOutText, leftRightText);
		}
		/// <summary>
		/// Horizontal difference comes from Inverse. The vertical difference is computed only when
		/// both locations are 3D and stays missing otherwise. If either location is invalid, both
		/// outputs are missing.
		/// </summary>
		public void ComputeRms(Brimeto.Notelib.NLLocation actualLoc, Brimeto.Notelib.NLLocation designLoc, out double dRmsHorizontal, out double dRmsVertical) {
			if (!designLoc.IsValid() || !actualLoc.IsValid()) {
				dRmsHorizontal = Brimeto.Notelib.NLConstants.NL_MISSING_DOUBLE;
				dRmsVertical = Brimeto.Notelib.NLConstants.NL_MISSING_DOUBLE;
				return;
			}
			dRmsHorizontal = designLoc.Inverse(actualLoc);
			dRmsVertical = Brimeto.Notelib.NLConstants.NL_MISSING_DOUBLE;
			if (designLoc.Is3d() && actualLoc.Is3d()) {
				designLoc.VerticalDistance(actualLoc, out dRmsVertical);
			}
		}
		public void ResetStationData() {
			// Replaces the at-station record with a fresh one rather than clearing its fields, and
			// empties the backsight list.
			m_atStationData = new InstrumentsInterface.TsStationData();
			m_backsightStationDataList.Clear();
		}
		public void SetAtStationData(Brimeto.SCS900.Framework.Data.jobPointRecType eRecordType, Brimeto.SCS900.Framework.Data.jobPointSubType eRecordSubType, string ptName, string ptCode, Brimeto.Notelib.NLLocation designLoc, Brimeto.SCS900.Framework.Position.TsDeviceData rawData) {
			m_atStationData.m_eRecordType = eRecordType;
			m_atStationData.m_eRecordSubType = eRecordSubType;
			m_atStationData.m_sPointName = ptName;
			m_atStationData.m_sPointCode = ptCode;
			m_atStationData.m_designLoc = designLoc;
			m_atStationData.m_rawPosData = rawData;
			// The target height is taken from the current instrument height at call time;
			// UpdateAtStationHI can change it later.
			m_atStationData.m_dTargetHt = InstrumentHeight;
		}
		public void UpdateAtStationHI(double dInstrumentHeight) {
			if (m_atStationData != null) {
				m_atStationData.m_dTargetHt = dInstrumentHeight;
			}
		}
		/// <summary>
		/// Walks the list from last to first, so non-reference shots are appended in reverse order.
		/// The shot whose control point name matches the setup helper's reference point is held
		/// back and appended last with the ReferencePoint subtype, ignoring its own subtype. If
		/// none matches, that final record is built from a default Backsight shot with empty
		/// locations.
		/// </summary>
		public void AddResectionShots(System.Collections.Generic.List<ResectionShot> resectionShotList, bool bIgnoreShotsNotUseInCalc) {
			ResectionShot refShot = new ResectionShot(ResectionShotType.Backsight);
			Brimeto.Notelib.NLLocation refTargetLoc = new Brimeto.Notelib.NLLocation();
			Brimeto.Notelib.NLLocation refMeasuredLoc = new Brimeto.Notelib.NLLocation();
			ShotPrismInfo refPrismInfo = new ShotPrismInfo();
			// Shots are changed in place, so passing the same shots again subtracts the horizontal
			// angle offset a second time.
			for (int index = resectionShotList.Count - 1; index >= 0; index--) {
				ResectionShot shot = resectionShotList[index];
				Brimeto.SCS900.Framework.Data.jobPointSubType eSubType = shot.ShotType == ResectionShotType.Backsight
					? Brimeto.SCS900.Framework.Data.jobPointSubType.BacksightPoint
					: Brimeto.SCS900.Framework.Data.jobPointSubType.ResectionPoint;
				Brimeto.Notelib.NLLocation targetLoc = new Brimeto.Notelib.NLLocation();
				Brimeto.Notelib.NLLocation measuredLoc = new Brimeto.Notelib.NLLocation();
				ShotPrismInfo prismInfo = new ShotPrismInfo();
				// Skipped shots keep their raw angles unchanged, because the offset is applied
				// only after this check.
				if (bIgnoreShotsNotUseInCalc && !shot.UseInCalc) {
					continue;
				}
				// Angle-only shots keep the target location but leave the measured location as an
				// empty new location.
				if (shot.AngleOnly) {
					eSubType = Brimeto.SCS900.Framework.Data.jobPointSubType.AngleOnlyPoint;
					targetLoc = shot.TargetLoc;
				} else {
					targetLoc = shot.TargetLoc;
					measuredLoc = shot.MeasuredLoc;
				}
				// Turning off horizontal distance blanks x and y but keeps z. Turning off vertical
				// distance blanks z but keeps x and y. With both off, all three coordinates end up
				// missing.
				if (!shot.UseHD) {
					targetLoc = new Brimeto.Notelib.NLLocation(Brimeto.Notelib.NLConstants.NL_MISSING_DOUBLE, Brimeto.Notelib.NLConstants.NL_MISSING_DOUBLE, targetLoc.z);
					measuredLoc = new Brimeto.Notelib.NLLocation(Brimeto.Notelib.NLConstants.NL_MISSING_DOUBLE, Brimeto.Notelib.NLConstants.NL_MISSING_DOUBLE, measuredLoc.z);
				}
				if (!shot.UseVD) {
					targetLoc = new Brimeto.Notelib.NLLocation(targetLoc.x, targetLoc.y, Brimeto.Notelib.NLConstants.NL_MISSING_DOUBLE);
					measuredLoc = new Brimeto.Notelib.NLLocation(measuredLoc.x, measuredLoc.y, Brimeto.Notelib.NLConstants.NL_MISSING_DOUBLE);
				}
				// The setup helper's horizontal angle offset is removed from the main raw angle
				// and from every repeated shot below, with each result wrapped by Mod2PI.
				shot.PositionRawData.ShotData.m_dRawAngleRight = Brimeto.Notelib.NLMath.Mod2PI(shot.PositionRawData.ShotData.m_dRawAngleRight - m_setupHelper.GetHAOffset());
				if (shot.ControlPointName == m_setupHelper.GetRefPtName()) {
					refShot = shot;
					refTargetLoc = targetLoc;
					refMeasuredLoc = measuredLoc;
					refPrismInfo = shot.PrismInfo;
					// Each repeated shot is read, adjusted and written back to its index, so the
					// list holds the adjusted values.
					for (int shotIndex = 0; shotIndex < shot.m_shotDataList.Count; shotIndex++) {
						Brimeto.SCS900.Framework.Position.TsRepShotData repShot = shot.m_shotDataList[shotIndex];
						repShot.m_shotData.m_dRawAngleRight = Brimeto.Notelib.NLMath.Mod2PI(repShot.m_shotData.m_dRawAngleRight - m_setupHelper.GetHAOffset());
						shot.m_shotDataList[shotIndex] = repShot;
					}
				} else {
					prismInfo = shot.PrismInfo;
					for (int shotIndex = 0; shotIndex < shot.m_shotDataList.Count; shotIndex++) {
						Brimeto.SCS900.Framework.Position.TsRepShotData repShot = shot.m_shotDataList[shotIndex];
						repShot.m_shotData.m_dRawAngleRight = Brimeto.Notelib.NLMath.Mod2PI(repShot.m_shotData.m_dRawAngleRight - m_setupHelper.GetHAOffset());
						shot.m_shotDataList[shotIndex] = repShot;
					}
					AddBacksightStationData(Brimeto.SCS900.Framework.Data.jobPointRecType.Resection, eSubType, shot.ControlPointName, shot.ControlPointCode, measuredLoc, targetLoc, shot.PositionRawData, shot.HR, shot.m_shotDataList, prismInfo, shot.DRTargetOffset);
				}
			}
			AddBacksightStationData(Brimeto.SCS900.Framework.Data.jobPointRecType.Resection, Brimeto.SCS900.Framework.Data.jobPointSubType.ReferencePoint, refShot.ControlPointName, refShot.ControlPointCode, refMeasuredLoc, refTargetLoc, refShot.PositionRawData, refShot.HR, refShot.m_shotDataList, refPrismInfo, refShot.DRTargetOffset);
		}
		/// <summary>
		/// Appends to the end of the backsight list. The target location is stored as the record's
		/// design location. The shot list is stored by reference, so later changes to that list
		/// show in the record.
		/// </summary>
		public void AddBacksightStationData(Brimeto.SCS900.Framework.Data.jobPointRecType eRecordType, Brimeto.SCS900.Framework.Data.jobPointSubType eRecordSubType, string ptName, string ptCode, Brimeto.Notelib.NLLocation measuredLoc, Brimeto.Notelib.NLLocation targetLoc, Brimeto.SCS900.Framework.Position.TsDeviceData rawData, double dTargetHt, System.Collections.Generic.List<Brimeto.SCS900.Framework.Position.TsRepShotData> shotList, ShotPrismInfo prismInfo, double DROffset) {
			InstrumentsInterface.TsStationData stationData = new InstrumentsInterface.TsStationData();
			stationData.m_eRecordType = eRecordType;
			stationData.m_eRecordSubType = eRecordSubType;
			stationData.m_sPointName = ptName;
			stationData.m_sPointCode = ptCode;
			stationData.m_measuredLoc = measuredLoc;
			stationData.m_designLoc = targetLoc;
			stationData.m_rawPosData = rawData;
			stationData.m_dTargetHt = dTargetHt;
			stationData.m_shotPrismInfo = prismInfo;
			stationData.m_shotDataList = shotList;
			stationData.m_dDRTargetOffset = DROffset;
			m_backsightStationDataList.Add(stationData);
		}
		/// <summary>
		/// Makes a minimal backsight record that has no design location, prism info, shot list or
		/// offset, and inserts it at index 0 so it comes before every other backsight record.
		/// </summary>
		public void AddBacksightStationDataAtHead(Brimeto.SCS900.Framework.Data.jobPointRecType eRecordType, Brimeto.SCS900.Framework.Data.jobPointSubType eRecordSubType, string ptName, string ptCode, Brimeto.Notelib.NLLocation measuredLoc, Brimeto.SCS900.Framework.Position.TsDeviceData rawData, double dTargetHt) {
			// The shot time is set 1 ms after the at-station shot with the same tick count, so
			// this record is timed just after the station. This reads the at-station raw data,
			// which SetAtStationData supplies.
			rawData.ShotData.m_shotTimeInUTC = m_atStationData.m_rawPosData.ShotData.m_shotTimeInUTC.AddMilliseconds(1d);
			rawData.ShotData.m_shotTimeTickCount = m_atStationData.m_rawPosData.ShotData.m_shotTimeTickCount;
			InstrumentsInterface.TsStationData stationData = new InstrumentsInterface.TsStationData();
			stationData.m_eRecordType = eRecordType;
			stationData.m_eRecordSubType = eRecordSubType;
			stationData.m_sPointName = ptName;
			stationData.m_sPointCode = ptCode;
			stationData.m_measuredLoc = measuredLoc;
			stationData.m_rawPosData = rawData;
			stationData.m_dTargetHt = dTargetHt;
			m_backsightStationDataList.Insert(0, stationData);
		}
	}
}
