using System.Drawing;

namespace Fences.Objects
{
    /// <summary>
    /// The colours a fence is drawn with.
    /// </summary>
    public interface IFenceColors
    {
        Color TitleDefaultBackColor { get; set; }
        Color TitleDefaultForeColor { get; set; }
        Color FenceDefaultForeColor { get; set; }
        Color FenceDefaultBackColor { get; set; }
    }
}
