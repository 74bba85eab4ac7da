/*
 * Connects to a total station by leading the user through a graph of selection tasks (brand,
 * model, connection type, then radio, Bluetooth or cable details) that all end at a leveling task.
 * When that final task completes, the workflow creates a ConnectInstrumentCommand, which
 * asynchronously sets the chosen connection parameters on the shared
 * InstrumentsInterface.TheInstruments singleton and tries to connect. OnStart picks the connection
 * mode, OnExecute runs the attempts on the worker side, OnFinish reports failures or applies
 * post-connection setup, and OnCancel signals a kill event that the blocking calls and the retry
 * loop watch. Once the user accepts, OnWorkflowAccept runs version and prism checks and writes
 * instrument details to the task logger.
 */
using System;

using Brimeto.SCS900.Framework;
using Brimeto.SCS900.Framework.Converter;
using Brimeto.SCS900.Framework.Data;
using Brimeto.SCS900.Framework.Utilities;
using Brimeto.SCS900.Framework.WorkflowArgs;
using Brimeto.SCS900.Framework.Workflow;
using Brimeto.SCS900.UI;

using Brimeto.SCS900.Driver.Instrument;

using Brimeto.Notelib;
using Brimeto.SCS900.Resources;

namespace Brimeto.SCS900.Driver.Instrument
{
    /// <summary>
    /// Workflow for connecting to a total station instrument. 
    /// </summary>
    public class TSConnectWorkflow : TSBaseWorkflow
    {
        /// <summary>
        /// Builds the task graph: each AddTaskLink joins a source task to a target task, and most
        /// links are guarded by a condition checker built from a task method plus the parameters it
        /// is given, so one source can branch to several targets.
        /// </summary>
        public TSConnectWorkflow(IWorkflowArgs args)
            : base(args)
        {
            // The brand selection task is the single entry point of the graph; every other task is
            // reached only through the links below.
            BrandSelectionTask brandTask = new BrandSelectionTask(args);

            // This is our list of tasks for this workflow
            AddInitialTask(brandTask);

            // Each task gets the same workflow args, so choices stored by one task (model,
            // connection type, channel, Bluetooth device) can be read by later tasks and by the
            // final command.
            ModelSelectionTask modelTask                 = new ModelSelectionTask(args);
            ConnectionTypeTask connectionTypeTask        = new ConnectionTypeTask(Args);
            RadioChannelTask radioChannelTask            = new RadioChannelTask(Args);
            NetworkIdPanelTask networkIdTask             = new NetworkIdPanelTask(Args);
            ConnectInstrumentEventTask connectEventTask  = new ConnectInstrumentEventTask(Args);
            ConnectInstrumentTask connectTask            = new ConnectInstrumentTask(Args);
            BluetoothDevicePanelTask btDeviceTask        = new BluetoothDevicePanelTask(Args);
            BluetoothPinPanelTask btPinPanelTask         = new BluetoothPinPanelTask(Args);
            BluetoothPinTask btPinTask                   = new BluetoothPinTask(Args);
            LevelingTask levelingTask                    = new LevelingTask(Args);

            // Brand to model is the only outgoing link from the brand task, gated by
            // HasLastInstrumentBrand.
            AddTaskLink(brandTask, CreateConditionChecker(brandTask.HasLastInstrumentBrand, new Param[0]), modelTask);

            // Three links leave the model task: to radio channel when a manual connection type is
            // stored, to the connect-event task for an emulated model, and to connection type
            // selection for a physical model.
            AddTaskLink(modelTask, CreateConditionChecker(modelTask.StoreManualConnectionType, new Param[0]), radioChannelTask);
            AddTaskLink(modelTask, CreateConditionChecker(modelTask.IsSelectedModelEmulated, new Param[] { ConnectInstrumentArgs.LastInstrumentModel }), connectEventTask);
            AddTaskLink(modelTask, CreateConditionChecker(modelTask.IsSelectedModelPhysical, new Param[] { ConnectInstrumentArgs.LastInstrumentModel }), connectionTypeTask);

            // The stored connection type selects one branch: radio goes on to channel and network
            // ID, Bluetooth to device selection, and cable straight to the connect task.
            AddTaskLink(connectionTypeTask, CreateConditionChecker(connectionTypeTask.IsRadioConnection, new Param[] { ConnectInstrumentArgs.LastConnectionTypeParam }), radioChannelTask);
            AddTaskLink(connectionTypeTask, CreateConditionChecker(connectionTypeTask.IsBluetoothConnection, new Param[] { ConnectInstrumentArgs.LastConnectionTypeParam }), btDeviceTask);
            AddTaskLink(connectionTypeTask, CreateConditionChecker(connectionTypeTask.IsCableConnection, new Param[] { ConnectInstrumentArgs.LastConnectionTypeParam }), connectTask);

            // This checker is built from the LastRadioChannelSet parameter alone, with no task
            // method, so the link depends only on that parameter.
            AddTaskLink(radioChannelTask, CreateConditionChecker(new Param[] { ConnectInstrumentArgs.LastRadioChannelSet }), networkIdTask);
            // The network ID panel leads to leveling only when IsNetworkIdOverridden holds.
            AddTaskLink(networkIdTask, CreateConditionChecker(networkIdTask.IsNetworkIdOverridden, new Param[0]), levelingTask);

            // From device selection, an allowed search goes to the PIN task and then the PIN
            // panel, while a blocked search skips the PIN steps and goes directly to leveling.
            AddTaskLink(btDeviceTask, CreateConditionChecker(btDeviceTask.IsSearchAllowed, new Param[] { ConnectInstrumentArgs.LastBtDeviceName }), btPinTask);
            // Unconditional link: the PIN task always continues to the PIN panel.
            AddTaskLink(btPinTask, btPinPanelTask);
            AddTaskLink(btDeviceTask, CreateConditionChecker(btDeviceTask.IsSearchBlocked, new Param[] { ConnectInstrumentArgs.LastBtDeviceName }), levelingTask);
            AddTaskLink(btPinPanelTask, levelingTask);

            // The emulator and cable paths both end at leveling with no further condition.
            AddTaskLink(connectEventTask, levelingTask);
            AddTaskLink(connectTask, levelingTask);

            // This is for when we are finished
            SetFinalTask(levelingTask);
        }

        /// <summary>
        /// The final task's command does the actual connection, so the connection happens only
        /// after the whole graph, leveling included, has been passed.
        /// </summary>
        protected override WorkflowCommand OnCreateFinalCommand(WorkflowPanelTask task)
        {
            return new ConnectInstrumentCommand(task);
        }

        public override Brimeto.Notelib.NLSmartString WorkflowName
        {
            get { return SCS900Strings.Task_ConnectTs; }
        }

        /// <summary>
        /// Runs after the user accepts the finished workflow; the steps need the connection made by
        /// ConnectInstrumentCommand, because they query the instrument's version, capabilities,
        /// prism type and accuracies.
        /// </summary>
        protected override bool OnWorkflowAccept()
        {
            IComponentController compMgr = InstrumentsInterface.TheInstruments.Application.ComponentController;
            InstrumentsInterface instrument = InstrumentsInterface.TheInstruments;
            // NONE is passed, so the version check runs with no extra warning options.
            const DisplayVersionWarningFlags warningFlags = DisplayVersionWarningFlags.NONE;  //Various warning levels.
            compMgr.DisplayVersionWarning(instrument, warningFlags);  // Check the version of the instrument and display an error if neccessary

            // Records that connection info now exists, so later runs can reuse the stored brand,
            // model and connection settings.
            SetBoolParamValue(ConnectInstrumentArgs.HasLastConnectInfo, true);
            // The capability check is given the combined BLUETOOTH and INTERNAL_RADIO flags; when
            // it reports true, the user is reminded to check the instrument's settings.
            if (InstrumentsInterface.TheInstruments.IsInstrumentCapable(Framework.Position.InstrumentCapabilities.BLUETOOTH | Framework.Position.InstrumentCapabilities.INTERNAL_RADIO))
            {
                ShowMessageBox(SCS900Strings.Info_CheckInstrumentSettings, MessageBoxType.BoxTypeOK);
            }
            // validate the prism type, after connection and once UI is ready to pop-up the prism selection screen if required.
            InstrumentsInterface.TheInstruments.ValidateAndCurrentCorrectPrismType(GetUIFactory(), GetUIFactory().GetMainForm());

            // Log the instrument specific info.
            CreateSystemInfoLog();

            // The base accept runs last, after the prism check and the log entry.
            return base.OnWorkflowAccept();
        }

        /// <summary>
        /// Logs instrument specific info. This includes instrument name,
        /// instrument serial number, angle, and edm accuracy.  
        /// </summary>
        private void CreateSystemInfoLog()
        {
            // Writes one logger section with the instrument name, serial number, horizontal and
            // vertical angle accuracy, and four EDM accuracy rows; it does nothing if no logger is
            // stored.
            IGCTaskLogger logger;

            // The logger comes from the workflow data set; if the entry is missing or not an
            // IGCTaskLogger, the cast yields null.
            logger = GetData(LoggerDataSet.IGCTaskLogger_Manager) as IGCTaskLogger;

            // The endless loop runs once and acts as a block that can be left early with break;
            // here it stops before any section is started when there is no logger.
            for (; ; )
            {
                if (logger == null)
                    break;

                IGCTaskSection hSection = logger.StartSection(SCS900Strings.Lbl_InstrumentConnection, LoggerFlags.Instrument);

                hSection.AddText(SCS900Strings.Log_InstrumentType, NLSmartString.FromFixedText(InstrumentsInterface.TheInstruments.GetInstrumentName()));
                hSection.AddText(SCS900Strings.Lbl_SerialNumber, NLSmartString.FromFixedText(InstrumentsInterface.TheInstruments.GetSerialNumber()));

                // Both accuracy structs are filled by reference from the instrument; their
                // bIsValid flags decide whether real numbers or the missing marker are logged.
                InstrumentAPIWrapper.ANGLEACCURACY angleAccuracy = new InstrumentAPIWrapper.ANGLEACCURACY();
                InstrumentAPIWrapper.EDMACCURACY edmAccuracy = new InstrumentAPIWrapper.EDMACCURACY();

                InstrumentsInterface.TheInstruments.GetAngleAccuracy(ref angleAccuracy);

                // Angle values use the standard label format, while EDM values use the generic
                // table-cell number format.
                IDoubleFormatter stdDoubleFormatter = Formatters.Instance.GetDoubleFormatter(DoubleFormatTypes.Label_Std);
                IDoubleFormatter edmFormatter = Formatters.Instance.GetDoubleFormatter(DoubleFormatTypes.TableCell_GenericNumber);

                // One validity flag covers both angles, so HA and VA are either both formatted or
                // both shown as missing.
                NLSmartString sHaAngleAccuracy = angleAccuracy.bIsValid ? stdDoubleFormatter.ToString(angleAccuracy.dAngleAccuracyHA) : NLConstants.NL_MISSING_SMARTSTRING;
                NLSmartString sVaAngleAccuracy = angleAccuracy.bIsValid ? stdDoubleFormatter.ToString(angleAccuracy.dAngleAccuracyVA) : NLConstants.NL_MISSING_SMARTSTRING;

                hSection.AddText(SCS900Strings.Lbl_HAngleAccuracy, sHaAngleAccuracy);
                hSection.AddText(SCS900Strings.Lbl_VAngleAccuracy, sVaAngleAccuracy);

                // EDM accuracy is read only after the angle rows are written, so the section lists
                // angle rows before EDM rows in both branches.
                InstrumentsInterface.TheInstruments.GetEDMAccuracy(ref edmAccuracy);

                // When EDM data is valid, each row joins a millimetre part and a parts-per-million
                // part, for example 2 and 2 formatted into Lbl_EDMAccuracyFormat as the two
                // arguments, for direct-reflex and prism modes, single and tracking.
                if (edmAccuracy.bIsValid)
                {
                    hSection.AddText(SCS900Strings.Lbl_DRSingleEDMAccuracy, SCS900Strings.Lbl_EDMAccuracyFormat(edmFormatter.ToString(edmAccuracy.dDRSingleEDMAccuracyMM), edmFormatter.ToString(edmAccuracy.dDRSingleEDMAccuracyPPM)));
                    hSection.AddText(SCS900Strings.Lbl_DRTrackingEDMAccuracy, SCS900Strings.Lbl_EDMAccuracyFormat(edmFormatter.ToString(edmAccuracy.dDRTrackingEDMAccuracyMM), edmFormatter.ToString(edmAccuracy.dDRTrackingEDMAccuracyPPM)));
                    hSection.AddText(SCS900Strings.Lbl_IRSingleEDMAccuracy, SCS900Strings.Lbl_EDMAccuracyFormat(edmFormatter.ToString(edmAccuracy.dPrismSingleEDMAccuracyMM), edmFormatter.ToString(edmAccuracy.dPrismSingleEDMAccuracyPPM)));
                    hSection.AddText(SCS900Strings.Lbl_IRTrackingEDMAccuracy, SCS900Strings.Lbl_EDMAccuracyFormat(edmFormatter.ToString(edmAccuracy.dPrismTrackingEDMAccuracyMM), edmFormatter.ToString(edmAccuracy.dPrismTrackingEDMAccuracyPPM)));
                }
                else
                {
                    // With no valid EDM data the same four labels are still written, so the log
                    // always has the same rows.
                    hSection.AddText(SCS900Strings.Lbl_DRSingleEDMAccuracy, NLConstants.NL_MISSING_SMARTSTRING);

                    hSection.AddText(SCS900Strings.Lbl_DRTrackingEDMAccuracy, NLConstants.NL_MISSING_SMARTSTRING);

                    hSection.AddText(SCS900Strings.Lbl_IRSingleEDMAccuracy, NLConstants.NL_MISSING_SMARTSTRING);

                    hSection.AddText(SCS900Strings.Lbl_IRTrackingEDMAccuracy, NLConstants.NL_MISSING_SMARTSTRING);
                }

                // Save commits the section; without it the added text would not be persisted, and
                // the following break ends the one-pass loop.
                hSection.Save();
                break;
            }
        }

        /// <summary>
        /// Convert a connection type param to a InstrumentsInterface.ConnectionModes structure
        /// </summary>
        /// <param name="connectionType"></param>
        /// <returns></returns>
        private static InstrumentsInterface.ConnectionModes ToInstrumentConnectionModes(TSConnectionTypes connectionType)
        {
            // Maps the workflow's connection type to the API connection mode; any value not listed
            // falls through to Cable via the shared default label.
            switch (connectionType)
            {
            default:
            case TSConnectionTypes.Cable:
                return InstrumentsInterface.ConnectionModes.Cable;

            case TSConnectionTypes.Bluetooth:
                return InstrumentsInterface.ConnectionModes.Bluetooth;

            case TSConnectionTypes.Radio:
                return InstrumentsInterface.ConnectionModes.Radio;
            }
        }

        /// <summary>
        /// Runs the connection asynchronously: OnStart before the worker thread, OnExecute on it,
        /// OnFinish afterwards, and OnCancel when a cancel is requested.
        /// </summary>
        private class ConnectInstrumentCommand : AsynchronousCommand
        {
            /// <summary>
            /// Manual-reset kill event passed to the blocking radio check and connect calls and
            /// polled between attempts; setting it asks those calls to stop.
            /// </summary>
            private Brimeto.Notelib.NLManualResetEvent fKillEvent;
            /// <summary>
            /// Set in OnStart and read in OnExecute and OnFinish, so OnStart must run first.
            /// </summary>
            public InstrumentsInterface.ConnectionModes ConnectionMode;
            /// <summary>
            /// Set only when the radio check fails, so OnFinish can report a missing radio instead
            /// of a failed radio connection.
            /// </summary>
            private bool m_radioNotFound;
            /// <summary>
            /// Static, so the re-entry guard in OnNewInstrument is shared by all command instances.
            /// </summary>
            private static bool mConnecting = false;

            /// <summary>
            /// Always false, so this command reports that cancelling is not enabled.
            /// </summary>
            public override bool IsCancelEnabled
            {
                get { return false; }
            }

            public ConnectInstrumentCommand(WorkflowPanelTask task)
                : base(task)
            {
                // Created unsignaled, so the blocking calls are not told to stop unless OnCancel
                // sets it.
                this.fKillEvent = new NLManualResetEvent(false);
            }

            /// <summary>
            /// Do anything before threading starts
            /// </summary>
            /// <returns>false will cause a cancel</returns>
            protected override bool OnStart()
            {
                // setup for emulator
                if (((ConnectInstrumentArgs)Args).LastInstrumentBrand.Equals(SCS900Strings.Item_Emulator))
                {
                    // The emulator brand always uses Manual mode, whatever connection type is
                    // stored.
                    ConnectionMode = InstrumentsInterface.ConnectionModes.Manual;
                }
                else
                {
                    // Based on the Ts connection type, we acquire the connection modes used for API connection.
                    TSConnectionTypes connType = ConnectInstrumentArgs.LastConnectionType;

                    // Maps the stored connection type to a mode; a type not listed leaves
                    // ConnectionMode as it was.
                    switch (connType)
                    {
                    case TSConnectionTypes.Cable:
                        ConnectionMode = InstrumentsInterface.ConnectionModes.Cable;
                        break;

                    case TSConnectionTypes.Radio:
                        ConnectionMode = InstrumentsInterface.ConnectionModes.Radio;
                        break;

                    case TSConnectionTypes.Bluetooth:
                        ConnectionMode = InstrumentsInterface.ConnectionModes.Bluetooth;
                        break;
                    }
                }

                // The wait box shows the connecting text while the worker runs; OnCancel later
                // replaces it with the cancelling text.
                this.UpdateWaitMessageBox(SCS900Strings.Wait_Connecting);

                return true;
            }

            /// <summary>
            /// Do anything after threading starts
            /// </summary>
            /// <returns>false will cause a cancel</returns>
            protected override bool OnExecute()
            {
                // Returns true on success and false on failure; whether a false came from a cancel
                // is decided by the command state checked in OnFinish.
                int attemptsLeft = 0;
                ulong btAddress = 0;
                string sAddress = null, sPIN = null;

                // An existing connection counts as success at once, so no parameters are set, no
                // handlers are added and no attempt is made.
                if (InstrumentsInterface.TheInstruments.ConnectedToInstrument)
                    return true;

                switch (ConnectionMode)
                {
                case InstrumentsInterface.ConnectionModes.Radio:
                    {
                        uint radioAddress;
                        // Looks for the radio and gives back its address; the kill event lets a
                        // cancel end the wait.
                        bool connected = InstrumentsInterface.TheInstruments.IsRadioConnected(out radioAddress, fKillEvent);

                        if (!connected)
                        {
                            // Failing here returns before any event handler is added; OnFinish
                            // then shows the radio-not-found error.
                            m_radioNotFound = true;
                            return false;
                        }

                        // Channel and network ID are stored as ints and cast to uint for the API,
                        // together with the address found.
                        InstrumentsInterface.TheInstruments.SetRadioConnectionParams(
                            radioAddress,
                            (uint)ConnectInstrumentArgs.LastRadioChannel.IntValue,
                            (uint)ConnectInstrumentArgs.LastNetworkID.IntValue);
                    }
                    // Cable and Manual modes need no parameters before connecting, so only Radio
                    // and Bluetooth have cases.
                    break;
                case InstrumentsInterface.ConnectionModes.Bluetooth:
                    {
                        // Builds the Bluetooth device from the stored address text, converted to a
                        // numeric address, and the stored device name.
                        BluetoothDevice btd = new BluetoothDevice();

                        sAddress = ConnectInstrumentArgs.LastBtDeviceAddress.StringValue;
                        InstrumentAPIWrapper.StringToBTDevice(ref btAddress, sAddress);

                        btd.Address = btAddress;
                        btd.Name = ConnectInstrumentArgs.LastBtDeviceName.StringValue;

                        sPIN = ConnectInstrumentArgs.LastBtDevicePin.StringValue;
                        // An empty stored PIN is replaced by the driver's default PIN constant
                        // before the parameters are set.
                        if (sPIN.Length == 0)
                            sPIN = ConstInstApiConnection.BT_DEFAULT_PIN;

                        InstrumentsInterface.TheInstruments.SetBTConnectionParams(btd, sPIN);
                    }
                    break;
                }

                // Handlers are added just before connecting so OnNewInstrument can initialise a
                // connection reported during the attempt; OnFinish removes them.
                InstrumentsInterface.TheInstruments.NewInstrumentConnectionFound += new InstrumentsInterface.InstrumentConnectionEventHandler(OnNewInstrument);
                InstrumentsInterface.TheInstruments.InstrumentConnectionRemoved += new InstrumentsInterface.InstrumentConnectionEventHandler(OnInstrumentRemoved);

                // The model is looked up by the GUID saved by the model selection task.
                InstrumentsInterface.InstrumentModel instr = InstrumentsInterface.TheInstruments.GetModelInfo(ConnectInstrumentArgs.LastInstrumentModel.GuidValue);

                // Clears any earlier cancel signal so it does not stop this run's first attempt.
                fKillEvent.Reset();
                // Bluetooth gets three attempts and every other mode one; for example, Bluetooth
                // failing twice and then succeeding returns true on the third try.
                attemptsLeft = 1;

                if (ConnectionMode == InstrumentsInterface.ConnectionModes.Bluetooth)
                    attemptsLeft = 3;

                while (attemptsLeft > 0)
                {
                    // Each attempt blocks until it connects, fails or sees the kill event.
                    if (InstrumentsInterface.TheInstruments.ConnectToInstrument(instr, ConnectionMode, fKillEvent) == true)
                        return true;

                    // See if cancelled, don't keep looking if so.
                    if (fKillEvent.WaitOne(0) == true)
                        break;

                    // Only a failure with no cancel signal uses up an attempt; a cancel signal
                    // breaks out and returns false.
                    attemptsLeft -= 1;
                }

                return false;
            }

            /// <summary>
            /// Do anything after threading completes
            /// </summary>
            /// <returns>false will cause cancel</returns>
            protected override bool OnFinish()
            {
                // Removing a new delegate for the same static method removes the one added in
                // OnExecute, because delegates to the same static method compare equal; when none
                // was added this does nothing.
                InstrumentsInterface.TheInstruments.NewInstrumentConnectionFound -= new InstrumentsInterface.InstrumentConnectionEventHandler(OnNewInstrument);
                InstrumentsInterface.TheInstruments.InstrumentConnectionRemoved -= new InstrumentsInterface.InstrumentConnectionEventHandler(OnInstrumentRemoved);

                // instrument could not be connected.
                if (this.IsSuccess == false && this.IsCancelled == false)
                {
                    // Failure without cancel: the error message is chosen by model first, then by
                    // connection mode.
                    InstrumentsInterface.InstrumentModel instr = InstrumentsInterface.TheInstruments.GetModelInfo(ConnectInstrumentArgs.LastInstrumentModel.GuidValue);

                    // Excluded models get their own message, shown before and instead of the radio
                    // or general message.
                    if (ConstInstApiConnection.IsExcludedModel(instr))
                    {
                        this.ShowErrorMessage(SCS900Strings.Err_Ts_UnableToConnect_Cable_Nikon);
                        return false;
                    }

                    if (ConnectionMode == InstrumentsInterface.ConnectionModes.Radio)
                    {
                        if (m_radioNotFound)
                            this.ShowErrorMessage(SCS900Strings.Err_UnableToFindRadio);
                        else
                            this.ShowErrorMessage(SCS900Strings.Err_Ts_UnableToConnect_Radio);
                    }
                    else
                    {
                        this.ShowErrorMessage(SCS900Strings.Err_Ts_UnableToConnect);
                    }

                    return false;
                }

                // The connection completed even though a cancel was requested, so it is closed
                // again and the command reports failure.
                if (this.IsSuccess && this.IsCancelled)
                {
                    InstrumentsInterface.TheInstruments.DisconnectFromInstrument(false, false);
                    return false;
                }

                // At instrument connection, update the Last GPS Connection param to false to
                // to indicate there is no GPS connection
                this.SetBoolParamValue(ConnectGPSArgs.LastConnectionGps, false);

                // handle the startup mode if instrument is MC
                if (InstrumentsInterface.TheInstruments.IsInstrumentMC())
                {
                    // For a machine-control instrument, the startup mode is read and stored;
                    // SM_STANDARD is also the value kept when the read fails.
                    InstrumentAPIWrapper.STARTUPMODE startupMode = InstrumentAPIWrapper.STARTUPMODE.SM_STANDARD;

                    // Get the startup mode of the TS.
                    if (InstrumentsInterface.TheInstruments.GetStartupMode(ref startupMode) && startupMode != InstrumentAPIWrapper.STARTUPMODE.SM_STANDARD)
                    {
                        // The non-standard mode is stored before the prompt, so it is recorded
                        // whatever the user answers.
                        InstrumentsInterface.TheInstruments.SetTsStartupMode(startupMode);

                        // Prompt the user for whether he wants to switch to standard mode.
                        MessageBoxResultType result = ShowMessageBox(SCS900Strings.Title_Info, SCS900Strings.Info_InstrumentInMCMode, MessageBoxType.BoxTypeYesNo);

                        // Any answer but Yes ends the connection, because the user chose to leave
                        // the instrument in its current mode.
                        if (result != MessageBoxResultType.ResultYES)
                        {
                            // Disconnect from instrument.
                            InstrumentsInterface.TheInstruments.DisconnectFromInstrument(false, false);
                            return false;
                        }

                        // Switch the instrument to standard mode.
                        if (!InstrumentsInterface.TheInstruments.SetStartupMode(InstrumentAPIWrapper.STARTUPMODE.SM_STANDARD))
                            return false;
                    }
                    else
                    {
                        // Standard mode, or a failed read, is stored as SM_STANDARD with no
                        // prompt.
                        InstrumentsInterface.TheInstruments.SetTsStartupMode(startupMode);
                    }
                }

                // If raw data output is on but its port cannot be opened, an error is shown and
                // the setting is turned off; the connection still succeeds.
                if (AtmosphericCorrectionsArgs.RawDataOutputEnabled.BoolValue)
                {
                    if (InstrumentsInterface.TheInstruments.OpenRawDataOutputPort() == false)
                    {
                        ShowErrorMessage(SCS900Strings.Err_UnableToOpenComPort);
                        SetBoolParamValue(AtmosphericCorrectionsArgs.RawDataOutputEnabled, false);
                    }
                }

                // Set up Height Reference. Height Reference is associated with measurement
                // facilitation / atmospheric correction and with the methods for which atmospheric
                // correction applies.
                InstrumentsInterface.TheInstruments.HR = TsSetupArgs.LastHR.DoubleValue;

                // Reaching this point means the instrument is connected and set up, so the command
                // reports success.
                return true;
            }

            /// <summary>
            /// Signals the kill event so the radio check, the connect call and the retry loop can
            /// stop, then shows the cancelling text.
            /// </summary>
            protected override bool OnCancel()
            {
                NLSmartString sMessage = SCS900Strings.Wait_Cancelling;

                fKillEvent.Set();

                this.UpdateWaitMessageBox(sMessage);
                return true;
            }

            /// <summary>
            /// The static mConnecting flag makes a call that arrives while another is initialising
            /// return at once, so only one connection is initialised at a time.
            /// </summary>
            private static void OnNewInstrument(object sender, InstrumentsInterface.InstrumentConnectionEventArgs e)
            {
                if (mConnecting)
                    return;

                mConnecting = true;

                InstrumentsInterface.TheInstruments.InitializeConnection(e.Connection);

                mConnecting = false;
            }

            /// <summary>
            /// Required by the handler subscription in OnExecute; it takes no action when a
            /// connection is removed.
            /// </summary>
            private static void OnInstrumentRemoved(object sender, InstrumentsInterface.InstrumentConnectionEventArgs e)
            {
            }
        }
    }
}
