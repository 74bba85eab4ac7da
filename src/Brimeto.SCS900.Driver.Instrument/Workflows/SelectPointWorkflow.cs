using Brimeto.SCS900.Framework.Workflow;
using Brimeto.SCS900.Framework.WorkflowArgs;

namespace Brimeto.SCS900.Driver.Instrument.Workflows
{
   /// <summary>Select objects / pick a point: the control point chosen is given back as the selected object and as the picked point.</summary>
   public class SelectPointWorkflow : TsSelectPointWorkflow
   {
      public SelectPointWorkflow(IWorkflowArgs args)
         : base(args)
      {
      }

      protected override bool OnWorkflowAccept()
      {
         object point = Args.GetData(WDATA.SelectedPoint);
         Args.SetData(StringDecoder.Decode("", 63723), point);
         Args.SetData(StringDecoder.Decode("", 58503), point);
         return true;
      }
   }
}
