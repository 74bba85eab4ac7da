using System.Collections.Generic;

using Brimeto.SCS900.Framework.Position;
using Brimeto.SCS900.Framework.Workflow;
using Brimeto.SCS900.Framework.Data;
using Brimeto.SCS900.Driver.Instrument;

/// <summary>
/// Station measurer that shoots prism targets
/// </summary>
internal class ShotPrismWorkflow : StationMeasurer
{
   /// <summary>
   /// Initializes a new instance of the <see cref="ShotPrismWorkflow"/> class.
   /// </summary>
   /// <param name="points">Dedicated points to be included into survey</param>
   /// <param name="safeInvoker">Utility interface to execute method in thread-safe manner</param>
   /// <param name="logger">The logger to log messages while the workflow executes</param>
   /// <param name="parameters">Parameters of the traverse.</param>
   public ShotPrismWorkflow(IEnumerable<ITSSetupPoint> points, ISafeInvoker safeInvoker, IGCTaskLogger logger, TraverseParameters parameters)
      :
         base(points, safeInvoker, logger, parameters)
   {
   }

   /// <summary>
   /// Creates the shot information and sets the target of the point into it
   /// </summary>
   /// <returns></returns>
   protected override ShotPrismInfo CreateShotPrismInfo(SetupPoint point)
   {
      // The base builds the shot info; the point's target is then attached so later steps see this
      // point's own target.
      ShotPrismInfo result = base.CreateShotPrismInfo(point);
      result.SetTargetInfo(point.Target);

      return result;
   }

   /// <summary>
   /// Backsight guard
   /// </summary>
   /// <returns></returns>
   public override bool IsBacksightPoint(SetupPoint point)
   {
      return (point.Location.Is3d() || CurrentRound != 1 || IsSecondFace)
         && base.IsBacksightPoint(point);
   }

   /// <summary>
   /// Autolock is set from the point's target before the base activates target mode, so each shot
   /// uses the autolock choice of its own target.
   /// </summary>
   protected override bool ActivateTargetMode(SetupPoint point)
   {
      InstrumentsInterface.TheInstruments.SetAutolock(point.Target.ShouldUseAutolock);
      return base.ActivateTargetMode(point);
   }
}
