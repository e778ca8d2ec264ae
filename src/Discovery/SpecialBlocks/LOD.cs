namespace Discovery.SpecialBlocks
{
    /// <summary>
    /// Level of detail, used as an index into per-detail geometry and collider lists.
    /// </summary>
    public enum LOD
    {
        near = 0
    }
}
