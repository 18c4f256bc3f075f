using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using Fences.Forms;
using Fences.Objects;
using PELNEVAN;

namespace Fences
{
    static class Program
    {
        /// <summary>
        /// WM_APP + 1. A fence window takes this message without passing it on.
        /// </summary>
        public const int WM_FENCE_PAGING_REQUEST = 0x8001;

        /// <summary>
        /// The fence windows, shown or not; a fence gets its window when it is first needed.
        /// </summary>
        internal static List<FenceForm> FenceForms = new List<FenceForm>();

        /// <summary>
        /// The file sync reports from its watcher and timer threads, and the update check from a
        /// pool thread; the fences change on the UI thread, through this context.
        /// </summary>
        private static SynchronizationContext uiContext = null;
        private static System.Windows.Forms.Timer feedbackTimer = null;

        /// <summary>
        /// Nothing runs before the licence is accepted. Then the settings are loaded, or the
        /// desktop is organized into fences, the fences are shown and the file sync, desktop
        /// clicks, automatic proxy, update check and feedback request are started.
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            WaitForUpdatedProcess(args);
            try
            {
                EULAChecker.Check();
            }
            catch (NoEULAException)
            {
                return;
            }

            Application.ApplicationExit += new EventHandler(Application_ApplicationExit);
            RegistryUtils.SetInstallationPaths();
            LoadSettings();
            if (RegistryUtils.HideIconsOnStartupEnabled())
            {
                ListItemHelper.SetDesktopIconsVisible(false);
            }

            StartFileSync();
            foreach (Fence fence in Common.Fence.Items)
            {
                if (fence.ParentFence == null || fence.Visible)
                {
                    ShowFence(fence);
                }
            }
            ShowPages();

            DesktopClicks.Instance.DesktopDoubleClickEnabled = RegistryUtils.DesktopDoubleClickEnabled() ?? true;
            DesktopClicks.Instance.Start();

            if (RegistryUtils.AutoProxyEnabled())
            {
                new Thread(AutoProxy.AutoProxyManager.Instance.Start) { IsBackground = true }.Start();
            }

            UpdateHelper.Inst.RestartRequest += new EventHandler<UpdateEventArgs>(UpdateHelper_RestartRequest);
            ThreadPool.QueueUserWorkItem(delegate { UpdateHelper.Inst.CheckForUpdate(false); });

            feedbackTimer = new System.Windows.Forms.Timer();
            feedbackTimer.Interval = 60000;
            feedbackTimer.Tick += new EventHandler(feedbackTimer_Tick);
            feedbackTimer.Start();

            Application.Run();
        }

        /// <summary>
        /// After an update the new instance is started with "-update -pid=N" and waits here for
        /// the old one to end.
        /// </summary>
        internal static void WaitForUpdatedProcess(string[] args)
        {
            if (Array.IndexOf(args, "-update") == -1) return;
            foreach (string arg in args)
            {
                int pid;
                if (arg.StartsWith("-pid=") && int.TryParse(arg.Substring(5), out pid))
                {
                    try
                    {
                        using (Process process = Process.GetProcessById(pid))
                        {
                            process.WaitForExit();
                        }
                    }
                    catch (ArgumentException)
                    {
                        // already ended
                    }
                }
            }
        }

        /// <summary>
        /// Fences.xml from the data folder; without one, the desktop is organized into typed
        /// fences and they are saved.
        /// </summary>
        internal static void LoadSettings()
        {
            string path = Common.SettingsFilePath;
            if (File.Exists(path))
            {
                try
                {
                    Common.Fence = Objects.Fences.GetFromFile(path);
                    return;
                }
                catch (Exception ex)
                {
                    Common.AddToErrorLog(ex);
                }
            }
            Common.Fence = new Objects.Fences();
            foreach (FenceWrapper wrapper in new DesktopOrganizer().CreateFences())
            {
                Common.Fence.Items.Add(wrapper.Fence);
            }
            Common.SaveSettings();
        }

        internal static FenceForm GetFenceForm(Fence fence)
        {
            FenceForm form = FenceForms.Find(delegate (FenceForm f) { return f.Fence == fence; });
            if (form == null)
            {
                form = new FenceForm(fence);
                form.DeleteItem += new EventHandler<DeleteItemEventArgs>(fenceForm_DeleteItem);
                FenceForms.Add(form);
            }
            return form;
        }

        internal static FenceForm ShowFence(Fence fence)
        {
            FenceForm form = GetFenceForm(fence);
            form.ApplyFenceBounds();
            form.Show();
            return form;
        }

        private static void fenceForm_DeleteItem(object sender, DeleteItemEventArgs e)
        {
            FenceItemData item = (FenceItemData)sender;
            e.Allow = MessageBox.Show("Remove '" + item.Text + "' from the fence?", "PELNEVAN-fences",
                MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes;
        }

        #region Pages

        internal static void ShowPages()
        {
            if (Common.Fence.NumPages > 1)
            {
                PagesNatigatorForm pagesForm = new PagesNatigatorForm();
                pagesForm.Pages = Common.Fence.NumPages;
                pagesForm.CurrentPage = Common.Fence.SelectedPage;
                pagesForm.SelectedPageChanged += new SelectedPageChangedEventHandler(pagesForm_SelectedPageChanged);
                pagesForm.Show();
            }
        }

        /// <summary>
        /// Moves every fence window by whole screen widths to the chosen page, without repainting
        /// them on the way.
        /// </summary>
        private static void pagesForm_SelectedPageChanged(object sender, int oldPage)
        {
            int newPage = ((PagesNatigatorForm)sender).CurrentPage;
            int distance = (oldPage - newPage) * Screen.PrimaryScreen.Bounds.Width;
            foreach (FenceForm form in FenceForms)
            {
                form.SetPaging(true);
                form.leftBeforePaging = form.Left;
                form.Left = form.leftBeforePaging + distance;
                form.SetPaging(false);
            }
            Common.Fence.SelectedPage = newPage;
            Common.SaveSettings();
        }

        #endregion

        #region File sync

        /// <summary>
        /// Every fence item is handed to the file sync, which is switched on by the settings (on
        /// when unset). Its reports change the fences on the thread that starts it. Removing the
        /// handlers first keeps a second start from subscribing them twice.
        /// </summary>
        internal static void StartFileSync()
        {
            uiContext = new WindowsFormsSynchronizationContext();
            FileSystsemSync sync = FileSystsemSync.Instance;
            sync.Enabled = RegistryUtils.SyncShortcutsEnabled() ?? true;
            sync.EnableNewItemsEvent = RegistryUtils.SyncNewShortcutsEnabled() ?? true;
            sync.OnFenceItemSourceDeleted -= new FenceItemEventHandler(sync_OnFenceItemSourceDeleted);
            sync.OnFenceItemSourceDeleted += new FenceItemEventHandler(sync_OnFenceItemSourceDeleted);
            sync.OnFenceItemSourceRenamed -= new FenceItemSourceRenameEventHandler(sync_OnFenceItemSourceRenamed);
            sync.OnFenceItemSourceRenamed += new FenceItemSourceRenameEventHandler(sync_OnFenceItemSourceRenamed);
            sync.NewFiles -= new NewFilesEventHandler(sync_NewFiles);
            sync.NewFiles += new NewFilesEventHandler(sync_NewFiles);
            foreach (Fence fence in Common.Fence.Items)
            {
                foreach (FenceItem item in fence.Items)
                {
                    sync.AddFenceItem(item);
                }
            }
        }

        private static void sync_OnFenceItemSourceDeleted(FenceItem item)
        {
            uiContext.Post(delegate
            {
                if (item.Parent != null)
                {
                    GetFenceForm(item.Parent).RemoveItem(item);
                }
            }, null);
        }

        /// <summary>
        /// The item keeps its place and label with the new path.
        /// </summary>
        private static void sync_OnFenceItemSourceRenamed(FenceItem item, string newPath)
        {
            uiContext.Post(delegate
            {
                FileSystsemSync.Instance.RemoveFenceItem(item);
                item.Path = newPath;
                FileSystsemSync.Instance.AddFenceItem(item);
                if (item.Parent != null)
                {
                    GetFenceForm(item.Parent).LoadItems();
                }
                Common.SaveSettings();
            }, null);
        }

        /// <summary>
        /// New desktop files join the fence of their type; a type without a fence gets a new one
        /// at a free place.
        /// </summary>
        private static void sync_NewFiles(string[] files)
        {
            uiContext.Post(delegate
            {
                foreach (DesktopOrganizer.FenceFolder folder in DesktopOrganizer.SortPathsToFences(files))
                {
                    if (folder.Items.Count == 0) continue;
                    Fence fence = Common.Fence.GetById(new Guid(folder.Guid));
                    bool isNew = fence == null;
                    if (isNew)
                    {
                        fence = new Fence() { Guid = new Guid(folder.Guid), Title = folder.Name };
                    }
                    foreach (DesktopOrganizer.FenceFolderItem file in folder.Items)
                    {
                        FenceItem item = new FenceItem()
                        {
                            Path = file.Path,
                            Type = folder.Guid == DesktopOrganizer.FenceFolder.Folders ? FenceItemType.Directory : FenceItemType.File
                        };
                        if (isNew)
                        {
                            fence.AddItem(item);
                            FileSystsemSync.Instance.AddFenceItem(item);
                        }
                        else
                        {
                            GetFenceForm(fence).AddItem(item);
                        }
                    }
                    if (isNew)
                    {
                        fence.SetLocation(DesktopOrganizer.GetFenceFreeLocation(fence, true), Screen.PrimaryScreen.WorkingArea);
                        Common.Fence.Items.Add(fence);
                        ShowFence(fence);
                    }
                }
                Common.SaveSettings();
            }, null);
        }

        #endregion

        #region Update and feedback

        private static void UpdateHelper_RestartRequest(object sender, UpdateEventArgs e)
        {
            Utils.RestartMe();
            uiContext.Post(delegate { Exit(); }, null);
        }

        /// <summary>
        /// Fence windows refuse to close until CLOSE_ALLOWED is set.
        /// </summary>
        internal static void Exit()
        {
            Common.CLOSE_ALLOWED = true;
            Application.Exit();
        }

        private static void Application_ApplicationExit(object sender, EventArgs e)
        {
            Common.CLOSE_ALLOWED = true;
            DesktopClicks.Instance.Stop();
            if (RegistryUtils.HideIconsOnStartupEnabled())
            {
                ListItemHelper.SetDesktopIconsVisible(true);
            }
        }

        private static void feedbackTimer_Tick(object sender, EventArgs e)
        {
            if (DateTime.Now < RegistryUtils.GetNextFeedBack()) return;
            feedbackTimer.Stop();
            AskForFeedback();
            feedbackTimer.Start();
        }

        /// <summary>
        /// A sent feedback is recorded and not asked for again; one put off, or not sent, is asked
        /// for again in two days.
        /// </summary>
        internal static void AskForFeedback()
        {
            using (FeedbackForm form = new FeedbackForm())
            {
                if (form.ShowDialog() == DialogResult.OK
                    && new FeedBackSender(form.Rank, form.Comment, form.EmailAddress).Send())
                {
                    RegistryUtils.SetFeedbackdate(DateTime.Now);
                }
                else
                {
                    RegistryUtils.SetNextFeedbackValue(DateTime.Now.AddDays(2));
                }
            }
        }

        #endregion
    }
}
