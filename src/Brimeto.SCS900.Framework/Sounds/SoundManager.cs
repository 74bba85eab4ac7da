using System;
using System.IO;
using System.Media;

namespace Brimeto.SCS900.Framework.Sounds
{
   public enum SoundType
   {
      EDM, ERROR_EDM, Error, FinePhaseAbort, NM_TARGET_LOCKED_SND, NM_TARGET_LOST_SND, sound19
   }

   public interface ISoundManager
   {
      void PlayAsyncSound(SoundType sound);
   }

   /// <summary>Plays the system sounds: the error kind for failures, the plain one for the rest.</summary>
   public class SoundManager : ISoundManager
   {
      /// <summary>Mono plays through ALSA; with no playback device its player never ends and spins on a pool thread.</summary>
      private static readonly bool s_canPlay = Environment.OSVersion.Platform != PlatformID.Unix
         || (Directory.Exists("/dev/snd") && Directory.GetFiles("/dev/snd", "pcmC*p").Length > 0);

      public void PlayAsyncSound(SoundType sound)
      {
         if (!s_canPlay)
            return;
         SystemSound systemSound;
         switch (sound)
         {
            case SoundType.ERROR_EDM: case SoundType.Error: case SoundType.FinePhaseAbort: case SoundType.NM_TARGET_LOST_SND:
               systemSound = SystemSounds.Hand;
               break;
            default:
               systemSound = SystemSounds.Asterisk;
               break;
         }
         // Under Mono a system sound holds a pool thread while it plays; the driver's commands run on those threads.
         new System.Threading.Thread(systemSound.Play) { IsBackground = true }.Start();
      }
   }
}
