/*
 * Drives fence windows through their context menu, the pages navigator and simulated desktop
 * clicks. Each test shows fences with FenceFormTests.ShowFence. A dialog's answer is registered
 * with WhenShown before the menu click that opens it, because the click returns only after the
 * modal dialog has closed.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Fences.Forms;
using Xunit;

namespace Fences.Tests
{
    public class WindowMenuAndPagesTests : TestEnvironment
    {
        /// <summary>
        /// Single throws unless exactly one menu item has this text.
        /// </summary>
        private static ToolStripItem MenuItem(FenceForm form, string text)
        {
            return form.ContextMenuStrip.Items.Cast<ToolStripItem>().Single(i => i.Text == text);
        }

        /// <summary>
        /// While the chooser is open, the picked colour already shows as the fence's BackColor.
        /// Cancel restores the old colour and OK keeps the picked one.
        /// </summary>
        [Fact]
        public void BackColorIsPreviewedWhilePickedKeptOnOkAndRestoredOnCancel()
        {
            FenceForm form = FenceFormTests.ShowFence("Docs", new Point(100, 100), "a.txt");
            Color before = form.BackColor;
            Color picked = Color.FromArgb(90, 10, 120, 200);
            Color live = Color.Empty;

            WhenShown<ColorChooser>(chooser =>
            {
                chooser.PickColor(picked);
                live = form.BackColor;
                chooser.DialogResult = DialogResult.Cancel;
            });
            MenuItem(form, "Back color...").PerformClick();
            Assert.Equal(picked, live);
            Assert.Equal(before, form.BackColor);

            WhenShown<ColorChooser>(chooser =>
            {
                // ARGB values are compared because Color equality also compares names, which a
                // picked colour and a stored colour need not share.
                Assert.Equal(before.ToArgb(), chooser.Color.ToArgb());
                chooser.PickColor(picked);
                chooser.DialogResult = DialogResult.OK;
            });
            MenuItem(form, "Back color...").PerformClick();
            Assert.Equal(picked, form.BackColor);
        }

        /// <summary>
        /// Header settings change TitleForeColor while the dialog is open. OK keeps the change and
        /// Cancel leaves the earlier Red. "Title color..." sets TitleBackColor from the chooser.
        /// </summary>
        [Fact]
        public void TitleColorAndHeaderSettingsChangeTheTitleColours()
        {
            FenceForm form = FenceFormTests.ShowFence("Docs", new Point(100, 100), "a.txt");
            Color before = form.TitleForeColor;
            Color live = Color.Empty;

            WhenShown<HeaderSettingsForm>(settings =>
            {
                settings.TextColor = Color.Red;
                live = form.TitleForeColor;
                settings.DialogResult = DialogResult.OK;
            });
            MenuItem(form, "Header settings...").PerformClick();
            Assert.Equal(Color.Red, live);
            Assert.Equal(Color.Red, form.TitleForeColor);

            WhenShown<HeaderSettingsForm>(settings =>
            {
                settings.TextColor = Color.Blue;
                settings.DialogResult = DialogResult.Cancel;
            });
            MenuItem(form, "Header settings...").PerformClick();
            Assert.Equal(Color.Red, form.TitleForeColor);

            WhenShown<ColorChooser>(chooser =>
            {
                chooser.PickColor(Color.Green);
                chooser.DialogResult = DialogResult.OK;
            });
            MenuItem(form, "Title color...").PerformClick();
            Assert.Equal(Color.Green, form.TitleBackColor);
        }

        [Fact]
        public void ChoosingAPageMovesTheFencesByScreenWidthsAndSavesIt()
        {
            Common.Fence.NumPages = 3;
            FenceForm first = FenceFormTests.ShowFence("Docs", new Point(100, 100), "a.txt");
            FenceForm second = FenceFormTests.ShowFence("Pictures", new Point(500, 100), "b.png");
            int width = Screen.PrimaryScreen.Bounds.Width;

            Program.ShowPages();
            PagesNatigatorForm pages = Application.OpenForms.OfType<PagesNatigatorForm>().Single();
            Assert.Equal(3, pages.Pages);

            pages.CurrentPage = 2;
            // Both fences shift by the same amount. With a 1920-pixel screen, the first goes to
            // 100 − 3840 = −3740 and the second to 500 − 3840 = −3340. The chosen page is written
            // to the settings file.
            Assert.Equal(new[] { 100 - 2 * width, 500 - 2 * width }, new[] { first.Left, second.Left });
            Assert.Equal(2, Objects.Fences.GetFromFile(Common.SettingsFilePath).SelectedPage);

            pages.CurrentPage = 3;
            Assert.Equal(100 - 2 * width, first.Left);

            pages.CurrentPage = 1;
            Assert.Equal(100 - width, first.Left);
            // The fence's stored Location keeps the unshifted 100,100; only the window position
            // moves with the page.
            Assert.Equal(new Point(100, 100), first.Fence.Location);
        }

        [Fact]
        public void ADoubleClickOnTheBareDesktopHidesAndShowsTheFencesWhileEnabled()
        {
            FenceForm form = FenceFormTests.ShowFence("Docs", new Point(100, 100), "a.txt");
            DesktopClicks clicks = DesktopClicks.Instance;
            clicks.DesktopDoubleClickEnabled = true;

            // Two bare-desktop clicks (last argument true) one pixel apart hide the fences, and
            // the next pair shows them again.
            clicks.OnClick(IntPtr.Zero, new Point(5, 5), true);
            clicks.OnClick(IntPtr.Zero, new Point(6, 5), true);
            Assert.False(form.Visible);
            clicks.OnClick(IntPtr.Zero, new Point(5, 5), true);
            clicks.OnClick(IntPtr.Zero, new Point(5, 5), true);
            Assert.True(form.Visible);

            // No toggle happens here: the first pair is broken by a click that is not on the bare
            // desktop, the next is split by a pause longer than DoubleClickTime, and the last
            // lands far from the click before it.
            clicks.OnClick(IntPtr.Zero, new Point(5, 5), true);
            clicks.OnClick(IntPtr.Zero, new Point(5, 5), false);
            clicks.OnClick(IntPtr.Zero, new Point(5, 5), true);
            System.Threading.Thread.Sleep(SystemInformation.DoubleClickTime + 50);
            clicks.OnClick(IntPtr.Zero, new Point(5, 5), true);
            clicks.OnClick(IntPtr.Zero, new Point(300, 300), true);
            Assert.True(form.Visible);

            // Once the feature is disabled, even a valid pair leaves the fences shown.
            clicks.DesktopDoubleClickEnabled = false;
            clicks.OnClick(IntPtr.Zero, new Point(5, 5), true);
            clicks.OnClick(IntPtr.Zero, new Point(5, 5), true);
            Assert.True(form.Visible);
        }

        [Fact]
        public void AClickElsewhereClosesTheLabelEditorAndAClickInItDoesNot()
        {
            FenceForm form = FenceFormTests.ShowFence("Docs", new Point(100, 100), "a.txt");
            FenceItemData item = FenceFormTests.Items(form)[0];
            // Points 35 pixels into the item's text rectangle and 5 down, so both presses land on
            // the label text; the second press opens the editor.
            Point label = new Point(item.TextRectangle.X + 35, item.TextRectangle.Y + 5);
            FenceFormTests.Mouse(form, "OnMouseDown", MouseButtons.Left, label);
            FenceFormTests.Mouse(form, "OnMouseDown", MouseButtons.Left, label);
            Assert.True(WaitFor(() => Application.OpenForms.Cast<Form>().Any(f => f.Controls.OfType<TextBox>().Any())));

            TextBox editor = Application.OpenForms.Cast<Form>().SelectMany(f => f.Controls.OfType<TextBox>()).Single();
            // A click reported on the editor's own handle must leave it open, while a click
            // anywhere else closes its form.
            DesktopClicks.Instance.OnClick(editor.Handle, new Point(5, 5), false);
            Assert.False(editor.IsDisposed);

            DesktopClicks.Instance.OnClick(IntPtr.Zero, new Point(5, 5), false);

            Assert.False(Application.OpenForms.Cast<Form>().Any(f => f.Controls.OfType<TextBox>().Any()));
        }
    }
}
