/*
 * Connects the active instrument connection to the positioning interface. It translates servo,
 * prism and EDM modes between this interface's enums and the API wrapper's enums, offers
 * thread-synchronized connection events, and routes the connection's measurement and state events
 * into handlers. Each connection callback (found, removed, state change) raises its event first,
 * then sets the connection-lost flag, then refreshes the status mode. ApplyWorkflowSettings pushes
 * the stored workflow arguments to the instrument in a fixed order. The angle handlers keep the
 * last angles so that freezing mode can keep publishing them.
 */
#define TRACE
using System;
using System.Runtime.CompilerServices;
using Brimeto.SCS900.Framework;
using Brimeto.SCS900.Framework.Utilities;
using Brimeto.SCS900.Framework.Position;
using Brimeto.SCS900.Framework.WorkflowArgs;
using System.Windows.Forms;

namespace Brimeto.SCS900.Driver.Instrument
{
	public partial class InstrumentsInterface : IPositionInterface, IComponentObject
	{
        // Public API messages.
        #region
        public bool SetServoMode(ServoModes servoMode)
        {
            // Without an active connection this returns false before the prism mode is read, and
            // no mode is sent.
            if (instrumentManager.ActiveConnection == null) return false;

            // MANUAL is both the initial value and the default branch, so any ServoModes value not
            // listed here becomes MANUAL.
            InstrumentAPIWrapper.SERVOMODE apiServoMode = InstrumentAPIWrapper.SERVOMODE.MANUAL;
            switch (servoMode)
            {
                case ServoModes.AUTOLOCK:
                    apiServoMode = InstrumentAPIWrapper.SERVOMODE.AUTOLOCK;
                    break;
                case ServoModes.FOLLOWC2:
                    apiServoMode = InstrumentAPIWrapper.SERVOMODE.FOLLOWC2;
                    break;
                case ServoModes.AUTOLOCKC2:
                    apiServoMode = InstrumentAPIWrapper.SERVOMODE.AUTOLOCKC2;
                    break;
                case ServoModes.MANUAL:
                    apiServoMode = InstrumentAPIWrapper.SERVOMODE.MANUAL;
                    break;
                case ServoModes.FINEAIM:
                    apiServoMode = InstrumentAPIWrapper.SERVOMODE.FINEAIM;
                    break;
                case ServoModes.FINEAIMC2:
                    apiServoMode = InstrumentAPIWrapper.SERVOMODE.FINEAIMC2;
                    break;
                case ServoModes.MONITORING:
                    apiServoMode = InstrumentAPIWrapper.SERVOMODE.MONITORING;
                    break;
                case ServoModes.FOLLOW:
                    apiServoMode = InstrumentAPIWrapper.SERVOMODE.FOLLOW;
                    break;
                default:
                    apiServoMode = InstrumentAPIWrapper.SERVOMODE.MANUAL;
                    break;
            }
            PrismModes prismMode = GetCurrentPrismMode();
            // This switch has no default branch, so a prism mode not listed below keeps this
            // IM_PRISM initial value.
            InstrumentAPIWrapper.PRISM_MODE apiPrismMode = InstrumentAPIWrapper.PRISM_MODE.IM_PRISM;
            switch (prismMode)
            {
                case PrismModes.IM_LIGHTHOUSE:
                    apiPrismMode = InstrumentAPIWrapper.PRISM_MODE.IM_LIGHTHOUSE;
                    break;
                case PrismModes.IM_SPLIT:
                    apiPrismMode = InstrumentAPIWrapper.PRISM_MODE.IM_SPLIT;
                    break;
                case PrismModes.IM_SIMPLE_ID:
                    apiPrismMode = InstrumentAPIWrapper.PRISM_MODE.IM_SIMPLE_ID;
                    break;
                case PrismModes.IM_SIMPLE_ID_MEASURE:
                    apiPrismMode = InstrumentAPIWrapper.PRISM_MODE.IM_SIMPLE_ID_MEASURE;
                    break;
                case PrismModes.IM_PRISM:
                    apiPrismMode = InstrumentAPIWrapper.PRISM_MODE.IM_PRISM;
                    break;
                case PrismModes.IM_AT360:
                    apiPrismMode = InstrumentAPIWrapper.PRISM_MODE.IM_AT360;
                    break;
                case PrismModes.IM_OSCAR:
                    apiPrismMode = InstrumentAPIWrapper.PRISM_MODE.IM_OSCAR;
                    break;
            }
            // Servo and prism modes go out together in one call, so changing the servo mode also
            // sends the prism mode that is currently active.
            return instrumentManager.ActiveConnection.ApplyServoAndPrismMode
                (apiServoMode, apiPrismMode);
        }

		public bool SetTracklightState(TrackLight trackLightLevel)
		{
			// An instrument without the track-light capability reports success without any call to
			// the connection, so the caller sees no failure.
			if (IsInstrumentCapable(InstrumentCapabilities.TrackLight) == false) return true;
			// Maps levels to wire values: a level cast to 0 sends 0, Normal sends 1, and any other
			// level sends 2. For example, a level that is neither 0 nor Normal falls through and
			// sends 2.
			if ((int)trackLightLevel == 0) return instrumentManager.ActiveConnection.SetTracklightState(0);

			if (trackLightLevel == TrackLight.Normal)
				return instrumentManager.ActiveConnection.SetTracklightState(1);

			return instrumentManager.ActiveConnection.SetTracklightState(2);
		}

        #endregion

		#region InstrumentsInterfaceConnection Events

        #region NewInstrumentConnectionFound
        /// <summary>
        /// Synchronized accessors lock on this instance, so concurrent add and remove calls on
        /// connectedHandler cannot lose a subscription.
        /// </summary>
        public event InstrumentConnectionEventHandler NewInstrumentConnectionFound
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add
            {
                connectedHandler += value;
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove
            {
                connectedHandler -= value;
            }
        }

        /// <summary>
        /// The null check skips the call when no handler is subscribed.
        /// </summary>
        private void RaiseNewInstrumentConnectionFound
            (InstrumentConnectionEventArgs e)
        {
            if (connectedHandler != null)
                connectedHandler(this, e);
        }

		/// <summary>
		/// Triggered when a total station has connected.
		/// </summary>
		/// <param name="connection">The connection that was found.</param>
        protected virtual void OnNewInstrumentConnectionFound(InstrumentsInterfaceConnection connection)
        {
            // Subscribers run before the lost flag is cleared and the status mode is updated, so
            // while they run the flag still holds its earlier value.
            InstrumentConnectionEventArgs e = new
                InstrumentConnectionEventArgs(connection);
            RaiseNewInstrumentConnectionFound(e);
            SetConnectionLostFlag(false);
            UpdateTsStatusMode();
        }
        #endregion

        #region InstrumentConnectionRemoved
        /// <summary>
        /// Uses the same synchronized accessor pattern as NewInstrumentConnectionFound, applied to
        /// connectionRemovedHandler.
        /// </summary>
        public event InstrumentConnectionEventHandler InstrumentConnectionRemoved
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add
            {
                connectionRemovedHandler += value;
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove
            {
                connectionRemovedHandler -= value;
            }
        }

        private void RaiseInstrumentConnectionRemoved
            (InstrumentConnectionEventArgs e)
        {
            if (connectionRemovedHandler != null)
                connectionRemovedHandler(this, e);
        }

		/// <summary>
		/// Called when a total station connection has been removed.
		/// </summary>
		protected virtual void OnInstrumentConnectionRemoved(InstrumentsInterfaceConnection connection)
        {
            InstrumentConnectionEventArgs e = new
                InstrumentConnectionEventArgs(connection);
            // The removal event is raised first. Only after it do the lost flag and the status
            // mode change.
            RaiseInstrumentConnectionRemoved(e);
            SetConnectionLostFlag(true);
            UpdateTsStatusMode();
        }
        #endregion

        #region NewInstrumentConnectionState
        /// <summary>
		/// Triggered when a total station changes connection states.
		/// </summary>
		public event InstrumentConnectionStateHandler NewInstrumentConnectionState
		{
			// Uses the same instance-level lock as the other events, so changes to
			// connectionStateHandler are serialized.
			[MethodImpl(MethodImplOptions.Synchronized)]
			add
			{
				connectionStateHandler += value;
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove
			{
				connectionStateHandler -= value;
			}
		}
		
		/// <summary>
		/// Called when a total station changes connection states.
		/// </summary>
		/// <param name="newState">The new connection state.</param>
		protected virtual void OnNewInstrumentConnectionState(InstrumentConnectionState newState) 
		{ 
			// Subscribers are told about the new state before the lost flag is updated.
			if (connectionStateHandler != null)
				connectionStateHandler(this, new InstrumentConnectionStateEventArgs(newState));

            // Only Good clears the lost flag. Every other state counts as a lost connection.
            if (newState == InstrumentConnectionState.Good)
                SetConnectionLostFlag(false);
            else
                SetConnectionLostFlag(true);
            // The status mode is refreshed last, so it reflects the flag that was just set.
            UpdateTsStatusMode();
		}
        #endregion
        #endregion

        #region Subscribe/Unsubscribe
        /// <summary>
		/// Subscribes to the events of the InstrumentConnection object.
		/// </summary>
		private void SubscribeToConnection(InstrumentConnection connection)
		{
			// Each of these fifteen subscriptions has a matching removal in
			// UnsubscribeFromConnection. A handler added here without a removal there stays
			// attached to the connection after unsubscribing.
			connection.NewLaserPointerOnOff += new InstrumentConnection.NewOnOffEventHandler(HandleLaserPointerStateChanged);
			connection.NewHA += new InstrumentConnection.NewAngleEventHandler(HandleHorizontalAngle);
			connection.NewVA += new InstrumentConnection.NewAngleEventHandler(HandleVerticalAngle);
			connection.NewSD += new InstrumentConnection.NewDistanceEventHandler(HandleSlopeDistance);
			connection.NewTracklightState += new InstrumentConnection.NewTracklightStateHandler(HandleTrackLightStateChanged);
			connection.NewEdmModeState +=new InstrumentConnection.NewEdmModeEventHandler(HandleEdmModeChanged);
			connection.NewDRState += new EventHandler(HandleTargetModeChanged);
			connection.NewShot += new InstrumentConnection.NewShotEventHandler(HandleNewShot);			
			connection.NewTrunnionValue += new InstrumentConnection.NewAngleEventHandler(HandleTrunnionValue);
			connection.NewSightingValue += new InstrumentConnection.NewAngleEventHandler(HandleSightingValue);
			connection.NewAutolockState += new InstrumentConnection.NewOnOffEventHandler(HandleAutoLockStateChanged);
			connection.NewPrismLockedState += new InstrumentConnection.NewOnOffEventHandler(HandlePrismLockedStateChanged);
			connection.NewHasTiltDataState += new InstrumentConnection.NewOnOffEventHandler(HandleHasTiltDataChanged);
			connection.NewInstrumentIsLevelState += new InstrumentConnection.NewOnOffEventHandler(HandleInstrumentIsLevelStateChanged);
			connection.NewConnectionState += new InstrumentConnection.NewConnectionStateHandler(HandleConnectionStateChanged);
		}

		/// <summary>
		/// Unsubscribes from the events of the InstrumentConnection object.
		/// </summary>
		private void UnsubscribeFromConnection(InstrumentConnection connection)
		{
			// Removing with a new delegate instance works because delegates compare equal by
			// target and method. The removal order does not matter.
			connection.NewConnectionState -= new InstrumentConnection.NewConnectionStateHandler(HandleConnectionStateChanged);
			connection.NewPrismLockedState -= new InstrumentConnection.NewOnOffEventHandler(HandlePrismLockedStateChanged);
			connection.NewAutolockState -= new InstrumentConnection.NewOnOffEventHandler(HandleAutoLockStateChanged);
			connection.NewSightingValue -= new InstrumentConnection.NewAngleEventHandler(HandleSightingValue);
			connection.NewTrunnionValue -= new InstrumentConnection.NewAngleEventHandler(HandleTrunnionValue);
			connection.NewShot -= new InstrumentConnection.NewShotEventHandler(this.HandleNewShot);
			connection.NewDRState -= new EventHandler(HandleTargetModeChanged);
			connection.NewEdmModeState -= new InstrumentConnection.NewEdmModeEventHandler(HandleEdmModeChanged);
			connection.NewTracklightState -= new InstrumentConnection.NewTracklightStateHandler(HandleTrackLightStateChanged);
			connection.NewSD -= new InstrumentConnection.NewDistanceEventHandler(HandleSlopeDistance);
			connection.NewVA -= new InstrumentConnection.NewAngleEventHandler(HandleVerticalAngle);
			connection.NewHA -= new InstrumentConnection.NewAngleEventHandler(HandleHorizontalAngle);
			connection.NewLaserPointerOnOff -= new InstrumentConnection.NewOnOffEventHandler(HandleLaserPointerStateChanged);
			connection.NewHasTiltDataState -= new InstrumentConnection.NewOnOffEventHandler(this.HandleHasTiltDataChanged);
			connection.NewInstrumentIsLevelState -= new InstrumentConnection.NewOnOffEventHandler(HandleInstrumentIsLevelStateChanged);
		}
		#endregion
		
		/// <summary>
		/// Sends the prism information to the total station.
		/// Sets Mode based on which instrument and what type of prism is being used.
		/// </summary>
		private void ApplyWorkflowSettings()
		{

            // The target ID and prism mode are sent only to instruments with a servo.
            if (HasServo)
            {
                SetTargetId(ChangeTargetArgs.ChangeTargetPrismID.IntValue,
                    (PrismModes)ChangeTargetArgs.ChangeTargetPrismMode.IntValue);
            }

			PrismTypes type = (PrismTypes)ChangeTargetArgs.ChangeTargetType.IntValue;

			// The prism type is stored before the reflector check. A reflector target turns
			// autolock off.
			prismType = type;
			if (type == PrismTypes.Reflector)
				SetAutolock(false);

            // The reticle percentage comes from the atmospheric-corrections arguments, not from
            // the change-target arguments.
            SetReticlePercentage(AtmosphericCorrectionsArgs.ReticlePercentage.IntValue);

            // The measure mode reuses the same prism mode and prism ID that were given to
            // SetTargetId above.
            SetMeasureMode(false, 
                (PrismModes)ChangeTargetArgs.ChangeTargetPrismMode.IntValue, 
                ChangeTargetArgs.ChangeTargetPrismID.IntValue);

			if (HasServo)
			{
				// Servo instruments are put into MANUAL. Through SetServoMode this also resends
				// the current prism mode.
				SetServoMode( ServoModes.MANUAL);
			}
			
            // STANDARD is applied both as the EDM mode and as the shot EDM mode.
            SetEdmMode(EdmModes.STANDARD, true, false);

			SetShotEdmMode(EdmModes.STANDARD);
			bool DRState;
			// If GetDRState fails, targetMode keeps its previous value, but OnNewTargetMode below
			// still publishes that value.
			if (GetDRState(out DRState)==true) 
                this.targetMode = (DRState == true) ? 
                    TargetModes.DR : 
                    TargetModes.IR;
			OnNewTargetMode(targetMode);
			OnNewLaserPointerState(this.IsLaserOn);
			
			EdmModes edmMode;
			// As with the DR state, a failed read leaves CurrentEdmMode unchanged, and it is still
			// published.
			if(GetEdmMode(out edmMode) == true)
			{
				CurrentEdmMode = edmMode;
			}
			OnNewEdmMode(CurrentEdmMode);

			TrackLight tracklightState = TrackLight.Off;
			// The track-light level comes from the stored connect-instrument arguments as an
			// integer cast to TrackLight. It is then applied and published, even when the
			// instrument lacks the capability.
			tracklightState = (TrackLight)ConnectInstrumentArgs.TracklightState.IntValue;
			SetTracklightState(tracklightState);
			OnNewTrackLight(tracklightState);
            // The status mode is updated last, after every setting above has been applied and
            // published.
            UpdateTsStatusMode();
		}

		/// <summary>
		/// Converts the positioning framework edm mode to the edm mode of this interface.
		/// </summary>
		private EdmModes ConvertFromApiEdmMode(EDMMODE edmMode)
		{
			// Only STANDARD and TRACKING have mappings. Any other API mode becomes STANDARD.
			EdmModes edmModeReturn = new EdmModes();
			switch(edmMode)
			{
				case EDMMODE.STANDARD:
					edmModeReturn = EdmModes.STANDARD;
					break;
				case EDMMODE.TRACKING:
					edmModeReturn = EdmModes.TRACKING;
					break;
				default:
					edmModeReturn = EdmModes.STANDARD;
					break;
			}
		
			return edmModeReturn;
		}

		/// <summary>
		/// Converts the edm mode of this interface to the positioning framework edm mode.
		/// </summary>
		private EDMMODE ConvertToApiEdmMode(EdmModes edmMode)
		{
			// This is the inverse of ConvertFromApiEdmMode, and unlisted values again fall back to
			// STANDARD. Both listed modes round-trip unchanged.
			EDMMODE edmModeReturn = new EDMMODE();
			switch(edmMode)
			{
				case EdmModes.STANDARD:
					edmModeReturn = EDMMODE.STANDARD;
					break;
				case EdmModes.TRACKING:
					edmModeReturn = EDMMODE.TRACKING;
					break;
				default:
					edmModeReturn = EDMMODE.STANDARD;
					break;
			}
		
			return edmModeReturn;
		}

		#region ControlEvents
			
			
		private void HandleHorizontalAngle(Object sender, InstrumentConnection.NewAngleEventArgs e)
		{
			// In active-plus-freezing mode the incoming angle is ignored and the stored angle is
			// published again. SendLastPosition runs at most once per second. For example, with
			// events at 400, 900 and 1200 ms after the last send, only the 1200 ms event sends.
			if (activePlusFreezingMode == true)
			{
				if ((DateTime.Now - m_LastTimeSendPosition).TotalMilliseconds >= 1000)
				{
					SendLastPosition();
					m_LastTimeSendPosition = DateTime.Now;
				}
				// The stored angle is republished and is not updated, so the value shown stays
				// frozen.
				OnNewHA(lastHorizontalAngle); // Update PV only.
				return;
			}

			// The angle is stored before it is published, so a later freezing period can replay
			// it.
			lastHorizontalAngle = e.Angle;
			OnNewHA(e.Angle);
		}

		private void HandleVerticalAngle(Object sender, InstrumentConnection.NewAngleEventArgs e)
		{
			// Vertical angles are frozen the same way, but they never trigger SendLastPosition.
			// Only horizontal-angle events drive the one-second resend.
			if (activePlusFreezingMode == true)
			{
				OnNewVA(lastVerticalAngle);
				return;
			}

			// This keeps lastVerticalAngle current for the next freezing period.
			lastVerticalAngle = e.Angle;
			OnNewVA(e.Angle);
		}

		private void HandleSlopeDistance(Object sender, InstrumentConnection.DoubleValueEventArgs e)
		{
			//in DR mode, filter errant SD values outside the last DR distance limits
			if (IsInDRMode == true)
			{
				// Values strictly outside the last DR limits are dropped, and values equal to a
				// limit pass. For example, with limits 2 and 50, a value of 1.9 is dropped, 2
				// passes, and 50.1 is dropped.
				if (e.Value < (TsSetupArgs.LastDrMinDist.DoubleValue)) return;
				if (e.Value > (TsSetupArgs.LastDrMaxDist.DoubleValue))return;
			}
            // On motionless-capable instruments, distances are also dropped while the tracker
            // reports it is outside its limited range.
            if (instrumentManager.ActiveConnection.IsInstrumentCapable(InstrumentCapabilities.MotionLessCapable))
            {
                if (instrumentManager.ActiveConnection.IsTrackerOutOfLimitedRange()) return;
            }
  
			// Only distances that pass both filters reach OnNewSD.
			OnNewSD(e.Value);
		}		

		private void HandleTrunnionValue(Object sender, InstrumentConnection.NewAngleEventArgs e)
		{
			double stationaxis, sightingAxis;
			// Both tilt angles are read from the connection rather than from the event arguments,
			// so an update on either axis publishes the current pair.
			instrumentManager.ActiveConnection.GetLastTiltAngles(out stationaxis, out sightingAxis);
			
			OnLevelingData(stationaxis, sightingAxis);
		}

		private void HandleSightingValue(Object sender, InstrumentConnection.NewAngleEventArgs e)
		{
			double stationaxis, sightingAxis;
			// Like HandleTrunnionValue, this publishes the connection's latest station-axis and
			// sighting-axis pair together.
			instrumentManager.ActiveConnection.GetLastTiltAngles(out stationaxis, out sightingAxis);
			
			OnLevelingData(stationaxis, sightingAxis);
		}

		#endregion
	}
}
