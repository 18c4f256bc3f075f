using Fences.Objects;

namespace Fences
{
    /// <summary>
    /// Follows the sources of fence items and tells when one is deleted or renamed, and when new
    /// files appear on the desktop.
    /// </summary>
    public interface IFenceListener
    {
        event FenceItemEventHandler OnFenceItemSourceDeleted;
        event FenceItemSourceRenameEventHandler OnFenceItemSourceRenamed;
        event NewFilesEventHandler NewFiles;

        void AddFenceItem(FenceItem item);
        void RemoveFenceItem(FenceItem item);
    }
}
