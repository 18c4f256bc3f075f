/*
 * Shows a small borderless layered strip of dots, one per page, centred at the bottom of the
 * primary screen's working area, and lets the user pick a page by clicking a dot. The page count
 * and current page drive CreatePageRects, which lays out one rectangle per page in pageRects. The
 * mouse handlers hit-test those rectangles and PaintEx draws them. Any change to size, page count
 * or current page rebuilds the rectangles before repainting. Load, display-setting changes and a
 * two-second timer all call RelocateMe to keep the strip in place.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Drawing2D;

namespace Fences.Forms
{
    public class PagesNatigatorForm : BaseTransparentForm
    {
        /// <summary>
        /// This event is raised when the selected page is changed.
        /// </summary>
        public event SelectedPageChangedEventHandler SelectedPageChanged;
        /// <summary>
        /// One rectangle per page, where index i holds page i's dot. CreatePageRects rebuilds the
        /// whole list, and both hit-testing and painting read it.
        /// </summary>
        private List<Rectangle> pageRects = new List<Rectangle>();
        private int numPages = 1;
        private int pageButtonSize = 15;
        private int selectedPageButtonSize = 20;
        private int pageButtonMargin = 10;
        /// <summary>
        /// Alpha 150 keeps unselected dots semi-transparent over the faint background, while the
        /// selected dot is white at alpha 200.
        /// </summary>
        private Color buttonColor = Color.FromArgb(150, 100, 100, 100);
        private Color selectedButtonColor = Color.FromArgb(200, 255, 255, 255);
        private IContainer components = null;
        private Timer tmrCheckLocation;

        public PagesNatigatorForm()
        {
            InitializeComponent();
        }

        public int CurrentPage
        {
            get
            {
                return currentPage;
            }
            set
            {
                // A value equal to the current page or outside 0..numPages-1 is ignored silently,
                // so no event fires and nothing repaints.
                if (currentPage != value
                    && value >= 0
                    && value < numPages)
                    {
                        // Handlers receive the old page as the argument, while CurrentPage already
                        // returns the new one by the time they run.
                        int oldPage = currentPage;
                        currentPage = value;
                        // raise the event, if anyone is listening
                        if (SelectedPageChanged != null)
                            SelectedPageChanged(this, oldPage);
                        // The rectangles must be rebuilt because the selected dot is larger, which
                        // shifts every dot after it.
                        CreatePageRects();
                        PaintWindow();
                    }
            }
        }
        private int currentPage = 0;
        public int Pages
        {
            get
            {
                return numPages;
            }
            set
            {
                // Changing the count lays out the dots again and repaints, and currentPage is left
                // as it is.
                if (numPages != value)
                {
                    numPages = value;
                    CreatePageRects();
                    this.PaintWindow();
                }
            }
        }
        private void CreatePageRects()
        {
            // The row is sized as if every dot were unselected. For example, 3 pages give 3 * (15
            // + 10) - 10 = 65, and with Width 355 the row starts at x = (355 - 65) / 2 = 145.
            int width = numPages * (pageButtonSize + pageButtonMargin) - pageButtonMargin;
            int x = (this.Width - width) / 2;

            pageRects.Clear();
            for (int i = 0; i < numPages; i++)
            {
                // The selected dot is 20 px and the others are 15 px. Each is vertically centred,
                // so with Height 30 a 15 px dot gets y = 7 and the 20 px one gets y = 5.
                Size size = ((i == CurrentPage) ? new Size(selectedPageButtonSize, selectedPageButtonSize) : new Size(pageButtonSize, pageButtonSize));
                Rectangle rect = new Rectangle(x, ((this.Height - size.Height) / 2), size.Width, size.Height);
                // Each next dot starts a margin after this one's right edge, so a larger selected
                // dot pushes later dots right. With page 0 selected and x starting at 145, the
                // dots start at 145, 175 and 200.
                x = rect.Right + pageButtonMargin;
                pageRects.Add(rect);
            }
        }

        protected override CreateParams CreateParams
        {
            get
            {
                CreateParams cp = base.CreateParams;
                // The layered and no-activate styles are applied only at run time for a top-level
                // form, so the designer still hosts it normally. A zero Parent leaves the window
                // without a parent window.
                if (!this.DesignMode && this.TopLevel)
                {
                    cp.ExStyle |= 0x00080000; // WS_EX_LAYERED
                    cp.ExStyle |= Fences.Forms.BaseTransparentForm.WS_EX_NOACTIVATE;
                    cp.Parent = IntPtr.Zero;
                }
                return cp;
            }
        }

        protected override void OnResize(EventArgs e)
        {
            base.OnResize(e);
            // Region and dot positions both depend on the client size, so they are rebuilt before
            // repainting; the base has just set a square path.
            windowPath = GraphicsUtils.GetRoundedRectangle(this.ClientRectangle, 15);

            this.Region = new Region(windowPath);
            CreatePageRects();
            this.PaintWindow();
        }


        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            Cursor newCursor = Cursors.Default;
            // The first dot found under the pointer is enough to choose the hand cursor.
            for (int i = 0; i < this.pageRects.Count; i++)
            {
                if (GraphicsUtils.IsPointIn(e.Location, this.pageRects[i]))
                {
                    // Cursor changes when mouse is over item
                    newCursor = Cursors.Hand;
                    break;
                }
            }
            this.Cursor = newCursor;
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);
            // Clicking the dot of the page already selected changes nothing, because the
            // CurrentPage setter ignores unchanged values.
            for (int i = 0; i < this.pageRects.Count; i++)
            {
                if (GraphicsUtils.IsPointIn(e.Location, this.pageRects[i]))
                {
                    // Selected page
                    this.CurrentPage = i;
                    break;
                }
            }
        }

        protected override void PaintEx(Graphics gr, Rectangle rect)
        {
            // Nothing is drawn while the form is minimized.
            if (this.WindowState != FormWindowState.Minimized)
            {
                // Clip all drawings to window path
                gr.SetClip(windowPath);

                // The invalid area is widened by one pixel on each side before it narrows the
                // window-path clip.
                rect.Inflate(1, 1);
                gr.IntersectClip(rect);

                if (!rect.Equals(ClientRectangle))
                {
                    // If only a part of the window in in need to be repainted,
                    // the rest of it should be cleared with color.Empty
                    gr.Clear(Color.Empty);
                }
                else
                {
                    gr.Clear(Color.Empty);
                }

                gr.SmoothingMode = SmoothingMode.HighQuality;

                // An empty client area skips the background fill. The fill colour is BackColor
                // adjusted by the inherited fade state and level.
                if (this.ClientSize.Width > 0 && this.ClientSize.Height > 0)
                {
                    Color backColor = GraphicsUtils.GetColor(this.BackColor, this.ShouldFade, this.currentFadeLevel);
                    using (Brush brush = new SolidBrush(backColor))
                    {
                        gr.FillRectangle(brush, ClientRectangle);
                    }
                }
                for (int i = 0; i < this.pageRects.Count; i++)
                {
                    // The selected page's dot is filled with the brighter colour and then outlined
                    // with a 2 px grey ring.
                    using (Brush brush = new SolidBrush(((i == this.currentPage) ? this.selectedButtonColor : this.buttonColor)))
                    {
                        gr.FillEllipse(brush, this.pageRects[i]);
                    }
                    if (i == CurrentPage) 
                    {
                        using (Pen pen = new Pen(Color.FromArgb(100, 100, 100), 2.0f))
                        {
                            gr.DrawEllipse(pen, pageRects[i]);
                        }
                    }

                }
                // Reset the clip to draw the border
                gr.SetClip(windowPath);
                gr.IntersectClip(rect);
                // borderColor and windowPath are inherited members. windowPath is the rounded path
                // that OnResize also uses for the Region.
                using (Pen pen = new Pen(borderColor, 2.0f))
                {
                    gr.DrawPath(pen, windowPath);
                }
            }
        }

        private void PagesNatigatorForm_Load(object sender, EventArgs e)
        {
            // Subscribing to this static system event recentres the strip when the screen
            // resolution or layout changes.
            Microsoft.Win32.SystemEvents.DisplaySettingsChanged += new EventHandler(SystemEvents_DisplaySettingsChanged);

            RelocateMe();
        }

        private void SystemEvents_DisplaySettingsChanged(object sender, EventArgs e)
        {
            RelocateMe();
        }

        private void RelocateMe()
        {
            bool resized = false;
            // The height is forced to 30 px whatever the designer set, and the dots are centred
            // within that.
            if (this.Height != 30)
            {
                this.Height = 30;
                resized = true;
            }
            // The strip is centred horizontally on the primary working area and sits on its bottom
            // edge. For example, with working area X 0, Width 1920 and Bottom 1040, and a form 355
            // wide, it goes to (782, 1010).
            Point newLocation = new Point(Screen.PrimaryScreen.WorkingArea.X + ((Screen.PrimaryScreen.WorkingArea.Width - this.Width) / 2), Screen.PrimaryScreen.WorkingArea.Bottom - this.Height);
            // The form moves and repaints only when something changed, so most timer ticks do
            // nothing.
            if (resized || this.Location != newLocation)
            {
                this.Location = newLocation;
                this.PaintWindow();
            }
        }

        public bool HasLeft()
        {
            // True when a previous page exists, that is, when currentPage is above 0.
            return currentPage > 0;
        }

        public bool HasRight()
        {
            // True when a later page exists. With 3 pages this holds for pages 0 and 1.
            return currentPage < numPages - 1;
        }

        private void tmrCheckLocation_Tick(object sender, EventArgs e)
        {
            // Re-runs RelocateMe every 2000 ms, alongside the load and display-settings triggers.
            RelocateMe();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                // components owns the timer, so disposing the container also releases the timer.
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// The timer is created already enabled, so location polling starts as soon as the form is
        /// constructed.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new Container();
            this.tmrCheckLocation = new Timer(this.components);
            this.SuspendLayout();
            // 
            // tmrCheckLocation
            // 
            this.tmrCheckLocation.Enabled = true;
            this.tmrCheckLocation.Interval = 2000;
            this.tmrCheckLocation.Tick += new EventHandler(this.tmrCheckLocation_Tick);
            // 
            // PagesNatigatorForm
            // 
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.BackColor = Color.FromArgb(5, 100, 100, 100);
            this.ClientSize = new Size(355, 56);
            this.Name = "PagesNatigatorForm";
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = "PagesNatigatorForm";
            this.Load += new EventHandler(this.PagesNatigatorForm_Load);
            this.ResumeLayout(false);
        }
    }
}
