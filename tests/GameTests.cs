/*
 * Drives a real MainForm through its own entry points: the private toolbar handler, the board's
 * protected OnMouseDown and the option panel's child controls. Private board state is read by
 * reflection. Lay rewrites a pile so a test can start from an exact position. Each test gets a
 * fresh window, but MainForm.Toolbar and OptionPanel.SelectedOptions are static, so parallel runs
 * are off and Dispose resets the options.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using D;
using H;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Solitaire.Tests
{
    /// <summary>
    /// Each test plays a board made as the program makes it, through MainForm's toolbar, the
    /// option panel and the board's own mouse-down.
    /// </summary>
    public class GameTests : IDisposable
    {
        private const BindingFlags Members = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
        private readonly MainForm window = new MainForm();

        public void Dispose()
        {
            window.Dispose();
            // The options outlive the window, so each test starts from false, true, false.
            OptionPanel.SelectedOptions = new bool[] { false, true, false };
        }

        private SolitaireForm Board
        {
            get { return window.Controls.OfType<SolitaireForm>().Single(); }
        }

        private OptionPanel Panel
        {
            get { return Board.Controls.OfType<OptionPanel>().SingleOrDefault(); }
        }

        private CardPileBase Stock
        {
            get { return (CardPileBase)Get(Board, "stock"); }
        }

        private CardPileBase Pile(int index)
        {
            return ((CardPileBase[])Get(Board, "piles"))[index];
        }

        private static int[] Ranks(CardPileBase pile)
        {
            return pile.Cast<Card>().Select(card => card.Rank).ToArray();
        }

        private static string Run(int from, int to)
        {
            // Run(13, 2) takes ranks 2 to 13, reverses them and gives "13.1 12.1 ... 2.1": twelve
            // cards of suit 1.
            return string.Join(" ", Enumerable.Range(to, from - to + 1).Reverse().Select(rank => rank + ".1"));
        }

        private static object Get(object target, string name)
        {
            // Walks up the base chain one declaring type at a time, because a private member of a
            // base class is not found by asking the derived type.
            for (Type type = target.GetType(); ; type = type.BaseType)
            {
                FieldInfo field = type.GetField(name, Members | BindingFlags.DeclaredOnly);
                PropertyInfo property = type.GetProperty(name, Members | BindingFlags.DeclaredOnly);
                if (field != null || property != null)
                {
                    return field != null ? field.GetValue(target) : property.GetValue(target);
                }
            }
        }

        private static void Call(object target, string name, params object[] arguments)
        {
            target.GetType().GetMethod(name, Members).Invoke(target, arguments);
        }

        private void ClickOption(int row)
        {
            // Clicks row n of the panel's second control at x 113, with rows 35 px apart from y
            // 12; row 2 lands at y 82.
            Call(Panel.Controls[1], "OnMouseDown", new MouseEventArgs(MouseButtons.Left, 1, 113, 12 + 35 * row, 0));
        }

        private void ClosePanel()
        {
            // Clicking the panel's first control closes it, and only after this do the tests see
            // the opening deal.
            Call(Panel.Controls[0], "OnClick", EventArgs.Empty);
        }

        private void Click(int x, int y)
        {
            Call(Board, "OnMouseDown", new MouseEventArgs(MouseButtons.Left, 1, x, y, 0));
        }

        private void Click(Card card)
        {
            // A covered card shows only its left strip, so the point is 1 px in. FindTopmostHit
            // scans from the top card down and returns the highest card holding the point.
            Click(card.Location.X + 1, card.Location.Y + 40);
        }

        private void ClickEmpty(int index)
        {
            // An empty pile has no card to hit, so the click falls 5 px inside its bounds and the
            // base OnMouseDown hands it to HandleMouseDown.
            Rectangle bounds = CardPile.GetBounds(Pile(index));
            Click(bounds.X + 5, bounds.Y + 5);
        }

        private void Press(int button)
        {
            Call(window, "OnToolBarButtonClick", MainForm.Toolbar, new ToolBarButtonClickEventArgs(MainForm.Toolbar.Buttons[button]));
        }

        /// <summary>
        /// Replaces a pile's cards as a deal would lay them: "rank.suit", "_" before a face-down
        /// card.
        /// </summary>
        private void Lay(int index, string cards)
        {
            // Each card starts in a scratch pile on the board and moves with TakeCard, as a deal
            // would, so its Pile, FaceUp and Location are set the normal way.
            CardPileBase pile = Pile(index), source = new CardPileBase { Board = Board };
            pile.Clear();
            foreach (string token in cards.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries))
            {
                // "_3.1" gives rank 3, suit 1, face down; Card takes the suit first, so the parts
                // are swapped.
                string[] parts = token.TrimStart('_').Split('.');
                source.Add(new Card(int.Parse(parts[1]), int.Parse(parts[0])) { Pile = source });
                pile.TakeCard(ref source, 0, token[0] != '_');
            }
            int first = -1;
            ((CardPile)pile).ReflowCards(ref first);
            // The index is removed, then added back only if the pile is empty, so emptyPiles
            // matches the piles and never holds the index twice.
            ArrayList empty = (ArrayList)Get(Board, "emptyPiles");
            empty.Remove(index);
            if (pile.Count == 0)
            {
                empty.Add(index);
            }
        }

        [Fact]
        public void StartShowsToolbarAndBoardWithOptionPanel()
        {
            Assert.Contains(MainForm.Toolbar, window.Controls.Cast<Control>());
            Assert.Equal(new[] { "New game", "Deal", "", "Undo" },
                MainForm.Toolbar.Buttons.Cast<ToolBarButton>().Select(button => button.Text));
            // The board shows the option panel as soon as it is added.
            Assert.Equal(new Point(98, 176), Panel.Location);
            Assert.False(MainForm.Toolbar.Buttons[3].Enabled);
        }

        [Fact]
        public void NewGameGivesAFreshBoard()
        {
            SolitaireForm first = Board;
            ClosePanel();
            Press(0);
            Assert.True(first.IsDisposed);
            Assert.NotSame(first, Board);
            Assert.NotNull(Panel);
            Assert.Equal(104, Stock.Count);
        }

        [Fact]
        public void CheckedBoxStaysTheOnlyOne()
        {
            ClickOption(0);
            Assert.Equal(new[] { true, false, false }, OptionPanel.SelectedOptions);
            ClickOption(0);
            Assert.Equal(new[] { true, false, false }, OptionPanel.SelectedOptions);
        }

        [Theory]
        [InlineData(0, new[] { 1 })]
        [InlineData(1, new[] { 1, 4 })]
        [InlineData(2, new[] { 1, 2, 3, 4 })]
        public void OptionSetsTheSuitsDealt(int option, int[] suits)
        {
            ClickOption(option);
            ClosePanel();
            // The ten piles and the stock hold all 104 cards whatever the option; options 0, 1 and
            // 2 give one, two and four suits.
            Card[] cards = Enumerable.Range(0, 10).SelectMany(index => Pile(index).Cast<Card>())
                .Concat(Stock.Cast<Card>()).ToArray();
            Assert.Equal(104, cards.Length);
            Assert.Equal(suits, cards.Select(card => card.Suit).Distinct().OrderBy(suit => suit));
        }

        [Fact]
        public void NewBoardHoldsTwoShuffledDecksFaceDown()
        {
            Card[] cards = Stock.Cast<Card>().ToArray();
            Assert.Equal(52, cards.GroupBy(card => card.Suit * 100 + card.Rank).Count(group => group.Count() == 2));
            Assert.All(cards, card => Assert.False(card.FaceUp));
            Assert.NotEqual(Enumerable.Range(0, 104).Select(card => card % 13 + 1), cards.Select(card => card.Rank));
            Assert.Equal(GameEngine.GameStateFlags.N | GameEngine.GameStateFlags.K, Get(Board, "state"));
            // CombineBuffers keeps bytes 2 to 5 of each buffer: from 0..7 and 8..15 it returns 2,
            // 3, 4, 5, 10, 11, 12, 13, which Shuffle folds into its seed.
            object seed = typeof(SolitaireForm).GetMethod("CombineBuffers", Members).Invoke(Board,
                new object[] { new byte[] { 0, 1, 2, 3, 4, 5, 6, 7 }, new byte[] { 8, 9, 10, 11, 12, 13, 14, 15 } });
            Assert.Equal(new byte[] { 2, 3, 4, 5, 10, 11, 12, 13 }, seed);
        }

        [Fact]
        public void OpeningDealLaysFiftyFourCards()
        {
            ClosePanel();
            // The deal lays 6 four times and 5 six times, 54 cards, which leaves 104 - 54 = 50 in
            // the stock.
            Assert.Equal(new[] { 6, 6, 6, 6, 5, 5, 5, 5, 5, 5 }, Enumerable.Range(0, 10).Select(index => Pile(index).Count));
            Assert.Equal(new[] { false, false, false, false, true }, Pile(5).Cast<Card>().Select(card => card.FaceUp));
            Assert.Equal(new[] { 250, 252, 254, 256, 258 }, Pile(5).Cast<Card>().Select(card => card.Location.X));
            Assert.Equal(50, Stock.Count);
            Assert.Equal(new Point(496, 0), Stock[49].Location);
        }

        [Fact]
        public void ClickPicksOnlyAnUnbrokenFaceUpRun()
        {
            ClosePanel();
            Lay(0, "_3.1 9.1 8.1 7.1");
            Lay(1, "9.1 8.2 7.1");
            // Suit 2 breaks the 9-8-7, so nothing is picked, and the face-down 3 cannot be picked
            // either.
            Click(Pile(1)[0]);
            Assert.Null(Get(Board, "SelectedCard"));
            Click(Pile(0)[0]);
            Assert.Null(Get(Board, "SelectedCard"));
            Click(Pile(0)[1]);
            Assert.Same(Pile(0)[1], Get(Board, "SelectedCard"));
        }

        [Fact]
        public void DropMovesTheRunAndTurnsTheUncoveredCard()
        {
            ClosePanel();
            Lay(0, "_3.1 9.1 8.1");
            Lay(1, "10.2");
            Lay(2, "11.2");
            Click(Pile(0)[1]);
            // A 9 cannot go on the 11. The refused drop clears the selection, as
            // SolitaireBase.OnMouseDown does when TryDropCard returns true.
            Click(Pile(2)[0]);
            Assert.Null(Get(Board, "SelectedCard"));
            Assert.Equal(new[] { 11 }, Ranks(Pile(2)));
            Click(Pile(0)[1]);
            // The run moves onto the 10 though the suits differ, the 3 beneath turns up and Undo
            // becomes available.
            Click(Pile(1)[0]);
            Assert.Equal(new[] { 10, 9, 8 }, Ranks(Pile(1)));
            Assert.True(Pile(0)[0].FaceUp);
            Assert.True(MainForm.Toolbar.Buttons[3].Enabled);
        }

        [Fact]
        public void UndoPutsTheRunBackAndTurnsTheCardDown()
        {
            ClosePanel();
            Lay(0, "_3.1 9.1 8.1");
            Lay(1, "10.2");
            Click(Pile(0)[1]);
            Click(Pile(1)[0]);
            // Flag, source, target, index in the target.
            Assert.Equal(new[] { 1, 0, 1, 1 }, ((ArrayList)Get(Board, "undoHistory")).Cast<int>());
            // Undo puts the run back in pile 0, turns the 3 down again and then disables Undo.
            Press(3);
            Assert.Equal(new[] { 3, 9, 8 }, Ranks(Pile(0)));
            Assert.False(Pile(0)[0].FaceUp);
            Assert.Equal(new[] { 10 }, Ranks(Pile(1)));
            Assert.False(MainForm.Toolbar.Buttons[3].Enabled);
        }

        [Fact]
        public void PickedRunMovesToAnEmptyPile()
        {
            ClosePanel();
            Lay(0, "9.1 8.1");
            Lay(1, "");
            Click(Pile(0)[0]);
            ClickEmpty(1);
            Assert.Empty(Pile(0));
            Assert.Equal(new[] { 9, 8 }, Ranks(Pile(1)));
        }

        [Fact]
        public void DealGivesEachPileAFaceUpCardUntilTheStockIsEmpty()
        {
            ClosePanel();
            // One deal adds a face-up card to each pile, the tenth landing at x 273. Four more
            // deals use the last 40 cards, after which Deal is off.
            Press(1);
            Assert.Equal(new[] { 7, 7, 7, 7, 6, 6, 6, 6, 6, 6 }, Enumerable.Range(0, 10).Select(index => Pile(index).Count));
            Assert.True(Pile(9)[5].FaceUp);
            Assert.Equal(273, Pile(9)[5].Location.X);
            for (int deal = 0; deal < 4; ++deal)
            {
                Press(1);
            }
            Assert.Empty(Stock);
            Assert.False(MainForm.Toolbar.Buttons[1].Enabled);
        }

        [Fact]
        public void DealWaitsWhileAPileIsEmpty()
        {
            ClosePanel();
            Lay(0, "5.1");
            Lay(1, "6.2");
            Click(Pile(0)[0]);
            Click(Pile(1)[0]);
            // With pile 0 emptied by the move, Deal is refused. The status reads "4", the number
            // GetString returns as text, and the stock keeps its 50 cards.
            Press(1);
            Assert.Equal("4", Get(Board, "StatusText"));
            Assert.Equal(50, Stock.Count);
        }

        [Fact]
        public void CompletedRunLeavesTheBoard()
        {
            ClosePanel();
            Lay(0, "_5.2 " + Run(13, 2));
            Lay(1, "1.1");
            Click(Pile(1)[0]);
            // Pile(0)[12] is the 2 atop the king-to-2 run over the face-down 5. The ace completes
            // the run, which leaves the board, turns the 5 up and empties the undo history.
            Click(Pile(0)[12]);
            Assert.Equal(new[] { 5 }, Ranks(Pile(0)));
            Assert.True(Pile(0)[0].FaceUp);
            Assert.Empty((ArrayList)Get(Board, "undoHistory"));
        }

        [Fact]
        public void EighthRunWinsAndEndsPlay()
        {
            ClosePanel();
            for (int index = 2; index < 10; ++index)
            {
                Lay(index, "");
            }
            Lay(0, Run(13, 2));
            Lay(1, "1.1");
            // Seven runs already counted makes this the eighth; the 2 is Pile(0)[11] since no
            // face-down card lies under this run.
            typeof(SolitaireForm).GetField("completedRuns", Members).SetValue(Board, 7);
            Click(Pile(1)[0]);
            Click(Pile(0)[11]);
            // The win sets status "5", and later clicks are ignored because OnMouseDown returns
            // once gameWon is set.
            Assert.Equal("5", Get(Board, "StatusText"));
            Lay(2, "9.1");
            Click(Pile(2)[0]);
            Assert.Null(Get(Board, "SelectedCard"));
        }

        [Fact]
        public void LongPileCompressesInsideItsColumnAndSpreadsAgain()
        {
            ClosePanel();
            Lay(5, "_1.3 _1.3 _1.3 _1.3 _1.3 13.1");
            Lay(6, Run(12, 2));
            Lay(7, "");
            Click(Pile(6)[0]);
            // Dropping the twelve-card run on the king makes 17 cards, which must end left of x
            // 494.
            Click(Pile(5)[5]);
            Assert.True(Pile(5)[16].Bounds.Right <= 494);
            // Pile(5)[12] is the 6. Moving 6 to 2 to the empty pile leaves seven face-up cards,
            // which spread back to 15 px steps from x 260.
            Click(Pile(5)[12]);
            ClickEmpty(7);
            Assert.Equal(new[] { 6, 5, 4, 3, 2 }, Ranks(Pile(7)));
            Assert.Equal(Enumerable.Range(0, 7).Select(step => 260 + 15 * step), Pile(5).Cast<Card>().Skip(5).Select(card => card.Location.X));
        }

        [Fact]
        public void SecondPassNarrowsEnoughGapsToFit()
        {
            ClosePanel();
            // Seventeen face-up cards with no run overshoot the left column's edge by 67 px.
            Lay(0, string.Join(" ", Enumerable.Repeat("5.1 9.1", 8)) + " 5.1");
            Assert.True(Pile(0)[16].Bounds.Right <= 246);
        }

        [Fact]
        public void DropReachesDeeperIntoACompressedRun()
        {
            ClosePanel();
            Lay(5, "_1.3 _1.3 _1.3 _1.3 _1.3 " + Run(13, 2));
            Lay(0, "7.2");
            // The click is at the 4, index 14, yet the asserts show the run moved onto the 7
            // starting at the 6, leaving 13 to 7 behind.
            Click(Pile(5)[14]);
            Click(Pile(0)[0]);
            Assert.Equal(new[] { 7, 6, 5, 4, 3, 2 }, Ranks(Pile(0)));
            Assert.Equal(new[] { 1, 1, 1, 1, 1, 13, 12, 11, 10, 9, 8, 7 }, Ranks(Pile(5)));
        }
    }
}
