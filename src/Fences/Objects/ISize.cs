/*
 * Exposes a read-only size; Fence implements it from its primary-screen position.
 */
using System.Drawing;

namespace Fences.Objects
{
    public interface ISize
    {
        Size Size { get; }
    }
}
