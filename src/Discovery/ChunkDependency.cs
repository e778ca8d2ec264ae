namespace Discovery
{
    /// <summary>
    /// A wait recorded by a chunk whose neighbour is not loaded yet. It is stored under the index
    /// of the awaited chunk; Direction is where that chunk lies, seen from the waiting one.
    /// </summary>
    public class ChunkDependency
    {
        public enum Direction
        {
            North,
            South,
            West,
            East,
            NorthWest,
            NorthEast,
            SouthWest,
            SouthEast
        }

        public int WaitedForChunkIndex;
        public Direction DependencyDirection;
        public int DependantChunkIndex;

        public ChunkDependency(int waitedForChunkIndex, Direction dir, int dependantChunkIndex)
        {
            WaitedForChunkIndex = waitedForChunkIndex;
            DependencyDirection = dir;
            DependantChunkIndex = dependantChunkIndex;
        }
    }
}
