using System.Windows.Forms;

namespace Brimeto.SCS900.Framework.Utilities
{
   public enum TimerType
   {
      System, MultimediaTimer, REPEAT, TimerTypeHeartBeat
   }

   /// <summary>Makes the program's timers; all of them tick on the window thread.</summary>
   public static class TimerManager
   {
      public static Timer CreateTimer(TimerType type)
      {
         return new Timer();
      }
   }
}
