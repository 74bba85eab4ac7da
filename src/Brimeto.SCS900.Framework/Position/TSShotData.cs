using System;
using Brimeto.Notelib;

namespace Brimeto.SCS900.Framework.Position
{
   /// <summary>One total-station shot: raw readings, the corrected values and the distances derived from them.</summary>
   public class TSShotData
   {
      /// <summary>
      /// Marker for an unset reading; Invalidate writes it into every angle and distance.
      /// </summary>
      private const double UnknownValue = NLConstants.NL_MISSING_DOUBLE;

      /// <summary>
      /// The raw fields hold the readings as taken, and the fields without "Raw" hold the corrected
      /// values.
      /// </summary>
      public double m_dRawAngleRight;
      public double m_dRawZenithAngle;
      public double m_dRawSlopeDistance;
      public double m_dRawHorizontalDistance;
      public double m_dRawVerticalDistance;
      public double m_dAngleRight;
      public double m_dZenithAngle;
      public double m_dSlopeDistance;
      public double m_dHorizontalDistance;
      public double m_dVerticalDistance;
      public DateTime m_shotTimeInUTC;
      public uint m_shotTimeTickCount;
      public bool m_bValidData;
      /// <summary>
      /// An angle-only shot has no measured distance.
      /// </summary>
      public bool m_bAngleOnly;
      public bool m_bIsInDRMode;

      /// <summary>Clears the shot: no reading, not valid.</summary>
      public void Invalidate()
      {
         // Every field is reset, flags included, so a reused object keeps nothing of the previous
         // shot. The times become DateTime.MinValue and 0.
         m_dRawAngleRight = m_dRawZenithAngle = m_dRawSlopeDistance = UnknownValue;
         m_dRawHorizontalDistance = m_dRawVerticalDistance = UnknownValue;
         m_dAngleRight = m_dZenithAngle = m_dSlopeDistance = UnknownValue;
         m_dHorizontalDistance = m_dVerticalDistance = UnknownValue;
         m_shotTimeInUTC = DateTime.MinValue;
         m_shotTimeTickCount = 0;
         m_bValidData = m_bAngleOnly = m_bIsInDRMode = false;
      }
   }

   /// <summary>One shot of a repetition (averaging) set with its errors against the set's average.</summary>
   public class TsRepShotData
   {
      public TSShotData m_shotData;
      /// <summary>
      /// Position of this shot within m_iTotalSet.
      /// </summary>
      public int m_iSet;
      public int m_iTotalSet;
      /// <summary>
      /// Each error pairs with the averaged value of the same quantity below.
      /// </summary>
      public double m_dErrorHA;
      public double m_dErrorVA;
      public double m_dErrorSD;
      public double m_dAveragedHA;
      public double m_dAveragedVA;
      public double m_dAveragedSD;
   }

   /// <summary>The raw data of a total-station position: the shot it comes from.</summary>
   public class TsDeviceData
   {
      public TsDeviceData(TSShotData shotData)
      {
         // The shot is stored by reference, so later changes to it show through here. Null is
         // accepted.
         ShotData = shotData;
      }

      public TSShotData ShotData { get; set; }
   }

   public interface IPosition
   {
   }

   /// <summary>A position computed from a total-station shot.</summary>
   public class PositionData : IPosition
   {
      public PositionData(TsDeviceData rawData, NLLocation location)
      {
         RawData = rawData;
         Location = location;
      }

      /// <summary>
      /// Set only in the constructor.
      /// </summary>
      public TsDeviceData RawData { get; }

      public NLLocation Location { get; }
   }

   public class PositionUpdateEventArg : EventArgs
   {
      /// <summary>
      /// Location is passed separately from the positions and may differ from either of them.
      /// </summary>
      public PositionUpdateEventArg(IPosition position, IPosition lastPosition, NLLocation location)
      {
         Position = position;
         LastPosition = lastPosition;
         Location = location;
      }

      public IPosition Position { get; }

      public IPosition LastPosition { get; }

      public NLLocation Location { get; }
   }

   /// <summary>A source of positions (the instruments interface).</summary>
   public interface IPositionInterface
   {
   }

   /// <summary>Called when the instrument battery runs low; the handler sets the flag once the user has acknowledged.</summary>
   public delegate void DeviceEventHandler(ref bool acknowledged);
}
