/*
 * Opens a connection to an instrument of the selected model over serial, USB, Bluetooth or radio.
 * Each ConnectVia method first sets up port and link settings on the native wrapper and the
 * InstrumentManager, then calls MakeConnection. MakeConnection starts the worker thread, and
 * CommandThread on that thread calls Connect and registers the returned handle with the manager.
 * BluetoothPort is the shared state: it must be set before MakeConnection, because the thread
 * reads it. Cancellation comes from an event whose handle goes to the native calls; the Bluetooth
 * path also polls it between steps.
 */
using System;
using System.Threading;

using Brimeto.Notelib;
using Brimeto.SCS900.Resources;

namespace Brimeto.SCS900.Driver.Instrument {
    public class MakeConnectionCommand : ThreadedInstrumentCommand {
        InstrumentManager m_instrumentManager;
        /// <summary>
        /// Despite its name, this is the port passed to Connect for every link type. It starts at
        /// 1; the serial and radio paths overwrite it with their port, and the Bluetooth path with
        /// the port the stack reports.
        /// </summary>
        uint bluetooth_port = 1;
        InstrumentsInterface.InstrumentModel _model;


        // properties
        InstrumentManager _instrumentManager
        {
            get
            {
                return m_instrumentManager;
            }
            set
            {
                m_instrumentManager = value;
            }
        }

        uint BluetoothPort
        {
            get
            {
                return bluetooth_port;
            }
            set
            {
                bluetooth_port = value;
            }
        }
		InstrumentsInterface.InstrumentModel selectedModel
		{
			get
			{
				return _model;
			}
			set
			{
				_model = value;
			}
		}

        // constructors
        public MakeConnectionCommand(InstrumentsInterface.InstrumentModel model, InstrumentManager manager)
        {
            // Creates a non-signalled event at construction, so CancelEvent has a handle before
            // any ConnectVia call supplies one.
            CancelEvent = new NLManualResetEvent(false);
            selectedModel = model;
            _instrumentManager = manager;
        }

        // Methods
        protected void MakeConnection(NLManualResetEvent cancelEvent)
        {
            // This version allows the cancel event to be replaced during execution.
            RunThread(cancelEvent);
            CancelEvent = cancelEvent;
        }

        /// <summary>
        /// CompletedSuccessfully is set only when Connect returns a nonzero handle, and it takes
        /// the result of AddConnection. A zero handle leaves it unchanged.
        /// </summary>
        protected override void CommandThread()
        {
            // For models this check accepts, Connect gets IntPtr.Zero in place of the manager's
            // driver handle.
            bool directConnection = ConstInstApiConnection.IsBrimetoSSeriesModel(selectedModel.DriverModelId);
            IntPtr connection;
            if (directConnection)
            {
                connection = ConstInstApiConnection.Connect(IntPtr.Zero, selectedModel.DriverModelId, (int)BluetoothPort, CancelEvent.Handle);
            }
            else
            {
                connection = ConstInstApiConnection.Connect(_instrumentManager.NikonDriver, selectedModel.DriverModelId, (int)BluetoothPort, CancelEvent.Handle);
            }
            if (connection != IntPtr.Zero)
            {
                CompletedSuccessfully = _instrumentManager.AddConnection(connection);
            }
        }

        public void ConnectViaCurrentSettings(NLManualResetEvent cancelEvent)
        {
            MakeConnection(cancelEvent);
        }

        public void ConnectViaSerial(uint comPort, NLManualResetEvent cancelEvent)
        {
            BluetoothPort = comPort;
            // The serial link layer is enabled before the thread starts, so Connect uses comPort
            // over that link.
            InstrumentAPIWrapper.OrionEnableLinkLayers(InstrumentAPIWrapper.OrionLinkTypes.Serial);
            MakeConnection(cancelEvent);
        }

        public void ConnectViaUSB(NLManualResetEvent cancelEvent)
        {
            InstrumentAPIWrapper.OrionEnableLinkLayers(InstrumentAPIWrapper.OrionLinkTypes.USB);
            MakeConnection(cancelEvent);
        }

        public void ConnectViaBluetooth(BluetoothDevice btDevice, string sPin, NLManualResetEvent cancelEvent)
        {
            InstrumentAPIWrapper.TS_BLUETOOTHDEVICE nativeDevice = btDevice.ToNative();

            _instrumentManager.AuthenticateBluetoothDevice(ref nativeDevice, sPin);

            // Cancellation is checked after each blocking step, so a signalled event stops the
            // sequence before any connection is made.
            if (cancelEvent.WaitOne(0))
            {
                return;
            }

            IntPtr bdHandle;
            // On each failure the loop waits three one-second slices, checking for cancel in each.
            // With i counting up from 0, the fourth consecutive failure reaches i = 3, passes its
            // wait and returns, so activation is tried at most four times.
            for (int i = 0; !InstrumentAPIWrapper.ActivateBtDevice(ref nativeDevice, out bdHandle); i++)
            {
                if (cancelEvent.WaitOne(0))
                {
                    return;
                }

                for (int j = 0; j < 3; j++)
                {
                    Thread.Sleep(1 * 1000);
                    if (cancelEvent.WaitOne(0))
                    {
                        return;
                    }
                }

                if (i > 2)
                {
                    return;
                }
            }

            if (cancelEvent.WaitOne(0))
            {
                return;
            }

            // The port found after activation replaces the stored one. The manager's serial port
            // is updated and the driver reset only when the two differ.
            uint resPort = (uint)InstrumentAPIWrapper.GetBluetoothPortNumber();
            // if the port number suddenly changed we want to auto-adjust it
            if (BluetoothPort != resPort)
            {
                BluetoothPort = resPort;
                _instrumentManager.RadioSerialPort = BluetoothPort;
                _instrumentManager.ResetOrionDriver();
            }

            if (cancelEvent.WaitOne(0))
            {
                return;
            }

            InstrumentAPIWrapper.OrionEnableLinkLayers(InstrumentAPIWrapper.OrionLinkTypes.Bluetooth);

            // On a zero handle from this probe, the activated device is released and the method
            // returns without starting the connection thread.
            IntPtr connection = InstrumentAPIWrapper.AutoConnect(false, 1, false, cancelEvent.Handle, true);
            if (connection == IntPtr.Zero)
            {
                // free the handle -- may no longer be valid!
                InstrumentAPIWrapper.DeactivateBtDevice(ref nativeDevice, bdHandle);
                return;
            }

            MakeConnection(cancelEvent);
        }

        public void ConnectViaRadio(uint commPort, uint radioChannel, uint networkAddress, NLManualResetEvent cancelEvent)
        {
            // For the model equal to HiltiPosModelId, the network address is forced to 158 and
            // commPort is left as given. For any other model, commPort 0 becomes 1 (0 → 1, while 3
            // stays 3).
            bool bHiltiPos = selectedModel.DriverModelId == ConstInstApiConnection.HiltiPosModelId;
            if (bHiltiPos)
            {
                networkAddress = 158;
            }
            else
            {
                switch(commPort)
                {
                    case 0:
                        commPort = 1;
                        break;

                    default:
                        break;
                }
            }

            // Channel, address and port are stored on the manager and the driver is reset before
            // the native radio settings are applied and the radio link is enabled.
            _instrumentManager.RadioChannel = radioChannel;
            _instrumentManager.RadioAddress = networkAddress;
            BluetoothPort = commPort;
            _instrumentManager.RadioSerialPort = BluetoothPort;
            _instrumentManager.ResetOrionDriver();
            InstrumentAPIWrapper.SetRadioConnectSettings(true, (int)radioChannel, (int)networkAddress);
            InstrumentAPIWrapper.OrionEnableLinkLayers(InstrumentAPIWrapper.OrionLinkTypes.Radio);
            MakeConnection(cancelEvent);
        }
    }
}
