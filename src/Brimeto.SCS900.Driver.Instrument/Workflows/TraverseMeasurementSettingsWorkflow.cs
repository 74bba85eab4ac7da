using Brimeto.SCS900.Framework.Workflow;
using Brimeto.SCS900.Resources;

namespace Brimeto.SCS900.Driver.Instrument.Workflows
{
    //
    // This workflow class displays Traverse Measurement Settings panel
    //
    public class TraverseMeasurementSettingsWorkflow : TSSingleTaskWorkflow
    {
        /// <summary>
        /// Initializes a new instance of the Traverse Measurement Settings Workflow class.
        /// </summary>
        public TraverseMeasurementSettingsWorkflow(IWorkflowArgs args)
            : base(args, new TraverseMeasurementSettingsTask(args))
        {
        }
    }
}
