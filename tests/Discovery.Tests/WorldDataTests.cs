/*
 * Builds a nested ValuesDictionary holding an int, a Vector3, an enum, a byte array and a decimal.
 * It saves the dictionary to XML under a comma-decimal culture, parses the text back, loads it,
 * and checks that each value comes back equal. The culture is switched only for the save, so the
 * load runs under the original culture.
 */
using System.Globalization;
using System.Xml.Linq;
using Discovery;
using TemplatesDatabase;
using TypeUtilities;
using UnityEngine;
using Xunit;

public class WorldDataTests
{
    [Fact]
    public void WorldStyleValuesDictionaryRoundTripsThroughXml()
    {
        // The assemblies defining int, Vector3 and Terrain are registered before any save or load,
        // and between them they cover every stored type.
        TypeCache.AddAssembly(typeof(int).Assembly);
        TypeCache.AddAssembly(typeof(Vector3).Assembly);
        TypeCache.AddAssembly(typeof(Terrain).Assembly);

        ValuesDictionary settings = new ValuesDictionary();
        settings.SetValue("PerlinSeed", 4711);
        settings.SetValue("PlayerPos", new Vector3(1.5f, -2.25f, 300.125f));
        settings.SetValue("ChunkGenerationType", Terrain.TerrainGenerationType.TG_FlatLand);
        ValuesDictionary root = new ValuesDictionary();
        // A dictionary stored as a value is saved and loaded as a nested dictionary.
        root.SetValue("GameSettings", settings);
        root.SetValue("MainScreen", new byte[] { 0, 1, 254, 255 });
        root.SetValue("Price", 1234.5m);

        // Saved where the decimal separator is a comma; loading leaves the read XML as it was.
        CultureInfo culture = CultureInfo.CurrentCulture;
        CultureInfo.CurrentCulture = new CultureInfo("de-DE");
        XElement saved = new XElement("Root");
        root.Save(saved);
        // The culture goes back right after the save so the load and later code run under the
        // original.
        CultureInfo.CurrentCulture = culture;
        // Parsing the saved text checks that the written XML itself carries the values, not just
        // the in-memory element.
        XElement read = XElement.Parse(saved.ToString());
        ValuesDictionary loaded = new ValuesDictionary();
        loaded.Load(read);
        Assert.Equal(saved.ToString(), read.ToString());

        ValuesDictionary loadedSettings = loaded.GetValue<ValuesDictionary>("GameSettings");
        Assert.Equal(4711, loadedSettings.GetValue<int>("PerlinSeed"));
        Assert.Equal(new Vector3(1.5f, -2.25f, 300.125f), loadedSettings.GetValue<Vector3>("PlayerPos"));
        Assert.Equal(Terrain.TerrainGenerationType.TG_FlatLand, loadedSettings.GetValue<Terrain.TerrainGenerationType>("ChunkGenerationType"));
        Assert.Equal(new byte[] { 0, 1, 254, 255 }, loaded.GetValue<byte[]>("MainScreen"));
        // The .5 is where the save culture would have written a comma.
        Assert.Equal(1234.5m, loaded.GetValue<decimal>("Price"));
    }
}
