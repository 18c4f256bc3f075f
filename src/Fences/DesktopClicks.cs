using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows.Forms;
using Fences.Win32;

namespace Fences
{
    /// <summary>
    /// Watches mouse clicks on the whole screen through a low-level mouse hook. Every click is
    /// handed to each fence window; a double-click on the bare desktop hides or shows all fences
    /// while DesktopDoubleClickEnabled.
    /// </summary>
    public class DesktopClicks
    {
        private const int WH_MOUSE_LL = 14;
        private const int WM_LBUTTONDOWN = 0x0201;

        [StructLayout(LayoutKind.Sequential)]
        private struct MSLLHOOKSTRUCT
        {
            public Point pt;
            public uint mouseData;
            public uint flags;
            public uint time;
            public IntPtr dwExtraInfo;
        }

        #region Singleton

        private static DesktopClicks inst = null;
        private static readonly object instLocker = new object();

        public static DesktopClicks Instance
        {
            get
            {
                if (inst == null)
                {
                    lock (instLocker)
                    {
                        if (inst == null)
                        {
                            inst = new DesktopClicks();
                        }
                    }
                }
                return inst;
            }
        }

        #endregion

        /// <summary>
        /// Kept in a field so the delegate handed to Windows is not collected.
        /// </summary>
        private NativeMethods.LowLevelMouseProc hookProc = null;
        private IntPtr hookId = IntPtr.Zero;
        private int lastDesktopClickTick = 0;
        private Point lastDesktopClickPoint = Point.Empty;
        private List<Form> hiddenFences = null;

        private DesktopClicks()
        {
        }

        public bool DesktopDoubleClickEnabled { get; set; }

        /// <summary>
        /// Installs the hook on the calling thread, which must run a message loop: the UI thread.
        /// </summary>
        public void Start()
        {
            if (hookId != IntPtr.Zero) return;
            hookProc = new NativeMethods.LowLevelMouseProc(HookCallback);
            using (ProcessModule module = Process.GetCurrentProcess().MainModule)
            {
                hookId = NativeMethods.SetWindowsHookEx(WH_MOUSE_LL, hookProc, NativeMethods.GetModuleHandle(module.ModuleName), 0);
            }
        }

        public void Stop()
        {
            if (hookId != IntPtr.Zero)
            {
                NativeMethods.UnhookWindowsHookEx(hookId);
                hookId = IntPtr.Zero;
            }
        }

        private IntPtr HookCallback(int nCode, IntPtr wParam, IntPtr lParam)
        {
            if (nCode >= 0 && wParam.ToInt32() == WM_LBUTTONDOWN)
            {
                try
                {
                    MSLLHOOKSTRUCT info = (MSLLHOOKSTRUCT)Marshal.PtrToStructure(lParam, typeof(MSLLHOOKSTRUCT));
                    IntPtr handle = NativeMethods.WindowFromPoint(info.pt);
                    OnClick(handle, info.pt, IsDesktopWindow(handle));
                }
                catch (Exception ex)
                {
                    Common.AddToErrorLog(ex);
                }
            }
            return NativeMethods.CallNextHookEx(hookId, nCode, wParam, lParam);
        }

        /// <summary>
        /// The desktop's list view, or the windows behind it when it is hidden.
        /// </summary>
        private static bool IsDesktopWindow(IntPtr handle)
        {
            if (handle == IntPtr.Zero) return false;
            StringBuilder className = new StringBuilder(256);
            NativeMethods.GetClassName(handle, className, className.Capacity);
            string name = className.ToString();
            return handle == ListItemHelper.GetDesktopListView() || name == "Progman" || name == "WorkerW";
        }

        /// <summary>
        /// Two desktop clicks within the double-click time and size make a double-click.
        /// </summary>
        internal void OnClick(IntPtr handle, Point point, bool onDesktop)
        {
            ClickEventArgs e = new ClickEventArgs(handle, point);
            foreach (Form form in GetOpenForms())
            {
                if (form is TransparentForm)
                {
                    ((TransparentForm)form).OnDesktopDCClick(e);
                }
            }

            if (!onDesktop)
            {
                lastDesktopClickTick = 0;
                return;
            }
            Size dcSize = SystemInformation.DoubleClickSize;
            if (lastDesktopClickTick != 0
                && Environment.TickCount - lastDesktopClickTick <= SystemInformation.DoubleClickTime
                && Math.Abs(point.X - lastDesktopClickPoint.X) <= dcSize.Width
                && Math.Abs(point.Y - lastDesktopClickPoint.Y) <= dcSize.Height)
            {
                lastDesktopClickTick = 0;
                if (DesktopDoubleClickEnabled)
                {
                    ToggleFences();
                }
            }
            else
            {
                lastDesktopClickTick = Environment.TickCount;
                lastDesktopClickPoint = point;
            }
        }

        /// <summary>
        /// Hides the fence windows that are shown, and shows those same windows again.
        /// </summary>
        private void ToggleFences()
        {
            if (hiddenFences == null)
            {
                hiddenFences = new List<Form>();
                foreach (Form form in GetOpenForms())
                {
                    if (form is FenceForm && form.Visible)
                    {
                        hiddenFences.Add(form);
                        form.Hide();
                    }
                }
            }
            else
            {
                foreach (Form form in hiddenFences)
                {
                    if (!form.IsDisposed) form.Show();
                }
                hiddenFences = null;
            }
        }

        /// <summary>
        /// A copy, since a handler may open or close forms.
        /// </summary>
        private static List<Form> GetOpenForms()
        {
            List<Form> forms = new List<Form>();
            foreach (Form form in Application.OpenForms)
            {
                forms.Add(form);
            }
            return forms;
        }
    }
}
