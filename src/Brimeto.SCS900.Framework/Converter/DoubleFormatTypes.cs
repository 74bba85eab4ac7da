/*
 * Names the number kinds that the DoubleFormatter constructor maps to a style and a decimal count;
 * several names share one style.
 */
namespace Brimeto.SCS900.Framework.Converter
{
   /// <summary>The kinds of numbers shown; each kind has its own formatter (see Formatters).</summary>
   public enum DoubleFormatTypes
   {
      /// <summary>
      /// Plain numbers: 3 decimals, except DECIMAL_PLACES_1 and _4, and 8 for
      /// DoubleDefaultEditFormat and the scale-factor types.
      /// </summary>
      NONE, DECIMAL, DECIMAL_PLACES_1, DECIMAL_PLACES_4, NoThousandSeparator, TableCell_GenericNumber, Label_Std, DoubleDefaultEditFormat,
      ScaleFactor, DFT_SCALEFACTOR,
      /// <summary>
      /// Angles, shown as degrees, minutes and whole seconds.
      /// </summary>
      Angle, ANGLE, HorizontalAngle, VerticalAngle, ZenithAngle, SCSAngle, AngleDelta, AngleTolerance, DBLFMT_TS_REDO_SETUP_HZ_ANGLE,
      AccAngleInSecPrecRound0, ANGLE_DECIMAL_1, DECIMAL_ANGLE_CONTROL_CONTROL,
      /// <summary>
      /// From here on, distances and coordinates are metres with 3 decimals, unless the constructor
      /// sets 2, 4 or 5.
      /// </summary>
      Distance, Dist, DISTANCE, DISTANCE_2, DISTANCE_3, DISTANCE_5, LINEAR_DISTANCE, SlopeDistance, Hdist, DistanceDelta, FloatDis, Residual,
      SCSDist, SCSDistShort, STANDARD_DISTANCE_OR_COORD, POS_DIST_FIELD_FORMAT, TWO_DECIMAL_POSTIVE_ONLY_FIELD_FORMAT, EDM_PRECISION_FORMAT,
      D2Filler_D1UserDistanceUnit, Meters3_FOOT4, Height, X4Y4Z4, LocalCoord, CoordsInventoryMetric3dp,
      Northing, NORTHING, NorthingDisplay, MeasDisplayFormatNorthing, DBLFMT_NORTH_FORMAT,
      Easting, EASTING, EastingDisplay, MeasDisplayFormatEasting, DBLFMT_EASTING_FORMAT,
      Elevation, ELEVATION, ElevationDisplay, MeasDisplayFormatVertical, DBLFMT_ELEVATION_FORMAT, DECIMAL_ELEVATION,
      DBLFMT_TS_DXDYDZ, DBLFMT_TS_DVDR
   }
}
