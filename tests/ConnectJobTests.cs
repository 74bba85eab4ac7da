using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Brimeto.Notelib;
using Brimeto.SCS900.Driver.Instrument;
using Brimeto.SCS900.Framework.Application;
using Brimeto.SCS900.Framework.Data;
using Brimeto.SCS900.Framework.Utilities;
using Brimeto.SCS900.Framework.Workflow;
using Brimeto.SCS900.UI;
using Xunit;

namespace SCS900.Tests
{
   // Connect and disconnect through WorkflowManager; a host fills each task's panel as the user would and presses Next.
   public class ConnectJobTests : IDisposable
   {
      private readonly InstrumentsInterface m_ti = InstrumentsInterface.TheInstruments;

      private class Host : UIFactory, IGCUIFactory, IWorkflowHost
      {
         public Action<string, Control, int> Fill;
         public readonly Dictionary<string, int> Visits = new Dictionary<string, int>();

         public new MessageBoxResultType ShowMessageBox(NLSmartString title, NLSmartString text, MessageBoxType type)
         {
            return type == MessageBoxType.YesNo ? MessageBoxResultType.Yes : MessageBoxResultType.OK;
         }

         public new void ShowWorkflow(PanelBasedWorkflow workflow, IGCForm owner)
         {
            WorkflowPanelTask shown = null;
            ExpandablePanel panel = null;
            EventHandler update = (s, e) =>
            {
               if (workflow.IsFinished || workflow.CurrentTask == shown)
                  return;
               shown = workflow.CurrentTask;
               panel = new ExpandablePanel();
               shown.CreatePanel(panel, this);
            };
            workflow.StateChanged += update;
            update(null, null);
            for (int i = 0; i < 20 && !workflow.IsFinished; i++)
            {
               string name = shown.GetType().Name;
               Visits[name] = Visits.TryGetValue(name, out int n) ? n + 1 : 1;
               Fill(name, panel, Visits[name]);
               workflow.Next();
            }
            workflow.StateChanged -= update;
         }
      }

      public ConnectJobTests()
      {
         lock (typeof(InstrumentsInterface))
         {
            if (m_ti.Application == null)
            {
               ComponentController controller = new ComponentController();
               m_ti.Initialize(controller, new SCS900Application(controller));
               InstrumentsInterface.SetShapeObjectDB(new CsvShapeObjectDB(Path.Combine(Path.GetTempPath(), "ConnectJobTests.ControlPoints.csv")));
            }
         }
         m_ti.DisconnectFromInstrument(false, false);
      }

      public void Dispose() => m_ti.DisconnectFromInstrument(false, false);

      private static IEnumerable<Control> All(Control parent) => parent.Controls.Cast<Control>().SelectMany(c => new[] { c }.Concat(All(c)));

      [Fact]
      public void ConnectsOverBluetoothAfterAScanAndKeepsTheChoiceAndLogsTheInstrument()
      {
         Host host = new Host();
         host.Fill = (task, panel, visit) =>
         {
            ComboBox combo = All(panel).OfType<ComboBox>().FirstOrDefault();
            if (task == "BrandSelectionTask" || task == "ModelSelectionTask")
               combo.SelectedIndex = 0;
            else if (task == "ConnectionTypeTask")
               combo.SelectedItem = "Bluetooth";
            else if (task == "BluetoothDevicePanelTask")
               combo.SelectedIndex = visit == 1 ? 0 : 1;   // first Next on "Scan For Device" is refused
            else if (task == "BluetoothPinPanelTask")
               All(panel).OfType<TextBox>().First().Text = "4321";
         };
         IWorkflow workflow = WorkflowManager.Instance.CreateWorkflow(WORKFLOW_TYPE.TS_CONNECT);
         Assert.True(workflow.Execute(host, host.GetMainForm()));
         Assert.True(m_ti.ConnectedToInstrument);
         Assert.Equal(2, host.Visits["BluetoothDevicePanelTask"]);
         string[] settings = File.ReadAllLines(Param.SettingsFile);
         Assert.Contains("ConnectInstrumentArgs.LastConnectionTypeParam=2", settings);
         Assert.Contains("ConnectInstrumentArgs.LastBtDevicePin=4321", settings);
         string log = File.ReadAllText(Path.Combine(Path.GetDirectoryName(Param.SettingsFile), "TaskLog.txt"));
         Assert.EndsWith("Serial Number: " + m_ti.GetSerialNumber(), log.Substring(0, log.LastIndexOf("H Angle")).TrimEnd());
      }

      [Fact]
      public void DisconnectEndsTheConnection()
      {
         m_ti.GetSupportedInstrumentModels(out List<InstrumentsInterface.InstrumentModel> models);
         InstrumentsInterface.InstrumentConnectionEventHandler found = (s, e) => m_ti.InitializeConnection(e.Connection);
         m_ti.NewInstrumentConnectionFound += found;
         Assert.True(m_ti.ConnectToInstrument(models.Find(m => m.SupportsCable), InstrumentsInterface.ConnectionModes.Cable, new NLManualResetEvent(false)));
         m_ti.NewInstrumentConnectionFound -= found;
         PanelBasedWorkflow workflow = (PanelBasedWorkflow)WorkflowManager.Instance.CreateWorkflow(WORKFLOW_TYPE.TS_DISCONNECT);
         Assert.True(workflow.Start() && workflow.Accepted);
         Assert.False(m_ti.ConnectedToInstrument);
      }
   }
}
