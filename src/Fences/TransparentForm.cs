/*
 * Implements a borderless, taskbar-less base form that is drawn as a layered window. Every repaint
 * renders into a cached 32-bit premultiplied bitmap, and UpdateLayeredWindow pushes that bitmap to
 * the screen, so visible changes reach the screen only through PaintWindow.
 * GetResizeMessageByPoint sorts the mouse position into one shared mouseOverType: title-bar move,
 * pin, close, an edge resize, or content. OnMouseDown, OnMouseMove and OnMouseUp then act on that
 * zone to move, resize, pan or flick-scroll the form. A set of WinForms timers drives the collapse
 * animation, fading, flick scrolling, shake detection, tooltip and edit delays, and a 500 ms
 * debounce that flushes queued size and location changes as completed events. Subclasses draw
 * content and react through virtual hooks such as OnPaintContect, OnTitleMouseDown, OnShowText and
 * OnShaked.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace Fences
{
    /// <summary>
    /// 자체 대화 상자 및 메시지 상자, 풍선 도움말 등의 기타 창
    /// 반투명한 타이틀 바를 가진 한 일반적인 형태의 베이스 폼
    /// 타이틀 바는 더블 클릭을하면 펼침 / 축소 및 드래그 - 크기 조절 등의 이벤트를 발생 사용할 수 있도록됩니다.
    /// 또한 비트맵 이미지로 투명도를 유지하기 위해 윈도우를 다시 그리기
    /// </summary>
    public class TransparentForm : Form, ISizeChangable, IScrollParent
    {
        /// <summary>
        /// Used only by LoseFocus, which gives this window's handle foreground status before
        /// sinking it to the bottom of the Z-order.
        /// </summary>
        [DllImport("user32.dll")]
        private static extern bool SetForegroundWindow(IntPtr hwnd);
		/// <summary>
		/// Checked in WndProc so that a close message sent to a top-level instance is dropped
		/// unless Close(true) has set allowClose first.
		/// </summary>
		private static uint WM_CLOSE = 0x0010;
		/// <summary>
		/// Alpha level passed to GraphicsUtils.GetColor for the background, title and caption
		/// colours. It is 255 when fully opaque, tmrFader lowers it step by step to
		/// GraphicsUtils.DEFAULT_FADE_ALPHA_VALUE, and ShouldFade puts it back to 255.
		/// </summary>
		protected int currentFadeLevel = 255;
        private int scrollStartTime = 0;
        /// <summary>
        /// Pixels moved per tmrDragScroll tick during a flick. OnMouseUp sets it from the release
        /// speed and each tick lowers it by one until it reaches zero.
        /// </summary>
        private int scrollStep = 20;
		/// <summary>
		/// Chooses the per-tick alpha decrement in tmrFader_Tick. With NoFade, ShouldFade jumps
		/// straight to the faded level instead of starting the fader.
		/// </summary>
		private FadeSpeed fadeSpeed = FadeSpeed.Fast;

        public TransparentForm()
        {
            InitializeComponent();
            // The scrollbar is created right after InitializeComponent because PaintEx, the mouse
            // handlers and the wheel handler use vScroll without a null check. Its ValueChanged
            // ends in OnScrollChanged, which repaints.
            vScroll = new GSVScrollBar(this);
            vScroll.Visible = true;
            vScroll.ValueChanged += new ScollValueChangeEventHandler(vScroll_ValueChanged);
            // Only controls that exist at construction time are hooked, so controls added later do
            // not trigger repaints on their mouse events.
            AddChildsPaintHandlers(this);
            initialText = this.Text;
        }

		#region base properties
        /// <summary>
        /// Creates the window as a layered window without a parent.
        /// </summary>
        protected override CreateParams CreateParams
        {
            get
            {
                CreateParams cp = base.CreateParams;
                // WS_EX_LAYERED is added only at run time and only for top-level forms, so the
                // designer and forms hosted as child controls keep ordinary painting. Clearing
                // Parent creates the window without an owner.
                if (!this.DesignMode && this.TopLevel)
                {
                    cp.ExStyle = cp.ExStyle | 0x00080000; // WS_EX_LAYERED
                    cp.Parent = IntPtr.Zero;
                }
                return cp;
            }
        }
		protected override void CreateHandle()
		{
			base.CreateHandle();
			
			// Runs after base.CreateHandle because SetWindowTheme needs an existing window handle.
			// It is skipped on systems without visual-style support.
			if (OSFeature.Feature.IsPresent(OSFeature.Themes))
				Fences.Win32.NativeMethods.SetWindowTheme(this.Handle, null, "");
		}
        #endregion

        #region win32 api properties
        private const int WS_EX_TOOLWINDOW = 0x00000080;
        private const int WS_EX_NOACTIVATE = 0x08000000;
        private const int WM_WINDOWPOSCHANGING = 0x0046;
        private const int WM_WINDOWPOSCHANGED = 0x0047;
		#endregion
        /// <summary>
        /// Hooks the mouse events of all child controls so the window is repainted.
        /// </summary>
        /// <param name="control">parent control</param>
        private void AddChildsPaintHandlers(Control control)
        {
            foreach (Control c in control.Controls)
            {
                c.MouseEnter += new EventHandler(childControl_Paint);
                c.MouseLeave += new EventHandler(childControl_Paint);
                c.MouseDown += new MouseEventHandler(childControl_Paint);
                c.MouseUp += new MouseEventHandler(childControl_Paint);
                c.MouseMove += new MouseEventHandler(childControl_Paint);
                // The recursion reaches nested containers, so mouse feedback on any descendant is
                // followed by a repaint of the whole layered bitmap.
                AddChildsPaintHandlers(c);
            }
        }
        protected override void WndProc(ref Message m)
        {
            if (TopLevel)
            {
                // A WM_CLOSE is swallowed here, before any base handling, unless Close(true) set
                // allowClose. OnClosing adds a second guard for closes raised inside WinForms.
                if (m.Msg == WM_CLOSE && !allowClose)
                {
                    return;
                }
                // The paging request message is consumed: base.WndProc is not called for it.
                if (m.Msg == Program.WM_FENCE_PAGING_REQUEST)
                {
                }
                else if (m.Msg == 0x0007 // WM_SETFOCUS
                    || m.Msg == 0x001C // WM_ACTIVATEAPP
                    || m.Msg == 0xC0BD
                    )
                {
                    base.WndProc(ref m);
                    SendFormToBack();
                }
                else
                {
                    base.WndProc(ref m);
                }
            }
            else
            {
                // Instances that are not top level skip the close guard and the focus handling
                // entirely.
                base.WndProc(ref m);
            }
        }

        /// <summary>
        /// The form is shown.
        /// </summary>
        /// <param name="e">Event args</param>
        protected override void OnHandleCreated(EventArgs e)
        {
            base.OnHandleCreated(e);
            SendFormToBack();
        }
        /// <summary>
        /// Should be redunent, but this form is behaving very strange.
        /// so, just to make sure.
        /// </summary>
        /// <param name="e">event args</param>
        protected override void OnActivated(EventArgs e)
        {
            base.OnActivated(e);
            SendFormToBack();
        }
        /// <summary>
        /// Double click on the title bar expands or collapses the form.
        /// </summary>
        /// <param name="e"></param>
        protected override void OnDoubleClick(EventArgs e)
        {
            base.OnDoubleClick(e);

            // The cursor position is read again because EventArgs carries no point. Only the band
            // below 8 px and above headerHeight (25 by default) counts as the title bar, which
            // leaves the top edge to the resize zone.
            Point p = this.PointToClient(Control.MousePosition);
            if (p.Y > 8 && p.Y < headerHeight)
            {
                if (collapsed)
                {
                    Expand();
                }
                else
                {
                    // A pinned form never collapses from a double click. This path collapses at
                    // once, skipping the 2000 ms tmrCollapseDelay wait that the public Collapse()
                    // uses.
                    if (!Pinned)
                    {
                        Collpase(false);
                    }
                }
            }
        }
        /// <summary>
        /// 마우스 다운 이벤트
        /// 점 7 크기 조정 - 펼침 / 접기 - 고정 창 - 개 - 스크롤 &quot; - 창 드래그 제목 표시 줄 좌우로 앞뒤로이에 대한 응답하도록 지원하는 장소
        /// </summary>
        /// <param name="e"></param>
        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);
            // The tick and point of the press are stored for OnMouseUp, which uses them to measure
            // flick speed. dragScrolling is reset so that only movement during this press can
            // start a flick, and so that any flick still running stops on its next tick.
            lastMouseDownTick = Environment.TickCount;
            lastMouseDownPoint = e.Location;
            dragScrolling = false;

            if (e.Button == MouseButtons.Left)
            {
                // The zone is fixed at press time. OnMouseMove recomputes it only while no button
                // is held, so a drag keeps acting on the zone where it began.
                mouseOverType = GetResizeMessageByPoint(e.Location);
                if (mouseOverType == MouseOverType.Move)
                {
                    OnTitleMouseDown(e);
                }
                else if (mouseOverType == MouseOverType.Pin)
                {
                    // Toggling the pin repaints the pin icon. Unpinning an expanded form with the
                    // global AutoCollapse setting on starts the delayed collapse.
                    Pinned = !Pinned;
                    PaintWindow();
                    if (!Pinned && Common.Fence.AutoCollapse && !collapsed)
                    {
                        Collapse();
                    }
                }
                else if (mouseOverType == MouseOverType.Close && ShowCloseButton)
                {
                    // Close(true) sets allowClose, so both the WndProc guard and the OnClosing
                    // guard let this close through.
                    Close(true);
                }
                else if (mouseOverType <= MouseOverType.BottomRight && mouseOverType >= MouseOverType.Left)
                {
                    // here, the control form is resizing.
                    Fences.Win32.NativeMethods.ReleaseCapture();
                    // The enum values from Left (10) to BottomRight (17) equal the Win32 hit-test
                    // codes HTLEFT to HTBOTTOMRIGHT. Releasing capture and sending
                    // WM_NCLBUTTONDOWN with that code hands the resize loop over to Windows.
                    Fences.Win32.NativeMethods.SendMessage(this.Handle, 0xA1 /* WM_NCLBUTTONDOWN */,      
							new IntPtr((int)mouseOverType), IntPtr.Zero);
                }
                // the mouse needs to be active inside the scroll area
                // the scroll in the big picture is scrolling menu-item not drawing-objects
                else if (vScroll.Visible && GraphicsUtils.IsPointIn(e.Location, vScroll.Rectangle))
                {
                    // scrollMouseDown keeps OnMouseMove from treating this press as a content pan.
                    // A press on the thumb starts a thumb drag, and a press elsewhere on the track
                    // jumps the value to the pointer position.
                    scrollMouseDown = true;

                    // when we drag the scroll
                    if (GraphicsUtils.IsPointIn(e.Location, vScroll.ScrollerRectangle))
                    {
                        scrollerMouseDown = true;
                        lastScrollerDragPoint = e.Location;
                    }
                    else
                    {
                        // straight to that point
                        vScroll.Value = vScroll.GetValueByPosition(e.Location);
                    }
                }
                // lastDragPoint is set on every left press, so both the title-bar move and the
                // content pan in OnMouseMove measure from this point.
                lastDragPoint = e.Location;
            }
        }
        /// <summary>
        /// this form mouse move
        /// </summary>
        /// <param name="e"></param>
        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            Cursor c = Cursors.Default;
            bool mouseDown = e.Button == MouseButtons.Left;

            // when no button is down, we check for resize by mouse position
            if (!mouseDown && enableResize)
            {
                // With no button down, the zone is recomputed only to pick the cursor shape.
                // enableResize is cleared while collapsed, which freezes mouseOverType at its last
                // value until the mouse enters again.
                mouseOverType = GetResizeMessageByPoint(e.Location);
            }
            // when scrolling by dragging the area.
            // this is not drag and drop but a pan
            else if (mouseDown && mouseOverType == MouseOverType.None && !scrollMouseDown)
            {
                // A left drag that began outside every zone pans the content. Each move passes its
                // vertical delta since the last event, e.g. from y 212 to y 200 gives -12, and
                // OnDragScroll adds that to the scroll value and marks dragScrolling.
                int yd = e.Location.Y - lastDragPoint.Y;
                lastDragPoint = e.Location;

                OnDragScroll(yd);
            }
            // when we are scrolling using the scroll
            // scroll slider. (that small slider on the far right or bottom
            else if (scrollMouseDown && scrollerMouseDown)
            {
                // A thumb drag adds the raw pixel delta since the previous move to the scroll
                // value through AddValue.
                int yd = e.Location.Y - lastScrollerDragPoint.Y;
                lastScrollerDragPoint = e.Location;

                vScroll.AddValue(yd);
            }
            else if (mouseDown)
            {
            }

            switch (mouseOverType)
            {
                case MouseOverType.VScroll:
                    // The split cursor shows only when the form has both the mouse and focus,
                    // which matches when PaintEx draws the scrollbar.
                    if (MouseIn && this.Focused)
                    {
                        c = Cursors.HSplit;
                    }
                    break;

                case MouseOverType.Pin:
                    c = Cursors.Hand;
                    break;
                case MouseOverType.Close:
                    c = Cursors.Hand;
                    break;
                case MouseOverType.Move:

                    c = Cursors.SizeAll;

                    // mouse is down, move this form
                    if (mouseDown)
                    {
                        // While the form can be dropped, the plus cursor replaces the move cursor.
                        // The first drag event records the size and the pointer's x offset.
                        if (canBeDropped)
                        {
                            c = dragCursor;

                            if (sizeBeforeDrag == Size.Empty)
                            {
                                sizeBeforeDrag = Size;
                                xOffsetBeforeDrag = e.X;
                            }
                        }
                        else
                        {
                            if (sizeBeforeDrag != Size.Empty)
                            {
                            }
                        }
                        // locationChanging makes GetBitmap skip unforced repaints during the drag.
                        // The form moves by the pointer's delta from lastDragPoint. lastDragPoint
                        // is not updated because the form moves under the pointer, so the
                        // client-relative pointer position returns to about where it was.
                        locationChanging = true;

                        // change form location
                        int x = Location.X + ((e.Location.X - lastDragPoint.X));
                        int y = Location.Y + ((e.Location.Y - lastDragPoint.Y));
                        Location = new Point(x, y);

                        // locationChanged makes OnMouseUp queue and report the final position
                        // once. OnLocationChanging raises LocationChanging on every step.
                        locationChanged = true;
                        OnLocationChanging();
                    }
                    break;

                // resize - north
                case MouseOverType.Top:
                case MouseOverType.Bottom:
                    c = Cursors.SizeNS;
                    break;
                case MouseOverType.Left:
                case MouseOverType.Right:
                    c = Cursors.SizeWE;
                    break;
                case MouseOverType.TopLeft:
                case MouseOverType.BottomRight:
                    c = Cursors.SizeNWSE;
                    break;
                case MouseOverType.TopRight:
                case MouseOverType.BottomLeft:
                    c = Cursors.SizeNESW;
                    break;
            }
            // change cursors according to the mouse position
            this.Cursor = c;
        }
        /// <summary>
        /// mouse wheel event
        /// </summary>
        /// <param name="e">event args</param>
        protected override void OnMouseWheel(MouseEventArgs e)
        {
            base.OnMouseWheel(e);
            // Wheel input is ignored unless MouseIn is set. Only the direction matters: each wheel
            // event moves one vScroll.ScrollStep, whatever the size of Delta.
            if (MouseIn)
            {
                if (e.Delta > 0)
                {
                    vScroll.Value -= vScroll.ScrollStep;
                }
                else
                {
                    vScroll.Value += vScroll.ScrollStep;
                }
            }
        }
        /// <summary>
        /// Ends scrolling and moving, and starts the flick scroll when the drag was fast.
        /// </summary>
        /// <param name="e"></param>
        protected override void OnMouseUp(MouseEventArgs e)
        {
            base.OnMouseUp(e);

            // here we handle mouse drag scrolling.
            // dragScrollUp - is the direction flag of the drag scroll.
            int yDelta = e.Location.Y - lastMouseDownPoint.Y;
            // The direction comes from the whole press-to-release movement, not from the last move
            // event.
            dragScrollUp = (yDelta < 0);

            if (dragScrolling && yDelta != 0)
            {
                int tickDelta = Environment.TickCount - lastMouseDownTick;
                // A flick needs a release within 400 ms of the press. Speed is pixels per
                // millisecond and the start step is speed times 50. E.g. 120 px in 200 ms gives
                // 0.6 and a step of 30; tmrDragScroll then moves 30, 29, ... down to 1, which
                // covers 465 px.
                if (tickDelta < 400)
                {
                    float speed = (float)Math.Abs(yDelta) / (float)tickDelta;
                    scrollStartTime = Environment.TickCount;
                    scrollStep = (int)(speed * 50);
                    tmrDragScroll.Enabled = true;
                }
                else
                {
                    dragScrolling = false;
                }
            }
            else
            {
                dragScrolling = false;
                if (mouseOverType == MouseOverType.Move)
                {
                    if (theRectangle != Rectangle.Empty)
                    {
                    }
                    theRectangle = Rectangle.Empty;
                }
            }
            // The scroll and move flags are cleared on every release, whatever the button.
            scrollMouseDown = false;
            scrollerMouseDown = false;
            locationChanging = false;

            // After a title drag, the final position is queued under the primary work area and
            // flushed at once through LocationChangedCompleted.
            if (locationChanged)
            {
                locationChanged = false;
                OnLocationChanged(Screen.PrimaryScreen.WorkingArea, Location);
                OnLocationChangedCompleted();
            }
            // Leaving drop mode clears rectDragged and forces a repaint of the normal form.
            CanBeDropped = false;
        }
        /// <summary>
        /// When the mouse enters the bounds.
        /// We start the process of showing the form.
        /// </summary>
        /// <param name="e">Event args</param>
        protected override void OnMouseEnter(EventArgs e)
        {
            base.OnMouseEnter(e);
            // Setting MouseIn stops any pending collapse, expands the form and cancels fading
            // through ToggleShouldFade.
            MouseIn = true;
            // Resizing is turned back on here because the collapse animation turns it off.
            enableResize = true;
            if (Opacity != 1)
            {
            }
        }
        /// <summary>
        /// When the mouse leaves the bounds.
        /// We start the process of hiding the form.
        /// </summary>
        /// <param name="e">Event args</param>
        protected override void OnMouseLeave(EventArgs e)
        {
            base.OnMouseLeave(e);

            // A tooltip that is still waiting for its delay is cancelled.
            tmrToolTipDelay.Enabled = false;

            // WinForms also raises MouseLeave when the pointer moves onto a child control, so
            // MouseIn is cleared only if the pointer is really outside the client area.
            // OnDesktopDCClick calls this with empty args to run the same check.
            Point p = this.PointToClient(Control.MousePosition);
            if (!GraphicsUtils.IsPointIn(p, this.ClientRectangle))
            {
                MouseIn = false;
            }
        }
        /// <summary>
        /// when the drag-drop event enter the form
        /// In order to bring out events much faster, we set the form as if
        /// the mouse pointer is within its bounds.
        /// The reason to do so is that the .Net frame work doesn't track the mouse 
        /// cursor position during drag-drop operations.
        /// </summary>
        /// <param name="drgevent"></param>
        protected override void OnDragEnter(DragEventArgs drgevent)
        {
            base.OnDragEnter(drgevent);
            MouseIn = true;
        }
        /// <summary>
        /// This is part of the work around to make a form behave normally on
        /// drag-drop events. The function would be called when the drag-drop
        /// event leaves the form's bounds. We set the mouse in state to false
        /// so the form would start to fade away.
        /// </summary>
        /// <param name="e"></param>
        protected override void OnDragLeave(EventArgs e)
        {
            base.OnDragLeave(e);
            MouseIn = false;
        }
        /// <summary>
        /// Keeps the form at the bottom of the Z-order and repaints it.
        /// </summary>
        /// <param name="e"></param>
        protected override void OnGotFocus(EventArgs e)
        {
            base.OnGotFocus(e);
            // Even when focused, the form is pushed to HWND_BOTTOM without being activated. The
            // repaint lets PaintEx show the parts that depend on Focused, such as the scrollbar.
            SetFormBottomLevel();
            PaintWindow();
        }

        protected override void OnLostFocus(EventArgs e)
        {
            base.OnLostFocus(e);
            // Repaints so that the parts drawn only while focused disappear.
            PaintWindow();
        }

        protected override void OnLocationChanged(EventArgs e)
        {
            base.OnLocationChanged(e);
            // Moves that happen before the handle exists are ignored, since both painting and
            // shake tracking need a created window.
            if (!this.Created) return;
            if (this.Created) PaintWindow();

            // shake gesture detection
            if (shakePath.Count < 2)
            {
                // The first two positions are recorded unconditionally, which gives a direction to
                // compare later moves against.
                shakePath.Add(Location);
                lastMoveTick = Environment.TickCount;
            }
            else
            {
                // p to p2 is the current horizontal direction. A move that reverses it within 300
                // ms of the last recorded point adds a new turning point. A move that continues
                // the same way slides the last point further. A pause longer than 300 ms restarts
                // the path from the current location.
                Point p = shakePath[shakePath.Count - 2];
                Point p2 = shakePath[shakePath.Count - 1];

                bool xGrow = p2.X > p.X;
                if (xGrow)
                {
                    if (Location.X < p2.X)
                    {
                        if (Environment.TickCount - lastMoveTick > 300)
                        {
                            shakePath.Clear();
                            shakePath.Add(Location);
                        }
                        else
                        {
                            shakePath.Add(Location);
                            lastMoveTick = Environment.TickCount;

                            tmrShakeDelay.Enabled = false;
                            // Disabling and then enabling restarts the 300 ms tmrShakeDelay. With
                            // numShakesForTrigger at 6, the timer is armed only once six points
                            // exist: the two starting points plus four reversals.
                            tmrShakeDelay.Enabled = shakePath.Count >= numShakesForTrigger;
                        }
                    }
                    else if (Location.X > p2.X)
                    {
                        if (Environment.TickCount - lastMoveTick > 300)
                        {
                            shakePath.Clear();
                            shakePath.Add(Location);
                        }
                        else
                        {
                            // A move in the same direction replaces the latest point instead of
                            // adding one, so only turning points count. lastMoveTick is not
                            // refreshed here, so a single sweep longer than 300 ms restarts the
                            // path at its next step.
                            shakePath[shakePath.Count - 1] = Location;
                        }
                    }
                }
                // shaking left
                else
                {
                    if (Location.X > p2.X)
                    {
                        if (Environment.TickCount - lastMoveTick > 300)
                        {
                            shakePath.Clear();
                            shakePath.Add(Location);

                            // Right after the reset the path holds one point, so this leaves the
                            // shake timer off.
                            tmrShakeDelay.Enabled = false;
                            tmrShakeDelay.Enabled = shakePath.Count >= numShakesForTrigger;
                        }
                        else
                        {
                            shakePath.Add(Location);
                            lastMoveTick = Environment.TickCount;

                            tmrShakeDelay.Enabled = false;
                            tmrShakeDelay.Enabled = shakePath.Count >= numShakesForTrigger;
                        }
                    }
                    else if (Location.X < p2.X)
                    {
                        if (Environment.TickCount - lastMoveTick > 300)
                        {
                            shakePath.Clear();
                            shakePath.Add(Location);
                        }
                        else
                        {
                            shakePath[shakePath.Count - 1] = Location;
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Turning points of the current horizontal shake. The last entry follows the sweep in
        /// progress, and the entries before it are reversal points.
        /// </summary>
        private List<Point> shakePath = new List<Point>();
        private int lastMoveTick = 0;
        /// <summary>
        /// Number of recorded points needed before tmrShakeDelay may raise Shaked.
        /// </summary>
        private int numShakesForTrigger = 6;

        protected override void OnVisibleChanged(EventArgs e)
        {
            base.OnVisibleChanged(e);
            if (this.Visible) PaintWindow();
        }

        protected override void OnScroll(ScrollEventArgs se)
        {
            base.OnScroll(se);
            if (this.Created) PaintWindow();
        }
        /// <summary>
        /// Size at the previous OnResize, used to shift the scroll value by the change in height.
        /// </summary>
        private Size szLast = Size.Empty;
        /// <summary>
        /// 크기 조정 이벤트가 발생합니다.
        /// 콘텐츠의 가상 표시 영역을 평가하고 스크롤 바 등을 배치한다.
        /// </summary>
        /// <param name="e"></param>
        protected override void OnResize(EventArgs e)
        {
            // Stopping here and starting again at the end debounces the completed events: they
            // fire only after 500 ms pass with no further resize.
            tmrSizeChangeCompleted.Stop();

            base.OnResize(e);

            // Queues the new size keyed by the primary work area. A later resize overwrites the
            // same entry, so one size per work-area rectangle is reported when the debounce fires.
            OnSizeChanged(Screen.PrimaryScreen.WorkingArea, Size);

            // Sizes are not recorded during or after the collapse animation, so Expand restores
            // the height from before collapsing.
            if (!collapsing && !collapsed)
            {
                sizeBeforeCollpase = Size;
            }

            Point cOrigin = this.PointToScreen(Point.Empty);
            cOrigin.Offset(-this.Left, -this.Top);

            int x = this.ClientRectangle.X;
            int y = this.ClientRectangle.Y;
            int w = this.ClientRectangle.Width;
            int h = this.ClientRectangle.Height;
            // The layout follows the client size: a title strip headerHeight tall, a 16x16 pin 25
            // px in from the right edge and a close icon 5 px in from the left. Both icons are
            // centred vertically, (25 - 16) / 2 = 4, and the body fills the space below the title.
            titleRect = new Rectangle(x,y, w, headerHeight);
            rectPin = new Rectangle(titleRect.Right - 25, (titleRect.Height - 16) / 2, 16, 16);
            rectClose = new Rectangle(titleRect.X + 5, (titleRect.Height - 16) / 2, 16, 16);
            bodyRect = new Rectangle(x, titleRect.Bottom, w, h - titleRect.Bottom);

            // When the content is already scrolled, growing the form by 30 px lowers the scroll
            // value by 30, and shrinking raises it by the same amount.
            if (vScroll != null && vScroll.Visible && vScroll.Value > 0)
            {
                if (szLast != Size.Empty)
                {
                    vScroll.Value -= this.Size.Height - szLast.Height;
                }
            }
            
            szLast = Size;
            // The rounded outline is rebuilt for the new client rectangle, because PaintEx clips
            // to it and draws the border along it.
            SetGraphicsPath();

            tmrSizeChangeCompleted.Start();
        }
        protected override void OnKeyDown(KeyEventArgs e)
        {
            base.OnKeyDown(e);
        }

        protected override void OnClosing(CancelEventArgs e)
        {
            // Closing is cancelled unless Common.CLOSE_ALLOWED or allowClose is set, or Windows is
            // ending the session, which a cancel would hold up.
            if (!Common.CLOSE_ALLOWED)
            {
                if(!allowClose && !(e is FormClosingEventArgs fe && fe.CloseReason == CloseReason.WindowsShutDown)){
                e.Cancel = true;
                }
            }
            base.OnClosing(e);
        }

        private void childControl_Paint(object sender, EventArgs e)
        {
            PaintWindow();
        }

        private void headerSettingsForm_ColorChanged(ColorChooser sender, 
            Color c)
        {
            titleForeColor = c;
            PaintWindow();
        }

        private void backColorToolStripMenuItem_Click(object sender, EventArgs e)
        {
            OnSetBackColor();
        }
        private void titleColorToolStripMenuItem_Click(object sender, EventArgs e)
        {
            OnSetTitleColor();
        }
        /// <summary>
        /// The title text colour is previewed while it is chosen and put back on Cancel.
        /// </summary>
        private void headerSettingsToolStripMenuItem_Click(object sender, EventArgs e)
        {
            Color prevColor = titleForeColor;
            HeaderSettingsForm headerSettingsForm = new HeaderSettingsForm();
            headerSettingsForm.TextColor = prevColor;
            // The ColorChanged handler applies titleForeColor live while the dialog is open. Only
            // a result other than OK rolls it back, so OK keeps whatever colour the handler last
            // applied.
            headerSettingsForm.ColorChanged += this.headerSettingsForm_ColorChanged;
            if (headerSettingsForm.ShowDialog() != DialogResult.OK)
            {
                titleForeColor = prevColor;
                PaintWindow();
            }
            headerSettingsForm.Dispose();
        }
        private void colorChooser_ColorChanged(object sender, Color c)
        {
            BackColor = c;
            PaintWindow();
        }
        private void titleBackColor_ColorChanged(object sender, Color c)
        {
            titleBackColor = c;
            PaintWindow();
        }
        #region timers event handlers

        private void tmrCollapseDelay_Tick(object sender, EventArgs e)
        {
			// One-shot: the delay timer turns itself off, then OnCollapse saves the size and
			// starts the shrinking animation.
			tmrCollapseDelay.Enabled = false; 
			OnCollapse();
        }

        private void tmrCollapse_Tick(object sender, EventArgs e)
        {
            if (this.Height > headerHeight)
            {
                collapsing = true;
                // Each 5 ms tick removes 25 px until only the header is left. E.g. 200 px shrinks
                // over seven ticks, 200, 175, ... 50, 25; a step that would go below headerHeight
                // is clamped to it, and the tick after that stops the timer.
                int decreaseSize = 25;
                if (this.Height - decreaseSize < headerHeight)
                {
                    this.Height = headerHeight;
                }
                else
                {
                    this.Height -= decreaseSize;
                }
                // collapsed is set from the first step. OnResize then stops recording sizes, and
                // MouseIn or Pinned can interrupt the animation through Expand.
                collapsed = true;
				enableResize = false;
                OnSizeChanging();
            }
            else
            {
                // A form that is already shorter than the header is raised to headerHeight, so a
                // collapsed form always shows its whole title bar.
                if (this.Height < headerHeight)
                {
                    this.Height = headerHeight;
                    OnSizeChanging();
                }
                collapsed = true;
				enableResize = false;
                tmrCollapse.Enabled = false;
                collapsing = false;
            }
        }

        private void vScroll_ValueChanged(object sender, int value, int valueBefore)
        {
            OnScrollChanged(value, valueBefore);
        }

        private void tmrShakeDelay_Tick(object sender, EventArgs e)
        {
            // The timer fires only once per arming; the check below uses the path as it stands at
            // this tick.
            tmrShakeDelay.Enabled = false;
            // The path may have been reset between arming and this tick.
            if (shakePath.Count < numShakesForTrigger)
            {
                return;
            }
            OnShaked();
        }
        /// <summary>
        /// sets the current fade level, and also controles the fade speed
        /// </summary>
        /// <param name="sender">event sender</param>
        /// <param name="e">event args</param>
        private void tmrFader_Tick(object sender, EventArgs e)
        {
            // Self re-arming: the timer is disabled first and enabled again only while another
            // step is needed. Fading therefore stops by itself at the floor, or when shouldFade
            // turns false.
            tmrFader.Enabled = false;
            if (currentFadeLevel == 15)
            {
            }
            // Fast lowers alpha by 20, Medium by 15 and Slow by 5 per 10 ms tick. NoFade keeps the
            // default of 20, but ShouldFade never starts the fader in that mode.
            int step = 20;
            switch (fadeSpeed)
            {
                case FadeSpeed.Fast:
                    step = 20;
                    break;
                case FadeSpeed.Medium:
                    step = 15;
                    break;
                case FadeSpeed.Slow:
                    step = 5;
                    break;
            }
            if (currentFadeLevel > GraphicsUtils.DEFAULT_FADE_ALPHA_VALUE
                && shouldFade)
            {
                // From 255 at Fast the levels run 235, 215 and so on, clamped at
                // GraphicsUtils.DEFAULT_FADE_ALPHA_VALUE, with a repaint after each step.
                currentFadeLevel -= step;
                if (currentFadeLevel < GraphicsUtils.DEFAULT_FADE_ALPHA_VALUE)
                    currentFadeLevel = GraphicsUtils.DEFAULT_FADE_ALPHA_VALUE;
                PaintWindow();
                tmrFader.Enabled = true;
            }
        }
        /// <summary>
        /// starts the fade process - once the pre-dalay time is
        /// up
        /// </summary>
        /// <param name="sender">event sender</param>
        /// <param name="e">event args</param>
        private void tmrFaderDelay_Tick(object sender, EventArgs e)
        {
            tmrFaderDelay.Enabled = false;
            // The fader starts 1000 ms after ShouldFade turned on, and any tooltip is hidden as
            // fading begins.
            tmrFader.Start();
            HideToolTip();
        }
        /// <summary>
        /// occurs when the edit dalay time is up.
        /// we list all relevant controls according
        /// to the request, and show edit box if needed.
        /// </summary>
        /// <param name="sender">event sender</param>
        /// <param name="e">event args</param>
        private void tmrEditDelay_Tick(object sender, EventArgs e)
        {
            // The interval is SystemInformation.DoubleClickTime + 50, set in ShowTextRequest. The
            // editor therefore opens only once a double click can no longer complete, unless
            // CancelShowTextRequest stops the timer first.
            tmrEditDelay.Enabled = false;
            // if we put a typed tag on the control we launch the 
            // event for editing the specific object i.e text. so far,
            // it's the only thing that uses this delay timer
            if (tmrEditDelay.Tag is TextEditbleData)
            {
                OnShowText(tmrEditDelay.Tag as TextEditbleData);
            }
            // once the handler has returned, we release the tag again
			tmrEditDelay.Tag = null;
        }
		#endregion timers event handlers

		private void TransparentForm_Load(object sender, EventArgs e)
		{
			this.HScroll = true;
		}

		private void tmrDragScroll_Tick(object sender, EventArgs e)
		{
			// Each tick moves scrollStep pixels in the flick direction and lowers the step by one,
			// so the flick slows down linearly. A new press clears dragScrolling, which ends the
			// flick on the next tick.
			if (dragScrolling && scrollStep > 0)
			{
				if (dragScrollUp)
				{
					vScroll.Value -= scrollStep;
				}
				else
				{
					vScroll.Value += scrollStep;
				}
				scrollStep--;
			}
			else
			{
				tmrDragScroll.Enabled = false;
				dragScrolling = false;
			}
		}

		private void tmrToolTipDelay_Tick(object sender, EventArgs e)
		{
			tmrToolTipDelay.Enabled = false;

			// Null, empty or whitespace-only text shows nothing. Otherwise the tip stays up for
			// toolTipData.Delay ms, which ShowToolTip sets to 5000.
			if (toolTipData != null 
				&& toolTipData.Text != null
				&& toolTipData.Text.Trim().Length > 0)
			{
				toolTip1.Show(toolTipData.Text, this, toolTipData.Location, toolTipData.Delay);
			}
		}

		private void tmrSizeChangeCompleted_Tick(object sender, EventArgs e)
		{
			tmrSizeChangeCompleted.Enabled = false;
			// A hidden form reports nothing, and the queued entries stay for a later flush.
			if (!this.Visible) return;
			// A resize by the left or top edge moves the form too, with no title drag to report it.
			OnLocationChanged(Screen.PrimaryScreen.WorkingArea, Location);
			OnLocationChangedCompleted();
			OnSizeChangedCompleted();
		}
		#region overridable

		/// <summary>
		/// Called when the left mouse button is pressed on the title bar.
		/// </summary>
		/// <param name="e">event args. mouse down related</param>
		protected virtual void OnTitleMouseDown(MouseEventArgs e)
		{
		}
		/// <summary>
		/// dragg scrolling - tilt to scroll function
		/// </summary>
		/// <param name="yDelta"></param>
		protected virtual void OnDragScroll(int yDelta)
		{
			// Adds the raw pointer delta, so dragging down by 12 px raises the value by 12.
			vScroll.Value += yDelta;
			// continue when mouse is up. (push &amp; release)
			dragScrolling = true;
		}
		/// <summary>
        /// Paints the window layered bitmap image
        /// </summary>
        protected virtual void PaintWindow()
        {
            // Default repaints are not forced, so GetBitmap skips them while the form is being
            // dragged by its title.
            PaintWindow(false);
        }
		protected virtual void PaintWindow(bool force)
		{
			PaintWindow(force, this.ClientRectangle);
		}
        protected virtual void PaintWindow(Rectangle rect)
        {
            // A repaint of a given rectangle is always forced.
            PaintWindow(true, rect);
        }
		protected virtual void PaintWindow(bool force, Rectangle rect)
		{
			// Repaints are dropped while suspendLayout is set and once a created form is disposed.
			// A form with zero width or height cannot back a bitmap, so it is skipped as well.
			if (suspendLayout || this.Created && this.IsDisposed ) return;
			if (this.Width <= 0 || this.Height <= 0) return;
			GetBitmap(force, rect);
		}

        /// <summary>
		/// Event part of the  hermetic content painting. this is the abstract event for so. 
        /// Use g for drawing in the conetnt area as a whole.
        /// </summary>
        /// <param name="g">graphics</param>
        protected virtual void OnPaintContect(Graphics g)
        {
        }
		protected virtual void OnLocationChangedCompleted()
		{
            // Takes the same lock as OnLocationChanged so that queuing and flushing do not
            // interleave. One event is raised per queued work-area key, carrying the last position
            // recorded for it, and the queue is cleared even when nobody is subscribed.
            System.Threading.Monitor.Enter(pendingLocationChanges);
            try
            {
                if (LocationChangedCompleted != null)
                {
                    foreach (Rectangle r in pendingLocationChanges.Keys)
                    {
                        LocationChangedCompleted(this, pendingLocationChanges[r], r);
                    }
                }
                pendingLocationChanges.Clear();
            }
            finally
            {
                System.Threading.Monitor.Exit(pendingLocationChanges);
            }
		}
		protected virtual void OnSizeChangedCompleted()
		{
            // Mirrors OnLocationChangedCompleted for sizes: one event per work-area key with its
            // latest size, then the queue is cleared under the same lock.
            System.Threading.Monitor.Enter(pendingSizeChanges);
            try
            {
                if (SizeChangedCompleted != null)
                {
                    foreach (Rectangle r in pendingSizeChanges.Keys)
                    {
                        SizeChangedCompleted(this, pendingSizeChanges[r], r);
                    }
                }
                pendingSizeChanges.Clear();
            }
            finally
            {
                System.Threading.Monitor.Exit(pendingSizeChanges);
            }
			
		}
		protected virtual void OnLocationChanging()
		{
			if (LocationChanging != null)
			{
				LocationChanging(this, EventArgs.Empty);
			}
		}
        protected virtual void OnClickOutside(Point p)
        {

            // The base behaviour drops focus and cancels any pending title edit; an override that
            // skips the base call keeps both.
            LoseFocus();
        }
        #region Show Text
        /// <summary>
        /// Event for showing title editor
        /// </summary>
        /// <see cref="OnShowText"/>
        protected virtual void ShowTextRequest(TextEditbleData data)
        {
            // Disabling first restarts the countdown, so repeated requests keep only the latest
            // data, and the delay runs from the last call.
            tmrEditDelay.Enabled = false;
            tmrEditDelay.Interval = SystemInformation.DoubleClickTime + 50;
            tmrEditDelay.Tag = data;
            tmrEditDelay.Enabled = true;
        }
        /// <summary>
        /// Should called when neede to cancel
        /// </summary>
        protected virtual void CancelShowTextRequest()
        {
            tmrEditDelay.Enabled = false;
            tmrEditDelay.Tag = null;

            // Cancelling also closes an edit box that is already open, not just a pending request.
            Fences.Forms.EditTextBox.Close();
        }

        protected virtual void OnShowText(TextEditbleData data)
        {
        }
        #endregion Show Text
        /// <summary>called when the content area is scolled 
        /// </summary>
        /// <param name="value">new scroll value</param>
        /// <param name="valueBefore">scroll value before changes</param>
        protected virtual void OnScrollChanged(int value, int valueBefore)
        {
            PaintWindow();
        }
        /// <summary>
        /// Called when the form detects the "shaking" gesture.
        /// 
        /// Sub classes may bind this event to expose this event to public.
        /// </summary>
        protected virtual void OnShaked()
        {
			// Exceptions thrown by Shaked subscribers are logged through Common.AddToErrorLog and
			// do not escape the timer tick.
			try
			{
				if (Shaked != null)
				{
					Shaked(this, EventArgs.Empty);
				}
			}catch(Exception ee)
			{
				Common.AddToErrorLog(ee);
			}
		}
		#endregion overridable

		#region interface
		public int HeaderHeight
		{
			get { return headerHeight; }
		}
		public int HeaderMargin
		{
			get { return headerMargin; }
		}
		public FadeSpeed FadeSpeed
		{
			get { return fadeSpeed; }
			// A new speed does not restart a fade already under way; tmrFader_Tick reads the value
			// on its next tick.
			set
			{
				if (fadeSpeed != value)
				{
					fadeSpeed = value;
				}
			}
		}
		#endregion

        

		#region  vars
		/// <summary>
		/// A single scrollbar shared by painting, mouse handling and the wheel, created in the
		/// constructor.
		/// </summary>
		protected GSVScrollBar vScroll;
		private Color colorHeaderFaded = Color.FromArgb(20, 0, 0,0);
        private bool _mouseIn = false;
        /// <summary>
        /// Gets or sets a value indicating wether the form is pinned open.
        /// </summary>
        protected bool Pinned
        {
            get { return _pinned; }
            set
            {
                if (_pinned != value)
                {
                    _pinned = value;
                    // Pinning cancels any collapse in progress and expands at once. Unpinning
                    // changes nothing here; OnMouseDown decides whether to collapse afterwards.
                    if (value)
                    {
                        tmrCollapse.Stop();
                        tmrCollapseDelay.Stop();
                        Expand();
                    }
                }
            }
        }
        /// <summary>
        /// Gets or sets a value indicating wether the mouse pointer
        /// is within its bounds.
        /// </summary>
		protected bool MouseIn
        {
            get { return _mouseIn; }
            set
            {
                if (_mouseIn != value)
                {
                    _mouseIn = value;
                    // ToggleShouldFade runs on every change, so fading follows the pointer when
                    // AutoHideWhenNotActive is set.
                    ToggleShouldFade();
                    if (!_mouseIn)
                    {
                        // Leaving starts the 2000 ms delayed collapse only when the global
                        // Common.Fence.AutoCollapse setting is on, the form is expanded and it is
                        // not pinned.
                        if (Common.Fence.AutoCollapse && !collapsed && !Pinned)
                        {
                            Collapse();
                        }
                        else if (collapsed)
                        {
                            
                        }
                    }
                    else
                    {
                        // the mouse is in, so the form is expanded
                        tmrCollapseDelay.Stop();
                        // Entering stops both collapse timers before expanding, so a half-finished
                        // animation cannot shrink the form again.
                        tmrCollapse.Stop();
                        Expand();
                    }
                }
            }
        }
        /// <summary>
        /// Toggles the flag indicating wether the form should
        /// disappear when mouse loos it inActive.
        /// </summary>
        protected bool ShouldFade
        {
            get { return shouldFade; }
            set
            {
                if (shouldFade != value)
                {
                    shouldFade = value;
                    // A pinned form never fades. Setting true while pinned takes the else branch
                    // and restores full opacity, even though shouldFade stays true.
                    if (shouldFade && !Pinned)
                    {
                        if (fadeSpeed != FadeSpeed.NoFade)
                        {
                            // Fading starts only after tmrFaderDelay's 1000 ms. With NoFade the
                            // level drops straight to the floor alpha and the form repaints once.
                            tmrFaderDelay.Start();
                        }
                        else
                        {
                            currentFadeLevel = GraphicsUtils.DEFAULT_FADE_ALPHA_VALUE;
                            tmrFader.Enabled = false;
                            Application.DoEvents();
                            PaintWindow();
                            HideToolTip();
                        }
                    }
                    else
                    {
                        // Turning fading off, or pinning, restores full alpha at once and stops
                        // both fade timers.
                        currentFadeLevel = 255;
                        tmrFaderDelay.Stop();
                        tmrFader.Stop();
                        Application.DoEvents();
                        PaintWindow();
                    }
                }
            }
        }
        /// <summary>
        /// Gets a value indicating wether the is in the scroll mode
        /// </summary>
        protected bool DragScrolling
        {
            get { return dragScrolling; }
        }
        protected int PageNumber
        {
            get { return pageNumber; }
            set { pageNumber = value; }
        }
        public int CornerRadius
        {
            get { return cornerRadius; }
            set
            {
                if (cornerRadius != value)
                {
                    cornerRadius = value;
                    // The outline path is rebuilt before the repaint because PaintEx clips to
                    // windowPath and draws the border along it.
                    SetGraphicsPath();
                    PaintWindow();
                }
            }
        }
        public Color TitleBackColor
        {
            get { return titleBackColor; }
            set
            {
                // Utils.IsSameColor skips the repaint when the colour has not changed.
                if (!Utils.IsSameColor(titleBackColor, value))
                {
                    titleBackColor = value;
                    PaintWindow();
                }
            }
        }
        public Color TitleForeColor
        {
            get { return titleForeColor; }
            set
            {
                if (!Utils.IsSameColor(titleForeColor, value))
                {
                    titleForeColor = value;
                    PaintWindow();
                }
            }
        }
        public override Color ForeColor
        {
            get { return base.ForeColor; }
            set
            {
                if (!Utils.IsSameColor(base.ForeColor, value))
                {
                    base.ForeColor = value;
                    PaintWindow();
                }
            }
        }
        public override Color BackColor
        {
            get { return base.BackColor; }
            set
            {
                if (!Utils.IsSameColor(base.BackColor, value))
                {
                    base.BackColor = value;
                    PaintWindow();
                }
            }
        }
        /// <summary>
        /// A flag to indicate wether we should use the fading effect or in case
        /// it's not there just hide the form
        /// </summary>
        public bool AutoHideWhenNotActive
        {
            get { return allowFadeWhenNotActive; }
            set
            {
                if (allowFadeWhenNotActive != value)
                {
                    allowFadeWhenNotActive = value;
                    // Fading is re-evaluated at once: turning this on while the pointer is outside
                    // starts the fade delay.
                    ToggleShouldFade();
                }
            }
        }
        /// <summary>
        /// Gets a value indicating wether the form is collapsed or collapsing.
        /// </summary>
        public bool Collapsed
        {
            // Also true during the animation, so callers see the collapse from its first step.
            get { return collapsed || collapsing; }
        }
        /// <summary>
        /// 닫기 버튼에 사용할 수 있도록, 참조 형식을 표시 나타냅니다.
        /// </summary>
        public bool ShowCloseButton
        {
            get { return showCloseButton; }
            set
            {
                if (showCloseButton != value)
                {
                    showCloseButton = value;
                    PaintWindow();
                }
            }
        }
        public bool IsMoving
        {
            // True from the first title-drag step until the next mouse release.
            get { return locationChanging; }
        }
        internal bool CanBeDropped
        {
            get { return canBeDropped; }
            set
            {
                if (canBeDropped != value)
                {
                    canBeDropped = value;
                    // Leaving drop mode clears rectDragged, so GetActualRectangle returns the
                    // whole client area again.
                    if (!canBeDropped)
                    {
                        rectDragged = Rectangle.Empty;
                    }
                    // The repaint is forced because PaintEx draws differently in drop mode, and an
                    // unforced repaint would be skipped during a title drag.
                    PaintWindow(true);
                }
            }
        }
		#endregion

		/// <summary>
		/// Built once from a resource icon and shared by all instances. It replaces the move cursor
		/// while the form can be dropped.
		/// </summary>
		private static Cursor dragCursor = new Cursor(Fences.Properties.Resources.plus_2.GetHicon());
		/// <summary>
		/// Size of the fence image that PaintEx draws centred on the pointer in drop mode.
		/// </summary>
		private static Size dragSize = new Size(30, 30);
		/// <summary>
		/// Set only through Close(bool). While false, WM_CLOSE and OnClosing both block closing,
		/// unless Common.CLOSE_ALLOWED is set or the session is ending.
		/// </summary>
		private bool allowClose = false;
		/// <summary>
		/// While true, PaintWindow returns at once without drawing.
		/// </summary>
		protected bool suspendLayout = false;
        /// <summary>
        /// Re-entrancy guard for GetBitmap: a repaint requested while one is already drawing is
        /// dropped, not queued.
        /// </summary>
        private bool invalidating = false;
        /// <summary>
        /// Keyed by the work-area rectangle at the time of the change, with the latest value for
        /// that key. OnSizeChangedCompleted and OnLocationChangedCompleted flush and clear these
        /// queues.
        /// </summary>
        private Dictionary<Rectangle, Size> pendingSizeChanges = new Dictionary<Rectangle, Size>();
        private Dictionary<Rectangle, Point> pendingLocationChanges = new Dictionary<Rectangle, Point>();
        
        /// <summary>
        /// One shared record: ShowToolTip overwrites it, so only the last request before
        /// tmrToolTipDelay ticks is shown.
        /// </summary>
        private TooTipData toolTipData = new TooTipData();
		private class TooTipData
		{
			public string Text { get; set; }
			public Point Location { get; set; }
			public int Delay { get; set; }
		}
     

		// The height and the margin of the header
        private int headerHeight = 25;
        private int headerMargin = 10;
		private bool showHeader = true;

		private bool showCloseButton = false;
        
		/// <summary>
		/// While set, GetBitmap sends the cached bitmap again without redrawing it. Allocating a
		/// new bitmap clears the flag.
		/// </summary>
		private bool isPaging = false;

		/// <summary>
		/// The current page number.
		/// </summary>
        private int pageNumber = 0;

        internal int leftBeforePaging = 0;

        /// <summary>
        /// Radius in pixels of the rounded outline that SetGraphicsPath builds.
        /// </summary>
        private int cornerRadius = 4;
		
		#region resizing var
		private bool dragScrolling = false;
		/// <summary>
		/// Shared zone state, written by OnMouseDown and by hover moves and read by the move,
		/// release and paint paths. GetBitmap checks it to skip repaints during a title drag.
		/// </summary>
		protected MouseOverType mouseOverType = MouseOverType.None;
		private bool scrollMouseDown = false;
		private bool scrollerMouseDown = false;
		private Point lastScrollerDragPoint = Point.Empty;
		/// <summary>
		/// Set on every release from the sign of the press-to-release delta; tmrDragScroll_Tick
		/// reads it to pick the flick direction.
		/// </summary>
		private bool dragScrollUp = false;
		private Point lastDragPoint = Point.Empty;
		private Point lastMouseDownPoint = Point.Empty;
		/// <summary>
		/// Tick of the last press. OnMouseUp subtracts it from the release tick to decide whether a
		/// drag was a flick.
		/// </summary>
		private int lastMouseDownTick = 0;
		#endregion

        #region colors
        /// <summary>
        /// Falls back to Color.Empty when Common.Fence is not yet set at construction time.
        /// </summary>
        protected Color titleBackColor = Common.Fence != null ? 
            Common.Fence.TitleDefaultBackColor : Color.Empty;
        protected Color titleForeColor = Common.Fence != null ? Common.Fence.TitleDefaultForeColor : Color.Empty;
        /// <summary>
        /// Light grey with alpha 100, drawn 2 px wide along windowPath.
        /// </summary>
        protected Color borderColor = Color.FromArgb(100, 200, 200, 200);
        #endregion

        #region overall
        private bool locationChanging = false;
        /// <summary>
        /// Cleared by the collapse animation and set again on mouse enter. While false, hover no
        /// longer updates mouseOverType.
        /// </summary>
        protected bool enableResize = true;
		private bool locationChanged = false;
		private bool sizeChanged = false;

        private bool collapsed = false;
        protected bool collapsing = false;
        /// <summary>
        /// Size that Expand restores. Expand uses it only when it is taller than the header and
        /// differs from the current size.
        /// </summary>
        private Size sizeBeforeCollpase = Size.Empty;

        private Point lastMovePoint = Point.Empty;
        /// <summary>
        /// Built by SetGraphicsPath on each resize and on each corner-radius change, and used as
        /// the clip and border path in PaintEx.
        /// </summary>
        private GraphicsPath windowPath = null;

        private bool allowFadeWhenNotActive = false;
        private bool shouldFade = false;
        private bool _pinned = false;
        protected Rectangle bodyRect = Rectangle.Empty;

        #endregion

		#region header
		private Rectangle titleRect = Rectangle.Empty;
		private Rectangle rectPin = Rectangle.Empty;
		private Rectangle rectClose = Rectangle.Empty;
		private Rectangle rectDragged = Rectangle.Empty;
		private enum DragDropKeyState
		{
			MOUSE_LEFT = 1,
			MOUSE_RIGHT = 2,
			SHIFT = 4,
			CTRL = 8,
			MOUSE_MIDDLE = 16,
			ALT = 32
		}
		/// <summary>
		/// Left through BottomRight carry the Win32 hit-test codes. OnMouseDown relies on them both
		/// for its range check and as the WM_NCLBUTTONDOWN parameter, so their values and order
		/// must stay as they are.
		/// </summary>
		protected enum MouseOverType
		{
			None = -1, Move = 0, Pin = 1, VScroll = 2, HScroll = 3, Close = 4,
			Left = 10, Right = 11, Top = 12, TopLeft = 13, TopRight = 14, Bottom = 15, BottomLeft = 16, BottomRight = 17
		}
		#endregion
		#region resize
		private bool canBeDropped = false;
        private Size sizeBeforeDrag = Size.Empty;
        private int? xOffsetBeforeDrag = null;
		#endregion

		/// <summary>
        /// Gets the rect size of the body of the form.
        /// </summary>
        /// <returns>Rectangle size of rectangle the body occupies within the form's
        /// bounds.</returns>
        public Rectangle GetBodyRectangle()
        {
			return bodyRect;
        }
		public void ShowThreadSafe()
        {
            if (this.InvokeRequired)
            {
                // From another thread the call is posted to the UI thread with BeginInvoke, and
                // the method returns without waiting for the form to show.
                this.BeginInvoke((EventHandler)delegate
                {
                    ShowThreadSafe();
                });
            }
            else
            {
                base.Show();
            }
        }
		public void HideThreadSafe()
        {
            if (this.InvokeRequired)
            {
                this.BeginInvoke((EventHandler)delegate
                {
                    HideThreadSafe();
                });
            }
            else
            {
                this.Hide();
            }
        }
        public void Close(bool allowed)
        {
            // The flag stays as set after the call, so after Close(true) a later close through
            // WinForms or a WM_CLOSE is not blocked.
            allowClose = allowed;
            base.Close();
        }
        internal void SetPaging(bool enabled)
        {
            // Turning paging on freezes the drawn image: the repaint only sends the cached bitmap
            // again.
            if (this.isPaging != enabled)
            {
                isPaging = enabled;
                PaintWindow();
            }
        }
        private void LoseFocus()
        {
            if (this.Focused)
            {
                // Only a focused form is handed foreground status and then pushed to the bottom.
                // The pending title edit is cancelled either way.
                SetForegroundWindow(this.Handle);
                SetFormBottomLevel();
            }
            CancelShowTextRequest();
        }
        public Rectangle GetActualRectangle()
        {
            // In drop mode, once a marker has been drawn, this returns the 30x30 marker's screen
            // bounds; otherwise it returns the client area in screen coordinates.
            if (canBeDropped && rectDragged != Rectangle.Empty)
            {
                return this.RectangleToScreen(rectDragged);
            }
            else
            {
                return this.RectangleToScreen(this.ClientRectangle);
            }
        }
        private string initialText = "";
        private Rectangle theRectangle = Rectangle.Empty;
        /// <summary>
        /// Cached backing bitmap, reused across repaints and replaced only when the client size
        /// changes. Paging depends on its content surviving between calls.
        /// </summary>
        private Bitmap lastBitmap = null;

        private void GetBitmap(bool force)
        {
            GetBitmap(force, this.ClientRectangle);
        }
        private void GetBitmap(bool force, Rectangle rect)
        {
            // Calls from other threads are posted again to the UI thread with the same arguments.
            if(this.InvokeRequired)
            {
                this.BeginInvoke((EventHandler)delegate
                {
                    GetBitmap(force, rect);
                });
                return;
            }
            // A repaint requested while one is in progress is ignored.
            if (invalidating) return;
            try
            {
                invalidating = true;
                int w = this.Width;
                int h = this.Height;
                // while the form is being moved by its title bar
                // there is nothing new to paint
                if ((!force
                    && locationChanging
                    && mouseOverType == MouseOverType.Move)
                    || !this.Visible)
                {
                    // In drop mode drawing goes on even during the drag, so the fence marker
                    // follows the pointer.
                    if (canBeDropped)
                    {
                    }
                    else
                    {
                        // nothin to do here - avoid useless memory allocations
                        // avoid flickering
                        invalidating = false;
						return;
                    }
                }

                // create the image object used for updating the layered window
				if (lastBitmap == null || (lastBitmap != null && (lastBitmap.Width != this.ClientRectangle.Width || lastBitmap.Height != this.ClientRectangle.Height)))
				{
					// The size check uses ClientRectangle while the allocation uses Width x
					// Height, which match on this borderless form. Premultiplied ARGB is the pixel
					// layout that UpdateLayeredWindow with ULW_ALPHA expects.
					if (lastBitmap != null) lastBitmap.Dispose();
					lastBitmap = new Bitmap(w, h, System.Drawing.Imaging.PixelFormat.Format32bppPArgb);
                    // A new bitmap has no content yet, so paging is cancelled to force a full
                    // draw.
                    isPaging = false;
				}

                if (lastBitmap != null)
                {
                    if (!isPaging)
                    {
						Graphics gr = Graphics.FromImage(lastBitmap);
						try{
							PaintEx(gr, rect);
						}finally{ if(gr != null) gr.Dispose(); }
                    }
                    else
                    {
                        // do not repaint while paging.
                    }

                    // get device contexts
                    IntPtr screenDc = Fences.Win32.NativeMethods.GetDC(IntPtr.Zero);
                    // The usual layered-window update: select an HBITMAP copy of the bitmap into a
                    // memory DC that is compatible with the screen. UpdateLayeredWindow with
                    // ULW_ALPHA then sets position, size and per-pixel alpha in one call, and
                    // every GDI object is released afterwards.
                    IntPtr memDc = Fences.Win32.NativeMethods.CreateCompatibleDC(screenDc);

                    // for updating the alpha channel
                    IntPtr hBitmap = lastBitmap.GetHbitmap(Color.FromArgb(0));

                    IntPtr hOldBitmap = Fences.Win32.NativeMethods.SelectObject(memDc, hBitmap);

                    // create the a blend function
                    var windowBlend = new Win32.BLENDFUNCTION(255);
                    // Update the window.
                    Point windowLocation = Location;
                    // The window is sized to the bitmap and placed at the form's current Location,
                    // so the bitmap defines both the window's size and its shape.
                    Size bitmapSize = lastBitmap.Size;
                    Point bitamapLocation = Point.Empty;

                    Fences.Win32.NativeMethods.UpdateLayeredWindow(
                            Handle, screenDc, ref windowLocation, ref bitmapSize,
                            memDc, ref bitamapLocation, 0, ref windowBlend, Win32.ULW.ALPHA
                    );
                    // release resource
                    Fences.Win32.NativeMethods.SelectObject(memDc, hOldBitmap);

                    Fences.Win32.NativeMethods.DeleteObject(hBitmap);
                    // delete the compatible dc
                    Fences.Win32.NativeMethods.DeleteDC(memDc);
                    Fences.Win32.NativeMethods.ReleaseDC(IntPtr.Zero, screenDc);
                }
                else
                {
					Graphics gr = Graphics.FromImage(lastBitmap);
					try{
						IntPtr screenDc = Fences.Win32.NativeMethods.GetDC(IntPtr.Zero);
						IntPtr memDc = Fences.Win32.NativeMethods.CreateCompatibleDC(screenDc);

						// for updating the alpha channel
						IntPtr hBitmap = lastBitmap.GetHbitmap(Color.FromArgb(0));
						IntPtr hOldBitmap = Fences.Win32.NativeMethods.SelectObject(memDc, hBitmap);
						var windowBlend = new Win32.BLENDFUNCTION(255);
						// Update the window.
						// the window size := window bitmap == image size
						Point windowLocation = Location;
						Size bitmapSize = lastBitmap.Size;
						Point bitamapLocation = Point.Empty;
						Fences.Win32.NativeMethods.UpdateLayeredWindow(
							Handle, screenDc, ref windowLocation, ref bitmapSize,
							memDc, ref bitamapLocation, 0, ref windowBlend, Win32.ULW.ALPHA
						);
						Fences.Win32.NativeMethods.SelectObject(memDc, hOldBitmap);
						Fences.Win32.NativeMethods.DeleteObject(hBitmap);
						Fences.Win32.NativeMethods.DeleteDC(memDc);
						Fences.Win32.NativeMethods.ReleaseDC(IntPtr.Zero, screenDc);

					}finally{ if(gr != null) gr.Dispose();}
                }
            }
            catch (Exception)
            {
            }
            finally
            {
                // Cleared in finally so that a failed paint does not block every later repaint.
                invalidating = false;
            }
        }

        private void PaintEx(Graphics gr, Rectangle rect)
        {
            if (canBeDropped)
            {
                // In drop mode the whole bitmap is cleared to transparent and only a fence image
                // centred on the pointer is drawn, so the form visually shrinks to that marker.
                gr.Clear(Color.Empty);
                Point p = this.PointToClient(Control.MousePosition);
				rectDragged = new Rectangle(p.X - dragSize.Width / 2, p.Y - dragSize.Height / 2, dragSize.Width, dragSize.Height);
				gr.SetClip(rectDragged);
				using (Bitmap fenceBmp = Fences.Properties.Resources.FenceBitmap)
					gr.DrawImage(fenceBmp, rectDragged);
            }
            else if (WindowState != FormWindowState.Minimized)
            {
                {
                    // The clip is the rounded outline intersected with the requested rectangle
                    // grown by 1 px, so a partial repaint also refreshes the pixels on its edge.
                    gr.SetClip(windowPath);
                    rect.Inflate(1, 1);
                    gr.IntersectClip(rect);
                    // clear the previouse content
                    if (!rect.Equals(this.ClientRectangle))
                    {
                        gr.Clear(Color.Empty);
                    }
                    else
                    {
                        gr.Clear(Color.Empty);
                    }
                    gr.SmoothingMode = SmoothingMode.HighQuality;

                    // Paint the background
                    if (ClientSize.Width > 0 && ClientSize.Height > 0)
                    {
						// The background alpha comes from GraphicsUtils.GetColor, using the fade
						// state and the current level.
						Color backColor = GraphicsUtils.GetColor(BackColor, ShouldFade, currentFadeLevel);
						Rectangle rectangle = this.ClientRectangle;

						if (showHeader || this.Focused)
						{
						}
						else
						{
							rectangle.Y = headerHeight;
							rectangle.Height -= headerHeight;
						}
						// BackColor
						using (SolidBrush sb = new SolidBrush(backColor))
						{
							gr.FillRectangle(sb, rectangle);
						}
                    }
                    // draw the titel bar
                    if (showHeader || this.Focused)
                    {
                        OnPaintTitle(gr, titleRect);
                    }
                    // I keep the horizontal scroll for now.
                    // it's will be needed for the future versions.
					if (this.HScroll)
					{
					}
                    // The scrollbar is drawn only while the form has both mouse and focus, or
                    // while a flick or pan is running.
                    if (vScroll.Visible)
                    {
                        if ((MouseIn && this.Focused) || dragScrolling)
                        {
                            vScroll.Paint(gr);
                        }
                    }

                    // our content area title border
                    gr.SetClip(windowPath);
                    gr.IntersectClip(rect);
                    // The clip is reset to the outline before the border is drawn. The 2 px pen
                    // straddles the path, so only its inner half lands inside the clip.
                    Pen pen = new Pen(borderColor, 2);
                    try
                    {
                        gr.SmoothingMode = SmoothingMode.HighQuality;
                        gr.DrawPath(pen, windowPath);
                    }
                    finally
                    {
                        if (pen != null) pen.Dispose();
                    }
                    // paint content
                    gr.IntersectClip(bodyRect);
                    // Subclass content is clipped to the body under the title bar, within the
                    // rounded outline and the requested rectangle.
                    OnPaintContect(gr);
                }
            }
        }

        private void ToggleShouldFade()
        {
            // Fading is wanted only when AutoHideWhenNotActive is on and the pointer is outside;
            // the ShouldFade setter does the rest.
            ShouldFade = allowFadeWhenNotActive && !_mouseIn;
        }
		private void SetGraphicsPath()
		{
			windowPath = GraphicsUtils.GetRoundedRectangle(
				this.ClientRectangle
				, cornerRadius
				, 0f
            );
		}
        /// <summary>
        /// Paints the tile bar.
        /// </summary>
        /// <param name="gr">Graphics</param>
        /// <param name="titleRect">bounds for the title bar that paintings process should
        /// be performed to</param>
        protected virtual void OnPaintTitle(Graphics gr, Rectangle titleRect)
        {
            if (showHeader || this.Focused)
            {
                // The title background uses the same fade level as the body, so the whole form
                // dims together.
                Color faded = GraphicsUtils.GetColor(titleBackColor, shouldFade, currentFadeLevel);

				using(Brush brush = new SolidBrush(faded)){
					gr.FillRectangle(brush, titleRect);
				}

                // The close icon is drawn only when enabled and once OnResize has given it a size.
                if (showCloseButton && rectClose.Width > 0 && rectClose.Height > 0)
                {
                    using (Bitmap closeBmp = Fences.Properties.Resources.closeX_gray)
                        gr.DrawImage(closeBmp, rectClose);
                }

                using (Bitmap pinBmp = (Pinned) ? Fences.Properties.Resources.pinned : Fences.Properties.Resources.unpin)
                    gr.DrawImage(pinBmp, rectPin);
                

				Size captionSize = SystemInformation.SmallCaptionButtonSize;
				captionSize.Width -= 3;
				Rectangle captionRect
					= new Rectangle(this.Width - captionSize.Width - 5, 5,
					captionSize.Width, captionSize.Height);
				using (StringFormat sf = new StringFormat())
				{
					sf.Alignment = StringAlignment.Center;
					sf.LineAlignment = StringAlignment.Center;

					sf.Alignment = StringAlignment.Center;
					sf.LineAlignment = StringAlignment.Center;
					sf.Trimming = StringTrimming.EllipsisCharacter;
					sf.FormatFlags |= StringFormatFlags.NoWrap;


					Color captionForeColor = GraphicsUtils.GetColor(titleForeColor, shouldFade, currentFadeLevel);
					// The caption is centred in the whole title strip on a single line, trimmed
					// with an ellipsis, in the faded title fore colour.
					GraphicsUtils.DrawTextByGraphics(
						gr
						, Text
						, titleRect
						, SystemFonts.CaptionFont
						, captionForeColor
						, sf);
				}
            }
        }
		#region events
		
		private MouseOverType GetResizeMessageByPoint(Point e)
		{
			// Zones are checked in this order. First the title band, between 5 px and
			// headerHeight, splits into pin, close (only when shown) and move; this band wins over
			// the side edges. Otherwise a 5 px border gives the edges, with corners taking 25 px
			// along the top and bottom and 17 px along the sides. On a 284x261 form, (3,100) is
			// Left, (3,250) is BottomLeft, (270,258) is BottomRight, and anything else is None,
			// which OnMouseMove treats as a content pan.
			int ofset = 5;
			MouseOverType result = MouseOverType.None;
			#region title bar
			if (e.Y > ofset && e.Y < headerHeight)
			{
				if (GraphicsUtils.IsPointIn(e, rectPin))
				{
					result = MouseOverType.Pin;
				}
				else if (GraphicsUtils.IsPointIn(e, rectClose) && ShowCloseButton)
				{
					result = MouseOverType.Close;
				}	
				else
				{
					result = MouseOverType.Move;
				}
			}
			#region non-client
			else if (e.Y < ofset)
			{
				result = MouseOverType.Top;
				if (e.X < 25)
					result = MouseOverType.TopLeft;
				if (e.X > this.Width - 25)
					result = MouseOverType.TopRight;
			}
			else if (e.X < ofset)
			{
				result = MouseOverType.Left;
				if (e.Y < 17)
					result = MouseOverType.TopLeft;
				if (e.Y > this.Height - 17)
					result = MouseOverType.BottomLeft;
			}
			else if (e.Y > this.Height - ofset)
			{
				result = MouseOverType.Bottom;
				if (e.X < 25)
					result = MouseOverType.BottomLeft;
				if (e.X > this.Width - 25)
					result = MouseOverType.BottomRight;
			}
			else if (e.X > this.Width - ofset)
			{
				result = MouseOverType.Right;
				if (e.Y < 17)
					result = MouseOverType.TopRight;
				if (e.Y > this.Height - 17)
					result = MouseOverType.BottomRight;
			}
			#endregion
			return result;
			#endregion
		}
        #region Color request Event
		/// <summary>
		/// Lets the user choose the back color of the form.
		/// </summary>
        private void OnSetBackColor()
        {
            Color prevColor = this.BackColor;
            ColorChooser colorChooser = new ColorChooser();
            // The live handler previews colours as they change, and Cancel puts the previous
            // colour back.
            colorChooser.ColorChanged += this.colorChooser_ColorChanged;
            colorChooser.Color = prevColor;
            if (colorChooser.ShowDialog() == DialogResult.OK)
            {
                BackColor = colorChooser.Color;
            }
            else
            {
                BackColor = prevColor;
            }
            colorChooser.Dispose();
            PaintWindow();
        }
        /// <summary>
		/// Lets the user choose the back color of the title bar.
        /// </summary>
        private void OnSetTitleColor()
        {
            Color prevColor = titleBackColor;
            ColorChooser colorChooser = new ColorChooser();
            colorChooser.ColorChanged += this.titleBackColor_ColorChanged;
            colorChooser.Color = prevColor;
            if (colorChooser.ShowDialog() == DialogResult.OK)
            {
                // The OK path sets the field directly, without the property's repaint; the final
                // PaintWindow covers both outcomes.
                titleBackColor = colorChooser.Color;
            }
            else
            {
                titleBackColor = prevColor;
            }
            colorChooser.Dispose();

            PaintWindow();
        }
        #endregion
        private void ShowMessage(string message)
        {
            MessageBox.Show(message, "PELNEVAN-fences");
        }
        #endregion
		private void Collpase(bool delay)
		{
			// true waits for tmrCollapseDelay (2000 ms); false collapses at once.
			if (delay)
			{
				tmrCollapseDelay.Enabled = true;
			}
			else
			{
				OnCollapse();
			}
		}
		private void OnCollapse()
		{
			tmrCollapseDelay.Enabled = false;
			// The size is saved only when not already collapsing, so a repeated call during the
			// animation does not store a partly shrunk height.
			if (this.Size.Height > 0 && this.Size.Width > 0 && !collapsing)
			{
				sizeBeforeCollpase = this.Size;
			}
			tmrCollapse.Enabled = true;
			HideToolTip();
		}
		/// <summary>
		/// Collapses the window
		/// </summary>
		public void Collapse()
		{
			// A pinned form ignores this call.
			if (!Pinned)
			{
			Collpase(true);
			}
		}
		/// <summary>
		/// expands the windows
		/// </summary>
		public void Expand()
		{
			tmrCollapseDelay.Enabled = false;
			tmrCollapse.Enabled = false;
            // Both timers are stopped first so the animation cannot shrink the form again. Only a
            // remembered size taller than the header and different from the current size is
            // restored; otherwise the flags are simply reset.
            if (sizeBeforeCollpase.Width > 0 
                && sizeBeforeCollpase.Height > headerHeight
                && sizeBeforeCollpase != Size)
            {
                Size = sizeBeforeCollpase;
                PaintWindow();
                OnSizeChanging();
            }
			collapsed = false;
            collapsing = false;
		}

		#region holly crap

        private void OnSizeChanged(Rectangle rect, Size size)
        {
            // we could not send more then one message on resize
            // the requests should queue and come all together
            lock (pendingSizeChanges)
            {
                if (!pendingSizeChanges.ContainsKey(rect))
                {
                    pendingSizeChanges.Add(rect, size);
                }
                pendingSizeChanges[rect] = size;
            }
        }
        private void OnLocationChanged(Rectangle rect, Point location)
        {
            lock (pendingLocationChanges)
            {
                // we could not send more then one message on move
                // the requests should queue and not be sent while moving
                if (!pendingLocationChanges.ContainsKey(rect))
                {
                    pendingLocationChanges.Add(rect, location);
                }
                pendingLocationChanges[rect] = location;
            }
        }
		/// <summary>
		/// Notify the fence that its size has changed
		/// </summary>
		public void OnSizeChanging()
		{
			// Raised on each collapse step and on expand, not on user resizes; those report
			// through SizeChangedCompleted.
			if (SizeChanging != null)
			{
				SizeChanging(this, EventArgs.Empty);
			}
		}
        #endregion

        #region public event

		public event SizeChangeEventHandler SizeChangedCompleted;
		public event EventHandler SizeChanging;
		public event LocationChangeEventHandler LocationChangedCompleted;
		public event EventHandler LocationChanging;
        /// <summary>
        /// Called when a shake gesture is performed. 
        /// Protected friends may issue this event.
        /// </summary>
        public event EventHandler Shaked;


		#endregion

        internal virtual void OnDesktopDCClick(ClickEventArgs e)
        {
            // Clicks that arrive before the handle exists are ignored.
            if (!this.Created) return;
            // A click on another window counts as a click outside, unless it is in one of the
            // program's text boxes, such as the label editor. For another application the form
            // also simulates a mouse leave, which re-checks the real cursor position.
            if (this.Handle != e.Handle && !(Control.FromHandle(e.Handle) is TextBox))
			{
                OnClickOutside(e.Point);
                if (!Utils.IsSameApplication(e.Handle))
                {
                    OnMouseLeave(EventArgs.Empty);
                }
			}
        }

        protected void ShowToolTip(Point location, string text)
        {
            toolTipData.Location = location;
            toolTipData.Text = text;
            toolTipData.Delay = 5000;
            // This only schedules the tip. It appears after tmrToolTipDelay's 500 ms unless the
            // pointer leaves or HideToolTip runs first.
            tmrToolTipDelay.Enabled = true;
        }

        protected void HideToolTip()
        {
            // Cancels a pending tip as well as hiding one that is already shown.
            tmrToolTipDelay.Enabled = false;
            Application.DoEvents();
            toolTip1.Hide(this);
            Application.DoEvents();
        }

        private void SendFormToBack()
        {
        }
        internal void SetFormBottomLevel()
        {
            try
            {
                // HWND_BOTTOM with NOMOVE, NOSIZE and NOACTIVATE changes only the Z-order: the
                // form goes below other top-level windows without being activated. Failures are
                // ignored.
                Fences.Win32.NativeMethods.SetWindowPos(this.Handle, Fences.Win32.NativeMethods.HWND_BOTTOM, 
                    0, 0, 0, 0, 
					Win32.SWP.SHOWWINDOW | Win32.SWP.NOMOVE | 
					Win32.SWP.NOOWNERZORDER | Win32.SWP.NOSIZE 
					| Win32.SWP.NOACTIVATE);
            }
            catch (Exception)
            {
            }
        }

        private void timerPaging_Tick(object sender, EventArgs e)
        {
        }
        #region Designer generated code

        private System.Windows.Forms.Timer tmrCollapseDelay;
        private System.Windows.Forms.Timer tmrCollapse;
        private System.Windows.Forms.Timer tmrShakeDelay;
        private System.Windows.Forms.Timer tmrFader;
        private System.Windows.Forms.ToolTip toolTip1;
        private System.Windows.Forms.Timer tmrFaderDelay;
        private System.Windows.Forms.Timer tmrEditDelay;
        private System.Windows.Forms.Timer tmrDragScroll;
        private System.Windows.Forms.Timer tmrToolTipDelay;
        private System.Windows.Forms.Timer tmrSizeChangeCompleted;
        private System.Windows.Forms.Timer timerPaging;
        private System.Windows.Forms.ContextMenuStrip contextMenuStrip1;
        private System.Windows.Forms.ToolStripMenuItem backColorToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem titleColorToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem headerSettingsToolStripMenuItem;

        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // Disposing components also disposes every timer, the tooltip and the context menu
            // that InitializeComponent created with it.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.tmrCollapseDelay = new System.Windows.Forms.Timer(this.components);
            this.tmrCollapse = new System.Windows.Forms.Timer(this.components);
            this.tmrShakeDelay = new System.Windows.Forms.Timer(this.components);
            this.tmrFader = new System.Windows.Forms.Timer(this.components);
            this.toolTip1 = new System.Windows.Forms.ToolTip(this.components);
            this.tmrFaderDelay = new System.Windows.Forms.Timer(this.components);
            this.tmrEditDelay = new System.Windows.Forms.Timer(this.components);
            this.tmrDragScroll = new System.Windows.Forms.Timer(this.components);
            this.tmrToolTipDelay = new System.Windows.Forms.Timer(this.components);
            this.tmrSizeChangeCompleted = new System.Windows.Forms.Timer(this.components);
            this.timerPaging = new System.Windows.Forms.Timer(this.components);
            this.contextMenuStrip1 = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.backColorToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.titleColorToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.headerSettingsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.contextMenuStrip1.SuspendLayout();
            this.SuspendLayout();
            // 
            // tmrCollapseDelay
            // 
            this.tmrCollapseDelay.Interval = 2000;
            this.tmrCollapseDelay.Tick += new System.EventHandler(this.tmrCollapseDelay_Tick);
            // 
            // tmrCollapse
            // 
            this.tmrCollapse.Interval = 5;
            this.tmrCollapse.Tick += new System.EventHandler(this.tmrCollapse_Tick);
            // 
            // tmrShakeDelay
            // 
            this.tmrShakeDelay.Interval = 300;
            this.tmrShakeDelay.Tick += new System.EventHandler(this.tmrShakeDelay_Tick);
            // 
            // tmrFader
            // 
            this.tmrFader.Interval = 10;
            this.tmrFader.Tick += new System.EventHandler(this.tmrFader_Tick);
            // 
            // tmrFaderDelay
            // 
            this.tmrFaderDelay.Interval = 1000;
            this.tmrFaderDelay.Tick += new System.EventHandler(this.tmrFaderDelay_Tick);
            // 
            // tmrEditDelay
            // 
            this.tmrEditDelay.Interval = 700;
            this.tmrEditDelay.Tick += new System.EventHandler(this.tmrEditDelay_Tick);
            // 
            // tmrDragScroll
            // 
            this.tmrDragScroll.Interval = 2;
            this.tmrDragScroll.Tick += new System.EventHandler(this.tmrDragScroll_Tick);
            // 
            // tmrToolTipDelay
            // 
            this.tmrToolTipDelay.Interval = 500;
            this.tmrToolTipDelay.Tick += new System.EventHandler(this.tmrToolTipDelay_Tick);
            // 
            // tmrSizeChangeCompleted
            // 
            this.tmrSizeChangeCompleted.Interval = 500;
            this.tmrSizeChangeCompleted.Tick += new System.EventHandler(this.tmrSizeChangeCompleted_Tick);
            // 
            // timerPaging
            // 
            this.timerPaging.Interval = 5;
            this.timerPaging.Tick += new System.EventHandler(this.timerPaging_Tick);
            // 
            // contextMenuStrip1
            // 
            this.contextMenuStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.backColorToolStripMenuItem,
            this.titleColorToolStripMenuItem,
            this.headerSettingsToolStripMenuItem});
            this.contextMenuStrip1.Name = "contextMenuStrip1";
            this.contextMenuStrip1.Size = new System.Drawing.Size(160, 70);
            // 
            // backColorToolStripMenuItem
            // 
            this.backColorToolStripMenuItem.Name = "backColorToolStripMenuItem";
            this.backColorToolStripMenuItem.Size = new System.Drawing.Size(159, 22);
            this.backColorToolStripMenuItem.Text = "Back color...";
            this.backColorToolStripMenuItem.Click += new System.EventHandler(this.backColorToolStripMenuItem_Click);
            // 
            // titleColorToolStripMenuItem
            // 
            this.titleColorToolStripMenuItem.Name = "titleColorToolStripMenuItem";
            this.titleColorToolStripMenuItem.Size = new System.Drawing.Size(159, 22);
            this.titleColorToolStripMenuItem.Text = "Title color...";
            this.titleColorToolStripMenuItem.Click += new System.EventHandler(this.titleColorToolStripMenuItem_Click);
            // 
            // headerSettingsToolStripMenuItem
            // 
            this.headerSettingsToolStripMenuItem.Name = "headerSettingsToolStripMenuItem";
            this.headerSettingsToolStripMenuItem.Size = new System.Drawing.Size(159, 22);
            this.headerSettingsToolStripMenuItem.Text = "Header settings...";
            this.headerSettingsToolStripMenuItem.Click += new System.EventHandler(this.headerSettingsToolStripMenuItem_Click);
            // 
            // TransparentForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(284, 261);
            this.ContextMenuStrip = this.contextMenuStrip1;
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.Name = "TransparentForm";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.Text = "TransparentForm";
            this.Load += new System.EventHandler(this.TransparentForm_Load);
            this.contextMenuStrip1.ResumeLayout(false);
            this.ResumeLayout(false);

        }
        #endregion
    }
}
