using System;

namespace Brimeto.SCS900.Driver.Instrument
{
   /// <summary>The connection the user picks for a total station; kept as an int in ConnectInstrumentArgs.</summary>
   public enum TSConnectionTypes
   {
      Cable,
      Radio,
      Bluetooth
   }

   /// <summary>A data-updated window message for the active connection.</summary>
   public class EventNotifierArgs : EventArgs
   {
      public IntPtr WParam { get; private set; }
      public IntPtr LParam { get; private set; }

      public EventNotifierArgs(IntPtr wParam, IntPtr lParam)
      {
         WParam = wParam;
         LParam = lParam;
      }
   }

   /// <summary>The ChangeTargetArgs values saved before a workflow changes the target, to put them back after.</summary>
   public class TargetArgsInfo
   {
      public string CustomTargetName;
      public int ChangeTargetType;
      public double ChangeTargetConstant;
      public string ChangeTargetXML;
      public int ChangeTargetPrismID;
      public int ChangeTargetPrismMode;
      public bool ChangeTargetUseTiltable;
   }
}
