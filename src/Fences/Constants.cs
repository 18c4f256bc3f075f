using System.Drawing;

namespace Fences
{
    /// <summary>
    /// Defaults the settings fall back to.
    /// </summary>
    public static class Constants
    {
        public static readonly Color DEFAULT_FENCE_TITLEBAR_BACK_COLOR = Color.FromArgb(120, 0, 0, 0);
        public static readonly Color DEFAULT_FENCE_TITLEBAR_FORE_COLOR = Color.White;
        public static readonly Color DEFAULT_FENCE_FORE_COLOR = Color.White;
        public static readonly Color DEFAULT_FENCE_BACK_COLOR = Color.FromArgb(60, 0, 0, 0);
    }
}
