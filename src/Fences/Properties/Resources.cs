/*
 * Supplies the bitmaps the forms draw. Every read builds a new Bitmap from its width and height
 * alone, and nothing else keeps it, so each caller gets an image of its own and is left to dispose
 * it.
 */
using System.Drawing;

namespace Fences.Properties
{
    /// <summary>
    /// The program's images. The art is missing, so each is a blank, transparent placeholder of
    /// the size it is drawn at.
    /// </summary>
    internal static class Resources
    {
        internal static Bitmap plus_2
        {
            get { return new Bitmap(32, 32); }
        }

        internal static Bitmap FenceBitmap
        {
            get { return new Bitmap(30, 30); }
        }

        internal static Bitmap closeX_gray
        {
            get { return new Bitmap(16, 16); }
        }

        internal static Bitmap pinned
        {
            get { return new Bitmap(16, 16); }
        }

        internal static Bitmap unpin
        {
            get { return new Bitmap(16, 16); }
        }

        internal static Bitmap image_missing
        {
            get { return new Bitmap(32, 32); }
        }

        internal static Bitmap Fence
        {
            get { return new Bitmap(32, 32); }
        }

        internal static Bitmap Transparent_Background
        {
            get { return new Bitmap(16, 16); }
        }

        /// <summary>
        /// Both triangles are 9 by 9 with no pixels set, so the right and left arrows draw the
        /// same.
        /// </summary>
        internal static Bitmap black_right_triangle
        {
            get { return new Bitmap(9, 9); }
        }

        internal static Bitmap black_left_triangle
        {
            get { return new Bitmap(9, 9); }
        }
    }
}
