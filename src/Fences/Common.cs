using System;
using System.Drawing;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Xml;
using System.Xml.Serialization;
using Microsoft.Win32;

namespace Fences
{
    /// <summary>
    /// State shared by the whole program: the settings, the proxy settings and the logs.
    /// </summary>
    public static class Common
    {
        private const string SETTINGS_FILE_NAME = "Fences.xml";
        private const string LOG_FILE_NAME = "Fences.log";
        private const string ERROR_LOG_FILE_NAME = "Errors.log";

        /// <summary>
        /// Set when the program ends; until then fence windows refuse to close.
        /// </summary>
        public static bool CLOSE_ALLOWED = false;

        private static Objects.Fences fence = new Objects.Fences();
        /// <summary>
        /// The settings: every fence and the defaults they are drawn with.
        /// </summary>
        public static Objects.Fences Fence
        {
            get { return fence; }
            set { fence = value; }
        }

        public static AutoProxy.Objects.ProxiesInfo ProxiesInfo { get; set; }

        private static object fileLocker = new object();

        public static string SettingsFilePath
        {
            get { return Path.Combine(Utils.GetDataFolder(), SETTINGS_FILE_NAME); }
        }

        /// <summary>
        /// Writes the settings to Fences.xml in the data folder. A failure is only logged.
        /// </summary>
        public static void SaveSettings()
        {
            try
            {
                lock (fileLocker)
                {
                    fence.SetToFile(SettingsFilePath);
                }
            }
            catch (Exception ex)
            {
                AddToErrorLog(ex);
            }
        }

        public static void AddToErrorLog(Exception ex)
        {
            AddToErrorLog(ex.ToString());
        }

        /// <summary>
        /// The error goes to Errors.log in the data folder and to the update service's error log.
        /// </summary>
        public static void AddToErrorLog(string message)
        {
            WriteToFile(ERROR_LOG_FILE_NAME, message);
            UpdateHelper.Inst.SendLog(message);
        }

        public static void AddToLog(string message)
        {
            WriteToFile(LOG_FILE_NAME, message);
        }

        /// <summary>
        /// A log that cannot be written is dropped, since there is nowhere left to report it.
        /// </summary>
        private static void WriteToFile(string fileName, string message)
        {
            try
            {
                lock (fileLocker)
                {
                    File.AppendAllText(Path.Combine(Utils.GetDataFolder(), fileName),
                        DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " " + message + Environment.NewLine);
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// The icon the shell shows for a file or folder, or null when there is none.
        /// </summary>
        public static Bitmap GetPathBitmap(string path)
        {
            try
            {
                if (File.Exists(path))
                {
                    using (Icon icon = Icon.ExtractAssociatedIcon(path))
                    {
                        return icon.ToBitmap();
                    }
                }
                // ExtractAssociatedIcon takes files only; a folder's icon comes from the shell.
                SHFILEINFO info = new SHFILEINFO();
                if (SHGetFileInfo(path, 0, ref info, (uint)Marshal.SizeOf(info), SHGFI_ICON | SHGFI_LARGEICON) != IntPtr.Zero
                    && info.hIcon != IntPtr.Zero)
                {
                    using (Icon icon = Icon.FromHandle(info.hIcon))
                    {
                        Bitmap bmp = icon.ToBitmap();
                        DestroyIcon(info.hIcon);
                        return bmp;
                    }
                }
            }
            catch (Exception ex)
            {
                AddToLog("No icon for '" + path + "': " + ex.Message);
            }
            return null;
        }

        /// <summary>
        /// The icon of the program that opens http links, or null when none is registered.
        /// </summary>
        public static Bitmap GetDefaultBrowserIcon()
        {
            try
            {
                using (RegistryKey key = Registry.ClassesRoot.OpenSubKey(@"http\shell\open\command"))
                {
                    string command = key != null ? key.GetValue(null) as string : null;
                    if (!string.IsNullOrEmpty(command))
                    {
                        // e.g. "C:\Program Files\Browser\browser.exe" -- "%1"
                        string exe = command.StartsWith("\"")
                            ? command.Substring(1, command.IndexOf('"', 1) - 1)
                            : command.Split(' ')[0];
                        return GetPathBitmap(exe);
                    }
                }
            }
            catch (Exception ex)
            {
                AddToErrorLog(ex);
            }
            return null;
        }

        /// <summary>
        /// The XML says it is UTF-8, the encoding File.WriteAllText saves it in.
        /// </summary>
        public static string SerializeObjectToString(object obj)
        {
            XmlSerializer serializer = new XmlSerializer(obj.GetType());
            using (MemoryStream stream = new MemoryStream())
            {
                using (XmlWriter writer = XmlWriter.Create(stream, new XmlWriterSettings() { Encoding = new UTF8Encoding(false), Indent = true }))
                {
                    serializer.Serialize(writer, obj);
                }
                return Encoding.UTF8.GetString(stream.ToArray());
            }
        }

        #region shell32
        private const uint SHGFI_ICON = 0x000000100;
        private const uint SHGFI_LARGEICON = 0x000000000;

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private struct SHFILEINFO
        {
            public IntPtr hIcon;
            public int iIcon;
            public uint dwAttributes;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
            public string szDisplayName;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 80)]
            public string szTypeName;
        }

        [DllImport("shell32.dll", CharSet = CharSet.Unicode)]
        private static extern IntPtr SHGetFileInfo(string pszPath, uint dwFileAttributes, ref SHFILEINFO psfi, uint cbFileInfo, uint uFlags);

        [DllImport("user32.dll")]
        private static extern bool DestroyIcon(IntPtr hIcon);
        #endregion
    }
}
