using System;
using Brimeto.SCS900.Framework.Workflow;
using Brimeto.SCS900.Resources;
using Brimeto.Notelib;

namespace Brimeto.SCS900.Driver.Instrument
{
	public class AveragingModeSettingsWorkflow : TSBaseWorkflow
	{
		//========================================================//
		/// <summary>
		/// Workflow name for AveragingModeSettings
		/// </summary>
		public override NLSmartString WorkflowName
		{
			get { return SCS900Strings.Task_AveragingModeSettings; }
		}
		//========================================================//
		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="args">Workflow Args</param>
		public AveragingModeSettingsWorkflow(IWorkflowArgs args) : base(args)
		{
			AveragingModeSettingsTask amsTask = new AveragingModeSettingsTask(this.Args);
			this.AddInitialTask( amsTask );
			this.SetFinalTask( amsTask );
		}
		//========================================================//
		/// <summary>
		/// On Init
		/// </summary>
		/// <returns>true if init successful, false otherwise</returns>
		protected override bool OnInit()
		{
			return base.OnInit ();
		}
		//========================================================//
		/// <summary>
		/// Action to do when workflow canceled
		/// </summary>
		/// <returns>true if cancel completed, false otherwise</returns>
		protected override bool OnWorkflowCancel()
		{
			return base.OnWorkflowCancel ();
		}
		//========================================================//
		/// <summary>
		/// On Accept
		/// </summary>
		/// <returns>true if successful</returns>
		protected override bool OnWorkflowAccept()
		{
			return true;
		}
	}
}
