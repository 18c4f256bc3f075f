/*
 * Shows a borderless window that is hidden from the taskbar as a layered window with per-pixel
 * alpha. Resizes and color changes call PaintWindow. PaintWindow has PaintEx draw into a cached
 * premultiplied bitmap, then pushes that bitmap to the screen with UpdateLayeredWindow. The window
 * ignores close messages and moves to the bottom of the z-order whenever it becomes visible.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Windows.Forms;


using Fences.Win32;
using Fences.Win32Helper;

namespace Fences.Forms
{
 public partial class BaseTransparentForm :
  Form
 {
  public const int WS_EX_TOOLWINDOW = 0x00000080;
  public const int WS_EX_NOACTIVATE = 0x08000000;
  public const uint WM_CLOSE = 0x0010;


  /// <summary>
  /// Off-screen frame that is reused between paints and replaced only when its size stops matching
  /// the client area.
  /// </summary>
  private Bitmap lastBitmap = null;
  protected GraphicsPath windowPath;

  protected Color borderColor;

  protected bool suspendLayout = false;
  /// <summary>
  /// Stops GetBitmap from re-entering while a frame is being built and pushed.
  /// </summary>
  protected bool invalidating = false;
  protected bool locationChanging = false;
  protected int currentFadeLevel = 0;

  private bool shouldFade = false;
  public bool ShouldFade
  {
   get => shouldFade; set => shouldFade = value;
  }

  #region IDisposable

  protected override void Dispose(bool disposing)
  {
   if (disposing && (components != null))
   {
    components.Dispose();
   }
   base.Dispose(disposing);
  }

  #endregion

  public BaseTransparentForm()
  {
   this.SetStyle(ControlStyles.SupportsTransparentBackColor, true);
   InitializeComponent();
   FormBorderStyle = FormBorderStyle.None;
   ShowIcon = false;
   ShowInTaskbar = false;
  }

  /// <summary>
  /// For top-level windows at runtime, this adds WS_EX_LAYERED so the content comes only from
  /// UpdateLayeredWindow, and it clears the parent handle.
  /// </summary>
  protected override CreateParams CreateParams
  {
   get
   {
    CreateParams cp = base.CreateParams;
    if (!DesignMode && TopLevel)
    {
     cp.ExStyle |= 0x00080000; // WS_EX_LAYERED
     cp.Parent = IntPtr.Zero;
    }
    return cp;
   }
  }

  protected override void CreateHandle()
  {
   base.CreateHandle();
   if (OSFeature.Feature.IsPresent(OSFeature.Themes))
    NativeMethods.SetWindowTheme(this.Handle, null, "");
  }

  protected override void WndProc(ref Message m)
  {
   if (TopLevel)
   {
    // Close messages sent to a top-level instance are dropped, so WM_CLOSE cannot close it.
    if (m.Msg == WM_CLOSE)
    {
     return;
    }
   }
   base.WndProc(ref m);
  }

  protected override void OnResize(EventArgs e)
  {
   // The outline path must match the new size before painting, because PaintEx clips to it and
   // draws the border along it.
   windowPath = GraphicsUtils.GetRoundedRectangle(ClientRectangle, 0);
   base.OnResize(e);
   PaintWindow();
  }

  #region Events

  protected override void OnVisibleChanged(EventArgs e)
  {
   base.OnVisibleChanged(e);
   if (Visible)
   {
    SetFormBottomLevel();
   }
  }

  #endregion

  #region Transparency

  protected virtual void PaintWindow()
  {
   PaintWindow(ClientRectangle);
  }

  protected virtual void PaintWindow(Rectangle rect)
  {
   PaintWindow(true, rect);
  }

  protected virtual void PaintWindow(bool force, Rectangle rect)
  {
   // Skips painting while suspended, after the handle has been disposed, or at zero or negative
   // size, where no bitmap can be made.
   if (suspendLayout || (this.Created && this.IsDisposed) || Width <= 0 || Height <= 0)
    return;

   GetBitmap(force, rect);
  }

  private void GetBitmap(bool force)
  {
   GetBitmap(force, ClientRectangle);
  }

  private void GetBitmap(bool force, Rectangle rect)
  {
   // Calls from other threads are queued onto the UI thread with the same arguments.
   if (InvokeRequired)
   {
    this.BeginInvoke((EventHandler)delegate (object sender, EventArgs e)
    {
     GetBitmap(force, rect);
    });
   }
   else
   {
    if (invalidating)
     return;

    try
    {
     invalidating = true;

     int width = this.Width;
     int height = this.Height;

     // For example, after a resize from 284x261 to 300x261 the widths differ, so the old bitmap is
     // disposed and a new 32-bit premultiplied one is allocated.
     if (lastBitmap == null ||
        (lastBitmap != null && (lastBitmap.Width != this.ClientRectangle.Width ||
        lastBitmap.Height != this.ClientRectangle.Height)))
     {
      if (lastBitmap != null) lastBitmap.Dispose();
      lastBitmap = new Bitmap(width, height, PixelFormat.Format32bppPArgb);
     }

     if (lastBitmap != null)
     {
      using (Graphics gr = Graphics.FromImage(lastBitmap))
      {
       PaintEx(gr, rect);
      }

      // Selects the frame's GDI bitmap into a memory DC that is compatible with the screen, then
      // sends it with ULW_ALPHA at the form's location, so each pixel's alpha sets its
      // transparency.
      IntPtr screenDc = NativeMethods.GetDC(System.IntPtr.Zero);
      IntPtr memDc = NativeMethods.CreateCompatibleDC(screenDc);
      IntPtr pBitmapLast = lastBitmap.GetHbitmap(Color.FromArgb(0));
      IntPtr oldBitmap = NativeMethods.SelectObject(memDc, pBitmapLast);
      BLENDFUNCTION blend = new BLENDFUNCTION(255);
      Point newLocation = this.Location;
      Size sz = lastBitmap.Size;
      Point srcLocation = Point.Empty;

      NativeMethods.UpdateLayeredWindow(this.Handle, screenDc, ref newLocation, ref sz, memDc, ref srcLocation, 0, ref blend, LayeredWindowFlags.ULW_ALPHA);

      // Restores the old selection before deleting the GDI bitmap, then frees both DCs, so no GDI
      // handles leak on each frame.
      NativeMethods.SelectObject(memDc, oldBitmap);
      NativeMethods.DeleteObject(pBitmapLast);
      NativeMethods.DeleteDC(memDc);
      NativeMethods.ReleaseDC(System.IntPtr.Zero, screenDc);
     }
    }
    catch (Exception) { }
    finally
    {
     // Reset in finally, so a failed frame, whose exception is swallowed, does not block later
     // paints.
     invalidating = false;
    }
   }
  }

  protected virtual void PaintEx(Graphics gr, Rectangle rect)
  {
   // Leaves the bitmap unchanged while minimized, so the previous frame is pushed again.
   if (WindowState == FormWindowState.Minimized)
   {
    return;
   }
   gr.SetClip(windowPath);
   // Grows the dirty rectangle by one pixel on each side before clipping, then clears the clipped
   // area to fully transparent.
   rect.Inflate(1, 1);
   gr.IntersectClip(rect);
   if (!rect.Equals(ClientRectangle))
   {
    gr.Clear(Color.Empty);
   }
   else
   {
    gr.Clear(Color.Empty);
   }

   gr.SmoothingMode = SmoothingMode.HighQuality;
   if (ClientSize.Width > 0 && ClientSize.Height > 0)
   {
    Color clr = GraphicsUtils.GetColor(BackColor, ShouldFade, currentFadeLevel);
    using (SolidBrush brush = new SolidBrush(clr))
    {
     gr.FillRectangle(brush, ClientRectangle);
    }
   }


   // Resets the clip for the 2-pixel border, whose pen is centered on the path outline.
   gr.SetClip(windowPath);
   gr.IntersectClip(rect);
   using (Pen borderPen = new Pen(borderColor, 2.0f))
   {
    gr.SmoothingMode = SmoothingMode.HighQuality;
    gr.DrawPath(borderPen, windowPath);
   }
  }

  #endregion

  private void BaseTransparentForm_Load(object sender, EventArgs e)
  {
  }

  internal void SetFormBottomLevel()
  {
   try
   {
    // Sends the window to the bottom of the z-order without moving, resizing or activating it, and
    // ignores any failure.
    NativeMethods.SetWindowPos(Handle, NativeMethods.HWND_BOTTOM, 0, 0, 0, 0, SWP.SHOWWINDOW | SWP.NOMOVE | SWP.NOOWNERZORDER
      | SWP.NOSIZE | SWP.NOACTIVATE);
   }
   catch (Exception)
   {
   }
  }

  public override Color ForeColor
  {
   get
   {
    return base.ForeColor;
   }
   set
   {
    // Repaints only when the new color differs from the current one.
    if (!Utils.IsSameColor(base.ForeColor, value))
    {
     base.ForeColor = value;
     PaintWindow();
    }
   }
  }

  public override Color BackColor
  {
   get
   {
    return base.BackColor;
   }
   set
   {
    if (!Utils.IsSameColor(base.BackColor, value))
    {
     base.BackColor = value;
     PaintWindow();
    }
   }
  }

 }
}
