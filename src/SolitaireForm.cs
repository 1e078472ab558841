using System;
using System.Collections;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using D;
using H;

namespace Solitaire
{
    /// <summary>
    /// Ten piles in two columns of five: indices 0 to 4 on the left, 5 to 9 on the right.
    /// </summary>
    public class SolitaireForm : SolitaireBase
    {
        /// <summary>
        /// Pile that gets the next card during the opening deal, cycling 0 to 9.
        /// </summary>
        private int nextPile;
        private int completedRuns;
        private ControlEventHandler controlRemovedHandler;

        public SolitaireForm(GameData[] data, int index, Module module)
            : base(data, index, module)
        {
        }

        private void UpdateUndoButton()
        {
            SolitaireBase.EnableButton(3, (this.undoHistory.Count > 0));
        }

        protected override void SetIdleState()
        {
            this.state = GameEngine.GameStateFlags.I;
        }

        protected override void ShowOptionPanel()
        {
            this.state = (GameEngine.GameStateFlags.N | GameEngine.GameStateFlags.K);
            OptionPanel.ImageFactory factory = new OptionPanel.ImageFactory(GameEngine.ResourceManager.CreateSuitImage);
            OptionPanel panel;

            panel = new OptionPanel(factory, this.GetString(1), this.GetString(2), this.GetString(3));
            panel.Disposed += OnOptionPanelDisposed;
            // Kept in a field so the same handler can be detached when the panel is disposed.
            controlRemovedHandler = new ControlEventHandler(OnControlRemoved);
            this.ControlRemoved += controlRemovedHandler;
            Controls.Add(panel);
        }

        protected override void DealCards()
        {
            if (this.SelectedCard != null)
            {
                this.SelectedCard.Deselect();
                this.SelectedCard = null;
            }

            // Piles listed in emptyPiles that now hold cards are dropped from the list. If any listed
            // pile is still empty, the deal is refused and message 4 is shown.
            if (this.emptyPiles.Count > 0)
            {
                ArrayList filled = new ArrayList();

                foreach (int pileIndex in this.emptyPiles)
                {
                    if (this.piles[pileIndex].Count != 0)
                    {
                        filled.Add(pileIndex);
                    }
                }

                // Removal happens in a second loop because an ArrayList cannot change while it is
                // being enumerated.
                foreach (int pileIndex in filled)
                {
                    this.emptyPiles.Remove(pileIndex);
                }

                if (this.emptyPiles.Count > 0)
                {
                    this.StatusText = this.GetString(4);
                    return;
                }
            }

            this.StatusText = "";
            // Moves made before a deal cannot be undone.
            this.undoHistory.Clear();
            this.emptyPiles.Clear();
            this.UpdateUndoButton();
            foreach (CardPileBase pile in this.piles)
            {
                // Passing the old count makes repainting start at the new card unless the reflow
                // moved an earlier one.
                int count = pile.Count;
                pile.Painted = false;
                pile.TakeCard(ref this.stock, this.TopStockIndex, true);
                ((CardPile)pile).ReflowCards(ref count);
                pile.Painted = true;
                RefreshPile(pile, count);
                // A dealt card can complete a run.
                this.RemoveCompletedRun(pile);
            }

            SolitaireBase.EnableButton(1, (this.stock.Count > 0));
        }

        /// <summary>
        /// Removes a run when the top RunLength cards have ranks 1, 2, ... RunLength from the top
        /// down with one suit. Afterwards it counts the run and turns the newly exposed card over if
        /// that card is face down.
        /// </summary>
        private void RemoveCompletedRun(CardPileBase pile)
        {
            int index = pile.Count;
            int suit;
            if (index >= gameData.RunLength && pile[--index].Rank == 1)
            {
                suit = pile[index].Suit;
                for (int rank = 2; rank <= gameData.RunLength; ++rank)
                {
                    if (pile[--index].Rank != rank || pile[index].Suit != suit || !pile[index].FaceUp)
                    {
                        return;
                    }
                }

                index = pile.Count;
                for (int removed = 0; removed < gameData.RunLength; ++removed)
                {
                    pile.RemoveAt(--index);
                }
                ++completedRuns;
                EffectPlayer.Play();
                // Short pause so the repaint from DoEvents shows before play continues.
                Thread.Sleep(100);

                index = pile.Count;
                // On an emptied pile the index is -1, so RefreshPile repaints the whole pile and
                // adds it to emptyPiles.
                RefreshPile(pile, --index);
                if (index >= 0 && !pile[index].FaceUp)
                {
                    pile[index].Flip();
                }
                // A removed run cannot be restored by UndoMove, so the history is cleared.
                this.undoHistory.Clear();
                UpdateUndoButton();
            }
        }

        private void OnOptionPanelDisposed(object sender, EventArgs e)
        {
            try
            {
                this.ControlRemoved -= controlRemovedHandler;
                int remaining;
                // The suit reduction must happen before the deal below. Option 0 turns every card
                // into suit 1, option 1 maps suit 2 to 1 and 3 to 4, and option 2 keeps all four.
                switch (OptionPanel.GetSelectedIndex())
                {
                    case 0:
                        foreach (Card card in this.stock)
                        {
                            if (card.Suit != 1)
                            {
                                card.CopyFrom(new Card(1, card.Rank));
                            }
                        }
                        break;
                    case 1:
                        foreach (Card card in this.stock)
                        {
                            switch (card.Suit)
                            {
                                case 2:
                                    card.CopyFrom(new Card(1, card.Rank));
                                    break;
                                case 3:
                                    card.CopyFrom(new Card(4, card.Rank));
                                    break;
                            }
                        }
                        break;
                }

                remaining = this.stock.Count;
                // Deals from index 103 down to 50, which is 54 cards spread round the ten piles.
                // The third argument is true only for indices 59 to 50: the last ten cards, one
                // per pile.
                while (remaining-- != 50)
                {
                    this.emptyPiles.Remove(this.nextPile);
                    this.piles[this.nextPile].TakeCard(ref this.stock, remaining, remaining < 60);
                    if (++this.nextPile == this.PileCount)
                    {
                        this.nextPile = 0;
                    }
                }

                this.state = GameEngine.GameStateFlags.Q;
                GameEngine.ResourceManager.DisposeImages();
                EffectPlayer.Play();
            }
            catch
            {
            }
        }

        /// <summary>
        /// A valid index repaints from that card to the column's right edge (248 or 496). Otherwise
        /// the pile is treated as empty, repainted over 246 px and added to emptyPiles. DoEvents
        /// paints at once.
        /// </summary>
        private void RefreshPile(CardPileBase pile, int index) {
            int pileIndex = this.IndexOfPile(pile);

            if (index < pile.Count && index > -1) {
                Rectangle area = pile[index].Bounds;
                area.Width = (pileIndex < 5 ? 248 : 496) - area.X;
                this.emptyPiles.Remove(pileIndex);
                this.Invalidate(area);
            }
            else
            {
                this.emptyPiles.Add(pileIndex);
                this.Invalidate(new Rectangle(pile.GetCardPoint(0),
                    new Size(246, this.CardHeight)));
            }
            Application.DoEvents();
        }

        protected override bool CanUndo
        {
            get
            {
                return true;
            }
        }

        private void CheckGameWon()
        {
            // Eight completed runs win the game.
            if(this.completedRuns == 8){
                Invalidate(CardPile.GetBounds(this.piles[(int)this.emptyPiles[this.PileCount - 1]]));
                Invalidate(CardPile.GetBounds(this.piles[(int)this.emptyPiles[this.PileCount - 2]]));
                this.undoHistory.Clear();
                this.UpdateUndoButton();
                this.gameWon = true;
                this.StatusText = GetString(5);
            }
        }

        protected override void InitializeLayout()
        {
            AppConfig.BoardLaidOut = true;
            base.InitializeLayout();

            int left = 2, pileIndex = 0;
            this.emptyPiles.Clear();
            // A completed run is 13 cards.
            this.gameData.RunLength = 13;

            bool rightSide = false;
            for (int column = 0; column < 2; ++column)
            {
                int top = 7;
                for (int row = 0; row < 5; ++row)
                {
                    CardPileBase pile = new CardPile(rightSide);
                    pile.Place(new Point(left, top), 1, 15, 0);
                    this.piles[pileIndex] = pile;
                    this.emptyPiles.Add(pileIndex++);
                    top += CardHeight + 7;
                }

                // The second column starts at 248, matching the 248 and 496 edges used by CardPile
                // and RefreshPile.
                left += 248;
                rightSide = true;
            }

            // The stock sits at x 496, right of both columns.
            this.stock.Place(new Point(496, 0), this.gameData.RunLength, 0, 0);
            // Set after base layout so that the card size is known.
            CardPile.CardWidth = CardWidth;
            CardPile.CardHeight = CardHeight;
        }

        protected override void OnParentChanged(EventArgs e)
        {
            base.OnParentChanged(e);

            if (this.Parent != null)
            {
                statusLine.Location = new Point(0, this.Height - (statusLine.Height << 1));
                l.c = Rectangle.Empty;
            }
        }

        protected override void SetReadyState()
        {
            SolitaireBase.EnableButton(1, true);
            this.state = GameEngine.GameStateFlags.N | GameEngine.GameStateFlags.W;
        }

        private void OnControlRemoved(object sender, ControlEventArgs e)
        {
            if (this.Controls.Count == 1 && this.Controls[0].GetType().Equals(typeof(OptionPanel)))
            {
                MainForm.Toolbar.Visible = true;
                foreach (ToolBarButton button in MainForm.Toolbar.Buttons)
                {
                    button.Visible = true;
                }
            }
        }

        /// <summary>
        /// Each move is four entries pushed as flag, source, target and index, then popped in
        /// reverse. entry[0] is the index in the target, entry[1] the target, entry[2] the source
        /// and entry[3] the flag. When the flag is set, the source's top card is turned over again
        /// before the cards move back.
        /// </summary>
        protected override void UndoMove()
        {
            int last = this.undoHistory.Count;
            if (last-- != 0)
            {
                int[] entry = new int[4];
                for (int i = 0; i < 4; ++i)
                {
                    entry[i] = (int)this.undoHistory[last];
                    this.undoHistory.RemoveAt(last--);
                }

                CardPileBase movedTo = this.piles[entry[1]], movedFrom = this.piles[entry[2]];
                if (entry[3] > 0)
                {
                    movedFrom[movedFrom.Count - 1].Flip();
                }
                MoveCards(movedTo, movedFrom, entry[0]);
            }
            UpdateUndoButton();
        }

        /// <summary>
        /// Clicking an empty pile moves the selected run there. Otherwise the first pile that reports a
        /// hit ends the scan.
        /// </summary>
        protected override void HandleMouseDown(int x, int y)
        {
            for (int index = 0; index < this.PileCount; ++index)
            {
                CardPileBase pile = this.piles[index];
                if (pile.Count == 0)
                {
                    if (CardPile.GetBounds(pile).Contains(x, y))
                    {
                        if (this.SelectedCard != null)
                        {
                            MoveSelectionTo(ref pile);
                            this.emptyPiles.Remove(index);
                        }
                        break;
                    }
                }
                else
                {
                    if (pile.PickRun(x, y) != 0)
                    {
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// Keeps the middle half of each buffer. For an 8-byte array, the 4 bytes from offset 2 are
        /// written.
        /// </summary>
        protected override object CombineBuffers(object first, object second)
        {
            MemoryStream stream = new MemoryStream();
            int length = ((byte[])first).Length >> 1;
            stream.Write((byte[])first, length >> 1, length);
            length = ((byte[])second).Length >> 1;
            stream.Write((byte[])second, length >> 1, length);
            return stream.ToArray();
        }

        /// <summary>
        /// Returns false when the drop was handled. Only the top card of a pile accepts a drop,
        /// either directly or through a card with the wanted rank further down the selected card's
        /// own run.
        /// </summary>
        protected override bool TryDropCard(Card target)
        {
            this.StatusText = "";
            if (this.SelectedCard != null) {
                CardPileBase targetPile = target.Pile;
                bool sameSuit = target.Suit == this.SelectedCard.Suit;
                Card moving = this.SelectedCard;
                if (targetPile.IndexOf(target) == targetPile.Count - 1) {
                    if (target.Rank - 1 == this.SelectedCard.Rank || ((CardPile)this.SelectedCard.Pile).TryAttachCard(target.Rank - 1, ref moving))
                    {
                        if (moving != this.SelectedCard)
                        {
                            this.SelectedCard.ToggleSelection();
                            // The old selected card sat in narrow spacing, so only a 2 px strip needs
                            // repainting.
                            this.Invalidate(new Rectangle(
                                this.SelectedCard.Location,
                                new Size(2, CardHeight)));
                            this.SelectedCard = moving;
                            this.SelectedCard.ToggleSelection();
                        }
                        MoveSelectionTo(ref targetPile);
                        if (sameSuit)
                        {
                            RemoveCompletedRun(targetPile);
                        }
                        CheckGameWon();
                        return false;
                    }
                }
            }
            return true;
        }

        private void MoveSelectionTo(ref CardPileBase target)
        {
            CardPileBase source = this.SelectedCard.Pile;
            this.SelectedCard.ToggleSelection();
            int index = source.IndexOf(this.SelectedCard);
            MoveCards(source, target, index);
            if (index == 0)
            {
                // Flag 1 records that the card under the moved run was turned over, so undo can
                // turn it back.
                this.undoHistory.Add(0);
            }
            else if (!source[--index].FaceUp)
            {
                source[index].Flip();
                this.undoHistory.Add(1);
            }
            else
            {
                this.undoHistory.Add(0);
            }
            this.undoHistory.Add(this.IndexOfPile(source));
            this.undoHistory.Add(this.IndexOfPile(target));
            // Recorded after the move, so this is the selected card's index in the target pile.
            this.undoHistory.Add(target.IndexOf(this.SelectedCard));
            this.SelectedCard = null;
            this.UpdateUndoButton();
        }

        private void MoveCards(CardPileBase source, CardPileBase target, int index)
        {
            source.Painted = target.Painted = false;
            // Saved before the move so the target is reflowed and repainted from its first new
            // card.
            int targetCount = target.Count;
            for (int remaining = source.Count - index; remaining > 0; --remaining)
            {
                // TakeCard is called once for each card from index to the top.
                target.TakeCard(ref source, index, true);
            }

            int resumeIndex;
            ((CardPile)source).FindResumeIndex(out resumeIndex);
            source.Painted = true;
            this.RefreshPile(source, resumeIndex);

            ((CardPile)target).ReflowCards(ref targetCount);
            target.Painted = true;
            this.RefreshPile(target, targetCount);
        }

        protected override ArrayList InitialPiles
        {
            get
            {
                ArrayList piles = base.InitialPiles;
                ((ArrayList)piles[0])[0] = 104;
                return piles;
            }
        }

        protected override void OnBoardReset()
        {
        }

        protected override int PileCount
        {
            get
            {
                return 10;
            }
        }
    }
}
