/*
 * Shows one total station setup point as a dynamic grid row whose cells are keyed by their header
 * text from GridLabels. The Add methods create cells, and the matching Get or Is methods find them
 * again by header, so column order does not affect reads. RefreshCells writes current values from
 * the wrapped setup point into cells under the same headers, chosen by point type and, for
 * instrument and smart data, by measure mode. True and false values are stored as the localized
 * Yes and No strings and read back by comparing the text with Yes.
 */
using System;
using System.Windows.Forms;
using Brimeto.Notelib;
using Brimeto.SCS900.Driver.Instrument;
using Brimeto.SCS900.Framework;
using Brimeto.SCS900.Framework.Converter;
using Brimeto.SCS900.Framework.Position;
using Brimeto.SCS900.Framework.WorkflowArgs;
using Brimeto.SCS900.Resources;
using Brimeto.SCS900.UI;

internal class SetupPointGridRow : BaseDynamicGridRow {
    /// <summary>
    /// Set only in the constructor and used without a null check by PointType and RefreshCells.
    /// </summary>
    private ITSSetupPoint setupPoint;

    public ITSSetupPoint SetupPoint {
        get {
            return this.setupPoint;
        }
    }

    public TSSetupPointType PointType {
        get {
            return this.setupPoint.PointType;
        }
    }

    public SetupPointGridRow(ITSSetupPoint oSetupPoint) {
        this.setupPoint = oSetupPoint;
    }

    public void RefreshCells() {
        // Only the configured prism, instrument data and smart data types are handled; any other
        // point type leaves the cells as they are.
        switch (this.setupPoint.PointType) {
            case TSSetupPointType.TSSPT_ConfiguredPrism: {
                    // A configured prism point is cast to SlopeSetupPoint, and only its instrument
                    // height cell is refreshed, from VerticalHeight.
                    SlopeSetupPoint oSlopePoint = this.setupPoint as SlopeSetupPoint;
                    this.SetDoubleCellValue(GridLabels.InstrumentHeightLabel, oSlopePoint.VerticalHeight);
                    break;
                }

            case TSSetupPointType.TSSPT_InstrumentData:
            case TSSetupPointType.TSSPT_SmartData: {
                    SetupPoint oSetupPoint = this.setupPoint as SetupPoint;

                    // A missing target height is shown as the missing string instead of a
                    // formatted number, the same rule AddTargetHeightReadonly uses.
                    this.SetReadonlyCellValue(oSetupPoint.Target.TargetHeight != NLConstants.NL_MISSING_DOUBLE ? Formatters.Instance.GetDoubleFormatter(DoubleFormatTypes.Elevation).ToString(oSetupPoint.Target.TargetHeight, false, false) : NLConstants.NL_MISSING_SMARTSTRING, GridLabels.TargetHeightLabel);

                    // Continuous and triple shot modes are shown as DR: no target type, DR Yes,
                    // Autolock No, and angle-only taken from the target.
                    switch (oSetupPoint.Target.MeasureMode) {
                        case MEASUREMODE.MM_Continuous:
                        case MEASUREMODE.MM_TripleShot:
                            this.SetReadonlyCellValue(NLConstants.NL_MISSING_SMARTSTRING, GridLabels.TargetTypeLabel);
                            this.SetReadonlyCellValue(SCS900Strings.Btn_Yes, GridLabels.DrLabel);
                            this.SetReadonlyCellValue((oSetupPoint.Target.IsAngleOnly) ? SCS900Strings.Btn_Yes : SCS900Strings.Btn_No, GridLabels.AngleOnlyLabel);
                            this.SetReadonlyCellValue(SCS900Strings.Btn_No, GridLabels.AutolockLabel);
                            break;

                        default:
                            // Other modes refresh the four cells only when the target is a
                            // ShotTargetInfo; otherwise they keep their old text. The prism name
                            // is left blank when no prism info is attached.
                            ShotTargetInfo oShotTarget = oSetupPoint.Target as ShotTargetInfo;
                            if (oShotTarget != null) {
                                NLSmartString strPrismName = (oShotTarget.ShotPrismInfo != null) ? InstrumentsInterface.TheInstruments.GetPrismName(oShotTarget.ShotPrismInfo.ePrismType) : NLConstants.NL_MISSING_SMARTSTRING;

                                this.SetReadonlyCellValue(strPrismName, GridLabels.TargetTypeLabel);
                                this.SetReadonlyCellValue(SCS900Strings.Btn_No, GridLabels.DrLabel);
                                this.SetReadonlyCellValue((oShotTarget.IsAngleOnly) ? SCS900Strings.Btn_Yes : SCS900Strings.Btn_No, GridLabels.AngleOnlyLabel);
                                this.SetReadonlyCellValue((oShotTarget.ShouldUseAutolock) ? SCS900Strings.Btn_Yes : SCS900Strings.Btn_No, GridLabels.AutolockLabel);
                            }
                            break;
                    }

                    break;
                }
        }
    }

    public void AddCoordinateCells(double nNorthing, double nEasting) {
        DataGridDoubleTextBoxCell oFirstCell;
        DataGridDoubleTextBoxCell oSecondCell;

        // A coordinate order of 1 adds the northing cell before the easting cell; any other value,
        // such as 0 or 2, adds easting first.
        if (OpenWOWorkflowArgs.CoordinateOrder.IntValue == 1) {
            oFirstCell = this.AddNorthingCell(nNorthing);
            oSecondCell = this.AddEastingCell(nEasting);
        } else {
            oFirstCell = this.AddEastingCell(nEasting);
            oSecondCell = this.AddNorthingCell(nNorthing);
        }

        // Both coordinate cells end up read-only and accept empty text, whichever one was added
        // first.
        oFirstCell.IsReadOnly = true;
        oFirstCell.IsEmptyStringValueAllowed = true;
        oSecondCell.IsReadOnly = true;
        oSecondCell.IsEmptyStringValueAllowed = true;
    }

    private DataGridDoubleTextBoxCell AddNorthingCell(double nNorthing) {
        return this.AddDoubleCell(nNorthing, Formatters.Instance.GetDoubleFormatter(DoubleFormatTypes.Northing), GridLabels.NorthingColumn);
    }

    /// <summary>
    /// Found by header text, so this works whichever coordinate order was used.
    /// </summary>
    public double GetNorthing() {
        return this.GetDoubleCellValue(GridLabels.NorthingColumn);
    }

    private DataGridDoubleTextBoxCell AddEastingCell(double nEasting) {

        return this.AddDoubleCell(nEasting, Formatters.Instance.GetDoubleFormatter(DoubleFormatTypes.Easting), GridLabels.EastingColumn);
    }

    public double GetEasting() {
        return this.GetDoubleCellValue(GridLabels.EastingColumn);
    }

    public void AddPointNameBitmap(string strPointName, NLSmartBitmap stBitmap) {
        this.AddBitmapControlCell(NLSmartString.FromFixedText(strPointName), stBitmap, GridLabels.PointNameColumn);
    }

    /// <summary>
    /// Returns an empty string when there is no cell under the header or it is not a
    /// DataGridReadonlyCell.
    /// </summary>
    public string GetPointName() {
        DataGridReadonlyCell oPointNameCell = this.GetCellByHeaderText(GridLabels.PointNameColumn) as DataGridReadonlyCell;
        return (oPointNameCell != null) ? oPointNameCell.Text.ToString() : string.Empty;
    }

    public void AddPointCode(string strPointCodeText) {
        this.AddReadonlyCell(NLSmartString.FromFixedText(strPointCodeText), GridLabels.PointCodeLabel);
    }

    public string GetPointCode() {
        DataGridReadonlyCell oPointCodeCell = this.GetCellByHeaderText(GridLabels.PointCodeLabel) as DataGridReadonlyCell;
        return (oPointCodeCell != null) ? oPointCodeCell.Text.ToString() : string.Empty;
    }

    /// <summary>
    /// The elevation cell is read-only, but unlike the coordinate cells it does not set
    /// IsEmptyStringValueAllowed.
    /// </summary>
    public void AddElevation(double nElevation) {

        DataGridDoubleTextBoxCell ElevCell = this.AddDoubleCell(nElevation, Formatters.Instance.GetDoubleFormatter(DoubleFormatTypes.Elevation), GridLabels.ElevationColumn);
        ElevCell.IsReadOnly = true;
    }

    public double GetElevation() {
        return this.GetDoubleCellValue(GridLabels.ElevationColumn);
    }

    public void AddTargetHeightReadonly(double nTargetHeight, DataGridDoubleTextBoxValueChangedEventHandler rowCellValueChangedEvent) {
        this.AddReadonlyCell((nTargetHeight != NLConstants.NL_MISSING_DOUBLE ? Formatters.Instance.GetDoubleFormatter(DoubleFormatTypes.Elevation).ToString(nTargetHeight, false, false) : NLConstants.NL_MISSING_SMARTSTRING), GridLabels.TargetHeightLabel);
    }

    public void AddInstrumentHeight(double nInstrumentHeight, DataGridDoubleTextBoxValueChangedEventHandler rowCellValueChangedEvent) {
        // Instrument height is added as an editable double cell wired to the given change handler;
        // RefreshCells writes to it for configured prism points.
        this.AddDoubleCell(nInstrumentHeight, Formatters.Instance.GetDoubleFormatter(DoubleFormatTypes.Elevation), rowCellValueChangedEvent, GridLabels.InstrumentHeightLabel);
    }

    public double GetInstrumentHeight() {
        return this.GetDoubleCellValue(GridLabels.InstrumentHeightLabel);
    }

    public void SetTargetType(PrismTypes oPrismType) {

        // AP_None gives the missing string; any other prism type takes its display name from the
        // instruments interface.
        NLSmartString oPrismName = (oPrismType != PrismTypes.AP_None) ? InstrumentsInterface.TheInstruments.GetPrismName(oPrismType): NLConstants.NL_MISSING_SMARTSTRING;
        this.AddReadonlyCell(oPrismName, GridLabels.TargetTypeLabel);
    }

    public PrismTypes GetTargetType() {
        DataGridReadonlyCell oTargetTypeCell = this.GetCellByHeaderText(GridLabels.TargetTypeLabel) as DataGridReadonlyCell;

        return PrismTypes.AP_360Prism;
    }

    /// <summary>
    /// IsDr reads this back by comparing with Btn_Yes, so the cell must hold exactly the Yes or No
    /// string.
    /// </summary>
    public void SetDrFlag(bool bValue) {
        this.AddReadonlyCell((bValue) ? SCS900Strings.Btn_Yes : SCS900Strings.Btn_No, GridLabels.DrLabel);
    }

    public bool IsDr() {
        DataGridReadonlyCell oDrCell = this.GetCellByHeaderText(GridLabels.DrLabel) as DataGridReadonlyCell;
        // False when there is no DR cell or it is not a DataGridReadonlyCell.
        return (oDrCell != null) ? oDrCell.Text.Equals(SCS900Strings.Btn_Yes) : false;
    }

    public void SetAngleOnly(bool bValue) {
        this.AddReadonlyCell((bValue) ? SCS900Strings.Btn_Yes : SCS900Strings.Btn_No, GridLabels.AngleOnlyLabel);
    }

    public bool IsAngleOnly() {
        DataGridReadonlyCell oIsAngleOnly = this.GetCellByHeaderText(GridLabels.AngleOnlyLabel) as DataGridReadonlyCell;
        return (oIsAngleOnly != null) ? oIsAngleOnly.Text.Equals(SCS900Strings.Btn_Yes) : false;
    }

    public void SetAutolock(bool bValue) {
        this.AddReadonlyCell((bValue) ? SCS900Strings.Btn_Yes : SCS900Strings.Btn_No, GridLabels.AutolockLabel);
    }

    public bool IsAutolock() {
        DataGridReadonlyCell oUseAutolock = this.GetCellByHeaderText(GridLabels.AutolockLabel) as DataGridReadonlyCell;
        return (oUseAutolock != null) ? oUseAutolock.Text.Equals(SCS900Strings.Btn_Yes) : false;
    }
}
