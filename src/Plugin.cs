/*
 * Adds crafting recipes that produce Surtling Cores to ObjectDB, built from BepInEx config
 * entries. Awake binds the settings and applies the Harmony patches. A postfix on ZNetScene.Awake
 * then calls AddRecipes, which removes every recipe whose name starts with the mod prefix and
 * rebuilds one recipe per enabled station from up to three configured ingredients. A prefix on
 * Player.OnSpawned reruns that build only when no prefixed recipe exists. Both hooks share
 * ObjectDB's recipe list and the name prefix.
 */
using System;
using System.Collections.Generic;
using BepInEx;
using BepInEx.Configuration;
using HarmonyLib;
using UnityEngine;

namespace SurtlingCoreCraft
{
    [BepInPlugin(PluginGUID, PluginName, PluginVersion)]
    public class Plugin : BaseUnityPlugin
    {
        private const string PluginGUID = "bridefen.SurtlingCoreCraft";
        private const string PluginName = "SurtlingCoreCraft";
        private const string PluginVersion = "1.0.0";

        // ---- config
        private static ConfigEntry<bool> modEnabled;
        private static ConfigEntry<bool> atArtisanTable;
        private static ConfigEntry<bool> atBlackForge;
        private static ConfigEntry<int> minStationLevel;
        private static ConfigEntry<int> craftAmount;
        private static ConfigEntry<string> item1, item2, item3;
        private static ConfigEntry<int> amount1, amount2, amount3;

        // recipes we own, so we can rebuild them cleanly
        private const string RecipePrefix = "Recipe_SurtlingCoreCraft_";

        private void Awake()
        {
            // The config values are read each time AddRecipes runs, so edits take effect at the
            // next rebuild rather than immediately.
            modEnabled = Config.Bind("General", "Enabled", true,
                "Master switch. Takes effect on the next world load.");

            atArtisanTable = Config.Bind("Stations", "ArtisanTable", true,
                "Allow crafting at the Artisan Table.");
            atBlackForge = Config.Bind("Stations", "BlackForge", true,
                "Allow crafting at the Black Forge.");
            minStationLevel = Config.Bind("Stations", "MinStationLevel", 1,
                new ConfigDescription("Minimum station level needed (1 = any level).",
                new AcceptableValueRange<int>(1, 10)));

            craftAmount = Config.Bind("Recipe", "CraftAmount", 1,
                new ConfigDescription("How many Surtling Cores one craft gives.",
                new AcceptableValueRange<int>(1, 50)));

            item1 = Config.Bind("Recipe", "Ingredient1", "BlackMetal",
                "Prefab name of ingredient 1 (empty = unused).");
            amount1 = Config.Bind("Recipe", "Ingredient1Amount", 1,
                new ConfigDescription("Amount of ingredient 1.", new AcceptableValueRange<int>(1, 200)));
            item2 = Config.Bind("Recipe", "Ingredient2", "Coal",
                "Prefab name of ingredient 2 (empty = unused).");
            amount2 = Config.Bind("Recipe", "Ingredient2Amount", 4,
                new ConfigDescription("Amount of ingredient 2.", new AcceptableValueRange<int>(1, 200)));
            item3 = Config.Bind("Recipe", "Ingredient3", "Resin",
                "Prefab name of ingredient 3 (empty = unused).");
            amount3 = Config.Bind("Recipe", "Ingredient3Amount", 1,
                new ConfigDescription("Amount of ingredient 3.", new AcceptableValueRange<int>(1, 200)));

            var harmony = new Harmony(PluginGUID);
            harmony.PatchAll();
        }

        // ---- build the recipes into ObjectDB ----
        private static void AddRecipes()
        {
            var db = ObjectDB.instance;
            var zns = ZNetScene.instance;
            // ObjectDB supplies the item prefabs and the recipe list, and ZNetScene supplies the
            // station prefabs. If either is missing, nothing happens and the spawn hook can try
            // again later.
            if (db == null || zns == null) return;

            // wipe our own recipes, then re-add from config
            db.m_recipes.RemoveAll(r => r != null && r.name.StartsWith(RecipePrefix));

            // The removal runs before this check, so disabling the mod and reloading strips
            // recipes that were added earlier.
            if (!modEnabled.Value) return;

            ItemDrop core = db.GetItemPrefab("SurtlingCore")?.GetComponent<ItemDrop>();
            if (core == null)
            {
                Debug.LogWarning("[SurtlingCoreCraft] SurtlingCore item not found.");
                return;
            }

            // build requirement list from config
            var reqs = new List<Piece.Requirement>();
            string[] items = { item1.Value, item2.Value, item3.Value };
            int[] amts = { amount1.Value, amount2.Value, amount3.Value };
            // The name and amount arrays are paired by index. A blank slot is skipped, and a name
            // that doesn't resolve is logged and skipped, leaving the other ingredients in place.
            // For example, Ingredient2 set to "Cole" gives 1 BlackMetal plus 1 Resin.
            for (int i = 0; i < items.Length; i++)
            {
                string name = items[i];
                if (string.IsNullOrWhiteSpace(name)) continue;
                // The trimmed name is used only for the lookup, so the warning below prints the
                // name exactly as configured.
                var itemDrop = db.GetItemPrefab(name.Trim())?.GetComponent<ItemDrop>();
                if (itemDrop == null)
                {
                    Debug.LogWarning($"[SurtlingCoreCraft] Ingredient not found: {name}");
                    continue;
                }
                reqs.Add(new Piece.Requirement
                {
                    m_resItem = itemDrop,
                    m_amount = amts[i],
                    m_amountPerLevel = 0,
                    m_recover = true
                });
            }
            // When no ingredient resolves, no recipe is added, instead of a recipe that costs
            // nothing.
            if (reqs.Count == 0) return;

            // stations from config
            if (atArtisanTable.Value) Add(db, core, reqs, FindStation(zns, "$piece_artisanstation"), "Artisan");
            if (atBlackForge.Value) Add(db, core, reqs, FindStation(zns, "$piece_blackforge"), "BlackForge");
        }

        /// <summary>
        /// A null station logs the tag and skips only that station. The name becomes prefix plus
        /// tag, for example "Recipe_SurtlingCoreCraft_Artisan", which is what the removal and the
        /// spawn check match on.
        /// </summary>
        private static void Add(ObjectDB db, ItemDrop core, List<Piece.Requirement> reqs, CraftingStation station, string tag)
        {
            if (station == null)
            {
                Debug.LogWarning($"[SurtlingCoreCraft] Station not found: {tag}");
                return;
            }

            var recipe = ScriptableObject.CreateInstance<Recipe>();
            recipe.name = RecipePrefix + tag;
            recipe.m_item = core;
            recipe.m_amount = craftAmount.Value;
            recipe.m_craftingStation = station;
            recipe.m_minStationLevel = minStationLevel.Value;
            recipe.m_enabled = true;
            // ToArray gives each station's recipe its own array, even though both calls share one
            // list.
            recipe.m_resources = reqs.ToArray();

            db.m_recipes.Add(recipe);
        }

        /// <summary>
        /// Returns the first registered prefab whose CraftingStation m_name equals the key, or null
        /// when none matches.
        /// </summary>
        private static CraftingStation FindStation(ZNetScene scene, string nameKey)
        {
            foreach (var prefab in scene.m_prefabs)
            {
                var cs = prefab != null ? prefab.GetComponent<CraftingStation>() : null;
                if (cs != null && cs.m_name == nameKey) return cs;
            }
            return null;
        }

        [HarmonyPatch(typeof(ZNetScene), "Awake")]
        private static class ZNetSceneAwakePatch
        {
            private static void Postfix()
            {
                AddRecipes();
            }
        }

        // late-join fallback
        [HarmonyPatch(typeof(Player), "OnSpawned")]
        private static class PlayerSpawnedAddPatch
        {
            /// <summary>
            /// The VeryHigh priority puts this prefix ahead of lower-priority prefixes on
            /// OnSpawned.
            /// </summary>
            [HarmonyPriority(Priority.VeryHigh)]
            private static void Prefix()
            {
                var db = ObjectDB.instance;
                if (db == null) return;
                // Any single prefixed recipe counts as present, so if one station's recipe
                // survives, the other station's recipe is not re-added here.
                bool any = db.m_recipes.Exists(r => r != null && r.name.StartsWith(RecipePrefix));
                if (!any) AddRecipes();
            }
        }
    }
}
