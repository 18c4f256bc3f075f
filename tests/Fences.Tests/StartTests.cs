/*
 * Covers program start-up: the EULA prompt, and the loader that extracts and runs the main
 * assembly. It also covers the first sorting of desktop files into typed fences, fence sizing and
 * column layout, and the settings round trip. Dialogs are answered by WhenShown callbacks that
 * press a button by its text. CreateFile supplies desktop contents, where a trailing slash gives a
 * folder. Program.LoadSettings organises the desktop on first start and reads saved fences on
 * later starts; several tests read the settings file back to prove what was written.
 */
using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Fences.Objects;
using PELNEVAN;
using Xunit;

namespace Fences.Tests
{
    public class StartTests : TestEnvironment
    {
        /// <summary>
        /// Clicks the first button whose text matches exactly; First throws when none does.
        /// </summary>
        private static void Press(Form form, string buttonText)
        {
            form.Controls.OfType<Button>().First(b => b.Text == buttonText).PerformClick();
        }

        [Fact]
        public void EulaAcceptedOnceIsNotAskedAgain()
        {
            // Accepting must store the agreement, so the second Check opens no EULAForm and asked
            // stays false.
            WhenShown<EULAForm>(form => Press(form, "Accept"));
            EULAChecker.Check();
            Assert.True(RegistryUtils.IsEULAAgreed());

            bool asked = false;
            WhenShown<EULAForm>(form => { asked = true; Press(form, "Decline"); });
            EULAChecker.Check();
            Application.DoEvents();
            Assert.False(asked);
        }

        [Fact]
        public void EulaDeclinedEndsTheProgramAndIsAskedAgain()
        {
            WhenShown<EULAForm>(form => Press(form, "Decline"));
            // Declining throws NoEULAException and stores nothing, so the next Check asks again;
            // closing the form without a choice also ends in the exception.
            Assert.Throws<NoEULAException>(() => EULAChecker.Check());
            Assert.False(RegistryUtils.IsEULAAgreed());

            WhenShown<EULAForm>(form => form.Close());
            Assert.Throws<NoEULAException>(() => EULAChecker.Check());
        }

        [Fact]
        public void FirstStartOrganizesTheDesktopIntoTypedFencesInColumnsFromTheRight()
        {
            // Seven entries: a.txt and b.pdf go to Documents, x.unknown to Other and the notes
            // folder to Folders. This gives the six fences and counts asserted below.
            foreach (string name in new[] { "a.txt", "b.pdf", "c.png", "d.zip", "e.exe", "x.unknown", "notes/" })
            {
                CreateFile(name);
            }

            Program.LoadSettings();

            Dictionary<string, int> fences = Common.Fence.Items.ToDictionary(f => f.Title, f => f.Items.Length);
            Assert.Equal(new Dictionary<string, int> {
                { "Documents", 2 }, { "Pictures", 1 }, { "Executables", 1 }, { "Archives", 1 }, { "Other", 1 }, { "Folders", 1 } }, fences);
            Rectangle screen = Screen.PrimaryScreen.WorkingArea;
            // Every fence's right edge must sit 10 in from the working area's right edge, so all
            // start in the rightmost column.
            Assert.All(Common.Fence.Items, f => Assert.Equal(screen.Right - 10, f.Location.X + f.Size.Width));
            Assert.Equal(FenceItemType.Directory, Common.Fence.Items.Single(f => f.Title == "Folders").Items[0].Type);
            // The six fences must also be written to the settings file.
            Assert.Equal(6, Objects.Fences.GetFromFile(Common.SettingsFilePath).Items.Count);
        }

        /// <summary>
        /// A Fences.dll of the given file version whose Program.Main keeps its arguments in the
        /// AppDomain's data.
        /// </summary>
        private static void CompileMainFile(string path, string version)
        {
            // Compiles the stub source straight to path. The empty error list is asserted so a
            // failed build stops the test here.
            CompilerResults results = new Microsoft.CSharp.CSharpCodeProvider().CompileAssemblyFromSource(
                new CompilerParameters() { OutputAssembly = path },
                "[assembly: System.Reflection.AssemblyFileVersion(\"" + version + "\")]" +
                "namespace Fences { static class Program { static void Main(string[] args) {" +
                " System.AppDomain.CurrentDomain.SetData(\"Main\", string.Join(\" \", args)); } } }");
            Assert.Empty(results.Errors);
        }

        [Fact]
        public void LoaderWritesItsCopyWhenNoneOrAnOlderOneIsThereAndRunsANewerOne()
        {
            // The assembly holding Program is the copy the loader is expected to extract.
            byte[] built = File.ReadAllBytes(typeof(Program).Assembly.Location);
            string mainFile = DataFile("Fences.dll");
            // With no file present, ExtractMainFile returns the data path and writes the built
            // bytes there.
            Assert.Equal(mainFile, FencesLoader.Program.ExtractMainFile());
            Assert.Equal(built, File.ReadAllBytes(mainFile));

            CompileMainFile(mainFile, "0.9.0.0");
            FencesLoader.Program.ExtractMainFile();
            Assert.Equal(built, File.ReadAllBytes(mainFile));

            CompileMainFile(mainFile, "99.0.0.0");
            byte[] newer = File.ReadAllBytes(mainFile);
            FencesLoader.Program.ExtractMainFile();
            Assert.Equal(newer, File.ReadAllBytes(mainFile));
            typeof(FencesLoader.Program).GetMethod("Main", BindingFlags.Static | BindingFlags.NonPublic)
                .Invoke(null, new object[] { new[] { "-update", "-pid=1" } });
            Assert.Equal("-update -pid=1", AppDomain.CurrentDomain.GetData("Main"));
        }

        [Fact]
        public void NextStartReadsTheFencesWhereTheyWereMoved()
        {
            CreateFile("a.txt");
            Program.LoadSettings();
            Rectangle screen = Screen.PrimaryScreen.WorkingArea;
            // The fence is moved and saved before b.png exists. The reload must keep (100, 200)
            // and bring back only the saved Documents fence with a.txt, not sort b.png into a new
            // fence.
            Common.Fence.Items[0].SetLocation(new Point(100, 200), screen);
            Common.SaveSettings();
            CreateFile("b.png");

            Program.LoadSettings();

            Fence fence = Assert.Single(Common.Fence.Items);
            Assert.Equal("Documents", fence.Title);
            Assert.Equal(new Point(100, 200), fence.Location);
            Assert.Equal(Path.Combine(Desktop, "a.txt"), fence.Items.Single().Path);
        }

        [Fact]
        public void ExtensionsSortCaseInsensitivelyAndUnknownOnesGoToOther()
        {
            // Upper-case A.PDF still counts as a document; a name with no extension and the
            // unknown .xyz both go to Other.
            string[] paths = { CreateFile("A.PDF"), CreateFile("b.jpeg"), CreateFile("noext"), CreateFile("c.xyz"), CreateFile("dir/") };

            // Fences that got no paths are dropped, so the count of 4 covers only filled ones.
            Dictionary<string, string[]> sorted = DesktopOrganizer.SortPathsToFences(paths)
                .Where(f => f.Items.Count > 0)
                .ToDictionary(f => f.Name, f => f.Items.Select(i => i.Name).OrderBy(n => n).ToArray());

            Assert.Equal(new[] { "A.PDF" }, sorted["Documents"]);
            Assert.Equal(new[] { "b.jpeg" }, sorted["Pictures"]);
            Assert.Equal(new[] { "c.xyz", "noext" }, sorted["Other"]);
            Assert.Equal(new[] { "dir" }, sorted["Folders"]);
            Assert.Equal(4, sorted.Count);
        }

        [Fact]
        public void TheNextFreeNameOfAFileOrAFolderCountsUp()
        {
            string file = CreateFile("a.txt");
            CreateFile("a1.txt");
            string folder = CreateFile("dir/");

            // a.txt and a1.txt are taken, so the count goes on to a2.txt; for the folder dir, dir1
            // is the first free name.
            Assert.Equal(Path.Combine(Desktop, "a2.txt"), Utils.GetNextAvailableFileName(new FileInfo(file)));
            Assert.Equal(Path.Combine(Desktop, "dir1"), Utils.GetNextAvailableFileName(new FileInfo(folder)));
        }

        [Fact]
        public void FenceSizeHasOneRowPerThreeVisibleItemsCappedAtHalfTheScreen()
        {
            // Height is this header plus one row for every three visible items, rounded up.
            int header = new TransparentForm().HeaderHeight + 10;
            int row = FenceForm.ItemHeight + FenceForm.ItemsTopMargin;
            Fence fence = new Fence();
            for (int i = 0; i < 6; i++)
            {
                fence.AddItem(new FenceItem() { Path = "p" + i, Visible = i < 4 });
            }
            // Four of six items are visible, giving two rows: three plus one.
            Assert.Equal(header + 2 * row, DesktopOrganizer.GetFenceSize(fence).Height);

            fence.ShowHidden = true;
            fence.AddItem(new FenceItem() { Path = "p6" });
            // ShowHidden counts all seven items, giving three rows.
            Assert.Equal(header + 3 * row, DesktopOrganizer.GetFenceSize(fence).Height);

            for (int i = 7; i < 60; i++)
            {
                fence.AddItem(new FenceItem() { Path = "p" + i });
            }
            // With 60 items the rows are capped at half of the working area height less 20, by
            // integer division.
            Assert.Equal(header + (Screen.PrimaryScreen.WorkingArea.Height - 20) / 2, DesktopOrganizer.GetFenceSize(fence).Height);
            Assert.True(DesktopOrganizer.GetFenceSize(fence).Width <= 284);
        }

        [Fact]
        public void FencesThatDoNotFitAColumnStartTheNextOneToTheLeft()
        {
            Rectangle screen = Screen.PrimaryScreen.WorkingArea;
            List<Fence> fences = new List<Fence>();
            for (int i = 0; i < 3; i++)
            {
                Fence fence = new Fence();
                // Each fence is just under half the screen high, so two fit the rightmost column
                // and the third starts a new column 210 further left, 200 wide plus 10.
                fence.SetSize(new Size(200, screen.Height / 2 - 20), screen);
                fences.Add(fence);
            }

            new DesktopOrganizer().SetFencesLocation(fences, false);

            // The first fence sits 10 from the top, with its right edge 10 in from the screen's
            // right.
            Assert.Equal(new Point(screen.Right - 210, 10), fences[0].Location);
            Assert.Equal(screen.Right - 210, fences[1].Location.X);
            Assert.Equal(screen.Right - 420, fences[2].Location.X);
        }

        [Fact]
        public void SettingsKeepOnePositionPerScreenAndTheirColours()
        {
            Objects.Fences settings = new Objects.Fences();
            Fence fence = new Fence() { Guid = Guid.NewGuid(), Title = "T" };
            fence.AddItem(new FenceItem() { Path = "x", Text = "label", Type = FenceItemType.File });
            Rectangle small = new Rectangle(0, 0, 800, 600), large = new Rectangle(0, 0, 1920, 1080);
            // SetLocation for two different screens keeps two positions. The entry added directly
            // repeats the small screen, and after the round trip only (2, 2) and (3, 3) remain,
            // one per screen.
            fence.SetLocation(new Point(1, 1), small);
            fence.SetLocation(new Point(2, 2), large);
            fence.Positions.Add(new FencePosition() { Screen = small, Location = new Point(3, 3) });
            settings.Items.Add(fence);
            settings.FenceDefaultBackColor = Color.FromArgb(10, 20, 30, 40);

            Objects.Fences read = Objects.Fences.GetFromString(settings.GetString());

            Fence readFence = read.Items.Single();
            Assert.Equal(new[] { new Point(2, 2), new Point(3, 3) }, readFence.Positions.Select(p => p.Location));
            Assert.Equal("label", readFence.Items.Single().Text);
            // Reading sets each item's Parent back to its fence.
            Assert.Same(readFence, readFence.Items.Single().Parent);
            Assert.Equal(Color.FromArgb(10, 20, 30, 40).ToArgb(), read.FenceDefaultBackColor.ToArgb());
            // A stored title colour of 0 reads back as the default title-bar colour.
            Assert.Equal(Constants.DEFAULT_FENCE_TITLEBAR_BACK_COLOR.ToArgb(),
                Objects.Fences.GetFromString("<Fences><TitleDefaultBackColor>0</TitleDefaultBackColor></Fences>").TitleDefaultBackColor.ToArgb());
        }

        [Fact]
        public void HideIconsSettingLeavesTheAutomaticProxyAlone()
        {
            // The proxy is enabled first so any change by EnableHideIconsOnStartup would show; it
            // is switched off again at the end.
            AutoProxy.AutoProxyManager.Instance.Enabled = true;
            RegistryUtils.EnableHideIconsOnStartup(false);

            Assert.False(RegistryUtils.HideIconsOnStartupEnabled());
            Assert.True(AutoProxy.AutoProxyManager.Instance.Enabled);
            AutoProxy.AutoProxyManager.Instance.Enabled = false;
        }
    }
}
