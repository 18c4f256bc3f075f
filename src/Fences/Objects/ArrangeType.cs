namespace Fences.Objects
{
    /// <summary>
    /// How a fence orders its items: by label, by type or by how often they were opened.
    /// </summary>
    public enum ArrangeType
    {
        Name,
        Type,
        Usage
    }
}
