/*
 * Drives the single-player world list through the host: creating a world with a name and seed,
 * reloading and renaming it, keeping a block edit across a refused save, refusing creation in a
 * trial, and deleting a world. Helpers turn screen text into clicks: Type edits a field with
 * on-screen keys, and ClickSlot finds a slot's line in the screen dump and clicks the position
 * printed at its end. World files are kept in WorldData under the host's DataPath.
 */
using System.IO;
using Discovery;
using UnityEngine;
using UnityEngine.Hosting;
using Xunit;

public class WorldSlotTests
{
    static void OpenWorldMenu(GameHost host)
    {
        host.Run("frames 30", "click 0.5 0.5", "frames 90");
        host.Click("Single Player");
    }

    /// <summary>
    /// Clicks DEL once for each character of the field's current text, which is passed as field, so
    /// "Unnamed" takes seven deletes before the new text. Each key press gets two frames.
    /// </summary>
    static void Type(GameHost host, string field, string text)
    {
        host.Click(field);
        for (int i = 0; i < field.Length; i++)
            host.Run("click " + host.Find("DEL"), "frames 2");
        foreach (char c in text)
            host.Run("click " + host.Find(c == ' ' ? "SPACE" : c.ToString()), "frames 2");
        host.Click("ENTER");
    }

    /// <summary>
    /// A slot line starts with two spaces, a quote, the name and " | ". The text after that line's
    /// last quote is used as the click position, and fifteen frames follow.
    /// </summary>
    static void ClickSlot(GameHost host, string name)
    {
        foreach (string line in host.Run("screen").Split('\n'))
            if (line.StartsWith("  \"" + name + " | "))
                host.Run("click " + line.Substring(line.LastIndexOf('"') + 1).Trim(), "frames 15");
    }

    static void ExitToMainMenu(GameHost host)
    {
        // Escape brings up the menu that holds Exit To Main Menu.
        host.Run("key Escape", "frames 10");
        host.Click("Exit To Main Menu");
        host.Run("frames 45");
    }

    [Fact]
    public void ACreatedWorldIsListedWithItsNameReloadsWithItsSeedAndGeneratorAndIsRenamed()
    {
        GameHost host = new GameHost();
        OpenWorldMenu(host);
        host.Click("New World");
        Type(host, "Unnamed", "HILL");
        // The seed field shows "0", so one delete clears it before 42 is typed.
        Type(host, "0", "42");
        host.Click("TG_Extended");
        host.Click("Create World");
        host.Run("frames 45", "click 0.5 0.5", "frames 5");
        Assert.Contains("screen HUD", host.Run("screen"));
        // The first world created is stored as World0.dcda.
        Assert.True(File.Exists(Path.Combine(host.DataPath, "WorldData", "World0.dcda")));
        ExitToMainMenu(host);

        host.Click("Single Player");
        // In the screen dump the first slot is at line index 2.
        string slot = host.Run("screen").Split('\n')[2].Trim();
        Assert.StartsWith("\"HILL | ", slot);

        // Selecting the slot shows the world's thumbnail.
        ClickSlot(host, "HILL");
        Assert.Contains(GUIRecorder.Textures, t => t.Texture == Game1.Instance.SaveTarget);

        host.Click("Play/Edit World");
        string details = host.Run("screen");
        Assert.Contains("\"42\"", details);
        // Clicking TG_Extended at creation changed the generator, so the details show TG_FlatLand.
        Assert.Contains("\"TG_FlatLand\"", details);

        // Apply renames it; the space bar types a space.
        Type(host, "HILL", "MY MOUNT");
        host.Click("Apply");
        Assert.Contains("\"MY MOUNT | ", host.Run("screen"));
        ClickSlot(host, "MY MOUNT");
        host.Click("Play/Edit World");
        host.Click("Play World");
        host.Run("frames 45");
        // The seed and generator both survive the rename and reload.
        Assert.Equal(42, Game1.Instance.Terrain.PerlinSeed);
        Assert.Equal(Terrain.TerrainGenerationType.TG_FlatLand, Game1.Instance.Terrain.ChunkGenerationType);
    }

    [Fact]
    public void ABlockChangedSavedAndReloadedIsStillChanged()
    {
        GameHost host = new GameHost();
        host.EnterNewWorld();
        // A step off the start, where the grid lines meet, then look down and remove what is
        // under the feet, as the HUD does.
        host.Run("key W 0.2", "key D 0.2", "frames 10");
        Vector3 feet = Game1.Instance.Player.mPosition;
        int[] before = Column(feet);
        // A pitch of -π/2 looks straight down, so the centre click hits the cell under the feet.
        Game1.Instance.Player.mRotation = new Vector3(0, -Mathf.PI * 0.5f, 0);
        host.Run("frames 2");
        // The HUD's click handler is called directly at the centre of the screen.
        Game1.Instance.MainHUD.mMouseClickedDelegate(new Vector3(0.5f, 0.5f, 0), true);
        int[] changed = Column(feet);
        Assert.NotEqual(before, changed);

        // The world's data file refuses the write of the first save, as a full disk would.
        Terrain terrain = Game1.Instance.Terrain;
        Stream data = terrain.WorldDataFileStream;
        MemoryStream copy = new MemoryStream();
        // The stream is rewound so that CopyTo copies all of it.
        data.Position = 0;
        data.CopyTo(copy);
        // A MemoryStream made with writable false throws NotSupportedException on a write, so the
        // snapshot's write fails; the real stream is restored afterwards so the save on exit can
        // write.
        terrain.WorldDataFileStream = new MemoryStream(copy.ToArray(), false);
        terrain.SaveSnapShot();
        terrain.WorldDataFileStream = data;

        ExitToMainMenu(host);
        host.Click("Single Player");
        ClickSlot(host, "Unnamed");
        host.Click("Play/Edit World");
        host.Click("Play World");
        host.Run("frames 45");
        // Even after the refused snapshot, the reloaded column matches the edited one.
        Assert.Equal(changed, Column(feet));
    }

    /// <summary>
    /// Reads the cells from y 0 to 39 at the floored x and z of a position, so a column can be
    /// compared before and after an edit and across a reload.
    /// </summary>
    static int[] Column(Vector3 at)
    {
        int[] cubes = new int[40];
        for (int y = 0; y < cubes.Length; y++)
            cubes[y] = Game1.Instance.Terrain.GetCubeAt(Mathf.FloorToInt(at.x), y, Mathf.FloorToInt(at.z));
        return cubes;
    }

    [Fact]
    public void ATrialEditionIsRefusedAnimals()
    {
        GameHost host = new GameHost();
        OpenWorldMenu(host);
        // The trial flag is set after the world list is open and before New World is clicked.
        AppSettings.Instance.IsTrial = true;
        host.Click("New World");
        host.Click("Create World");
        Assert.Contains("Not Available", host.Run("screen"));
        // Passes when the WorldData folder is missing or empty.
        Assert.False(Directory.Exists(Path.Combine(host.DataPath, "WorldData"))
            && Directory.GetFiles(Path.Combine(host.DataPath, "WorldData")).Length > 0);
    }

    [Fact]
    public void ADeletedWorldsFilesAreGone()
    {
        GameHost host = new GameHost();
        host.EnterNewWorld();
        ExitToMainMenu(host);
        host.Click("Single Player");
        ClickSlot(host, "Unnamed");
        host.Click("Delete World");
        // Delete World only asks for confirmation; the Delete that follows removes the files.
        Assert.Contains("Really Delete", host.Run("screen"));
        host.Click("Delete");
        Assert.Empty(Directory.GetFiles(Path.Combine(host.DataPath, "WorldData")));
        Assert.DoesNotContain("Unnamed |", host.Run("screen"));
    }
}
