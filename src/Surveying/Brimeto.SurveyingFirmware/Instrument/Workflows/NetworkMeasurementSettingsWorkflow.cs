using Brimeto.SCS900.Framework.Workflow;
using Brimeto.SCS900.Resources;
using Brimeto.SCS900.UI;
using Brimeto.Notelib;

using Brimeto.SCS900.Framework;

using Brimeto.SCS900.Framework.Timing;
using Brimeto.SCS900.Framework.Converter.Validators;
using Brimeto.SCS900.Driver.Instrument.Infrastructure;
using Brimeto.SCS900.Framework.Converter;
using SCS900.Technology;
using Brimeto.SCS900.Driver.Instrument.Commands;
using Brimeto.SCS900.Driver.Instrument.Helpers;
using Brimeto.SCS900.Framework.TsInstrument;
using SCS900.Technology.Graphics;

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
