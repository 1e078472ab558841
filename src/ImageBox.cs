using System.Drawing;
using System.Windows.Forms;

namespace B
{
    /// <summary>
    /// A control that paints the image A.
    /// </summary>
    public class ImageBox : Control
    {
        public Bitmap A;

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            e.Graphics.DrawImage(A, 0, 0);
        }
    }
}
