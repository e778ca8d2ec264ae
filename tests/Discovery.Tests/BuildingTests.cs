using Discovery;
using UnityEngine;
using UnityEngine.Hosting;
using Xunit;
using Ray = Microsoft.Xna.Framework.Ray;

public class BuildingTests
{
    const int Stone = 4;
    const int Torch = 50;
    const int Door = 64;
    const int Water = 9;
    const int Fence = 85;

    /// <summary>
    /// A new world, the player flying in the air above it; returns the player's cell.
    /// </summary>
    static Vector3 Enter(GameHost host)
    {
        host.EnterNewWorld();
        Game1 game = Game1.Instance;
        game.FlyMode = true;
        Vector3 p = game.Player.mPosition;
        Vector3 cell = new Vector3(Mathf.Floor(p.x) + 4, 56, Mathf.Floor(p.z) + 4);
        game.mPlayer.transform.position = cell + new Vector3(0.5f, 0, 0.5f);
        host.Run("frames 2");
        return cell;
    }

    /// <summary>
    /// Turns the player so the crosshair (the screen centre) is on the point.
    /// </summary>
    static void LookAt(GameHost host, Vector3 point)
    {
        Game1 game = Game1.Instance;
        Vector3 d = point - game.mPlayer.GetComponentInChildren<Camera>().transform.position;
        game.Player.mRotation = new Vector3(-Mathf.Atan2(d.x, d.z), Mathf.Atan2(d.y, new Vector2(d.x, d.z).magnitude), 0);
        host.Run("frames 2");
    }

    static void Set(Vector3 cell, int type)
    {
        Game1.Instance.Terrain.SetTerrainType(cell, type, Vector3.zero, new Ray(), true);
    }

    static int At(Vector3 cell)
    {
        return Game1.Instance.Terrain.GetCubeAt(cell);
    }

    [Fact]
    public void ClickOrTapAtTheCrosshairPlacesTheSelectedBlockOnTheFaceLookedAt()
    {
        GameHost host = new GameHost();
        Vector3 c = Enter(host);
        Vector3 stone = c + new Vector3(3, -1, 0);
        Set(stone, Stone);
        int selected = Game1.Instance.MainHUD.MaterialSelected.MaterialType;

        // One click, one block, on the side looked at.
        LookAt(host, stone + new Vector3(0, 0.5f, 0.5f));
        host.Run("click 0.5 0.5", "frames 2");
        Assert.Equal(selected, At(stone + Vector3.left));
        Assert.Equal(0, At(stone + Vector3.left * 2));

        // The second slot, the touch pad instead of the look stick, a tap on the top.
        LookAt(host, stone + new Vector3(0.5f, 1, 0.5f));
        host.Run("key Alpha2", "key C", "tap 0.5 0.5", "frames 2");
        Assert.Equal(Game1.Instance.MainHUD.MaterialButtons[1].MaterialType, At(stone + Vector3.up));
    }

    [Fact]
    public void AtTheSpawnTheCrosshairAlongACellBorderRemovesAndBuildsOnTheBlockItIsOn()
    {
        GameHost host = new GameHost();
        host.EnterNewWorld();
        // At x 0 facing +z, looking down ahead: the ray runs along the border of the columns
        // x -1 and 0, and the ground of x -1 is the higher.
        Game1.Instance.Player.mRotation = new Vector3(0, -1.4f, 0);
        host.Run("frames 2");
        Vector3 grass = new Vector3(-1, 17, 0);
        Assert.NotEqual(0, At(grass));
        Assert.Equal(0, At(grass + Vector3.right));

        host.Run("click 0.5 0.5 right", "frames 2");
        Assert.Equal(0, At(grass));
        Set(grass, Stone);
        host.Run("click 0.5 0.5", "frames 2");
        Assert.Equal(Game1.Instance.MainHUD.MaterialSelected.MaterialType, At(grass + Vector3.up));
    }

    [Fact]
    public void RemovingABlockLeavesAirAndThrowsFragments()
    {
        GameHost host = new GameHost();
        Vector3 c = Enter(host);
        Vector3 stone = c + new Vector3(3, 0, 0);
        Set(stone, Stone);
        LookAt(host, stone + new Vector3(0, 0.5f, 0.5f));

        host.Run("click 0.5 0.5 right", "frames 1");
        Assert.Equal(0, At(stone));
        Assert.Equal(6, Game1.Instance.CubeFragments.ActiveCount);

        host.Run("frames 100");
        Assert.Equal(0, Game1.Instance.CubeFragments.ActiveCount);
    }

    [Fact]
    public void ATorchOnTheSideOfARemovedBlockGoesWithItAndNothingElseChanges()
    {
        GameHost host = new GameHost();
        Vector3 c = Enter(host);
        Vector3 block = c + new Vector3(3, 0, 0);
        Vector3 torch = block + Vector3.forward;
        Set(block, Stone);
        Set(block + Vector3.back, Stone);
        // Fixed to the block's +z side.
        Game1.Instance.Terrain.SetTerrainType(torch, Torch, block, new Ray(), true);
        LookAt(host, block + new Vector3(0, 0.5f, 0.5f));

        int[] before = new int[27];
        for (int i = 0; i < 27; i++)
            before[i] = At(block + new Vector3(i % 3 - 1, i / 3 % 3 - 1, i / 9 - 1));

        // A held press on the touch pad removes what the crosshair is on.
        host.Run("key C", "hold 0.5 0.5 0.8", "frames 2");

        for (int i = 0; i < 27; i++)
        {
            Vector3 cell = block + new Vector3(i % 3 - 1, i / 3 % 3 - 1, i / 9 - 1);
            Assert.Equal(cell == block || cell == torch ? 0 : before[i], At(cell));
        }
    }

    [Fact]
    public void ClickingADoorOpensItAndClickingAgainClosesIt()
    {
        GameHost host = new GameHost();
        Vector3 c = Enter(host);
        Vector3 floor = c + new Vector3(3, -1, 0);
        Vector3 door = floor + Vector3.up;
        Set(floor, Stone);
        Game1.Instance.MainHUD.MaterialSelected.MaterialType = Door;
        LookAt(host, floor + new Vector3(0.5f, 1, 0.5f));
        host.Run("click 0.5 0.5", "frames 2");
        int lower = At(door);
        int upper = At(door + Vector3.up);
        Assert.Equal(Door, lower & 1023);
        Assert.Equal(Door, upper & 1023);

        // A point of the cell that the closed and the open panel both cover; bit 12 is open.
        LookAt(host, door + new Vector3(0.9f, 0.5f, 0.9f));
        host.Run("click 0.5 0.5", "frames 2");
        Assert.Equal(lower | 4096, At(door));
        Assert.Equal(upper | 4096, At(door + Vector3.up));
        host.Run("click 0.5 0.5", "frames 2");
        Assert.Equal(lower, At(door));
        Assert.Equal(upper, At(door + Vector3.up));
        Assert.Equal(0, At(door + Vector3.left));
    }

    [Fact]
    public void AFenceBesideABlockReachesItsPlankTowardTheBlock()
    {
        GameHost host = new GameHost();
        Vector3 c = Enter(host);
        Vector3 fence = c + new Vector3(0, -3, 2);
        Set(fence + Vector3.left, Stone);
        Set(fence, Fence);
        host.Run("frames 2");

        // From above, the top of the plank on the -x side, clear of the post.
        LookAt(host, fence + new Vector3(0.2f, 0.875f, 0.5f));
        host.Run("click 0.5 0.5 right", "frames 2");
        Assert.Equal(0, At(fence));
    }

    [Fact]
    public void WaterCannotBeRemoved()
    {
        GameHost host = new GameHost();
        Vector3 c = Enter(host);
        Vector3 water = c + new Vector3(3, 0, 0);
        Set(water, Water);
        LookAt(host, water + new Vector3(0, 0.5f, 0.5f));

        // The ray passes through water, and removing it outright is refused.
        host.Run("click 0.5 0.5 right", "frames 1");
        Assert.Null(Game1.Instance.Terrain.DeleteCube(water));
        Assert.Equal(Water, At(water));
        Assert.Equal(0, Game1.Instance.CubeFragments.ActiveCount);
    }

    [Fact]
    public void AHeldPressShowsTheFaceToBuildOnFollowsTheCrosshairAndTheReleaseHidesIt()
    {
        GameHost host = new GameHost();
        Vector3 c = Enter(host);
        Vector3 stone = c + new Vector3(3, 0, 0);
        Vector3 other = c + new Vector3(0, 0, 3);
        Set(stone, Stone);
        Set(other, Stone);
        Set(c + new Vector3(0, 3, 0), Stone);
        LookAt(host, stone + new Vector3(0, 0.5f, 0.5f));
        OrientationCube cube = Object.FindObjectOfType<OrientationCube>();

        HostInput.SetMousePosition(new Vector2(Screen.width / 2, Screen.height / 2));
        HostInput.SetMouseButton(0, true);
        host.Run("frames 1");
        Assert.Equal(stone + new Vector3(0.5f, 0.5f, 0.5f), cube.Position);
        Assert.True(cube.mLeft.gameObject.activeSelf);
        Assert.False(cube.mRight.gameObject.activeSelf);
        Assert.False(cube.DeleteBlock);

        // Held, the player turns to another block.
        host.Run("frames 20");
        LookAt(host, other + new Vector3(0.5f, 0.5f, 0));
        Assert.Equal(other + new Vector3(0.5f, 0.5f, 0.5f), cube.Position);

        // Out of sight, though a block is right above the player's head.
        HostInput.SetMouseButton(0, false);
        host.Run("frames 2");
        Assert.Equal(10000, cube.Position.y);
    }
}
