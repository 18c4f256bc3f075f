/*
 * Tests the custom controls without user input. The ribbon tab control is driven through its Items
 * collection and a reflected mouse press. The address box is driven through its Value property.
 * The number box is driven through a subclass that calls its protected key and focus handlers.
 */
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using AutoProxy;
using PELNEVAN.Infra.Controls;
using Xunit;

namespace Fences.Tests
{
    public class ControlsTests : TestEnvironment
    {
        [Fact]
        public void ATabShowsItsPageWhenSelectedAndRemovingItSelectsANeighbour()
        {
            RibbonTabControl tabs = new RibbonTabControl() { Dock = DockStyle.Fill };
            RibbonTabItem first = new RibbonTabItem() { Text = "First" };
            RibbonTabItem second = new RibbonTabItem() { Text = "Second" };
            RibbonTabItem third = new RibbonTabItem() { Text = "Third" };
            tabs.Items.Add(first);
            tabs.Items.Add(second);
            tabs.Items.Add(third);
            Form form = new Form() { ClientSize = new Size(400, 200) };
            form.Controls.Add(tabs);
            form.Show();
            tabs.SelectedTab = first;
            // Painting sets each tab's Rect, which the click below aims at.
            tabs.Refresh();

            Rectangle secondTab = second.Rect;
            // Presses 5 pixels inside the second tab's painted rectangle.
            FenceFormTests.Mouse(tabs, "OnMouseDown", MouseButtons.Left, new Point(secondTab.X + 5, secondTab.Y + 5));
            tabs.Refresh();

            Assert.Same(second, tabs.SelectedTab);
            Assert.False(first.Selected);
            Assert.True(second.Visible && tabs.Controls.Contains(second));
            Assert.False(first.Visible);

            // Removing the selected tab selects the one after it; when there is none after, as
            // when third is removed, the one before is selected.
            tabs.Items.Remove(second);
            Assert.True(third.Selected);
            Assert.False(tabs.Controls.Contains(second));
            tabs.Items.Remove(third);
            Assert.True(first.Selected);

            // Clear reports each page as removed, so none stays among the control's children.
            tabs.Items.Clear();
            Assert.Empty(tabs.Controls.OfType<RibbonTabItem>());
            form.Close();
        }

        [Fact]
        public void AnAddressGoesInAndOutWholeOrNotAtAll()
        {
            IPAddressControl address = new IPAddressControl();

            address.Value = "10.0.0.1";
            Assert.Equal("10.0.0.1", address.Value);
            Assert.Equal("10.0.0.1", address.Text);

            // An octet above 255, a first octet of 0, and only three parts are each refused whole,
            // leaving Value empty.
            address.Value = "10.0.256.1";
            Assert.Equal("", address.Value);
            address.Value = "0.1.2.3";
            Assert.Equal("", address.Value);
            address.Value = "1.2.3";
            Assert.Equal("", address.Value);
        }

        private class TypedTextBox : IntTextBox
        {
            /// <summary>
            /// True when the box let the character through, that is, did not mark it Handled. This
            /// call does not change Text.
            /// </summary>
            public bool Type(char c)
            {
                KeyPressEventArgs e = new KeyPressEventArgs(c);
                OnKeyPress(e);
                return !e.Handled;
            }

            public void Leave()
            {
                OnLeave(System.EventArgs.Empty);
            }
        }

        [Fact]
        public void ANumberBoxTakesDigitsUpToItsMaximumOnly()
        {
            TypedTextBox box = new TypedTextBox() { MinimumValue = 1, MaximumValue = 255 };

            Assert.True(box.Type('2'));
            Assert.False(box.Type('a'));
            Assert.False(box.Type('-'));
            // Setting Text leaves the caret at 0, so '3' would make 325, above 255.
            box.Text = "25";
            Assert.False(box.Type('3'));
            // With the caret at the end, '5' gives 255 and is allowed. Text stays 25 because Type
            // does not insert, so '6' would give 256 and is refused.
            box.Select(2, 0);
            Assert.True(box.Type('5'));
            Assert.False(box.Type('6'));
            // With all the text selected, '6' replaces it and gives 6.
            box.SelectAll();
            Assert.True(box.Type('6'));
            Assert.True(box.Type('\b'));
            box.AllowNegative = true;
            Assert.True(box.Type('-'));

            // On leaving, leading zeros are dropped (007 becomes 7), and a value above the maximum
            // (300) becomes the minimum (1).
            box.Text = "007";
            box.Leave();
            Assert.Equal("7", box.Text);
            box.Text = "300";
            box.Leave();
            Assert.Equal("1", box.Text);
            Assert.Equal(1, box.Value);
        }
    }
}
