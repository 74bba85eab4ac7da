/*
 * Shows the network measurement status on a map, fed by a StationMeasurer taken from the workflow
 * data. OnInit copies the measurer's current display state and subscribes to its station,
 * point-selected and point-drawn events, which OnDestroy unsubscribes. Each drawn point updates
 * two top-bar texts: the measured north/east/elevation and its difference from the matching setup
 * point. Each map redraw plots every setup point that has a valid location, coloured to show the
 * selected one. The top bar starts from the locations captured in OnInit.
 */
using System.Drawing;
using Brimeto.Notelib;
using Brimeto.SCS900.Framework.Workflow;
using Brimeto.SCS900.UI;
using Brimeto.SCS900.Framework.Converter;
using Brimeto.SCS900.Resources;

/// <summary>
/// Read-only status screen: the OK button is hidden and the only exit is the Close button.
/// </summary>
internal class NetworkMeasurementTask : MapBasedWorkflowTaskWithTopControls
{
    IGCStaticTextControl m_neztxt;
    IGCStaticTextControl m_deltaneztxt;
    /// <summary>
    /// Obtained from workflow data in OnInit; every handler and map callback assumes it is
    /// non-null.
    /// </summary>
    StationMeasurer m_stationMeasurer = null;
    Color m_selectedPointColor;
    SetupPoint m_selectedPoint = null;
    NLLocation m_stationLocation = null;
    NLLocation m_nezloc = null;
    NLLocation m_deltaloc = null;
    TsIconDrawOperations m_currtsloc = null;

    protected override bool ShouldShowKeyboard
    {
        get { return false; }
    }

    protected override int NumberOfTopControls
    {
        // Matches the two top-control builders: the first shows the measured NEZ text and the
        // second shows its delta.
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

    public NetworkMeasurementTask(IWorkflowArgs args)
        : base(args)
    {
    }

    protected override void OnInit()
    {
        ShowOkButton(false);
        SetCancelButtonText(SCS900Strings.Btn_Close);
        m_selectedPointColor = Color.LightGray;
        m_selectedPoint = null;
        m_stationMeasurer = GetData(SCS900TaskStringKey.NWMStatus_NMCE) as StationMeasurer;
        // Seeds the station, the selected point, both text locations and the highlight colour, so
        // the screen opens showing the measurer's current state.
        m_stationMeasurer.GetDisplayState(out m_stationLocation, out m_selectedPoint, out m_nezloc, out m_deltaloc, out m_selectedPointColor);
        m_stationMeasurer.StationChanged += new LocationCallback(m_stationMeasurer_StationChanged);
        m_stationMeasurer.PointSelected += new SetupPointCallback(m_stationMeasurer_PointSelected);
        m_stationMeasurer.PointDrawn += new ColoredLocationCallback(m_stationMeasurer_PointDrawn);
        // Starts at an empty location; OnInitMap sets the real station position before the icon is
        // used.
        m_currtsloc = new TsIconDrawOperations(new NLLocation(), GetUIFactory());
    }

    protected override void OnInitMap(IGCMap map)
    {
        // The station icon is added only when a station position exists, so it is absent if none
        // exists yet.
        if (m_stationMeasurer.StationPosition != null)
        {
            CurrentMapControl.AddDrawingOperations(m_currtsloc);
            m_currtsloc.CurrentTsLocation = m_stationMeasurer.StationPosition;
            IGCAlignmentBasedMap alignmentMap = CurrentMapControl.MapFrame as IGCAlignmentBasedMap;
            if (alignmentMap != null)
                alignmentMap.SetCurrentTSLocation(m_stationMeasurer.StationPosition);
        }
    }

    protected override void OnDestroy()
    {
        // Removal matches the handlers added in OnInit because delegates with the same target and
        // method compare equal.
        m_stationMeasurer.StationChanged -= new LocationCallback(m_stationMeasurer_StationChanged);
        m_stationMeasurer.PointSelected -= new SetupPointCallback(m_stationMeasurer_PointSelected);
        m_stationMeasurer.PointDrawn -= new ColoredLocationCallback(m_stationMeasurer_PointDrawn);
    }

    protected override void OnCancel()
    {
    }

    void m_stationMeasurer_PointDrawn(SetupPoint point, NLLocation location, Color color)
    {
        m_selectedPoint = point;
        // The colour comes from the measurer, so a drawn point can replace the blue set on
        // selection.
        m_selectedPointColor = color;
        UpdateLocationTexts(point, location);
    }

    void m_stationMeasurer_PointSelected(SetupPoint point)
    {
        // Selection always uses blue, then a redraw recolours only that point.
        m_selectedPointColor = Color.Blue;
        m_selectedPoint = point;
        UpdatePlanObjects();
    }

    void m_stationMeasurer_StationChanged(NLLocation location)
    {
        m_stationLocation = location;
    }

    void UpdateLocationTexts(SetupPoint point, NLLocation location)
    {
        // Remain zero unless both locations are 3D, in which case the difference is formatted
        // instead of dashes.
        double north = 0, east = 0, elev = 0;
        if (location.Is3d() && point != null && point.Location.Is3d())
        {
            // x is easting and y is northing. Example: measured (100, 200, 10) minus setup point
            // (98, 195, 9.5) gives N 5, E 2, Z 0.5.
            east = location.x - point.Location.x;
            north = location.y - point.Location.y;
            elev = location.z - point.Location.z;
            m_deltaneztxt.StaticText = SCS900Strings.Lbl_deltaNEZ_ValueFormat(Formatters.Instance.GetDoubleFormatter(DoubleFormatTypes.NORTHING).ToString(north, false, false),
                Formatters.Instance.GetDoubleFormatter(DoubleFormatTypes.EASTING).ToString(east, false, false),
                Formatters.Instance.GetDoubleFormatter(DoubleFormatTypes.ELEVATION).ToString(elev, false, false));
        }
        else m_deltaneztxt.StaticText = SCS900Strings.Lbl_deltaNEZ_ValueFormat(NLConstants.NL_MISSING_SMARTSTRING, NLConstants.NL_MISSING_SMARTSTRING, NLConstants.NL_MISSING_SMARTSTRING);

        // When the location is invalid, the NEZ text is left as it was instead of being blanked.
        if (location.IsValid())
            m_neztxt.StaticText = SCS900Strings.Lbl_NEZ_ValueFormat(Formatters.Instance.GetDoubleFormatter(DoubleFormatTypes.NORTHING).ToString(location.y, false, false),
                Formatters.Instance.GetDoubleFormatter(DoubleFormatTypes.EASTING).ToString(location.x, false, false),
                Formatters.Instance.GetDoubleFormatter(DoubleFormatTypes.ELEVATION).ToString(location.z, false, false));
        // Both top controls are refreshed, because the delta text always changes and the NEZ text
        // may change.
        RefreshTopControls(new TopControlType[] { TopControlType.First, TopControlType.Second });
        UpdatePlanObjects();
    }

    protected override void OnUpdatePlanObjects(IMapTemporaryDB mapTempDB)
    {
        foreach (SetupPoint setupPoint in m_stationMeasurer.SetupPoints)
        {
            // Points without a valid location are skipped rather than drawn at a meaningless
            // position.
            if (!setupPoint.Location.IsValid()) continue;
            MapPoint mapPoint = new MapPoint();
            mapPoint.Location = setupPoint.Location;
            mapPoint.SelectedWidth = 5;
            mapPoint.PointWidth = 5;
            // Only the point matching m_selectedPoint gets the tracked colour; all others stay
            // light gray.
            mapPoint.Color = (setupPoint == m_selectedPoint) ? m_selectedPointColor : Color.LightGray;
            mapPoint.SelectFlag = true;
            mapTempDB.AddTempObject(mapPoint);
        }
    }

    protected override void OnUpdateFirstTopControl(Brimeto.SCS900.UI.IGCCompoundControl topControl, IGCUIFactory UIFactory)
    {
        // A new control is created on each call, and the field keeps it so UpdateLocationTexts can
        // rewrite its text later.
        m_neztxt = UIFactory.CreateStaticTextControl();
        m_neztxt.StaticText = SCS900Strings.Lbl_NEZ_ValueFormat(Formatters.Instance.GetDoubleFormatter(DoubleFormatTypes.NORTHING).ToString(m_nezloc.y, false, false),
            Formatters.Instance.GetDoubleFormatter(DoubleFormatTypes.EASTING).ToString(m_nezloc.x, false, false),
            Formatters.Instance.GetDoubleFormatter(DoubleFormatTypes.ELEVATION).ToString(m_nezloc.z, false, false));
        topControl.AddLeftControl(m_neztxt);
    }

    protected override void OnUpdateSecondTopControl(Brimeto.SCS900.UI.IGCCompoundControl topControl, IGCUIFactory UIFactory)
    {
        // The delta text starts from the delta location captured in OnInit.
        m_deltaneztxt = UIFactory.CreateStaticTextControl();
        m_deltaneztxt.StaticText = SCS900Strings.Lbl_deltaNEZ_ValueFormat(Formatters.Instance.GetDoubleFormatter(DoubleFormatTypes.NORTHING).ToString(m_deltaloc.y, false, false),
            Formatters.Instance.GetDoubleFormatter(DoubleFormatTypes.EASTING).ToString(m_deltaloc.x, false, false),
            Formatters.Instance.GetDoubleFormatter(DoubleFormatTypes.ELEVATION).ToString(m_deltaloc.z, false, false));
        topControl.AddLeftControl(m_deltaneztxt);
    }

    protected override bool OnAction()
    {
        // There is no action to perform, so the task always reports success.
        return true;
    }
}
