using System.Drawing;

namespace Fences
{
    /// <summary>
    /// The owner of a GSVScrollBar; the bar is drawn along the right edge of the body.
    /// </summary>
    public interface IScrollParent
    {
        Rectangle GetBodyRectangle();
    }
}
