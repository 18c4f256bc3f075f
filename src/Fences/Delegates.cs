using System.Drawing;
using Fences.Objects;

namespace Fences
{
    /// <summary>
    /// How fast a fence fades out; NoFade drops to the faded level at once.
    /// </summary>
    public enum FadeSpeed
    {
        Fast,
        Medium,
        Slow,
        NoFade
    }

    public delegate void ScollValueChangeEventHandler(object sender, int value, int valueBefore);

    /// <summary>
    /// screen is the working area the size or location belongs to.
    /// </summary>
    public delegate void SizeChangeEventHandler(object sender, Size size, Rectangle screen);
    public delegate void LocationChangeEventHandler(object sender, Point location, Rectangle screen);

    public delegate void SelectedPageChangedEventHandler(object sender, int oldPage);

    /// <summary>
    /// sender is the chooser the colour comes from, or null when it comes from elsewhere.
    /// </summary>
    public delegate void ColorChangeEventHandler(ColorChooser sender, Color c);

    public delegate void FenceItemEventHandler(FenceItem item);
    public delegate void FenceItemSourceRenameEventHandler(FenceItem item, string newPath);
    public delegate void NewFilesEventHandler(string[] files);
}
