using System;
using System.Drawing;
using System.Windows.Forms;
using D;
using Solitaire;

namespace H
{
    /// <summary>
    /// The main window: the toolbar i and the current board.
    /// </summary>
    public class MainForm : Form
    {
        /// <summary>
        /// Buttons: 0 New game, 1 Deal, 2 a separator, 3 Undo.
        /// </summary>
        public static ToolBar i;
        private SolitaireForm board;

        public MainForm()
        {
            Text = "Solitaire";
            FormBorderStyle = FormBorderStyle.FixedSingle;
            MaximizeBox = false;
            i = new ToolBar();
            i.Buttons.Add("New game");
            i.Buttons.Add("Deal");
            i.Buttons.Add(new ToolBarButton { Style = ToolBarButtonStyle.Separator });
            i.Buttons.Add("Undo");
            i.ButtonClick += OnToolBarButtonClick;
            Controls.Add(i);
            ClientSize = new Size(570, i.Height + 562);
            NewGame();
        }

        /// <summary>
        /// Replaces the board with a new one, which shows the option panel.
        /// </summary>
        private void NewGame()
        {
            if (board != null)
            {
                Controls.Remove(board);
                board.Dispose();
            }
            SolitaireBase.EnableButton(3, false);
            board = new SolitaireForm(new GameData[] { new GameData() }, 0, typeof(MainForm).Module);
            board.Location = new Point(0, i.Height);
            board.Size = new Size(570, 562);
            Controls.Add(board);
        }

        private void OnToolBarButtonClick(object sender, ToolBarButtonClickEventArgs e)
        {
            int button = i.Buttons.IndexOf(e.Button);
            if (button == 0)
            {
                NewGame();
            }
            else
            {
                board.OnToolBarButton(button);
            }
        }

        [STAThread]
        public static void Main()
        {
            Application.Run(new MainForm());
        }
    }
}
