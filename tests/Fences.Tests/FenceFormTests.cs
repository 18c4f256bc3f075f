/*
 * Tests of the fence window. ShowFence builds a Fence from files created in the test desktop
 * folder, sizes it, adds it to the shared Common.Fence list and shows it through
 * Program.ShowFence. The helpers reach private fields and protected mouse and key handlers by
 * reflection, because the tests run with no real input. Results are checked twice: in the form's
 * own item list, and in the settings file read back by Saved, which shows what the form wrote.
 * Effects that appear later, such as the label editor or a saved size, are polled with WaitFor.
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
    public class FenceFormTests : TestEnvironment
    {
        /// <summary>
        /// The working area fences are placed and sized against; the saved position records it as
        /// its screen.
        /// </summary>
        private static readonly Rectangle screen = Screen.PrimaryScreen.WorkingArea;

        /// <summary>
        /// A fence of desktop files, shown as the program shows it.
        /// </summary>
        internal static FenceForm ShowFence(string title, Point location, params string[] files)
        {
            Fence fence = new Fence() { Guid = Guid.NewGuid(), Title = title };
            foreach (string file in files)
            {
                // Names ending in / become directory items, and the rest become files.
                fence.AddItem(new FenceItem()
                {
                    Path = CreateFile(file),
                    Type = file.EndsWith("/") ? FenceItemType.Directory : FenceItemType.File
                });
            }
            fence.SetLocation(location, screen);
            // The size is computed from the filled fence, so this step must come after the items
            // are added.
            fence.SetSize(DesktopOrganizer.GetFenceSize(fence), screen);
            // Added to the shared list so that saving writes it and Saved finds it.
            Common.Fence.Items.Add(fence);
            FenceForm form = Program.ShowFence(fence);
            // Lets the new form handle its pending messages, such as its first paint, before the
            // test reads it.
            Application.DoEvents();
            return form;
        }

        internal static List<FenceItemData> Items(FenceForm form)
        {
            // Returns the form's live list, so a later call sees reordering and removal.
            return (List<FenceItemData>)typeof(FenceForm).GetField("items", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form);
        }

        internal static GSVScrollBar ScrollBar(FenceForm form)
        {
            // vScroll is declared on the TransparentForm base, so the field is looked up there.
            return (GSVScrollBar)typeof(TransparentForm).GetField("vScroll", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form);
        }

        internal static void Mouse(Control control, string method, MouseButtons button, Point p, int clicks = 1)
        {
            // Picks the overload that takes MouseEventArgs; the wheel delta is 0, and clicks is 2
            // for a double click.
            typeof(Control).GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance, null, new[] { typeof(MouseEventArgs) }, null)
                .Invoke(control, new object[] { new MouseEventArgs(button, clicks, p.X, p.Y, 0) });
        }

        private static Point LabelOf(FenceItemData item)
        {
            // 5 pixels below the top of the label, at its horizontal middle.
            return new Point(item.TextRectangle.X + item.TextRectangle.Width / 2, item.TextRectangle.Y + 5);
        }

        private static TextBox Editor()
        {
            // The first text box on any open form, which here only the label editor has; null when
            // none is open.
            return Application.OpenForms.Cast<Form>().SelectMany(f => f.Controls.OfType<TextBox>()).FirstOrDefault();
        }

        private static void Key(Control control, Keys key)
        {
            typeof(Control).GetMethod("OnKeyDown", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(control, new object[] { new KeyEventArgs(key) });
        }

        private static Objects.Fences Saved()
        {
            return Objects.Fences.GetFromFile(Common.SettingsFilePath);
        }

        /// <summary>
        /// Items are 70 pixels square on an 80 pixel grid starting at (10, 35). Item i sits at x 10
        /// + 80 * (i % 3) and y 35 + 80 * (i / 3), so item 2 is at x 170 and item 6 at y 195. Three
        /// rows need 35 + 240 = 275 pixels, and whatever lies below the client area is the scroll
        /// bar's InvisibleHeight.
        /// </summary>
        [Fact]
        public void ShowsItsItemsThreeToARowWithIconsAndLabelsPainted()
        {
            FenceForm form = ShowFence("Docs", new Point(100, 100), "1.txt", "2.txt", "3.txt", "4.txt", "5.txt", "6.txt", "7.txt");

            List<FenceItemData> items = Items(form);
            Assert.Equal(Enumerable.Range(1, 7).Select(i => i.ToString()), items.Select(i => i.Text));
            Assert.Equal(new Rectangle(10, 35, 70, 70), items[0].Rectangle);
            Assert.Equal(new Rectangle(170, 35, 70, 70), items[2].Rectangle);
            Assert.Equal(new Rectangle(10, 195, 70, 70), items[6].Rectangle);
            Assert.Equal(Math.Max(0, 35 + 3 * 80 - form.ClientSize.Height), ScrollBar(form).InvisibleHeight);
            Assert.Equal("Docs", form.Text);

            // lastBitmap is what the form last painted. A near-white, mostly opaque pixel inside
            // item 6's label shows that its text was drawn.
            Bitmap bitmap = (Bitmap)typeof(TransparentForm).GetField("lastBitmap", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form);
            Rectangle label = items[6].TextRectangle;
            bool lit = false;
            for (int x = label.Left; x < label.Right; x++)
            {
                for (int y = label.Top; y < label.Bottom; y++)
                {
                    Color c = bitmap.GetPixel(x, y);
                    lit |= c.A > 150 && c.R > 180 && c.G > 180 && c.B > 180;
                }
            }
            Assert.True(lit);
        }

        [Fact]
        public void ContentBelowTheFormScrollsAndClicksFollowTheScroll()
        {
            FenceForm form = ShowFence("Docs", new Point(100, 100), "1.txt", "2.txt", "3.txt", "4.txt", "5.txt", "6.txt", "7.txt");
            // Leaves room for the header and one row only.
            form.Height = 35 + 80;
            GSVScrollBar scroll = ScrollBar(form);
            Assert.Equal(35 + 3 * 80 - form.ClientSize.Height, scroll.InvisibleHeight);

            // Scrolled one row down, client point (20, 50) is content point (20, 130), which is
            // inside row 1, column 0: item 4.
            scroll.Value = 80;
            Mouse(form, "OnMouseDown", MouseButtons.Left, new Point(20, 50));

            Assert.True(Items(form).Single(i => i.Text == "4").Selected);
            Assert.False(Items(form).Single(i => i.Text == "1").Selected);
        }

        [Fact]
        public void ItemsFollowTheArrangeTypeAndAreOrderedAgainWhenItChanges()
        {
            FenceForm form = ShowFence("Mixed", new Point(100, 100), "b.txt", "c.png", "a.txt");
            // Under the default arrangement, c.png comes before the text files.
            Assert.Equal("c", Items(form)[0].Text);

            // Changing the arrangement reorders the shown items at once, without reloading.
            Common.Fence.DefaultArrangeType = ArrangeType.Name;
            Assert.Equal(new[] { "a", "b", "c" }, Items(form).Select(i => i.Text));

            form.Fence.Items.Single(i => i.Path.EndsWith("b.txt")).ActivationCount = 5;
            form.Fence.Items.Single(i => i.Path.EndsWith("c.png")).ActivationCount = 2;
            // By usage, the counts 5, 2 and 0 give the order b, c, a, and the first item is laid
            // out in the first cell again.
            Common.Fence.DefaultArrangeType = ArrangeType.Usage;
            Assert.Equal(new[] { "b", "c", "a" }, Items(form).Select(i => i.Text));
            Assert.Equal(new Rectangle(10, 35, 70, 70), Items(form)[0].Rectangle);
        }

        [Fact]
        public void SecondClickOnALabelEditsItAndTheNewLabelIsSaved()
        {
            FenceForm form = ShowFence("Docs", new Point(100, 100), "report.txt");
            FenceItemData item = Items(form)[0];

            // The first press selects the item, and the second press on the same label opens the
            // editor.
            Mouse(form, "OnMouseDown", MouseButtons.Left, LabelOf(item));
            Mouse(form, "OnMouseDown", MouseButtons.Left, LabelOf(item));
            Assert.True(WaitFor(() => Editor() != null));
            TextBox editor = Editor();
            Assert.Equal("report", editor.Text);
            editor.Text = "Quarterly";
            // Enter commits: the editor closes, the label changes and the settings are saved.
            Key(editor, Keys.Enter);

            Assert.Null(Editor());
            Assert.Equal("Quarterly", Items(form)[0].Text);
            Assert.Equal("Quarterly", Saved().Items.Single().Items.Single().Text);

            Mouse(form, "OnMouseDown", MouseButtons.Left, LabelOf(item));
            Mouse(form, "OnMouseDown", MouseButtons.Left, LabelOf(item));
            Assert.True(WaitFor(() => Editor() != null));
            // An empty label is refused, and the item goes back to its file name.
            Editor().Text = "";
            Key(Editor(), Keys.Enter);
            Assert.Equal("report", Items(form)[0].Text);

            // With the file gone, a reload still leaves the fence item with the label Quarterly.
            Items(form)[0].Text = "Quarterly";
            File.Delete(Path.Combine(Desktop, "report.txt"));
            form.LoadItems();
            Assert.Equal("Quarterly", form.Fence.Items.Single().Text);
        }

        [Fact]
        public void OnlyASecondClickOnTheLabelEditsAndEscapeOrAnotherClickCancels()
        {
            FenceForm form = ShowFence("Docs", new Point(100, 100), "report.txt", "other.txt");
            FenceItemData item = Items(form).Single(i => i.Text == "report");

            // One press on the label only selects; no editor appears even after a double-click
            // interval plus 300 ms.
            Mouse(form, "OnMouseDown", MouseButtons.Left, LabelOf(item));
            Assert.False(WaitFor(() => Editor() != null, SystemInformation.DoubleClickTime + 300));
            // A press on the icon area keeps the selection without starting an edit.
            Mouse(form, "OnMouseDown", MouseButtons.Left, new Point(item.Rectangle.X + 35, item.Rectangle.Y + 10));
            Assert.False(WaitFor(() => Editor() != null, SystemInformation.DoubleClickTime + 300));

            // A press on the label of the item that is already selected opens the editor.
            Mouse(form, "OnMouseDown", MouseButtons.Left, LabelOf(item));
            Assert.True(WaitFor(() => Editor() != null));
            Editor().Text = "changed";
            // Escape closes the editor and drops the typed text.
            Key(Editor(), Keys.Escape);
            Assert.Null(Editor());

            Mouse(form, "OnMouseDown", MouseButtons.Left, LabelOf(item));
            Assert.True(WaitFor(() => Editor() != null));
            // A press elsewhere on the form also closes the editor, and the label is still report.
            Mouse(form, "OnMouseDown", MouseButtons.Left, new Point(250, 90));
            Assert.Null(Editor());
            Assert.Equal("report", item.Text);
        }

        [Fact]
        public void DoubleClickOpensTheItemAndCountsItAndAFailureIsLogged()
        {
            FenceForm form = ShowFence("Other", new Point(100, 100), "run.sh", "broken.txt");
            string marker = Path.Combine(Desktop, "opened");
            // The script creates the marker file, which proves that the double click started it.
            File.WriteAllText(Path.Combine(Desktop, "run.sh"), "#!/bin/sh\ntouch '" + marker + "'\n");
            // The script must be executable to be started.
            System.Diagnostics.Process.Start("chmod", "+x " + Path.Combine(Desktop, "run.sh")).WaitForExit();
            File.Delete(Path.Combine(Desktop, "broken.txt"));
            // Points the item at a file in a folder that does not exist, so opening it fails.
            form.Fence.Items.Single(i => i.Path.EndsWith("broken.txt")).Path = Path.Combine(Desktop, "missing", "broken.txt");
            form.LoadItems();

            FenceItemData run = Items(form).Single(i => i.Text == "run");
            Mouse(form, "OnMouseDoubleClick", MouseButtons.Left, new Point(run.Rectangle.X + 35, run.Rectangle.Y + 10), 2);
            form.OpenItem(Items(form).Single(i => i.FenceItem.Path.EndsWith("broken.txt")));

            Assert.True(WaitFor(() => File.Exists(marker)));
            // Only the successful open is counted: 1 for run.sh and 0 for broken.txt, whose
            // failure goes to Errors.log.
            Assert.Equal(1, Saved().Items.Single().Items.Single(i => i.Path.EndsWith("run.sh")).ActivationCount);
            Assert.Equal(0, Saved().Items.Single().Items.Single(i => i.Path.EndsWith("broken.txt")).ActivationCount);
            Assert.Contains("Win32Exception", File.ReadAllText(DataFile("Errors.log")));
        }

        [Fact]
        public void ANestedFenceItemShowsItsFenceAtAFreePlace()
        {
            // The parent sits against the screen's right edge, and the child fence starts hidden.
            FenceForm parent = ShowFence("Parent", new Point(screen.Right - 275, 10), "a.txt");
            Fence child = new Fence() { Guid = Guid.NewGuid(), Title = "Child", ParentFence = parent.Fence.Guid, Visible = false };
            Common.Fence.Items.Add(child);
            parent.AddItem(new FenceItem() { Type = FenceItemType.Fence, Path = child.Guid.ToString() });

            FenceItemData item = Items(parent).Single(i => i.FenceItem.Type == FenceItemType.Fence);
            Assert.Equal("Child", item.Text);
            // Opening the nested item shows the child fence, places it clear of the parent and
            // saves it as visible.
            parent.OpenItem(item);

            FenceForm childForm = Program.FenceForms.Single(f => f.Fence == child);
            Assert.True(childForm.Visible);
            Assert.True(child.Visible);
            Assert.False(new Rectangle(childForm.Location, childForm.Size).IntersectsWith(new Rectangle(parent.Location, parent.Size)));
            Assert.True(Saved().GetById(child.Guid).Visible);
        }

        [Fact]
        public void DeleteAsksTheUserAndRemovesTheItemOnlyWhenAllowed()
        {
            FenceForm form = ShowFence("Docs", new Point(100, 100), "keep.txt", "drop.txt");
            FenceItemData drop = Items(form).Single(i => i.Text == "drop");
            // Selects drop, because Delete acts on the selection.
            Mouse(form, "OnMouseDown", MouseButtons.Left, new Point(drop.Rectangle.X + 35, drop.Rectangle.Y + 10));

            string question = null;
            // Answers the confirmation box No when it appears, so nothing is removed.
            WhenShown(f => f.GetType().Name == "MessageBoxForm", f =>
            {
                question = f.Text + " " + string.Join(" ", f.Controls.Cast<Control>().Select(c => c.Text));
                f.DialogResult = DialogResult.No;
            });
            Key(form, Keys.Delete);
            Assert.Equal(2, Items(form).Count);

            // Yes removes the item from the fence and from the saved settings, but the file itself
            // stays on the desktop.
            WhenShown(f => f.GetType().Name == "MessageBoxForm", f => f.DialogResult = DialogResult.Yes);
            Key(form, Keys.Delete);

            Assert.Equal(new[] { "keep" }, Items(form).Select(i => i.Text));
            Assert.Equal(new[] { "keep.txt" }, Saved().Items.Single().Items.Select(i => Path.GetFileName(i.Path)));
            Assert.True(File.Exists(Path.Combine(Desktop, "drop.txt")));
        }

        [Fact]
        public void AnItemDraggedToAnotherFenceMovesAndDroppedFilesJoin()
        {
            FenceForm source = ShowFence("Source", new Point(100, 100), "a.txt", "b.txt");
            FenceForm target = ShowFence("Target", new Point(500, 100), "c.txt");
            FenceItemData a = Items(source).Single(i => i.Text == "a");

            // What StartItemDrag hands to DoDragDrop, whose loop needs a real mouse.
            DragDropFileData dragData = new DragDropFileData(source, a);
            // Binds the source's private completion handler, which takes the item out of the
            // source once the drop is done.
            dragData.DragDropCompleted += (EventHandler)Delegate.CreateDelegate(typeof(EventHandler), source,
                typeof(FenceForm).GetMethod("fileData_DragDropCompleted", BindingFlags.NonPublic | BindingFlags.Instance));
            DataObject data = new DataObject();
            data.SetData(typeof(DragDropFileData), dragData);
            // A DragDropFileData drop moves the item: it is gone from the source and added to the
            // target.
            target.DropData(data);

            Assert.Equal(new[] { "b" }, Items(source).Select(i => i.Text));
            Assert.Equal(new[] { "a", "c" }, Items(target).Select(i => i.Text).OrderBy(t => t));

            string outside = Path.Combine(Path.GetTempPath(), "outside-" + Guid.NewGuid() + ".pdf");
            File.WriteAllText(outside, "x");
            // A plain file drop adds a file item for the PDF and a directory item for the desktop
            // folder, giving 4 saved items together with c and a.
            DataObject files = new DataObject(DataFormats.FileDrop, new[] { outside, Desktop });
            target.DropData(files);

            Fence saved = Saved().GetById(target.Fence.Guid);
            Assert.Equal(4, saved.Items.Length);
            Assert.Contains(saved.Items, i => i.Path == outside && i.Type == FenceItemType.File);
            Assert.Contains(saved.Items, i => i.Path == Desktop && i.Type == FenceItemType.Directory);
            Assert.Single(Saved().GetById(source.Fence.Guid).Items);
        }

        [Fact]
        public void AFenceDroppedOnAnotherByItsTitleIsNestedThere()
        {
            FenceForm target = ShowFence("Target", new Point(500, 100), "a.txt");
            FenceForm child = ShowFence("Child", new Point(100, 100), "b.txt");

            // Presses on the title bar, at y 15, to start moving the fence.
            Mouse(child, "OnMouseDown", MouseButtons.Left, new Point(100, 15));
            Cursor.Position = new Point(target.Left + 100, target.Top + 60);
            Mouse(child, "OnMouseMove", MouseButtons.Left, new Point(150, 20));
            // CanBeDropped turns true once the cursor is over another fence.
            Assert.True(WaitFor(() => child.CanBeDropped));
            // Releasing there nests the child: it is hidden, takes the target as its parent, and
            // appears in the target as a fence item keyed by its Guid in upper case.
            Mouse(child, "OnMouseUp", MouseButtons.Left, new Point(150, 20));

            Assert.False(child.Visible);
            Assert.Equal(target.Fence.Guid, child.Fence.ParentFence);
            FenceItemData nested = Items(target).Single(i => i.FenceItem.Type == FenceItemType.Fence);
            Assert.Same(child.Fence, nested.FenceItem.FenceRef);
            Assert.Equal(child.Fence.Guid.ToString().ToUpper(), nested.Key);
            Fence saved = Saved().GetById(child.Fence.Guid);
            Assert.False(saved.Visible);
            Assert.Equal(target.Fence.Guid, saved.ParentFence);
        }

        [Fact]
        public void MovingAndResizingSaveThePlaceAndSizeForTheScreen()
        {
            FenceForm form = ShowFence("Docs", new Point(100, 100), "a.txt");
            // Puts the cursor over no fence, so the release below moves the fence rather than
            // nesting it.
            Cursor.Position = new Point(0, 0);

            // Dragging the title from (100, 15) to (150, 25) moves the fence by (50, 10), from
            // (100, 100) to (150, 110).
            Mouse(form, "OnMouseDown", MouseButtons.Left, new Point(100, 15));
            Mouse(form, "OnMouseMove", MouseButtons.Left, new Point(150, 25));
            Mouse(form, "OnMouseUp", MouseButtons.Left, new Point(150, 25));
            Assert.Equal(new Point(150, 110), Saved().Items.Single().Location);

            // One saved position, for the current working area, records the new size.
            form.Size = new Size(265, 300);
            Assert.True(WaitFor(() => Saved().Items.Single().Size == new Size(265, 300)));
            Assert.Equal(screen, Saved().Items.Single().Positions.Single().Screen);

            // Changing the bounds directly also saves the new place.
            form.Bounds = new Rectangle(120, 90, 295, 320);
            Assert.True(WaitFor(() => Saved().Items.Single().Location == new Point(120, 90)));
        }

        [Fact]
        public void AFenceClosesOnlyWhenAllowedOrWhenWindowsEnds()
        {
            FenceForm form = ShowFence("Docs", new Point(100, 100), "a.txt");
            FormClosingEventArgs user = new FormClosingEventArgs(CloseReason.UserClosing, false);
            FormClosingEventArgs shutdown = new FormClosingEventArgs(CloseReason.WindowsShutDown, false);

            // OnClosing is reached by reflection with prepared arguments, so Cancel can be read
            // afterwards.
            MethodInfo onClosing = typeof(Form).GetMethod("OnClosing", BindingFlags.NonPublic | BindingFlags.Instance);
            onClosing.Invoke(form, new object[] { user });
            onClosing.Invoke(form, new object[] { shutdown });

            // A user close is refused, while a Windows shutdown is let through.
            Assert.True(user.Cancel);
            Assert.False(shutdown.Cancel);
        }

        [Fact]
        public void AFenceShakenFourTimesAfterAMoveToTheRightRaisesShaked()
        {
            FenceForm form = ShowFence("Docs", new Point(300, 100), "a.txt");
            bool shaken = false;
            // Moves recorded while the fence was shown are cleared below, so only the loop's moves
            // count.
            form.Shaked += delegate { shaken = true; };
            ((List<Point>)typeof(TransparentForm).GetField("shakePath", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form)).Clear();

            // From 300 the steps are +10, +10, then -30, +40, -40, +40: a move to the right
            // followed by four reversals of direction.
            foreach (int x in new[] { 310, 320, 290, 330, 290, 330 })
            {
                form.Location = new Point(x, 100);
            }
            Assert.True(WaitFor(() => shaken, 1000));
        }
    }
}
