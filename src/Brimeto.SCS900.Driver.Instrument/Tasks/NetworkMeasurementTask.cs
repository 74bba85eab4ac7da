using System.Drawing;
using Brimeto.Notelib;
using Brimeto.SCS900.Framework.Workflow;
using Brimeto.SCS900.UI;
using Brimeto.SCS900.Framework.Converter;
using Brimeto.SCS900.Resources;

internal class NetworkMeasurementTask : MapBasedWorkflowTaskWithTopControls
{
    IGCStaticTextControl m_neztxt;
    IGCStaticTextControl m_deltaneztxt;
    StationMeasurer m_nmce = null;
    Color m_clpnetstatms;
    SetupPoint m_selectedloc = null;
    NLLocation m_hypNLLocation = null;
    NLLocation m_nezloc = null;
    NLLocation m_deltaloc = null;
    TsIconDrawOperations m_currtsloc = null;

    protected override bool ShouldShowKeyboard
    {
        get { return false; }
    }

    protected override int NumberOfTopControls
    {
        get { return 2; }
    }

    public override WorkflowPanelTask.StatusItemVisible GetStatusItemVisibility()
    {
        return WorkflowPanelTask.StatusItemVisible.NEITHER_VISIBLE;
    }

    public override NLSmartString TaskName
    {
        get { return SCS900Strings.Task_NetworkMeasurementStatus; }
    }

    public NetworkMeasurementTask(IWorkflowArgs e)
        : base(e)
    {
    }

    protected override void OnInit()
    {
        ShowOkButton(false);
        SetCancelButtonText(SCS900Strings.Btn_Close);
        m_clpnetstatms = Color.LightGray;
        m_selectedloc = null;
        m_nmce = GetData(SCS900TaskStringKey.NWMStatus_NMCE) as StationMeasurer;
        m_nmce.GetDisplayState(out m_hypNLLocation, out m_selectedloc, out m_nezloc, out m_deltaloc, out m_clpnetstatms);
        m_nmce.StationChanged += new LocationCallback(m_nmce_StationChanged);
        m_nmce.PointSelected += new SetupPointCallback(m_nmce_PointSelected);
        m_nmce.PointDrawn += new ColoredLocationCallback(m_nmce_PointDrawn);
        m_currtsloc = new TsIconDrawOperations(new NLLocation(), GetUIFactory());
    }

    protected override void OnInitMap(IGCMap map)
    {
        if (m_nmce.StationPosition != null)
        {
            CurrentMapControl.AddDrawingOperations(m_currtsloc);
            m_currtsloc.CurrentTsLocation = m_nmce.StationPosition;
            IGCAlignmentBasedMap ms = CurrentMapControl.MapFrame as IGCAlignmentBasedMap;
            if (ms != null)
                ms.SetCurrentTSLocation(m_nmce.StationPosition);
        }
    }

    protected override void OnDestroy()
    {
        m_nmce.StationChanged -= new LocationCallback(m_nmce_StationChanged);
        m_nmce.PointSelected -= new SetupPointCallback(m_nmce_PointSelected);
        m_nmce.PointDrawn -= new ColoredLocationCallback(m_nmce_PointDrawn);
    }

    protected override void OnCancel()
    {
    }

    void m_nmce_PointDrawn(SetupPoint pdp, NLLocation hypNLLocation, Color currClp)
    {
        m_selectedloc = pdp;
        m_clpnetstatms = currClp;
        UpdateLocationTexts(pdp, hypNLLocation);
    }

    void m_nmce_PointSelected(SetupPoint dp)
    {
        m_clpnetstatms = Color.Blue;
        m_selectedloc = dp;
        UpdatePlanObjects();
    }

    void m_nmce_StationChanged(NLLocation nlloc)
    {
        m_hypNLLocation = nlloc;
    }

    void UpdateLocationTexts(SetupPoint dp, NLLocation hloc)
    {
        double north = 0, east = 0, elev = 0;
        if (hloc.Is3d() && dp != null && dp.Location.Is3d())
        {
            east = hloc.x - dp.Location.x;
            north = hloc.y - dp.Location.y;
            elev = hloc.z - dp.Location.z;
            m_deltaneztxt.StaticText = SCS900Strings.Lbl_deltaNEZ_ValueFormat(Formatters.Instance.GetDoubleFormatter(DoubleFormatTypes.NORTHING).ToString(north, false, false),
                Formatters.Instance.GetDoubleFormatter(DoubleFormatTypes.EASTING).ToString(east, false, false),
                Formatters.Instance.GetDoubleFormatter(DoubleFormatTypes.ELEVATION).ToString(elev, false, false));
        }
        else m_deltaneztxt.StaticText = SCS900Strings.Lbl_deltaNEZ_ValueFormat(NLConstants.NL_MISSING_SMARTSTRING, NLConstants.NL_MISSING_SMARTSTRING, NLConstants.NL_MISSING_SMARTSTRING);

        if (hloc.IsValid())
            m_neztxt.StaticText = SCS900Strings.Lbl_NEZ_ValueFormat(Formatters.Instance.GetDoubleFormatter(DoubleFormatTypes.NORTHING).ToString(hloc.y, false, false),
                Formatters.Instance.GetDoubleFormatter(DoubleFormatTypes.EASTING).ToString(hloc.x, false, false),
                Formatters.Instance.GetDoubleFormatter(DoubleFormatTypes.ELEVATION).ToString(hloc.z, false, false));
        RefreshTopControls(new TopControlType[] { TopControlType.First, TopControlType.Second });
        UpdatePlanObjects();
    }

    protected override void OnUpdatePlanObjects(IMapTemporaryDB mapTempDB)
    {
        foreach (SetupPoint el in m_nmce.SetupPoints)
        {
            if (!el.Location.IsValid()) continue;
            MapPoint pl = new MapPoint();
            pl.Location = el.Location;
            pl.SelectedWidth = 5;
            pl.PointWidth = 5;
            pl.Color = (el == m_selectedloc) ? m_clpnetstatms : Color.LightGray;
            pl.SelectFlag = true;
            mapTempDB.AddTempObject(pl);
        }
    }

    protected override void OnUpdateFirstTopControl(Brimeto.SCS900.UI.IGCCompoundControl topControl, IGCUIFactory UIFactory)
    {
        m_neztxt = UIFactory.CreateStaticTextControl();
        m_neztxt.StaticText = SCS900Strings.Lbl_NEZ_ValueFormat(Formatters.Instance.GetDoubleFormatter(DoubleFormatTypes.NORTHING).ToString(m_nezloc.y, false, false),
            Formatters.Instance.GetDoubleFormatter(DoubleFormatTypes.EASTING).ToString(m_nezloc.x, false, false),
            Formatters.Instance.GetDoubleFormatter(DoubleFormatTypes.ELEVATION).ToString(m_nezloc.z, false, false));
        topControl.AddLeftControl(m_neztxt);
    }

    protected override void OnUpdateSecondTopControl(Brimeto.SCS900.UI.IGCCompoundControl topControl, IGCUIFactory UIFactory)
    {
        m_deltaneztxt = UIFactory.CreateStaticTextControl();
        m_deltaneztxt.StaticText = SCS900Strings.Lbl_deltaNEZ_ValueFormat(Formatters.Instance.GetDoubleFormatter(DoubleFormatTypes.NORTHING).ToString(m_deltaloc.y, false, false),
            Formatters.Instance.GetDoubleFormatter(DoubleFormatTypes.EASTING).ToString(m_deltaloc.x, false, false),
            Formatters.Instance.GetDoubleFormatter(DoubleFormatTypes.ELEVATION).ToString(m_deltaloc.z, false, false));
        topControl.AddLeftControl(m_deltaneztxt);
    }

    protected override bool OnAction()
    {
        return true;
    }
}
