/*
 * Draws and drives a thin vertical scrollbar for a parent that supplies its body rectangle through
 * IScrollParent. Value is the scroll offset in content pixels, kept between 0 and InvisibleHeight,
 * and every real change raises ValueChanged with the new and old values. Paint lays out the strip,
 * track and thumb and also recomputes the ratio between thumb movement and content pixels.
 * GetValueByPosition and AddValue therefore work from the geometry of the most recent Paint.
 */
using System;
using Fences.Objects;
using System.Windows.Forms;
using System.Drawing;

namespace Fences
{
    public class GSVScrollBar
    {
        #region events implement

        public event ScollValueChangeEventHandler ValueChanged;
        #endregion

        #region public props
        internal Rectangle Rectangle
        {
            get
            {
                return this.rectangle;
            }
            set
            {
                this.rectangle = value;
            }
        }

        internal RectangleF ScrollerRectangle
        {
            get
            {
                return this.rectScrollInner ;
            }
        }
        int scrollStep = 5;
        public int Width
        {
            get { return this.vScrollWidth; }
        }

        /// <summary>
        /// Amount of content hidden beyond the visible area, in pixels. Setting it also sets the
        /// step to a tenth of it, at least 10: 300 gives 30 and 80 gives 10.
        /// </summary>
        int invisibleHeight = 0;
        public int InvisibleHeight
        {
            get { return invisibleHeight; }
            set
            {
                invisibleHeight = value;
                int sp = Convert.ToInt32(this.invisibleHeight * 0.1);
                if (sp > 10)
                    this.scrollStep = sp;
                else
                    this.scrollStep = 10;
            }
        }

        bool isScrollExist = false;
        /// <summary>
        /// Only stores a flag; Paint decides whether to draw from InvisibleHeight instead.
        /// </summary>
        public bool Visible
        {
            get { return this.isScrollExist; }
            set { this.isScrollExist = value; }
        }

        int value = 0;
        public int Value
        {
            get { return this.value; }
            // Out-of-range values are clamped: with InvisibleHeight 300, setting 500 stores 300
            // and setting -20 stores 0. The event fires only when the clamped value differs from
            // the current one.
            set
            {
                if (this.value != value)
                {
                    int newValue = this.value;
                    if (value <= invisibleHeight) newValue = value;
                    else newValue = invisibleHeight;

                    if (value < 0) newValue = 0;
                    if (newValue != this.value)
                    {
                        int oldValue = this.value;
                        this.value = newValue;
                        this.OnValueChanged(this.value, oldValue);
                    }
                }
            }
        }
        public int ScrollStep
        {
            get { return this.scrollStep; }
            set { this.scrollStep = value; }
        }
        #endregion

        #region construct function
        public GSVScrollBar(IScrollParent parent)
        {
            this.parent = parent;
        }
        #endregion

        #region public func

        IScrollParent parent;
        Rectangle rectangle = Rectangle.Empty;
        double ratio = 1;

        protected int vScrollWidth = 14;

        protected Color scrollBaseBackColor = Color.FromArgb(255, 20,20,20);
        protected Color scrollBackColor = Color.FromArgb(255, 100,100,100);
        protected Color scrollColor = Color.FromArgb(220,220,220,220);

        RectangleF rectScrollInner;
        Rectangle rectScroll;

        public void Paint(Graphics g)
        {
            Rectangle rectBody = parent.GetBodyRectangle();
            #region draw scroll
            // When the body is empty or all content fits, nothing is drawn and the stored geometry
            // and ratio keep their previous values.
            if (rectBody.Width > 0 && rectBody.Height > 0 && this.InvisibleHeight > 0)
            {
                int beginHeightMinValue = 20;
                // The strip covers the right vScrollWidth pixels of the body at full height.
                rectangle = new Rectangle(
                             rectBody.Right - vScrollWidth,
                             rectBody.Top,
                             vScrollWidth,
                             rectBody.Height);
                using (Brush b = new SolidBrush(scrollBaseBackColor))
                {
                    g.FillRectangle(b, rectangle);

                }

                #region draw scroll slider

                // The 3-pixel track is centered in the strip and inset by half the strip width (7
                // pixels) at top and bottom.
                int topBottomMargin = vScrollWidth / 2;
                int scrollWidth = 3;

                int rectScrollX = rectangle.Left + (rectangle.Width - scrollWidth) / 2;
                int rectScrollY = rectangle.Top + topBottomMargin;
                int rectScrollHeight = rectangle.Height - topBottomMargin * 2;
                this.rectScroll = new Rectangle(rectScrollX, rectScrollY, scrollWidth, rectScrollHeight);

                using (Brush b = new SolidBrush(scrollBackColor))
                {
                    g.FillRectangle(b, rectScroll);
                }

                if (this.invisibleHeight > 0)
                {
                    int beginHeight = 0;
                    int visibleHeight = rectScroll.Height;
                    int invHeight = this.invisibleHeight;
                    // When little is hidden, the thumb is the track length minus the hidden amount
                    // and moves one pixel per content pixel (ratio 1). Otherwise the thumb is
                    // fixed at 20 pixels and each thumb pixel stands for ratio content pixels: a
                    // 200-pixel track with 540 hidden gives 540/180 = 3.
                    if (visibleHeight - invHeight > beginHeightMinValue)
                    {
                        beginHeight = visibleHeight - invHeight;
                        this.ratio = 1;
                    }
                    else
                    {
                        beginHeight = beginHeightMinValue;
                        this.ratio = (double)invHeight / (visibleHeight - beginHeight);
                    }
                    // The thumb offset is value divided by ratio, so with ratio 3 a value of 270
                    // places it 90 pixels below the track top; it is then kept from running past
                    // the track bottom.
                    float rectScrollInnerY = (float)(rectScrollY + this.value / this.ratio);
                    if (rectScrollInnerY + beginHeight > rectScroll.Bottom)
                        rectScrollInnerY = rectScroll.Bottom - beginHeight;
                    this.rectScrollInner = new RectangleF(
                         rectScrollX,
                         rectScrollInnerY,
                         scrollWidth,
                         beginHeight);

                    using (Brush b = new SolidBrush(scrollColor))
                    {
                        g.FillRectangle(b, rectScrollInner);
                    }
                }
                #endregion
            }
            #endregion

        }



        /// <summary>
        /// Maps a click on the strip to a new value: outside the thumb, the distance to the nearer
        /// thumb edge is scaled by ratio and added or subtracted. With ratio 3, a click 20 pixels
        /// below the thumb gives Value + 60. Clicks on the thumb or outside the strip return the
        /// current Value. The result is not clamped here; assigning it to Value clamps it.
        /// </summary>
        public int GetValueByPosition(Point location)
        {
            float retVal = this.Value;

            //have click the scroll bar
            if (GraphicsUtils.IsPointIn(location, this.rectangle))
            {
                //scroll slider is out of the point
                if (!GraphicsUtils.IsPointIn(location, this.rectScrollInner))
                {
                    if (location.Y > this.rectScrollInner.Bottom)
                    {
                        retVal = location.Y - rectScrollInner.Bottom;
                        if (this.ratio != 1) retVal *= (float)this.ratio;
                        retVal += this.Value;
                    }
                    else if (location.Y < rectScrollInner.Top)
                    {
                        retVal = rectScrollInner.Top - location.Y;
                        if (this.ratio != 1) retVal *= (float)this.ratio;
                        retVal = this.Value - retVal;
                    }
                }
            }

            return (int)Math.Round(retVal);

        }
        /// <summary>
        /// Treats the argument as thumb movement in pixels and converts it with the last painted
        /// ratio: with ratio 3, AddValue(10) adds 30, and Value's setter then clamps the sum.
        /// </summary>
        public void AddValue(int value)
        {
            float realValue = value;
            if (this.ratio != 1) realValue *= (float)this.ratio;
            Value += (int)Math.Round(realValue);
        }

        /// <summary>
        /// Handler exceptions are logged and do not reach the code that changed Value.
        /// </summary>
        protected virtual void OnValueChanged(int value, int valueBefore)
        {
            try
            {
                if (this.ValueChanged != null)
                {
                    this.ValueChanged(this, value, valueBefore);
                }
            }
            catch (Exception ex)
            {
                Common.AddToErrorLog(ex);
            }
        }
        #endregion


    }
}
