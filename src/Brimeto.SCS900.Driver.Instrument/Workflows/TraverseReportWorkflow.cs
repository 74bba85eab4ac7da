namespace Brimeto.SCS900.Driver.Instrument.Workflows
{
    using Brimeto.Notelib;
    using Brimeto.SCS900.Framework.Workflow;
    using Brimeto.SCS900.Resources;
    using Brimeto.SCS900.UI;
    using System;
    using System.IO;
    using System.Windows.Forms;

    public class TraverseReportWorkflow : PanelBasedWorkflow
    {
        public override NLSmartString WorkflowName
        {
            get
            {
                return SCS900Strings.Workflow_TraverseReport;
            }
        }

        protected override void OnRightfunctionKey(object sender, EventArgs args)
        {
        }

        public TraverseReportWorkflow(IWorkflowArgs args) : base(args)
        {
            SettingsPanelTask task1 = new SettingsPanelTask(args);
            TraverseDataPanelTask task2 = new TraverseDataPanelTask(args);
            TraverseDistancesPanel task3 = new TraverseDistancesPanel(args);
            base.EnableTabView(new WorkflowPanelTask[] { task1, task2, task3 }, false);
            base.SetCancelButtonText(SCS900Strings.Btn_Back);
        }

        protected override bool OnWorkflowCancel()
        {
            return base.OnWorkflowCancel();
        }

        protected override bool OnWorkflowAccept()
        {
            string filename = base.Args.GetData("NotePath") as string;
            string name = base.Args.GetData("FileName") as string;
            if (name == null || filename == null)
            {
                return base.OnWorkflowAccept();
            }
            string path = Path.Combine(filename, name) + ".dat";
            if (File.Exists(path))
            {
                if (base.ShowMessageBox(SCS900Strings.Query_OverwriteFileFormat(NLSmartString.FromFixedText(Path.GetFileName(path))), MessageBoxType.YesNo) != MessageBoxResultType.Yes)
                {
                    return false;
                }
                File.Delete(path);
            }
            string text3 = Path.Combine(filename, "traverse.dat");
            File.Copy(text3, Path.Combine(filename, name + ".dat"), true);
            File.Delete(text3);
            return base.OnWorkflowAccept();
        }
    }
}
