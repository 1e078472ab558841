using System.Drawing;

namespace D
{
    /// <summary>
    /// b: the cards in a completed run.
    /// </summary>
    public class GameData
    {
        public int b;
        public Rectangle c;
    }
}
