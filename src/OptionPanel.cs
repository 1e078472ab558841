/*
 * Shows a fixed 300 by 150 panel with three check-box rows and a close button. Each row has suit
 * images from the caller's factory and a caption. The chosen row is kept in the static
 * SelectedOptions array, so the choice outlives the panel and is read through GetSelectedIndex.
 * Presses on the option area swap which entry is true and repaint the check marks, which
 * PaintOptions draws from that array. Clicking the close button disposes the panel, which also
 * releases the label font and the close image.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using D;
using B;
using E;
using H;

namespace Solitaire
{
    public class OptionPanel : Control
    {
        /// <summary>
        /// Option 1 starts selected. The mouse handler only swaps one true entry for another, so
        /// one stays set while the panel is used.
        /// </summary>
        public static bool[] SelectedOptions = new bool[] { false, true, false };
        private System.Drawing.Font labelFont = new Font(FontFamily.GenericSansSerif,
            11, FontStyle.Italic);

        public delegate System.Drawing.Bitmap ImageFactory(int index,
            System.Drawing.Color background);

        private ImageBox closeButton;

        private Panel optionArea = new Panel();

        /// <summary>
        /// Check-box rectangles in option-area coordinates, 35 px apart. Row i's icons and caption
        /// are placed relative to checkBoxes[i], and hit testing uses the same rectangles.
        /// </summary>
        private Rectangle[] checkBoxes = new Rectangle[] { 
            new Rectangle(108, 7, 11, 11),
            new Rectangle(108, 42, 11, 11),
            new Rectangle(108, 77, 11, 11)};

        /// <summary>
        /// Suit indices handed to the image factory for each row, giving one, two and four icons.
        /// </summary>
        private int[][] suitIcons = new int[][] {
            new int[] { 1 }, new int[] { 1, 4 }, new int[] { 1, 4, 2, 3 } };

        /// <summary>
        /// captions is indexed by row, so it needs at least as many entries as checkBoxes.
        /// </summary>
        public OptionPanel(ImageFactory imageFactory, params string[] captions)
        {
            Width = 300;
            Height = 150;
            BackColor = Card.GetColor(Card.ColorKey.Y);
            ForeColor = Card.GetColor(Card.ColorKey.Z);

            closeButton = new ImageBox();
            System.Drawing.Bitmap closeImage;
            using (ImageLoader loader = new ImageLoader())
            {
                closeImage = loader.GetImage(0);
            }
            closeButton.Image = closeImage;
            closeButton.Size = closeImage.Size;
            closeButton.Location = new System.Drawing.Point(Width - 42, Height - 42);
            closeButton.Click += OnCloseClick;
            this.ParentChanged += CenterInParent;
            this.Paint += PaintBorder;
            Controls.Add(closeButton);

            optionArea.Location = new System.Drawing.Point(12, 25);
            optionArea.Size = new System.Drawing.Size(276, 100);

            int top = 3;
            for (int row = 0; row < checkBoxes.Length; ++row)
            {
                int offset = 0;
                // Icons run leftwards from the check box: offset grows by 20 each time, so row 2's
                // four icons land at X 83, 63, 43 and 23, each 2 px above the box.
                for (int icon = 0; icon < suitIcons[row].Length; ++icon)
                {
                    PictureBox iconBox = new PictureBox();
                    iconBox.Size = new System.Drawing.Size(18, 20);
                    iconBox.Location = new System.Drawing.Point(
                        checkBoxes[row].Location.X - 25 - offset, checkBoxes[row].Location.Y - 2);
                    iconBox.Image = imageFactory(suitIcons[row][icon], BackColor);
                    optionArea.Controls.Add(iconBox);
                    offset += 20;                    
                }

                Label caption = new Label();
                caption.Text = captions[row];
                // Caption tops are 3, 38 and 73, 4 px above each box. The width is (300 >> 1) - 11
                // = 139.
                caption.Location = new System.Drawing.Point(
                    125, top);
                caption.ForeColor = Card.GetColor(Card.ColorKey.Z);
                caption.Size = new System.Drawing.Size((this.Width >> 1) - 11, labelFont.Height);
                caption.TextAlign = System.Drawing.ContentAlignment.TopLeft;
                caption.Font = labelFont;
                optionArea.Controls.Add(caption);
                top += 35;
            }

            optionArea.Paint += this.PaintOptions;
            optionArea.MouseDown += OnOptionMouseDown;
            Controls.Add(optionArea);
        }

        private void PaintBorder(object sender, PaintEventArgs e)
        {
            using (BorderPainter painter = new BorderPainter(e.Graphics))
            {
                painter.FillAndFrame(new Rectangle(0, 0, this.Width - 1, this.Height - 1),
                     Card.GetColor(Card.ColorKey.j), BackColor, true);
            }
        }

        private void OnOptionMouseDown(object sender, MouseEventArgs e)
        {
            // Looked up before the change so that the previously true entry can be cleared.
            // Clicking the box that is already checked changes nothing.
            int selected = GetSelectedIndex();
            for (int i = 0; i < checkBoxes.Length; ++i)
            {
                if (checkBoxes[i].Contains(e.Location) && !SelectedOptions[i])
                {
                    SelectedOptions[i] = true;
                    SelectedOptions[selected] = false;
                    // One strip covers all three check-mark positions: X 110, Y 1, 16 wide and 87
                    // high. It matches the +2 and -6 offsets PaintOptions uses for DrawIcon.
                    optionArea.Invalidate(new Rectangle(checkBoxes[0].X + 2
                        , checkBoxes[0].Y - 6, 16, checkBoxes[2].Y + 10));
                    return;
                }
            }
        }

        private void CenterInParent(object sender, System.EventArgs e)
        {
            if (this.Parent != null)
            {
                // Shift binds more loosely than subtraction, so X is (496 - 300) >> 1 = 98. Y
                // centres the panel in the parent's height and then lifts it 30 px.
                this.Location = new System.Drawing.Point(496 -
                     Width >> 1, (this.Parent.Height - Height >> 1) - 30);
            }
        }

        private void OnCloseClick(object sender, EventArgs e)
        {
            this.Dispose();
        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
            // The close image was created by the loader for this panel, so it is released here
            // together with the font.
            if (disposing)
            {
                labelFont.Dispose();
                closeButton.Image.Dispose();
            }
        }

        private void PaintOptions(object sender, PaintEventArgs e)
        {
            using (BorderPainter painter = new BorderPainter(e.Graphics))
            {
                for (int i = 0; i < checkBoxes.Length; ++i)
                {
                    painter.FillAndFrame(checkBoxes[i], Card.GetColor(Card.ColorKey.j), Card.GetColor(Card.ColorKey.k), false);
                    if (SelectedOptions[i])
                    {
                        e.Graphics.DrawIcon(IconResources.CheckMark, checkBoxes[i].X + 2, checkBoxes[i].Y - 6);
                    }
                }
            }
        }

        /// <summary>
        /// Returns the index of the first true entry, or SelectedOptions.Length when no entry is
        /// true.
        /// </summary>
        public static int GetSelectedIndex()
        {
            int index = 0;
            foreach (bool selected in SelectedOptions)
            {
                if (selected)
                {
                    break;
                }
                ++index;
            }
            return index;
        }
    }
}
