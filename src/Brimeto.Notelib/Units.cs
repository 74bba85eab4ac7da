namespace Brimeto.Notelib.Units
{
   // The site's unit settings, held as the int values of OpenWOWorkflowArgs (AngleUnit, AzimuthFormat, GridCoord, SurveyUnit).
   public enum AngleUnits { }

   public enum AzimuthFormats { }

   public enum GridCoordinate { }

   public enum SurveyUnits { }
}
