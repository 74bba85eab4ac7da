using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using System.Threading;
using Brimeto.Notelib;
using Brimeto.SCS900.Framework.Position;

namespace Brimeto.SCS900.Driver.Instrument
{
	/// <summary>
	/// Contains methods/properties to connect, manage, and disconnect intsruments.
	/// </summary>
	public class InstrumentManager
	{
		public nint NikonDriver;

		/// <summary>
		/// The delegate called when a new instrument is connected.
		/// </summary>
		public delegate void InstrumentConnectionEventHandler(object sender, InstrumentConnectionEventArgs e);

		/// <summary>
		/// Event args for when a new instrument connection has been found.
		/// </summary>
		public class InstrumentConnectionEventArgs : EventArgs
		{
			private InstrumentConnection _connection;
			public InstrumentConnection Connection
			{
				get { return _connection; }
				private set { _connection = value; }
			}

			public InstrumentConnectionEventArgs(InstrumentConnection connection)
			{
				Connection = connection;
			}
		}

		/// <summary>
		/// Notify when a new instrument connection is found.
		/// </summary>
		public event InstrumentConnectionEventHandler NewInstrumentConnectionFound;

		/// <summary>
		/// Called when a new instrument connect event is need to be fired.
		/// </summary>
		/// <param name="e"></param>
		private void OnNewInstrumentConnection(InstrumentConnectionEventArgs e)
		{
			if (NewInstrumentConnectionFound != null)
			{
				NewInstrumentConnectionFound(this, e);
			}
		}

		/// <summary>
		/// Called when a new <see cref="InstrumentConnection"/> is found.
		/// </summary>
		/// <param name="connection"></param>
		protected virtual void OnNewInstrumentConnectionFound(InstrumentConnection connection)
		{
			var e = new InstrumentConnectionEventArgs(connection);
			OnNewInstrumentConnection(e);
		}

		/// <summary>
		/// Notify when an instrument connection is removed.
		/// </summary>
		public event InstrumentConnectionEventHandler InstrumentConnectionRemoved;

		/// <summary>
		/// Called when an instrument connect event is need to be fired.
		/// </summary>
		/// <param name="e"></param>
		private void OnInstrumentConnectionRemoved(InstrumentConnectionEventArgs e)
		{
			if (InstrumentConnectionRemoved != null)
			{
				InstrumentConnectionRemoved(this, e);
			}
		}

		/// <summary>
		/// called when an <see cref="InstrumentConnection"/> is removed.
		/// </summary>
		/// <param name="connection"></param>
		protected virtual void OnInstrumentConnectionRemoved(InstrumentConnection connection)
		{
			var e = new InstrumentConnectionEventArgs(connection);
			OnInstrumentConnectionRemoved(e);
		}

		private int _snpUnlockCode;

		/// <summary>
		/// snp unlock code needed for android and wince snp connections
		/// </summary>
		public int SNPUnlockCode
		{
			get { return _snpUnlockCode; }
			set { _snpUnlockCode = value; }
		}

		/// <summary>
		/// Configuration - Radio connection channel
		/// </summary>
		private uint _radioChannel;
		public uint RadioChannel
		{
			get { return _radioChannel; }
			set { _radioChannel = value; }
		}

		/// <summary>
		/// Configuration - radio connection address
		/// </summary>
		private uint _radioAddress;
		public uint RadioAddress
		{
			get { return _radioAddress; }
			set { _radioAddress = value; }
		}

		/// <summary>
		/// Configuration - radio port
		/// </summary>
		private uint _radioSerialPort;
		public uint RadioSerialPort
		{
			get { return _radioSerialPort; }
			set { _radioSerialPort = value; }
		}

		/// <summary>
		/// Perform radio detection
		/// </summary>
		private bool _detectRadioConnection;
		public bool DetectRadioConnection
		{
			get { return _detectRadioConnection; }
			set { _detectRadioConnection = value; }
		}

		/// <summary>
		/// Perform Bluetooth detections.
		/// </summary>
		private bool _detectBTConnection;
		public bool DetectBTConnection
		{
			get { return _detectBTConnection; }
			set { _detectBTConnection = value; }
		}

		/// <summary>
		/// Perform serial detection
		/// </summary>
		private bool _detectSerialConnection;
		public bool DetectSerialConnection
		{
			get { return _detectSerialConnection; }
			set { _detectSerialConnection = value; }
		}

		/// <summary>
		/// Lenca2 PPM
		/// </summary>
		private int _ppm;
		public int PPM
		{
			get { return _ppm; }
			set { _ppm = value; }
		}

		/// <summary>
		/// Lenca2 Pressure
		/// </summary>
		private double _pressure;
		public double Pressure
		{
			get { return _pressure; }
			set { _pressure = value; }
		}

		/// <summary>
		/// Lenca2 Temperature
		/// </summary>
		private double _temperature;
		public double Temperature
		{
			get { return _temperature; }
			set { _temperature = value; }
		}

		/// <summary>
		/// Lenca2 UsePressureFromInstrument
		/// </summary>
		private bool _usePressureFromInstrument;
		public bool UsePressureFromInstrument
		{
			get { return _usePressureFromInstrument; }
			set { _usePressureFromInstrument = value; }
		}

		/// <summary>
		/// Get the active <see cref="InstrumentConnection"/>
		/// </summary>
		private InstrumentConnection _activeConnection;
		public InstrumentConnection ActiveConnection
		{
			get { return _activeConnection; }
			set { _activeConnection = value; }
		}

		#region Creation
		/// <summary>
		/// Construct the <see cref="InstrumentManager"/>
		/// </summary>
		public InstrumentManager()
		{
			DetectRadioConnection = false;                  // Don't want to perform any radio detection
			DetectBTConnection = false;                     // Don't want to perform any BT detection
			DetectSerialConnection = false;                  // Dont want to perform any serial detection
			RadioChannel = 3;                               // Set default radio channel
			RadioAddress = 2;                               // Set default radio address
			RadioSerialPort = 1;                            // Set port to COM1 as a default

			//Lenca 2
			PPM = 0;
			Pressure = 0.0;
			Temperature = 0.0;							// Temperature in Celsius (default)
			UsePressureFromInstrument = false;
		}

		/// <summary>
		/// Sets the HWND of the application needed by the driver to 
		/// </summary>
		/// <param name="testHandle"></param>
		public void SetHandle(nint testHandle)
		{
			ConstInstApiConnection.InitStatics(testHandle);
		}

		/// <summary>
		/// Handles any messages that should have been sent via SetDataUpdatedMessage.
		/// </summary>
		/// <param name="wParam"></param>
		/// <param name="lParam"></param>
		public void HandleDataUpdateMessage(IntPtr wParam, IntPtr lParam)
		{
			ActiveConnection.HandleDataUpdateMessage(wParam, lParam.ToInt32());
		}

		/// <summary>
		/// Initialize the instrument manager
		/// </summary>
		/// <param name="useInternalSNP"></param>
		/// <returns></returns>
		public bool Initialize(bool useInternalSNP)
		{
			try
			{
				if (!InstrumentAPIWrapper.InitializeDLL(useInternalSNP))
				{
					return false;
				}

				//Set the platform used by the driver
				if (InstrumentsInterface.TheInstruments.Application.Emulated)
				{
					InstrumentAPIWrapper.SetPlatform(StringDecoder.Decode("", 59409));
				}
				else
				{
					String platform = InstrumentsInterface.TheInstruments.Application.PlatformInternalName;
					InstrumentAPIWrapper.SetPlatform(platform);
				}

				//Initialize the orion timers 
				InstrumentAPIWrapper.TS_INITIALIZE_ORION_INFO orionInfo = GetOrionInfo();

				bool found = InstrumentAPIWrapper.InitializeOrionDriver(ref orionInfo);
				if (!found)
				{
					InstrumentAPIWrapper.DestroyDLL();
					return false;
				}

				//Initialize the driver
				NikonDriver = InstrumentAPIWrapper.InitializeDriver("orion pc driver", "");

				if (NikonDriver == IntPtr.Zero)
				{
					return false;
				}

				byte[] randomBytes = new byte[4];
				using (RandomNumberGenerator rand = RandomNumberGenerator.Create())
				{
					rand.GetBytes(randomBytes);
				}

				//We have no unlock code in this mode
				SNPUnlockCode = BitConverter.ToInt32(randomBytes, 0) & int.MaxValue;
			}
			catch (Exception)
			{
				return false;
			}

			return true;
		}

		/// <summary>
		/// Reset the orion driver to make it search for the instrument to connect to us
		/// </summary>
		public void ResetOrionDriver()
		{
			//Destroy any existing orion driver
			InstrumentAPIWrapper.DestroyOrionDriver();

			//Reinitialize the driver
			InstrumentAPIWrapper.TS_INITIALIZE_ORION_INFO orionInfo = GetOrionInfo();
			InstrumentAPIWrapper.InitializeOrionDriver(ref orionInfo);
		}

		/// <summary>
		/// Destroy the instrument manager
		/// </summary>
		public void Destroy()
		{
			DisconnectFromInstrument(false);

			ConstInstApiConnection.DestroyStatics();
			InstrumentAPIWrapper.DestroyDriver(NikonDriver);
			InstrumentAPIWrapper.DestroyDLL();
		}
		#endregion

		#region INSTRUMENT CALLBACKS
		/// <summary>
		/// Callback required when a new instrument is connected.
		/// </summary>
		/// <param name="hConnection"></param>
		/// <returns></returns>
		internal Boolean AddBluetoothConnection(nint hConnection, ref InstrumentAPIWrapper.TS_BLUETOOTHDEVICE device, nint hwnd)
		{
			ConstInstApiConnection connection = new ConstInstApiConnection(hConnection);
			connection.SetBluetoothInfo(ref device, hwnd);
			OnNewInstrumentConnectionFound(connection);
			return true;
		}

		/// <summary>
		/// Callback required when a new instrument is connected via the Brimeto Tablet (no bluetooth functionality).
		/// </summary>
		/// <param name="hConnection"></param>
		/// <returns></returns>
		internal Boolean AddConnection(nint hConnection)
		{
			ConstInstApiConnection connection = new ConstInstApiConnection(hConnection);
			OnNewInstrumentConnectionFound(connection);
			return true;
		}
		#endregion

		#region Connect/Disconnect methods
		/// <summary>
		/// Attempt to connect using the current settings specified through the main config section
		/// </summary>
		/// <param name="model"></param>
		/// <param name="cancelEvent"></param>
		/// <returns></returns>
		public InstrumentCommand ConnectViaCurrentSettings(InstrumentsInterface.InstrumentModel model
			, NLManualResetEvent cancelEvent)
		{
			MakeConnectionCommand cmd = new MakeConnectionCommand(model, this);
			cmd.ConnectViaCurrentSettings(cancelEvent);
			return cmd;
		}

		/// <summary>
		/// Connect via serial - to alleviate bugs on Android devices when using the default config, etc.
		/// </summary>
		/// <param name="model"></param>
		/// <param name="comPort"></param>
		/// <param name="cancelEvent"></param>
		/// <returns></returns>
		public InstrumentCommand ConnectViaSerial(InstrumentsInterface.InstrumentModel model
			, uint comPort, NLManualResetEvent cancelEvent)
		{
			MakeConnectionCommand cmd = new MakeConnectionCommand(model, this);
			cmd.ConnectViaSerial(comPort, cancelEvent);
			return cmd;
		}

		/// <summary>
		/// Connect via the Brimeto UHF internal module.
		/// </summary>
		/// <param name="model"></param>
		/// <param name="cancelEvent"></param>
		/// <returns></returns>
		public InstrumentCommand ConnectViaUSB(InstrumentsInterface.InstrumentModel model, NLManualResetEvent cancelEvent)
		{
			MakeConnectionCommand cmd = new MakeConnectionCommand(model, this);
			cmd.ConnectViaUSB(cancelEvent);
			return cmd;
		}

		/// <summary>
		/// Connect via Bluetooth.
		/// </summary>
		/// <param name="model"></param>
		/// <param name="btDevice"></param>
		/// <param name="sPin"></param>
		/// <param name="cancelEvent"></param>
		/// <returns></returns>
		public InstrumentCommand ConnectViaBluetooth(
				InstrumentsInterface.InstrumentModel model
			, BluetoothDevice btDevice
			, string sPin
			, NLManualResetEvent cancelEvent)
		{
			MakeConnectionCommand cmd = new MakeConnectionCommand(model, this);
			cmd.ConnectViaBluetooth(btDevice, sPin, cancelEvent);
			return cmd;
		}

		/// <summary>
		/// Conect via unhoused Radio module.
		/// </summary>
		/// <param name="model"></param>
		/// <param name="radioCommPort"></param>
		/// <param name="radioChannel"></param>
		/// <param name="networkAddress"></param>
		/// <param name="cancelEvent"></param>
		/// <returns></returns>
		public InstrumentCommand ConnectViaRadio(InstrumentsInterface.InstrumentModel model
			, uint radioCommPort, uint radioChannel, uint networkAddress, NLManualResetEvent cancelEvent)
		{
			MakeConnectionCommand cmd = new MakeConnectionCommand(model, this);
			cmd.ConnectViaRadio(radioCommPort, radioChannel, networkAddress, cancelEvent);
			return cmd;
		}

		/// <summary>
		/// Establish a new connection to emulator (to simulated attempted connection) 
		/// </summary>
		/// <param name="modelGuid"></param>
		/// <returns></returns>
		public bool ConnectToEmulator(System.Guid modelGuid)
		{
			EmulatedConnection connection = new EmulatedConnection(modelGuid);
			OnNewInstrumentConnectionFound(connection);
			return true;
		}

		/// <summary>
		/// Called to verify Bluetooth authentication.
		/// </summary>
		/// <param name="device"></param>
		/// <param name="sPin"></param>
		/// <returns></returns>
		internal Boolean AuthenticateBluetoothDevice(ref InstrumentAPIWrapper.TS_BLUETOOTHDEVICE device, String sPin)
		{
			int errorType;

			if (InstrumentAPIWrapper.AuthenticateBtDevice(ref device, sPin, out errorType))
			{
				return true;
			}
			return false;
		}

		/// <summary>
		/// Disconnect from current instrument connection.
		/// </summary>
		/// <param name="bReset">Reset the orion driver (Android only)</param>
		public void DisconnectFromInstrument(bool bReset)
		{
			InstrumentConnection tempConnection = ActiveConnection;
			if (tempConnection == null)
			{
				return;
			}

			OnInstrumentConnectionRemoved(ActiveConnection);

			ActiveConnection.Dispose();

			ActiveConnection = null;

			if (bReset)
			{
				ResetOrionDriver();
			}

			//Reset orion driver to use USB cable via Nikon drivers
			InstrumentAPIWrapper.OrionEnableLinkLayers(InstrumentAPIWrapper.OrionLinkTypes.USB);
		}

		/// <summary>
		/// Get the orion information necessary to initialize and get information from the orion driver
		/// </summary>
		/// <returns></returns>
		private InstrumentAPIWrapper.TS_INITIALIZE_ORION_INFO GetOrionInfo()
		{
			InstrumentAPIWrapper.TS_INITIALIZE_ORION_INFO orionInfo = new InstrumentAPIWrapper.TS_INITIALIZE_ORION_INFO();
			orionInfo.SNPUnlockCode = SNPUnlockCode;
			orionInfo.iRadioSerialPort = (int)RadioSerialPort;

			return orionInfo;
		}
		#endregion

		#region General Instrument methods
		/// <summary>
		/// Get the last trunnion angle received from the instrument.
		/// </summary>
		/// <returns></returns>
		public double GetLastTrunnion()
		{
			double trunnionAngle, sightingAngle;
			this.ActiveConnection.GetLastTiltAngles(out trunnionAngle, out sightingAngle);
			return trunnionAngle;
		}

		/// <summary>
		/// Get the last sighting angle received from the instrument.
		/// </summary>
		/// <returns></returns>
		public double GetLastSighting()
		{
			double trunnionAngle, sightingAngle;
			this.ActiveConnection.GetLastTiltAngles(out trunnionAngle, out sightingAngle);
			return sightingAngle;
		}

		#region Measurment Methods
		/// <summary>
		/// Take a measurement with the current instrument using the specified edm mode.
		/// </summary>
		/// <param name="edmMode"></param>
		/// <returns></returns>
		public bool TakeShot(EDMMODE edmMode)
		{
			return TakeShot(edmMode, null);
		}

		/// <summary>
		/// Take a measurement with the current instrument using the specified <see cref="EDMMODE"/>
		/// </summary>
		/// <param name="edmMode"></param>
		/// <param name="cancelEvent">Has the user canceled the measurement.</param>
		/// <returns></returns>
		public bool TakeShot(EDMMODE edmMode, NLManualResetEvent cancelEvent)
		{
			using (InstrumentCommand cmd = ActiveConnection.TakeMeasurementAsync(edmMode))
			{
				if (cmd == null)
				{
					return false;
				}

				//Measure timeout is x+0 seconds
				int iMeasureTimeout = 30000;
				if (edmMode == EDMMODE.Precise)
				{
					iMeasureTimeout = 60000;
				}
				int iStart = Environment.TickCount;

				//Poll 
				while (cmd.IsFinished() == false)
				{
					if (cancelEvent != null)
					{
						if (cancelEvent.WaitOne(50, true))
						{
							//Cancel the command 
							cmd.Cancel();

							//Now wait for cancellation to return a non-successful F
							cmd.WaitForFinish();

							//We failed 
							return false;
						}
					}
					else
					{
						Thread.Sleep(50);
					}

					if (System.Environment.TickCount - iStart > iMeasureTimeout)
					{
						cmd.Cancel();
						cmd.WaitForFinish();
						return false;
					}
				}

				//If we failed - return to the caller
				if (cmd.DidFinishSuccessfully() == false)
				{
					return false;
				}

				return true;
			}
		}
		#endregion

		/// <summary>
		/// Respond to a message
		/// </summary>
		/// <param name="msg"></param>
		/// <param name="hConnection"></param>
		public void HandleMessage(Int32 msg, nint hConnection)
		{

		}
		#endregion

		#region Android special methods
		/// <summary>
		/// Scan for any Bluetooth devices that are trying to connect to the current device.
		/// </summary>
		/// <param name="devices"></param>
		/// <param name="cancelEvent"></param>
		/// <returns></returns>
		public bool ScanForBtInstruments(out List<BluetoothDevice> devices, NLManualResetEvent cancelEvent)
		{
			bool foundDevice = false;

			//Initialize the out parameter
			devices = new List<BluetoothDevice>();

			//Attempt to turn bluetooth on if necessary
			if (InstrumentAPIWrapper.EnableBTOnController(true) == false)
			{
				return false;
			}

			for (int iTries = 2; iTries > 0; iTries--)
			{
				devices.Clear();
				UInt32 uiBufferSize = 20;

				// Find out how many bluetooth devices are available
				if (InstrumentAPIWrapper.ScanForBluetoothDevices(cancelEvent.Handle, out uiBufferSize) == false)
				{
					return false;
				}

				for (UInt32 uiCounter = 0; uiCounter < uiBufferSize; uiCounter++)
				{
					InstrumentAPIWrapper.TS_BLUETOOTHDEVICE btDevice;

					InstrumentAPIWrapper.GetBluetoothDevice(uiCounter, out btDevice);

					//Make sure we only add devices that contain a mac address
					if (btDevice.name.Length > 0)
					{
						devices.Add(new BluetoothDevice(btDevice));

						//Do we have a device that can pair with us - if it contains 'SNML'
						if (btDevice.name.IndexOf("SNML") >= 0)
						{
							foundDevice = true;
						}
					}
				}

				//Only continue if no comptabile devices were found
				if (foundDevice)
				{
					break;
				}
			}

			return true;
		}
		#endregion

		#region Other methods
		/// <summary>
		/// Wrapper around the instument API wrapper.
		/// </summary>
		/// <param name="ports"></param>
		/// <param name="portBufferSize"></param>
		/// <returns></returns>
		public uint GetUSBSerialPorts(uint[] ports, uint portBufferSize)
		{
			return InstrumentAPIWrapper.GetUSBSerialPorts(ports, portBufferSize);
		}

		/// <summary>
		/// Wrapper around the instrument API Wrapper
		/// </summary>
		/// <param name="portToCheck"></param>
		/// <returns></returns>
		public bool IsBrimetoTabletRadioConnected(uint portToCheck)
		{
			return InstrumentAPIWrapper.IsBrimetoTabletRadioConnected(portToCheck);
		}

		/// <summary>
		/// Send scratchpad data to the instrument
		/// </summary>
		/// <param name="scratchpadData"></param>
		/// <returns></returns>
		public Boolean SendScratchpadData(ref InstrumentAPIWrapper.SCRATCHPADDATA scratchpadData)
		{
			return ActiveConnection.SendScratchpadData(ref scratchpadData);
		}

		/// <summary>
		/// Get updated scratchpad data from the instrument
		/// </summary>
		/// <param name="scratchpadData"></param>
		/// <returns></returns>
		public bool GetScratchpadData(ref InstrumentAPIWrapper.SCRATCHPADDATA scratchpadData)
		{
			return ActiveConnection.GetScratchpadData(ref scratchpadData);
		}
		#endregion
	}
}
