using System;

namespace Fences
{
    /// <summary>
    /// Something whose text the label editor can change.
    /// </summary>
    public interface ITextEditble
    {
        string Text { get; set; }

        event EventHandler TextChanged;
    }
}
