/*
 * Enumerations that classify point records, their role in a measurement or setup, precision, face
 * and operator level.
 */
namespace Brimeto.SCS900.Framework.Data
{
   /// <summary>Kind of a point record.</summary>
   public enum jobPointRecType
   {
      /// <summary>
      /// No values are given, so each member's number is its place counting from 0 (0 to 7 here);
      /// inserting or reordering members changes the numbers of those after it.
      /// </summary>
      CO_YYCO_TYPE_NORMAL, Data, Station, TS, RO, RefInfo, Resection, Converged
   }

   /// <summary>Role of a point record in a measurement or setup.</summary>
   public enum jobPointSubType
   {
      /// <summary>
      /// Also numbered by position, 0 to 22, so CO_YYCO_SUB_NORMAL is the default value.
      /// </summary>
      CO_YYCO_SUB_NORMAL, Standard, RowData, ReferencePoint, AngleOnlyPoint, BacksightPoint, ResectionPoint,
      IntermediateForResectionMethod, TsResection, Resection_Setup, On_Known_Pt_Setup, NoTSTestSetup,
      Jps_DirectFace1Setup, Jps_DirectFace1WithOffsetSetupPoint, Jps_DirectFace2Setup, Jps_IndirectFaceL1Setup, Jps_IndirectFaceL2Setup,
      ptsType_TS_StationPoint, ptsType_TS_StationPoint_Reverse, ptsType_TS_BackSightPoint, ptsType_TS_ForeSightPoint,
      ptsType_TS_ForeSightPoint_Reverse, ptsType_TS_TraversePoint
   }

   public enum jobPrecisionType
   {
      Jpt_Rough, Jpt_Precise, Jpt_RoughDirectReflectless, Jpt_PreciseDirectReflectless
   }

   public enum jobTSFaceType
   {
      Jtf_Face1, Jtf_Face2
   }

   public enum jobOperatorLevels
   {
      Jol_Advanced
   }
}
