/*
 * Runs the traverse report as a tabbed panel workflow with settings, traverse data and distances
 * panels, and Back as the cancel button. On accept it reads NotePath and FileName from the
 * workflow args; when both are strings it saves the working traverse.dat under the chosen name,
 * asking before it overwrites an existing file.
 */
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

        /// <summary>
        /// Empty override, so the right function key does nothing in this workflow.
        /// </summary>
        protected override void OnRightfunctionKey(object sender, EventArgs args)
        {
        }

        public TraverseReportWorkflow(IWorkflowArgs args) : base(args)
        {
            SettingsPanelTask settingsTask = new SettingsPanelTask(args);
            TraverseDataPanelTask dataTask = new TraverseDataPanelTask(args);
            TraverseDistancesPanel distancesTask = new TraverseDistancesPanel(args);
            base.EnableTabView(new WorkflowPanelTask[] { settingsTask, dataTask, distancesTask }, false);
            base.SetCancelButtonText(SCS900Strings.Btn_Back);
        }

        protected override bool OnWorkflowCancel()
        {
            return base.OnWorkflowCancel();
        }

        protected override bool OnWorkflowAccept()
        {
            string notePath = base.Args.GetData("NotePath") as string;
            string name = base.Args.GetData("FileName") as string;
            // Missing or non-string args skip the file step and accept normally.
            if (name == null || notePath == null)
            {
                return base.OnWorkflowAccept();
            }
            string path = Path.Combine(notePath, name) + ".dat";
            if (File.Exists(path))
            {
                if (base.ShowMessageBox(SCS900Strings.Query_OverwriteFileFormat(NLSmartString.FromFixedText(Path.GetFileName(path))), MessageBoxType.YesNo) != MessageBoxResultType.Yes)
                {
                    // Any answer but Yes stops the accept before any copy or delete.
                    return false;
                }
            }
            string traverseDatPath = Path.Combine(notePath, "traverse.dat");
            // Example: FileName "traverse" gives the same path, so nothing is copied; "site1"
            // copies traverse.dat over any site1.dat, then deletes traverse.dat.
            if (path != traverseDatPath)
            {
                File.Copy(traverseDatPath, Path.Combine(notePath, name + ".dat"), true);
                File.Delete(traverseDatPath);
            }
            return base.OnWorkflowAccept();
        }
    }
}
