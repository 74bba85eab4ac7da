/*
 * Workflow that runs one DR setup task as both its initial and final task. OnInit saves the last
 * stored minimum and maximum DR distances. Cancelling sends those saved values back to the
 * instrument and, only if that call succeeds, writes them back to the setup parameters. Accepting
 * does nothing further here.
 */
using Brimeto.Notelib;
using Brimeto.SCS900.Framework;
using Brimeto.SCS900.Framework.Data;
using Brimeto.SCS900.Framework.Workflow;
using Brimeto.SCS900.Framework.WorkflowArgs;
using Brimeto.SCS900.Resources;
using Brimeto.SCS900.UI;

namespace Brimeto.SCS900.Driver.Instrument.Workflows
{
    /// <summary>
    /// Custom Direct Reflex Target Inst Settings Workflow
    /// </summary>
    public class TsDrTargetSettingsWorkflow : TSBaseWorkflow
    {
      protected double m_minDistSetting;
      protected double m_maxDistSetting;

      public override NLSmartString WorkflowName
      {
        get
        {
          return SCS900Strings.Workflow_DrTargetSettings;
        }
      }

      public TsDrTargetSettingsWorkflow(IWorkflowArgs args)
        : base(args)
      {
        // The same instance is registered as the initial and the final task, so the workflow
        // consists of this one task.
        DrSetupTask setupTask = new DrSetupTask(base.Args);
        AddInitialTask(setupTask);
        SetFinalTask(setupTask);
      }

      protected override bool OnInit()
      {
        // The values are saved before base.OnInit runs, and its result is passed on, so the
        // restore on cancel uses values from before any change in the task.
        m_minDistSetting = TsSetupArgs.LastDrMinDist.DoubleValue;
        m_maxDistSetting = TsSetupArgs.LastDrMaxDist.DoubleValue;
        return base.OnInit();
      }

      protected override bool OnWorkflowCancel()
      {

        // The third argument is passed as the library's missing-double value. The stored
        // parameters are rewritten only when the instrument call reports success.
        if (InstrumentsInterface.TheInstruments.SetDRSettings(m_minDistSetting, m_maxDistSetting, NLConstants.NL_MISSING_DOUBLE))
        {
          SetDoubleParamValue(TsSetupArgs.LastDrMaxDist, m_maxDistSetting);
          SetDoubleParamValue(TsSetupArgs.LastDrMinDist, m_minDistSetting);
        }

        return base.OnWorkflowCancel();
      }

      protected override bool OnWorkflowAccept()
      {
        return true;
      }
    }
}
