// Stand-in for LethalLib (LethalLib.Modules): network prefab clones, kept under an inactive holder as
// prefabs are, and the shop list that the terminal buys from.
using System.Collections.Generic;
using Unity.Netcode;
using UnityEngine;

namespace LethalLib.Modules
{
    public static class NetworkPrefabs
    {
        internal static readonly Dictionary<string, GameObject> prefabs = new Dictionary<string, GameObject>();
        static GameObject holder;

        // Keeps a prefab inactive and known by its name for spawning.
        internal static void Register(GameObject prefab, string name)
        {
            if (!holder) { holder = new GameObject("Network prefabs"); holder.SetActive(false); }
            prefab.transform.SetParent(holder.transform, false);
            prefab.name = prefab.GetComponent<NetworkObject>().prefabName = name;
            prefabs[name] = prefab;
        }

        public static GameObject CloneNetworkPrefab(GameObject prefabToClone, string newName = null)
        {
            var clone = Object.Instantiate(prefabToClone, prefabToClone.transform.parent);
            Register(clone, newName ?? clone.name);
            return clone;
        }
    }

    public static class Items
    {
        public sealed class ShopItem
        {
            public Item item;
            public int price;
        }

        public static readonly List<ShopItem> shopItems = new List<ShopItem>();
        public static void RegisterShopItem(Item shopItem, int price) => shopItems.Add(new ShopItem { item = shopItem, price = price });
    }
}
