/*
 * Turns callbacks from the instrument connection into this class's own public events, and keeps
 * cached state in step: the EDM mode, the target mode, and the last shot's data and location. Most
 * handlers map a connection enum or query the active connection, raise the matching event, and for
 * mode or lock changes then call UpdateTsStatusMode. HandleNewShot is the main data path. It
 * filters each shot, builds shot data, finds a location from the current station, and raises the
 * raw, shot and position events in that order. It then clears the connection-lost flag and may
 * write a raw output stream. The station methods store station and backsight names and replace
 * CurrentStation, which later shots use for their location.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

using Brimeto.Notelib;
using Brimeto.SCS900.Framework;
using Brimeto.SCS900.Framework.Data;
using Brimeto.SCS900.Framework.Position;
using Brimeto.SCS900.Framework.Utilities;
using Brimeto.SCS900.Framework.WorkflowArgs;
using Brimeto.SCS900.Resources.Strings;
namespace Brimeto.SCS900.Driver.Instrument
{
	public partial class InstrumentsInterface : IPositionInterface, IComponentObject
	{
		private void HandleConnectionStateChanged(object sender, InstrumentConnection.NewConnectionStateArgs e)
		{
			// Only these three connection states are forwarded; any other value falls through and
			// raises no event.
			switch (e.ConnectionState) {
				case InstrumentConnection.ConnectionState.Good:
					this.OnNewInstrumentConnectionState(InstrumentConnectionState.Good);
					break;
				case InstrumentConnection.ConnectionState.Lost:
					this.OnNewInstrumentConnectionState(InstrumentConnectionState.Lost);
					break;
				case InstrumentConnection.ConnectionState.TemporarilyLost:
					this.OnNewInstrumentConnectionState(InstrumentConnectionState.TemporarilyLost);
					break;
			}

			return;
		}

		private void HandleLaserPointerStateChanged(object sender, InstrumentConnection.OnOffEventsArg e)
		{
			// The event argument is not used; the state sent to subscribers is read again from
			// IsLaserOn at the time of the call.
			this.OnNewLaserPointerState(this.IsLaserOn);
		}

		private void HandleTrackLightStateChanged(object sender, InstrumentConnection.UIntStateEventsArg e)
		{
			// The value carried by the event is ignored; the track light state is fetched afresh
			// through GetTracklightState before notifying.
			TrackLight eTrackLightState;
			this.GetTracklightState(out eTrackLightState);

			this.OnNewTrackLight(eTrackLightState);
		}

		private void HandleEdmModeChanged(object sender, InstrumentConnection.EdmModeEventArgs e)
		{
			EdmModes eNLEdmMode = EdmModes.STANDARD;
			EDMMODE eEdmMode = e.EdmMode;

			// Folds the connection's EDM mode into 0 for standard, 1 for tracking and 2 for
			// anything else, and the switch maps 2 back to STANDARD. For example, EDMMODE_TRACKING
			// gives id 1 and reports TRACKING, while any mode other than standard or tracking
			// reports STANDARD.
			int id = (eEdmMode == EDMMODE.EDMMODE_STANDARD ? 0
					: eEdmMode == EDMMODE.EDMMODE_TRACKING ? 1
					: 2);

			switch (id) {
				case 0:
					eNLEdmMode = EdmModes.STANDARD;
					break;
				case 1:
					eNLEdmMode = EdmModes.TRACKING;
					break;
				default:
					eNLEdmMode = EdmModes.STANDARD;
					break;
			}

			// The mode is stored before the event is raised, and UpdateTsStatusMode runs only
			// after subscribers have been notified.
			this.CurrentEdmMode = eNLEdmMode;
			this.OnNewEdmMode(eNLEdmMode);
			this.UpdateTsStatusMode();
		}

		private void HandleTargetModeChanged(object sender, System.EventArgs e)
		{
			bool bIsInDRMode = false;
			// DR state comes from the active connection, not from the event arguments: true
			// selects DR, false selects IR, and the result is cached in targetMode.
			this.instrumentManager.ActiveConnection.GetDRState(out bIsInDRMode);
			this.targetMode = (bIsInDRMode ? TargetModes.DR : TargetModes.IR);
			this.OnNewTargetMode(this.targetMode);
			this.UpdateTsStatusMode();
		}

		private void HandleAutoLockStateChanged(object sender, InstrumentConnection.OnOffEventsArg e)
		{
			// Subscribers get the new state first; UpdateTsStatusMode runs afterwards, as in the
			// prism-lock handler below.
			this.OnNewAutoLockState(e.On);
			this.UpdateTsStatusMode();
		}

		private void HandlePrismLockedStateChanged(object sender, InstrumentConnection.OnOffEventsArg e)
		{
			this.OnNewPrismLockedState(e.On);
			this.UpdateTsStatusMode();
		}

		/// <summary>
		/// Both properties return whatever HandleNewShot last stored, so shots it rejects leave
		/// them pointing at the previous accepted shot.
		/// </summary>
		public TsDeviceData LastNewShotData {
			get { return this.deviceData; }
		}
		public NLLocation LastShotLocation {
			get { return this.lastShotLocation; }
		}

		private void HandleNewShot(object sender, InstrumentConnection.NewShotEventArgs e)
		{
			// in DR mode, only shots within the limited range are used
			if (this.IsInDRMode == true) {
				// check the Distance match the limited range
				double dis = e.SD;
				double lastDrMinDist = TsSetupArgs.LastDrMinDist.DoubleValue;
				double lastDrMaxDist = TsSetupArgs.LastDrMaxDist.DoubleValue;

				// Both limits are inclusive: with a minimum of 2 and a maximum of 50, an SD of 50
				// is kept and 50.1 is dropped with no event raised.
				if (dis < lastDrMinDist || dis > lastDrMaxDist) {
					return;
				}
			}

			//support two kinds of laser
			//for standard laser, the mim message needs to be ignored in limited range
			if (this.instrumentManager.ActiveConnection.IsInstrumentCapable(InstrumentCapabilities.RDM) && this.instrumentManager.ActiveConnection.IsTrackerOutOfLimitedRange()) {
				// This rejection, like the DR range check, happens before any event or cached
				// field is touched, so a rejected shot leaves no trace.
				return;
			}

			// The raw event gets the values as received, in HA, SD, VA order, while
			// CreateShotDataFromSD takes them in HA, VA, SD order.
			this.OnNewShotRawData(e.HA, e.SD, e.VA, e.ShotTickCount, e.ShotTimeInUTC);
			TSShotData data = CreateShotDataFromSD(e.HA, e.VA, e.SD, e.ShotTimeInUTC, true);
			data.m_shotTimeTickCount = e.ShotTickCount;

			// With no current station the location stays invalid, but the shot and position events
			// are still raised carrying that invalid location.
			NLLocation eLocation = NLLocation.GetInvalidLoc();
			if (this.CurrentStation != null) {
				this.GetLocationFromShotData(this.CurrentStation.Location, data, out eLocation);
			}

			//save to manager -- here is the new shot data from the instrument.
			this.OnNewShotData(data, eLocation);

			// Save the shot data away
			this.deviceData = new TsDeviceData(data);

			// create the new position
			PositionData pos = new PositionData(this.deviceData, eLocation);

			// notify about the new shot
			this.lastShotLocation = eLocation;
			// The same PositionData object is passed as both the new and the last position.
			this.OnNewPositionData(pos, pos, eLocation);

			// set to false to let the filtration code know that we are no longer in the DDU
			//  disconnected mode (if that is indeed the case).
			this.SetConnectionLostFlag(false);

			// OUTPUT THE RAW DATA
			if (AtmosphericCorrectionsArgs.RawDataOutputEnabled.BoolValue == true) {
				// Raw output runs only when it is enabled and the mode is 1. Format 0 writes HA,
				// VA and SD, skipping shots whose SD is the missing-value marker. Any other format
				// writes X, Y and Z, and only for a valid location.
				if (AtmosphericCorrectionsArgs.RawDataOutputMode.IntValue == 1) {
					if (AtmosphericCorrectionsArgs.RawDataOutputFormat.IntValue == 0) {
						if ((e.SD != NLConstants.NL_MISSING_DOUBLE)) {
							this.OutputCnCDataStream(e.HA, e.VA, e.SD);
						}
					} else {
						// output the location only when it is valid
						if (eLocation.IsValid()) {
							this.OutputXYZDataStream(eLocation.x, eLocation.y, eLocation.z);
						}
					}
				}
			}

			return;
		}

		private void HandleInstrumentIsLevelStateChanged(Object sender, InstrumentConnection.OnOffEventsArg e)
		{
			OnNewInstrumentIsLevelState(e.On);

			return;
		}

		private void HandleHasTiltDataChanged(Object sender, InstrumentConnection.OnOffEventsArg e)
		{
			OnNewHasTiltData(e.On);

			return;
		}

		/// <summary>
		/// Every event in this file follows one pattern. Add and remove are marked Synchronized, so
		/// they lock the instance while changing the handler field. The matching On method checks
		/// the field for null and invokes it with a new argument object each time.
		/// </summary>
		public event LevelingDataDelegate LevelingData {
			[MethodImpl(MethodImplOptions.Synchronized)]
			add { this.levelingDataHandler += value; }
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove { this.levelingDataHandler -= value; }
		}
		/// <summary>
		/// Nothing is raised when there are no subscribers.
		/// </summary>
		public void OnLevelingData(double trunnion, double sighting)
		{
			if (levelingDataHandler != null) {
				levelingDataHandler(this, new LevelingDataEventArgs(trunnion, sighting));
			}
		}

		public event NewShotRawDataDelegate NewShotRawData {
			[MethodImpl(MethodImplOptions.Synchronized)]
			add { this.newShotRawDataHandler += value; }
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove { this.newShotRawDataHandler -= value; }
		}
		/// <summary>
		/// Parameter order here is HA, SD, VA, matching the NewShotRawDataEventArgs constructor
		/// call.
		/// </summary>
		public void OnNewShotRawData(double ha, double sd, double va, uint ticks, System.DateTime time)
		{
			if (newShotRawDataHandler != null) {
				newShotRawDataHandler(this, new NewShotRawDataEventArgs(ha, sd, va, ticks, time));
			}
		}

		public event NewShotDataDelegate NewShotData {
			[MethodImpl(MethodImplOptions.Synchronized)]
			add { this.newShotDataHandler += value; }
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove { this.newShotDataHandler -= value; }
		}
		public void OnNewShotData(TSShotData shotData, NLLocation location)
		{
			if (newShotDataHandler != null) {
				newShotDataHandler(this, new NewShotDataEventArgs(shotData, location));
			}
		}

		public event NewPositionDataDelegate NewPositionData {
			[MethodImpl(MethodImplOptions.Synchronized)]
			add { this.newPositionDataHandler += value; }
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove { this.newPositionDataHandler -= value; }
		}
		/// <summary>
		/// Wraps the new position, the last position and the location in one
		/// PositionUpdateEventArg.
		/// </summary>
		public void OnNewPositionData(IPosition data, IPosition lastData, NLLocation newLoc)
		{
			if (newPositionDataHandler != null) {
				newPositionDataHandler(this, new PositionUpdateEventArg(data, lastData, newLoc));
			}
		}

		public event NewHADelegate NewHA {
			[MethodImpl(MethodImplOptions.Synchronized)]
			add { this.haHandler += value; }
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove { this.haHandler -= value; }
		}
		public void OnNewHA(double newData)
		{
			if (haHandler != null) {
				haHandler(this, new DoubleValueEventArg(newData));
			}
		}

		public event NewVADelegate NewVA {
			[MethodImpl(MethodImplOptions.Synchronized)]
			add { this.newVAHandler += value; }
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove { this.newVAHandler -= value; }
		}
		public void OnNewVA(double newData)
		{
			if (newVAHandler != null) {
				newVAHandler(this, new DoubleValueEventArg(newData));
			}
		}

		public event NewSDDelegate NewSD {
			[MethodImpl(MethodImplOptions.Synchronized)]
			add { this.newSDHandler += value; }
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove { this.newSDHandler -= value; }
		}
		public void OnNewSD(double newData)
		{
			if (newSDHandler != null) {
				newSDHandler(this, new DoubleValueEventArg(newData));
			}
		}

		public event NewAutoLockStateDelegate NewAutoLockState {
			[MethodImpl(MethodImplOptions.Synchronized)]
			add { this.autoLockHandler += value; }
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove { this.autoLockHandler -= value; }
		}
		public void OnNewAutoLockState(bool state)
		{
			if (this.autoLockHandler != null) {
				this.autoLockHandler(this, new InstrumentConnection.OnOffEventsArg(state));
			}
		}

		/// <summary>
		/// Subscribers to NewPrismLockedState are kept in the edmOnOffHandler field.
		/// </summary>
		public event InstrumentConnection.NewOnOffEventHandler NewPrismLockedState {
			[MethodImpl(MethodImplOptions.Synchronized)]
			add { this.edmOnOffHandler += value; }
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove { this.edmOnOffHandler -= value; }
		}
		public void OnNewPrismLockedState(bool isLocked)
		{
			if (this.edmOnOffHandler != null) {
				this.edmOnOffHandler(this, new InstrumentConnection.OnOffEventsArg(isLocked));
			}
		}

		public event NewEdmModeDelegate NewEdmMode {
			[MethodImpl(MethodImplOptions.Synchronized)]
			add { this.edmModeHandler += value; }
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove { this.edmModeHandler -= value; }
		}
		public void OnNewEdmMode(EdmModes mode)
		{
			if (this.edmModeHandler != null) {
				this.edmModeHandler(this, new NewEdmModeEventArgs(mode));
			}
		}

		public event NewLaserPointerStateDelegate NewLaserPointerState {
			[MethodImpl(MethodImplOptions.Synchronized)]
			add { this.laserPointerHandler += value; }
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove { this.laserPointerHandler -= value; }
		}
		public void OnNewLaserPointerState(bool state)
		{
			if (this.laserPointerHandler != null) {
				this.laserPointerHandler(this, new InstrumentConnection.OnOffEventsArg(state));
			}
		}

		public event NewTargetModeDelegate NewTargetMode {
			[MethodImpl(MethodImplOptions.Synchronized)]
			add { this.newTargetModeHandler += value; }
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove { this.newTargetModeHandler -= value; }
		}
		public void OnNewTargetMode(TargetModes mode)
		{
			if (this.newTargetModeHandler != null) {
				this.newTargetModeHandler(this, new NewTargetModeEventArgs(mode));
			}
		}

		public event NewTrackLightDelegate NewTrackLight {
			[MethodImpl(MethodImplOptions.Synchronized)]
			add { this.newTrackLightHandler += value; }
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove { this.newTrackLightHandler -= value; }
		}
		public void OnNewTrackLight(TrackLight mode)
		{
			if (this.newTrackLightHandler != null) {
				this.newTrackLightHandler(this, new NewTrackLightEventArgs(mode));
			}
		}

		/// <summary>
		/// Subscribers to NewHasTiltData are kept in the laserOnOffHandler field.
		/// </summary>
		public event InstrumentConnection.NewOnOffEventHandler NewHasTiltData {
			[MethodImpl(MethodImplOptions.Synchronized)]
			add { this.laserOnOffHandler += value; }
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove { this.laserOnOffHandler -= value; }
		}
		public void OnNewHasTiltData(bool bHasTiltData)
		{
			if (this.laserOnOffHandler != null) {
				this.laserOnOffHandler(this, new InstrumentConnection.OnOffEventsArg(bHasTiltData));
			}
		}

		/// <summary>
		/// Subscribers to NewInstrumentIsLevelState are kept in the lockOnOffHandler field.
		/// </summary>
		public event InstrumentConnection.NewOnOffEventHandler NewInstrumentIsLevelState {
			[MethodImpl(MethodImplOptions.Synchronized)]
			add { this.lockOnOffHandler += value; }
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove { this.lockOnOffHandler -= value; }
		}
		public void OnNewInstrumentIsLevelState(bool bIsLevelState)
		{
			if (this.lockOnOffHandler != null) {
				this.lockOnOffHandler(this, new InstrumentConnection.OnOffEventsArg(bIsLevelState));
			}
		}

		public void GetCurrentInstrumentPt(out NLLocation stationLoc, out string sStationName)
		{
			// When StationSetupValid is false the outputs are an invalid location and an empty
			// name. Otherwise the name is the stored instrumentPointName and the location is
			// CurrentStation's.
			if (this.StationSetupValid == true) {
				stationLoc = this.CurrentStation.Location;
				sStationName = instrumentPointName;
			} else {
				//default string
				stationLoc = NLLocation.GetInvalidLoc();
				sStationName = string.Empty;
			}
		}

		public void GetCurrentStationAndBacksight(out NLLocation stationLoc, out NLLocation backsightLoc, out string sStationName, out string sBacksightName)
		{
			// If we have a valid station..
			if (StationSetupValid == true) {
				// Both locations come from CurrentStation and both names from the fields written
				// by SetStationAndBacksight.
				stationLoc = CurrentStation.Location;
				backsightLoc = CurrentStation.BacksightLocation;
				sStationName = instrumentPointName;
				sBacksightName = backsightName;
			} else {
				//default string
				stationLoc = NLLocation.GetInvalidLoc();
				backsightLoc = NLLocation.GetInvalidLoc();
				sStationName = string.Empty;
				sBacksightName = string.Empty;
			}
		}

		public void SetStationAndBacksight(string stationName, string backsightName)
		{
			// Both locations start invalid and stay so for any name that matches no control point.
			NLLocation stationLoc = NLLocation.GetInvalidLoc();
			NLLocation backsightLoc = NLLocation.GetInvalidLoc();

			// Look up the location of the station and backsight in the project
			List<IGCPoint> pPoints = GetControlPoints();

			// Linear scan of the control points that stops once both locations are valid. If one
			// name matches several points, the last match before that stop wins. If the station
			// and backsight names are equal, both get the same location.
			for (int i = 0; i < pPoints.Count; ++i) {
				// Do the names match?
				if (pPoints[i][PointAttributes.Name].Equals(stationName)) {
					// Retrieve location
					stationLoc = pPoints[i].Location;
				}

				if (pPoints[i][PointAttributes.Name].Equals(backsightName)) {
					// Retrieve location
					backsightLoc = pPoints[i].Location;
				}

				// Have we found both locations? If so, break
				if (stationLoc.IsValid() && backsightLoc.IsValid()) {
					break;
				}
			}

			// Names are stored and CurrentStation is replaced even when neither point was found,
			// so later shots compute locations from whatever locations the lookup produced.
			this.instrumentPointName = stationName;
			this.backsightName = backsightName;
			// Set the station information, even if the station name is not found in the database
			CurrentStation = new StationRecord(stationLoc, backsightLoc);
		}

	}
}
