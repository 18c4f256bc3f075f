using System;
using System.Drawing;

namespace Fences
{
    /// <summary>
    /// A mouse click anywhere on the screen: the window under it and the point, in screen
    /// coordinates.
    /// </summary>
    public class ClickEventArgs : EventArgs
    {
        public IntPtr Handle { get; private set; }

        public Point Point { get; private set; }

        public ClickEventArgs(IntPtr handle, Point point)
        {
            this.Handle = handle;
            this.Point = point;
        }
    }
}
