using System.Media;

namespace H
{
    public class EffectPlayer
    {
        /// <summary>
        /// Plays the game's sound.
        /// </summary>
        public static void Play()
        {
            SystemSounds.Asterisk.Play();
        }
    }
}
