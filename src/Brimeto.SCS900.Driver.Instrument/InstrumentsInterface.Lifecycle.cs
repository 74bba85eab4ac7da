/*
 * Wraps an InstrumentManager in a single, lazily created object that the rest of the program uses
 * to reach the connected instrument. Initialize creates the manager, routes native log messages to
 * the application logger, subscribes to connection found and removed events, registers with the
 * component controller and starts a one-second heartbeat timer. A found connection is wrapped and
 * passed on to listeners but is not used until InitializeConnection makes it the active connection
 * and subscribes to its events. Most status members treat a null manager or a missing active
 * connection as "not connected". StopInstruments undoes this startup, and SetShapeObjectDB must be
 * called before GetControlPoints.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.IO.Ports;
using System.Runtime.InteropServices;
using Brimeto.Notelib;
using Brimeto.SCS900.Framework.Application;
using Brimeto.SCS900.Framework.Data;
using Brimeto.SCS900.Framework.Position;
using Brimeto.SCS900.Framework.Utilities;
using Brimeto.SCS900.UI;

namespace Brimeto.SCS900.Driver.Instrument
{
    /// <summary>
    /// Object representing access to Instrument and NAV300 systems manager functionality
    /// </summary>
    public partial class InstrumentsInterface : IPositionInterface, IComponentObject
    {
        /// <summary>
        /// Functions to prevent instrument sleep when connected via Bluetooth
        /// </summary>
        [DllImport("kernel32.dll")]
        public static extern uint SetThreadExecutionState(uint esFlags);

        /// <summary>
        /// Flag values passed to SetThreadExecutionState; combining ES_CONTINUOUS with the other
        /// flags keeps the requested state in force until the next call changes it.
        /// </summary>
        public const uint ES_CONTINUOUS = 0x80000000;
        public const uint ES_SYSTEM_REQUIRED = 0x00000001;
        public const uint ES_AWAYMODE_REQUIRED = 0x00000040;
        public const uint ES_DISPLAY_REQUIRED = 0x00000002;

        /// <summary>
        /// Function to set X-Bay status.
        /// </summary>
        [DllImport("Yuma2Api.dll")]
        public static extern int SetXBayStatus(byte byteStatus);
        /// <summary>
        /// Stays null until Initialize succeeds and is set back to null if manager initialization
        /// fails; ConnectedToInstrument, ConnectedToEmulator and SetWndHandle check it before use.
        /// </summary>
        private InstrumentManager instrumentManager;
        /// <summary>
        /// Created on first access through TheInstruments and reused afterwards.
        /// </summary>
        private static InstrumentsInterface instance;

        private double backsightHAReading;

        public static IShapeObjectDB m_theShapeObjectDB;

        private TSShotData lastShotData;

        private InstrumentAPIWrapper.APPLICATION_LOGGER_HOOK loggerHook;

        /// <summary>
        /// Created only at the end of a successful Initialize, so a null value tells
        /// StopInstruments that there is nothing to stop.
        /// </summary>
        private Timer pollTimer;
        /// <summary>
        /// A set of flags rebuilt from scratch by UpdateTsStatusMode and read through
        /// GetTsStatusMode.
        /// </summary>
        private TSStatusMode statusMode;

        //////////////////////////////
        /// Data members
        //////////////////////////////

        /// <summary>
        /// Has connection to the instrument been lost?
        /// </summary>
        private bool connectionLost = true;

        /// <summary>
        /// Cached horizontal angle from most recent position update event
        /// </summary>
        private double lastHorizontalAngle = NLConstants.NL_MISSING_DOUBLE;

        /// <summary>
        /// Cached vertical angle from most recent position update event
        /// </summary>
        private double lastVerticalAngle = NLConstants.NL_MISSING_DOUBLE;


        private TargetModes targetMode;
        private uint radioChannel;
        private uint networkAddress;

        /// <summary>
        /// Defaults to standard startup until SetTsStartupMode replaces it.
        /// </summary>
        private InstrumentAPIWrapper.STARTUPMODE startupMode = InstrumentAPIWrapper.STARTUPMODE.SM_STANDARD;
        private uint activeRadioPort = 1;

        private static Guid lastDriverModelId;

        /// <summary>
        /// Information about the attached bluetooth device
        /// </summary>
        private BluetoothDevice bluetoothDevice;

        private string btPin = string.Empty;
        private int connectionDepth = 1;


        /// <summary>
        /// Protected insturment connection established delegate
        /// </summary>
        private InstrumentConnectionEventHandler connectedHandler;

        /// <summary>
        /// Protected instrument connection removed delegate
        /// </summary>
        private InstrumentConnectionEventHandler connectionRemovedHandler;

        /// <summary>
        /// Protected instrument connection state changed delegate
        /// </summary>
        private InstrumentConnectionStateHandler connectionStateHandler;

        protected DateTime m_LastTimeSendPosition = DateTime.Now;
        
        private TsDeviceData deviceData;

        private Brimeto.Notelib.NLLocation lastShotLocation;

        private LevelingDataDelegate levelingDataHandler;

        private NewShotRawDataDelegate newShotRawDataHandler;

        private NewShotDataDelegate newShotDataHandler;

        private NewPositionDataDelegate newPositionDataHandler;

        private NewHADelegate haHandler;

        private NewVADelegate newVAHandler;

        private NewSDDelegate newSDHandler;

        private NewAutoLockStateDelegate autoLockHandler;

        private InstrumentConnection.NewOnOffEventHandler edmOnOffHandler;

        private NewEdmModeDelegate edmModeHandler;

        private NewLaserPointerStateDelegate laserPointerHandler;

        private NewTargetModeDelegate newTargetModeHandler;

        private NewTrackLightDelegate newTrackLightHandler;

        private InstrumentConnection.NewOnOffEventHandler laserOnOffHandler;

        private InstrumentConnection.NewOnOffEventHandler lockOnOffHandler;

        private string instrumentPointName;

        private string backsightName;

        private NewHRDelegate hrHandler;

        private double targetHeight;

        private double hiValue;

        private double drOffset;

        private PrismTypes prismType = PrismTypes.Custom;

        private PrismModes prismMode;
        private int m_iTargetId;

        protected TsSetupHelper m_setupHelper;

        private int autoTrackOn = 1;

        protected TsStationData m_atStationData = new TsStationData();

        protected List<TsStationData> m_backsightStationDataList = new List<TsStationData>();

        private EventHandler currentStationChangedHandlers;

        private double currentTsScaleFactor = NLConstants.NL_MISSING_DOUBLE;

        private double savedTsScaleFactor = NLConstants.NL_MISSING_DOUBLE;

        private bool collimationInProgress;

        private bool activePlusFreezingMode;

        private SerialPort rawDataOutputPort;

        private IApplication application;

        private IApplicationLogger applicationLogger;

        private bool orionDisabled;

        private EdmModes currentEdmMode;

        private EdmModes pendingEdmMode;

        private MEASUREMODE currentMeasureMode;

        private StationRecord currentStation;

        private double backsightCircle;

        /// <summary>
        /// Private so that instances can only be obtained through TheInstruments.
        /// </summary>
        private InstrumentsInterface()
        {
        }

        /// <summary>
        /// Reports where instrument messages are viewed, chosen from the active connection's
        /// interface; with no active connection the result is None.
        /// </summary>
        public InstrumentView InstView
        {
            get
            {
                if (!this.ConnectedToInstrument)
                    return InstrumentView.None;

                // For example, a Bluetooth connection gives FromInstrument, while the simulator's
                // Null interface gives Remote.
                switch (instrumentManager.ActiveConnection.GetConnectionInterface())
                {
                    case ConnectionInterfaces.InstrumentCAN:
                    case ConnectionInterfaces.Bluetooth:
                    case ConnectionInterfaces.USB:
                        return InstrumentView.FromInstrument;

                    case ConnectionInterfaces.IPPP:
                    case ConnectionInterfaces.Null:   // Simulator always sends messages to NAV300
                    case ConnectionInterfaces.WiFi:   // Orion
                        return InstrumentView.Remote;
                }

                // Any interface not listed above is also treated as Remote.
                return InstrumentView.Remote;
            }
        }

        public static InstrumentsInterface TheInstruments
        {
            get
            {
                if (null == instance)
                {
                    instance = new InstrumentsInterface();
                }

                return instance;
            }
        }

        /// <summary>
        /// True only when the manager exists and has an active connection, so it is false both
        /// before Initialize and after a failed Initialize.
        /// </summary>
        public bool ConnectedToInstrument
        {
            get
            {
                if (null == instrumentManager)
                {
                    return false;
                }

                return (null != instrumentManager.ActiveConnection);
            }
        }

        /// <summary>
        /// Adds to ConnectedToInstrument the condition that the active connection reports itself as
        /// a manual instrument.
        /// </summary>
        public bool ConnectedToEmulator
        {
            get
            {
                if (null == instrumentManager)
                {
                    return false;
                }

                return (null != instrumentManager.ActiveConnection
                        && instrumentManager.ActiveConnection.IsManualInstrument());
            }
        }

        /// <summary>
        /// Before a successful Initialize the handle is silently ignored rather than stored for
        /// later use.
        /// </summary>
        public void SetWndHandle(IntPtr handle)
        {
            if (null == instrumentManager)
            {
                return;
            }

            instrumentManager.SetHandle(handle);
        }

        public static void SetShapeObjectDB(IShapeObjectDB db)
        {
            m_theShapeObjectDB = db;
        }

        /// <summary>
        /// Requires SetShapeObjectDB to have been called first. An empty NLExtents is passed to the
        /// query, and the results are copied into a new list that the caller owns.
        /// </summary>
        public List<IGCPoint> GetControlPoints()
        {
            NLExtents theExtents = new NLExtents();

            List<IGCPoint> theList = new List<IGCPoint>();

            foreach (IGCPoint shape in m_theShapeObjectDB.GetControlPoints(theExtents))
            {
                theList.Add(shape);
            }

            return theList;
        }

        /// <summary>
        /// This method handles any windows messages coming from the doze battery 
        /// timer or from some kind of connection state change notification.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void HandleDataUpdateMessage(object sender, EventNotifierArgs e)
        {
            // Messages that arrive while there is no active connection are dropped.
            if (ConnectedToInstrument)
            {
                instrumentManager.HandleDataUpdateMessage(e.WParam, e.LParam);
            }

            return;
        }

        /// <summary> 
        /// 
        /// </summary>
        /// <returns></returns>
        public bool IsConnectionLost()
        {
            // With no active connection the result is true whatever the flag holds; otherwise the
            // flag set through SetConnectionLostFlag decides.
            if (!this.ConnectedToInstrument)
                return true;

            return connectionLost;
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="bIsLost"></param>
        /// <returns></returns>
        public void SetConnectionLostFlag(bool bIsLost)
        {
            connectionLost = bIsLost;
        }

        public TSShotData LastTakenShotData
        {
            get { return lastShotData; }
        }

        public void GetLastTakenShotPositionData(
           out IPosition posData, out NLLocation shotLocation)
        {
            // Starts as invalid so that it stays invalid when there is no shot or no current
            // station.
            shotLocation = NLLocation.GetInvalidLoc();

            TSShotData shotData = LastTakenShotData;

            // With no shot taken yet, posData is null and shotLocation is invalid.
            if (shotData == null)
            {
                posData = null;
                return;
            }

            // Without a current station the location cannot be computed, but a PositionData is
            // still built with the invalid location.
            if (this.CurrentStation != null)
            {
                GetLocationFromShotData(
                    this.CurrentStation.Location, shotData, out shotLocation);
            }

            TsDeviceData mDeviceData = new TsDeviceData(shotData);

            posData = new PositionData(mDeviceData, shotLocation);
        }

        /// <summary>
        /// 
        /// </summary>
        /// <returns></returns>
        public double LastTakenHAngle
        {
            get { return lastHorizontalAngle; }
        }

        /// <summary>
        /// 
        /// </summary>
        /// <returns></returns>
        public double LastTakenVAngle
        {
            get { return lastVerticalAngle; }
        }

        public IApplication Application
        {
            get { return application; }
            private set { application = value; }
        }

        internal IApplicationLogger ApplicationLogger
        {
            get { return applicationLogger; }
            private set { applicationLogger = value; }
        }

        public void SetTsStartupMode(InstrumentAPIWrapper.STARTUPMODE mode)
        {
            startupMode = mode;
        }

        public Brimeto.SCS900.UI.TSStatusMode GetTsStatusMode()
        {
            return statusMode;
        }

        public bool Initialize(IComponentController theComponentController, IApplication application)
        {
            Application = application;

            ApplicationLogger = application.GetApplicationLogger("ApplicationLogger.Name");

            // Kept in a field so the delegate stays reachable for as long as the native side may
            // call back through the hook.
            loggerHook = new InstrumentAPIWrapper.APPLICATION_LOGGER_HOOK(LogTsMessage);
            InstrumentAPIWrapper.SetApplicationLoggerHook(loggerHook);

            // The logger is reconfigured only when this option is installed, so the Full branch of
            // the conditional is the one used; otherwise the logger configuration is left as it
            // was.
            bool bIsOrionDisabled = application.IsOptionInstalled("OPT_ORION_SUPPORTED_DISABLED");
            if (bIsOrionDisabled)
                application.ConfigureLogger("ApplicationLogger.Name",
                bIsOrionDisabled ? LoggingLevels.Full : LoggingLevels.Off);

            // If manager initialization fails, the manager is cleared and the method returns
            // before subscribing to events, registering the component or creating the timer.
            instrumentManager = new InstrumentManager();

            if (!instrumentManager.Initialize(false))
            {
                instrumentManager = null;

                return false;
            }

            // Both handlers are attached before the component is registered and before the timer
            // starts, so connection events raised from this point on reach this object.
            instrumentManager.NewInstrumentConnectionFound
                += new InstrumentManager.InstrumentConnectionEventHandler(HandleConnectionFound);

            instrumentManager.InstrumentConnectionRemoved
                += new InstrumentManager.InstrumentConnectionEventHandler(HandleConnectionRemoved);

            theComponentController.RegisterComponent(this);

            // An interval of 1000 ms means HandleTsStatusUpdate runs about once a second for as
            // long as the timer stays enabled.
            pollTimer = TimerManager.CreateTimer(TimerType.TimerTypeHeartBeat);
            pollTimer.Interval = 1000;
            pollTimer.Tick += new EventHandler(HandleTsStatusUpdate);
            pollTimer.Enabled = true;

            return true;
        }

        private void LogTsMessage(
            [In] InstrumentAPIWrapper.tsLoggerType logLevel, [In] string logMsg)
        {
            ApplicationLogger.Log(logLevel, logMsg);
        }


        /// <summary>
        /// Updates the statusMode based on the current state of the TS
        /// </summary>
        protected void UpdateTsStatusMode()
        {
            // Reset on every call so that flags from an earlier state do not carry over; when
            // disconnected, the result stays NoStatus.
            statusMode = TSStatusMode.NoStatus;

            if (ConnectedToInstrument == false)
            {
                return;
            }

            if (IsConnectionLost())
            {
                // A lost connection sets only NoInstrument, with no target or distance flags.
                statusMode |= TSStatusMode.NoInstrument;
            }
            else  // Connected to an instrument, let's get more details
            {
                // Check for lock on Target
                bool prismSignal;

                // When the signal state cannot be read, the result is NoTarget if autolock is off
                // and the instrument is not locked on a target, and Unknown otherwise.
                if (GetPrismSignalState(out prismSignal) == false)
                {
                    statusMode |= (this.IsAutolockOn() == false && this.IsLockedOnTarget() == false) 
                        ? TSStatusMode.NoTarget : TSStatusMode.Unknown;
                }
                else
                {
                    // The signal state is read a second time. If that read fails the flag is
                    // Unknown; otherwise a true signal gives Laser and a false one gives Prism.
                    statusMode |= (GetPrismSignalState(out prismSignal) == false) ? TSStatusMode.Unknown :  
                        prismSignal ? TSStatusMode.Laser : TSStatusMode.Prism;
                }


                // Example: connected, not lost, a signal read of true and not in DR mode gives
                // Laser | Distance.
                if (InstrumentsInterface.TheInstruments.IsInDRMode == false)   // Doesn't have a distance when in DR mode
                {
                    statusMode |= TSStatusMode.Distance;
                }
            }
        }

        public bool StopInstruments(IComponentController theComponentController)
        {
            // True is returned even when Initialize never ran or failed before creating the timer,
            // so callers can always call this during shutdown.
            if (null == pollTimer)
            {
                return true;
            }

            // The timer is disabled first so that no status tick runs while the connection is torn
            // down below.
            pollTimer.Enabled = false;

            if (null == instrumentManager)
            {
                return true;
            }

            // Teardown order is unregister, disconnect, destroy the manager and then close the raw
            // data output port.
            theComponentController.UnregisterComponent(this);

            instrumentManager.DisconnectFromInstrument(false);

            instrumentManager.Destroy();

            CloseRawDataOutputPort();

            return true;
        }

        /// <summary>
        /// 
        /// </summary>
        public bool OrionSupportedDisabled
        {
            get { return orionDisabled; }
            private set { orionDisabled = value; }
        }

        /// <summary>
        /// Listeners hear about the removal while this object is still subscribed to the
        /// connection, and only then are the connection's events detached.
        /// </summary>
        private void HandleConnectionRemoved(object sender, InstrumentManager.InstrumentConnectionEventArgs e)
        {
            OnInstrumentConnectionRemoved(
                new InstrumentsInterfaceConnection(e.Connection));

            UnsubscribeFromConnection(e.Connection);
        }

        private void HandleConnectionFound(
            object sender, InstrumentManager.InstrumentConnectionEventArgs e)
        {
            // The found connection is only announced to listeners; it becomes active only when
            // InitializeConnection is called for it.
            OnNewInstrumentConnectionFound(
                new InstrumentsInterfaceConnection(e.Connection));
        }

        /// <summary>
        /// Initializes the given connection
        /// </summary>
        /// <param name="interfaceConnection"></param>
        /// <returns></returns>
        public InstrumentsInterface.InitializationError InitializeConnection(
            InstrumentsInterfaceConnection interfaceConnection)
        {
            InstrumentConnection connection = interfaceConnection.Connection;

            // On failure the connection is disposed and the current active connection is left
            // unchanged.
            if (!connection.Initialize())
            {
                connection.Dispose();

                return InstrumentsInterface.InitializationError.GeneralFailure;
            }
            else
            {
                // The connection is made active before subscribing and applying workflow settings,
                // so both steps run with the new connection as the active one.
                instrumentManager.ActiveConnection = connection;

                SubscribeToConnection(connection);

                ApplyWorkflowSettings();
            }

            return InstrumentsInterface.InitializationError.Success;

        }



        /// <summary>
        /// Attempts to fetch the ModelGroup of the ActiveConnection
        /// </summary>
        /// <returns></returns>
        public InstrumentModelGroups GetInstrumentModelGroup()
        {
            // Dereferences instrumentManager, so it needs a successful Initialize; with no active
            // connection it returns Unknown.
            if (null == instrumentManager.ActiveConnection)
            {
                return InstrumentModelGroups.Unknown;
            }

            return GetInstrumentModelGroup(instrumentManager.ActiveConnection);
        }

        /// <summary>
        /// Attempts to fetch the ModelGroup of the specified connection
        /// </summary>
        /// <returns></returns>
        public InstrumentModelGroups GetInstrumentModelGroup(InstrumentConnection connection)
        {
            // The name checks are ordered: the series prefix first, then the CCOG prefix, then the
            // capability checks, and the first match decides the group.
            string name = connection.GetName();
            if (name.StartsWith("SPS500SERIESPREFIX") == true)
            {
                // The series prefix is stripped and the rest is checked for the model prefixes. An
                // empty remainder gives Unknown, and a remainder matching none of them falls
                // through to the checks below.
                name = name.Remove(0, "SPS500SERIESPREFIX".Length);
                if (name.Length == 0)
                {
                    return InstrumentModelGroups.Unknown;
                }

                if (name.StartsWith("SPS620PREFIX") == true)
                {
                    return InstrumentModelGroups.SPS620;
                }

                if (name.StartsWith("SPS720PREFIX") == true)
                {
                    return InstrumentModelGroups.SPS720;
                }

                if (name.StartsWith("SPS920PREFIX") == true)
                {
                    return InstrumentModelGroups.SPS920;
                }
            }

            if (name.StartsWith("CCOGPREFIX") == true)
            {
                return InstrumentModelGroups.OrionBC;
            }

            // Shot control is tested before enhanced survey, so a connection with both
            // capabilities is classed as OrionElteza or OrionHCC, never OrionSurvey.
            if (connection.IsInstrumentCapable(InstrumentCapabilities.CAP_SHOT_CONTROL))
            {
                if (name.StartsWith("HILTIORIONPREFIX") == true)
                {
                    return InstrumentModelGroups.OrionElteza;
                }
                else
                {
                    return InstrumentModelGroups.OrionHCC;
                }
            }

            if (connection.IsInstrumentCapable(InstrumentCapabilities.CAP_ENHANCED_SURVEY))
            {
                return InstrumentModelGroups.OrionSurvey;
            }

            // Reached when no prefix or capability matched.
            return InstrumentModelGroups.OrionUnknownDivision;
        }

        public TargetModes CurrentTargetMode
        {
            get { return targetMode; }
        }
    }
}
