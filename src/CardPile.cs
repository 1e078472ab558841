using System;
using System.Drawing;
using D;

namespace Solitaire
{
    /// <summary>
    /// Horizontal pile. Once a card would pass the column's right edge, the pile switches to a
    /// compressed layout in which some cards sit only 2 px apart.
    /// </summary>
    public class CardPile : CardPileBase
    {
        private bool rightSide;
        /// <summary>
        /// Static and shared by all piles. The form sets these after layout, before any overflow
        /// test.
        /// </summary>
        public static int CardWidth;
        public static int CardHeight;
        private bool compressed;
        private bool overflowed;
        /// <summary>
        /// Index from which the pile should be repainted; 0 means nothing is pending.
        /// </summary>
        private int resumeIndex;

        /// <summary>
        /// Recomputes card positions in a compressed pile. firstChanged receives the index of the
        /// first face-up card when it comes in as -1, and can only be lowered by a card that actually
        /// moved.
        /// </summary>
        public void ReflowCards(ref int firstChanged)
        {
            bool changed = false;
            if (this.compressed)
            {
                int rank = 0;
                int suit = 0;
                int step = 0;
                bool sameSuitRun = false;
                this.resumeIndex = 0;
                for (int i = 0; i < this.Count; ++i)
                {
                    if (this[i].FaceUp)
                    {
                        if (firstChanged == -1)
                        {
                            firstChanged = i;
                        }
                        // A card opens a new run when no run is open or when its rank is not one
                        // below the previous card's rank. The opening card keeps the full offset.
                        if (rank == 0 || rank - 1 != this[i].Rank)
                        {
                            rank = this[i].Rank;
                            suit = this[i].Suit;
                            this.AlignToPrevious(i, (int)HorizontalOffset, ref firstChanged, ref changed);
                            sameSuitRun = false;
                            step = 0;
                            continue;
                        }
                        else
                        {
                            --rank;
                            if (step == 0)
                            {
                                this.AlignToPrevious(i, (int)HorizontalOffset, ref firstChanged, ref changed);
                                // A card not followed by the next lower rank keeps full spacing and
                                // opens no run.
                                if (i + 1 == this.Count || this[i + 1].Rank != rank - 1)
                                {
                                    continue;
                                }
                                // Three cards in a row with the same suit switch the rest of that run
                                // to 2 px spacing.
                                if (suit == this[i].Suit && suit == this[i + 1].Suit)
                                {
                                    sameSuitRun = true;
                                }
                                else
                                {
                                    this.CheckRunEnd(i, ref rank);
                                }
                            }
                            else if (sameSuitRun)
                            {
                                if (suit == this[i].Suit)
                                {
                                    this.AlignToPrevious(i, 2, ref firstChanged, ref changed);
                                }
                                else
                                {
                                    // A different suit ends the run. Stepping i back makes this card
                                    // be processed again as the start of a new run.
                                    rank = 0;
                                    --i;
                                }
                            }
                            else
                            {
                                suit = this[i].Suit;
                                if (suit == this[i + 1].Suit)
                                {
                                    step = 0;
                                    this.AlignToPrevious(i, (int)HorizontalOffset, ref firstChanged, ref changed);
                                    continue;
                                }
                                else
                                {
                                    this.AlignToPrevious(i, 2, ref firstChanged, ref changed);
                                    this.CheckRunEnd(i, ref rank);
                                }
                            }
                            ++step;
                        }
                    }
                }

                // Second pass: if the last card still crosses the edge, more full gaps are
                // narrowed.
                changed = false;
                Point previous = this[this.Count - 1].Location;
                if (this.IsOverflowing(previous))
                {
                    this.overflowed = true;
                    // Number of full gaps to narrow: the overshoot divided by the HorizontalOffset - 2
                    // saved per gap, plus one. For example, an overshoot of 30 px with 13 px saved per
                    // gap gives 30 / 13 + 1 = 3.
                    step = ((previous.X + CardPile.CardWidth - ((this.rightSide ? 496 : 248) - 2)) / ((int)HorizontalOffset - 2)) + 1;
                    previous = this.GetCardPoint(0);
                    for (int i = 1; i < this.Count; ++i)
                    {
                        Point current = this[i].Location;
                        // Gaps already at 2 px stay as they are. Only the first `step` wider gaps
                        // are narrowed.
                        if (current.X - previous.X != 2)
                        {
                            if (step == 0)
                            {
                                this.AlignToPrevious(i, (int)HorizontalOffset, ref firstChanged, ref changed);
                            }
                            else
                            {
                                --step;
                                this.AlignToPrevious(i, 2, ref firstChanged, ref changed);
                            }
                        }
                        else
                        {
                            this.AlignToPrevious(i, 2, ref firstChanged, ref changed);
                        }
                        previous = current;
                    }
                }
            }
        }

        /// <summary>
        /// Sums the offsets of the earlier cards: HorizontalOffset after a face-up card, 2 px
        /// otherwise. As a side effect, the first position found past the edge turns on compressed
        /// mode.
        /// </summary>
        public override Point GetCardPoint(int index)
        {
            Point point = base.GetCardPoint(0);
            if (this.Count > 0)
            {
                for (int i = 1; i <= index; ++i)
                {
                    if (this[i - 1].FaceUp)
                    {
                        point.Offset((int)HorizontalOffset, 0);
                    }
                    else
                    {
                        point.Offset(2, 0);
                    }
                }
            }

            if (!this.compressed && this.IsOverflowing(point))
            {
                this.compressed = true;
            }

            return point;
        }

        /// <summary>
        /// Gives the index from which the caller repaints. It defaults to the last card. A pending
        /// overflow forces a reflow, a stored resumeIndex takes precedence, and a face-up first card
        /// means the whole pile.
        /// </summary>
        public void FindResumeIndex(out int index)
        {
            index = this.Count - 1;

            if (this.overflowed)
            {
                this.overflowed = false;
                index = -1;
                this.ReflowCards(ref index);
            }
            if (this.resumeIndex != 0)
            {
                index = this.resumeIndex;
                this.resumeIndex = 0;
            }

            if (this.Count > 0 && this[0].FaceUp)
            {
                index = 0;
            }
        }

        /// <summary>
        /// Only in a compressed pile, and only when card is below the top. Walks down from the
        /// second-to-last card along face-up cards of card's suit whose rank rises by one, looking
        /// for rank. A hit replaces card. this[0] is never examined.
        /// </summary>
        public bool TryAttachCard(int rank, ref Card card)
        {
            int suit = card.Suit;
            int index = this.Count - 1, expectedRank = this[index].Rank;

            if (this.compressed)
            {
                if (this.IndexOf(card) < index--)
                {
                    while (index > 0)
                    {
                        Card candidate = this[index--];

                        if (!candidate.FaceUp || candidate.Suit != suit)
                        {
                            break;
                        }

                        if (candidate.Rank != ++expectedRank)
                        {
                            break;
                        }

                        if (candidate.Rank == rank)
                        {
                            card = candidate;
                            card.Pick(this);
                            return true;
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// The base returns a 1-based hit index, 0 for a miss. The hit is refused unless the hit
        /// card is face up and every card above it has the same suit with a rank one lower each
        /// step.
        /// </summary>
        public override int PickRun(int x, int y)
        {
            int hit = base.PickRun(x, y);
            if (hit != 0)
            {
                Card card = this[hit - 1];
                if (!card.FaceUp)
                {
                    return 0;
                }
                if (hit != this.Count)
                {
                    int rank = card.Rank - 1, suit = card.Suit;
                    for (int i = hit; i < this.Count; ++i, --rank)
                    {
                        if (this[i].Rank != rank || this[i].Suit != suit)
                        {
                            return 0;
                        }
                    }
                }
                card.Pick(this);
            }
            return hit;
        }

        /// <summary>
        /// Returns index + 1 so that 0 can mean a miss.
        /// </summary>
        public override int HitTestIndex(int x, int y, int index)
        {
            if (this[index].Bounds.Contains(x, y))
            {
                return ++index;
            }
            return 0;
        }

        public CardPile(bool rightSide)
        {
            this.rightSide = rightSide;
        }

        public override void RemoveAt(int index)
        {
            Card card = this[index];
            base.RemoveAt(index);
            OnCardRemoved(card);
        }

        public override void Remove(object obj)
        {
            base.Remove(obj);
            OnCardRemoved((Card)obj);
        }

        public static Rectangle GetBounds(CardPileBase pile)
        {
            return new Rectangle(pile.GetCardPoint(0), new Size(CardPile.CardWidth, CardPile.CardHeight));
        }

        /// <summary>
        /// Returns whether the card moved. The first card, and any card after a face-down card, is left
        /// untouched.
        /// </summary>
        private bool AlignToPrevious(int index, int offset)
        {
            if (index == 0 || !this[index - 1].FaceUp)
            {
                return false;
            }
            System.Drawing.Point point = this[index - 1].Location;
            point.Offset(offset, 0);
            bool moved = !this[index].Location.Equals(point);
            if (moved)
            {
                this[index].Location = point;
            }
            return moved;
        }

        private void AlignToPrevious(int index, int offset, ref int firstChanged, ref bool changed)
        {
            // Only the first move is recorded. Cards are visited in ascending order, so that is
            // the lowest moved index.
            if (this.AlignToPrevious(index, offset) && !changed)
            {
                if (index < firstChanged)
                {
                    firstChanged = index;
                }
                changed = true;
            }
        }

        /// <summary>
        /// After a removal the pile may fit again. In that case it leaves compressed mode, places
        /// every face-up card at its natural position, and sets resumeIndex to the first face-up card.
        /// </summary>
        private void OnCardRemoved(Card removed)
        {
            if (!this.compressed)
            {
                return;
            }

            bool overflow = this.IsOverflowing(this.GetCardPoint(this.Count - 1));
            if (!overflow)
            {
                this.compressed = this.overflowed = false;
                int position = 0;
                this.resumeIndex = 0;
                foreach (Card card in this)
                {
                    if (card.FaceUp)
                    {
                        card.Location = this.GetCardPoint(position);
                        if (this.resumeIndex == 0)
                        {
                            this.resumeIndex = this.IndexOf(card);
                        }
                    }
                    ++position;
                }
                return;
            }

            int last = this.Count - 1;
            // Only acts when the removed card's rank is one below the new top card's and its suit
            // differs. Then the top card is spread back to full spacing.
            if (removed.Rank + 1 != this[last].Rank || removed.Suit == this[last].Suit)
            {
                return;
            }

            if (last > 0 && this[last - 1].Suit != this[last].Suit && this[last].Rank + 1 == this[last - 1].Rank)
            {
                this.AlignToPrevious(last, (int)HorizontalOffset);
                this.resumeIndex = last - 1;
            }
        }

        private bool IsOverflowing(Point point)
        {
            // The usable right edge is 494 px for right-column piles and 246 px for left-column
            // piles.
            return point.X + CardPile.CardWidth > ((this.rightSide ? 496 : 248) - 2);
        }

        /// <summary>
        /// Closes the run unless the card two places ahead continues the descent. rank 0 makes the
        /// next card open a new run.
        /// </summary>
        private void CheckRunEnd(int index, ref int rank)
        {
            if ((index + 2 == this.Count) || this[index + 2].Rank != rank - 2)
            {
                rank = 0;
            }
        }
    }
}
