/*
 * Checks GraphicsUtils' alpha fading, rounded-rectangle paths and point-in-rectangle test against
 * fixed numbers.
 */
using System.Drawing;
using System.Drawing.Drawing2D;
using Xunit;

namespace Fences.Tests
{
    public class GraphicsTests
    {
        [Fact]
        public void FadingScalesOnlyTheAlpha()
        {
            Color color = Color.FromArgb(200, 10, 20, 30);

            Assert.Equal(color, GraphicsUtils.GetColor(color, false, GraphicsUtils.DEFAULT_FADE_ALPHA_VALUE));
            // A fade value of 128 (255 / 2 + 1) scales alpha 200 by integer math, 200 * 128 / 255
            // = 100, and leaves red, green and blue untouched.
            Assert.Equal(Color.FromArgb(100, 10, 20, 30), GraphicsUtils.GetColor(color, true, 255 / 2 + 1));
            Assert.Equal(Color.FromArgb(200 * 15 / 255, 10, 20, 30), GraphicsUtils.GetColor(color, true, GraphicsUtils.DEFAULT_FADE_ALPHA_VALUE));
            // A fade value above 255 leaves the colour unchanged.
            Assert.Equal(color, GraphicsUtils.GetColor(color, true, 400));
        }

        [Fact]
        public void RoundedRectanglesCutTheCornersAndKeepTheBounds()
        {
            Rectangle rect = new Rectangle(0, 0, 100, 50);
            using (GraphicsPath square = GraphicsUtils.GetRoundedRectangle(rect, 0))
            using (GraphicsPath round = GraphicsUtils.GetRoundedRectangle(rect, 10))
            using (GraphicsPath shrunk = GraphicsUtils.GetRoundedRectangle(rect, 10, 2f))
            {
                Assert.True(square.IsVisible(0.5f, 0.5f));
                // A radius of 10 cuts the corner point (0.5, 0.5) out, where radius 0 keeps it,
                // yet the bounds stay the full rectangle.
                Assert.False(round.IsVisible(0.5f, 0.5f));
                Assert.True(round.IsVisible(50, 25));
                Assert.Equal(new Rectangle(0, 0, 100, 50), Rectangle.Round(round.GetBounds()));
                // The third argument 2 insets each side by 2, giving 96 by 46 at (2, 2).
                Assert.Equal(new Rectangle(2, 2, 96, 46), Rectangle.Round(shrunk.GetBounds()));
            }
            Assert.True(GraphicsUtils.IsPointIn(new Point(99, 49), rect));
            // x = 100 is the right edge and counts as outside, and an empty rectangle contains
            // nothing.
            Assert.False(GraphicsUtils.IsPointIn(new Point(100, 25), rect));
            Assert.False(GraphicsUtils.IsPointIn(Point.Empty, Rectangle.Empty));
        }
    }
}
