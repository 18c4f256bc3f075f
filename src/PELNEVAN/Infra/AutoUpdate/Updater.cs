/*
 * Brings a local folder up to date from a version manifest. DoUpdate compares each listed file's
 * MD5 with the copy on disk, downloads the missing or differing files into a GUID-named folder
 * under the target, and checks their hashes. It then copies the current versions of the replaced
 * files into a timestamped backup folder and copies the downloads over the target. The download
 * and backup folders are deleted in a finally block. CopyFile deals with a destination it cannot
 * overwrite by renaming it to a numbered ".bak" name and copying again. RemoveBackupFiles clears
 * those names from the top-level folder after an update and once in Start. Progress goes to
 * StatusChanged subscribers and to WriteToLog, which passes text on to the app log only in user
 * mode.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Diagnostics;
using Fences.WSUpdater;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Windows.Forms;

namespace PELNEVAN.Infra.AutoUpdate
{
    // This Updater is used to update files on a remote station(server or client) using files from the central update server

    public class Updater : IDisposable
    {
        /// <summary>
        /// dirPath is the target root that every relative path is resolved against;
        /// baseBackupDirPath is a GUID folder under it, fixed in the constructor; backupDirPath is
        /// a timestamped subfolder set on each update.
        /// </summary>
        string dirPath = null;
        string appPath = null;
        string productVersion = null;
        string backupDirPath = null;
        string baseBackupDirPath = null;
        bool disposed = false;
        /// <summary>
        /// Makes Start do its work only once per instance.
        /// </summary>
        bool inited = false;
        string applicationId = null;
        bool userMode = false;
        string datetimeFormat = "dd-MMM-yyyy HH:mm:ss";
        bool writeLog = false;
        string logPath = "update.log";

        public event EventHandler<StatusEventArgs> StatusChanged;

        /// <summary>
        /// Filled by PrepareFilesToCopy through CheckFileInDir; the manifest-driven DoUpdate builds
        /// its own lists instead.
        /// </summary>
        List<System.IO.FileInfo> filesToCopy = new List<FileInfo>();
        List<System.IO.FileInfo> filesToBackup = new List<System.IO.FileInfo>();

        public string DatetimeFormat
        {
            get { return datetimeFormat; }
            set { datetimeFormat = value; }
        }

        public bool WriteLog
        {
            get { return writeLog; }
            set { writeLog = value; }
        }

        public string LogPath
        {
            get
            {
                if (!string.IsNullOrEmpty(logPath) && logPath.IndexOf("\\") == -1)
                {
                    return Path.Combine(dirPath, logPath);
                }
                else
                {
                    return logPath;
                }
            }
            set { logPath = value; }
        }

        /// <summary>
        /// Only stores settings; nothing is created on disk until an update runs.
        /// </summary>
        public Updater(string directory, string applicationMainModule, string applicationId, bool userMode)
        {
            dirPath = directory;
            appPath = applicationMainModule;
            baseBackupDirPath = Path.Combine(dirPath, Guid.NewGuid().ToString());
            this.applicationId = applicationId;
            this.userMode = userMode;
        }

        public void Start()
        {
            // A second call returns at once, so stale ".bak" files are cleared only on the first
            // start.
            if (inited) return;
            inited = true;

            RemoveBackupFiles(dirPath);
            RaiseStatusChanged("File system watcher created for directory -> " + dirPath);
        }

        /// <summary>
        /// Returns -1 on failure with the exception text in message, 0 when no file needs updating,
        /// or the number of files copied; the steps are cleanup, download and verify, backup, copy,
        /// then removal of ".bak" files.
        /// </summary>
        public int DoUpdate(VersionInfo ui, out string message)
        {
            message = "";
            int ret = -1;
            Guid dirGuid = Guid.NewGuid();
            DirectoryInfo sourceFolder = null;
            this.RaiseStatusChanged("Starting update");
            try
            {
                // A failure while clearing a stale backup folder is logged and does not stop the
                // update.
                try
                {
                    DeleteDirectory(this.baseBackupDirPath);
                }
                catch (Exception exp0)
                {
                    this.WriteToLog("Error cleaning backup folder -> " + exp0.ToString());
                }

                this.ValidateDirectoryExist(baseBackupDirPath);
                DirectoryInfo diRoot = new DirectoryInfo(this.dirPath);
                string updateTempFolderPat = Path.Combine(dirPath, dirGuid.ToString());
                sourceFolder = new DirectoryInfo(updateTempFolderPat);
                this.ValidateDirectoryExist(updateTempFolderPat);
                List<FileInfo> fileToBackup;
                // A hash mismatch or an unsafe path inside GetFiles throws, which ends up in the
                // outer catch and gives -1.
                FileInfo[] files = GetFiles(ui, diRoot, sourceFolder, out fileToBackup, applicationId, userMode);
                if (files != null && files.Length > 0)
                {
                    this.WriteToLog(files.Length + " to copy.");
                    // The backup subfolder is named from the current time, so repeated updates use
                    // separate folders.
                    this.backupDirPath = Path.Combine(this.baseBackupDirPath, DateTime.Now.ToString("ddMMyyyy-HHmmss"));
                    this.CreateBackup(fileToBackup.ToArray());
                    ret = DoUpdate(files, sourceFolder.FullName);
                    // Clears the ".bak" copies that CopyFile made in the top-level folder while
                    // replacing files.
                    RemoveBackupFiles(this.dirPath);
                }
                else
                {
                    ret = 0;
                    this.RaiseStatusChanged("No file to update");
                }
            }
            catch (Exception exp)
            {
                message = exp.ToString();
                ret = -1;
                this.RaiseStatusChanged("update failed->" + exp.ToString());
                this.WriteToLog("Update failed -> " + exp.ToString());
            }
            finally
            {
                // Runs even after a failure, so neither the backups nor the downloads last beyond
                // this call.
                DeleteDirectory(baseBackupDirPath);
                if (sourceFolder != null)
                {
                    DeleteDirectory(sourceFolder.FullName);
                }
            }
            return ret;
        }

        /// <summary>
        /// Maps each downloaded file back to the target by cutting the download folder prefix from
        /// its path; with source "D:\App\&lt;guid&gt;", the file "D:\App\&lt;guid&gt;\lib\a.dll"
        /// becomes "lib\a.dll" and then "D:\App\lib\a.dll". Returns the count of files copied, or 0
        /// when the source folder is missing.
        /// </summary>
        private int DoUpdate(FileInfo[] files, string sourceBasePath)
        {
            int result = 0;
            this.WriteToLog("Updating files...");
            DirectoryInfo diSource = new DirectoryInfo(sourceBasePath);
            if (diSource.Exists)
            {
                foreach (FileInfo fi in files)
                {
                    string destFilepath = fi.FullName.Replace(sourceBasePath, "");
                    if (destFilepath.StartsWith(Path.DirectorySeparatorChar.ToString())) destFilepath = destFilepath.Substring(1);
                    destFilepath = Path.Combine(dirPath, destFilepath);
                    if (this.CopyFile(fi.FullName, destFilepath, true, true))
                    {
                        result++;
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Returns the downloaded, hash-checked files and fills filesToBackup with the existing
        /// target files that will be replaced; returns null when the manifest lists no files.
        /// </summary>
        internal static FileInfo[] GetFiles(VersionInfo ui,DirectoryInfo destinationPath, DirectoryInfo downloadFolder, out List<System.IO.FileInfo> filesToBackup, string applicationId, bool userMode)
        {
            filesToBackup = new List<FileInfo>();
            try
            {
                if (ui != null && ui.Files != null && ui.Files.Length > 0)
                {
                    List<VersionFileInfo> newVersionFilesToDownload = new List<VersionFileInfo>();
                    foreach (VersionFileInfo vfi in ui.Files)
                    {
                        string destFilePath = GetFilePath(vfi, destinationPath);
                        FileInfo destFile = new FileInfo(destFilePath);
                        // An existing file whose hash differs is both downloaded and backed up, a
                        // matching file is skipped, and a missing file is downloaded without a
                        // backup.
                        if (destFile.Exists)
                        {
                            string hash = PELNEVAN.Infra.IO.File.GetMD5Hash(destFile.FullName);
                            if (hash != vfi.Hash)
                            {
                                newVersionFilesToDownload.Add(vfi);
                                filesToBackup.Add(destFile);
                            }
                            else
                            {
                            }
                        }
                        else
                        {
                            newVersionFilesToDownload.Add(vfi);
                        }
                    }

                    return GetNewVersionFiles(ui.SourceURL, newVersionFilesToDownload.ToArray(), downloadFolder, applicationId, userMode);
                }
            }
            catch (Exception exp)
            {
                // In user mode the error is logged here and then rethrown, so the caller's catch
                // still sees it.
                if(userMode) 
                Fences.Common.AddToErrorLog(exp);
                throw;
            }
            return null;
        }

        private static FileInfo[] GetNewVersionFiles(string sourceUrl, VersionFileInfo[] files, DirectoryInfo destinationPath, string applicationId, bool userMode)
        {
            if (files != null && files.Length > 0)
            {
                List<FileInfo> copiedFiles = new List<FileInfo>();
                foreach (VersionFileInfo vfi in files)
                {
                    string destFilePath = GetFilePath(vfi, destinationPath);
                    // Each file is requested by its manifest Id plus the application id, with an
                    // empty SId parameter.
                    string url = string.Format("{0}?Id={1}&appId={2}&SId={3}", sourceUrl, vfi.Id, applicationId, "");
                    Directory.CreateDirectory(Path.GetDirectoryName(destFilePath));
                    // A download that returns false is silently left out of the result, while a
                    // hash mismatch throws and aborts the whole update.
                    if(PELNEVAN.Infra.IO.File.DownloadFileHttp(url, destFilePath))
                    {
                        string md5str = PELNEVAN.Infra.IO.File.GetMD5Hash(destFilePath);
                        if (md5str == vfi.Hash)
                        {
                            copiedFiles.Add(new FileInfo(destFilePath));
                        }
                        else
                        {
                            throw new Exception("Hash mismatch");
                        }
                    }
                }
                return copiedFiles.ToArray();
            }
            return null;
        }

        #region Update Helpers

        /// <summary>
        /// Strips one leading backslash so Path.Combine does not treat the name as rooted,
        /// normalizes the result, and requires it to lie under the root with a trailing separator;
        /// with root "C:\App", the name "..\x.dll" becomes "C:\x.dll" and throws, and "C:\App2\..."
        /// is rejected as well. A null or blank name gives null.
        /// </summary>
        static string GetFilePath(VersionFileInfo fi, DirectoryInfo diRoot)
        {
            if (fi != null && fi.Name != null && fi.Name.Trim().Length > 0)
            {
                string fileName = fi.Name;
                if (fileName.StartsWith("\\"))
                {
                    fileName = fileName.Substring(1);
                }
                string rootPath = Path.GetFullPath(diRoot.FullName);
                if (!rootPath.EndsWith(Path.DirectorySeparatorChar.ToString()))
                {
                    rootPath += Path.DirectorySeparatorChar;
                }
                string destFilePath = Path.GetFullPath(Path.Combine(rootPath, fileName));
                if (!destFilePath.StartsWith(rootPath, StringComparison.OrdinalIgnoreCase))
                {
                    throw new InvalidOperationException("File path is outside the target folder: " + fi.Name);
                }
                return destFilePath;
            }
            return null;
        }

        /// <summary>
        /// Shared by GetNextAvailableName and RemoveBackupFiles, so only files with this suffix are
        /// cleaned up.
        /// </summary>
        static string bakupExtension = ".bak";

        /// <summary>
        /// Mirrors each file's path relative to dirPath under backupDirPath; the copy uses neither
        /// overwrite nor rename, so a failed backup just returns false and is not checked.
        /// </summary>
        private void CreateBackup(FileInfo[] filesToBackup)
        {
            foreach (FileInfo fi in filesToBackup)
            {
                string destPath = fi.FullName.Replace(this.dirPath, "");
                if (destPath.StartsWith(Path.DirectorySeparatorChar.ToString())) destPath = destPath.Substring(1);
                destPath = Path.Combine(backupDirPath, destPath);
                CopyFile(fi.FullName, destPath, false, false);
            }
        }

        #endregion


        #region Update Methods

        /// <summary>
        /// Clears filesToCopy and scans dir against dirPath, recording new and changed files.
        /// </summary>
        void PrepareFilesToCopy(string dir)
        {
            this.WriteToLog("Preparing files to copy...");
            this.filesToCopy.Clear();
            DirectoryInfo di = new DirectoryInfo(dir);
            if (di.Exists)
            {
                DirectoryInfo diRoot = new DirectoryInfo(this.dirPath);
                CheckFileInDir(di, diRoot);
            }
        }

        /// <summary>
        /// A target counts as changed when its length, creation time or last-write time differs
        /// from the source; a missing target is only queued for copying. Subfolders are walked
        /// recursively even when the matching target folder does not exist.
        /// </summary>
        private void CheckFileInDir(DirectoryInfo diSource, DirectoryInfo diTarget)
        {
            FileInfo[] fis = diSource.GetFiles();
            foreach (FileInfo sourceInfo in fis)
            {
                FileInfo targetInfo = new FileInfo(Path.Combine(diTarget.FullName, sourceInfo.Name));
                if (targetInfo.Exists)
                {
                    if (sourceInfo.Length != targetInfo.Length || sourceInfo.CreationTime != targetInfo.CreationTime || sourceInfo.LastWriteTime != targetInfo.LastWriteTime)
                    {
                        this.filesToCopy.Add(sourceInfo);
                        this.filesToBackup.Add(targetInfo);
                    }
                }
                else
                {
                    this.filesToCopy.Add(sourceInfo);
                }
            }

            DirectoryInfo[] diSubDirSource = diSource.GetDirectories();
            foreach (DirectoryInfo diSubSource in diSubDirSource)
            {
                DirectoryInfo diSubTarget = new DirectoryInfo(Path.Combine(diTarget.FullName, diSubSource.Name));
                CheckFileInDir(diSubSource, diSubTarget);
            }
        }

        /// <summary>
        /// Copies recursively but skips a source subfolder that is the destination itself
        /// (case-insensitive), so copying into one's own subfolder does not recurse into the copy.
        /// </summary>
        private void CopyDirectory(string source, string dest, bool overwrite, bool backupIfExist)
        {
            try
            {
                DirectoryInfo diSource = new DirectoryInfo(source);
                DirectoryInfo diTarget = new DirectoryInfo(dest);
                if (diSource.Exists)
                {
                    ValidateDirectoryExist(dest);
                    foreach (FileInfo fi in diSource.GetFiles())
                    {
                        this.CopyFile(fi.FullName, Path.Combine(diTarget.FullName, fi.Name), overwrite, backupIfExist);
                    }

                    foreach (DirectoryInfo subDiSource in diSource.GetDirectories())
                    {
                        if (subDiSource.FullName.ToLower() != diTarget.FullName.ToLower())
                        {
                            DirectoryInfo nextTargetSubDir = new DirectoryInfo(Path.Combine(diTarget.FullName, subDiSource.Name));
                            CopyDirectory(subDiSource.FullName, nextTargetSubDir.FullName, overwrite, backupIfExist);
                        }
                        else
                        {
                        }
                    }
                }
            }
            catch (Exception exp)
            {
                throw exp;
            }
        }

        /// <summary>
        /// Returns true after a copy that succeeds and false when the source is missing. An
        /// IOException on the first copy, for example a locked target, leads to renaming the
        /// existing target to a free ".bak" name and copying again, but only when backupIfExist is
        /// set. Other exceptions from the first copy reach the caller.
        /// </summary>
        private bool CopyFile(string source, string dest, bool overwrite, bool backupIfExist)
        {
            FileInfo fiSource = new FileInfo(source);
            FileInfo fiDest = new FileInfo(dest);
            if (fiSource.Exists)
            {
                ValidateDirectoryExist(fiDest.Directory.FullName);
                bool needBackup = false;
                try
                {
                    fiSource.CopyTo(dest, overwrite);
                    this.CopyFileExtendedProperties(fiSource.FullName, dest, true, true);
                    return true;
                }
                catch (System.IO.IOException)
                {
                    needBackup = true;
                }
                if (needBackup)
                {
                    try
                    {
                        // backup file
                        if (backupIfExist)
                        {
                            string bakFile = GetNextAvailableName(fiDest);
                            if (bakFile != null)
                            {
                                fiDest.MoveTo(bakFile);
                                fiSource.CopyTo(dest, overwrite);
                                this.CopyFileExtendedProperties(fiSource.FullName, dest, true, true);
                                return true;
                            }
                        }
                    }
                    catch (Exception exp1)
                    {
                        this.WriteToLog("Copy file failed -> " + exp1.ToString());
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Appends the counter and ".bak" to the full file name, so "a.dll" becomes "a.dll1.bak",
        /// then "a.dll2.bak"; a null or missing file gives "".
        /// </summary>
        public static string GetNextAvailableName(FileInfo file)
        {
            if (file != null && file.Exists)
            {
                string bakFileName = "";
                int i = 1;
                do
                {
                    bakFileName = Path.Combine(file.Directory.FullName, file.Name + (i++).ToString() + bakupExtension);
                }
                while (File.Exists(bakFileName));
                return bakFileName;
            }
            else
            {
                return "";
            }
        }

        /// <summary>
        /// Looks only at the top level of path, deletes with errors suppressed, and logs failures
        /// such as a missing folder.
        /// </summary>
        internal static void RemoveBackupFiles(string path)
        {
            try
            {
                DirectoryInfo di = new DirectoryInfo(path);

                FileInfo[] fiToRemove = di.GetFiles("*" + bakupExtension);
                foreach (FileInfo fi in fiToRemove)
                {
                    DeleteFile(fi.FullName, true);
                }
            }
            catch (Exception exp)
            {
                Fences.Common.AddToErrorLog(exp);
            }
        }


        /// <summary>
        /// Deletes files one by one, logging any that cannot be deleted, then recurses into
        /// subfolders and finally tries a recursive Directory.Delete whose errors are ignored.
        /// Returns true if the folder existed and false if it was missing or enumeration failed.
        /// </summary>
        bool DeleteDirectory(string path)
        {
            try
            {
                if (Directory.Exists(path))
                {
                    string[] files = Directory.GetFiles(path);
                    foreach (string file in files)
                    {
                        DeleteFile(file);
                    }

                    files = Directory.GetDirectories(path);
                    foreach (string dir in files)
                    {
                        DeleteDirectory(dir);
                    }

                    try
                    {
                        Directory.Delete(path, true);
                    }
                    catch { }

                    return true;
                }
            }
            catch (Exception exp)
            {
                Fences.Common.AddToErrorLog(exp);
            }
            return false;
        }

        /// <summary>
        /// Instance wrapper that turns a delete failure into a log entry instead of an exception.
        /// </summary>
        void DeleteFile(string filePath)
        {
            try
            {
                DeleteFile(filePath, false);
            }
            catch (Exception deleteExp)
            {
                this.WriteToLog("Could not delete file '" + filePath + "'. " + deleteExp.Message);
            }
        }

        /// <summary>
        /// Deleting a missing file does nothing; other errors are rethrown unless supressError is
        /// set.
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

        private void ValidateDirectoryExist(string dirPath)
        {
            if (!Directory.Exists(dirPath))
            {
                // Builds each prefix with a trailing backslash and creates any that are missing;
                // "C:\App\x" checks "C:\", "C:\App\", then "C:\App\x\".
                string[] directoryHierarcy = dirPath.Split(new char[] { '\\' });
                if (directoryHierarcy.Length > 0)
                {
                    string iDirectory = "";
                    for (int i = 0; i < directoryHierarcy.Length; i++)
                    {
                        iDirectory += directoryHierarcy[i] + "\\";

                        if (!Directory.Exists(iDirectory))
                        {
                            Directory.CreateDirectory(iDirectory);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Copies the three timestamps and the ACL. SetAccessRuleProtection(true, true) turns the
        /// source's inherited rules into explicit ones, so the destination keeps the source's
        /// permissions instead of inheriting from its new folder. Failures are only logged.
        /// </summary>
        private void CopyFileExtendedProperties(string fiSource, string destFilePath, bool reserveTimes, bool reserveSecurity)
        {
            try
            {
                if (File.Exists(fiSource) && File.Exists(destFilePath))
                {
                    if (reserveTimes)
                    {
                        File.SetCreationTime(destFilePath, File.GetCreationTime(fiSource));
                        File.SetLastAccessTime(destFilePath, File.GetLastAccessTime(fiSource));
                        File.SetLastWriteTime(destFilePath, File.GetLastWriteTime(fiSource));
                    }
                    if (reserveSecurity)
                    {
                        FileSecurity fiSec = File.GetAccessControl(fiSource);
                        fiSec.SetAccessRuleProtection(true, true);
                        File.SetAccessControl(destFilePath, fiSec);
                    }
                }
            }
            catch (Exception exp)
            {
                this.WriteToLog("Copy extended file properties failed -> " + exp.ToString());
            }
        }

        #endregion

        private void RaiseStatusChanged(string text)
        {
            // Does nothing when there are no subscribers.
            if (this.StatusChanged != null)
            {
                this.StatusChanged(this, new StatusEventArgs(text));
            }
        }

        private void WriteToLog(string text)
        {
            WriteToLog(text, userMode);
        }

        /// <summary>
        /// Text always goes to the debug output and reaches the app log only in user mode.
        /// </summary>
        private static void WriteToLog(string text, bool userMode)
        {
            Debug.WriteLine(text);
            if (userMode)
            {
                Fences.Common.AddToLog(text);
            }
        }

        #region IDisposable Members

        /// <summary>
        /// Only sets the disposed flag; calling it again has no effect.
        /// </summary>
        public void Dispose()
        {
            if (!this.disposed)
            {
                this.disposed = true;
            }
        }

        #endregion
    }
}
