using System;
using System.Collections.Generic;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Text;
using Fences.Win32;

namespace Fences
{
    /// <summary>
    /// The desktop's own icons, as Explorer's desktop list view shows them. The list view belongs
    /// to Explorer's process, so every message that returns data goes through a buffer allocated
    /// in that process.
    /// </summary>
    public static class ListItemHelper
    {
        public class ListItem
        {
            public string Text { get; set; }

            /// <summary>
            /// The icon's position in the list view.
            /// </summary>
            public Point Point { get; set; }

            public Rectangle Rectangle { get; set; }
        }

        private const int LVM_GETITEMCOUNT = 0x1004;
        private const int LVM_GETITEMRECT = 0x100E;
        private const int LVM_GETITEMPOSITION = 0x1010;
        private const int LVM_GETITEMTEXTW = 0x1073;
        private const uint LVIF_TEXT = 0x0001;
        private const uint PROCESS_VM_OPERATION = 0x0008;
        private const uint PROCESS_VM_READ = 0x0010;
        private const uint PROCESS_VM_WRITE = 0x0020;
        private const uint MEM_COMMIT = 0x1000;
        private const uint MEM_RELEASE = 0x8000;
        private const uint PAGE_READWRITE = 0x04;
        private const int SW_HIDE = 0;
        private const int SW_SHOW = 5;

        /// <summary>
        /// The shared buffer holds the LVITEM at its start and the item's text from TEXT_OFFSET.
        /// </summary>
        private const int BUFFER_SIZE = 4096;
        private const int TEXT_OFFSET = 1024;
        private const int MAX_TEXT = 260;

        [StructLayout(LayoutKind.Sequential)]
        private struct LVITEM
        {
            public uint mask;
            public int iItem;
            public int iSubItem;
            public uint state;
            public uint stateMask;
            public IntPtr pszText;
            public int cchTextMax;
            public int iImage;
            public IntPtr lParam;
        }

        /// <summary>
        /// Every icon on the desktop with its text, position and bounds. Nothing when the desktop
        /// list view or Explorer's process cannot be reached.
        /// </summary>
        public static List<ListItem> EnumDesktopItems()
        {
            List<ListItem> items = new List<ListItem>();
            IntPtr listView = GetDesktopListView();
            if (listView == IntPtr.Zero) return items;

            uint processId;
            NativeMethods.GetWindowThreadProcessId(listView, out processId);
            IntPtr process = NativeMethods.OpenProcess(PROCESS_VM_OPERATION | PROCESS_VM_READ | PROCESS_VM_WRITE, false, processId);
            if (process == IntPtr.Zero) return items;

            IntPtr buffer = NativeMethods.VirtualAllocEx(process, IntPtr.Zero, BUFFER_SIZE, MEM_COMMIT, PAGE_READWRITE);
            try
            {
                if (buffer == IntPtr.Zero) return items;

                int count = NativeMethods.SendMessage(listView, LVM_GETITEMCOUNT, IntPtr.Zero, IntPtr.Zero).ToInt32();
                for (int i = 0; i < count; i++)
                {
                    ListItem item = new ListItem();

                    NativeMethods.SendMessage(listView, LVM_GETITEMPOSITION, new IntPtr(i), buffer);
                    byte[] point = Read(process, buffer, 8);
                    item.Point = new Point(BitConverter.ToInt32(point, 0), BitConverter.ToInt32(point, 4));

                    // RECT.left tells which part to measure; 0 (LVIR_BOUNDS) is icon and label.
                    Write(process, buffer, new byte[16]);
                    NativeMethods.SendMessage(listView, LVM_GETITEMRECT, new IntPtr(i), buffer);
                    byte[] rect = Read(process, buffer, 16);
                    item.Rectangle = Rectangle.FromLTRB(BitConverter.ToInt32(rect, 0), BitConverter.ToInt32(rect, 4),
                        BitConverter.ToInt32(rect, 8), BitConverter.ToInt32(rect, 12));

                    LVITEM lvItem = new LVITEM() { mask = LVIF_TEXT, iItem = i, pszText = buffer + TEXT_OFFSET, cchTextMax = MAX_TEXT };
                    byte[] lvItemBytes = new byte[Marshal.SizeOf(lvItem)];
                    GCHandle pin = GCHandle.Alloc(lvItemBytes, GCHandleType.Pinned);
                    try
                    {
                        Marshal.StructureToPtr(lvItem, pin.AddrOfPinnedObject(), false);
                    }
                    finally
                    {
                        pin.Free();
                    }
                    Write(process, buffer, lvItemBytes);
                    int length = NativeMethods.SendMessage(listView, LVM_GETITEMTEXTW, new IntPtr(i), buffer).ToInt32();
                    item.Text = Encoding.Unicode.GetString(Read(process, buffer + TEXT_OFFSET, length * 2));

                    items.Add(item);
                }
            }
            finally
            {
                if (buffer != IntPtr.Zero)
                {
                    NativeMethods.VirtualFreeEx(process, buffer, 0, MEM_RELEASE);
                }
                NativeMethods.CloseHandle(process);
            }
            return items;
        }

        /// <summary>
        /// Hides or shows the desktop's own icons.
        /// </summary>
        public static void SetDesktopIconsVisible(bool visible)
        {
            IntPtr listView = GetDesktopListView();
            if (listView != IntPtr.Zero)
            {
                NativeMethods.ShowWindow(listView, visible ? SW_SHOW : SW_HIDE);
            }
        }

        /// <summary>
        /// The list view sits under Progman, or under one of the WorkerW windows once the
        /// wallpaper has been animated.
        /// </summary>
        internal static IntPtr GetDesktopListView()
        {
            IntPtr defView = NativeMethods.FindWindowEx(NativeMethods.FindWindow("Progman", null), IntPtr.Zero, "SHELLDLL_DefView", null);
            IntPtr worker = IntPtr.Zero;
            while (defView == IntPtr.Zero
                && (worker = NativeMethods.FindWindowEx(IntPtr.Zero, worker, "WorkerW", null)) != IntPtr.Zero)
            {
                defView = NativeMethods.FindWindowEx(worker, IntPtr.Zero, "SHELLDLL_DefView", null);
            }
            return defView != IntPtr.Zero ? NativeMethods.FindWindowEx(defView, IntPtr.Zero, "SysListView32", null) : IntPtr.Zero;
        }

        private static byte[] Read(IntPtr process, IntPtr address, int size)
        {
            byte[] data = new byte[size];
            int read;
            NativeMethods.ReadProcessMemory(process, address, data, size, out read);
            return data;
        }

        private static void Write(IntPtr process, IntPtr address, byte[] data)
        {
            int written;
            NativeMethods.WriteProcessMemory(process, address, data, data.Length, out written);
        }
    }
}
