using System;
using System.Windows.Forms;
using Brimeto.SCS900.Driver.Instrument;

namespace Brimeto.SCS900
{
   /// <summary>The window the instrument posts its data-changed messages to; hands each on as EventNotifierArgs(wParam, lParam).</summary>
   internal class MessageWindow : Control
   {
      public event EventHandler<EventNotifierArgs> DataUpdated;

      protected override void WndProc(ref Message m)
      {
         if (m.Msg == InstrumentAPIWrapper.WM_DATACHANGED)
            DataUpdated?.Invoke(this, new EventNotifierArgs(m.WParam, m.LParam));
         else
            base.WndProc(ref m);
      }
   }
}
