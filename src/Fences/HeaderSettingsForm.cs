/*
 * Lets the user pick a header text color by clicking a color swatch that the form paints itself
 * over the bounds of a hidden panel. SetRectSize copies the panel's bounds into rect on Load and
 * on every Resize. OnMouseMove and OnMouseUp test the mouse against that rectangle to show a hand
 * cursor and open the chooser, and OnPaint fills it. TextColor is the shared state: the chooser
 * writes to it while it is open, and each change repaints the swatch and raises ColorChanged.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Fences
{
    public partial class HeaderSettingsForm : InputForm
    {
        #region Constructors

        public HeaderSettingsForm()
        {
            InitializeComponent();
        }

        #endregion

        #region Methods

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);

            // The test includes all four edges, so a point at rect.Right or rect.Bottom also
            // counts as inside; until SetRectSize runs, rect is empty at 0,0 and only the point
            // (0,0) matches.
            if (e.X >= rect.X && e.X <= rect.Right && e.Y >= rect.Y && e.Y <= rect.Bottom)
            {
                Cursor = Cursors.Hand;
            }
            else
            {
                Cursor = Cursors.Default;
            }
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            base.OnMouseUp(e);

            // A release inside the swatch opens the chooser as if the hidden panel had been
            // clicked.
            if (e.X >= rect.X && e.X <= rect.Right && e.Y >= rect.Y && e.Y <= rect.Bottom)
            {
                panelColor_Click(this, EventArgs.Empty);
            }
        }

        protected override void OnResize(EventArgs e)
        {
            base.OnResize(e);

            SetRectSize();
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);

            // The transparency texture is drawn first so that a color with alpha below 255 blends
            // over it and shows how transparent it is.
            using (Bitmap background = Properties.Resources.Transparent_Background)
            using (TextureBrush brush = new TextureBrush(background))
            {
                e.Graphics.FillRectangle(brush, rect);
            }

            using (SolidBrush brush = new SolidBrush(TextColor))
            {
                e.Graphics.FillRectangle(brush, rect);
            }
        }

        private void panelColor_Click(object sender, EventArgs e)
        {
            ColorChooser chooser = new ColorChooser();
            // While the dialog is open, this handler writes each change into TextColor, so the
            // swatch and ColorChanged listeners update live.
            chooser.ColorChanged += new ColorChangeEventHandler(colorChooser_ColorChanged);
            chooser.Color = TextColor;
            // The color from before the dialog is kept so that Cancel can put it back.
            var oldTextColor = TextColor;

            if (chooser.ShowDialog() == DialogResult.OK)
            {
                TextColor = chooser.Color;
            }
            else
            {
                // Restoring goes through the setter, so listeners that saw the live preview also
                // get the original color back.
                TextColor = oldTextColor;
            }
            chooser.Dispose();
        }

        private void colorChooser_ColorChanged(object sender, System.Drawing.Color c)
        {
            TextColor = c;
        }

        private void HeaderSettingsForm_Load(object sender, EventArgs e)
        {
            SetRectSize();
        }

        private void SetRectSize()
        {
            // The guard leaves rect unchanged while panelColor has not been created yet.
            if (panelColor != null)
            {
                rect = new System.Drawing.Rectangle(panelColor.Left, panelColor.Top, panelColor.Width, panelColor.Height);
            }
        }

        #endregion

        #region Events

        public event ColorChangeEventHandler ColorChanged;

        #endregion

        #region Properties

        System.Drawing.Rectangle rect = System.Drawing.Rectangle.Empty;

        public System.Drawing.Color TextColor
        {
            get
            {
                return textColor;
            }
            set
            {
                // Assigning the current color does nothing: no repaint and no event.
                if (textColor != value && !textColor.Equals(value))
                {
                    textColor = value;
                    // Only the swatch area is invalidated, so just the swatch is repainted.
                    Invalidate(rect);

                    if (ColorChanged != null)
                    {
                        // Listeners get a null sender; the new color is passed directly.
                        ColorChanged(null, value);
                    }
                }
            }
        }
        System.Drawing.Color textColor = System.Drawing.Color.Empty;

        #endregion
    }
}
