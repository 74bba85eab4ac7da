/*
 * Thin subclasses of EventWaitHandle; NLManualResetEvent fixes manual reset, so a signalled event
 * stays set until it is reset.
 */
using System.Threading;

namespace Brimeto.Notelib
{
   public class NLEventWaitHandle : EventWaitHandle
   {
      public NLEventWaitHandle(bool initialState, EventResetMode mode)
         : base(initialState, mode)
      {
      }
   }

   public class NLManualResetEvent : NLEventWaitHandle
   {
      public NLManualResetEvent(bool initialState)
         : base(initialState, EventResetMode.ManualReset)
      {
      }
   }
}
