/*
 * Each test drives the game headlessly through its own GameHost: scripted frame waits, clicks at
 * screen fractions, clicks on button text, key and widget presses, and "screen" dumps whose text
 * the assertions search for screen names and quoted labels. Backups are made with a world row's
 * save icon and land as zips in the Discovery folder under host.DataPath. They are restored with
 * the load icon into that row's WorldData file. Results are checked by comparing chunk cube grids
 * or raw world-file bytes before and after. The tests also cover deleting backups, corrupt worlds
 * and converting worlds from the old compressed 1.6 format.
 */
using System;
using System.IO;
using Discovery;
using Discovery.SollaRio;
using UnityEngine;
using Xunit;
using Ray = Microsoft.Xna.Framework.Ray;

public class BackupTests
{
    /// <summary>
    /// Cube type that the tests place with SetTerrainType or write into chunk data, and then expect
    /// back from GetCubeAt.
    /// </summary>
    const int Stone = 4;

    // The world menu's slot rows, with the restore and backup icons beside them (no text to find
    // the icons by).
    static string Row(int slot) { return (0.75 - 0.1 * slot).ToString("0.00", System.Globalization.CultureInfo.InvariantCulture); }
    /// <summary>
    /// Row turns a slot into the y coordinate of its row: slot 0 gives "0.75" and slot 1 gives
    /// "0.65", so LoadIcon(1) is "click 0.855 0.65". The invariant culture keeps the decimal point
    /// whatever the machine's locale.
    /// </summary>
    static string LoadIcon(int slot) { return "click 0.855 " + Row(slot); }
    static string SaveIcon(int slot) { return "click 0.91 " + Row(slot); }

    /// <summary>
    /// Waits, clicks the middle of the screen, waits again, then picks Single Player; the other
    /// tests rely on this sequence to reach the world list.
    /// </summary>
    static void OpenWorldMenu(GameHost host)
    {
        host.Run("frames 30", "click 0.5 0.5", "frames 90");
        host.Click("Single Player");
    }

    /// <summary>
    /// Selects the slot by clicking its row at x 0.445 and then goes through the two play buttons;
    /// the final 45 frames come before any terrain is read.
    /// </summary>
    static void PlaySlot(GameHost host, int slot)
    {
        host.Run("click 0.445 " + Row(slot), "frames 15");
        host.Click("Play/Edit World");
        host.Click("Play World");
        host.Run("frames 45");
    }

    /// <summary>
    /// Reads a whole 16 x 64 x 16 chunk column at chunk x 0 and the given chunk z into a flat array
    /// indexed (x * 64 + y) * 16 + z. For example, cell 3, 40, 2 lands at 3714. This is the same
    /// order as the 1.6 chunk record built in the last test.
    /// </summary>
    static int[] Blocks(Terrain terrain, int chunkZ)
    {
        int[] blocks = new int[16 * 64 * 16];
        for (int x = 0; x < 16; x++)
            for (int y = 0; y < 64; y++)
                for (int z = 0; z < 16; z++)
                    blocks[(x * 64 + y) * 16 + z] = terrain.GetCubeAt(x, y, chunkZ * 16 + z);
        return blocks;
    }

    [Fact]
    public void WorldSavedToZipAndRestoredIntoAnotherSlotLoadsWithTheSameBlocks()
    {
        GameHost host = new GameHost();
        host.EnterNewWorld();
        Game1.Instance.Terrain.SetTerrainType(new Vector3(5, 50, 5), Stone, Vector3.zero, new Ray(), true);
        // Snapshot of chunk 0,0 taken while the world is still loaded, after the stone is placed;
        // the restored world must match it cell for cell.
        int[] before = Blocks(Game1.Instance.Terrain, 0);
        host.Run("key Escape", "frames 15");
        host.Click("Exit To Main Menu");
        host.Run("frames 30");
        host.Click("Single Player");

        Assert.Contains("\"Saved Backup\"", host.Run(SaveIcon(0), "frames 5", "screen"));
        Assert.True(File.Exists(Path.Combine(host.DataPath, "Discovery", "Unnamed.zip")));
        host.Click("OK");

        // Slot 1's load icon opens a dialog that restores into slot 1, which is why the restored
        // file is World1.dcda.
        Assert.Contains("screen NGUIScreen", host.Run(LoadIcon(1), "frames 5", "screen"));
        // Restore stays disabled until a backup entry is chosen; "press 0" then picks the first
        // listed entry.
        Assert.Contains("widget Restore is disabled", host.Run("press Restore"));
        Assert.Contains("screen WorldMenu", host.Run("press 0", "press Restore", "frames 5", "screen"));
        Assert.True(File.Exists(Path.Combine(host.DataPath, "WorldData", "World1.dcda")));

        PlaySlot(host, 1);
        // Confirms that the game plays the restored World1.dcda and not slot 0's file. The cast
        // throws if the terrain's stream is not a FileStream.
        Assert.EndsWith("World1.dcda", ((FileStream)Game1.Instance.Terrain.WorldDataFileStream).Name);
        Assert.Equal(Stone, Game1.Instance.Terrain.GetCubeAt(5, 50, 5));
        Assert.Equal(before, Blocks(Game1.Instance.Terrain, 0));
    }

    [Fact]
    public void ACancelledRestoreIsNotRunByALaterOkAndAConfirmedOneIs()
    {
        GameHost host = new GameHost();
        host.EnterNewWorld();
        host.Run("key Escape", "frames 15");
        host.Click("Exit To Main Menu");
        host.Run("frames 30");
        host.Click("Single Player");
        // backedUp holds World0's bytes at the time of the first backup. changed is read after the
        // world has been edited and exited, so the two differ.
        string world = Path.Combine(host.DataPath, "WorldData", "World0.dcda");
        byte[] backedUp = File.ReadAllBytes(world);
        host.Run(SaveIcon(0), "frames 5");
        host.Click("OK");

        // The world changes after its backup.
        PlaySlot(host, 0);
        Game1.Instance.Terrain.SetTerrainType(new Vector3(5, 50, 5), Stone, Vector3.zero, new Ray(), true);
        host.Run("key Escape", "frames 15");
        host.Click("Exit To Main Menu");
        host.Run("frames 30");
        host.Click("Single Player");
        byte[] changed = File.ReadAllBytes(world);

        // Restore the backup over it, Cancel, then OK on the next backup's message.
        Assert.Contains("\"Overwrite World Unnamed ?\"", host.Run(LoadIcon(0), "frames 5", "press 0", "press Restore", "frames 5", "screen"));
        host.Click("Cancel");
        // A second backup of the same world gets the "_1" suffix because Unnamed.zip already
        // exists.
        Assert.Contains("\"Unnamed_1.zip\"", host.Run(SaveIcon(0), "frames 5", "screen"));
        host.Click("OK");
        // The file still holds the edited bytes, so the OK on the second backup did not run the
        // cancelled restore.
        Assert.Equal(changed, File.ReadAllBytes(world));

        host.Run(LoadIcon(0), "frames 5");
        // The list order is not assumed: row 0 is chosen if its label reads Unnamed.zip, otherwise
        // row 1.
        string backup = GameObject.Find("0").transform.FindChild("Label").GetComponent<UILabel>().text == "Unnamed.zip" ? "0" : "1";
        host.Run("press " + backup, "press Restore", "frames 5");
        host.Click("OK");
        // The confirmed restore brings back the bytes taken before the edit.
        Assert.Equal(backedUp, File.ReadAllBytes(world));
    }

    [Fact]
    public void BackupDeletedInTheDialogIsGone()
    {
        GameHost host = new GameHost();
        OpenWorldMenu(host);
        string backups = Path.Combine(host.DataPath, "Discovery");
        // The zips are plain text files; they only need names for the list to show and delete.
        Directory.CreateDirectory(backups);
        File.WriteAllText(Path.Combine(backups, "Keep.zip"), "keep");
        File.WriteAllText(Path.Combine(backups, "Drop.zip"), "drop");

        host.Run(LoadIcon(0), "frames 5");
        string drop = GameObject.Find("0").transform.FindChild("Label").GetComponent<UILabel>().text == "Drop.zip" ? "0" : "1";
        // The delete question names the file that was chosen.
        Assert.Contains("\"Drop.zip ?\"", host.Run("press " + drop, "press Delete", "screen"));
        host.Click("OK");

        Assert.False(File.Exists(Path.Combine(backups, "Drop.zip")));
        Assert.True(File.Exists(Path.Combine(backups, "Keep.zip")));
        // After the delete, the list is rebuilt: Keep.zip moves up to row 0 and no row 1 remains.
        Assert.Equal("Keep.zip", GameObject.Find("0").transform.FindChild("Label").GetComponent<UILabel>().text);
        Assert.Null(GameObject.Find("1"));

        // Cancel on the next question closes only the question.
        host.Run("press 0", "press Delete");
        // The screen name can show up in the text returned by Click or by the following Run, so
        // both are searched.
        Assert.Contains("screen NGUIScreen", host.Click("Cancel") + host.Run("screen"));
        Assert.True(File.Exists(Path.Combine(backups, "Keep.zip")));

        // With the folder gone, the refreshed list is empty.
        Directory.Delete(backups, true);
        host.Run("press 0", "press Delete");
        host.Click("OK");
        Assert.Null(GameObject.Find("0"));
        Assert.Contains("screen WorldMenu", host.Run("press Cancel", "screen"));
    }

    [Fact]
    public void ACorruptWorldIsBackedUpUnderItsFileNameAndRestoringOverItAsksFirst()
    {
        GameHost host = new GameHost();
        host.Run("frames 1");
        string worlds = Path.Combine(host.DataPath, "WorldData");
        // Garbage in both world files makes slot 0 unreadable, so the backup and the overwrite
        // question have to fall back on the file name World0.
        File.WriteAllText(Path.Combine(worlds, "World0.dcdi"), "broken");
        File.WriteAllText(Path.Combine(worlds, "World0.dcda"), "broken");
        OpenWorldMenu(host);
        Assert.Contains("\"World0 is corrupt. Please delete it.\"", host.Run("screen"));

        Assert.Contains("\"World0.zip\"", host.Run(SaveIcon(0), "frames 5", "screen"));
        Assert.True(File.Exists(Path.Combine(host.DataPath, "Discovery", "World0.zip")));
        host.Click("OK");

        // Even over a corrupt slot, Restore asks before it overwrites.
        Assert.Contains("\"Overwrite World World0 ?\"", host.Run(LoadIcon(0), "frames 5", "press 0", "press Restore", "frames 5", "screen"));
    }

    [Fact]
    public void WorldInTheOldCompressedFormatIsConvertedAndPlays()
    {
        GameHost host = new GameHost();
        host.Run("frames 1");
        string worlds = Path.Combine(host.DataPath, "WorldData");

        // 1.6 dictionary: the binary settings, the screenshot at 0x20000, no portals.
        MemoryStream dic = new MemoryStream();
        // Fields written in order: a version string, a fresh GUID, two ints, the world name, the
        // player vector, a second vector, twelve stone ints, a float, -1 and the generation type.
        StreamHelpers.WriteString(dic, "1.6.0.0");
        StreamHelpers.WriteString(dic, Guid.NewGuid().ToString());
        StreamHelpers.WriteInt32(dic, 42);
        StreamHelpers.WriteInt32(dic, 256);
        StreamHelpers.WriteString(dic, "Old World");
        StreamHelpers.WriteVector(dic, new Vector3(8, 50, 5));
        StreamHelpers.WriteVector(dic, Vector3.zero);
        for (int i = 0; i < 12; i++)
            StreamHelpers.WriteInt32(dic, Stone);
        StreamHelpers.WriteFloat(dic, 0);
        StreamHelpers.WriteInt32(dic, -1);
        StreamHelpers.WriteInt32(dic, (int)Terrain.TerrainGenerationType.TG_FlatLand);
        // SetLength zero-fills the stream up to the header size plus 512 * 256 * 4 bytes. Position
        // is moved to the end so that the final 0 is appended after the padding instead of
        // overwriting it right after the fields.
        dic.SetLength(Terrain.mFileHeaderSize2 + 512 * 256 * 4);
        dic.Position = dic.Length;
        StreamHelpers.WriteInt32(dic, 0);

        // 1.6 chunk record for chunk 0,0: cubes ordered x, y, z (z innermost), one stone.
        MemoryStream data = new MemoryStream();
        // The two zeros are the chunk 0,0 named above; 16 and 64 match the 16 x 64 x 16 cube array
        // that follows.
        foreach (int header in new[] { 1234567890, 0, 0, 16, 64 })
            StreamHelpers.WriteInt32(data, header);
        int[] cubes = new int[16 * 64 * 16];
        // (3 * 64 + 40) * 16 + 2 = 3714 puts the stone at cell x 3, y 40, z 2.
        cubes[(3 * 64 + 40) * 16 + 2] = Stone;
        StreamHelpers.WriteInt32Array(data, cubes);

        // Both files are written compressed under the old .dic and .data names.
        using (Stream file = File.Create(Path.Combine(worlds, "World0.dic")))
            ApplicationStorage.CompressStream(file, dic);
        using (Stream file = File.Create(Path.Combine(worlds, "World0.data")))
            ApplicationStorage.CompressStream(file, data);

        OpenWorldMenu(host);
        // Opening the menu alone converts the world: the .dic is gone and a .dcdi exists.
        Assert.False(File.Exists(Path.Combine(worlds, "World0.dic")));
        Assert.True(File.Exists(Path.Combine(worlds, "World0.dcdi")));

        Assert.Contains("\"Old World | ", host.Run("screen"));
        PlaySlot(host, 0);
        Assert.Contains("screen HUD", host.Run("screen"));
        Terrain terrain = Game1.Instance.Terrain;
        Assert.Equal("Old World", terrain.mWorldName);
        // Mirrored in z: the cell at z 2 is now at -3, the player at z 5 now at -5.
        Assert.Equal(Stone, terrain.GetCubeAt(3, 40, -3));
        // The stone's old position is empty, so the conversion moved the cell and did not copy it.
        Assert.Equal(0, terrain.GetCubeAt(3, 40, 2));
        Assert.Equal(-5, terrain.mPlayerPos.z);
    }
}
