/*
 * Runs the plug-in end to end on the stubs: each case writes a settings file into a fresh
 * temporary folder, adds the plug-in as the loader would, then fills and wakes ObjectDB and
 * ZNetScene as the game does. Describe flattens the resulting recipes into one string, so a whole
 * recipe set is checked with a single comparison. The cases expect recipes to be built when
 * ZNetScene wakes after ObjectDB, or when a player spawns and ObjectDB has none.
 */
using System.IO;
using System.Linq;
using BepInEx;
using SurtlingCoreCraft;
using UnityEngine;
using Xunit;

// One class: the settings and the game's instances are static.
public class PluginTests
{
    private static readonly string[] Items = { "SurtlingCore", "BlackMetal", "Coal", "Resin" };
    private static readonly string[] Stations = { "$piece_artisanstation", "$piece_blackforge" };
    /// <summary>
    /// Expected from an empty settings file: one recipe per station, each giving one item at level
    /// 1.
    /// </summary>
    private const string Defaults =
        "Artisan $piece_artisanstation 1 L1: BlackMetal 1, Coal 4, Resin 1 | " +
        "BlackForge $piece_blackforge 1 L1: BlackMetal 1, Coal 4, Resin 1";

    // the loader: a settings file, then the plug-in on a new GameObject
    private static void Load(string settings)
    {
        // A new folder per call, so each plug-in reads only the settings written on the next line.
        Paths.ConfigPath = Directory.CreateTempSubdirectory().FullName;
        File.WriteAllText(Path.Combine(Paths.ConfigPath, "bridefen.SurtlingCoreCraft.cfg"), settings);
        new GameObject("BepInEx").AddComponent<Plugin>();
    }

    // the game: components filled while inactive, then woken; one item or station may be missing
    private static ObjectDB WakeDB(string missing = "")
    {
        var go = new GameObject("ObjectDB");
        // Kept inactive while it is filled, so Awake runs at SetActive(true) with the items
        // already listed.
        go.SetActive(false);
        var db = go.AddComponent<ObjectDB>();
        foreach (var name in Items.Where(i => i != missing))
        {
            var item = new GameObject(name);
            item.AddComponent<ItemDrop>();
            db.m_items.Add(item);
        }
        go.SetActive(true);
        return db;
    }

    private static void WakeScene(string missing = "")
    {
        var go = new GameObject("ZNetScene");
        go.SetActive(false);
        var scene = go.AddComponent<ZNetScene>();
        foreach (var key in Stations.Where(s => s != missing))
        {
            var station = new GameObject(key);
            station.AddComponent<CraftingStation>().m_name = key;
            scene.m_prefabs.Add(station);
        }
        go.SetActive(true);
    }

    private static string Describe(ObjectDB db)
    {
        // For example, the BlackForge default becomes "BlackForge $piece_blackforge 1 L1:
        // BlackMetal 1, Coal 4, Resin 1".
        return string.Join(" | ", db.m_recipes.Select(r =>
            $"{r.name.Replace("Recipe_SurtlingCoreCraft_", "")} {r.m_craftingStation.m_name} {r.m_amount} L{r.m_minStationLevel}: " +
            string.Join(", ", r.m_resources.Select(q => $"{q.m_resItem.gameObject.name} {q.m_amount}"))));
    }

    private static string World(string settings, string missing = "")
    {
        Load(settings);
        var db = WakeDB(missing);
        WakeScene(missing);
        return Describe(db);
    }

    [Fact]
    public void WorldLoadBuildsDefaultRecipes()
    {
        Assert.Equal(Defaults, World(""));
    }

    [Fact]
    public void SettingsComeFromTheFile()
    {
        var settings = "[Stations]\nArtisanTable = false\nMinStationLevel = 3\n" +
            "[Recipe]\nCraftAmount = 5\nIngredient2 = \n";
        // ArtisanTable = false leaves only the forge recipe, and the empty Ingredient2 drops Coal
        // 4 from it.
        Assert.Equal("BlackForge $piece_blackforge 5 L3: BlackMetal 1, Resin 1", World(settings));
    }

    [Fact]
    public void LaterWorldLoadReplacesAndDisabledStrips()
    {
        Load("");
        var db = WakeDB();
        WakeScene();
        // A second wake still gives the two defaults, so a later world load replaces the set
        // instead of adding to it.
        WakeScene();
        Assert.Equal(Defaults, Describe(db));

        // only its own recipes are stripped
        var other = ScriptableObject.CreateInstance<Recipe>();
        other.name = "Recipe_Other";
        db.m_recipes.Add(other);
        // A new plug-in now reads Enabled = false, and the next scene wake removes both defaults.
        Load("[General]\nEnabled = false\n");
        WakeScene();
        Assert.Equal(new[] { other }, db.m_recipes);
    }

    [Fact]
    public void LateJoinBuildsRecipesWhenNoneExist()
    {
        Load("");
        // Clears the instance left by an earlier case, so the scene wakes with no ObjectDB and no
        // recipes are built.
        ObjectDB.instance = null;
        WakeScene();
        var db = WakeDB();
        Assert.Empty(db.m_recipes);

        var player = new GameObject("Player").AddComponent<Player>();
        player.OnSpawned();
        Assert.Equal(Defaults, Describe(db));

        // a partial set is left as it is
        db.m_recipes.RemoveAt(0);
        player.OnSpawned();
        Assert.Single(db.m_recipes);
    }

    /// <summary>
    /// Ingredient1 = Nothing is expected to drop BlackMetal; with all three ingredients gone, or
    /// with the result item missing, no recipe is made; a missing station drops only its own
    /// recipe.
    /// </summary>
    [Theory]
    [InlineData("[Recipe]\nIngredient1 = Nothing\n", "$piece_blackforge", "Artisan $piece_artisanstation 1 L1: Coal 4, Resin 1")]
    [InlineData("[Recipe]\nIngredient1 = Nothing\nIngredient2 = \nIngredient3 = \n", "", "")]
    [InlineData("", "SurtlingCore", "")]
    [InlineData("", "$piece_artisanstation", "BlackForge $piece_blackforge 1 L1: BlackMetal 1, Coal 4, Resin 1")]
    public void ErrorPaths(string settings, string missing, string expected)
    {
        Assert.Equal(expected, World(settings, missing));
    }
}
