/*
 * Checks the stub instrument connection against a scene passed through the SCS900_SCENE
 * environment variable. After connecting, the instrument is turned horizontally and a measurement
 * is taken. The last shot must report the angles and slope distance from the station to target B.
 */
using System;
using Brimeto.SCS900.Driver.Instrument;
using Brimeto.SCS900.Framework.Position;
using Xunit;

namespace SCS900.Tests
{
   public class InstrumentStubTests
   {
      [Fact]
      public void ShotAfterATurnMeasuresTheNearestSceneTargetFromTheStation()
      {
         Environment.SetEnvironmentVariable("SCS900_SCENE", ProgramStart.Scene("A,5100,1000,101.5", "STATION,5000,1000,100,1.5", "B,5000,1050,96.5"));
         nint h = ConstInstApiConnection.Connect(IntPtr.Zero, ConstInstApiConnection.BrimetoSSeriesModelId, 1, IntPtr.Zero);
         // The scene is cleared straight after Connect; the shot below still sees it, so it is
         // taken in at connection time.
         Environment.SetEnvironmentVariable("SCS900_SCENE", null);
         Assert.True(h != IntPtr.Zero);
         using (var connection = new ConstInstApiConnection(h))
         {
            Assert.True(connection.TurnHorizontally(1.4));
            using (InstrumentCommand shot = connection.TakeMeasurementAsync(EDMMODE.Standard))
               Assert.True(shot.IsFinished() && shot.DidFinishSuccessfully());
            Assert.True(connection.GetLastShot(out double ha, out double va, out double sd, out DateTime _, out uint _));
            // B lies at π/2 in the scene's frame. The instrument's HA adjust is subtracted from
            // that, and 2π is added before the modulo to keep the result in [0, 2π).
            double expectedHA = (Math.PI / 2 - connection.GetCurrentHAAdjust() + 2 * Math.PI) % (2 * Math.PI);
            Assert.Equal(expectedHA, ha, 9);
            // B is 50 m off the station in plan and 5 m below the sighting height (96.5 against
            // 100 + 1.5). The zenith angle is therefore atan2(50, -5), and the slope distance is
            // √2525.
            Assert.Equal(Math.Atan2(50.0, -5.0), va, 9);
            Assert.Equal(Math.Sqrt(50.0 * 50.0 + 5.0 * 5.0), sd, 9);
         }
      }
   }
}
