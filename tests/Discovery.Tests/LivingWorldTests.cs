using System.Collections.Generic;
using System.Linq;
using Discovery;
using Discovery.AI;
using UnityEngine;
using Xunit;
using Ray = Microsoft.Xna.Framework.Ray;

public class LivingWorldTests
{
    // The world clock starts at eight in the morning and runs a game minute a second.
    const float Noon = 4 * 60;
    const float Midnight = 16 * 60;

    /// <summary>
    /// From the title to a new world, its generator switched from Extended to FlatLand.
    /// </summary>
    static Terrain EnterFlatLand(GameHost host)
    {
        host.Run("frames 30", "click 0.5 0.5", "frames 90");
        host.Click("Single Player");
        host.Click("New World");
        host.Click("TG_Extended");
        host.Click("Create World");
        host.Run("frames 45", "click 0.5 0.5", "frames 5");
        return Game1.Instance.Terrain;
    }

    [Fact]
    public void FlatLandLiesGrassOverDirtAndStoneAtTheBaseHeight()
    {
        GameHost host = new GameHost();
        Terrain terrain = EnterFlatLand(host);
        Assert.Equal(Terrain.TerrainGenerationType.TG_FlatLand, terrain.ChunkGenerationType);

        // The chunk array has a border cell below the world, so base height 8 is y 7.
        int top = (int)terrain.BaseHeight - 1;
        foreach (Chunk chunk in terrain.ChunkIndexMap.Values)
            for (int x = chunk.mX * 16; x < chunk.mX * 16 + 16; x++)
                for (int z = chunk.mZ * 16; z < chunk.mZ * 16 + 16; z++)
                {
                    Assert.Equal(0, terrain.GetCubeAt(x, top + 1, z));
                    Assert.Equal(new[] { 2, 3, 4, 4 }, Enumerable.Range(0, 4).Select(d => terrain.GetCubeAt(x, top - d, z)));
                }
    }

    [Fact]
    public void ExtendedFillsTheSeaWithWaterUpToSeaLevel()
    {
        GameHost host = new GameHost();
        host.Run("frames 120");
        Terrain terrain = Game1.Instance.Terrain;

        // Sea level is twice the base height in the chunk array, whose border cell puts the
        // water's surface two below it in the world.
        int surface = (int)terrain.BaseHeight * 2 - 2;
        int seaColumns = 0;
        foreach (Chunk chunk in terrain.ChunkIndexMap.Values)
            for (int x = chunk.mX * 16; x < chunk.mX * 16 + 16; x++)
                for (int z = chunk.mZ * 16; z < chunk.mZ * 16 + 16; z++)
                {
                    for (int y = surface + 1; y < Terrain.MapHeight; y++)
                        Assert.NotEqual(9, terrain.GetCubeAt(x, y, z));
                    if (terrain.GetCubeAt(x, surface, z) != 9)
                        continue;
                    seaColumns++;
                    int y2 = surface;
                    while (terrain.GetCubeAt(x, y2, z) == 9)
                        y2--;
                    Assert.Equal(3, terrain.GetCubeAt(x, y2, z));
                }
        Assert.True(seaColumns > 0);
    }

    [Fact]
    public void ATorchPlacedAtNightLightsTheCellsAroundIt()
    {
        GameHost host = new GameHost();
        Terrain terrain = EnterFlatLand(host);
        terrain.MSec = Midnight;
        host.Run("frames 5");

        // The seventh slot holds the torch; looking down, a left click puts it on the ground.
        Game1.Instance.Player.mRotation = new Vector3(0, -1.2f, 0);
        host.Run("key Alpha7", "click 0.5 0.5", "frames 5");
        Vector3 torch = Vector3.zero;
        for (int x = -8; x <= 8; x++)
            for (int z = -8; z <= 8; z++)
                if ((terrain.GetCubeAt(x, 8, z) & 1023) == 50)
                    torch = new Vector3(x + 0.5f, 8.5f, z + 0.5f);
        Chunk near = terrain.GetChunkByPosition(torch);

        Mesh mesh = near.GO.GetComponent<MeshFilter>().sharedMesh;
        Vector3 origin = near.GO.transform.position;
        List<float> lit = new List<float>();
        List<float> dark = new List<float>();
        for (int i = 0; i < mesh.vertices.Length; i++)
        {
            float distance = (mesh.vertices[i] + origin - torch).magnitude;
            if (distance < 1.5f)
                lit.Add(mesh.colors[i].r);
            else if (distance > 9.0f)
                dark.Add(mesh.colors[i].r);
        }
        Assert.True(lit.Average() > dark.Max() + 0.2f, lit.Average() + " " + dark.Max());
    }

    [Fact]
    public void SkyLightGradientAndFogDarkenFromNoonToMidnight()
    {
        GameHost host = new GameHost();
        host.Run("frames 30", "click 0.5 0.5", "frames 90");
        host.Click("Options");
        host.Click("Graphics");
        host.Click("Fog On");
        Assert.Equal(Game1.Instance.DrawRange * Terrain.ChunkSize, RenderSettings.fogEndDistance);
        GradientBackground gradient = Game1.Instance.mPlayer.GetComponentInChildren<GradientBackground>();

        Color[] light = new Color[2];
        Color[] fog = new Color[2];
        float[] chunk = new float[2];
        float[] times = { Noon, Midnight };
        for (int i = 0; i < 2; i++)
        {
            Game1.Instance.Terrain.MSec = times[i];
            host.Run("frames 150");
            light[i] = Game1.Instance.Sky.mColorLight;
            fog[i] = RenderSettings.fogColor;
            Assert.Equal(light[i], gradient.mesh.colors[6]);
            chunk[i] = Game1.Instance.Terrain.GetChunkByPosition(Game1.Instance.mPlayer.transform.position).GO.GetComponent<MeshFilter>().sharedMesh.colors.Max(c => c.r);
        }
        Assert.Equal(0, Game1.Instance.Sky.Hour);
        Assert.True(light[1].r < light[0].r && fog[1].r < fog[0].r);
        Assert.True(chunk[1] < chunk[0]);
    }

    [Fact]
    public void AnAnimalIsWhereItWasAfterTheWorldIsSavedAndPlayedAgain()
    {
        GameHost host = new GameHost();
        host.EnterNewWorld();
        Terrain terrain = Game1.Instance.Terrain;
        host.Run("frames 60");
        Assert.Equal(Terrain.EnvironmentBehaviorMode.EM_Animals, terrain.EnvironmentMode);
        List<BaseEntity> animals = new List<BaseEntity>(terrain.EntityManager.Entities);
        Assert.NotEmpty(animals);

        // Leaving saves the world; the animals stop where they were saved.
        host.Run("key Escape", "frames 5");
        host.Click("Exit To Main Menu");
        host.Run("frames 30");
        HashSet<string> saved = new HashSet<string>(animals.Select(a => a.ToString()));

        host.Click("Single Player");
        host.Run("click 0.445 0.75", "frames 15");
        host.Click("Play/Edit World");
        host.Run("click " + host.Find("Play World"));
        // The chunks around the player load in the frame the world opens, before animals move.
        while (!Game1.Instance.worldMenu.WorldDetails.LevelInitialized)
            host.Run("frames 1");

        List<BaseEntity> restored = terrain.EntityManager.Entities;
        Assert.NotEmpty(restored);
        Assert.All(restored, a => Assert.Contains(a.ToString(), saved));
    }

    [Fact]
    public void ANewWorldsAnimalsStartJustAboveTheGroundOfTheirOwnColumn()
    {
        GameHost host = new GameHost();
        host.Run("frames 30", "click 0.5 0.5", "frames 90");
        host.Click("Single Player");
        host.Click("New World");
        host.Run("click " + host.Find("Create World"));
        // The chunks around the player load in the frame the world opens, before animals move.
        while (!Game1.Instance.worldMenu.WorldDetails.LevelInitialized)
            host.Run("frames 1");

        Terrain terrain = Game1.Instance.Terrain;
        Assert.NotEmpty(terrain.EntityManager.Entities);
        foreach (BaseEntity animal in terrain.EntityManager.Entities)
        {
            Vector3 p = animal.mPosition;
            int air = 0;
            while (terrain.GetCubeAt(new Vector3(p.x, air, p.z)) != 0)
                air++;
            // A spawn is one above the column's first free cell.
            Assert.Equal(air + 1, p.y);
        }
    }

    [Fact]
    public void TheSearchWalksAroundAWall()
    {
        GameHost host = new GameHost();
        Terrain terrain = EnterFlatLand(host);

        // A wall two blocks high across z 4, from x -3 to 3, on the flat ground (walked at y 8).
        for (int x = -3; x <= 3; x++)
            for (int y = 8; y <= 9; y++)
                terrain.SetTerrainType(new Vector3(x, y, 4), 4, Vector3.zero, new Ray(), true);

        AStarSearch search = new AStarSearch(terrain, new Vector3(0, 8, 1), new Vector3(0, 8, 7), 1.0f, SearchConnection.Instance);
        while (!search.Run(100))
        {
        }

        List<PathNode> path = search.PathResult;
        Assert.Equal(new Vector3(0.5f, 8.5f, 7.5f), path[path.Count - 1].mPosition);
        Assert.DoesNotContain(path, n => n.z == 4 && n.x >= -3 && n.x <= 3);
        Assert.All(path, n => Assert.Equal(8, n.y));
        Assert.Contains(path, n => n.x == 4 || n.x == -4);
    }

    [Fact]
    public void TheSearchCountsTheCostOfTheMaterialEachStepMovesInto()
    {
        GameHost host = new GameHost();
        Terrain terrain = EnterFlatLand(host);
        Game1.sDefaultSearchConfig.mPathCost[0] = 2;

        AStarSearch search = new AStarSearch(terrain, new Vector3(0, 8, 1), new Vector3(0, 8, 7), 1.0f, SearchConnection.Instance);
        while (!search.Run(100))
        {
        }

        // Six straight steps of cost 1, each into air at twice the cost.
        Assert.Equal(12, search.PathCosts);
    }

    [Fact]
    public void AnAnimalWalkingOutwardStopsAtTheWorldsEdge()
    {
        GameHost host = new GameHost();
        EnterFlatLand(host);
        // West of this x the draw range would reach past the world's last chunk.
        float edge = -(Game1.Instance.Terrain.MaxWorldChunkCountPerDimensionHalf - Game1.Instance.DrawRange) * Terrain.ChunkSize;
        Game1.Instance.Player.mPosition = Game1.Instance.mPlayer.transform.position = new Vector3(edge + 8.5f, 9, 0.5f);
        host.Run("frames 30");

        // Two seconds west at an animal's speed of 1, moved as UpdateEntity moves it.
        BaseEntity animal = new BaseEntity();
        animal.mPosition = new Vector3(edge + 1.5f, 8.9f, 0.5f);
        for (int i = 0; i < 60; i++)
            animal.SimpleMove(Vector3.left, 1 / 30f);
        Assert.InRange(animal.mPosition.x, edge, edge + 0.1f);
    }

    [Fact]
    public void TheCameraFliesAlongThePathWhileTheMenusShow()
    {
        GameHost host = new GameHost();
        Transform rig = Game1.Instance.mPlayer.transform;
        // The terrain around the path's start is there from the first frame.
        Assert.False(Game1.Instance.Terrain.Loading);

        host.Run("frames 30");
        Vector3 title = rig.position;
        Assert.Equal(Game1.Instance.mCameraPath.Position, title);

        host.Run("tap 0.5 0.5", "frames 90");
        Assert.Equal(Game1.Instance.mCameraPath.Position, rig.position);
        Assert.True((rig.position - title).magnitude > 5.0f);
        Assert.NotNull(Game1.Instance.Terrain.GetChunkByPosition(rig.position));

        host.Click("Single Player");
        host.Click("New World");
        host.Click("Create World");
        host.Run("frames 45");
        Assert.NotEqual(Game1.Instance.mCameraPath.Position, rig.position);
    }
}
