using System;

namespace Fences
{
    /// <summary>
    /// Hot keys of the program. The settings keep their modifier keys in ModifierKeys.
    /// </summary>
    public sealed class KeyboardHook
    {
        [Flags]
        public enum ModifierKeys : uint
        {
            Alt = 1,
            Control = 2,
            Shift = 4,
            Win = 8
        }
    }
}
