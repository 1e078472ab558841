using System;
using System.Drawing;

namespace E
{
    /// <summary>
    /// The game's images are not shipped: each is a plain placeholder drawn at run time.
    /// </summary>
    public class ImageLoader : IDisposable
    {
        /// <summary>
        /// Image 0 is the option panel's close button: a framed cross.
        /// </summary>
        public Bitmap GetImage(int index)
        {
            Bitmap bitmap = new Bitmap(30, 30);
            using (Graphics graphics = Graphics.FromImage(bitmap))
            using (Pen pen = new Pen(Color.DarkGreen, 3))
            {
                graphics.Clear(Color.White);
                graphics.DrawRectangle(pen, 1, 1, 27, 27);
                graphics.DrawLine(pen, 8, 8, 21, 21);
                graphics.DrawLine(pen, 21, 8, 8, 21);
            }
            return bitmap;
        }

        public void Dispose()
        {
        }
    }
}
