/*
 * Keeps fence items in step with the file system: items whose source is a file or directory are
 * grouped by upper-cased path, and one recursive FileSystemWatcher per drive root reports changes
 * on that drive. A deletion of a tracked path is held for 200 ms on its own thread. If a created
 * event with the same file name arrives first, the pair is treated as a move and
 * OnFenceItemSourceRenamed is raised with the new path; otherwise OnFenceItemSourceDeleted is
 * raised. Renames raise OnFenceItemSourceRenamed directly, and new entries placed directly on the
 * desktop are sent together through NewFiles once 700 ms pass without another.
 */
#define DEBUG
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Diagnostics;
using Fences.Objects;
using System.Threading;
using System.Management;
using System.Timers;

namespace Fences
{
    /// <summary>
    /// Implements IFenceListener. Instances come only from Instance, since the constructor is
    /// private.
    /// </summary>
    public class FileSystsemSync : IFenceListener
    {
        #region Private Class DeletedInfo
        /// <summary>
        /// A pending deletion of one tracked path, keyed by its upper-cased full path. Name keeps
        /// only the last path segment, which fsw_Created uses to spot a move. Setting Handled to
        /// true before the delay ends stops the delete from being reported.
        /// </summary>
        private class DeletedInfo
        {
            private EventHandler deleteRequest;
            private string key;
            private bool handled;
            private string path;
            private string name;
            private DateTime dateTime;

            public DeletedInfo(string key)
            {
                this.Key = key;
            }

            public string Key
            {
                get { return key; }
                private set { key = value; }
            }

            public bool Handled
            {
                get { return handled; }
                set { handled = value; }
            }

            public string Path
            {
                get { return path; }
                set { path = value; }
            }

            public string Name
            {
                get { return name; }
                set { name = value; }
            }

            public DateTime DateTime
            {
                get { return dateTime; }
                set { dateTime = value; }
            }

            public event EventHandler DeleteRequest
            {
                add
                {
                    // Lock-free subscribe: combine onto a snapshot and publish it with
                    // CompareExchange. If another thread changed the field in between, the
                    // returned value differs from the snapshot and the loop retries on the fresh
                    // value. Every event accessor in this class uses the same pattern.
                    EventHandler handler = deleteRequest;
                    EventHandler prevHandler;
                    do
                    {
                        prevHandler = handler;
                        EventHandler newHandler = (EventHandler)Delegate.Combine(prevHandler, value);
                        handler = System.Threading.Interlocked.CompareExchange(ref deleteRequest, newHandler, prevHandler);
                    } while (handler != prevHandler);
                }

                remove
                {
                    // Removal mirrors add: Delegate.Remove on the snapshot, retried until no
                    // concurrent change slipped in.
                    EventHandler handler = deleteRequest;
                    EventHandler prevHandler;
                    do
                    {
                        prevHandler = handler;
                        EventHandler removedHandler = (EventHandler)Delegate.Remove(prevHandler, value);
                        handler = System.Threading.Interlocked.CompareExchange<EventHandler>(ref this.deleteRequest, removedHandler, prevHandler);
                    } while (handler != prevHandler);
                }
            }

            /// <summary>
            /// Returns at once and makes the decision on a new thread, so the watcher callback is
            /// not blocked during the delay. Each call starts another thread.
            /// </summary>
            public void Delete()
            {
                Thread deleteThread = new Thread(new ThreadStart(DeleteInternal));
                deleteThread.Start();
            }

            private void DeleteInternal()
            {
                try
                {
                    // The 200 ms window gives a created event for the same name time to arrive and
                    // set Handled. That turns a delete-then-create pair into a move instead of a
                    // removal.
                    Thread.Sleep(200);
                    if (!Handled)
                    {
                        if (deleteRequest != null)
                        {
                            // Raised on this background thread; di_DeleteRequest then reports the
                            // removal and drops the entry. Any exception is swallowed here.
                            deleteRequest(this, EventArgs.Empty);
                        }
                    }
                    else
                    {

                    }
                }
                catch (Exception e)
                {

                }
            }
        }
        #endregion
        #region Private Class CreatedInfo
        /// <summary>
        /// A new desktop entry waiting for the next NewFiles batch. Key has an internal setter so
        /// fsw_Renamed can re-key the entry when the file is renamed before the batch fires.
        /// </summary>
        private class CreatedInfo
        {
            private EventHandler deleteRequest;
            private string key;
            private bool handled;
            private string path;
            private string name;
            private DateTime dateTime;

            public CreatedInfo(string key)
            {
                this.Key = key;
            }

            public string Key
            {
                get { return key; }
                internal set { key = value; }
            }

            public bool Handled
            {
                get { return handled; }
                set { handled = value; }
            }

            public string Path
            {
                get { return path; }
                set { path = value; }
            }

            public string Name
            {
                get { return name; }
                set { name = value; }
            }

            public DateTime DateTime
            {
                get { return dateTime; }
                set { dateTime = value; }
            }

            public event EventHandler DeleteRequest
            {
                add
                {
                    EventHandler handler = deleteRequest;
                    EventHandler prevHandler;
                    do
                    {
                        prevHandler = handler;
                        EventHandler newHandler = (EventHandler)Delegate.Combine(prevHandler, value);
                        handler = System.Threading.Interlocked.CompareExchange(ref deleteRequest, newHandler, prevHandler);
                    } while (handler != prevHandler);
                }

                remove
                {
                    EventHandler handler = deleteRequest;
                    EventHandler prevHandler;
                    do
                    {
                        prevHandler = handler;
                        EventHandler removedHandler = (EventHandler)Delegate.Remove(prevHandler, value);
                        handler = System.Threading.Interlocked.CompareExchange<EventHandler>(ref this.deleteRequest, removedHandler, prevHandler);
                    } while (handler != prevHandler);
                }
            }
        }
        #endregion

        private event FenceItemEventHandler fenceItemSourceDeleted = null;
        /// <summary>
        /// Raised with each FenceItem whose source was deleted and not recreated under the same
        /// name within the delay. Suppressed while Enabled is false.
        /// </summary>
        public event FenceItemEventHandler OnFenceItemSourceDeleted
        {
            add
            {
                FenceItemEventHandler handler = fenceItemSourceDeleted;
                FenceItemEventHandler prevHandler;
                do
                {
                    prevHandler = handler;
                    FenceItemEventHandler newHandler = (FenceItemEventHandler)Delegate.Combine(prevHandler, value);
                    handler = System.Threading.Interlocked.CompareExchange(ref fenceItemSourceDeleted, newHandler, prevHandler);
                } while (handler != prevHandler);
            }

            remove
            {
                FenceItemEventHandler handler = fenceItemSourceDeleted;
                FenceItemEventHandler prevHandler;
                do
                {
                    prevHandler = handler;
                    FenceItemEventHandler removedHandler = (FenceItemEventHandler)Delegate.Remove(prevHandler, value);
                    handler = System.Threading.Interlocked.CompareExchange<FenceItemEventHandler>(ref this.fenceItemSourceDeleted, removedHandler, prevHandler);
                } while (handler != prevHandler);
            }
        }

        private event FenceItemSourceRenameEventHandler fenceItemSourceRenamed = null;
        /// <summary>
        /// Raised with the item and its new full path, both for watcher renames and for
        /// delete-plus-create moves.
        /// </summary>
        public event FenceItemSourceRenameEventHandler OnFenceItemSourceRenamed
        {
            add
            {
                FenceItemSourceRenameEventHandler handler = fenceItemSourceRenamed;
                FenceItemSourceRenameEventHandler prevHandler;
                do
                {
                    prevHandler = handler;
                    FenceItemSourceRenameEventHandler newHandler = (FenceItemSourceRenameEventHandler)Delegate.Combine(prevHandler, value);
                    handler = System.Threading.Interlocked.CompareExchange(ref fenceItemSourceRenamed, newHandler, prevHandler);
                } while (handler != prevHandler);
            }

            remove
            {
                FenceItemSourceRenameEventHandler handler = fenceItemSourceRenamed;
                FenceItemSourceRenameEventHandler prevHandler;
                do
                {
                    prevHandler = handler;
                    FenceItemSourceRenameEventHandler removedHandler = (FenceItemSourceRenameEventHandler)Delegate.Remove(prevHandler, value);
                    handler = System.Threading.Interlocked.CompareExchange<FenceItemSourceRenameEventHandler>(ref this.fenceItemSourceRenamed, removedHandler, prevHandler);
                } while (handler != prevHandler);
            }
        }

        private event NewFilesEventHandler newFiles = null;
        /// <summary>
        /// Raised with the full paths of desktop entries that still exist when the 700 ms debounce
        /// ends.
        /// </summary>
        public event NewFilesEventHandler NewFiles
        {
            add
            {
                NewFilesEventHandler handler = newFiles;
                NewFilesEventHandler prevHandler;
                do
                {
                    prevHandler = handler;
                    NewFilesEventHandler newHandler = (NewFilesEventHandler)Delegate.Combine(prevHandler, value);
                    handler = System.Threading.Interlocked.CompareExchange(ref newFiles, newHandler, prevHandler);
                } while (handler != prevHandler);
            }

            remove
            {
                NewFilesEventHandler handler = newFiles;
                NewFilesEventHandler prevHandler;
                do
                {
                    prevHandler = handler;
                    NewFilesEventHandler removedHandler = (NewFilesEventHandler)Delegate.Remove(prevHandler, value);
                    handler = System.Threading.Interlocked.CompareExchange<NewFilesEventHandler>(ref this.newFiles, removedHandler, prevHandler);
                } while (handler != prevHandler);
            }
        }

        #region Singleton

        private string desktopFolder = null;
        public string DesktopFolder
        {
            get
            {
                if (desktopFolder == null)
                {
                    // Cached upper-cased desktop path. fsw_Created compares an upper-cased parent
                    // directory against it, so the check ignores case.
                    desktopFolder = System.Environment.GetFolderPath(System.Environment.SpecialFolder.DesktopDirectory).ToUpper();
                }
                return desktopFolder;
            }
        }

        private static FileSystsemSync inst = null;
        private static object instLocker = new object();

        /// <summary>
        /// Double-checked locking: the outer test skips the lock after the first creation, and the
        /// inner test stops two threads that both saw null from creating two instances.
        /// </summary>
        public static FileSystsemSync Instance
        {
            get
            {
                if (inst == null)
                    lock (instLocker)
                    {
                        if (inst == null)
                            inst = new FileSystsemSync();
                    }
                return inst;
            }
        }
        #endregion

        /// <summary>
        /// Debounce timer for NewFiles. It is restarted on each qualifying create, so it only
        /// elapses 700 ms after the last one.
        /// </summary>
        private System.Timers.Timer tmrCreated = null;
        private Dictionary<string, CreatedInfo> created = null;
        private Dictionary<string, DeletedInfo> deleted = null;
        /// <summary>
        /// Tracked fence items grouped by upper-cased source path. These lists are the live objects
        /// handed to the event-raising loops.
        /// </summary>
        Dictionary<string, List<FenceItem>> items = null;
        /// <summary>
        /// One watcher per upper-cased drive root, such as "C:\". These fields and their locker are
        /// static but are assigned in the instance constructor, which runs only through Instance.
        /// </summary>
        private static Dictionary<string, FileSystemWatcher> watchers = null;
        private static object watchersLocker = null;

        private FileSystsemSync()
        {
            items = new Dictionary<string, List<FenceItem>>();
            created = new Dictionary<string, CreatedInfo>();
            deleted = new Dictionary<string, DeletedInfo>();
            watchers = new Dictionary<string, FileSystemWatcher>();
            watchersLocker = new object();

            // AutoReset keeps its default, but tmrCreated_Tick turns the timer off itself, so each
            // start produces a single tick.
            tmrCreated = new System.Timers.Timer(700);
            tmrCreated.Enabled = false;
            tmrCreated.Elapsed += new ElapsedEventHandler(tmrCreated_Tick);
        }

        /// <summary>
        /// Gates OnFenceSourceRemoved and OnFenceSourceRenamed and, together with
        /// EnableNewItemsEvent, the collection of new desktop entries. Pending deletions are still
        /// consumed while it is false, so those changes are dropped rather than queued.
        /// </summary>
        private bool enabled = false;
        public bool Enabled
        {
            get { return enabled; }
            set { enabled = value; }
        }

        private bool enableNewItemsEvent = false;
        public bool EnableNewItemsEvent
        {
            get { return enableNewItemsEvent; }
            set { enableNewItemsEvent = value; }
        }

        /// <summary>
        /// Ensures a watcher exists for the drive that holds path. The path must exist at call
        /// time, or nothing is watched. Example: "c:\docs\a.txt" resolves to root "c:\" and key
        /// "C:\", so later items on that drive reuse the same watcher.
        /// </summary>
        private void AddFileSystemWatcher(String path)
        {
            try
            {
                if (File.Exists(path) || Directory.Exists(path))
                {
                    DirectoryInfo di = null;
                    // GetAttributes tells a directory from a file, so the matching Info type is
                    // used to find the root.
                    FileAttributes attr = File.GetAttributes(path);
                    if ((attr & FileAttributes.Directory) == FileAttributes.Directory)
                    {
                        di = new DirectoryInfo(path).Root;
                    }
                    else
                    {
                        di = new FileInfo(path).Directory.Root;
                    }

                    if (di != null)
                    {
                        string driveKey = di.FullName.ToUpper();
                        if (!watchers.ContainsKey(driveKey))
                        {
                            lock (watchersLocker)
                            {
                                if (!watchers.ContainsKey(driveKey))
                                {
                                    FileSystemWatcher watcher = new FileSystemWatcher(driveKey);
                                    // IncludeSubdirectories makes the single root watcher report
                                    // changes anywhere on the drive, which is how every tracked
                                    // path on it is covered.
                                    watcher.IncludeSubdirectories = true;
                                    watcher.NotifyFilter = NotifyFilters.FileName | NotifyFilters.DirectoryName | NotifyFilters.Size;
                                    watchers.Add(driveKey, watcher); 

                                    watcher.Deleted += new FileSystemEventHandler(fsw_Deleted);
                                    watcher.Renamed += new RenamedEventHandler(fsw_Renamed);
                                    watcher.Created += new FileSystemEventHandler(fsw_Created);

                                    // Handlers are attached before raising is enabled, so no early
                                    // event arrives without a handler.
                                    watcher.EnableRaisingEvents = true;
                                }
                            }
                        }
                    }
                }
            }
            catch(Exception ex)
            {
                // Any failure is logged. The caller has already added the path to items, so it
                // stays tracked even if no watcher was added.
                Common.AddToErrorLog(ex);
            }
        }

        #region Events

        /// <summary>
        /// Runs on a watcher thread. It first tries to match the new entry to a pending deletion,
        /// which makes it a move. Only an unmatched create is considered as a new desktop entry.
        /// </summary>
        void fsw_Created(object sender, FileSystemEventArgs e)
        {
            string[] allDeleted = null;
            // Keys are copied under the lock, so the loop below can lock per key while
            // di_DeleteRequest threads remove entries concurrently.
            lock (deleted)
            {
                allDeleted = new string[deleted.Keys.Count];
                deleted.Keys.CopyTo(allDeleted, 0);
            }

            bool isRenamed = false;
            if (allDeleted != null && allDeleted.Length > 0)
            {
                foreach (string di in allDeleted)
                {
                    // An entry may have been reported and removed since the copy, so presence is
                    // checked again under the lock.
                    if (deleted.ContainsKey(di))
                    {
                        lock (deleted)
                        {
                            if (deleted.ContainsKey(di))
                            {
                                // Only the last path segment is compared. e.Name "Docs\a.txt"
                                // gives "a.txt"; with no separator, LastIndexOf is -1 and the
                                // whole name is used. A same-named file anywhere on the drive
                                // therefore counts as the move target.
                                if (deleted[di].Name == e.Name.Substring(e.Name.LastIndexOf(System.IO.Path.DirectorySeparatorChar) + 1))
                                {
                                    // Every item on the old path is moved to e.FullPath. Iterating
                                    // from the end keeps the loop correct if a handler removes the
                                    // current item from this live list.
                                    List<FenceItem> fenceItems = GetByPath(deleted[di].Path);
                                    if (fenceItems != null && fenceItems.Count > 0)
                                    {
                                        for (int i = fenceItems.Count - 1; i >= 0; i--)
                                        {
                                            try
                                            {
                                                OnFenceSourceRenamed(fenceItems[i], e.FullPath);
                                            }
                                            catch (Exception ex) { }
                                        }
                                    }
                                    isRenamed = true;
                                    // Handled stops the entry's pending delay thread from
                                    // reporting a removal, and unsubscribing plus removing the key
                                    // finish the move. Every pending deletion with a matching name
                                    // is consumed, not just the first.
                                    deleted[di].Handled = true;
                                    deleted[di].DeleteRequest -= new EventHandler(di_DeleteRequest);
                                    deleted[di] = null;
                                    deleted.Remove(di);
                                }
                            }
                        }
                    }
                }
            }
            if (!isRenamed)
            {
                if (Enabled && EnableNewItemsEvent)
                {
                    try
                    {
                        // Only entries whose parent is exactly the desktop folder qualify. A file
                        // created in a desktop subfolder has a different parent and is ignored.
                        string path = System.IO.Path.GetDirectoryName(e.FullPath);
                        if (path.ToUpper() == DesktopFolder)
                        {
                            // Entries already gone by the time this handler runs are skipped.
                            if (File.Exists(e.FullPath) || Directory.Exists(e.FullPath))
                            {
                                // Turning the timer off and on restarts its 700 ms interval, so a
                                // burst of creates yields one tick after the last. Example:
                                // creates at 0, 300 and 500 ms fire once at about 1200 ms with all
                                // three paths.
                                tmrCreated.Enabled = false;
                                string key = e.FullPath.ToUpper();
                                lock (created)
                                {
                                    // A duplicate create for the same path keeps the first entry.
                                    if (!created.ContainsKey(key))
                                    {
                                        created.Add(key, new CreatedInfo(key) { DateTime = DateTime.Now, Path = e.FullPath });
                                    }
                                }
                                // Debug output is compiled in because DEBUG is defined at the top
                                // of this file.
                                System.Diagnostics.Debug.WriteLine(e.FullPath);
                                tmrCreated.Enabled = true;
                            }
                        }
                    }
                    catch (Exception ex) { }
                }
            }
        }

        /// <summary>
        /// The lookup uses the old path, so only items registered under it are reported. The items
        /// map is not re-keyed here.
        /// </summary>
        void fsw_Renamed(object sender, RenamedEventArgs e)
        {
            try
            {
                List<FenceItem> fenceItems = GetByPath(e.OldFullPath);
                if (fenceItems != null && fenceItems.Count > 0)
                {
                    for (int i = fenceItems.Count - 1; i >= 0; i--)
                    {
                        try
                        {
                            OnFenceSourceRenamed(fenceItems[i], e.FullPath);
                        }
                        catch (Exception ex) { }
                    }
                }

                // A desktop entry renamed before the batch fires is re-keyed. NewFiles then
                // reports its current name, and the existence check in OnFireCreated finds it.
                if (created != null && created.Count > 0 && created.ContainsKey(e.OldFullPath.ToUpper()))
                {
                    lock (created)
                    {
                        CreatedInfo ci = created[e.OldFullPath.ToUpper()];
                        if (ci != null)
                        {
                            created.Remove(ci.Key);

                            ci.Key = e.FullPath.ToUpper();
                            ci.Path = e.FullPath;

                            created.Add(ci.Key, ci);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Only deletions of tracked paths are recorded. A repeat delete of a key already pending
        /// refreshes its name, path and time and starts another delay thread. The presence check in
        /// di_DeleteRequest makes a late second report a no-op once the entry is gone.
        /// </summary>
        void fsw_Deleted(object sender, FileSystemEventArgs e)
        {
            try
            {
                List<FenceItem> fenceItems = GetByPath(e.FullPath);
                if (fenceItems != null && fenceItems.Count > 0)
                {
                    string key = e.FullPath.ToUpper();
                    lock (deleted)
                    {
                        if (!deleted.ContainsKey(key))
                        {
                            DeletedInfo di = new DeletedInfo(key);
                            di.DeleteRequest += new EventHandler(di_DeleteRequest);
                            deleted.Add(di.Key, di);
                        }
                        deleted[key].DateTime = DateTime.Now;
                        // Keeps only the last segment of the watcher-relative name, trimmed the
                        // same way fsw_Created trims e.Name, so the two can be compared.
                        deleted[key].Name = e.Name.Substring(e.Name.LastIndexOf(System.IO.Path.DirectorySeparatorChar) + 1);
                        deleted[key].Path = e.FullPath;
                        deleted[key].Delete();
                    }
                }
            }
            catch (Exception ex)
            {
            }
        }
        #endregion

        /// <summary>
        /// Runs on a thread-pool thread once 700 ms pass without a new create. The timer is stopped
        /// before the batch is sent.
        /// </summary>
        void tmrCreated_Tick(object sender, EventArgs e)
        {
            tmrCreated.Enabled = false;
            OnFireCreated();
        }

        /// <summary>
        /// Handles a deletion whose delay ended without a matching create: it reports each item on
        /// the path as deleted and drops the entry. Holding the deleted lock means fsw_Created
        /// cannot consume the same entry as a move at the same time.
        /// </summary>
        void di_DeleteRequest(object sender, EventArgs e)
        {
            if (sender != null && sender is DeletedInfo)
            {
                try
                {
                    DeletedInfo di = sender as DeletedInfo;
                    lock (deleted)
                    {
                        if (deleted.ContainsKey(di.Key))
                        {
                            List<FenceItem> fenceItems = GetByPath(deleted[di.Key].Path);
                            if (fenceItems != null && fenceItems.Count > 0)
                            {
                                for (int i = fenceItems.Count - 1; i >= 0; i--)
                                {
                                    try
                                    {
                                        OnFenceSourceRemoved(fenceItems[i]);
                                    }
                                    catch (Exception ex) { }
                                }
                            }
                            // The entry is removed even when Enabled is false and nothing was
                            // raised.
                            deleted.Remove(di.Key);
                            di = null;
                        }
                    }
                }
                catch (Exception ex)
                {

                }
            }
        }

        /// <summary>
        /// Only File and Directory items are tracked. Items are grouped by upper-cased path, so
        /// several FenceItems can share one source path.
        /// </summary>
        public void AddFenceItem(FenceItem item)
        {
            try
            {
                if (item != null && (item.Type == FenceItemType.File || item.Type == FenceItemType.Directory) && !string.IsNullOrEmpty(item.Path))
                {
                    string key = item.Path.ToUpper();
                    if (key != null)
                    {
                        if (!items.ContainsKey(key))
                        {
                            // Checked again under the items lock, so two callers adding the first
                            // item for a path create one list and call AddFileSystemWatcher once.
                            lock (items)
                            {
                                if (!items.ContainsKey(key))
                                {
                                    items.Add(key, new List<FenceItem>());
                                    AddFileSystemWatcher(item.Path);
                                }
                            }
                        }
                        if (items.ContainsKey(key))
                        {
                            // An item already in its path's list is not added twice.
                            if (!items[key].Contains(item))
                            {
                                items[key].Add(item);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Common.AddToErrorLog(ex);
            }
        }

        /// <summary>
        /// Removes the item from its path's list only. The emptied list and the drive watcher
        /// remain, and GetByPath then returns the empty list, which every caller's Count check
        /// treats as nothing to do.
        /// </summary>
        public void RemoveFenceItem(FenceItem item)
        {
            try
            {
                if (item != null && !string.IsNullOrEmpty(item.Path)
                    && (item.Type == FenceItemType.File || item.Type == FenceItemType.Directory))
                {
                    string key = item.Path.ToUpper();
                    if (items.ContainsKey(key))
                    {
                        if (items[key].Contains(item))
                        {
                            items[key].Remove(item);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Common.AddToErrorLog(ex);
            }
        }

        /// <summary>
        /// Returns the stored list itself, not a copy, or null for an empty or untracked path.
        /// Upper-casing makes the lookup ignore case, so "c:\a.txt" and "C:\A.TXT" find the same
        /// list.
        /// </summary>
        private List<FenceItem> GetByPath(string path)
        {
            try
            {
                if (!string.IsNullOrEmpty(path))
                {
                    string key = path.ToUpper();
                    if (items.ContainsKey(key))
                    {
                        return items[key];
                    }
                }
            }
            catch (Exception ex)
            {
                Common.AddToErrorLog(ex);
            }
            return null;
        }

        /// <summary>
        /// Runs on the caller's thread, which for deletions is a delay thread. It returns without
        /// raising while Enabled is false, and handler exceptions are swallowed.
        /// </summary>
        private void OnFenceSourceRemoved(FenceItem item)
        {
            try
            {
                if (!Enabled) return;
                if (fenceItemSourceDeleted != null)
                {
                    fenceItemSourceDeleted(item);
                }
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Called from watcher threads for renames and moves. It returns without raising while
        /// Enabled is false, and handler exceptions are swallowed.
        /// </summary>
        private void OnFenceSourceRenamed(FenceItem item, string newPath)
        {
            try
            {
                if (!Enabled) return;
                if (fenceItemSourceRenamed != null)
                {
                    fenceItemSourceRenamed(item, newPath);
                }
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Drains every pending desktop entry in one pass. Entries whose path no longer exists are
        /// dropped, and the map is cleared either way, so each path is reported at most once per
        /// batch.
        /// </summary>
        private void OnFireCreated()
        {
            try
            {
                if (created != null && created.Count > 0)
                {
                    List<string> files = new List<string>();
                    lock (created)
                    {
                        if (created != null && created.Count > 0)
                        {
                            foreach (CreatedInfo ci in created.Values)
                            {
                                if (File.Exists(ci.Path) || Directory.Exists(ci.Path))
                                {
                                    files.Add(ci.Path);
                                }
                            }
                            created.Clear();
                        }
                    }
                    // NewFiles is raised outside the lock, so slow handlers do not hold up
                    // fsw_Created while it records new entries. An empty result raises nothing.
                    if (files.Count > 0)
                    {
                        if (newFiles != null)
                        {
                            newFiles(files.ToArray());
                        }
                    }
                }
            }
            catch (Exception ex)
            {
            }
        }

    }
}
