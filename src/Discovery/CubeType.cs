namespace Discovery
{
    /// <summary>
    /// Block ids used by the special blocks, as plain ints so they can be passed where an id is
    /// expected (Water passes Water to its base constructor without a cast).
    /// </summary>
    public static class CubeType
    {
        public const int AIR = 0;
        public const int Water = 9;
        public const int TORCH = 50;
        public const int DOOR = 64;
        public const int CACTUS = 81;
        /// <summary>
        /// The plant the terrain generators scatter most (cross billboard 543).
        /// </summary>
        public const int PLANT_BLOCK = 543;
    }
}
