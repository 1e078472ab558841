using System.Drawing;
using System.Windows.Forms;

namespace B
{
    /// <summary>
    /// A control that paints its Image.
    /// </summary>
    public class ImageBox : Control
    {
        public Bitmap Image;

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            e.Graphics.DrawImage(Image, 0, 0);
        }
    }
}
