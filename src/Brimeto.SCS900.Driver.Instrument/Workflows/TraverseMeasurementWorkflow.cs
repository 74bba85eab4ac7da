/*
 * Builds a traverse measurement as a loop of tasks. The measurement table leads through point name
 * and height setup and instrument setup to the traverse measurement, which links back to the
 * table. From the table the user can also go on to the adjustment settings, which is the final
 * task. OnInit ensures the shape-object database holds at least one traverse setup group, loads
 * the traverse sets and publishes them in the workflow data for the tasks. OnCleanUp disposes
 * those sets. Status items come from a delegate that callers may store in the workflow data.
 */
using Brimeto.SCS900.Framework;
using Brimeto.SCS900.Framework.Position;
using Brimeto.SCS900.UI;
using Brimeto.SCS900.Framework.Workflow;
using System.Collections.Generic;
using Brimeto.Notelib;
using Brimeto.SCS900.Resources;
using Brimeto.SCS900.Driver.Instrument.Translations;

namespace Brimeto.SCS900.Driver.Instrument.Workflows
{
  public class TraverseMeasurementWorkflow : TSSetupBaseWorkflow
  {
    /// <summary>
    /// Created in OnInit and disposed in OnCleanUp, so OnInit must run before OnCleanUp.
    /// </summary>
    private TraverseSetCollection m_traverseSets;

    public override NLSmartString WorkflowName => SCS900Strings.Workflow_TraverseMeasurement;

    public TraverseMeasurementWorkflow(IWorkflowArgs args) : base(args)
    {
      // Base-workflow flags set to mark this run as both a network and a traverse measurement.
      this.m_bNetworkMeasurement = true;
      this.m_bTraversemeasurement = true;
      var traverseMeasurementTableTask = new TraverseMeasurementTableTask(this.Args);
      var pointNameHeightSetupTask = new PointNameHeightSetupTask(this.Args);
      var instrumentSetupTask = new InstrumentSetupTask(this.Args);
      var traverseMeasurementTask = new TraverseMeasurementTask(this.Args);
      var adjustmentSettingsTask = new TraverseAdjustmentSettingsTask(this.Args);
      this.AddInitialTask(traverseMeasurementTableTask);
      this.AddTaskLink(traverseMeasurementTableTask, pointNameHeightSetupTask, SpecialLink.None);
      this.AddTaskLink(pointNameHeightSetupTask, instrumentSetupTask);
      this.AddTaskLink(instrumentSetupTask, traverseMeasurementTask);
      // Linking back to the table lets each finished station return there before the next setup or
      // adjustment.
      this.AddTaskLink(traverseMeasurementTask, traverseMeasurementTableTask);
      this.AddTaskLink(traverseMeasurementTableTask, adjustmentSettingsTask);
      this.SetFinalTask(adjustmentSettingsTask);
      // Two wizards: one for the table and adjustment steps, one for the per-station setup and
      // measurement steps.
      this.AddWizard(NLSmartString.FromFixedText("Traverse mesurement"), traverseMeasurementTableTask, adjustmentSettingsTask);
      this.AddWizard(NLSmartString.FromFixedText("Traverse mesurement"), pointNameHeightSetupTask, instrumentSetupTask, traverseMeasurementTask);
      // Known-point setup saves raised by the measurement task go to the inherited
      // SaveOnKnownPtSetup handler.
      traverseMeasurementTask.SaveOnKnownPtSetup += new OnSaveOnKnownPtSetupDelegate(this.SaveOnKnownPtSetup);
    }

    protected override bool OnInit()
    {
      if (InstrumentsInterface.m_theShapeObjectDB.NumberOfTsTraverseSetupGroups == 0)
        InstrumentsInterface.m_theShapeObjectDB.AddTraverseSetupGroup();
      this.m_traverseSets = new TraverseSetCollection();
      this.m_traverseSets.LoadTraverseSets(InstrumentsInterface.m_theShapeObjectDB);
      this.SetData(TranslationStrings.Key_TraverseTargetGroup, this.m_traverseSets);
      return true;
    }

    protected override void OnCleanUp()
    {
      this.m_traverseSets.DisposeTraverseSets();
    }

    protected override List<IWorkflowStatusItem> CreateStatusItems()
    {
      WorkflowArgs.CreateStatusItemsDelegate createStatusItems;
      // Null is returned when nothing is stored under the key or when the stored value is not this
      // delegate type.
      return (createStatusItems = this.GetData(TranslationStrings.Key_CreateStatusItemDelegate) as WorkflowArgs.CreateStatusItemsDelegate) != null ? createStatusItems(this) : null;
    }
  }
}
