/*
 * Shared static helpers for the app: a cached process id, per-user folder paths, checks on window
 * ownership, colors and hotkeys, and file-system helpers that build folder chains, pick unused
 * names, and write or delete files. GetDataFolder calls GetFilesFolder, which calls
 * EnsurePathExist, so the first call to either one creates the folders on disk and later calls
 * return the cached string. GetMainFileVersion reads the version from the running assembly's file
 * when that file exists. Otherwise it extracts an embedded resource to a temporary file, reads
 * that file's version and deletes it. RestartMe starts another instance of the executable with
 * update arguments that carry the current process id.
 */
using System;
using System.IO;
using System.Reflection;
using System.Windows.Forms;

namespace Fences
{
    public static class Utils
    {
        // Common paths
        private const string ROOT_FOLDER_NAME = "PELNEVAN-Fences";
        private const string DATA_FOLDER_NAME = ".data";
        /// <summary>
        /// An empty string means the path has not been computed yet; the Get methods below fill
        /// these once and reuse them afterwards.
        /// </summary>
        private static string rootFolderPath = "";
        private static string dataFolderPath = "";

        /// <summary>
        /// Zero means the id has not been read yet; ProcessId fills it on first access and returns
        /// it as uint to match the out value of GetWindowThreadProcessId.
        /// </summary>
        private static int processId = 0;
        public static uint ProcessId
        {
            get
            {
                if (processId == 0)
                {
                    processId = System.Diagnostics.Process.GetCurrentProcess().Id;
                }
                return (uint)processId;
            }
        }

        public static void EnsurePathExist(DirectoryInfo directory)
        {
            string[] paths = directory.FullName.Split(new string[] { "\\" }, StringSplitOptions.RemoveEmptyEntries);
            if (paths.Length > 0)
            {
                string currentPath = "";
                foreach (string subPath in paths)
                {
                    if (currentPath == "")
                    {
                        currentPath = subPath;
                    }
                    else
                    {
                        currentPath = currentPath + "\\" + subPath;
                    }

                    if(!System.IO.Directory.Exists(currentPath)) {
                        System.IO.Directory.CreateDirectory(currentPath);
                    }
                }
            }
        }

        /// <summary>
        /// True when the window's owning process, as reported by GetWindowThreadProcessId, is this
        /// process.
        /// </summary>
        public static bool IsSameApplication(IntPtr handle)
        {
            uint processid1 = 0;
            Win32.NativeMethods.GetWindowThreadProcessId(handle, out processid1);
            return processid1 == ProcessId;
        }

        /// <summary>
        /// True when both windows belong to the same process, whichever process that is.
        /// </summary>
        public static bool IsSameApplication(IntPtr handle1, IntPtr handle2)
        {
            uint processid1 = 0, processid2 = 0;
            Win32.NativeMethods.GetWindowThreadProcessId(handle1, out processid1);
            Win32.NativeMethods.GetWindowThreadProcessId(handle2, out processid2);
            return processid1 == processid2;
        }

        /// <summary>
        /// Builds the label in the fixed order Alt, Control, Shift, Win, appending " + " after each
        /// flag that is set and then cutting the final three characters; Control|Shift gives
        /// "Control + Shift + " and then "Control + Shift", and no flags gives "".
        /// </summary>
        public static string GetModifiersString(KeyboardHook.ModifierKeys keys)
        {
            string strModifiers = "";
            if ((keys & KeyboardHook.ModifierKeys.Alt) != 0)
            {
                strModifiers += KeyboardHook.ModifierKeys.Alt.ToString() + " + ";
            }
            if ((keys & KeyboardHook.ModifierKeys.Control) != 0)
            {
                strModifiers += KeyboardHook.ModifierKeys.Control.ToString() + " + ";
            }
            if ((keys & KeyboardHook.ModifierKeys.Shift) != 0)
            {
                strModifiers += KeyboardHook.ModifierKeys.Shift.ToString() + " + ";
            }
            if ((keys & KeyboardHook.ModifierKeys.Win) != 0)
            {
                strModifiers += KeyboardHook.ModifierKeys.Win.ToString() + " + ";
            }
            if (strModifiers.Length > 0) strModifiers = strModifiers.Substring(0, strModifiers.Length - 3).Trim();
            return strModifiers;
        }

        /// <summary>
        /// Rejects None and the bare Control, Shift and Alt (Menu) keys, so a hotkey must include a
        /// non-modifier key.
        /// </summary>
        public static bool IsValidHotKey(Keys key)
        {
            return !(key == Keys.None || key == Keys.ControlKey || key == Keys.ShiftKey || key == Keys.Menu);
        }

        /// <summary>
        /// Compares only the ARGB components, so a named color and an unnamed color with the same
        /// values count as equal, which Color.Equals does not do.
        /// </summary>
        public static bool IsSameColor(System.Drawing.Color c1, System.Drawing.Color c2)
        {
            return c1.A == c2.A && c1.R == c2.R && c1.G == c2.G && c1.B == c2.B;
        }

        /// <summary>
        /// The root is USERPROFILE plus the fixed folder name; it is created on the first call
        /// only, and later calls trust the cached path.
        /// </summary>
        public static string GetFilesFolder()
        {
            if (string.IsNullOrEmpty(rootFolderPath))
            {
                string userFolderPath = System.Environment.GetEnvironmentVariable("USERPROFILE");
                rootFolderPath = System.IO.Path.Combine(userFolderPath, ROOT_FOLDER_NAME);
                EnsurePathExist(new DirectoryInfo(rootFolderPath));
            }
            return rootFolderPath;
        }

        public static string GetDataFolder()
        {
            if (string.IsNullOrEmpty(dataFolderPath))
            {
                // Goes through GetFilesFolder so that the root exists before the data subfolder is
                // created under it.
                rootFolderPath = GetFilesFolder();
                dataFolderPath = System.IO.Path.Combine(rootFolderPath, DATA_FOLDER_NAME);
                EnsurePathExist(new DirectoryInfo(dataFolderPath));
            }
            return dataFolderPath;
        }

        /// <summary>
        /// Only starts the new process with "-update -pid=&lt;current id&gt;" and does not end this
        /// one; a failed start is logged and swallowed.
        /// </summary>
        internal static void RestartMe()
        {
            try
            {
                System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo()
                {
                    FileName = Application.ExecutablePath,
                    Arguments = "-update -pid=" + System.Diagnostics.Process.GetCurrentProcess().Id
                });
            }
            catch (Exception exp)
            {
                Common.AddToLog(exp.ToString());
            }
        }

        /// <summary>
        /// Returns null when the location cannot be read; callers also treat an empty location as
        /// unavailable.
        /// </summary>
        internal static string GetMainFilePath()
        {
            try
            {
                return System.Reflection.Assembly.GetExecutingAssembly().Location;
            }
            catch (Exception)
            {
            }
            return null;
        }

        public static void SaveStreamToFile(string fileFullPath, Stream stream)
        {
            // An empty stream creates no file at all.
            if (stream.Length == 0) return;

            using (FileStream fileStream = System.IO.File.Create(fileFullPath, (int)stream.Length))
            {
                // Reads the stream with one Read call into a buffer sized to its Length and writes
                // as many bytes as that call returned, so the stream must support Length.
                byte[] bytesInStream = new byte[stream.Length];
                int c = stream.Read(bytesInStream, 0, bytesInStream.Length);

                fileStream.Write(bytesInStream, 0, c);
                fileStream.Flush();
            }
        }

        /// <summary>
        /// Copies the embedded DLL resource to path; any failure, including a missing resource, is
        /// logged and gives false.
        /// </summary>
        private static bool ExtractFile(string path)
        {
            try
            {
                Assembly thisExe = Assembly.LoadFrom(Application.ExecutablePath);

                using (System.IO.Stream fileStream = thisExe.GetManifestResourceStream("FencesLoader.Resources.Fences.dll"))
                {
                    Utils.SaveStreamToFile(path, fileStream);
                }
                return true;
            }
            catch (Exception exp)
            {
                Fences.Common.AddToErrorLog(exp);
            }
            return false;
        }

        internal static string GetMainFileVersion()
        {
            try
            {
                // The first branch reads the version straight from the assembly file on disk; the
                // else branch is used when that file cannot be found.
                string appPath = GetMainFilePath();
                if (!string.IsNullOrEmpty(appPath) && System.IO.File.Exists(appPath))
                {
                    System.Diagnostics.FileVersionInfo fvi = System.Diagnostics.FileVersionInfo.GetVersionInfo(appPath);
                    return fvi.ProductVersion;
                }
                else
                {
                    // extract current version from assembly
                    string tempPath = System.Environment.GetEnvironmentVariable("TEMP");
                    // A GUID name keeps the extracted copy from colliding with other temp files.
                    string fullTempPath = System.IO.Path.Combine(tempPath, Guid.NewGuid().ToString());

                    ExtractFile(fullTempPath);

                    string ver = System.Diagnostics.FileVersionInfo.GetVersionInfo(fullTempPath).ProductVersion;
                    // Deletion errors are suppressed so that a leftover temp file does not lose
                    // the version that was already read.
                    DeleteFile(fullTempPath, true);
                    return ver;
                }
            }
            catch (Exception exp)
            {
                Common.AddToLog(exp.ToString());
            }
            return null;
        }

        /// <summary>
        /// Deleting a file that does not exist does nothing; other failures are rethrown unless
        /// supressError is true.
        /// </summary>
        internal static void DeleteFile(string filePath, bool supressError)
        {
            try
            {
                if (File.Exists(filePath))
                {
                    File.Delete(filePath);
                }
            }
            catch (Exception deleteExp)
            {
                if (!supressError)
                {
                    throw deleteExp;
                }
            }
        }

        /// <summary>
        /// When the name is taken by a file or a folder, a counter from 1 is inserted before the
        /// extension until the name is free; if "notes.txt" and "notes1.txt" exist, the result is
        /// "notes2.txt". A null argument gives "".
        /// </summary>
        public static string GetNextAvailableFileName(System.IO.FileInfo file)
        {
            if (file != null)
            {
                if (file.Exists || System.IO.Directory.Exists(file.FullName))
                {
                    string ext = file.Extension;
                    string nameWithoutExt = Path.GetFileNameWithoutExtension(file.Name);
                    string newFileName = "";
                    int i = 1;
                    do
                    {
                        newFileName = Path.Combine(file.Directory.FullName, nameWithoutExt + (i++).ToString() + ext);
                    }
                    while (System.IO.File.Exists(newFileName) || System.IO.Directory.Exists(newFileName));
                    return newFileName;
                }
                else
                {
                    return file.FullName;
                }
            }
            else
            {
                return "";
            }
        }

        /// <summary>
        /// Same scheme as for files, but the counter goes after the whole folder name ("Fence"
        /// becomes "Fence1"); a taken root folder has no parent, so the loop breaks and "" is
        /// returned.
        /// </summary>
        public static string GetNextAvailableDirName(System.IO.DirectoryInfo dir)
        {
            if (dir != null)
            {
                string dirPath = dir.FullName;
                if (dir.Exists || System.IO.File.Exists(dirPath))
                {
                    string dirName = dir.Name;
                    string newDir = "";
                    int i = 1;
                    do
                    {
                        if (dir.Parent != null)
                        {
                            newDir = Path.Combine(dir.Parent.FullName, dirName + (i++).ToString());
                        }
                        else
                        {
                            break;
                        }
                    }
                    while (System.IO.Directory.Exists(newDir) || System.IO.File.Exists(newDir));
                    return newDir;
                }
                else
                {
                    return dir.FullName;
                }
            }
            else
            {
                return "";
            }
        }
    }
}
