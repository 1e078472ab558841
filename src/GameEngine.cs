/*
 * Holds game state flags and a helper that draws suit symbols into small bitmaps, keeping each one
 * in a shared static list until DisposeImages frees them all, so no image from CreateSuitImage may
 * be used after that call.
 */
using System;
using System.Collections;
using System.Drawing;

namespace D
{
    public class GameEngine
    {
        [Flags]
        public enum GameStateFlags { I = 1, K = 2, N = 4, Q = 8, W = 16 }

        public class ResourceManager
        {
            private static ArrayList bitmaps = new ArrayList();

            /// <summary>
            /// The suit's symbol, as the cards show it, on the background: 18 x 20 px.
            /// </summary>
            public static Bitmap CreateSuitImage(int suit, Color background)
            {
                Bitmap bitmap = new Bitmap(18, 20);
                using (Graphics graphics = Graphics.FromImage(bitmap))
                {
                    graphics.Clear(background);
                    // The 14 x 14 area at (2, 3) centers the symbol in the 18 x 20 bitmap, leaving
                    // 2 pixels on the left and right and 3 at the top and bottom.
                    Card.DrawSuit(graphics, suit, new Rectangle(2, 3, 14, 14));
                }
                bitmaps.Add(bitmap);
                return bitmap;
            }

            /// <summary>
            /// Frees the bitmaps that CreateSuitImage made.
            /// </summary>
            public static void DisposeImages()
            {
                foreach (Bitmap bitmap in bitmaps)
                {
                    bitmap.Dispose();
                }
                bitmaps.Clear();
            }
        }
    }
}
