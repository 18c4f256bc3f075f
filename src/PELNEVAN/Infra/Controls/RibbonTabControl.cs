/*
 * Draws a row of tab headers across the top and hosts the selected RibbonTabItem as a child
 * control in the area below. OnPaint lays out each header from scrollOffset, stores its rectangle
 * in the item's Rect and places the two scroll buttons. The mouse handlers hit-test against those
 * stored rectangles, so hit-testing follows the last paint. Collection events wire and unwire
 * items, and selection handlers keep one tab selected. A scroll click shifts scrollOffset at once,
 * and after a delay a faster timer repeats the shift until mouse-up.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;


namespace PELNEVAN.Infra.Controls
{
    [Designer(typeof(TabControlDesigner))]
    public class RibbonTabControl : RibbonBaseControl
    {
        /// <summary>
        /// Side length in pixels of the square image slot, changed through TabImageSize. A tab with
        /// an image grows by this value plus TAB_IMAGE_MARGIN.
        /// </summary>
        private int TAB_IMAGE_SIZE = 16;
        private const int TAB_IMAGE_MARGIN = 3;
        /// <summary>
        /// Pixels that scrollOffset moves per click or per auto-scroll tick. With the 20 ms repeat
        /// interval that is about 500 pixels per second.
        /// </summary>
        private const int AUTO_SCROLL_STEP = 10;
        /// <summary>
        /// Width of each scroll button. The right-edge button is placed at Width - 16, one pixel
        /// further in than this width.
        /// </summary>
        private const int SCROLL_WIDTH = 15;

        /// <summary>
        /// One-shot 500 ms delay armed by a scroll click. When it fires it starts tmrAutoScroll, so
        /// a click released sooner scrolls one step only.
        /// </summary>
        private Timer tmrAutoScrollDelay = null;
        private Timer tmrAutoScroll = null;
        /// <summary>
        /// -1 while the right-edge button is held, 1 while the left-edge button is held, 0
        /// otherwise. tmrAutoScroll_Tick reads it and OnMouseUp resets it.
        /// </summary>
        private int autoScrollDirection = 0;

        /// <summary>
        /// Drawn at the right edge when the tabs run past the control width; clicking it lowers
        /// scrollOffset. Its rect is emptied at the start of every paint, so Width &gt; 0 means it
        /// was shown in the last paint.
        /// </summary>
        private ScrollItem leftScroll = null;
        /// <summary>
        /// Drawn at the left edge only while scrollOffset is negative; clicking it moves the tabs
        /// back toward offset 0.
        /// </summary>
        private ScrollItem rightScroll = null;

        /// <summary>
        /// Horizontal shift applied to the first header, 0 or below. For example, -30 draws the
        /// first tab 30 pixels left of leftMargin.
        /// </summary>
        private int scrollOffset = 0;

        private Color selectedForeColor = Color.FromArgb(0, 114, 198);
        private Color hoverdForeColor = Color.FromArgb(0, 114, 198);
        private Color borderColor = Color.FromArgb(212, 212, 212);
        private Color backcolor = Color.Transparent;

        /// <summary>
        /// Height of the header strip. Headers span y from itemTopMargin to itemTopMargin +
        /// itemHeight, and the hosted tab content starts just below.
        /// </summary>
        private int itemHeight = 25;
        /// <summary>
        /// Floor for a header's width before the image slot is added, so a tab with empty text is
        /// still 50 pixels wide.
        /// </summary>
        private int minItemWidth = 50;
        private int itemMargin = 3;

        private int leftMargin = 0;
        private int textMargin = 10;
        private int itemTopMargin = 10;
        private bool drawTabBorder = true;
        private CharacterCasing casing = CharacterCasing.Normal;

        /// <summary>
        /// The tab last selected by a click, SelectedTab or a SelectedChanged notification. OnPaint
        /// decides which content to host from each item's Selected flag instead.
        /// </summary>
        private RibbonTabItem selectedTab = null;
        private Font tabfont = new Font("Segoe UI Semibold", 11);

        private RibbonTabItemCollection items = null;

        internal event ItemEventHandler<RibbonTabItem> ItemAdded;

        public RibbonTabControl()
        {
            // OnPaintBackground is empty and OnPaint fills the whole client area itself, so double
            // buffering is what keeps each repaint from flickering.
            this.SetStyle(ControlStyles.DoubleBuffer, true);

            leftScroll = new ScrollItem();
            leftScroll.img = Fences.Properties.Resources.black_right_triangle;
            // Hover and MouseDown changes on either button raise Changed, which repaints the whole
            // control.
            leftScroll.Changed += new EventHandler(scroll_Changed);

            rightScroll = new ScrollItem();
            rightScroll.img = Fences.Properties.Resources.black_left_triangle;
            rightScroll.Changed += new EventHandler(scroll_Changed);

            // Added items get sized and wired, a removing item hands its selection to a neighbour,
            // and removed items are unwired and taken out of Controls.
            items = new RibbonTabItemCollection(this);
            items.ItemAdded += new ItemEventHandler<RibbonTabItem>(items_ItemAdded);
            items.ItemRemoving += new ItemEventHandler<RibbonTabItem>(items_ItemRemoving);
            items.ItemRemoved += new ItemEventHandler<RibbonTabItem>(items_ItemRemoved);
            items.ItemsCleared += new EventHandler(items_ItemsCleared);

            // Both timers start disabled; only a scroll-button click arms the delay timer.
            tmrAutoScrollDelay = new Timer();
            tmrAutoScrollDelay.Interval = 500;
            tmrAutoScrollDelay.Tick += new EventHandler(tmrAutoScrollDelay_Tick);
            tmrAutoScrollDelay.Enabled = false;

            tmrAutoScroll = new Timer();
            tmrAutoScroll.Interval = 20;
            tmrAutoScroll.Tick += new EventHandler(tmrAutoScroll_Tick);
            tmrAutoScroll.Enabled = false;
        }

        [DefaultValue(typeof(Font), "Segoe UI Semibold, 11pt")]
        public virtual Font TabFont
        {
            get { return tabfont; }
            set
            {
                if (tabfont != value)
                {
                    tabfont = value;
                    this.Invalidate();
                }
            }
        }

        [DefaultValue(16)]
        public int TabImageSize
        {
            get
            {
                return TAB_IMAGE_SIZE;
            }
            set
            {
                if (TAB_IMAGE_SIZE != value)
                {
                    TAB_IMAGE_SIZE = value;
                    this.Invalidate();
                }
            }
        }

        [
            Category("Items"),
            Description("Items Collection"),
            Browsable(true),
            Localizable(true),
            DesignerSerializationVisibility(DesignerSerializationVisibility.Content)
        ]
        public RibbonTabItemCollection Items
        {
            get { return items; }
        }

        [
            DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden),
            Browsable(false),
            EditorBrowsable(EditorBrowsableState.Never)
        ]
        public RibbonTabItem SelectedTab
        {
            get
            {
                return selectedTab;
            }
            // A null value is ignored, so this setter cannot clear the selection and the current
            // tab stays selected.
            set
            {
                if (selectedTab != value)
                {
                    if (value != null)
                    {
                        selectedTab = value;
                        value.Selected = true;
                    }
                }
            }
        }

        [DefaultValue(typeof(Color), "212, 212, 212")]
        public Color BorderColor
        {
            get { return borderColor; }
            // Stores the colour without a repaint, so it shows on the next paint.
            set { borderColor = value; }
        }


        [DefaultValue(typeof(Color), "0, 114, 198")]
        public Color SelectedForeColor
        {
            get
            {
                return selectedForeColor;
            }
            set
            {
                if (selectedForeColor != value)
                {
                    selectedForeColor = value;
                    this.Invalidate();
                }
            }
        }


        [DefaultValue(typeof(Color), "0, 114, 198")]
        public Color HoverdForeColor
        {
            get
            {
                return hoverdForeColor;
            }
            set
            {
                if (hoverdForeColor != value)
                {
                    hoverdForeColor = value;
                    this.Invalidate();
                }
            }
        }


        [DefaultValue(typeof(CharacterCasing), "Normal")]
        public CharacterCasing CharacterCasing
        {
            get
            {
                return casing;
            }
            set
            {
                if (casing != value)
                {
                    casing = value;
                    this.Invalidate();
                }
            }
        }


        [DefaultValue(true)]
        public bool DrawTabBorder
        {
            get { return drawTabBorder; }
            set
            {
                if (drawTabBorder != value)
                {
                    drawTabBorder = value;
                    this.Invalidate();
                }
            }
        }


        public override Color BackColor
        {
            get { return base.BackColor; }
            set { base.BackColor = value; }
        }


        [DefaultValue(10)]
        public int TopMargin
        {
            get
            {
                return itemTopMargin;
            }
            set
            {
                if (itemTopMargin != value)
                {
                    itemTopMargin = value;
                    this.Invalidate();
                }
            }
        }


        /// <summary>
        /// Scroll-button placement and the hosted content size depend on the client size, so every
        /// resize repaints.
        /// </summary>
        protected override void OnSizeChanged(EventArgs e)
        {
            base.OnSizeChanged(e);
            this.Invalidate();
        }


        /// <summary>
        /// Scroll buttons take precedence over headers. While a button is hovered, tab hover flags
        /// keep their previous values. Button hover changes repaint through Changed; tabs repaint
        /// only if a flag actually flipped.
        /// </summary>
        protected override void OnMouseMove(MouseEventArgs e)
        {
            bool ret = false;

            // The Width > 0 test skips a button that the last paint did not draw, because its rect
            // is then empty.
            if ((rightScroll.Width > 0) && IsPointInRect(e.Location, rightScroll.rect))
            {
                rightScroll.Hover = true;
                leftScroll.Hover = false;
            }
            else if ((leftScroll.Width > 0) && IsPointInRect(e.Location, leftScroll.rect))
            {
                leftScroll.Hover = true;
                rightScroll.Hover = false;
            }
            else
            {
                leftScroll.Hover = false;
                rightScroll.Hover = false;
                if ((items != null) && (items.Count > 0))
                {
                    for (int i = 0; i < items.Count; i++)
                    {
                        if (IsPointInRect(e.Location, items[i].Rect))
                        {
                            if (!items[i].hoverd)
                            {
                                items[i].hoverd = true;
                                ret = true;
                            }
                        }
                        else
                        {
                            if (items[i].hoverd)
                            {
                                items[i].hoverd = false;
                                ret = true;
                            }
                        }
                    }
                }
            }

            if (ret)
            {
                this.Invalidate();
            }

            base.OnMouseMove(e);
        }


        protected override void OnMouseDown(MouseEventArgs e)
        {
            bool ret = false;

            // Only the left button acts. With a single tab, any left click anywhere selects it,
            // even one outside its header.
            if ((items != null) && (items.Count > 0) && (e.Button == MouseButtons.Left))
            {
                //Only a single tab, select first tab
                if (items.Count == 1) items[0].Selected = true;

                // Buttons are tested before headers because each button is drawn on top of the
                // headers at the strip's edges.
                if ((rightScroll.Width > 0) && IsPointInRect(e.Location, rightScroll.rect))
                {
                    OnScrollRighClicked(e.Location);
                }
                else if ((leftScroll.Width > 0) && IsPointInRect(e.Location, leftScroll.rect))
                {
                    OnScrollLeftClicked(e.Location);
                }
                else
                {
                    //Multiple tabs, get selected
                    if (items.Count > 1)
                    {
                        RibbonTabItem tb = null;

                        // Clicking the tab that is already selected leaves tb null, so nothing
                        // changes and no repaint follows.
                        for (int i = 0; i < items.Count; i++)
                        {
                            if (IsPointInRect(e.Location, items[i].Rect))
                            {
                                if (!items[i].Selected)
                                {
                                    tb = items[i];
                                    tb.Selected = true;
                                    selectedTab = tb;
                                    ret = false;
                                    // Refresh repaints at once, before DisableAllBut clears the
                                    // other tabs. ret is then set from DisableAllBut's result.
                                    this.Refresh();
                                    break;
                                }
                            }
                        }

                        // DisableAllBut returns true only if it cleared another tab's Selected
                        // flag, which triggers the Invalidate below.
                        if (tb != null) ret = DisableAllBut(tb);
                    }
                }
            }

            if (ret)
            {
                this.Invalidate();
            }

            base.OnMouseDown(e);
        }


        protected override void OnMouseLeave(EventArgs e)
        {
            // Leaving the control clears all hover state. Button changes repaint through Changed,
            // and tab changes repaint through ret.
            bool ret = false;

            rightScroll.Hover = false;
            leftScroll.Hover = false;

            if ((items != null) && (items.Count > 0))
            {
                for (int i = 0; i < items.Count; i++)
                {
                    if (items[i].hoverd)
                    {
                        items[i].hoverd = false;
                        ret = true;
                    }
                }
            }

            if (ret)
            {
                this.Invalidate();
            }

            base.OnMouseLeave(e);
        }


        protected override void OnMouseUp(MouseEventArgs e)
        {
            // Any mouse-up ends auto-scroll in both directions and drops the pressed look of both
            // buttons.
            tmrAutoScrollDelay.Enabled = false;
            tmrAutoScroll.Enabled = false;
            autoScrollDirection = 0;

            rightScroll.MouseDown = false;
            leftScroll.MouseDown = false;

            base.OnMouseUp(e);
        }


        /// <summary>
        /// Left empty so the background is not erased separately; OnPaint fills the client area
        /// itself.
        /// </summary>
        protected override void OnPaintBackground(PaintEventArgs e) { }


        protected override void OnPaint(PaintEventArgs e)
        {
            // Layout and drawing happen in one pass here. The Rect values stored on the items and
            // the scroll-button rects are what every hit test later uses.
            Color back = GetBackColor();
            Brush brush = new SolidBrush(back);
            e.Graphics.FillRectangle(brush, this.ClientRectangle);

            // Emptying both rects makes Width read 0 unless the matching condition below draws
            // that button this time.
            leftScroll.rect = Rectangle.Empty;
            leftScroll.backColor = back;
            leftScroll.borderColor = borderColor;

            rightScroll.rect = Rectangle.Empty;
            rightScroll.backColor = back;
            rightScroll.borderColor = borderColor;

            if ((items != null) && (items.Count > 0) && this.ClientRectangle.Width > 0 && this.ClientRectangle.Height > 0)
            {
                Pen p = new Pen(borderColor);
                // Border along the bottom edge of the control.
                e.Graphics.DrawLine(p, 0, this.Height - 1, this.Width, this.Height - 1);

                // curx walks left to right. With scrollOffset -30 and leftMargin 0, the first
                // header starts at x = -30.
                int curx = scrollOffset + leftMargin;
                RibbonTabItem selectedItem = null;

                for (int i = 0; i < items.Count; i++)
                {
                    string s = items[i].Text;

                    if (casing == CharacterCasing.Lower)
                    {
                        s = s.ToLower();
                    }
                    else if (casing == CharacterCasing.Upper)
                    {
                        s = s.ToUpper();
                    }

                    Rectangle imgRect = Rectangle.Empty;
                    Rectangle txtRect = Rectangle.Empty;
                    // With empty text or a null tabfont, txtRect keeps width 0. width is then 2 *
                    // textMargin = 20, which is raised to minItemWidth 50.
                    SizeF txtSize = new SizeF(50, itemHeight);
                    Font txtFt = tabfont != null ? tabfont : this.Font;

                    if (!string.IsNullOrEmpty(s) && tabfont != null)
                    {
                        txtSize = e.Graphics.MeasureString(s, txtFt);
                        txtRect.Width = (int)txtSize.Width + 1;
                        txtRect.Height = itemHeight;
                        // Centres the text vertically in the header. With itemTopMargin 10,
                        // itemHeight 25 and a measured height of 20, Y = 10 + 2 = 12.
                        txtRect.Y = itemTopMargin + (itemHeight - (int)txtSize.Height) / 2;
                    }

                    // A measured width of 40.3 gives txtRect.Width 41, so width = 41 + 20 = 61.
                    int width = txtRect.Width + textMargin * 2;

                    if (width < minItemWidth) width = minItemWidth;

                    if (items[i].Image != null)
                    {
                        // The image slot widens the header from 61 to 61 + 16 + 3 = 80.
                        width += TAB_IMAGE_SIZE + TAB_IMAGE_MARGIN;
                        imgRect.Width = TAB_IMAGE_SIZE;
                        imgRect.Height = TAB_IMAGE_SIZE;
                        imgRect.Y = itemTopMargin + (itemHeight - TAB_IMAGE_SIZE) / 2;
                    }

                    // centertp is the width of the content group: image, gap and text. Here it is
                    // 41 + 19 = 60, so margin = (80 - 60) / 2 = 10, the image sits at curx + 10
                    // and the text at curx + 29.
                    int centertp = 0;

                    if (txtRect.Width > 0)
                    {
                        centertp += txtRect.Width;
                    }

                    if (imgRect.Width > 0)
                    {
                        centertp += (imgRect.Width + TAB_IMAGE_MARGIN);
                    }

                    int margin = (width - centertp) / 2;

                    if (items[i].Image != null)
                    {
                        imgRect.X = curx + margin;
                        txtRect.X = imgRect.Right + TAB_IMAGE_MARGIN;
                    }
                    else
                    {
                        txtRect.X = curx + margin;
                    }

                    items[i].lineColor = borderColor;

                    Color fColor = this.ForeColor;

                    // The selected colour takes priority over the hover colour.
                    if (items[i].Selected)
                    {
                        fColor = selectedForeColor;
                    }
                    else if (items[i].hoverd)
                    {
                        fColor = hoverdForeColor;
                    }
                    else
                    {
                        fColor = this.ForeColor;
                    }

                    Rectangle rect = new Rectangle(curx, itemTopMargin, width, itemHeight);

                    items[i].Rect = rect;

                    if (rect.Width > 0)
                    {
                        // When DrawTabBorder is false, the border is drawn only on the selected
                        // tab.
                        items[i].OnPaintTab(e.Graphics, imgRect, txtRect, txtFt, fColor, s, drawTabBorder || items[i].Selected);
                    }

                    // The next header starts itemMargin after this one. At loop end curx is the
                    // last tab's right edge plus itemMargin, which feeds the overflow test.
                    curx = items[i].Rect.Right + itemMargin;

                    if (items[i].Selected)
                    {
                        selectedItem = items[i];
                    }
                    else
                    {
                        // Every unselected item's content is hidden on each paint; only the
                        // selected item is positioned and added below.
                        items[i].Visible = false;
                    }
                }

                //Border
                if (selectedItem != null)
                {
                    // Underlines the strip on both sides of the selected header and leaves a gap
                    // beneath it, so that tab opens onto its content.
                    if (selectedItem.Rect.X > 0)
                    {
                        e.Graphics.DrawLine(p, 0, itemTopMargin + itemHeight - 1, selectedItem.Rect.X, itemTopMargin + itemHeight - 1);
                    }

                    if (this.Width - selectedItem.Rect.Right > 0)
                    {
                        e.Graphics.DrawLine(p, selectedItem.Rect.Right, itemTopMargin + itemHeight - 1, this.Width, itemTopMargin + itemHeight - 1);
                    }

                    // Content sits one pixel in from the left, just below the strip, and is 2
                    // pixels narrower than the client area. The anchors keep it sized when the
                    // control resizes between paints.
                    selectedItem.Location = new Point(1, itemTopMargin + itemHeight + 1);
                    selectedItem.Size = new Size(this.ClientRectangle.Width - 2, this.ClientRectangle.Height - (itemTopMargin + itemHeight + 2));
                    selectedItem.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;

                    // Added on the first paint that finds it selected. It then stays in Controls,
                    // hidden when unselected, until it is removed from the collection.
                    if (!this.Controls.Contains(selectedItem))
                    {
                        this.Controls.Add(selectedItem);
                    }
                }

                //Scroll
                if (curx > this.Width)
                {
                    // The overflow test includes the trailing itemMargin, so the button appears
                    // once the last tab plus 3 pixels passes the control's width.
                    leftScroll.rect = new Rectangle(this.Width - 16, itemTopMargin, SCROLL_WIDTH, itemHeight - 1);
                    leftScroll.Paint(e.Graphics);
                }

                // Shown whenever the tabs are shifted left, drawn at leftMargin over the first
                // visible header.
                if (scrollOffset < 0)
                {
                    rightScroll.rect = new Rectangle(leftMargin, itemTopMargin, SCROLL_WIDTH, itemHeight - 1);
                    rightScroll.Paint(e.Graphics);
                }

                // The pen exists only inside this branch, so it is disposed here; the brush is
                // disposed after the branch.
                p.Dispose();
            }
            brush.Dispose();
        }


        /// <summary>
        /// Moves the tabs left by one step at once, then arms the delay timer. No lower bound is
        /// applied: auto-scroll stops once a paint no longer shows this button, that is, once the
        /// last tab no longer overflows.
        /// </summary>
        private void OnScrollLeftClicked(Point point)
        {
            leftScroll.MouseDown = true;
            scrollOffset -= AUTO_SCROLL_STEP;
            autoScrollDirection = -1;
            tmrAutoScrollDelay.Enabled = true;
            this.Invalidate();
        }

        /// <summary>
        /// Clamps at 0 and starts no auto-scroll there. For example, -5 + 10 = 5 becomes 0, since
        /// nothing more lies to the left.
        /// </summary>
        private void OnScrollRighClicked(Point point)
        {
            rightScroll.MouseDown = true;
            scrollOffset += AUTO_SCROLL_STEP;
            if (scrollOffset > 0)
            {
                scrollOffset = 0;
            }
            else
            {
                autoScrollDirection = 1;
                tmrAutoScrollDelay.Enabled = true;
            }
            this.Invalidate();
        }


        /// <summary>
        /// Unselects every tab except tb and reports whether any flag changed. It relies on
        /// reference identity, so tb must be an item of this collection.
        /// </summary>
        private bool DisableAllBut(RibbonTabItem tb)
        {
            bool ret = false;

            for (int i = 0; i < items.Count; i++)
            {
                if (items[i] != tb)
                {
                    if (items[i].Selected)
                    {
                        items[i].Selected = false;
                        ret = true;
                    }
                }
            }

            return ret;
        }


        /// <summary>
        /// Walks up the parent chain to the first non-transparent background. A transparent control
        /// in a transparent panel on a white form gets white. If every ancestor is transparent,
        /// SystemColors.Window is used.
        /// </summary>
        private Color GetBackColor()
        {
            if (this.BackColor == Color.Transparent)
            {
                Control ctl = this;

                while (ctl != null && ctl.BackColor == Color.Transparent)
                {
                    ctl = ctl.Parent;
                }

                if ((ctl != null) && (ctl.BackColor != Color.Transparent))
                {
                    return ctl.BackColor;
                }
                else
                {
                    return SystemColors.Window;
                }
            }
            else
            {
                return this.BackColor;
            }
        }


        public virtual RibbonTabItem GetTabAtPoint(Point point)
        {
            // A point over a visible scroll button returns null even if a header lies beneath it,
            // matching how clicks are routed. Header rects come from the last paint.
            if ((rightScroll.Width > 0) && IsPointInRect(point, rightScroll.rect))
            {
            }
            else if ((leftScroll.Width > 0) && IsPointInRect(point, leftScroll.rect))
            {
            }
            else
            {
                if ((items != null) && (items.Count > 0))
                {
                    for (int i = 0; i < items.Count; i++)
                    {
                        if (IsPointInRect(point, items[i].Rect))
                        {
                            return items[i];
                        }
                    }
                }
            }

            return null;
        }


        public virtual RibbonTabItem GetTabAtPoint(int x, int y)
        {
            return GetTabAtPoint(new Point(x, y));
        }


        private void scroll_Changed(object sender, EventArgs e)
        {
            this.Invalidate();
        }


        /// <summary>
        /// Runs every 20 ms once the delay has passed, moving one step per tick and repainting. It
        /// disables itself when direction is 0 or when the last paint did not draw the button for
        /// the current direction.
        /// </summary>
        private void tmrAutoScroll_Tick(object sender, EventArgs e)
        {
            if (autoScrollDirection < 0)
            {
                if (leftScroll.Width > 0)
                {
                    scrollOffset -= AUTO_SCROLL_STEP;
                    this.Invalidate();
                }
                else
                {
                    tmrAutoScroll.Enabled = false;
                }
            }
            else if (autoScrollDirection > 0)
            {
                if (rightScroll.Width > 0)
                {
                    scrollOffset += AUTO_SCROLL_STEP;
                    this.Invalidate();
                }
                else
                {
                    tmrAutoScroll.Enabled = false;
                }
            }
            else
            {
                tmrAutoScroll.Enabled = false;
            }
        }


        private void tmrAutoScrollDelay_Tick(object sender, EventArgs e)
        {
            // The delay is one-shot: it disables itself and hands over to the repeat timer. A
            // mouse-up before 500 ms disables it first, so a short click moves one step.
            tmrAutoScrollDelay.Enabled = false;
            tmrAutoScroll.Enabled = true;
        }


        private void items_ItemRemoving(object sender, RibbonTabItem item)
        {
            if (item != null)
            {
                // Runs while the item is still in the collection, so index is its current
                // position. A sole item, at index 0 with Count 1, matches no branch, and no tab is
                // selected.
                int index = items.IndexOf(item);

                // index > 0 keeps a sole item from indexing -1.
                if (items.Count - 1 == index && index > 0)
                {
                    // Removing the last of three tabs (index 2) selects index 1.
                    items[index - 1].Selected = true;
                }
                else if (items.Count - 1 > index)
                {
                    // Removing index 0 of three selects index 1, the tab that then takes its
                    // place.
                    items[index + 1].Selected = true;
                }
                else if (items.Count > 1)
                {
                    items[1].Selected = true;
                }
            }
        }

        private void items_ItemsCleared(object sender, EventArgs e)
        {
            // Only repaints; the per-item handlers and child controls are left as they are.
            this.Invalidate();
        }

        private void items_ItemRemoved(object sender, RibbonTabItem item)
        {
            if (item != null)
            {
                this.Controls.Remove(item);

                // Unsubscribing with new delegate instances works because delegate equality
                // compares the target and the method.
                item.Changed -= new EventHandler(item_Changed);
                item.SelectedChanged -= new EventHandler(item_SelectedChanged);
            }
        }

        private void items_ItemAdded(object sender, RibbonTabItem item)
        {
            if (item != null)
            {
                // Fills the area below the strip at full client width. OnPaint later moves the
                // selected item one pixel in and makes it 2 pixels narrower.
                item.Location = new Point(0, itemTopMargin + itemHeight + 1);
                item.Size = new Size(this.ClientRectangle.Width, this.ClientRectangle.Height - (itemTopMargin + itemHeight + 1));
                item.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;

                // These subscriptions are the ones items_ItemRemoved detaches.
                item.Changed += new EventHandler(item_Changed);
                item.SelectedChanged += new EventHandler(item_SelectedChanged);

                OnItemAdded(sender, item);
            }
        }

        private void OnItemAdded(object sender, RibbonTabItem item)
        {
            // Re-raises the collection's notification with the control itself as the sender.
            if (ItemAdded != null)
            {
                ItemAdded(this, item);
            }
        }

        private void item_SelectedChanged(object sender, EventArgs e)
        {
            if (sender is RibbonTabItem)
            {
                RibbonTabItem tb = sender as RibbonTabItem;

                // A tab reporting selection becomes selectedTab and every other tab is unselected.
                // A tab reporting deselection only causes a repaint.
                if (tb.Selected)
                {
                    if (selectedTab != tb)
                    {
                        selectedTab = tb;
                    }

                    if ((items != null) && (items.Count > 0))
                    {
                        for (int i = 0; i < items.Count; i++)
                        {
                            if (items[i] != tb)
                            {
                                items[i].Selected = false;
                            }
                        }
                    }
                }
            }

            this.Invalidate();
        }

        private void item_ParentChanged(object sender, EventArgs e)
        {

        }

        private void item_LocationChanged(object sender, EventArgs e)
        {
            if (sender is RibbonTabItem)
            {
                RibbonTabItem item = sender as RibbonTabItem;

                item.Location = new Point(0, itemTopMargin + itemHeight + 1);
                item.Size = new Size(this.ClientRectangle.Width, this.ClientRectangle.Height - (itemTopMargin + itemHeight + 1));
            }
        }

        private void item_Changed(object sender, EventArgs e)
        {
            if (sender is RibbonTabItem)
            {
                // Repaints only the changed item's header area from the last paint; a sender of
                // any other type repaints everything.
                this.Invalidate(((RibbonTabItem)sender).Rect);
            }
            else
            {
                this.Invalidate();
            }
        }

        /// <summary>
        /// State and drawing for one scroll button. OnPaint sets its rect and base colours on every
        /// paint, and the control's mouse handlers set Hover and MouseDown.
        /// </summary>
        private class ScrollItem
        {
            internal Color hoverBackColor = Color.FromArgb(205, 230, 247);
            internal Color hoverBorderColor = Color.FromArgb(146, 192, 224);

            internal Color clickBackColor = Color.FromArgb(146, 192, 224);
            internal Color clickBorderColor = Color.FromArgb(42, 141, 212);

            internal Color backColor = Color.Transparent;
            internal Color borderColor = Color.Transparent;

            private bool hovered = false;
            private bool mouseDown = false;

            internal Rectangle rect = Rectangle.Empty;
            internal Image img = null;

            internal event EventHandler Changed;

            internal void Paint(Graphics e)
            {
                // An empty rect draws nothing, so a button whose rect was reset this paint stays
                // invisible.
                if ((e != null) && (rect.Width > 0) && (rect.Height > 0))
                {
                    Color bk = backColor;
                    Color bd = borderColor;

                    if (hovered)
                    {
                        bk = hoverBackColor;
                        bd = hoverBorderColor;
                    }

                    // Checked after hover, so the pressed colours win while the button is held.
                    if (mouseDown)
                    {
                        bk = clickBackColor;
                        bd = clickBorderColor;
                    }

                    using (Brush brs = new SolidBrush(bk))
                    {
                        e.FillRectangle(brs, rect);

                        if (img != null)
                        {
                            // The arrow is drawn at a fixed 9x9, centred and one pixel lower. In a
                            // 15x24 rect it lands 3 pixels from the left and 7 + 1 = 8 pixels from
                            // the top.
                            Size size = new Size(9, 9);
                            RectangleF imgRect = new RectangleF(rect.X + (rect.Width - size.Width) / 2, rect.Y + (rect.Height - size.Height) / 2 + 1, size.Width, size.Height);
                            e.DrawImage(img, imgRect);
                        }
                    }

                    using (Pen p = new Pen(bd))
                    {
                        e.DrawRectangle(p, rect);
                    }
                }
            }


            internal int Width
            {
                // Width of the rect from the last paint; 0 means the button is hidden.
                get { return rect.Width; }
            }


            internal bool Hover
            {
                get
                {
                    return hovered;
                }
                set
                {
                    // Changed is raised only on a real change, so mouse moves over the same button
                    // do not keep repainting.
                    if (hovered != value)
                    {
                        hovered = value;
                        OnChanged();
                    }
                }
            }

            internal bool MouseDown
            {
                get
                {
                    return mouseDown;
                }
                set
                {
                    // Same change check as Hover; OnMouseUp clears this on both buttons.
                    if (mouseDown != value)
                    {
                        mouseDown = value;
                        OnChanged();
                    }
                }
            }


            private void OnChanged()
            {
                if (Changed != null)
                {
                    Changed(this, EventArgs.Empty);
                }
            }
        }
    }
}
