/*
 * Drives the connect and disconnect workflows against the one shared instrument object. The
 * constructor starts the program and drops any connection, and Dispose drops it again, so each
 * test begins disconnected whatever ran before it. The connect test gives TestHost one action per
 * panel shown, then checks the connection, the panel visits, the settings file and the task log.
 * The disconnect test starts its workflow with no host filling panels.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Brimeto.SCS900.Driver.Instrument;
using Brimeto.SCS900.Framework.Workflow;
using Brimeto.SCS900.Framework.WorkflowArgs;
using Brimeto.SCS900.Resources;
using Xunit;
using static SCS900.Tests.Panels;

namespace SCS900.Tests
{
   // Connect and disconnect through WorkflowManager; a host fills each task's panel as the user would and presses Next.
   public class ConnectJobTests : IDisposable
   {
      private readonly InstrumentsInterface m_ti = InstrumentsInterface.TheInstruments;

      public ConnectJobTests()
      {
         ProgramStart.Start();
         m_ti.DisconnectFromInstrument(false, false);
      }

      public void Dispose() => m_ti.DisconnectFromInstrument(false, false);

      [Fact]
      public void ConnectsOverBluetoothAfterAScanAndKeepsTheChoiceAndLogsTheInstrument()
      {
         TestHost host = new TestHost();
         // brand, model, connection type, device twice (the first Next on "Scan For Device" is refused), pin, pin entry, leveling, target
         Assert.True(host.Run(WORKFLOW_TYPE.TS_CONNECT, PickFirst, PickFirst, Pick("Bluetooth"), PickFirst, p =>
            {
               Assert.NotEqual(SCS900Strings.Item_ScanForDevice.ToString(), ConnectInstrumentArgs.LastBtDeviceName.StringValue);   // the refused Next keeps no device
               // Choosing the second entry gives the second visit to the device panel a choice
               // that Next accepts.
               Find<ComboBox>(p)[0].SelectedIndex = 1;
            },
            p => { }, p => Find<TextBox>(p)[0].Text = "4321", p => { }, p => { }));
         Assert.True(m_ti.ConnectedToInstrument);
         // Two visits show that the refused Next brought the device panel back instead of moving
         // on.
         Assert.Equal(2, host.Tasks.Count(t => t == "BluetoothDevicePanelTask"));
         string[] settings = File.ReadAllLines(Param.SettingsFile);
         // The settings file holds key=value lines, and the chosen connection type and PIN must
         // each appear as an exact line.
         Assert.Contains("ConnectInstrumentArgs.LastConnectionTypeParam=2", settings);
         Assert.Contains("ConnectInstrumentArgs.LastBtDevicePin=4321", settings);
         string log = File.ReadAllText(Path.Combine(Path.GetDirectoryName(Param.SettingsFile), "TaskLog.txt"));
         // The text before the last "H Angle" must end with the serial number line; if the log has
         // no "H Angle", LastIndexOf gives -1 and Substring throws.
         Assert.EndsWith("Serial Number: " + m_ti.GetSerialNumber(), log.Substring(0, log.LastIndexOf("H Angle")).TrimEnd());
      }

      [Fact]
      public void DisconnectEndsTheConnection()
      {
         ProgramStart.Connect();
         PanelBasedWorkflow workflow = Create(WORKFLOW_TYPE.TS_DISCONNECT);
         Assert.True(workflow.Start() && workflow.Accepted);
         Assert.False(m_ti.ConnectedToInstrument);
         Assert.False(m_ti.IsLaserOn);
      }
   }
}
