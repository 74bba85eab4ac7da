/*
 * Builds the traverse settings panel from a formatted report and checks its tolerance display. The
 * required precision is 10000 in both directions, so an after-angular horizontal precision of 5000
 * falls short and turns its row red. The vertical 20000 passes, and the out-of-tolerance message
 * appears.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Brimeto.SCS900.Framework.Converter;
using Brimeto.SCS900.Framework.Data;
using Brimeto.SCS900.Framework.Workflow;
using Brimeto.SCS900.Framework.WorkflowArgs;
using Brimeto.SCS900.Resources;
using Brimeto.SCS900.UI;
using Xunit;
using static SCS900.Tests.Panels;

namespace SCS900.Tests
{
   public class TraverseTests
   {
      [Fact]
      public void ReportShowsOutOfToleranceAndMarksTheWorsePrecisionAfterAngularAdjustment()
      {
         // Both limits are set on static settings, so the values stay in place for any later test
         // in the same process.
         TraverseAdjustmentSettingsArgs.HorizontalPrecision.Set(10000);
         TraverseAdjustmentSettingsArgs.VerticalPrecision.Set(10000);
         TraverseReport report = new TraverseReport();
         report.AfterAngularAdjustment.HorizontalPrecisionMid = 5000;
         report.AfterAngularAdjustment.VerticalPrecisionMid = 20000;
         WorkflowArg args = new WorkflowArg();
         args.SetData(TsDataKeys.IS_WORKFLOW_INPUT_DATA, new TraverseReport_Formatted(Formatters.Instance, report));
         ExpandablePanel panel = new ExpandablePanel();

         Assert.True(new SettingsPanelTask(args).CreatePanel(panel, new UIFactory()));

         Assert.Contains(All(panel), c => c.Text == SCS900Strings.Txt_TraverseIsOutOfTolerance.ToString());
         string[] precisions = { SCS900Strings.Txt_HorizontalPrecision.ToString(), SCS900Strings.Txt_VerticalPrecision.ToString() };
         // A precision row is recognised as a two-control flow panel whose first control carries
         // one of the two precision labels, so the list keeps the order in which All yields the
         // controls.
         List<Control> rows = All(panel).Where(c => c is FlowLayoutPanel && c.Controls.Count == 2 && precisions.Contains(c.Controls[0].Text)).ToList();
         // before adjustment (H, V), after angular adjustment (H out of tolerance, V within)
         Assert.Equal(new[] { false, false, true, false }, rows.Select(r => r.ForeColor == Color.Red).ToArray());
      }
   }
}
