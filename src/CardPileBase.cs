using System.Collections;
using System.Drawing;

namespace D
{
    /// <summary>
    /// A pile of cards on a board. Place sets where it lies; later cards are offset from the first.
    /// </summary>
    public class CardPileBase : ArrayList
    {
        /// <summary>
        /// The horizontal gap after a card.
        /// </summary>
        public float HorizontalOffset;
        public SolitaireBase Board;
        private bool painted = true;
        private Point location;
        private int cardsPerStep = 1;
        private int verticalOffset;

        /// <summary>
        /// While false the board does not paint this pile. Turned back on, it repaints the pile's
        /// row: Mono repaints the bounding box of all that was invalidated, which can wipe a pile
        /// that was off at the time.
        /// </summary>
        public bool Painted
        {
            get { return painted; }
            set
            {
                painted = value;
                if (value)
                {
                    Board.Invalidate(new Rectangle(GetCardPoint(0), new Size(Board.Width, Board.CardHeight)));
                }
            }
        }

        public new Card this[int index]
        {
            get { return (Card)base[index]; }
        }

        /// <summary>
        /// Places the first card's corner; every cardsPerStep cards the next ones move by the
        /// offsets.
        /// </summary>
        public void Place(Point location, int cardsPerStep, int horizontalOffset, int verticalOffset)
        {
            this.location = location;
            this.cardsPerStep = cardsPerStep;
            this.HorizontalOffset = horizontalOffset;
            this.verticalOffset = verticalOffset;
        }

        public virtual Point GetCardPoint(int index)
        {
            int step = index / cardsPerStep;
            return new Point(location.X + step * (int)HorizontalOffset, location.Y + step * verticalOffset);
        }

        /// <summary>
        /// Returns index + 1 when that card holds the point, else 0.
        /// </summary>
        public virtual int HitTestIndex(int x, int y, int index)
        {
            return this[index].Bounds.Contains(x, y) ? index + 1 : 0;
        }

        /// <summary>
        /// The 1-based index of the topmost card under the point, 0 for a miss.
        /// </summary>
        public int FindTopmostHit(int x, int y)
        {
            for (int index = Count - 1; index >= 0; --index)
            {
                int hit = HitTestIndex(x, y, index);
                if (hit != 0)
                {
                    return hit;
                }
            }
            return 0;
        }

        public virtual int PickRun(int x, int y)
        {
            return FindTopmostHit(x, y);
        }

        /// <summary>
        /// Moves source[index] to the top of this pile, face up or down; setting Location repaints both
        /// places.
        /// </summary>
        public void TakeCard(ref CardPileBase source, int index, bool faceUp)
        {
            Card card = source[index];
            source.RemoveAt(index);
            Add(card);
            card.FaceUp = faceUp;
            card.Pile = this;
            card.Location = GetCardPoint(Count - 1);
        }
    }
}
