/*
 * Holds a fixed set of static, read-only label strings for station setup fields, taken from the
 * SCS900Strings resource class so other code can share one copy of each. The fields cover the
 * station, backsight and foresight points, target and instrument heights, status, round and the
 * measured deltas.
 */
using Brimeto.Notelib;
using Brimeto.SCS900.Resources;

/// <summary>
/// Station Constant Labels
/// </summary>
internal class PointLabels
{

  #region Public Fields

  /// <summary>
  /// Each field is set once, when the type is initialized. The Delta and Round fields draw on
  /// column-header resources; the others draw on label resources.
  /// </summary>
  public static readonly NLSmartString StationPointLabel = SCS900Strings.Lbl_StationPoint;

  public static readonly NLSmartString DeltaSdLabel = SCS900Strings.Col_DeltaSD;

  public static readonly NLSmartString DeltaHaLabel = SCS900Strings.Col_DeltaHA;

  public static readonly NLSmartString PointNameLabel = SCS900Strings.Lbl_PointName;

  public static readonly NLSmartString BacksightPointLabel = SCS900Strings.Lbl_BacksightPoint;

  public static readonly NLSmartString ForesightPointLabel = SCS900Strings.Lbl_ForesightPoint;

  public static readonly NLSmartString BacksightTargetHeightLabel = SCS900Strings.Lbl_BacksightTargetHt;

  public static readonly NLSmartString ForesightTargetHeightLabel = SCS900Strings.Lbl_ForesightTargetHt;

  public static readonly NLSmartString InstrumentHeightLabel = SCS900Strings.Lbl_InstrumentHt;

  public static readonly NLSmartString StatusLabel = SCS900Strings.Lbl_Status;

  public static readonly NLSmartString RoundLabel = SCS900Strings.Col_Round;

  public static readonly NLSmartString DeltaVaLabel = SCS900Strings.Col_DeltaVA;

  #endregion Public Fields

}
