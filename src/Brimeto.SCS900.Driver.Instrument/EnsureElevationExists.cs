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
			ElevationPanelTask elevationTask = new ElevationPanelTask(base.Args);
			AddInitialTask(elevationTask);
			SetFinalTask(elevationTask);
			ShowCancelButton(false);
		}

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
		modeGroup.ItemClick += OnItemClicked;
		return true;
	}

	protected override bool OnValidateData(out NLSmartString errorMsg)
	{
		errorMsg = null;
		if (modeGroup.SelectedItem == SCS900Strings.Item_MeasureBenchmark)
		{
			return true;
		}
		if (elevationText.ValueText.IsEmpty())
		{
			errorMsg = SCS900Strings.Err_ValueCannotBeEmpty;
			return false;
		}
		IDoubleFormatter doubleFormatter = Formatters.Instance.GetDoubleFormatter(DoubleFormatTypes.NONE);
		double elevation = doubleFormatter.FromString(elevationText.ValueText.ToString());
		base.Args.SetData(TSWorkflowDefDescriptions.ELEVATION_DESCRIPTION, elevation);
		return true;
	}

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
			if (!base.ExecuteWorkflow(workflow))
			{
				return false;
			}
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

	public Measurement(int pointNumber)
		: this(pointNumber, NLConstants.NL_MISSING_DOUBLE, NLConstants.NL_MISSING_DOUBLE, NLConstants.NL_MISSING_DOUBLE)
	{
	}

	public Measurement(int pointNumber, double northing, double easting, double elevation)
	{
		PointNumber = pointNumber;
		Northing = northing;
		Easting = easting;
		Elevation = elevation;
	}
}

internal class SolutionParameters
{
	private double coefficient1;

	private double coefficient2;

	private double coefficient3;

	private double coefficient4;

	private double coefficient5;

	private double coefficient6;

	private double coefficient7;

	private double coefficient8;

	private double coefficient9;

	private double coefficient10;

	public double Coefficient1
	{
		get
		{
			return coefficient1;
		}
		private set
		{
			coefficient1 = value;
		}
	}

	public double Coefficient2
	{
		get
		{
			return coefficient2;
		}
		private set
		{
			coefficient2 = value;
		}
	}

	public double Coefficient3
	{
		get
		{
			return coefficient3;
		}
		private set
		{
			coefficient3 = value;
		}
	}

	public double Coefficient4
	{
		get
		{
			return coefficient4;
		}
		private set
		{
			coefficient4 = value;
		}
	}

	public double Coefficient5
	{
		get
		{
			return coefficient5;
		}
		private set
		{
			coefficient5 = value;
		}
	}

	public double Coefficient6
	{
		get
		{
			return coefficient6;
		}
		private set
		{
			coefficient6 = value;
		}
	}

	public double Coefficient7
	{
		get
		{
			return coefficient7;
		}
		private set
		{
			coefficient7 = value;
		}
	}

	public double Coefficient8
	{
		get
		{
			return coefficient8;
		}
		private set
		{
			coefficient8 = value;
		}
	}

	public double Coefficient9
	{
		get
		{
			return coefficient9;
		}
		private set
		{
			coefficient9 = value;
		}
	}

	public double Coefficient10
	{
		get
		{
			return coefficient10;
		}
		private set
		{
			coefficient10 = value;
		}
	}

	public SolutionParameters(double coefficient1, double coefficient2, double coefficient3, double coefficient4, double coefficient5, double coefficient6, double coefficient7, double coefficient8, double coefficient9, double coefficient10)
	{
		Coefficient1 = coefficient1;
		Coefficient2 = coefficient2;
		Coefficient3 = coefficient3;
		Coefficient4 = coefficient4;
		Coefficient5 = coefficient5;
		Coefficient6 = coefficient6;
		Coefficient7 = coefficient7;
		Coefficient8 = coefficient8;
		Coefficient9 = coefficient9;
		Coefficient10 = coefficient10;
	}
}

internal class ShotRecord
{
	public MeasureStage Context;

	public int Index;

	public double AngleRight = 0.0;

	public double ZenithAngle = 0.0;

	public double SlopeDistance = 0.0;

	public double HorizontalDistance = 0.0;

	public double VerticalDistance = 0.0;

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
