/*
 * Holds the event-argument classes, delegates, enums and small data records that
 * InstrumentsInterface exposes, plus a few of its members: a test hook that forces the
 * target-locked status on the active connection, a status-update handler, and a static constructor
 * that resets shared state. Most nested classes store values once in their constructor and expose
 * them through properties with private setters, so subscribers cannot alter them.
 * InstrumentOperation is the public handle around an internal InstrumentCommand: it forwards
 * cancel, wait and status queries to that command and disposes it when it is disposed.
 */
using System;
namespace Brimeto.SCS900.Driver.Instrument
{
	public partial class InstrumentsInterface : Brimeto.SCS900.Framework.Position.IPositionInterface, Brimeto.SCS900.Framework.Utilities.IComponentObject
	{
		/// <summary>
		/// Forces the target-locked status on the active instrument connection. With no active
		/// connection it changes nothing and returns false; otherwise it forwards bLocked and
		/// returns true.
		/// </summary>
		public bool SetFakeTsTargetLocked(bool bLocked)
		{
			InstrumentConnection activeConnection = this.instrumentManager.ActiveConnection;
			if (activeConnection == null)
			{
				return false;
			}
			this.instrumentManager.ActiveConnection.SetTargetLockedStatus(bLocked);
			return true;
		}

		/// <summary>
		/// Ignores sender and arguments; any status update simply triggers a full refresh of the
		/// status mode.
		/// </summary>
		private void HandleTsStatusUpdate(object sender, System.EventArgs e)
		{
			this.UpdateTsStatusMode();
		}

		/// <summary>
		/// Sets the shared static fields to null and Guid.Empty before any instance or static
		/// member is used, so the first instance starts with no cached state.
		/// </summary>
		static InstrumentsInterface()
		{
			InstrumentsInterface.instance = null;
			InstrumentsInterface.m_theShapeObjectDB = null;
			InstrumentsInterface.lastDriverModelId = System.Guid.Empty;
		}

		/// <summary>
		/// Carries one double for the HA, HR, SD and VA change delegates declared below.
		/// </summary>
		public class DoubleValueEventArg : System.EventArgs
		{
			private double doubleValue;

			public double Value
			{
				get
				{
					return this.doubleValue;
				}
				private set
				{
					this.doubleValue = value;
				}
			}

			public DoubleValueEventArg(double value)
			{
				this.Value = value;
			}
		}

		/// <summary>
		/// Pairs a station location with its backsight location. Invalidate keeps the object but
		/// marks both locations invalid.
		/// </summary>
		public class StationRecord
		{
			private Brimeto.Notelib.NLLocation location;

			private Brimeto.Notelib.NLLocation backsightLocation;

			public Brimeto.Notelib.NLLocation Location
			{
				get
				{
					return this.location;
				}
				private set
				{
					this.location = value;
				}
			}

			public Brimeto.Notelib.NLLocation BacksightLocation
			{
				get
				{
					return this.backsightLocation;
				}
				private set
				{
					this.backsightLocation = value;
				}
			}

			/// <summary>
			/// This class has no vertical-setup data, so the result is always false.
			/// </summary>
			public bool IsVertSetup
			{
				get
				{
					return false;
				}
			}

			public StationRecord(Brimeto.Notelib.NLLocation station, Brimeto.Notelib.NLLocation backsight)
			{
				this.Location = station;
				this.BacksightLocation = backsight;
			}

			public void Invalidate()
			{
				// GetInvalidLoc is used instead of null so readers still receive a location
				// object, one marked invalid.
				this.Location = Brimeto.Notelib.NLLocation.GetInvalidLoc();
				this.BacksightLocation = Brimeto.Notelib.NLLocation.GetInvalidLoc();
			}
		}

		/// <summary>
		/// A mutable bag of public fields describing one measured station point; the constructor
		/// fills every field, so no field starts out null.
		/// </summary>
		public class TsStationData
		{
			public Brimeto.SCS900.Framework.Data.jobPointRecType m_eRecordType;

			public Brimeto.SCS900.Framework.Data.jobPointSubType m_eRecordSubType;

			public string m_sPointName;

			public string m_sPointCode;

			public Brimeto.Notelib.NLLocation m_measuredLoc;

			public Brimeto.Notelib.NLLocation m_designLoc;

			public Brimeto.SCS900.Framework.Position.TsDeviceData m_rawPosData;

			public double m_dTargetHt;

			public double m_dDRTargetOffset;

			public System.Collections.Generic.List<Brimeto.SCS900.Framework.Position.TsRepShotData> m_shotDataList;

			public ShotPrismInfo m_shotPrismInfo;

			public TsStationData()
			{
				this.m_eRecordType = Brimeto.SCS900.Framework.Data.jobPointRecType.CO_YYCO_TYPE_NORMAL;
				this.m_eRecordSubType = Brimeto.SCS900.Framework.Data.jobPointSubType.CO_YYCO_SUB_NORMAL;
				this.m_sPointName = string.Empty;
				this.m_sPointCode = string.Empty;
				this.m_measuredLoc = new Brimeto.Notelib.NLLocation();
				this.m_designLoc = new Brimeto.Notelib.NLLocation();
				// Target height and DR target offset start as NL_MISSING_DOUBLE rather than 0,
				// because 0 is a real height or offset; readers must compare against that constant
				// to tell whether a value was set.
				this.m_dTargetHt = Brimeto.Notelib.NLConstants.NL_MISSING_DOUBLE;
				this.m_dDRTargetOffset = Brimeto.Notelib.NLConstants.NL_MISSING_DOUBLE;
				this.m_shotDataList = new System.Collections.Generic.List<Brimeto.SCS900.Framework.Position.TsRepShotData>();
				this.m_shotPrismInfo = new ShotPrismInfo();
			}
		}

		/// <summary>
		/// Callers hold this instead of the InstrumentCommand, which stays internal. Each query
		/// forwards straight to the wrapped command, so results mean whatever that command reports.
		/// </summary>
		public class InstrumentOperation : System.IDisposable
		{
			protected bool m_disposed;

			private InstrumentCommand command;

			private InstrumentCommand Command
			{
				get
				{
					return this.command;
				}
				set
				{
					this.command = value;
				}
			}

			/// <summary>
			/// SuppressFinalize runs on every call, even when Dispose(true) is skipped because
			/// m_disposed is already set.
			/// </summary>
			public void Dispose()
			{
				if (!this.m_disposed)
				{
					this.Dispose(true);
				}
				GC.SuppressFinalize(this);
			}

			/// <summary>
			/// Disposes the wrapped command only when called with disposing true and m_disposed is
			/// false.
			/// </summary>
			protected virtual void Dispose(bool disposing)
			{
				if (this.m_disposed)
				{
					return;
				}
				if (disposing)
				{
					this.Command.Dispose();
				}
			}

			internal InstrumentOperation(InstrumentCommand command)
			{
				this.Command = command;
			}

			/// <summary>
			/// The wrapped command decides how cancelling happens and whether the call waits; the
			/// bool is its result passed through unchanged.
			/// </summary>
			public bool Cancel()
			{
				return this.Command.Cancel();
			}

			public bool IsFinished()
			{
				return this.Command.IsFinished();
			}

			public bool WaitForFinish()
			{
				return this.Command.WaitForFinish();
			}

			public bool DidFinishSuccessfully()
			{
				return this.Command.DidFinishSuccessfully();
			}

			public bool IsSearchTargetFound()
			{
				return this.Command.IsSearchTargetFound();
			}
		}

		/// <summary>
		/// One result of a scan: the index, the HA/VA pair that was aimed at, the map location and
		/// the shot data. shot starts with both angles at 0, and shotMapLoc starts invalid until a
		/// result is stored.
		/// </summary>
		public class ScanPointShotResult
		{
			public int iIndex;

			public ScanPointShot shot;

			public Brimeto.Notelib.NLLocation shotMapLoc;

			public Brimeto.SCS900.Framework.Position.TSShotData shotData;

			public ScanPointShotResult()
			{
				this.shot = default(ScanPointShot);
				this.shotMapLoc = Brimeto.Notelib.NLLocation.GetInvalidLoc();
				this.shotData = new Brimeto.SCS900.Framework.Position.TSShotData();
			}
		}

		/// <summary>
		/// Describes one selectable instrument model. Its identity is the pair DriverId and
		/// DriverModelId, and SupportedConnections is a bit set of SupportedConnectionTypes.
		/// </summary>
		public class InstrumentModel : Brimeto.Notelib.INLFormattableSmartString
		{
			public readonly System.Guid DriverId;

			public readonly System.Guid DriverModelId;

			public readonly Brimeto.Notelib.NLSmartString BrandDisplayName;

			public readonly Brimeto.Notelib.NLSmartString ModelDisplayName;

			private InstrumentsInterface.SupportedConnectionTypes supportedConnectionTypes;

			public bool Emulated
			{
				get
				{
					// A model counts as emulated when its driver id equals the emulator family id,
					// whatever its model id.
					return this.DriverId == EmulatedConnection.EmulatorFamilyGuid;
				}
			}

			public bool SupportsRadio
			{
				get
				{
					// Tests one bit of the flag set. For example, SupportedConnections = Radio |
					// Cable = 5 gives 5 & 1 = 1, which equals Radio, so the result is true; with
					// Bluetooth, 5 & 2 = 0, so SupportsBluetooth is false.
					return (this.SupportedConnections & InstrumentsInterface.SupportedConnectionTypes.Radio) == InstrumentsInterface.SupportedConnectionTypes.Radio;
				}
			}

			public bool SupportsBluetooth
			{
				get
				{
					return (this.SupportedConnections & InstrumentsInterface.SupportedConnectionTypes.Bluetooth) == InstrumentsInterface.SupportedConnectionTypes.Bluetooth;
				}
			}

			public bool SupportsCable
			{
				get
				{
					return (this.SupportedConnections & InstrumentsInterface.SupportedConnectionTypes.Cable) == InstrumentsInterface.SupportedConnectionTypes.Cable;
				}
			}

			public InstrumentsInterface.SupportedConnectionTypes SupportedConnections
			{
				get
				{
					return this.supportedConnectionTypes;
				}
				private set
				{
					this.supportedConnectionTypes = value;
				}
			}

			public InstrumentModel(System.Guid driverId, System.Guid driverModelId, Brimeto.Notelib.NLSmartString brandDisplayName, Brimeto.Notelib.NLSmartString modelDisplayName, InstrumentsInterface.SupportedConnectionTypes supportedConnections)
			{
				this.DriverId = driverId;
				this.DriverModelId = driverModelId;
				this.BrandDisplayName = brandDisplayName;
				this.ModelDisplayName = modelDisplayName;
				this.SupportedConnections = supportedConnections;
			}

			/// <summary>
			/// Both the smart-string form and ToString give only the model display name;
			/// BrandDisplayName is not included.
			/// </summary>
			Brimeto.Notelib.NLSmartString Brimeto.Notelib.INLFormattableSmartString.ToSmartString()
			{
				return this.ModelDisplayName;
			}

			public override string ToString()
			{
				return this.ModelDisplayName.ToString();
			}
		}

		/// <summary>
		/// Public handle for an internal InstrumentConnection, passed to code outside the assembly
		/// through InstrumentConnectionEventArgs.
		/// </summary>
		public class InstrumentsInterfaceConnection
		{
			private InstrumentConnection instrumentConnection;

			internal InstrumentConnection Connection
			{
				get
				{
					return this.instrumentConnection;
				}
				set
				{
					this.instrumentConnection = value;
				}
			}

			internal InstrumentsInterfaceConnection(InstrumentConnection internalConnection)
			{
				this.Connection = internalConnection;
			}
		}

		/// <summary>
		/// A horizontal and vertical angle pair used as the aim direction for one scan shot.
		/// </summary>
		public struct ScanPointShot
		{
			public double dHA;

			public double dVA;
		}

		/// <summary>
		/// No explicit values are given, so each name maps to its declaration position starting at
		/// 0 (Cable = 0, Manual = 4); reordering the names changes the int behind each one.
		/// </summary>
		public enum ConnectionModes : int
		{
			Cable,
			Radio,
			Bluetooth,
			WLAN,
			Manual
		}

		public enum EdmModes : int
		{
			STANDARD,
			TRACKING
		}

		public class NewEdmModeEventArgs : System.EventArgs
		{
			public InstrumentsInterface.EdmModes NewEdmMode;

			public NewEdmModeEventArgs(InstrumentsInterface.EdmModes newEdmMode)
			{
				this.NewEdmMode = newEdmMode;
			}
		}

		public enum InitializationError : int
		{
			Success,
			GeneralFailure,
			UnsupportedModel
		}

		public class InstrumentConnectionEventArgs : System.EventArgs
		{
			private InstrumentsInterface.InstrumentsInterfaceConnection connection;

			public InstrumentsInterface.InstrumentsInterfaceConnection Connection
			{
				get
				{
					return this.connection;
				}
				private set
				{
					this.connection = value;
				}
			}

			public InstrumentConnectionEventArgs(InstrumentsInterface.InstrumentsInterfaceConnection connection)
			{
				this.Connection = connection;
			}
		}

		public delegate void InstrumentConnectionEventHandler(object sender, InstrumentsInterface.InstrumentConnectionEventArgs e);

		/// <summary>
		/// Good, TemporarilyLost and Lost are the states carried by
		/// InstrumentConnectionStateEventArgs.
		/// </summary>
		public enum InstrumentConnectionState : int
		{
			Good,
			TemporarilyLost,
			Lost
		}

		public class InstrumentConnectionStateEventArgs : System.EventArgs
		{
			private InstrumentsInterface.InstrumentConnectionState connectionState;

			public InstrumentsInterface.InstrumentConnectionState ConnectionState
			{
				get
				{
					return this.connectionState;
				}
				private set
				{
					this.connectionState = value;
				}
			}

			public InstrumentConnectionStateEventArgs(InstrumentsInterface.InstrumentConnectionState state)
			{
				this.ConnectionState = state;
			}
		}

		public delegate void InstrumentConnectionStateHandler(object sender, InstrumentsInterface.InstrumentConnectionStateEventArgs e);

		public enum InstrumentModelGroups : int
		{
			SPS620,
			SPS720,
			OrionHCC,
			OrionSurvey,
			OrionUnknownDivision,
			OrionElteza,
			OrionBC,
			SPS920,
			Unknown
		}

		public enum InstrumentView : int
		{
			None,
			FromInstrument,
			Remote
		}

		/// <summary>
		/// Carries a pair of leveling readings, one trunnion and one sighting value, for
		/// LevelingDataDelegate.
		/// </summary>
		public class LevelingDataEventArgs : System.EventArgs
		{
			public double Trunnion;

			public double Sighting;

			public LevelingDataEventArgs(double trunnion, double sighting)
			{
				this.Trunnion = trunnion;
				this.Sighting = sighting;
			}
		}

		public delegate void LevelingDataDelegate(object sender, InstrumentsInterface.LevelingDataEventArgs e);

		public delegate void NewAutoLockStateDelegate(object sender, InstrumentConnection.OnOffEventsArg e);

		public delegate void NewEdmModeDelegate(object sender, InstrumentsInterface.NewEdmModeEventArgs e);

		public delegate void NewHADelegate(object sender, InstrumentsInterface.DoubleValueEventArg e);

		public delegate void NewHRDelegate(object sender, InstrumentsInterface.DoubleValueEventArg e);

		public delegate void NewLaserPointerStateDelegate(object sender, InstrumentConnection.OnOffEventsArg e);

		public delegate void NewPositionDataDelegate(object sender, Brimeto.SCS900.Framework.Position.PositionUpdateEventArg e);

		public delegate void NewSDDelegate(object sender, InstrumentsInterface.DoubleValueEventArg e);

		public delegate void NewShotDataDelegate(object sender, InstrumentsInterface.NewShotDataEventArgs e);

		/// <summary>
		/// The field initializers mark each angle and distance as missing; this constructor then
		/// overwrites all five values with the ones passed in.
		/// </summary>
		public class NewShotRawDataEventArgs : System.EventArgs
		{
			public double HA = Brimeto.Notelib.NLConstants.NL_MISSING_DOUBLE;

			public double SD = Brimeto.Notelib.NLConstants.NL_MISSING_DOUBLE;

			public double VA = Brimeto.Notelib.NLConstants.NL_MISSING_DOUBLE;

			public uint ShotTickCount;

			public DateTime ShotTimeInUTC;
			
			public NewShotRawDataEventArgs(double ha, double sd, double va, uint ticks, DateTime time)
			{
				this.HA = ha;
				this.SD = sd;
				this.VA = va;
				this.ShotTickCount = ticks;
				this.ShotTimeInUTC = time;
			}
		}

		/// <summary>
		/// Pairs a total station shot with the location derived from it; both are read-only to
		/// subscribers.
		/// </summary>
		public class NewShotDataEventArgs : System.EventArgs
		{
			private Brimeto.SCS900.Framework.Position.TSShotData shotData;

			private Brimeto.Notelib.NLLocation location;

			public Brimeto.SCS900.Framework.Position.TSShotData ShotData
			{
				get
				{
					return this.shotData;
				}
				private set
				{
					this.shotData = value;
				}
			}

			public Brimeto.Notelib.NLLocation Location
			{
				get
				{
					return this.location;
				}
				private set
				{
					this.location = value;
				}
			}

			public NewShotDataEventArgs(Brimeto.SCS900.Framework.Position.TSShotData shotData, Brimeto.Notelib.NLLocation location)
			{
				this.ShotData = shotData;
				this.Location = location;
			}
		}

		public delegate void NewShotRawDataDelegate(object sender, InstrumentsInterface.NewShotRawDataEventArgs e);

		public delegate void NewTargetModeDelegate(object sender, InstrumentsInterface.NewTargetModeEventArgs e);

		public delegate void NewTrackLightDelegate(object sender, InstrumentsInterface.NewTrackLightEventArgs e);

		public delegate void NewVADelegate(object sender, InstrumentsInterface.DoubleValueEventArg e);

		/// <summary>
		/// Prism and target type choices. Values follow declaration order from IM_PRISM = 0 to
		/// IM_AT360 = 7.
		/// </summary>
		public enum PrismModes : int
		{
			IM_PRISM,
			IM_SIMPLE_ID,
			IM_SIMPLE_ID_MEASURE,
			IM_LIGHTHOUSE,
			IM_OSCAR,
			IM_SPLIT,
			IM_LIGHTHOUSE_SEMI_ACTIVE,
			IM_AT360
		}

		public enum RawDataOutputFormats : int
		{
			HAVASD,
			XYZ
		}

		public enum RawDataOutputModes : int
		{
			AfterRecording,
			Continuous
		}

		/// <summary>
		/// Servo behaviour choices, numbered 0 for MANUAL through 7 for MONITORING in declaration
		/// order.
		/// </summary>
		public enum ServoModes : int
		{
			MANUAL,
			AUTOLOCK,
			FINEAIM,
			AUTOLOCKC2,
			FINEAIMC2,
			FOLLOW,
			FOLLOWC2,
			MONITORING
		}

		/// <summary>
		/// Each value is a distinct power of two, so combinations can be stored in one int: Radio |
		/// Bluetooth | Cable = 7, and 0 means no connection type.
		/// </summary>
		[System.Flags]
		public enum SupportedConnectionTypes : int
		{
			Radio = 1,
			Bluetooth = 2,
			Cable = 4
		}

		public enum TargetModes : int
		{
			IR,
			DR
		}

		public class NewTargetModeEventArgs : System.EventArgs
		{
			public InstrumentsInterface.TargetModes NewTargetMode;

			public NewTargetModeEventArgs(InstrumentsInterface.TargetModes newTargetMode)
			{
				this.NewTargetMode = newTargetMode;
			}
		}

		public enum TrackLight : int
		{
			Off,
			Normal,
			High
		}

		public class NewTrackLightEventArgs : System.EventArgs
		{
			public InstrumentsInterface.TrackLight NewTrackLight;

			public NewTrackLightEventArgs(InstrumentsInterface.TrackLight newTrackLight)
			{
				this.NewTrackLight = newTrackLight;
			}
		}
	}
}
