using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace PELNEVAN.Infra.Controls
{
    /// <summary>
    /// One tab of a RibbonTabControl: the tab in the strip and the page shown under it while it
    /// is selected.
    /// </summary>
    [ToolboxItem(false)]
    public class RibbonTabItem : Panel
    {
        /// <summary>
        /// Set by the control while the mouse is over the tab.
        /// </summary>
        internal bool hoverd = false;
        /// <summary>
        /// The control's border colour, which the tab is outlined in.
        /// </summary>
        internal Color lineColor = Color.FromArgb(212, 212, 212);

        private bool selected = false;
        private Image image = null;
        private Rectangle rect = Rectangle.Empty;

        /// <summary>
        /// The tab's text or image changed.
        /// </summary>
        public event EventHandler Changed;
        public event EventHandler SelectedChanged;

        [Browsable(true), EditorBrowsable(EditorBrowsableState.Always), DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public override string Text
        {
            get { return base.Text; }
            set
            {
                if (base.Text != value)
                {
                    base.Text = value;
                    OnChanged();
                }
            }
        }

        [DefaultValue(null)]
        public Image Image
        {
            get { return image; }
            set
            {
                if (image != value)
                {
                    image = value;
                    OnChanged();
                }
            }
        }

        /// <summary>
        /// A selected tab shows its page; the control deselects the other tabs.
        /// </summary>
        [DefaultValue(false)]
        public bool Selected
        {
            get { return selected; }
            set
            {
                if (selected != value)
                {
                    selected = value;
                    this.Visible = value;
                    if (SelectedChanged != null)
                    {
                        SelectedChanged(this, EventArgs.Empty);
                    }
                }
            }
        }

        /// <summary>
        /// Where the tab was last painted in the control's strip.
        /// </summary>
        [Browsable(false)]
        internal Rectangle Rect
        {
            get { return rect; }
            set { rect = value; }
        }

        /// <summary>
        /// Paints the tab in the strip: its outline, open at the bottom, when drawBorder, then the
        /// image and the text in the rectangles the control laid out.
        /// </summary>
        internal void OnPaintTab(Graphics g, Rectangle imgRect, Rectangle txtRect, Font font, Color foreColor, string text, bool drawBorder)
        {
            if (drawBorder)
            {
                using (Pen pen = new Pen(lineColor))
                {
                    g.DrawLines(pen, new Point[] {
                        new Point(rect.X, rect.Bottom), new Point(rect.X, rect.Y),
                        new Point(rect.Right, rect.Y), new Point(rect.Right, rect.Bottom) });
                }
            }
            if (image != null && imgRect.Width > 0 && imgRect.Height > 0)
            {
                g.DrawImage(image, imgRect);
            }
            if (!string.IsNullOrEmpty(text) && txtRect.Width > 0 && txtRect.Height > 0)
            {
                using (Brush brush = new SolidBrush(foreColor))
                {
                    g.DrawString(text, font, brush, txtRect);
                }
            }
        }

        protected virtual void OnChanged()
        {
            if (Changed != null)
            {
                Changed(this, EventArgs.Empty);
            }
        }
    }
}
