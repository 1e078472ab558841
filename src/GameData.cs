using System.Drawing;

namespace D
{
    /// <summary>
    /// The cards in a completed run.
    /// </summary>
    public class GameData
    {
        public int RunLength;
        public Rectangle c;
    }
}
