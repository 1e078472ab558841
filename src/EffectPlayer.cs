using System.Media;

namespace H
{
    public class EffectPlayer
    {
        /// <summary>
        /// Plays the game's sound.
        /// </summary>
        public static void F()
        {
            SystemSounds.Asterisk.Play();
        }
    }
}
