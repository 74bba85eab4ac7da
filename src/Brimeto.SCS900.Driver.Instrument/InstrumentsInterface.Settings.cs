using System;
using System.Collections.Generic;
using System.Drawing;
using Brimeto.SCS900.Framework;
using Brimeto.SCS900.Framework.Converter;
using Brimeto.SCS900.Framework.Data;
using Brimeto.SCS900.Framework.Position;
using Brimeto.SCS900.Framework.Utilities;
using Brimeto.SCS900.Framework.Workflow;
using Brimeto.SCS900.Framework.WorkflowArgs;
using Brimeto.SCS900.Resources;
using Brimeto.SCS900.Driver.Instrument.Workflows;
using static Brimeto.SCS900.Driver.Instrument.InstrumentAPIWrapper;

namespace Brimeto.SCS900.Driver.Instrument
{
	/// <summary>
	/// Provides all instrument functionality for a specific instrument driver.
	/// </summary>
	public partial class InstrumentsInterface : IPositionInterface, IComponentObject
	{
		/// <summary>
		/// This function writes all station measurement data (after a survey is complete)
		/// to store it in the Environment
		/// </summary>
		/// <param name="bIsNetworkMeasurment"></param>
		/// <param name="bTraversemeasurement"></param>		
		public void WriteStationDataRecord(bool bIsNetworkMeasurment, bool bTraversemeasurement)
		{
			// Marks fields that have no value. The DR target offset check below compares against
			// this exact constant.
			const double dNullValue = -9.99e+27;

			ITsSetupRecord theTsSetupRecord = null;
			if (!bTraversemeasurement)
			{
				theTsSetupRecord = m_theShapeObjectDB.CreateTsStationSetupRecord();
			}
			else
			{
				// Traverse setups append to the most recent traverse group.
				int nTsSetupIndex = m_theShapeObjectDB.NumberOfTsTraverseSetupGroups - 1;
				theTsSetupRecord = m_theShapeObjectDB.CreateTsTraverseSetupRecord(nTsSetupIndex);
			}

			// If no record is created nothing is written and m_setupHelper is not reset.
			if (theTsSetupRecord == null)
				return;

			JOB_OPERATOR_INFO operatorInfo = new JOB_OPERATOR_INFO
			{
				wzName = string.Empty,
				eLevel = jobOperatorLevels.Jol_Advanced
			};

			theTsSetupRecord.SaveAttributesToTsSetupRecord(TsSetupDataAttributes.OperatorInfo, operatorInfo);

			JOB_WORKORDER_INFO workOrderInfo = new JOB_WORKORDER_INFO();
			workOrderInfo.wzWOName = Brimeto.SCS900.Framework.WorkflowArgs.OpenWOWorkflowArgs.SelectedWorkOrder.StringValue;

			theTsSetupRecord.SaveAttributesToTsSetupRecord(TsSetupDataAttributes.WorkOrderInfo, workOrderInfo);

			// Atmosphere and network-measurement settings are stored only for network
			// measurements. With a custom PPM, pressure and temperature are written as the null
			// marker and the custom PPM replaces the calculated one.
			if ((bIsNetworkMeasurment == true))
			{
				JOB_ATMOSPHERE_INFO atm = new JOB_ATMOSPHERE_INFO
				{
					dPressure = (AtmosphericCorrectionsArgs.LastIsCustomPPM.BoolValue) ? dNullValue :
					AtmosphericCorrectionsArgs.LastPressure.DoubleValue,
					dTemperature = AtmosphericCorrectionsArgs.LastIsCustomPPM.BoolValue ? dNullValue :
					AtmosphericCorrectionsArgs.LastTemperature.DoubleValue,
					dPPM = (AtmosphericCorrectionsArgs.LastIsCustomPPM.BoolValue) ?
					AtmosphericCorrectionsArgs.LastCustomPPM.IntValue : AtmosphericCorrectionsArgs.LastCalculatedPPM.IntValue
				};

				theTsSetupRecord.SaveAttributesToTsSetupRecord(TsSetupDataAttributes.TsAtmosphereInfo, atm);

				JOB_NETWORK_MEASUREMENT_INFO netwrkMsrInfo = new JOB_NETWORK_MEASUREMENT_INFO
				{
					iFaceOrder = (ushort)(NetworkMeasurementSettingsArgs.FaceOrder.IntValue),
					iRoundOrder = (ushort)(NetworkMeasurementSettingsArgs.RoundOrder.IntValue),
					iNumRounds = (ushort)(NetworkMeasurementSettingsArgs.NumberOfRounds.IntValue),
					dHATol = NetworkMeasurementSettingsArgs.StdDevAngleTol.DoubleValue,
					dHDTol = NetworkMeasurementSettingsArgs.StdDevDistanceTol.DoubleValue
				};

				theTsSetupRecord.SaveAttributesToTsSetupRecord(TsSetupDataAttributes.TsNetworkMeasurementInfo, netwrkMsrInfo);
			}

			// Instrument identity and accuracy are stored only while an instrument is connected.
			if (instrumentManager.ActiveConnection != null)
			{
				JOB_TOTAL_STATION_INFO tsInfo = new JOB_TOTAL_STATION_INFO
				{
					wzModel = instrumentManager.ActiveConnection.GetName(),
					wzSerialNumber = instrumentManager.ActiveConnection.GetSerialNumber(),
					wzFirmwareVersion = instrumentManager.ActiveConnection.GetFirmwareVersion()
				};

				ANGLEACCURACY anglAccuracy = new ANGLEACCURACY();
				instrumentManager.ActiveConnection.GetAngleAccuracy(ref anglAccuracy);

				// An invalid angle accuracy is stored as an empty string.
				string sHorzTSAngleAccy = (anglAccuracy.bIsValid) ? Formatters.Instance.GetDoubleFormatter(DoubleFormatTypes.AccAngleInSecPrecRound0).
				ToString(anglAccuracy.dAngleAccuracyHA).ToString() : string.Empty;

				string sVertTSAngleAccy = (anglAccuracy.bIsValid) ? Formatters.Instance.GetDoubleFormatter(DoubleFormatTypes.AccAngleInSecPrecRound0).
				ToString(anglAccuracy.dAngleAccuracyVA).ToString() : string.Empty;

				tsInfo.wzHorzAngleAccuracy = sHorzTSAngleAccy;
				tsInfo.wzVertAngleAccuracy = sVertTSAngleAccy;

				theTsSetupRecord.SaveAttributesToTsSetupRecord(TsSetupDataAttributes.TSInfo, tsInfo);

				JOB_TOTAL_STATION_ACCURACY tsAccuracy = new JOB_TOTAL_STATION_ACCURACY();
				EDMACCURACY TsEDMAccuracy = new EDMACCURACY();
				instrumentManager.ActiveConnection.GetAngleAccuracy(ref anglAccuracy);
				instrumentManager.ActiveConnection.GetEDMAccuracy(ref TsEDMAccuracy);
				// The accuracy record is written only when both the angle and the EDM accuracies
				// are valid.
				if ((anglAccuracy.bIsValid) && (TsEDMAccuracy.bIsValid))
				{
					tsAccuracy.dHorzAngleAccuracy = anglAccuracy.dAngleAccuracyHA;
					tsAccuracy.dVertAngleAccuracy = anglAccuracy.dAngleAccuracyVA;
					tsAccuracy.dPrismSingleEDMAccuracyPPM = TsEDMAccuracy.dPrismSingleEDMAccuracyPPM;
					tsAccuracy.dPrismContinuousEDMAccuracyPPM = TsEDMAccuracy.dPrismContinuousEDMAccuracyPPM;
					tsAccuracy.dDRSingleEDMAccuracyPPM = TsEDMAccuracy.dDRSingleEDMAccuracyPPM;
					tsAccuracy.dDRContinuousEDMAccuracyMM = TsEDMAccuracy.dDRContinuousEDMAccuracyMM;

					tsAccuracy.dPrismTrackingEDMAccuracyPPM = TsEDMAccuracy.dPrismTrackingEDMAccuracyPPM;
					tsAccuracy.dDRContinuousEDMAccuracyPPM = TsEDMAccuracy.dDRContinuousEDMAccuracyPPM;
					tsAccuracy.dPrismSingleEDMAccuracyMM = TsEDMAccuracy.dPrismSingleEDMAccuracyMM;
					tsAccuracy.dDRTrackingEDMAccuracyPPM = TsEDMAccuracy.dDRTrackingEDMAccuracyPPM;
					tsAccuracy.dPrismContinuousEDMAccuracyMM = TsEDMAccuracy.dPrismContinuousEDMAccuracyMM;
					tsAccuracy.dPrismTrackingEDMAccuracyMM = TsEDMAccuracy.dPrismTrackingEDMAccuracyMM;
					tsAccuracy.dDRTrackingEDMAccuracyMM = TsEDMAccuracy.dDRTrackingEDMAccuracyMM;
					tsAccuracy.dDRSingleEDMAccuracyMM = TsEDMAccuracy.dDRSingleEDMAccuracyMM;

					theTsSetupRecord.SaveAttributesToTsSetupRecord(TsSetupDataAttributes.TsAccuracy, tsAccuracy);
				}
			}

			//Save the Index of the backsight station data in the traverse.
			if ((WorkflowArgs.TsSetupArgs.TraverseStationSetupRecordIndex).IsValid)
			{
				theTsSetupRecord.SetTsTraverseSetupRecordIndex(WorkflowArgs.TsSetupArgs.TraverseStationSetupRecordIndex.IntValue);
			}

			//Save the count of points in traverse including station point
			theTsSetupRecord.SaveAttributesToTsSetupRecord(TsSetupDataAttributes.TsSetupPointCount, m_backsightStationDataList.Count + 1);

			//Save the Setup of At Station
			JOB_TS_SETUP_POINT tsSetupPoint = new JOB_TS_SETUP_POINT()
			{
				ePointRecType = m_atStationData.m_eRecordType
			};

			//Fill Rec Sub Type and Precision Type
			tsSetupPoint.ePointRecSubType = m_atStationData.m_eRecordSubType;
			// The station point is never shot, so it is always Rough and its measured position,
			// raw observations and target height hold the null marker.
			tsSetupPoint.ePointPrecisionType = jobPrecisionType.Jpt_Rough;

			//Fill Point Id and Description
			tsSetupPoint.wzPointName = m_atStationData.m_sPointName;
			tsSetupPoint.wzPointDescription = m_atStationData.m_sPointCode;

			//Fill Designed Location
			tsSetupPoint.dDesignN = m_atStationData.m_designLoc.y;
			tsSetupPoint.dDesignE = m_atStationData.m_designLoc.x;
			tsSetupPoint.dDesignElv = m_atStationData.m_designLoc.z;

			//Initialize Measured Location
			tsSetupPoint.dMeasuredN = dNullValue;
			tsSetupPoint.dMeasuredE = dNullValue;
			tsSetupPoint.dMeasuredElv = dNullValue;

			//Initialize raw observations
			tsSetupPoint.dHA = dNullValue;
			tsSetupPoint.dVA = dNullValue;
			tsSetupPoint.dSD = dNullValue;

			//Initialize Target Height
			tsSetupPoint.dTargetHeight = dNullValue;

			//Fill Instrument Height
			tsSetupPoint.dInstrumentHeight = m_atStationData.m_dTargetHt;

			//Fill GPS Time
			DateTime atTime = m_atStationData.m_rawPosData.ShotData.m_shotTimeInUTC;
			// The UTC shot time is converted to local time before being stored in gpsTime.
			SYSTEMTIME gpsTime = new SYSTEMTIME(atTime.ToLocalTime());
			tsSetupPoint.gpsTime = gpsTime;

			//Save the whole thing
			theTsSetupRecord.SaveTsStationSetupPoint(TsSetupDataAttributes.TsSetupPoint, 0, tsSetupPoint, 0);

			//Save the backsight points
			for (int nIndex = 0; nIndex < m_backsightStationDataList.Count; nIndex++)
			{
				// tsSetupPoint is reused from the station point. Every field must be reassigned on
				// each pass, or values leak from the previous point.
				TsStationData backsightData = m_backsightStationDataList[nIndex];
				List<TsRepShotData> shotDataList = backsightData.m_shotDataList;

				//Fill Point Record Type and Sub Type
				tsSetupPoint.ePointRecType = backsightData.m_eRecordType;
				tsSetupPoint.ePointRecSubType = backsightData.m_eRecordSubType;

				//Fill Rec Precision Type
				bool bIsInDRMode = backsightData.m_rawPosData.ShotData.m_bIsInDRMode;
				// Points with repetition shots are Precise, others Rough. The DR variants are
				// chosen from the raw shot's DR flag.
				if (shotDataList.Count > 0)
				{
					tsSetupPoint.ePointPrecisionType = bIsInDRMode ?
						jobPrecisionType.Jpt_PreciseDirectReflectless : jobPrecisionType.Jpt_Precise;
				}
				else
				{
					tsSetupPoint.ePointPrecisionType = bIsInDRMode ?
						jobPrecisionType.Jpt_RoughDirectReflectless : jobPrecisionType.Jpt_Rough;
				}

				tsSetupPoint.wzPointName = backsightData.m_sPointName;
				tsSetupPoint.wzPointDescription = backsightData.m_sPointCode;
				tsSetupPoint.dDesignN = backsightData.m_designLoc.y;
				tsSetupPoint.dDesignE = backsightData.m_designLoc.x;
				tsSetupPoint.dDesignElv = backsightData.m_designLoc.z;
				tsSetupPoint.dMeasuredN = backsightData.m_measuredLoc.y;
				tsSetupPoint.dMeasuredE = backsightData.m_measuredLoc.x;
				tsSetupPoint.dMeasuredElv = backsightData.m_measuredLoc.z;

				tsSetupPoint.dHA = backsightData.m_rawPosData.ShotData.m_dRawAngleRight;
				tsSetupPoint.dVA = backsightData.m_rawPosData.ShotData.m_dRawZenithAngle;
				tsSetupPoint.dSD = backsightData.m_rawPosData.ShotData.m_dRawSlopeDistance;

				//Ht used for caclulation
				tsSetupPoint.dTargetHeight = backsightData.m_dTargetHt;
				tsSetupPoint.dInstrumentHeight = m_atStationData.m_dTargetHt;

				//Fill Point Timestamp in the station setup
				DateTime time = backsightData.m_rawPosData.ShotData.m_shotTimeInUTC;
				gpsTime = new SYSTEMTIME(time.ToLocalTime());
				tsSetupPoint.gpsTime = gpsTime;

				theTsSetupRecord.SaveTsStationSetupPoint(
					TsSetupDataAttributes.TsSetupPoint, (nIndex + 1), tsSetupPoint, shotDataList.Count);

				bool bIsSetupSubType = (tsSetupPoint.ePointRecSubType == jobPointSubType.Jps_DirectFace1Setup)
					|| (tsSetupPoint.ePointRecSubType == jobPointSubType.Jps_IndirectFaceL1Setup)
					|| (tsSetupPoint.ePointRecSubType == jobPointSubType.Jps_DirectFace2Setup)
					|| (tsSetupPoint.ePointRecSubType == jobPointSubType.Jps_IndirectFaceL2Setup)
					|| (tsSetupPoint.ePointRecSubType == jobPointSubType.Jps_DirectFace1WithOffsetSetupPoint);

				// DR points store only a target offset, and only for setup subtypes with an offset
				// set. Prism points with a setup subtype store prism data instead, plus extra
				// target data when TargetInfo is present.
				if ((tsSetupPoint.ePointPrecisionType == jobPrecisionType.Jpt_RoughDirectReflectless)
					|| (tsSetupPoint.ePointPrecisionType == jobPrecisionType.Jpt_PreciseDirectReflectless))
				{
					if (bIsSetupSubType && (backsightData.m_dDRTargetOffset != dNullValue))
					{
						JOB_TS_SETUP_POINT_DRTARGET_OFFSET drOffsetTarget =
							new JOB_TS_SETUP_POINT_DRTARGET_OFFSET
							{
								dOffset = backsightData.m_dDRTargetOffset
							};

						theTsSetupRecord.SaveTsSetupDrTargetOffset(
						TsSetupDataAttributes.TsDRTargetOffset, (nIndex + 1), drOffsetTarget);
					}
				}
				else if (bIsSetupSubType)
				{
					JOB_TS_SETUP_POINT_TARGET_INFO pointTarget = new JOB_TS_SETUP_POINT_TARGET_INFO();

					pointTarget.ePrismType = backsightData.m_shotPrismInfo.ePrismType;
					pointTarget.dPrismConstant = backsightData.m_shotPrismInfo.dPrismConstant;
					pointTarget.dPrismOffset = backsightData.m_shotPrismInfo.dPrismOffset;
					pointTarget.dTargetHeight = backsightData.m_shotPrismInfo.dTargetHeight;
					pointTarget.wzCustomPrismName = backsightData.m_shotPrismInfo.sCustomPrismName;

					theTsSetupRecord.SaveTsSetupPointTargetInfo(
					TsSetupDataAttributes.TsSetupPointTargetInfo, (nIndex + 1), pointTarget);

					TargetInfo targetInfo = backsightData.m_shotPrismInfo.TargetInfo;
					if (targetInfo != null)
					{
						JOB_TS_SETUP_POINT_TARGET_EXTRA_INFO pointTargetExtraInfo = new JOB_TS_SETUP_POINT_TARGET_EXTRA_INFO();

						pointTargetExtraInfo.ePrismMode = targetInfo.PrismMode;
						pointTargetExtraInfo.iPrismId = targetInfo.TargetId;
						pointTargetExtraInfo.bAutoLock = targetInfo.ShouldUseAutolock;

						theTsSetupRecord.SaveTsSetupPointTargetExtraInfo(
							TsSetupDataAttributes.TsSetupPointTargetExtraInfo, (nIndex + 1),
							pointTargetExtraInfo);
					}
				}

				int iRepIter = 0;
				int shotindx;
				for (shotindx = 0; shotindx < shotDataList.Count; shotindx++)
				{
					TsRepShotData shotDataRepeat = shotDataList[shotindx];

					JOB_REPETITION_SHOT reptShot = new JOB_REPETITION_SHOT();

					reptShot.dHAError = shotDataRepeat.m_dErrorHA;
					reptShot.dVAError = shotDataRepeat.m_dErrorVA;
					reptShot.dSDError = shotDataRepeat.m_dErrorSD;

					reptShot.dHA = shotDataRepeat.m_shotData.m_dRawAngleRight;
					reptShot.dVA = shotDataRepeat.m_shotData.m_dRawZenithAngle;
					reptShot.dSD = shotDataRepeat.m_shotData.m_dRawSlopeDistance;

					jobTSFaceType faceType = jobTSFaceType.Jtf_Face1;
					// The zenith angle is in radians. Above PI counts as face 2, e.g. 4.5 gives
					// Face2 and 1.6 gives Face1. Exactly PI stays Face1.
					if (shotDataRepeat.m_shotData.m_dRawZenithAngle > Math.PI)
					{
						faceType = jobTSFaceType.Jtf_Face2;
					}

					reptShot.eFaceType = faceType;

					DateTime shotTime = shotDataRepeat.m_shotData.m_shotTimeInUTC;
					SYSTEMTIME reptgpsTime = new SYSTEMTIME(shotTime.ToLocalTime());
					reptShot.gpsTime = reptgpsTime;

					// Repetition indices restart at 0 for each backsight.
					theTsSetupRecord.SaveTsSetupRepetitionShot(
						TsSetupDataAttributes.TsReptitionShot, (nIndex + 1), iRepIter, reptShot);

					iRepIter++;
				}
			}

			theTsSetupRecord.SaveTsSetup();
			if (theTsSetupRecord != null)
			{
				theTsSetupRecord.UnloadTsSetup();
			}

			// The helper is reset only after the record has been saved and unloaded.
			if (m_setupHelper != null)
			{
				m_setupHelper.ResetAll();
			}
		}

		/// <summary>
		/// Sets the distance limits and the standard deviation in the DR Settings
		/// </summary>
		/// <param name="dMinDist">Min. bounds of the distance</param>
		/// <param name="dMaxDist">Max. bounds of the distance</param>
		/// <param name="dStandardDeviation">Deviation in Distance</param>
		/// <returns>Returns true if success, else false</returns>
		public bool SetDRSettings(double dMinDist, double dMaxDist,
		double dStandardDeviation)
		{
			// Returns false with no connection, as do the other setters below that return bool.
			if (instrumentManager.ActiveConnection != null)
				return instrumentManager.ActiveConnection.SetMaxMinDistAndStdDeviation(dMinDist, dMaxDist, dStandardDeviation);

			return false;
		}

		/// <summary>
		/// Enables or disables the weak signal mode of the instrument
		/// </summary>
		/// <param name="bOn">true to enable the weak signal mode, else false</param>
		/// <returns>Returns true if success, else false</returns>
		public bool SetWeakSignalMode(bool bOn)
		{
			if (instrumentManager.ActiveConnection != null)
				return instrumentManager.ActiveConnection.SetWeakSignalModeEnabled(bOn);

			return false;
		}

		/// <summary>
		/// Search window format change
		/// </summary>
		/// <param name="dLeftLimit">Left limit of the search window</param>
		/// <param name="dRightLimit">Right limit of the search window</param>
		/// <param name="dUpperLimit">Top limit of the search window</param>
		/// <param name="dLowerLimit">Bottom limit of the search window</param>
		/// <returns>Returns true if success, else false</returns>
		public bool SetSearchWindow(double dLeftLimit, double dRightLimit,
		double dUpperLimit, double dLowerLimit)
		{
			if (instrumentManager.ActiveConnection == null)
			{
				return false;
			}

			if (instrumentManager.ActiveConnection.SetSearchWindow(
			dLeftLimit, dRightLimit, dUpperLimit, dLowerLimit))
				return true;

			return false;
		}

		/// <summary>
		/// Sets the current HA adjust
		/// </summary>
		/// <param name="dAdjust">Current HA adjust</param>
		/// <returns>Returns true if all are success, else false</returns>
		public bool SetCurrentHAAdjust(double dAdjust)
		{
			if (instrumentManager.ActiveConnection == null)
			{
				return false;
			}

			if (instrumentManager.ActiveConnection.SetCurrentHAAdjust(dAdjust))
				return true;

			return false;
		}
		
		/// <summary>
		/// Gets the current HA adjust
		/// </summary>
		/// <returns>Returns the current HA adjust, or 0 if no instrument is connected</returns>
		public double GetCurrentHAAdjust()
		{
			if (instrumentManager.ActiveConnection != null)
				return instrumentManager.ActiveConnection.GetCurrentHAAdjust();

			return 0;
		}

		/// <summary>
		/// Sets the power low warning actions - like dimming the display, LED
		/// blinking etc.,
		/// </summary>
		/// <param name="powerLowAction">DeviceEventHandler</param>
		public void SetPowerLowWarningAction(DeviceEventHandler powerLowAction)
		{
			// With no connection the action is dropped, not stored, so these setters only take
			// effect while an instrument is connected.
			if (instrumentManager.ActiveConnection != null)
			{
				instrumentManager.ActiveConnection.SetPowerLowWarningAction(powerLowAction);
			}
		}

		/// <summary>
		/// Sets the warning action of the radio power low
		/// </summary>
		/// <param name="powerLowAction">Of type <see cref="Action"/></param>
		public void SetRadioPowerLowWarningAction(Action powerLowAction)
		{
			if (instrumentManager.ActiveConnection != null)
			{
				instrumentManager.ActiveConnection.SetRadioPowerLowWarningAction(powerLowAction);
			}
		}

		/// <summary>
		/// Gets the current level off warning actions
		/// </summary>
		/// <returns>Returns the action for the level off warning</returns>
		public Action GetLevelOffWarningAction()
		{
			// Returns null when nothing is connected.
			if (instrumentManager.ActiveConnection != null)
				return instrumentManager.ActiveConnection.GetLevelOffWarningAction();

			return null;
		}

		/// <summary>
		/// Sets the level off warning action - usually they could be 
		/// beep, display message, dim the laser pointer, etc.,
		/// </summary>
		/// <param name="levelOffAction">Level off warning action</param>
		public void SetLevelOffWarningAction(Action levelOffAction)
		{
			if (instrumentManager.ActiveConnection != null)
			{
				instrumentManager.ActiveConnection.SetLevelOffWarningAction(
				levelOffAction);
			}
		}

		/// <summary>
		/// Sets the connection lost warning
		/// </summary>
		/// <param name="connectionLostAction">Connection lost warning action</param>
		public void SetConnectionLostAction(Action connectionLostAction)
		{
			if (instrumentManager.ActiveConnection != null)
			{
				instrumentManager.ActiveConnection.SetConnectionLostAction(connectionLostAction);
			}
		}

		/// <summary>
		/// Sets the connection restored action
		/// </summary>
		/// <param name="connectionRestoredAction">Connection restored action</param>
		public void SetConnectionRestoredAction(Action connectionRestoredAction)
		{
			if (instrumentManager.ActiveConnection != null)
			{
				instrumentManager.ActiveConnection.SetConnectionRestoredAction(connectionRestoredAction);
			}
		}
	}
}
