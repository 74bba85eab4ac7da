/*
 * Feeds the app's workflow settings to the active instrument connection for machine control, radio
 * and collimation. SetupForMachineControl loads the instrument's scratchpad and fills it with the
 * station, backsight, angle limits, atmosphere and grid settings. It then sends the scratchpad
 * back, and SetMCMode chooses the startup mode. The collimation methods share the
 * collimationInProgress flag: StartCollimation sets it, StoreCollimationResults and
 * CancelCollimationProcess clear it, and a new start cancels a run still open. Most members return
 * false or an empty value when there is no active connection.
 */
namespace Brimeto.SCS900.Driver.Instrument
{
	public partial class InstrumentsInterface
	{
		#region Machine Control Setup
		/// <summary>
		/// Returns true without sending anything when the instrument lacks machine-control
		/// capability. Otherwise it returns false on a failed send, on the MC3D option check or on
		/// any caught exception.
		/// </summary>
		public bool SetupForMachineControl()
		{
			if (IsInstrumentCapable(Framework.Position.InstrumentCapabilities.MachineControlMode))
			{
				try
				{
					#region Set Instrument Scratchpad Memory
					InstrumentAPIWrapper.SCRATCHPADDATA sData = new InstrumentAPIWrapper.SCRATCHPADDATA();
					// The structure is filled on top of whatever the instrument already holds.
					// Fields this method leaves alone, such as the grid directions for unlisted
					// settings, keep the loaded or default values.
					if (instrumentManager.ActiveConnection.GetScratchpadData(ref sData))
					{
						ApplicationLogger.Log(Framework.Data.LoggingLevels.LEVEL_DEBUG, "Loaded existing scratchpad data");
					}
					else
					{
						ApplicationLogger.Log(Framework.Data.LoggingLevels.LEVEL_DEBUG, "No scratchpad data; using default values");
					}
				
					//Version
					System.Version sVersion = Application.ProgramVersion;
					sData.iMajorVersion = sVersion.Major;
					sData.iMinorVersion = sVersion.Minor;
					sData.iBuildNumber = sVersion.Revision;

					
					double dHDist;
					double dNorthAzimuth;
					double dDeltaElev;
					double dSlopeDist;
					// Inverse supplies dHDist. The slope distance it writes is overwritten by the
					// SlopeDistance call just below.
					CurrentStation.Location.Inverse(CurrentStation.BacksightLocation, out dHDist, out dNorthAzimuth, out dDeltaElev, out dSlopeDist);
					//Reference Distance
					CurrentStation.Location.SlopeDistance(CurrentStation.BacksightLocation, out dSlopeDist);
					sData.mcData.dReferenceSD = dSlopeDist;

					double dReferenceVA;
					
					dSlopeDist = 0.0;
					dReferenceVA = 0.0;

					// dReferenceVA comes only from this call, so it is the vertical angle from the
					// station to the backsight.
					CurrentStation.Location.VerticalAngle(CurrentStation.BacksightLocation, out dReferenceVA);
					
					sData.mcData.sReferencePointName = backsightName;
					sData.mcData.sInstrumentPointName = instrumentPointName;

					//Station and Reference Point Locations
					sData.mcData.dStationNorthing = CurrentStation.Location.y;
					sData.mcData.dStationEasting = CurrentStation.Location.x;
					sData.mcData.dStationElevation = CurrentStation.Location.z;
					sData.mcData.dReferenceNorthing = CurrentStation.BacksightLocation.y;
					sData.mcData.dReferenceEasting = CurrentStation.BacksightLocation.x;
					sData.mcData.dReferenceElevation = CurrentStation.BacksightLocation.z;
					
					//Reference VA
					sData.mcData.dReferenceVA = dReferenceVA;

					//Reference HA
					sData.mcData.dReferenceHA = ConvertAzimuthToHA(dHDist);

					//HI
					sData.mcData.dHi = InstrumentHeight;
					//HA correction
					sData.mcData.dHACorrection = instrumentManager.ActiveConnection.GetCurrentHAAdjust();

					//Left HA Warning Angle
					sData.mcData.dLeftHA = Framework.WorkflowArgs.MachineControlArgs.LeftHA.DoubleValue;

					//Right HA Warning Angle
					sData.mcData.dRightHA = Framework.WorkflowArgs.MachineControlArgs.RightHA.DoubleValue;

					//Top VA 
					sData.mcData.dTopVA = Framework.WorkflowArgs.MachineControlArgs.TopVA.DoubleValue;

					//Bottom VA Warning Angle
					sData.mcData.dBottomVA = Framework.WorkflowArgs.MachineControlArgs.BottmVA.DoubleValue;

					//Search Window (0-7)
					sData.mcData.iSearchWindowNumber = 0;

					//Temperature
					sData.mcData.dTemperature = Framework.WorkflowArgs.AtmosphericCorrectionsArgs.LastTemperature.DoubleValue;

					//Pressure
					sData.mcData.dPressure = Framework.WorkflowArgs.AtmosphericCorrectionsArgs.LastPressure.DoubleValue;

					//PPM
					if (Framework.WorkflowArgs.AtmosphericCorrectionsArgs.LastIsCustomPPM.BoolValue)
					{
						sData.mcData.dPPM = Framework.WorkflowArgs.AtmosphericCorrectionsArgs.LastCustomPPM.IntValue;
					}
					else
					{
						sData.mcData.dPPM = Framework.WorkflowArgs.AtmosphericCorrectionsArgs.LastCalculatedPPM.IntValue;
					}
					
					//Scale Factor
					sData.mcData.dScaleFactor = GetScaleFactor() * GetMSLScaleFactor();
					
					//Azimuth Direction (0=CW; 1=CCW)
					if (Framework.WorkflowArgs.OpenWOWorkflowArgs.AzimuthFormat.IntValue == 0)
					{
						sData.mcData.iAzimuthDirection = 0;
					}
					else
					{
						sData.mcData.iAzimuthDirection = 1;
					}

					//Northing direction (0=+/North; 1=-/South)
					//Easting direction (0=+/East; 1=-/West)
					if (Framework.WorkflowArgs.OpenWOWorkflowArgs.GridCoord.IntValue == 3)
					{
						sData.mcData.iPositiveNSDireciton = 0;
						sData.mcData.iPositiveEWDirection = 1;
					}
					else if (Framework.WorkflowArgs.OpenWOWorkflowArgs.GridCoord.IntValue == 4)
					{
						sData.mcData.iPositiveNSDireciton = 1;
						sData.mcData.iPositiveEWDirection = 0;
					}
					else if (Framework.WorkflowArgs.OpenWOWorkflowArgs.GridCoord.IntValue == 1)
					{
						sData.mcData.iPositiveNSDireciton = 0;
						sData.mcData.iPositiveEWDirection = 0;
					}
					else if (Framework.WorkflowArgs.OpenWOWorkflowArgs.GridCoord.IntValue == 2)
					{
						sData.mcData.iPositiveNSDireciton = 1;
						sData.mcData.iPositiveEWDirection = 1;
					}

					// Marks the machine-control block as filled so the instrument treats it as
					// usable data.
					sData.mcDataValid = true;

					// A failed send ends setup with false before the option check runs.
					if (!SendScratchpadData(ref sData))
					{
						ApplicationLogger.Log(Framework.Data.LoggingLevels.LEVEL_DEBUG, "SetupMachineControl: SendScratchpadData failed");
						return false;
					}

					if (Application.IsOptionInstalled("MC3D"))
					{
						ApplicationLogger.Log(Framework.Data.LoggingLevels.LEVEL_DEBUG, "SetupMachineControl: OEM Apps licence not found in the installed options on instrument.");
						return false;
					}
					else
					{
						ApplicationLogger.Log(Framework.Data.LoggingLevels.LEVEL_DEBUG, "SetupMachineControl: SUCCESS");
					}
					#endregion
				}
				#region exception
				catch (System.OutOfMemoryException oex)
				{
					throw oex;
				}
				catch (System.Exception ex)
				{
					// Any other failure, including a null connection or station, is logged and
					// reported as false rather than thrown.
					ApplicationLogger.Log(Framework.Data.LoggingLevels.LEVEL_DEBUG, ex.Message);
					return false;
				}
				#endregion exception
			}
			return true;
		}
		
		/// <summary>
		/// Returns false if there is no connection or the instrument rejects the startup mode. In
		/// OEM mode the instrument starts in OMC; otherwise it starts in the menu.
		/// </summary>
		public bool SetMCMode()       
		{
			if (instrumentManager.ActiveConnection == null)
				return false;

			// Remote mode is read before the startup mode changes, so the restart decision
			// reflects the state on entry.
			bool inRemoteMode = IsInRemoteMode();

			InstrumentAPIWrapper.STARTUPMODE mode = InstrumentAPIWrapper.STARTUPMODE.STARTMENU;
			if (Framework.WorkflowArgs.MachineControlArgs.IsOEM.BoolValue)
				mode = InstrumentAPIWrapper.STARTUPMODE.STARTOMC;

			if (instrumentManager.ActiveConnection.SetStartupMode(mode) == false)
				return false;

			// Only an instrument already in remote mode is flash-restarted into OMC. The
			// one-second sleep gives the restart time before the caller continues.
			if (inRemoteMode && Framework.WorkflowArgs.MachineControlArgs.IsOEM.BoolValue)
			{
				instrumentManager.ActiveConnection.FlashRestart(InstrumentAPIWrapper.RESTARTTYPE.RESTART_OMC);
				System.Threading.Thread.Sleep(1000);
			}
			return true;
		}

		/// <summary>
		/// Thin pass-through to the connection; false means no connection or the instrument
		/// refused.
		/// </summary>
		public bool SetStartupMode(InstrumentAPIWrapper.STARTUPMODE mode)
		{
			if (instrumentManager.ActiveConnection == null)
				return false;

			return instrumentManager.ActiveConnection.SetStartupMode(mode);
		}

		public bool GetStartupMode(ref InstrumentAPIWrapper.STARTUPMODE mode)
		{
			if (instrumentManager.ActiveConnection == null)
				return false;

			return instrumentManager.ActiveConnection.GetStartupMode(ref mode);
		}
		#endregion

		#region Radio mode
		/// <summary>
		/// Sends the radio channel and station address unchanged; the ranges are checked, if at
		/// all, by the connection.
		/// </summary>
		public bool SetRadioSettings(int iRadioChannel, int iStationAddress)
		{
			if (instrumentManager.ActiveConnection == null)
				return false;

			return instrumentManager.ActiveConnection.SetRadioSettingsOnInstrument(iRadioChannel, iStationAddress);
		}
		#endregion

		#region Collimation
		/// <summary>
		/// Cancels any open collimation first so the two procedures do not overlap. It does not set
		/// collimationInProgress itself.
		/// </summary>
		public bool StartCompensatorCalibration()
		{
			InstrumentConnection connection = instrumentManager.ActiveConnection;
			if (connection == null)
				return false;

			if (collimationInProgress)
				CancelCollimationProcess();
			
			return instrumentManager.ActiveConnection.StartCompensatorCalibration();
		}

		/// <summary>
		/// Unlike the neighbouring start methods, this does not touch collimationInProgress.
		/// </summary>
		public bool StartFindTiltOffset()
		{
			if (instrumentManager.ActiveConnection == null)
				return false;
			return instrumentManager.ActiveConnection.StartFindTiltOffset();
		}

		/// <summary>
		/// Cancelling first clears the flag and tells the instrument to stop. The flag is then set
		/// before the start call, so it stays true even if the instrument rejects the start.
		/// </summary>
		public bool StartCollimation(InstrumentAPIWrapper.COLLIMATIONTYPE type)
		{
			InstrumentConnection connection = instrumentManager.ActiveConnection;
			if (connection == null)
				return false;
			if (collimationInProgress)
				CancelCollimationProcess();

			collimationInProgress = true;
			return instrumentManager.ActiveConnection.StartCollimation(type);
		}

		/// <summary>
		/// Measures the first collimation point and plays a success or abort sound to match the
		/// result. C2 below follows the same pattern for the second point.
		/// </summary>
		public bool MeasureCollimationC1()
		{
			InstrumentConnection connection = instrumentManager.ActiveConnection;
			if (connection == null)
				return false;
				
			if (instrumentManager.ActiveConnection.MeasureCollimationC1())
			{
				Application.SoundManager.PlayAsyncSound(Brimeto.SCS900.Framework.Sounds.SoundType.sound19);  
				return true;
			}
			else
			{
				Application.SoundManager.PlayAsyncSound(Brimeto.SCS900.Framework.Sounds.SoundType.FinePhaseAbort);
				return false;
			}
		}

		public bool IsEltezaPOSInstrument
		{
			get
			{
				if (instrumentManager.ActiveConnection == null)
					return false;

				return instrumentManager.ActiveConnection.IsEltezaPOSInstrument;
			}
		}

		public bool MeasureCollimationC2()
		{
			InstrumentConnection connection = instrumentManager.ActiveConnection;
			if (connection == null)
				return false;
			
			if (instrumentManager.ActiveConnection.MeasureCollimationC2())
			{
				Application.SoundManager.PlayAsyncSound(Brimeto.SCS900.Framework.Sounds.SoundType.sound19);  
				return true;
			}
			else
			{
				Application.SoundManager.PlayAsyncSound(Brimeto.SCS900.Framework.Sounds.SoundType.FinePhaseAbort);
				return false;
			}

		}

		/// <summary>
		/// The outputs are zeroed before the connection check, so a caller always gets 0, 0, 0 when
		/// false comes from a missing connection.
		/// </summary>
		public bool FinishCollimation(out double dHCollErr, out double dVCollErr, out double dTrunnionErr)
		{
			dHCollErr = dVCollErr = dTrunnionErr = 0;
			if (instrumentManager.ActiveConnection == null)
				return false;

			return instrumentManager.ActiveConnection.FinishCollimation(out dHCollErr, out dVCollErr, out dTrunnionErr);
		}

		/// <summary>
		/// Returns true without calling the instrument when no collimation is open. This means a
		/// repeated store is harmless and sends nothing.
		/// </summary>
		public bool StoreCollimationResults()
		{
			InstrumentConnection connection = instrumentManager.ActiveConnection;
			if (connection == null)
				return false;

			if (!collimationInProgress)
				return true;

			collimationInProgress = false;
			return instrumentManager.ActiveConnection.StoreCollimationResults();
		}

		/// <summary>
		/// Like StoreCollimationResults, this clears the flag before calling the instrument. The
		/// flag stays cleared even if the cancel call fails.
		/// </summary>
		public bool CancelCollimationProcess()
		{
			InstrumentConnection connection = instrumentManager.ActiveConnection;
			if (connection == null)
				return false;

			if (!collimationInProgress)
				return true;

			collimationInProgress = false;
			return instrumentManager.ActiveConnection.CancelCollimationProcess();
		}

		public bool GetCurrentCollimationErrorH(ref double dErrorH)
		{
			if (instrumentManager.ActiveConnection == null)
				return false;

			return instrumentManager.ActiveConnection.GetCurrentCollimationErrorH(ref dErrorH);
		}

		public bool GetCurrentCollimationErrorV(ref double dErrorV)
		{
			if (instrumentManager.ActiveConnection == null)
				return false;

			return instrumentManager.ActiveConnection.GetCurrentCollimationErrorV(ref dErrorV);
		}

		/// <summary>
		/// Turns the connection's last error code into a user-facing message. tsNoError gives an
		/// empty string, and related codes share one message. For example, any of the three
		/// too-large collimation or tilt errors shows the same text.
		/// </summary>
		public Brimeto.Notelib.NLSmartString GetLastTsErrorMsg()
		{
			InstrumentAPIWrapper.TSERRORCODE error;
			InstrumentConnection connection = instrumentManager.ActiveConnection;
			if (connection == null)
				return Brimeto.Notelib.NLSmartString.Empty;

			error = instrumentManager.ActiveConnection.GetLastTsError();
			switch (error)
			{
				case InstrumentAPIWrapper.TSERRORCODE.tsNoError:
					return Brimeto.Notelib.NLSmartString.Empty;
				case InstrumentAPIWrapper.TSERRORCODE.tsErrorTargetNotLockedInCollimation:
					return Resources.SCS900Strings.Err_TargetNotLockedTxt;
				case InstrumentAPIWrapper.TSERRORCODE.tsErrorOpticalCollimationErrorBiggerThan2c:
				case InstrumentAPIWrapper.TSERRORCODE.tsErrorTiltAxisErrorBiggerThan2c:
				case InstrumentAPIWrapper.TSERRORCODE.tsErrorCollimationErrorTooBig:
					return Resources.SCS900Strings.Err_CollimationErrorTooLarge;
				case InstrumentAPIWrapper.TSERRORCODE.tsErrorDistanceLessThan100m:
					return Resources.SCS900Strings.Err_TargetTooClose;
				case InstrumentAPIWrapper.TSERRORCODE.tsErrorCompensatorCalibrationNotPossible:
					return Resources.SCS900Strings.Err_UnableToCalibrateCompensator;
				case InstrumentAPIWrapper.TSERRORCODE.tsErrorUnableToEnableCompensator:
					return Resources.SCS900Strings.Err_CompensatorOutOfTolerance;
				case InstrumentAPIWrapper.TSERRORCODE.tsErrorNoTargetFound:
					return Resources.SCS900Strings.Err_TargetNotFound;
				case InstrumentAPIWrapper.TSERRORCODE.tsErrorNoConnection:
					return Resources.SCS900Strings.Err_NoInstrumentConnected;
				// Unlisted codes fall into the same branch as the named unknown-type codes and
				// show the generic error text.
				default:
				case InstrumentAPIWrapper.TSERRORCODE.tsErrorVerticalAngleTooCloseToHorizon:
				case InstrumentAPIWrapper.TSERRORCODE.tsErrorUnknown:
				case InstrumentAPIWrapper.TSERRORCODE.tsErrorInvalidHandle:
				case InstrumentAPIWrapper.TSERRORCODE.tsErrorNotFinished:
					return Resources.SCS900Strings.Err_UnknownError;
			}
		}

		#endregion Collimation
	}
}
