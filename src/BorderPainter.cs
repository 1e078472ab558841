/*
 * Fills and frames rectangles on a Graphics given at construction; each call makes and disposes
 * its own brush and pen, and Dispose does not dispose the Graphics.
 */
using System;
using System.Drawing;

namespace B
{
    public class BorderPainter : IDisposable
    {
        private Graphics graphics;

        public BorderPainter(Graphics graphics)
        {
            this.graphics = graphics;
        }

        /// <summary>
        /// Fills the rectangle and frames it, two pixels thick when thick is set, else one.
        /// </summary>
        public void FillAndFrame(Rectangle rectangle, Color border, Color fill, bool thick)
        {
            using (Brush brush = new SolidBrush(fill))
            using (Pen pen = new Pen(border))
            {
                graphics.FillRectangle(brush, rectangle);
                graphics.DrawRectangle(pen, rectangle);
                if (thick)
                {
                    // Each edge moves one pixel in, so a 10 x 10 rectangle at (0, 0) becomes 8 x 8
                    // at (1, 1), and the second frame sits just inside the first.
                    rectangle.Inflate(-1, -1);
                    graphics.DrawRectangle(pen, rectangle);
                }
            }
        }

        public void Dispose()
        {
        }
    }
}
