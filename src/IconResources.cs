using System.Drawing;

namespace E
{
    /// <summary>
    /// The check mark is not shipped: a plain placeholder drawn at run time.
    /// </summary>
    public class IconResources
    {
        public static Icon CheckMark = MakeCheckMark();

        private static Icon MakeCheckMark()
        {
            Bitmap bitmap = new Bitmap(16, 16);
            using (Graphics graphics = Graphics.FromImage(bitmap))
            using (Pen pen = new Pen(Color.Black, 2))
            {
                graphics.DrawLines(pen, new Point[] { new Point(3, 9), new Point(6, 13), new Point(13, 2) });
            }
            return Icon.FromHandle(bitmap.GetHicon());
        }
    }
}
