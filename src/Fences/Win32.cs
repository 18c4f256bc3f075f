/*
 * Declares the native user32, gdi32, uxtheme and kernel32 entry points the program calls, together
 * with the structures, flags and constants they take. NativeMethods holds only extern declarations
 * and one delegate type. Callers pass BLENDFUNCTION, LayeredWindowFlags and SWP values into these
 * calls, and the marshaller converts Point and Size to the native POINT and SIZE by their layout.
 * Handles from GetDC, CreateCompatibleDC, OpenProcess and VirtualAllocEx must be handed back by
 * the caller through ReleaseDC, DeleteDC, CloseHandle and VirtualFreeEx, since nothing here does
 * it.
 */
using System;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Text;
using Fences.Win32Helper;

namespace Fences.Win32
{
    /// <summary>
    /// The Win32 calls of the program. Each is declared once here and used from the forms and
    /// helpers.
    /// </summary>
    internal static class NativeMethods
    {
        /// <summary>
        /// Passed to SetWindowPos as hWndInsertAfter, it puts the window at the bottom of the
        /// Z-order.
        /// </summary>
        public static readonly IntPtr HWND_BOTTOM = new IntPtr(1);

        /// <summary>
        /// Callback shape of a low-level mouse hook for SetWindowsHookEx. The caller must keep the
        /// delegate instance referenced for as long as the hook is installed, or the garbage
        /// collector can free it while Windows still calls it.
        /// </summary>
        public delegate IntPtr LowLevelMouseProc(int nCode, IntPtr wParam, IntPtr lParam);

        #region uxtheme
        [DllImport("uxtheme.dll", CharSet = CharSet.Unicode)]
        public static extern int SetWindowTheme(IntPtr hWnd, string pszSubAppName, string pszSubIdList);
        #endregion

        #region user32
        [DllImport("user32.dll")]
        public static extern bool ReleaseCapture();

        [DllImport("user32.dll")]
        public static extern IntPtr SendMessage(IntPtr hWnd, int msg, IntPtr wParam, IntPtr lParam);

        [DllImport("user32.dll")]
        public static extern IntPtr GetDC(IntPtr hWnd);

        [DllImport("user32.dll")]
        public static extern int ReleaseDC(IntPtr hWnd, IntPtr hDC);

        /// <summary>
        /// With ULW_ALPHA and AlphaFormat AC_SRC_ALPHA, the bitmap selected into hdcSrc is read as
        /// premultiplied 32-bit ARGB. pptDst and psize place and size the window on screen, and
        /// pprSrc is the top-left of the source.
        /// </summary>
        [DllImport("user32.dll")]
        public static extern bool UpdateLayeredWindow(IntPtr hwnd, IntPtr hdcDst, ref Point pptDst, ref Size psize,
            IntPtr hdcSrc, ref Point pprSrc, int crKey, ref BLENDFUNCTION pblend, LayeredWindowFlags dwFlags);

        /// <summary>
        /// uFlags are SWP values combined with |. With NOMOVE and NOSIZE the x, y, cx and cy
        /// arguments are ignored, and only the Z-order or visibility changes.
        /// </summary>
        [DllImport("user32.dll")]
        public static extern bool SetWindowPos(IntPtr hWnd, IntPtr hWndInsertAfter, int x, int y, int cx, int cy, SWP uFlags);

        /// <summary>
        /// Returns the thread id and writes the owning process id, which OpenProcess takes.
        /// </summary>
        [DllImport("user32.dll")]
        public static extern uint GetWindowThreadProcessId(IntPtr hWnd, out uint lpdwProcessId);

        [DllImport("user32.dll")]
        public static extern bool ShowWindow(IntPtr hWnd, int nCmdShow);

        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        public static extern IntPtr FindWindow(string lpClassName, string lpWindowName);

        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        public static extern IntPtr FindWindowEx(IntPtr hwndParent, IntPtr hwndChildAfter, string lpszClass, string lpszWindow);

        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        public static extern int GetClassName(IntPtr hWnd, StringBuilder lpClassName, int nMaxCount);

        /// <summary>
        /// Point is passed by value; System.Drawing.Point has the same two-int layout as the native
        /// POINT.
        /// </summary>
        [DllImport("user32.dll")]
        public static extern IntPtr WindowFromPoint(Point point);

        /// <summary>
        /// For a low-level mouse hook, hMod is the module handle of this code from GetModuleHandle,
        /// and dwThreadId is 0.
        /// </summary>
        [DllImport("user32.dll")]
        public static extern IntPtr SetWindowsHookEx(int idHook, LowLevelMouseProc lpfn, IntPtr hMod, uint dwThreadId);

        [DllImport("user32.dll")]
        public static extern bool UnhookWindowsHookEx(IntPtr hhk);

        /// <summary>
        /// A hook procedure passes each event on through this call, so other hooks still receive
        /// it.
        /// </summary>
        [DllImport("user32.dll")]
        public static extern IntPtr CallNextHookEx(IntPtr hhk, int nCode, IntPtr wParam, IntPtr lParam);
        #endregion

        #region gdi32
        [DllImport("gdi32.dll")]
        public static extern IntPtr CreateCompatibleDC(IntPtr hDC);

        /// <summary>
        /// Returns the object previously selected into the DC, which should be selected back before
        /// the DC is deleted.
        /// </summary>
        [DllImport("gdi32.dll")]
        public static extern IntPtr SelectObject(IntPtr hDC, IntPtr hObject);

        [DllImport("gdi32.dll")]
        public static extern bool DeleteObject(IntPtr hObject);

        [DllImport("gdi32.dll")]
        public static extern bool DeleteDC(IntPtr hdc);
        #endregion

        #region kernel32
        [DllImport("kernel32.dll", CharSet = CharSet.Unicode)]
        public static extern IntPtr GetModuleHandle(string lpModuleName);

        [DllImport("kernel32.dll")]
        public static extern IntPtr OpenProcess(uint dwDesiredAccess, bool bInheritHandle, uint dwProcessId);

        /// <summary>
        /// Memory reserved in another process is reached only through ReadProcessMemory and
        /// WriteProcessMemory, and is given back with VirtualFreeEx.
        /// </summary>
        [DllImport("kernel32.dll")]
        public static extern IntPtr VirtualAllocEx(IntPtr hProcess, IntPtr lpAddress, int dwSize, uint flAllocationType, uint flProtect);

        [DllImport("kernel32.dll")]
        public static extern bool VirtualFreeEx(IntPtr hProcess, IntPtr lpAddress, int dwSize, uint dwFreeType);

        [DllImport("kernel32.dll")]
        public static extern bool ReadProcessMemory(IntPtr hProcess, IntPtr lpBaseAddress, byte[] lpBuffer, int nSize, out int lpNumberOfBytesRead);

        [DllImport("kernel32.dll")]
        public static extern bool WriteProcessMemory(IntPtr hProcess, IntPtr lpBaseAddress, byte[] lpBuffer, int nSize, out int lpNumberOfBytesWritten);

        [DllImport("kernel32.dll")]
        public static extern bool CloseHandle(IntPtr hObject);
        #endregion
    }

    /// <summary>
    /// Blend settings for UpdateLayeredWindow. Only AC_SRC_OVER with per-pixel alpha is used, so
    /// the constructor takes just the constant alpha.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct BLENDFUNCTION
    {
        /// <summary>
        /// The field order and one-byte packing keep the struct exactly four bytes, matching the
        /// native BLENDFUNCTION layout.
        /// </summary>
        public byte BlendOp;
        public byte BlendFlags;
        public byte SourceConstantAlpha;
        public byte AlphaFormat;

        /// <summary>
        /// alpha 255 keeps each pixel's own alpha, while lower values scale the whole window on top
        /// of it; for example, 128 draws it at about half opacity.
        /// </summary>
        public BLENDFUNCTION(byte alpha)
        {
            BlendOp = 0;        // AC_SRC_OVER
            BlendFlags = 0;
            SourceConstantAlpha = alpha;
            AlphaFormat = 1;    // AC_SRC_ALPHA
        }
    }

    /// <summary>
    /// The short name of LayeredWindowFlags, so both spellings pass the same value.
    /// </summary>
    public static class ULW
    {
        public const LayeredWindowFlags ALPHA = LayeredWindowFlags.ULW_ALPHA;
    }

    /// <summary>
    /// The values match the native SWP_ constants, so they pass to SetWindowPos unchanged; the uint
    /// base matches its UINT parameter.
    /// </summary>
    [Flags]
    public enum SWP : uint
    {
        NOSIZE = 0x0001,
        NOMOVE = 0x0002,
        NOACTIVATE = 0x0010,
        SHOWWINDOW = 0x0040,
        NOOWNERZORDER = 0x0200
    }
}

namespace Fences.Win32Helper
{
    /// <summary>
    /// dwFlags of UpdateLayeredWindow.
    /// </summary>
    public enum LayeredWindowFlags
    {
        ULW_ALPHA = 0x00000002
    }
}
