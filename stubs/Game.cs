// Stand-in for the game's own types: plain components with the fields the plug-in uses.
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;

public class ObjectDB : MonoBehaviour
{
    public static ObjectDB instance;
    public List<GameObject> m_items = new List<GameObject>();
    public List<Recipe> m_recipes = new List<Recipe>();

    private void Awake()
    {
        instance = this;
    }

    public GameObject GetItemPrefab(string name)
    {
        return m_items.Find(item => item.name == name);
    }
}

public class ZNetScene : MonoBehaviour
{
    public static ZNetScene instance;
    public List<GameObject> m_prefabs = new List<GameObject>();

    private void Awake()
    {
        instance = this;
    }
}

public class ItemDrop : MonoBehaviour
{
}

public class CraftingStation : MonoBehaviour
{
    public string m_name;
}

public class Piece : MonoBehaviour
{
    public class Requirement
    {
        public ItemDrop m_resItem;
        public int m_amount;
        public int m_amountPerLevel;
        public bool m_recover;
    }
}

public class Recipe : ScriptableObject
{
    public ItemDrop m_item;
    public int m_amount;
    public CraftingStation m_craftingStation;
    public int m_minStationLevel;
    public bool m_enabled;
    public Piece.Requirement[] m_resources;
}

/// <summary>
/// OnSpawned has an empty body in this stub, unlike the game's, so only a patch on it does anything
/// here.
/// </summary>
public class Player : MonoBehaviour
{
    // not inlined, so that a caller always reaches the patched method
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void OnSpawned()
    {
    }
}
