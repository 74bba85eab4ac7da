/*
 * Wraps NetworkMeasurementSettingsPanelTask in a single-task workflow, passing the same argument
 * object to both the base workflow and the task, so both read and write one shared set of
 * arguments.
 */
using Brimeto.SCS900.Framework.Workflow;
using Brimeto.SCS900.Resources;
using Brimeto.SCS900.UI;
using Brimeto.Notelib;

using Brimeto.SCS900.Framework;

using Brimeto.SCS900.Framework.Converter.Validators;
using Brimeto.SCS900.Framework.Converter;

namespace Brimeto.SCS900.Driver.Instrument.Workflows
{
    public class NetworkMeasurementSettingsWorkflow : TSSingleTaskWorkflow
    {
        public NetworkMeasurementSettingsWorkflow(IWorkflowArgs args)
            :
            base(args, new NetworkMeasurementSettingsPanelTask(args))
        {
        }
    } // NetworkMeasurementSettingsWorkflow
} // Workflows
