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
      public void PlayAsyncSound(SoundType sound)
      {
         switch (sound)
         {
            case SoundType.ERROR_EDM: case SoundType.Error: case SoundType.FinePhaseAbort: case SoundType.NM_TARGET_LOST_SND:
               SystemSounds.Hand.Play();
               break;
            default:
               SystemSounds.Asterisk.Play();
               break;
         }
      }
   }
}
