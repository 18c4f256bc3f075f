using System.Windows.Forms;
using Xunit;
namespace Fences.Tests
{
    public class SmokeTests
    {
        [Fact]
        public void FormShows()
        {
            Common.Fence = new Fences.Objects.Fences();
            var fence = new Fences.Objects.Fence { Title = "T" };
            var f = new FenceForm(fence);
            f.Show();
            Application.DoEvents();
            Assert.True(f.Visible);
            f.Close(true);
        }
    }
}
