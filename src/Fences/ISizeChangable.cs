using System;

namespace Fences
{
    /// <summary>
    /// A window whose size changes are reported once they are complete.
    /// </summary>
    public interface ISizeChangable
    {
        event SizeChangeEventHandler SizeChangedCompleted;
        event EventHandler SizeChanging;
    }
}
