/// <summary>
/// Provides the shared labels that TraverseResultRow uses both as column headings and as keys for
/// finding cells, plus the Yes/No choices for the save column. Every field is filled once by the
/// static constructor from the localized resource strings. In YesNoItems, key 0 is Yes and key 1 is
/// No, and the row code depends on that mapping.
/// </summary>
internal class TraverseResultLabels {
    public static readonly Brimeto.Notelib.NLSmartString SavePointLabel;
    
    public static readonly Brimeto.Notelib.NLSmartString PointNameColumn;
    
    public static readonly Brimeto.Notelib.NLSmartString PointCodeColumn;
    
    public static readonly Brimeto.Notelib.NLSmartString NorthingLabel;
    
    public static readonly Brimeto.Notelib.NLSmartString EastingLabel;
    
    public static readonly Brimeto.Notelib.NLSmartString ElevationLabel;
    
    public static readonly Brimeto.SCS900.Framework.Utilities.EntryItemList<int> YesNoItems;
    
    static TraverseResultLabels() {
        SavePointLabel = Brimeto.SCS900.Resources.SCS900Strings.Task_SavePoint;
        PointNameColumn = Brimeto.SCS900.Resources.SCS900Strings.Col_PointName;
        PointCodeColumn = Brimeto.SCS900.Resources.SCS900Strings.Col_PointCode;
        NorthingLabel = Brimeto.SCS900.Resources.SCS900Strings.Lbl_Northing;
        EastingLabel = Brimeto.SCS900.Resources.SCS900Strings.Lbl_Easting;
        ElevationLabel = Brimeto.SCS900.Resources.SCS900Strings.Lbl_Elevation;
        YesNoItems = new Brimeto.SCS900.Framework.Utilities.EntryItemList<int>();
        YesNoItems.Add(0, Brimeto.SCS900.Resources.SCS900Strings.Value_Yes);
        YesNoItems.Add(1, Brimeto.SCS900.Resources.SCS900Strings.Value_No);
    }
}
