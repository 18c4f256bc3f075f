using System.Drawing;
using System.Windows.Forms;

namespace PELNEVAN.Infra.Controls
{
    /// <summary>
    /// Base of the ribbon controls: painted entirely by the control itself, and allowed a
    /// transparent back colour.
    /// </summary>
    public class RibbonBaseControl : Control
    {
        public RibbonBaseControl()
        {
            this.SetStyle(ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint | ControlStyles.ResizeRedraw
                | ControlStyles.SupportsTransparentBackColor, true);
        }

        /// <summary>
        /// Rectangle.Contains: the right and bottom edges are outside.
        /// </summary>
        protected bool IsPointInRect(Point point, Rectangle rect)
        {
            return rect.Contains(point);
        }
    }
}
