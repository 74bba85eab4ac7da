/*
 * Starts the desktop application. It builds the shared controller and application, opens the
 * control-point store from ControlPoints.csv in the application's data folder, and wires the
 * instrument driver to a message window. It then builds the main form with one menu button for
 * each menu workflow that can be created. Each button runs its workflow through Run and then
 * refreshes the status line; connection-state and station-change events also refresh it, the
 * connection event by queuing the refresh on the form's thread with BeginInvoke. The message
 * window is created before Application.Run and disposed once the message loop returns, and the
 * instruments are stopped when the form closes.
 */
using System;
using System.IO;
using System.Windows.Forms;
using Brimeto.SCS900.Driver.Instrument;
using Brimeto.SCS900.Framework.Application;
using Brimeto.SCS900.Framework.Data;
using Brimeto.SCS900.Framework.Workflow;
using Brimeto.SCS900.Framework.WorkflowArgs;
using Brimeto.SCS900.UI;
using ComponentController = Brimeto.SCS900.Framework.Utilities.ComponentController;

namespace Brimeto.SCS900
{
   internal static class Program
   {
      [STAThread]
      private static void Main()
      {
         Application.EnableVisualStyles();
         Application.SetCompatibleTextRenderingDefault(false);
         ComponentController controller = new ComponentController();
         SCS900Application application = new SCS900Application(controller);
         IShapeObjectDB db = new CsvShapeObjectDB(Path.Combine(SCS900Application.DataFolder, "ControlPoints.csv"));
         InstrumentsInterface instruments = InstrumentsInterface.TheInstruments;
         instruments.Initialize(controller, application);
         InstrumentsInterface.SetShapeObjectDB(db);
         // The window is kept in a local so it can be disposed once Application.Run has returned.
         MessageWindow messageWindow = ReceiveInstrumentMessages(instruments);

         UIFactory factory = new UIFactory();
         MainForm mainForm = (MainForm)factory.GetMainForm();
         application.MainForm = mainForm;
         foreach (WORKFLOW_TYPE type in WorkflowManager.MenuWorkflows)
         {
            IWorkflow workflow;
            try
            {
               // This instance only supplies the button caption; each click makes a fresh workflow
               // of the same type through Run.
               workflow = WorkflowManager.Instance.CreateWorkflow(type);
            }
            catch (NotSupportedException)
            {
               // A workflow type whose creation throws NotSupportedException gets no menu button.
               continue;
            }
            // Since C# 5 each foreach iteration has its own type variable, so every button's
            // lambda runs the workflow it was made for.
            mainForm.AddWorkflowButton(workflow.WorkflowName.ToString(), () =>
            {
               Run(type, factory, mainForm);
               // The status is refreshed whatever Run returns, so a cancelled run also updates the
               // status line.
               ShowStatus(mainForm, instruments);
            });
         }
         instruments.NewInstrumentConnectionState += (s, e) => mainForm.BeginInvoke((Action)(() => ShowStatus(mainForm, instruments)));
         instruments.CurrentStationChanged += (s, e) => ShowStatus(mainForm, instruments);
         ShowStatus(mainForm, instruments);
         mainForm.FormClosed += (s, e) => instruments.StopInstruments(controller);
         Application.Run(mainForm);
         messageWindow.Dispose();
      }

      /// <summary>Runs a workflow of the menu. Turn to is handed its aim location as the map would: the control point the user picks;
      /// the elevation the instrument elevation workflow leaves becomes the station's.</summary>
      internal static bool Run(WORKFLOW_TYPE type, IGCUIFactory factory, IGCForm owner)
      {
         IWorkflow workflow = WorkflowManager.Instance.CreateWorkflow(type);
         if (type == WORKFLOW_TYPE.TS_AIM)
         {
            // For the aim workflow a point-selection workflow runs first; if it returns false, the
            // aim workflow is never executed and Run returns false.
            IWorkflow select = WorkflowManager.Instance.CreateWorkflow(WORKFLOW_TYPE.SelectPoint);
            if (!select.Execute(factory, owner))
               return false;
            workflow.Args.SetData(WorkflowConstants.AIM_LOCATION, ((IGCPoint)select.Args.GetData(WDATA.SelectedPoint)).Location);
         }
         if (!workflow.Execute(factory, owner))
            return false;
         InstrumentsInterface.StationRecord station = InstrumentsInterface.TheInstruments.CurrentStation;
         // A double under ELEVATION_DESCRIPTION, left by a workflow that succeeded, overwrites
         // only the z of the current station; with no station, or no double, the station is left
         // as it is.
         if (workflow.Args.GetData(TSWorkflowDefDescriptions.ELEVATION_DESCRIPTION) is double elevation && station != null)
            station.Location.z = elevation;
         return true;
      }

      private static void ShowStatus(MainForm mainForm, InstrumentsInterface instruments)
      {
         string instrument = instruments.ConnectedToInstrument ? "Connected: " + instruments.GetInstrumentName() : "Not connected";
         InstrumentsInterface.StationRecord station = instruments.CurrentStation;
         // Northing comes from y and easting from x: a station at x = 1000.5, y = 2000.25 shows
         // "Station N 2000.250  E 1000.500".
         string stationText = station != null && station.Location != null && station.Location.IsValid()
            ? string.Format("Station N {0:0.000}  E {1:0.000}", station.Location.y, station.Location.x) : "No station";
         Brimeto.SCS900.Framework.Position.TSShotData shot = new Brimeto.SCS900.Framework.Position.TSShotData();
         Brimeto.Notelib.NLLocation at;
         // The last shot is read only while connected; when GetLastShot returns false, the shot
         // part is left out.
         if (instruments.ConnectedToInstrument && instruments.GetLastShot(ref shot, false, true))
         {
            // The raw angles are converted from radians to degrees, so a raw angle right of π/2
            // shows as "HA 90.0000°".
            stationText += string.Format("   |   Shot HA {0:0.0000}° VA {1:0.0000}° SD {2:0.000}", shot.m_dRawAngleRight * 180 / Math.PI, shot.m_dRawZenithAngle * 180 / Math.PI, shot.m_dRawSlopeDistance);
            // The shot's own position is appended only when it can be computed, and its Z only
            // when the vertical part is valid.
            if (instruments.ShotToStationLocation(shot, out at))
               stationText += string.Format(" at N {0:0.000} E {1:0.000}", at.y, at.x) + (at.IsVerticalValid() ? string.Format(" Z {0:0.000}", at.z) : "");
         }
         mainForm.SetStatus(instrument + "   |   " + stationText);
      }

      /// <summary>Makes the window that receives the instrument's data-changed messages, before any connect, and hands them to the driver.</summary>
      internal static MessageWindow ReceiveInstrumentMessages(InstrumentsInterface instruments)
      {
         MessageWindow window = new MessageWindow();
         // The handler is attached before the handle goes to the driver, so no data-changed
         // message can arrive before it is handled; reading Handle also forces the native window
         // to be created.
         window.DataUpdated += instruments.HandleDataUpdateMessage;
         instruments.SetWndHandle(window.Handle);
         return window;
      }
   }
}
