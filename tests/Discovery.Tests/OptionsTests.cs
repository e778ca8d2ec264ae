/*
 * Changes settings by clicking through the game's menus and checks that they last. One test sets
 * graphics, sound and controls, starts a second host on the first one's data path and reads every
 * choice back. The other edits a block, shrinks the view distance so that block's chunk falls out
 * of range, then reloads the world and finds the edit kept.
 */
using Discovery;
using UnityEngine;
using Xunit;
using Ray = Microsoft.Xna.Framework.Ray;

public class OptionsTests
{
    /// <summary>
    /// Clicks the labels in the order given, so a list walks a menu path, with each click landing
    /// on the screen the previous one left.
    /// </summary>
    static void ClickAll(GameHost host, params string[] labels)
    {
        foreach (string label in labels)
            host.Click(label);
    }

    [Fact]
    public void SettingsLeftWithGoBackAreBackAfterANewStart()
    {
        GameHost host = new GameHost();
        host.Run("frames 30", "click 0.5 0.5", "frames 90");
        ClickAll(host, "Options", "Graphics", "1280x800", "Far", "Fog On", "Bloom Hi", "Go Back");
        ClickAll(host, "Sound", "Loud", "Go Back");
        // The two closing Go Back clicks leave Controls and then Options.
        ClickAll(host, "Controls", "Left Hand", "Pad Control", "Y Inverted", "High Sens", "Go Back", "Go Back");

        // The second host reads the settings the first one saved under the shared data path, and
        // Game1.Instance now refers to the new game.
        GameHost again = new GameHost(dataPath: host.DataPath);
        Game1 game = Game1.Instance;
        Assert.Equal(2, game.options.ResolutionMode);
        Assert.Equal(1280, Screen.width);
        Assert.Equal(6, game.DrawRange);
        Assert.True(game.SkyEnabled && RenderSettings.fog);
        // 96 is the far draw range of 6 chunks times 16 cells.
        Assert.Equal(96, RenderSettings.fogEndDistance);
        BloomComponent bloom = Object.FindObjectOfType<BloomComponent>();
        Assert.True(bloom.enabled);
        Assert.Equal(2, bloom.BlurPasses);
        Assert.Equal(1.0f, AudioController.GetCategoryVolume("Music"));
        Assert.False(game.MainHUD.LookArea.Enabled);
        // Left Hand puts the move area to the right of the look area.
        Assert.True(game.MainHUD.MoveArea.Position.x > game.MainHUD.LookArea.Position.x);
        again.EnterNewWorld();
        Assert.True(game.Player.mInvertedY);
        Assert.Equal(1.5f, game.Player.mSensitivity);
    }

    [Fact]
    public void AShorterViewDistanceKeepsTheEditsOfChunksLeftOutOfRange()
    {
        GameHost host = new GameHost();
        host.EnterNewWorld();
        host.Run("key Escape", "frames 15");
        ClickAll(host, "Options", "Graphics", "Med");
        host.Run("frames 150");

        // Three chunks east of the player's: inside the medium range, outside the near one.
        Vector3 block = new Vector3(3 * 16 + 5, 60, 5);
        // x 53 lies in chunk 3, because 3 * 16 <= 53 < 4 * 16.
        Game1.Instance.Terrain.SetTerrainType(block, 4, Vector3.zero, new Ray(), true);
        ClickAll(host, "Near", "Go Back", "Go Back", "Exit To Main Menu");
        host.Run("frames 45");

        ClickAll(host, "Single Player");
        host.Run("click 0.445 0.750", "frames 15");
        ClickAll(host, "Play/Edit World", "Play World");
        host.Run("frames 90");
        // Masking with 1023 keeps the low ten bits of the cell, which are compared with the
        // material that was placed.
        Assert.Equal(4, Game1.Instance.Terrain.GetCubeAt(block) & 1023);
    }
}
