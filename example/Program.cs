// Does the host's part: loads the plug-in as the loader does, wakes a world and spawns a player
// as the game does, then prints the recipes in ObjectDB.
using System;
using System.Linq;
using SurtlingCoreCraft;
using UnityEngine;

// the loader: the plug-in's Awake reads BepInEx/config/bridefen.SurtlingCoreCraft.cfg
new GameObject("BepInEx").AddComponent<Plugin>();

// the game: fill ObjectDB and ZNetScene while inactive, then wake them
var world = new GameObject("World");
world.SetActive(false);
var db = world.AddComponent<ObjectDB>();
foreach (var name in new[] { "SurtlingCore", "BlackMetal", "Coal", "Resin" })
{
    var item = new GameObject(name);
    item.AddComponent<ItemDrop>();
    db.m_items.Add(item);
}
var scene = world.AddComponent<ZNetScene>();
foreach (var key in new[] { "$piece_artisanstation", "$piece_blackforge" })
{
    var station = new GameObject(key);
    station.AddComponent<CraftingStation>().m_name = key;
    scene.m_prefabs.Add(station);
}
world.SetActive(true);

new GameObject("Player").AddComponent<Player>().OnSpawned();

foreach (var r in db.m_recipes)
{
    var resources = string.Join(", ", r.m_resources.Select(q => $"{q.m_resItem.gameObject.name} {q.m_amount}"));
    Console.WriteLine($"{r.name} at {r.m_craftingStation.m_name}: {r.m_amount} {r.m_item.gameObject.name}, level {r.m_minStationLevel}, from {resources}");
}
