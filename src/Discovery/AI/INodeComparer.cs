namespace Discovery.AI
{
    /// <summary>
    /// Finish test of an AStarSearch: Run stops at the first dequeued node n1 for which Equals
    /// returns true; n2 is the search's end node.
    /// </summary>
    public interface INodeComparer
    {
        bool Equals(PathNode n1, PathNode n2);
    }
}
