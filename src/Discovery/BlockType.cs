namespace Discovery
{
    /// <summary>
    /// Named block ids. The hot-bar names are legacy names kept by HUD.ReInitDefaultMaterialSlots;
    /// each takes the id of the same slot in the world's default hot-bar
    /// (Terrain.SyncFromDataContainer: 47,5,20,4,556,46,50,275,48,1,7,89), so a new world starts
    /// with the same slots as a world saved without materials. The last slot is filled by
    /// firegenerator after lava.
    /// </summary>
    public enum BlockType
    {
        fab_13 = 47,
        grass = 5,
        bluerock = 20,
        stone = 4,
        water1 = 556,
        fab_12 = 46,
        leaf = 50,
        standardblocks = 275,
        fab_14 = 48,
        sand = 1,
        wood = 7,
        lava = 89,
        firegenerator = 89,

        BLOCK_TYPE_TORCH = 50,
        BLOCK_TYPE_ART_LAMP = 89
    }
}
