/*
 * Plays a fresh game through typed GameHost commands, as a player would, and then checks the live
 * state that Game1.Instance exposes. Each test builds its own GameHost and so gets its own
 * temporary data folder, and tests run one at a time because they share the single game instance.
 * Several tests press a menu key and then tap or click labels that they find through `screen`.
 * Others change the terrain directly with SetTerrainType before the next commands run. The exit
 * test copies one host's WorldData files into a second host to resume a saved world.
 */
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using Discovery;
using Discovery.Screens;
using SollaRio;
using UnityEngine;
using UnityEngine.Hosting;
using Xunit;
using Ray = Microsoft.Xna.Framework.Ray;

public class InGameTests
{
    /// <summary>
    /// Formats a point as the "X Y" pair that the tap, click and drag commands take; the invariant
    /// culture keeps a dot as the decimal separator on any machine locale.
    /// </summary>
    static string At(Vector3 p)
    {
        return string.Format(CultureInfo.InvariantCulture, "{0} {1}", p.x, p.y);
    }

    /// <summary>
    /// Drops the height so that motion and facing are compared on the ground plane only, and a fall
    /// or a step up does not count as walking.
    /// </summary>
    static Vector3 Flat(Vector3 v)
    {
        return new Vector3(v.x, 0, v.z);
    }

    [Fact]
    public void HoldingWMovesThePlayerForwardUntilAWallStopsIt()
    {
        GameHost host = new GameHost();
        host.EnterNewWorld();
        Player player = Game1.Instance.Player;
        Vector3 start = player.mPosition;

        host.Run("key W 0.3");
        // The horizontal distance walked along the facing direction must be more than one block
        // after W is held for 0.3 seconds.
        Assert.True(Vector3.Dot(Flat(player.mPosition - start), Flat(player.mDirection).normalized) > 1.0f);

        // A stone ring five blocks around the start, too high to climb.
        Vector3 centre = new Vector3(Mathf.Floor(start.x), Mathf.Floor(start.y), Mathf.Floor(start.z));
        // The wall stands on every cell with |x| or |z| equal to 5 around the floored start cell,
        // in eight layers from two below to five above, so there is no gap to walk through or step
        // over; type 4 is stone, as in the building tests.
        for (int x = -5; x <= 5; x++)
            for (int z = -5; z <= 5; z++)
                for (int y = -2; y <= 5; y++)
                    if (Mathf.Abs(x) == 5 || Mathf.Abs(z) == 5)
                        Game1.Instance.Terrain.SetTerrainType(centre + new Vector3(x, y, z), 4, Vector3.zero, new Ray(), true);

        host.Run("key W 3");
        // Offsets are taken from the centre of the start cell, so a wall cell's inner face lies
        // 4.5 from it on x or z; reach is the larger axis offset, and 3.5 to 4.5 means the player
        // walked until it was stopped just short of a wall.
        Vector3 off = player.mPosition - centre - new Vector3(0.5f, 0, 0.5f);
        float reach = Mathf.Max(Mathf.Abs(off.x), Mathf.Abs(off.z));
        Assert.InRange(reach, 3.5f, 4.5f);
    }

    [Fact]
    public void FSwitchesFlyModeWhichHoldsThePlayerUp()
    {
        GameHost host = new GameHost();
        host.EnterNewWorld();
        Player player = Game1.Instance.Player;

        // F turns flying on and holding Q for half a second lifts the player; after that, 30 idle
        // frames must leave the height exactly unchanged.
        host.Run("key F", "key Q 0.5");
        Assert.True(Game1.Instance.FlyMode);
        float height = player.mPosition.y;
        host.Run("frames 30");
        Assert.Equal(height, player.mPosition.y);

        // With flying off again, the same 30 frames must drop the player by more than one block.
        host.Run("key F", "frames 30");
        Assert.False(Game1.Instance.FlyMode);
        Assert.True(player.mPosition.y < height - 1);
    }

    /// <summary>
    /// Reads a private list of the material screen by reflection; the name must match the field
    /// exactly, or f is null and GetValue throws.
    /// </summary>
    static List<MaterialButton2D> Buttons(object screen, string field)
    {
        FieldInfo f = typeof(MaterialSelectionScreen).GetField(field, BindingFlags.NonPublic | BindingFlags.Instance);
        return (List<MaterialButton2D>)f.GetValue(screen);
    }

    [Fact]
    public void AMaterialDraggedOntoASlotIsSelectedInTheHudAfterGoingBack()
    {
        GameHost host = new GameHost();
        host.EnterNewWorld();
        HUD hud = Game1.Instance.MainHUD;

        host.Run("key M", "frames 2");
        ScreenSystem.BaseScreen screen = InputSimplifier.Instance.CurrentScreen;
        Assert.IsType<MaterialSelectionScreen>(screen);
        MaterialButton2D material = Buttons(screen, "mButtons")[5];
        MaterialButton2D slot = Buttons(screen, "mDropPositions")[3];
        // The slot must start with a different material, or the final check would pass without the
        // drag doing anything.
        Assert.NotEqual(material.MaterialType, hud.MaterialButtons[3].MaterialType);

        // After the drag fills slot 3, a tap on that slot is what returns to the HUD with the slot
        // selected.
        host.Run("drag " + At(material.Position) + " " + At(slot.Position) + " 1", "frames 2");
        host.Run("tap " + At(slot.Position), "frames 2");

        Assert.Contains("screen HUD", host.Run("screen"));
        Assert.Same(hud.MaterialButtons[3], hud.MaterialSelected);
        Assert.Equal(material.MaterialType, hud.MaterialSelected.MaterialType);
    }

    [Fact]
    public void APortalSetInOnePlaceAndJumpedToFromAnotherPutsThePlayerBack()
    {
        GameHost host = new GameHost();
        host.EnterNewWorld();
        Player player = Game1.Instance.Player;
        // Walks briefly and lets ten frames settle, so that the recorded place is where the portal
        // is set.
        host.Run("key W 0.3", "frames 10");
        Vector3 place = player.mPosition;

        // The first of the portal menu's three slots, empty until set.
        host.Run("key P", "frames 2", "tap 0.5 0.75", "frames 2");
        host.Tap("Set Portal");
        // The third slot takes no portal while the second is empty.
        host.Run("tap 0.5 0.55", "frames 2");
        // Assert.Single shows that this second Set Portal, made on the third slot, added nothing.
        host.Tap("Set Portal");
        Assert.Single(Game1.Instance.Terrain.Portals);
        // P closes the portal menu, and one second of W takes the player more than two blocks from
        // the portal.
        host.Run("key P", "frames 2", "key W 1", "frames 10");
        Assert.True(Vector3.Distance(place, player.mPosition) > 2);

        host.Run("key P", "frames 2");
        host.Tap("Portal0");
        host.Tap("Jump To Portal");
        // The jump and the return to the HUD take these 45 frames; the player must land within 0.1
        // of the saved place.
        host.Run("frames 45");
        Assert.Contains("screen HUD", host.Run("screen"));
        Assert.True(Vector3.Distance(place, player.mPosition) < 0.1f);
    }

    [Fact]
    public void ExitToMainMenuSavesThePlayersPlaceAndPlayingTheWorldAgainStartsThere()
    {
        GameHost host = new GameHost();
        host.EnterNewWorld();
        Player player = Game1.Instance.Player;
        // Walks, flies, rises and turns the mouse, so that both the position and the rotation
        // differ from the spawn values when they are saved.
        host.Run("key W 0.5", "key F", "key Q 0.5", "mouse 0.05 0");
        Vector3 place = player.mPosition;
        Vector3 rotation = player.mRotation;

        host.Run("key Escape", "frames 10");
        host.Tap("Exit To Main Menu");
        host.Run("frames 45");
        Assert.Contains("screen MainMenu", host.Run("screen"));
        // As at the start: not paused, the camera flying its path behind the menus.
        Assert.False(Game1.Instance.Paused);
        // The rig moving more than a block in 30 frames shows that the menu camera path is running
        // again.
        Vector3 rig = Game1.Instance.mPlayer.transform.position;
        host.Run("frames 30");
        Assert.True(Vector3.Distance(rig, Game1.Instance.mPlayer.transform.position) > 1);

        // The game started again on the same saved worlds.
        GameHost again = new GameHost();
        foreach (string file in Directory.GetFiles(Path.Combine(host.DataPath, "WorldData")))
            File.Copy(file, Path.Combine(again.DataPath, "WorldData", Path.GetFileName(file)));
        again.Run("frames 30", "click 0.5 0.5", "frames 90");
        again.Click("Single Player");
        // World list entries start with two spaces and "Unnamed | ", and the click point is the
        // text after their closing quote.
        foreach (string line in again.Run("screen").Split('\n'))
            if (line.StartsWith("  \"Unnamed | "))
                again.Run("click " + line.Substring(line.LastIndexOf('"') + 1).Trim(), "frames 15");
        again.Click("Play/Edit World");
        again.Click("Play World");
        again.Run("frames 45");

        Assert.Contains("screen HUD", again.Run("screen"));
        Assert.True(Game1.Instance.FlyMode);
        // The fly button (top right) is blue while flying.
        Vector2 fly = new Vector2(0.95f * Screen.width, 0.08f * Screen.height);
        Assert.Contains(GUIRecorder.Textures, t => t.ScreenRect.Contains(fly) && t.Color.b > 0 && t.Color.r == 0);
        Assert.True(Vector3.Distance(place, Game1.Instance.Player.mPosition) < 0.01f);
        // Rotation is compared exactly, while position is allowed 0.01 of drift through saving and
        // loading.
        Assert.Equal(rotation, Game1.Instance.Player.mRotation);
    }

    [Fact]
    public void ThePauseThePortalsAndTheMaterialsHoldTheClockTheAnimalsAndThePlayerUntilLeft()
    {
        GameHost host = new GameHost();
        host.EnterNewWorld();
        // Flying for 60 frames keeps the player at a steady height, so that any lift from Q can be
        // measured.
        host.Run("key F", "frames 60");
        Player player = Game1.Instance.Player;
        List<BaseEntity> animals = Game1.Instance.Terrain.EntityManager.Entities;
        Assert.NotEmpty(animals);

        // Escape leaves each of them, as Continue and Back do.
        foreach (string open in new[] { "key Escape", "key P", "key M" })
        {
            // Each of Escape, P and M opens a screen that must set Paused.
            host.Run(open, "frames 5");
            Assert.True(Game1.Instance.Paused);
            float clock = Game1.Instance.Terrain.MSec;
            Vector3 place = player.mPosition;
            List<Vector3> where = animals.ConvertAll(a => a.mPosition);
            // Holding Q and 60 frames while paused must leave both the terrain clock MSec and the
            // player's position exactly as they were.
            host.Run("key Q 0.5", "frames 60");
            Assert.Equal(clock, Game1.Instance.Terrain.MSec);
            Assert.Equal(place, player.mPosition);
            // All but still: a paused frame is a millisecond of theirs.
            for (int i = 0; i < animals.Count; i++)
                Assert.True(Vector3.Distance(where[i], animals[i].mPosition) < 0.5f);

            host.Run("key Escape", "frames 5");
            Assert.Contains("screen HUD", host.Run("screen"));
            // Back on the HUD, the clock moves again and Q lifts the player by more than a block.
            host.Run("key Q 0.5");
            Assert.True(Game1.Instance.Terrain.MSec > clock);
            Assert.True(player.mPosition.y > place.y + 1);
        }
    }

    [Fact]
    public void ANewWorldAfterOneLeftFlyingStartsOnFootOnTheGround()
    {
        GameHost host = new GameHost();
        host.EnterNewWorld();
        // F then Escape, so the world is left while flying.
        host.Run("key F", "key Escape", "frames 10");
        host.Tap("Exit To Main Menu");
        host.Run("frames 45");

        host.Click("Single Player");
        host.Click("New World");
        host.Click("Create World");
        // The click goes past the help screen and 30 frames let the player settle; a height above
        // 2 shows it stands on the ground.
        host.Run("frames 45", "click 0.5 0.5", "frames 30");
        Assert.False(Game1.Instance.FlyMode);
        Assert.True(Game1.Instance.Player.OnGround);
        Assert.True(Game1.Instance.Player.mPosition.y > 2);
    }
}
