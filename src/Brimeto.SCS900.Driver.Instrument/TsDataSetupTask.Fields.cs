/*
 * Holds the shared state of the total-station data setup task: controls built with the panel, the
 * table behind the shot grid, and flags for tolerance and result layout.
 */
#pragma warning disable 1591

using System.Data;
using Brimeto.SCS900.Framework.Workflow;
using Brimeto.SCS900.UI;

namespace Brimeto.SCS900.Driver.Instrument
{
    internal partial class TsDataSetupTask : WorkflowPanelTask
    {
        /// <summary>
        /// Missing-value marker that the tolerance checks skip.
        /// </summary>
        private const double InvalidDouble = -9.99e+27;

        private IGCCompoundControl m_cResultCompound;
        private IGCBitmapControl m_cStatusBitmap;
        private IGCStaticTextControl m_cResultHelpText;
        private IGCDataGrid m_cShotDataGrid;
        private IGCButtonGroupControl m_cControlGroup;
        private DataTable m_dtValSource;
        private bool m_bInTolerance;
        private bool m_bShowCompoundCtrlContent;
        protected bool useCheckBoxes;
        private IGCCheckBoxGroupControl m_cOverwriteInstrument;
        private IGCUIFactory m_UIFactory;
        private bool m_bIsTsSetup;
    }
}

#pragma warning restore 1591
