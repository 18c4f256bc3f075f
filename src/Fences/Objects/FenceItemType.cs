namespace Fences.Objects
{
    public enum FenceItemType
    {
        None,
        File,
        Directory,
        Url,
        /// <summary>
        /// A fence nested in another; the item's path holds the nested fence's Guid.
        /// </summary>
        Fence
    }
}
