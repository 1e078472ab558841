using System;
using System.Collections;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;
using H;

namespace D
{
    /// <summary>
    /// The board: its piles, the stock, the selected card, painting and mouse-down. The game
    /// supplies the layout and the rules.
    /// </summary>
    public abstract class SolitaireBase : Control
    {
        protected CardPileBase[] piles;
        protected CardPileBase stock = new CardPileBase();
        /// <summary>
        /// Indices of the empty piles.
        /// </summary>
        protected ArrayList emptyPiles = new ArrayList();
        /// <summary>
        /// The undo history, four ints a move.
        /// </summary>
        protected ArrayList undoHistory = new ArrayList();
        protected internal Card SelectedCard;
        protected GameEngine.GameStateFlags state;
        /// <summary>
        /// Set when the game is won.
        /// </summary>
        protected bool gameWon;
        protected GameData gameData;
        protected GameData l = new GameData();
        protected internal int CardWidth;
        protected internal int CardHeight;
        /// <summary>
        /// The status line.
        /// </summary>
        protected Control statusLine = new Label();

        protected SolitaireBase(GameData[] data, int index, Module module)
        {
            gameData = data[index];
            DoubleBuffered = true;
            BackColor = Color.Green;
            statusLine.Size = new Size(496, 20);
            statusLine.ForeColor = Color.White;
            Controls.Add(statusLine);
            SetIdleState();

            piles = new CardPileBase[PileCount];
            InitializeLayout();
            stock.Board = this;
            foreach (CardPileBase pile in piles)
            {
                pile.Board = this;
            }

            int count = (int)((ArrayList)InitialPiles[0])[0];
            for (int card = 0; card < count; ++card)
            {
                stock.Add(new Card(card / 13 % 4 + 1, card % 13 + 1));
                stock[card].Pile = stock;
                stock[card].Location = stock.GetCardPoint(card);
            }
            Shuffle();
            OnBoardReset();
        }

        /// <summary>
        /// The index of the stock's top card.
        /// </summary>
        protected int TopStockIndex
        {
            get { return stock.Count - 1; }
        }

        /// <summary>
        /// The status message.
        /// </summary>
        protected string StatusText
        {
            get { return statusLine.Text; }
            set { statusLine.Text = value; }
        }

        protected abstract int PileCount { get; }

        protected abstract bool CanUndo { get; }

        /// <summary>
        /// Item 0 is a list whose item 0 is the number of cards in the stock.
        /// </summary>
        protected virtual ArrayList InitialPiles
        {
            get { return new ArrayList { new ArrayList { 52 } }; }
        }

        /// <summary>
        /// Enables or disables the toolbar's button 1 (Deal) or 3 (Undo).
        /// </summary>
        public static void EnableButton(int button, bool enabled)
        {
            MainForm.Toolbar.Buttons[button].Enabled = enabled;
        }

        /// <summary>
        /// The toolbar's Deal (1) and Undo (3) buttons.
        /// </summary>
        public void OnToolBarButton(int button)
        {
            if (button == 1 && state == GameEngine.GameStateFlags.Q)
            {
                DealCards();
            }
            else if (button == 3 && CanUndo)
            {
                UndoMove();
            }
        }

        /// <summary>
        /// The text behind a number; the game's strings stay hidden, so it is the number itself.
        /// </summary>
        public string GetString(short number)
        {
            return number.ToString();
        }

        public int IndexOfPile(CardPileBase pile)
        {
            return Array.IndexOf(piles, pile);
        }

        protected virtual void InitializeLayout()
        {
            CardWidth = 71;
            CardHeight = 96;
        }

        protected abstract object CombineBuffers(object first, object second);

        protected abstract void OnBoardReset();

        protected abstract void SetIdleState();

        protected abstract void SetReadyState();

        protected abstract void ShowOptionPanel();

        /// <summary>
        /// Returns false when the drop was made, true when it was refused.
        /// </summary>
        protected abstract bool TryDropCard(Card target);

        protected abstract void HandleMouseDown(int x, int y);

        protected abstract void DealCards();

        protected abstract void UndoMove();

        protected override void OnParentChanged(EventArgs e)
        {
            base.OnParentChanged(e);
            if (Parent != null)
            {
                SetReadyState();
                ShowOptionPanel();
            }
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);
            if (state != GameEngine.GameStateFlags.Q || gameWon)
            {
                return;
            }
            if (SelectedCard != null)
            {
                foreach (CardPileBase pile in piles)
                {
                    int hit = pile.FindTopmostHit(e.X, e.Y);
                    if (hit != 0)
                    {
                        if (TryDropCard(pile[hit - 1]))
                        {
                            SelectedCard.Deselect();
                            SelectedCard = null;
                        }
                        return;
                    }
                }
            }
            HandleMouseDown(e.X, e.Y);
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            foreach (CardPileBase pile in piles)
            {
                PaintPile(e, pile);
            }
            PaintPile(e, stock);
        }

        private void PaintPile(PaintEventArgs e, CardPileBase pile)
        {
            if (!pile.Painted)
            {
                return;
            }
            if (pile.Count == 0)
            {
                e.Graphics.DrawRectangle(Pens.LightGreen, new Rectangle(pile.GetCardPoint(0), new Size(CardWidth - 1, CardHeight - 1)));
            }
            foreach (Card card in pile)
            {
                if (card.Bounds.IntersectsWith(e.ClipRectangle))
                {
                    card.Draw(e.Graphics);
                }
            }
        }

        /// <summary>
        /// Shuffles the stock with a seed made from a new Guid's bytes and the clock's.
        /// </summary>
        private void Shuffle()
        {
            byte[] bytes = (byte[])CombineBuffers(Guid.NewGuid().ToByteArray(),
                BitConverter.GetBytes(DateTime.Now.Ticks));
            int seed = 0;
            foreach (byte value in bytes)
            {
                seed = seed * 31 + value;
            }
            Random random = new Random(seed);
            for (int index = stock.Count - 1; index > 0; --index)
            {
                int other = random.Next(index + 1);
                object card = stock[index];
                ((ArrayList)stock)[index] = stock[other];
                ((ArrayList)stock)[other] = card;
            }
        }
    }
}
