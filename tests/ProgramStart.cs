using System;
using System.Collections.Generic;
using System.IO;
using Brimeto.Notelib;
using Brimeto.SCS900.Driver.Instrument;
using Brimeto.SCS900.Framework.Application;
using Brimeto.SCS900.Framework.Data;
using Brimeto.SCS900.Framework.Utilities;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SCS900.Tests
{
   // The program's parts started once as Program.Main starts them, and a cable connection to the instrument stand-in.
   public static class ProgramStart
   {
      private static InstrumentsInterface Instruments => InstrumentsInterface.TheInstruments;

      // Starts the parts once; every call gives the driver a control point file, the program's unless one is named.
      public static CsvShapeObjectDB Start(string controlPoints = null)
      {
         // Locked so the instrument is initialized exactly once, while its Application is still
         // null.
         lock (typeof(ProgramStart))
         {
            if (Instruments.Application == null)
            {
               ComponentController controller = new ComponentController();
               Instruments.Initialize(controller, new SCS900Application(controller));
            }
         }
         // A new database on every call, so each test class's own control point file takes effect.
         CsvShapeObjectDB db = new CsvShapeObjectDB(controlPoints ?? Path.Combine(SCS900Application.DataFolder, "ControlPoints.csv"));
         InstrumentsInterface.SetShapeObjectDB(db);
         return db;
      }

      // A scene file for the stand-in (format at the top of stubs/InstrumentAPIWrapper.cs).
      public static string Scene(params string[] lines)
      {
         // The same file is overwritten on each call.
         string scene = Path.Combine(SCS900Application.DataFolder, "TestScene.csv");
         File.WriteAllLines(scene, lines);
         return scene;
      }

      // Connects over cable to the first physical model; the stand-in reads the scene (its own when none is given) at connect.
      public static void Connect(params string[] sceneLines)
      {
         InstrumentsInterface ti = Instruments;
         ti.DisconnectFromInstrument(false, false);
         // The scene path travels by environment variable and is read at connect; null leaves the
         // default scene.
         Environment.SetEnvironmentVariable("SCS900_SCENE", sceneLines.Length > 0 ? Scene(sceneLines) : null);
         ti.GetSupportedInstrumentModels(out List<InstrumentsInterface.InstrumentModel> models);
         // The handler initializes the found connection; it is removed after connecting so later
         // Connect calls don't add handlers.
         InstrumentsInterface.InstrumentConnectionEventHandler found = (s, e) => ti.InitializeConnection(e.Connection);
         ti.NewInstrumentConnectionFound += found;
         // The first model that is not emulated and supports cable.
         bool connected = ti.ConnectToInstrument(models.Find(m => !m.Emulated && m.SupportsCable), InstrumentsInterface.ConnectionModes.Cable, new NLManualResetEvent(false));
         ti.NewInstrumentConnectionFound -= found;
         // Cleared so a later Connect without lines gets the default scene.
         Environment.SetEnvironmentVariable("SCS900_SCENE", null);
         Assert.True(connected && ti.ConnectedToInstrument);
      }
   }
}
