/*
 * A workflow that runs a single NetworkMeasurementTask, built from the same arguments the workflow
 * receives. Its status items are not built here but by a delegate fetched from the workflow data.
 * The delegate is called with this workflow, and null is returned when no suitable delegate is
 * found.
 */
using System.Collections.Generic;
using Brimeto.SCS900.Framework.Workflow;
using Brimeto.SCS900.Resources.Strings;


namespace Brimeto.SCS900.Driver.Instrument.Workflows
{
    public class NetworkMeasurementStatusMapWorkflow : TSSingleTaskWorkflow
    {
        #region Constructor

        public NetworkMeasurementStatusMapWorkflow(IWorkflowArgs wfArgs)
            : base(wfArgs, new NetworkMeasurementTask(wfArgs))
        {
        }

        #endregion

        #region Base class overrides
        protected override List<IWorkflowStatusItem> CreateStatusItems()
        {
            // The data key is produced at run time by StringDecoder.Decode. The as cast yields
            // null when the stored value is not a CreateStatusItemsDelegate, and the next line
            // then returns null.
            Framework.WorkflowArgs.CreateStatusItemsDelegate createStatusItemsDelegate = GetData(StringDecoder.Decode("{SQ ;PGETLJM&LUOJ[VSK", 33 * 37 - 107 - 63 * 811)) as Framework.WorkflowArgs.CreateStatusItemsDelegate;
            return createStatusItemsDelegate != null ?
                createStatusItemsDelegate(this) : null;
        }
        #endregion
    }
}
