/*
 * Drives the desktop file sync end to end. Each test seeds fences through AddFence and starts the
 * sync with Program.StartFileSync. It then either changes real files under the desktop or calls
 * the sync's non-public handlers by name to imitate watcher events. Results are checked in up to
 * three places: the in-memory fence, the labels of the shown FenceForm, and the settings file read
 * back through SavedPaths. Common.Fence and FileSystsemSync.Instance are shared by the calls
 * within a test.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Fences.Objects;
using Xunit;

namespace Fences.Tests
{
    /// <summary>
    /// The file sync watches the root of the desktop's drive; the test command runs in a PID
    /// namespace of its own, where that works under Mono.
    /// </summary>
    public class FileSyncTests : TestEnvironment
    {
        /// <summary>
        /// Creates each named file on the desktop and adds it as a File item. It places the fence
        /// at (100, 100) within the primary screen's working area and registers it in
        /// Common.Fence.Items, the list the other tests look fences up in.
        /// </summary>
        private static Fence AddFence(string typeGuid, string title, params string[] files)
        {
            Fence fence = new Fence() { Guid = new Guid(typeGuid), Title = title };
            foreach (string file in files)
            {
                fence.AddItem(new FenceItem() { Path = CreateFile(file), Type = FenceItemType.File });
            }
            fence.SetLocation(new Point(100, 100), Screen.PrimaryScreen.WorkingArea);
            Common.Fence.Items.Add(fence);
            return fence;
        }

        /// <summary>
        /// Looks the method up among the non-public instance and static members of the target's
        /// runtime type, so handlers such as fsw_Deleted can be driven without a real watcher
        /// event.
        /// </summary>
        private static void Invoke(object target, string method, params object[] args)
        {
            target.GetType().GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static).Invoke(target, args);
        }

        /// <summary>
        /// Reads the settings file from disk rather than memory, so a match proves the change was
        /// saved. Returns the fence's item file names sorted, or an empty array when the file has
        /// no fence with that guid.
        /// </summary>
        private static string[] SavedPaths(Guid fence)
        {
            Fence saved = Objects.Fences.GetFromFile(Common.SettingsFilePath).GetById(fence);
            return saved == null ? new string[0] : saved.Items.Select(i => Path.GetFileName(i.Path)).OrderBy(p => p).ToArray();
        }

        [Fact]
        public void ADeletedFileLeavesItsFence()
        {
            Fence fence = AddFence(DesktopOrganizer.FenceFolder.Documents, "Documents", "sync-gone.txt", "sync-stay.txt");
            Program.StartFileSync();
            FenceForm form = Program.ShowFence(fence);

            // Deleting one of two tracked files must leave exactly the other: in the item count,
            // in the form's label (shown without extension) and in the saved file.
            File.Delete(Path.Combine(Desktop, "sync-gone.txt"));

            Assert.True(WaitFor(() => fence.Items.Length == 1));
            Assert.Equal(new[] { "sync-stay" }, FenceFormTests.Items(form).Select(i => i.Text));
            Assert.Equal(new[] { "sync-stay.txt" }, SavedPaths(fence.Guid));
        }

        [Fact]
        public void ARenamedFileKeepsItsItemWithTheNewPath()
        {
            Fence fence = AddFence(DesktopOrganizer.FenceFolder.Documents, "Documents", "sync-old.txt");
            Program.StartFileSync();
            FenceForm form = Program.ShowFence(fence);
            FenceItem item = fence.Items[0];
            // Creating sub/ first gives the new path an existing folder.
            CreateFile("sub/");
            string newPath = CreateFile("sub/sync-new.txt");

            // Calls the rename handler directly with the item and its new path instead of renaming
            // on disk, then waits for the item's Path to change.
            typeof(Program).GetMethod("sync_OnFenceItemSourceRenamed", BindingFlags.NonPublic | BindingFlags.Static)
                .Invoke(null, new object[] { item, newPath });
            Assert.True(WaitFor(() => item.Path == newPath));
            // Lets pending UI work run before the form's labels are read.
            Application.DoEvents();

            // The same item object must survive the rename; a new item in its place would fail
            // this.
            Assert.Same(item, fence.Items.Single());
            Assert.Equal(new[] { "sync-new" }, FenceFormTests.Items(form).Select(i => i.Text));
            Assert.Equal(new[] { "sync-new.txt" }, SavedPaths(fence.Guid));

            // Deleting the new path must drop the item, showing the sync now follows the renamed
            // path rather than the old one.
            File.Delete(newPath);
            Assert.True(WaitFor(() => fence.Items.Length == 0));
        }

        [Fact]
        public void NewDesktopFilesJoinTheFenceOfTheirTypeOrANewOne()
        {
            Fence documents = AddFence(DesktopOrganizer.FenceFolder.Documents, "Documents", "sync-a.txt");
            Program.StartFileSync();
            Program.ShowFence(documents);

            // The pdf has a Documents fence to join; the mp3 has none, so the wait also requires a
            // second fence in Common.Fence.
            CreateFile("sync-new.pdf");
            CreateFile("sync-song.mp3");

            Assert.True(WaitFor(() => documents.Items.Length == 2 && Common.Fence.Items.Count == 2));
            // The new fence is found by the Media type guid and must have a title, a visible form
            // and a non-empty location.
            Fence media = Common.Fence.GetById(new Guid(DesktopOrganizer.FenceFolder.Media));
            Assert.Equal("Media", media.Title);
            Assert.True(Program.FenceForms.Single(f => f.Fence == media).Visible);
            Assert.NotEqual(Point.Empty, media.Location);
            Assert.Equal(new[] { "sync-a.txt", "sync-new.pdf" }, SavedPaths(documents.Guid));
            Assert.Equal(new[] { "sync-song.mp3" }, SavedPaths(media.Guid));
        }

        [Fact]
        public void NewFilesComeInOneBatchAndDeletesOfUntrackedPathsAreIgnored()
        {
            Program.StartFileSync();
            List<string[]> batches = new List<string[]>();
            // Records every NewFiles batch. It is removed in finally so the handler does not
            // outlive the test on the shared instance.
            NewFilesEventHandler handler = files => batches.Add(files);
            FileSystsemSync.Instance.NewFiles += handler;
            try
            {
                CreateFile("sync-batch1.txt");
                CreateFile("sync-batch2.txt");
                Assert.True(WaitFor(() => batches.Count > 0));
                // After the first batch arrives, waiting a further second gives any late second
                // batch time to show up, so Assert.Single proves both creates came together.
                Application.DoEvents();
                System.Threading.Thread.Sleep(1000);
                string[] batch = Assert.Single(batches);
                Assert.Equal(new[] { "sync-batch1.txt", "sync-batch2.txt" }, batch.Select(Path.GetFileName).OrderBy(n => n));
            }
            finally
            {
                FileSystsemSync.Instance.NewFiles -= handler;
            }

            FileSystsemSync sync = FileSystsemSync.Instance;
            // A delete for a path no fence holds, sent with a null sender, must not be recorded in
            // the private deleted map, whose keys are upper-cased full paths.
            Invoke(sync, "fsw_Deleted", null, new FileSystemEventArgs(WatcherChangeTypes.Deleted, Desktop, "sync-untracked.txt"));
            System.Collections.IDictionary deleted = (System.Collections.IDictionary)typeof(FileSystsemSync)
                .GetField("deleted", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(sync);
            Assert.False(deleted.Contains(Path.Combine(Desktop, "sync-untracked.txt").ToUpper()));
        }

        [Fact]
        public void ACreateWithinTheDelayTurnsADeleteIntoAMove()
        {
            Fence fence = AddFence(DesktopOrganizer.FenceFolder.Documents, "Documents", "sync-moved.txt");
            Program.StartFileSync();
            Program.ShowFence(fence);
            FenceItem item = fence.Items[0];
            string newPath = Path.Combine(Desktop, "sub", "sync-moved.txt");
            FileSystsemSync sync = FileSystsemSync.Instance;

            // What the watcher reports when the file moves to sub/, without touching the file.
            Invoke(sync, "fsw_Deleted", null, new FileSystemEventArgs(WatcherChangeTypes.Deleted, Desktop, "sync-moved.txt"));
            // The Created event names the same file under sub/. Arriving right after the Deleted
            // one, it must move the item rather than remove it.
            Invoke(sync, "fsw_Created", null, new FileSystemEventArgs(WatcherChangeTypes.Created, Desktop, "sub/sync-moved.txt"));

            Assert.True(WaitFor(() => item.Path == newPath));
            // A wait whose condition never holds just lets 500 pass, so a late removal or
            // duplicate would show in the checks below.
            WaitFor(() => false, 500);
            Assert.Same(item, fence.Items.Single());
            // The saved item must carry the new path as well.
            Assert.Equal(newPath, Objects.Fences.GetFromFile(Common.SettingsFilePath).GetById(fence.Guid).Items.Single().Path);
        }
    }
}
