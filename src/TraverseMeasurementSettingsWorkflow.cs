using Brimeto.SCS900.Framework.Workflow;
using Brimeto.SCS900.Framework.Utils;
using Brimeto.SCS900.Resources;
using Brimeto.SCS900.Resources.Strings.Keys;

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
