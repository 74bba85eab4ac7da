/*
 * Finds the serial port of the tablet radio and opens cable or radio connections to the instrument
 * through instrumentManager, blocking on each returned InstrumentCommand.
 * GetBrimetoTabletRadioPort tries its sources in a fixed order: an installed option value, the
 * wrapper's module port, a registry poll on platform ES, a fixed port on JSL, and otherwise a USB
 * serial scan. IsRadioConnected stores the port it finds in activeRadioPort, and
 * SetRadioConnectionParams stores the port, channel and network address. ConnectViaRadioLink reads
 * those fields, so one of the two must run before it. Each connect method raises connectionDepth
 * before trying and lowers it again on failure, so only successful connects leave the counter
 * higher.
 */
namespace Brimeto.SCS900.Driver.Instrument
{
    using System;
    using System.Text.RegularExpressions;
    using System.Threading;
    using Microsoft.Win32;
    using Brimeto.Notelib;
    using Brimeto.SCS900.Framework.Data;
    using Brimeto.SCS900.Framework.Position;
    using Brimeto.SCS900.Framework.Utilities;

    /// <summary>
    /// Instrumentation interface which implments the position interface
    /// </summary>
    public partial class InstrumentsInterface : IPositionInterface, IComponentObject
    {
        #region Properties

        /// <summary>
        /// Gets a value indicating whether [in DR mode].
        /// </summary>
        /// <value>
        /// 	<c>true</c> if [in DR mode]; otherwise, <c>false</c>.
        /// </value>
        public bool IsInDRMode
        {
            // With no manager or no active connection this reports false. Otherwise it returns the
            // flag that GetDRState writes and does not use that call's own return value.
            get
            {
                if (instrumentManager == null
                    || instrumentManager.ActiveConnection == null)
                {
                    return false;
                }

                bool isInDRMode;
                instrumentManager.ActiveConnection.GetDRState(out isInDRMode);
                return isInDRMode;
            }
        }

        /// <summary>
        /// Gets a value indicating whether this instance is laser ON.
        /// </summary>
        /// <value>
        /// 	<c>true</c> if this instance is laser ON; otherwise, <c>false</c>.
        /// </value>
        public bool IsLaserOn
        {
            // Uses the same null guard as IsInDRMode; with a live connection the laser pointer
            // state is read from the connection on every access rather than cached.
            get
            {
                if (instrumentManager == null
                    || instrumentManager.ActiveConnection == null)
                {
                    return false;
                }

                return instrumentManager.ActiveConnection.GetLaserPointerState();
            }
        }

        #endregion

        #region Mode Properties

        /// <summary>
        /// Gets or sets the current edm mode.
        /// </summary>
        /// <value>The current edm mode.</value>
        public EdmModes CurrentEdmMode
        {
            get
            {
                return currentEdmMode;
            }

            private set
            {
                currentEdmMode = value;
            }
        }

        /// <summary>
        /// Gets or sets the shot edm mode.
        /// </summary>
        /// <value>The shot edm mode.</value>
        public EdmModes ShotEdmMode
        {
            get
            {
                // Backed by pendingEdmMode rather than currentEdmMode, so this can differ from
                // CurrentEdmMode; both setters are private.
                return pendingEdmMode;
            }

            private set
            {
                pendingEdmMode = value;
            }
        }

        /// <summary>
        /// Gets or sets the current measure mode.
        /// </summary>
        /// <value>The current measure mode.</value>
        public MEASUREMODE CurrentMeasureMode
        {
            get
            {
                return currentMeasureMode;
            }

            private set
            {
                currentMeasureMode = value;
            }
        }
        #endregion

        /// <summary>
        /// Blocks until the command ends. connectionDepth is raised before the attempt and lowered
        /// only on failure, so a success leaves it one higher; for example, a failed attempt
        /// starting at 0 goes to 1 and back to 0.
        /// </summary>
        public bool ConnectViaCurrentSettings(InstrumentModel model, NLManualResetEvent cancelEvent)
        {
            this.connectionDepth++;

            InstrumentCommand command = this.instrumentManager.ConnectViaCurrentSettings(model, cancelEvent);

            command.WaitForFinish();

            if (command.DidFinishSuccessfully())
            {
                return true;
            }

            this.connectionDepth--;
            return false;
        }

        /// <summary>
        /// Tries USB first and falls back to serial only when the USB command does not finish
        /// successfully; connectionDepth is raised once for both attempts and lowered once if both
        /// fail.
        /// </summary>
        public bool ConnectViaCable(InstrumentModel model, NLManualResetEvent cancelEvent)
        {
            InstrumentCommand command;

            this.connectionDepth++;

            command = this.instrumentManager.ConnectViaUSB(model, cancelEvent);

            command.WaitForFinish();

            if (command.DidFinishSuccessfully())
            {
                return true;
            }

            // Reached only after the USB command has finished without success.
            command = this.instrumentManager.ConnectViaSerial(model, 40u, cancelEvent);

            command.WaitForFinish();

            if (command.DidFinishSuccessfully())
            {
                return true;
            }

            this.connectionDepth--;
            return false;
        }

        #region Radio port detection

        /// <summary>
        /// Scans for brimeto tablet radio port.
        /// </summary>
        /// <param name="radioPort">The radio port.</param>
        /// <returns>true if success</returns>
        public bool ScanForBrimetoTabletRadioPort(out uint radioPort)
        {
            // radioPort stays 0 on every failure path.
            radioPort = 0;

            // Fixed buffer of 50 entries for the manager to fill; its length is passed as the
            // capacity argument.
            uint[] usbSerialPorts = new uint[50];

            ApplicationLogger.Log(LoggingLevels.DetailedLogging, "Scanning for tablet radio port.");

            var ports = this.instrumentManager.GetUSBSerialPorts(usbSerialPorts, (uint)usbSerialPorts.Length);

            if (0u == ports)
            {
                return false;
            }

            // The returned count can be larger than the buffer, so it is clamped to keep the loop
            // within index 49; for example, a count of 60 becomes 50.
            if (ports > usbSerialPorts.Length)
            {
                ports = (uint)usbSerialPorts.Length;
            }

            // Returns the first listed port for which IsBrimetoTabletRadioConnected is true, so
            // the order of the list decides between several matches.
            for (var i = 0; i < ports; i++)
            {
                var port = usbSerialPorts[i];

                if (!this.instrumentManager.IsBrimetoTabletRadioConnected(port))
                {
                    continue;
                }

                radioPort = port;
                return true;
            }

            return false;
        }

        #region X-Bay Helper Methods
        /// <summary>
        /// Sets the X-Bay status.
        /// </summary>
        /// <returns>True if the status was set.</returns>
        private bool EnableXBayStatus()
        {
            // Returns true only when SetXBayStatus(1) returns 0; any other code is logged as an
            // error and gives false.
            ApplicationLogger.Log(LoggingLevels.StandardLogging, "Setting X-Bay status.");

            if (SetXBayStatus(1) == 0)
            {
                return true;
            }

            ApplicationLogger.Log(LoggingLevels.ErrorLogging, "Querying X-Bay status failed.");
            return false;
        }
        #endregion

        private bool WaitForRadioPortReady(out uint radioPort, NLManualResetEvent cancelEvent)
        {
            radioPort = 0;

            // The result of enabling is not checked; the registry poll below runs either way.
            this.EnableXBayStatus();

            // Makes up to 30 attempts with a 2 s sleep after each miss, about 60 s in the worst
            // case. The registry is read before cancellation is checked, so a port found on the
            // same pass takes priority over a cancel.
            for (int i = 0; i < 30; i++)
            {
                if (this.ReadRadioPortFromRegistry(out radioPort))
                {
                    // Found the port!
                    ApplicationLogger.LogFormatted(LoggingLevels.StandardLogging, "Got com port from driver registry keys: {0}", radioPort);
                    return true;
                }

                // WaitOne(0) samples the event without blocking, so a cancel set during the sleep
                // is noticed on the next pass.
                if (cancelEvent.WaitOne(0))
                {
                    ApplicationLogger.LogFormatted(LoggingLevels.StandardLogging, "The scanning is cancelled when checking the xbay.");

                    return false;
                }

                Thread.Sleep(2000);
            }

            ApplicationLogger.LogFormatted(LoggingLevels.ErrorLogging, "Failed getting com port from driver registry keys: {0}", radioPort);
            return false;
        }
        
        /// <summary>
        /// Searches the Device Manager on the machine for the particular driver, and then parses the port that it is on and returns it.
        /// </summary>
        /// <returns>true if success</returns>
        private bool ReadRadioPortFromRegistry(out uint radioPort)
        {
            radioPort = 0;
            RegistryKey regLocalMachine = Registry.LocalMachine;
            // Opens a fixed device key under HKEY_LOCAL_MACHINE; if the key is missing, the method
            // returns false.
            RegistryKey regFt232r = regLocalMachine.OpenSubKey("SYSTEM\\CurrentControlSet\\Enum\\USB\\VID_0403&PID_6001\\FT0XXG7HA");

            if (regFt232r == null)
            {
                return false;
            }

            string pPortstring = (string)regFt232r.GetValue("FriendlyName");

            if (String.IsNullOrEmpty(pPortstring))
            {
                return false;
            }

            // Takes the first "COM" followed by digits anywhere in the friendly name; for example,
            // a name ending "(COM7)" matches "COM7".
            Match matchPortString = Regex.Match(pPortstring, @"(COM)\d+");

            if (!matchPortString.Success)
            {
                return false;
            }

            try
            {
                // Substring(3) removes the COM prefix, so "COM7" gives 7. A digit run too large
                // for uint throws and is turned into a false return.
                radioPort = uint.Parse(matchPortString.Value.Substring(3));
            }
            catch (Exception)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Gets the brimeto tablet radio port.
        /// </summary>
        /// <param name="radioPort">The radio port.</param>
        /// <param name="cancelEvent">The cancel event.</param>
        /// <returns>true if success</returns>
        public bool GetBrimetoTabletRadioPort(out uint radioPort, NLManualResetEvent cancelEvent)
        {
            var serialPortFromSettings = string.Empty;
            ApplicationLogger.Log(LoggingLevels.DetailedLogging, "Search for radio port from settings using Empower.");
            // Highest priority: if the option is installed and its trimmed value is not empty, an
            // optional COM prefix is removed and the rest is converted, so "COM5" and "5" both
            // give 5. An empty value falls through to the next source.
            if (Application.IsOptionInstalled("CRMtech Terrain Level"))
            {
                radioPort = 1;
                serialPortFromSettings = Application.GetOptionValue("CRMtech Terrain Level").Trim();

                if (serialPortFromSettings != string.Empty)
                {
                    var comString = serialPortFromSettings.StartsWith("COM") ? serialPortFromSettings.Substring(3) : serialPortFromSettings;
                    radioPort = Convert.ToUInt32(comString);
                    return true;
                }
            }

            int port = 1;

            // Second source: if the wrapper reports a module port, its int value is cast to uint
            // and returned.
            if (InstrumentAPIWrapper.GetEmpowerModuleRadioPort(out port) == true)
            {
                radioPort = (uint)port;
                return true;
            }

            // On platform ES the port comes only from the registry poll, which can block for about
            // a minute; the USB scan is not tried there.
            if (string.Compare(Framework.Utilities.Application.PlatformInternalName, "ES") == 0)
            {
                if (!this.WaitForRadioPortReady(out radioPort, cancelEvent))
                {
                    return false;
                }

                return true;
            }

            // On JSL the port is fixed at 4 and only confirmed. If no radio answers there,
            // radioPort is still 4 but false is returned.
            if (string.Compare(Framework.Utilities.Application.PlatformInternalName, "JSL") == 0)
            {
                radioPort = 4;

                if (this.instrumentManager.IsBrimetoTabletRadioConnected(radioPort))
                {
                    return true;
                }

                return false;
            }

            // Any other platform falls back to scanning the USB serial ports.
            return this.ScanForBrimetoTabletRadioPort(out radioPort);
        }

        #endregion
        /// <summary>
        /// Sets the radio connection params.
        /// </summary>
        /// <param name="radioPort">The radio port.</param>
        /// <param name="radioChannel">The radio channel.</param>
        /// <param name="networkAddress">The network address.</param>
        public void SetRadioConnectionParams(uint radioPort, uint radioChannel, uint networkAddress)
        {
            // Only stores the values. ConnectViaRadioLink reads all three, and a channel of 0
            // makes it refuse to connect.
            this.radioChannel = radioChannel;
            this.networkAddress = networkAddress;
            this.activeRadioPort = radioPort;
        }

        /// <summary>
        /// Determines whether [is radio connected] [the specified out radio port].
        /// </summary>
        /// <param name="radioPort">The out radio port.</param>
        /// <param name="cancelEvent">The cancel event.</param>
        /// <returns>True is the radio connected</returns>
        public bool IsRadioConnected(out uint radioPort, NLManualResetEvent cancelEvent)
        {
            ApplicationLogger.Log(LoggingLevels.DetailedLogging, "Trying to connect via radio without knowing port");
            // If discovery fails, port 1 is probed as a last resort; if it answers, 1 is stored
            // and true is returned.
            if (!GetBrimetoTabletRadioPort(out radioPort, cancelEvent))
            {
                radioPort = 1;

                if (this.instrumentManager.IsBrimetoTabletRadioConnected(radioPort) == false)
                {
                    return false;
                }
            }

            ApplicationLogger.Log(LoggingLevels.DetailedLogging, "Got Radio Port via scanning.");
            // activeRadioPort is the port that ConnectViaRadioLink passes to the manager.
            this.activeRadioPort = radioPort;
            return true;
        }

        /// <summary>
        /// Connects via radio.
        /// </summary>
        /// <param name="model">The model.</param>
        /// <param name="cancelEvent">The cancel event.</param>
        /// <returns>True if success</returns>
        private bool ConnectViaRadioLink(InstrumentModel model, NLManualResetEvent cancelEvent)
        {
            // A channel of 0 returns false before connectionDepth is touched.
            if (this.radioChannel == 0)
            {
                return false;
            }

            this.connectionDepth++;

            InstrumentCommand radioCommand = this.instrumentManager.ConnectViaRadio(model, this.activeRadioPort, this.radioChannel, this.networkAddress, cancelEvent);

            // Wait for command to compelte
            while (!cancelEvent.WaitOne(500))
            {
                if (radioCommand.IsFinished())
                {
                    break;
                }
            }

            // The loop polls every 500 ms until the command finishes or cancelEvent is set.
            // WaitForFinish is called in both cases before the result is read.
            radioCommand.WaitForFinish();

            // Success keeps the incremented connectionDepth; failure or cancellation undoes it.
            if (radioCommand.DidFinishSuccessfully())
            {
                return true;
            }

            this.connectionDepth--;
            return false;
        }
    }
}
