/*
 * Gets an elevation for the instrument point and stores it in the shared workflow args under
 * ELEVATION_DESCRIPTION. The elevation comes either from a benchmark, measured by a nested
 * measure-point workflow, or from a value the user types. The workflow holds a single
 * ElevationPanelTask, which shows a message, a two-choice radio group and an elevation box that is
 * enabled only for typed entry. OnValidateData stores a typed value, and OnAction runs the
 * measurement and copies its double result. The file also holds small data holders for offsets,
 * point measurements, solution statistics and shot records.
 */
using Brimeto.Notelib;
using Brimeto.SCS900.Framework.Converter;
using Brimeto.SCS900.Framework.Position;
using Brimeto.SCS900.Framework.Workflow;
using Brimeto.SCS900.Resources;
using Brimeto.SCS900.UI;

namespace Brimeto.SCS900.Driver.Instrument
{
	public class EnsureElevationExistsWorkflow : TSBaseWorkflow
	{
		public override NLSmartString WorkflowName
		{
			get
			{
				return SCS900Strings.Workflow_InstrumentElevation;
			}
		}

		public EnsureElevationExistsWorkflow(IWorkflowArgs args)
			: base(args)
		{
			// The same task is both the initial and the final task, so the workflow has one step;
			// it gets base.Args so whatever it stores is visible to the caller of this workflow.
			ElevationPanelTask elevationTask = new ElevationPanelTask(base.Args);
			AddInitialTask(elevationTask);
			SetFinalTask(elevationTask);
			ShowCancelButton(false);
		}

		/// <summary>
		/// Both overrides defer entirely to the base class.
		/// </summary>
		protected override bool OnWorkflowCancel()
		{
			return base.OnWorkflowCancel();
		}

		protected override bool OnWorkflowAccept()
		{
			return base.OnWorkflowAccept();
		}
	}

}

internal class ElevationPanelTask : WorkflowPanelTask
{
	/// <summary>
	/// The mode is read by comparing SelectedItem against the resource strings, so the items added
	/// in OnCreatePanel must use those same strings.
	/// </summary>
	private IGCRadioButtonGroupControl modeGroup;

	private IGCEditableTextControl elevationText;

	private IGCStaticTextControl messageText;

	public override NLSmartString TaskName
	{
		get
		{
			return SCS900Strings.Workflow_InstrumentElevation;
		}
	}

	public ElevationPanelTask(IWorkflowArgs args)
		: base(args)
	{
	}

	protected override bool OnCreatePanel(IGCExpandablePanel panel, IGCUIFactory UIFactory)
	{
		messageText = UIFactory.CreateStaticTextControl();
		messageText.StaticText = SCS900Strings.Text_CannotDetermineElevation;
		messageText.IsMultiLine = true;
		panel.AddControl(messageText);
		modeGroup = UIFactory.CreateRadioButtonGroupControl();
		modeGroup.AddRadioButton(SCS900Strings.Item_MeasureBenchmark);
		modeGroup.AddRadioButton(SCS900Strings.Item_EnterElevation);
		// Benchmark is the default, so at creation the check below takes the disabled branch; it
		// mirrors OnItemClicked so both paths set the box the same way.
		modeGroup.SelectedItem = SCS900Strings.Item_MeasureBenchmark;
		panel.AddControl(modeGroup);
		elevationText = UIFactory.CreateEditableTextControl(true);
		elevationText.LabelText = SCS900Strings.Lbl_InstrumentPointElevation;
		elevationText.ValueWidthType = UIControlWidthType.UICONTROL_CALCULATED;
		panel.AddControl(elevationText);
		if (modeGroup.SelectedItem == SCS900Strings.Item_MeasureBenchmark)
		{
			elevationText.Enabled = false;
		}
		else
		{
			elevationText.Enabled = true;
		}
		elevationText.RefreshDisplay();
		// The handler is attached after the initial state is set, and from then on each click
		// re-derives the box's enabled state.
		modeGroup.ItemClick += OnItemClicked;
		return true;
	}

	protected override bool OnValidateData(out NLSmartString errorMsg)
	{
		errorMsg = null;
		// Benchmark mode passes without writing Args; the elevation is written later by OnAction.
		if (modeGroup.SelectedItem == SCS900Strings.Item_MeasureBenchmark)
		{
			return true;
		}
		// Only emptiness is checked before the text is parsed with a NONE-type double formatter.
		if (elevationText.ValueText.IsEmpty())
		{
			errorMsg = SCS900Strings.Err_ValueCannotBeEmpty;
			return false;
		}
		IDoubleFormatter doubleFormatter = Formatters.Instance.GetDoubleFormatter(DoubleFormatTypes.NONE);
		double elevation = doubleFormatter.FromString(elevationText.ValueText.ToString());
		// In typed-entry mode this is the only place the elevation is stored, because OnAction
		// writes nothing in that mode.
		base.Args.SetData(TSWorkflowDefDescriptions.ELEVATION_DESCRIPTION, elevation);
		return true;
	}

	/// <summary>
	/// The clicked index is ignored; the state comes from SelectedItem alone.
	/// </summary>
	protected void OnItemClicked(int index)
	{
		if (modeGroup.SelectedItem == SCS900Strings.Item_MeasureBenchmark)
		{
			elevationText.Enabled = false;
		}
		else
		{
			elevationText.Enabled = true;
		}
		elevationText.RefreshDisplay();
	}

	protected override bool OnAction()
	{
		if (modeGroup.SelectedItem == SCS900Strings.Item_MeasureBenchmark)
		{
			IWorkflow workflow = WorkflowManager.Instance.CreateWorkflow(WORKFLOW_TYPE.MEASURE_POINT);
			// If the nested workflow fails, the task returns false and ELEVATION_DESCRIPTION is
			// left unwritten.
			if (!base.ExecuteWorkflow(workflow))
			{
				return false;
			}
			// The cast requires the nested workflow to have stored a boxed double under
			// DOUBLE_RESULT_DESCRIPTION.
			double elevation = (double)workflow.Args.GetData(TSWorkflowDefDescriptions.DOUBLE_RESULT_DESCRIPTION);
			base.Args.SetData(TSWorkflowDefDescriptions.ELEVATION_DESCRIPTION, elevation);
		}
		return true;
	}
}

internal class Vector3Offset
{
	public double Component1 = 0.0;

	public double Component2 = 0.0;

	public double Component3 = 0.0;
}

internal class Measurement
{
	private int pointNumber;

	private double northing;

	private double easting;

	private double elevation;

	public int PointNumber
	{
		get
		{
			return pointNumber;
		}
		private set
		{
			pointNumber = value;
		}
	}

	public double Northing
	{
		get
		{
			return northing;
		}
		private set
		{
			northing = value;
		}
	}

	public double Easting
	{
		get
		{
			return easting;
		}
		private set
		{
			easting = value;
		}
	}

	public double Elevation
	{
		get
		{
			return elevation;
		}
		private set
		{
			elevation = value;
		}
	}

	/// <summary>
	/// Northing, easting and elevation are set to NL_MISSING_DOUBLE instead of zero, so an
	/// unmeasured point can be told apart from one at the origin.
	/// </summary>
	public Measurement(int pointNumber)
		: this(pointNumber, NLConstants.NL_MISSING_DOUBLE, NLConstants.NL_MISSING_DOUBLE, NLConstants.NL_MISSING_DOUBLE)
	{
	}

	/// <summary>
	/// The setters are private, so a Measurement cannot change after it is built.
	/// </summary>
	public Measurement(int pointNumber, double northing, double easting, double elevation)
	{
		PointNumber = pointNumber;
		Northing = northing;
		Easting = easting;
		Elevation = elevation;
	}
}

/// <summary>
/// Holds ten values that are set only through the constructor, and its positional arguments must be
/// passed in declaration order.
/// </summary>
internal class SolutionParameters
{
	private double stdDevHA;

	private double stdDevVA;

	private double stdDevSD;

	private double stdDevHD;

	private double stdDevVD;

	private double meanErrorHA;

	private double meanErrorVA;

	private double meanErrorSD;

	private double meanErrorHD;

	private double meanErrorVD;

	public double StdDevHA
	{
		get
		{
			return stdDevHA;
		}
		private set
		{
			stdDevHA = value;
		}
	}

	public double StdDevVA
	{
		get
		{
			return stdDevVA;
		}
		private set
		{
			stdDevVA = value;
		}
	}

	public double StdDevSD
	{
		get
		{
			return stdDevSD;
		}
		private set
		{
			stdDevSD = value;
		}
	}

	public double StdDevHD
	{
		get
		{
			return stdDevHD;
		}
		private set
		{
			stdDevHD = value;
		}
	}

	public double StdDevVD
	{
		get
		{
			return stdDevVD;
		}
		private set
		{
			stdDevVD = value;
		}
	}

	public double MeanErrorHA
	{
		get
		{
			return meanErrorHA;
		}
		private set
		{
			meanErrorHA = value;
		}
	}

	public double MeanErrorVA
	{
		get
		{
			return meanErrorVA;
		}
		private set
		{
			meanErrorVA = value;
		}
	}

	public double MeanErrorSD
	{
		get
		{
			return meanErrorSD;
		}
		private set
		{
			meanErrorSD = value;
		}
	}

	public double MeanErrorHD
	{
		get
		{
			return meanErrorHD;
		}
		private set
		{
			meanErrorHD = value;
		}
	}

	public double MeanErrorVD
	{
		get
		{
			return meanErrorVD;
		}
		private set
		{
			meanErrorVD = value;
		}
	}

	public SolutionParameters(double stdDevHA, double stdDevVA, double stdDevSD, double stdDevHD, double stdDevVD, double meanErrorHA, double meanErrorVA, double meanErrorSD, double meanErrorHD, double meanErrorVD)
	{
		StdDevHA = stdDevHA;
		StdDevVA = stdDevVA;
		StdDevSD = stdDevSD;
		StdDevHD = stdDevHD;
		StdDevVD = stdDevVD;
		MeanErrorHA = meanErrorHA;
		MeanErrorVA = meanErrorVA;
		MeanErrorSD = meanErrorSD;
		MeanErrorHD = meanErrorHD;
		MeanErrorVD = meanErrorVD;
	}
}

internal class ShotRecord
{
	/// <summary>
	/// Context and Index have no defaults here and are set by whoever creates the record.
	/// </summary>
	public MeasureStage Context;

	public int Index;

	public double AngleRight = 0.0;

	public double ZenithAngle = 0.0;

	public double SlopeDistance = 0.0;

	public double HorizontalDistance = 0.0;

	public double VerticalDistance = 0.0;

	/// <summary>
	/// A new TSShotData is built on each read, so edits to the returned object do not change the
	/// record.
	/// </summary>
	public TSShotData ShotData
	{
		get
		{
			return new TSShotData
			{
				m_dAngleRight = AngleRight,
				m_dZenithAngle = ZenithAngle,
				m_dSlopeDistance = SlopeDistance,
				m_dHorizontalDistance = HorizontalDistance,
				m_dVerticalDistance = VerticalDistance
			};
		}
		// All five shot values are copied one by one, and the order of the assignments does not
		// matter because each property is independent.
		set
		{
			AngleRight = value.m_dAngleRight;
			ZenithAngle = value.m_dZenithAngle;
			SlopeDistance = value.m_dSlopeDistance;
			VerticalDistance = value.m_dVerticalDistance;
			HorizontalDistance = value.m_dHorizontalDistance;
		}
	}
}
