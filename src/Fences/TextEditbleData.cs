using System.Drawing;

namespace Fences
{
    /// <summary>
    /// A request to edit one text: what is edited and where the editor goes, in screen
    /// coordinates.
    /// </summary>
    public class TextEditbleData
    {
        public ITextEditble Editble { get; private set; }

        public Rectangle Rectangle { get; private set; }

        public TextEditbleData(ITextEditble editble, Rectangle rectangle)
        {
            this.Editble = editble;
            this.Rectangle = rectangle;
        }
    }
}
