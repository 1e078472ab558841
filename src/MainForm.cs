/*
 * Builds the window: a four-button toolbar on top and one board below it, sized 570 by 562.
 * Toolbar is static so that SolitaireBase.EnableButton can reach it, so it must exist before
 * NewGame runs. Button 0 swaps in a new board. Every other index goes to the board's
 * OnToolBarButton, which acts only on Deal and Undo.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using D;
using Solitaire;

namespace H
{
    /// <summary>
    /// The main window: the toolbar and the current board.
    /// </summary>
    public class MainForm : Form
    {
        /// <summary>
        /// Buttons: 0 New game, 1 Deal, 2 a separator, 3 Undo.
        /// </summary>
        public static ToolBar Toolbar;
        private SolitaireForm board;

        public MainForm()
        {
            Text = "Solitaire";
            FormBorderStyle = FormBorderStyle.FixedSingle;
            MaximizeBox = false;
            Toolbar = new ToolBar();
            Toolbar.Buttons.Add("New game");
            Toolbar.Buttons.Add("Deal");
            Toolbar.Buttons.Add(new ToolBarButton { Style = ToolBarButtonStyle.Separator });
            Toolbar.Buttons.Add("Undo");
            Toolbar.ButtonClick += OnToolBarButtonClick;
            Controls.Add(Toolbar);
            // The height leaves exactly 562 px under the toolbar, the size NewGame gives the
            // board.
            ClientSize = new Size(570, Toolbar.Height + 562);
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
            // Undo starts off on each new board.
            SolitaireBase.EnableButton(3, false);
            board = new SolitaireForm(new GameData[] { new GameData() }, 0, typeof(MainForm).Module);
            board.Location = new Point(0, Toolbar.Height);
            board.Size = new Size(570, 562);
            // Adding the board sets its Parent, and its OnParentChanged then readies it and shows
            // the option panel.
            Controls.Add(board);
        }

        private void OnToolBarButtonClick(object sender, ToolBarButtonClickEventArgs e)
        {
            int button = Toolbar.Buttons.IndexOf(e.Button);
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
