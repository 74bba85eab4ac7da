/*
 * Holds the localized header strings that grid rows use both to create cells and to find them
 * again by header text, so a cell is only found when it is looked up with the same field it was
 * added with. Each field is read from the resource class once, when the type is first used.
 */
using Brimeto.Notelib;
using Brimeto.SCS900.Resources;

internal static class GridLabels {
    public static readonly NLSmartString PointNameColumn = SCS900Strings.Lbl_PointName;
    public static readonly NLSmartString PointCodeLabel = SCS900Strings.Lbl_PointCode;
    public static readonly NLSmartString NorthingColumn = SCS900Strings.Column_Northing;
    public static readonly NLSmartString EastingColumn = SCS900Strings.Col_Easting;
    public static readonly NLSmartString ElevationColumn = SCS900Strings.Column_Elevation;
    public static readonly NLSmartString TargetHeightLabel = SCS900Strings.Lbl_TargetHeight;
    public static readonly NLSmartString InstrumentHeightLabel = SCS900Strings.Lbl_InstrumentHeight;
    public static readonly NLSmartString TargetTypeLabel = SCS900Strings.Lbl_TargetType;
    public static readonly NLSmartString DrLabel = SCS900Strings.Lbl_DR;
    public static readonly NLSmartString AngleOnlyLabel = SCS900Strings.Item_Ts_AngleOnly;
    public static readonly NLSmartString AutolockLabel = SCS900Strings.Btn_Autolock;
    /// <summary>
    /// Holds the same resource string as PointNameColumn, so a header lookup with either field
    /// matches the same cell.
    /// </summary>
    public static readonly NLSmartString PointNameLabel = SCS900Strings.Lbl_PointName;
    public static readonly NLSmartString StatusLabel = SCS900Strings.Lbl_Status;
    public static readonly NLSmartString RoundColumn = SCS900Strings.Col_Round;
    public static readonly NLSmartString DeltaHaColumn = SCS900Strings.Col_DeltaHA;
    public static readonly NLSmartString DeltaVaColumn = SCS900Strings.Col_DeltaVA;
    public static readonly NLSmartString DeltaSdColumn = SCS900Strings.Col_DeltaSD;
}
