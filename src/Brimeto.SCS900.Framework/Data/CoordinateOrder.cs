namespace Brimeto.SCS900.Framework.Data
{
   /// <summary>Order coordinates are shown in (the value of OpenWOWorkflowArgs.CoordinateOrder): 1 is northing first.</summary>
   public enum CoordinateOrder
   {
      EastingNorthing = 0,
      NorthingEasting = 1,
      NorthEast = NorthingEasting
   }

   public enum COORDINATE_ORDER_TYPE
   {
      EASTNORTH = CoordinateOrder.EastingNorthing,
      NORTHEAST = CoordinateOrder.NorthingEasting
   }
}
