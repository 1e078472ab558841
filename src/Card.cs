using System.Drawing;

namespace D
{
    /// <summary>
    /// One card: suit (1 to 4), rank (1 ace to 13 king), face up or down. It reaches its board
    /// through the pile that holds it.
    /// </summary>
    public class Card
    {
        public enum ColorKey { Y, Z, j, k }

        private static readonly Font rankFont = new Font(FontFamily.GenericSansSerif, 7);
        public int Rank;
        public int Suit;
        public bool FaceUp;
        public CardPileBase Pile;
        private bool selected;
        private Point location;

        public Card(int suit, int rank)
        {
            Suit = suit;
            Rank = rank;
        }

        /// <summary>
        /// The top-left corner; setting it repaints where the card was and where it goes.
        /// </summary>
        public Point Location
        {
            get
            {
                return location;
            }
            set
            {
                Repaint();
                location = value;
                Repaint();
            }
        }

        public Rectangle Bounds
        {
            get { return new Rectangle(Location, new Size(Pile.Board.CardWidth, Pile.Board.CardHeight)); }
        }

        /// <summary>
        /// The palette: Y panel background, Z text, j borders, k check box fill.
        /// </summary>
        public static Color GetColor(ColorKey key)
        {
            switch (key)
            {
                case ColorKey.Y:
                    return Color.FromArgb(240, 236, 210);
                case ColorKey.Z:
                    return Color.Black;
                case ColorKey.j:
                    return Color.DarkGreen;
                default:
                    return Color.White;
            }
        }

        /// <summary>
        /// Turns the card over.
        /// </summary>
        public void Flip()
        {
            FaceUp = !FaceUp;
            Repaint();
        }

        /// <summary>
        /// Toggles the selection highlight.
        /// </summary>
        public void ToggleSelection()
        {
            selected = !selected;
            Repaint();
        }

        /// <summary>
        /// Clears the selection highlight.
        /// </summary>
        public void Deselect()
        {
            selected = false;
            Repaint();
        }

        /// <summary>
        /// Picks the card when the board has no selected card; a selected card is left alone.
        /// </summary>
        public void Pick(CardPileBase pile)
        {
            if (pile.Board.SelectedCard == null)
            {
                pile.Board.SelectedCard = this;
                ToggleSelection();
            }
        }

        /// <summary>
        /// Takes the other card's suit and rank in place.
        /// </summary>
        public void CopyFrom(Card other)
        {
            Suit = other.Suit;
            Rank = other.Rank;
        }

        /// <summary>
        /// Suits 1 and 2 are black, 3 and 4 red; each suit has its own plain shape.
        /// </summary>
        public static void DrawSuit(Graphics graphics, int suit, Rectangle area)
        {
            int left = area.Left, top = area.Top, right = area.Right, bottom = area.Bottom;
            int middleX = left + area.Width / 2, middleY = top + area.Height / 2;
            using (Brush brush = new SolidBrush(SuitColor(suit)))
            {
                switch (suit)
                {
                    case 1:
                        graphics.FillPolygon(brush, new Point[] {
                            new Point(middleX, top), new Point(right, bottom), new Point(left, bottom) });
                        break;
                    case 2:
                        graphics.FillEllipse(brush, area);
                        break;
                    case 3:
                        graphics.FillPolygon(brush, new Point[] { new Point(middleX, top),
                            new Point(right, middleY), new Point(middleX, bottom), new Point(left, middleY) });
                        break;
                    default:
                        graphics.FillPolygon(brush, new Point[] {
                            new Point(left, top), new Point(right, top), new Point(middleX, bottom) });
                        break;
                }
            }
        }

        /// <summary>
        /// Face down: a plain back. Face up: rank and suit in the left strip.
        /// </summary>
        public void Draw(Graphics graphics)
        {
            Rectangle bounds = Bounds;
            bounds.Width -= 1;
            bounds.Height -= 1;
            if (!FaceUp)
            {
                graphics.FillRectangle(Brushes.SteelBlue, bounds);
                graphics.DrawRectangle(Pens.White, bounds);
                return;
            }

            graphics.FillRectangle(selected ? Brushes.LightSkyBlue : Brushes.White, bounds);
            graphics.DrawRectangle(Pens.Black, bounds);
            string rank = Rank == 1 ? "A" : Rank > 10 ? "JQK"[Rank - 11].ToString() : Rank.ToString();
            using (Brush brush = new SolidBrush(SuitColor(Suit)))
            {
                graphics.DrawString(rank, rankFont, brush, Location.X, Location.Y + 2);
            }
            DrawSuit(graphics, Suit, new Rectangle(Location.X + 2, Location.Y + 16, 10, 11));
        }

        private static Color SuitColor(int suit)
        {
            return suit < 3 ? Color.Black : Color.Red;
        }

        private void Repaint()
        {
            Pile.Board.Invalidate(Bounds);
        }
    }
}
