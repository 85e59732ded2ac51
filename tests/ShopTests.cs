/*
 * Tests that the plugin's Harmony patches are in place and that the network manager's Start
 * registers exactly three cassettes in the shop. Each cassette gets a prefab with four meshes and
 * its own materials, one box collider, an icon, and a price taken from the config file or a
 * default. The plain boombox is left untouched. Terminal sentences buy the cassettes regardless of
 * case or punctuation.
 */
using System.IO;
using System.Linq;
using HarmonyLib;
using LethalLib.Modules;
using UnityEngine;
using Xunit;

public class ShopTests : World
{
    [Fact]
    public void PluginStartPatchesTheGameThroughHarmony()
    {
        // Each of the four patched methods must list the plugin's Harmony id among its owners.
        foreach (var (type, method) in new[] { (typeof(GameNetworkManager), "Start"), (typeof(Terminal), "RemovePunctuation"), (typeof(BoomboxItem), "ItemActivate"), (typeof(BoomboxItem), "StartMusic") })
            Assert.Contains("welvoto.customizemusic.lc", Harmony.GetPatchInfo(AccessTools.Method(type, method)).Owners);
    }

    [Fact]
    public void CassettesReachTheShopOnceWithTheConfiguredPrice()
    {
        var vanilla = Resources.FindObjectsOfTypeAll<Item>().Single(i => i.itemName == "Boombox");
        AccessTools.Method(typeof(GameNetworkManager), "Start").Invoke(GameNetworkManager.Instance, null);
        // kun_music costs 42 because World writes that price to the config. The other two fall
        // back to 60.
        Assert.Equal(new[] { ("kun_music", "WELVOTO_kun_music", 42, "困の音箱"), ("Ice_music", "WELVOTO_Ice_music", 60, "infinity音箱"), ("hajimi_music", "WELVOTO_ha_music", 60, "基米之声") },
            Items.shopItems.Select(s => (s.item.itemName, s.item.spawnPrefab.name, s.price, s.item.spawnPrefab.GetComponent<Record>().library)));
        // The default price for a cassette missing from the config is written back to the file.
        Assert.Contains("Ice_music = 60", File.ReadAllLines(Config));
        foreach (var item in Items.shopItems.Select(s => s.item))
        {
            var box = item.spawnPrefab.GetComponent<BoomboxItem>();
            Assert.Same(item, box.itemProperties);
            Assert.NotNull(item.spawnPrefab.GetComponent<CarriedVisibility>());
            var renderers = item.spawnPrefab.GetComponentsInChildren<MeshRenderer>(true);
            Assert.Equal(new[] { "cube", "plane", "cylinder", "cylinder_1" }, renderers.Select(r => r.gameObject.name));
            // Every mesh uses a base color texture 4 pixels wide.
            Assert.All(renderers, r => Assert.Equal(4, r.sharedMaterial.GetTexture("_BaseColorMap").width));
            // The four renderers use four distinct materials, none shared.
            Assert.Equal(4, renderers.Select(r => r.sharedMaterial).Distinct().Count());
            Assert.Same(renderers[0], box.mainObjectRenderer);
            var collider = Assert.IsType<BoxCollider>(Assert.Single(box.propColliders));
            // The offset lifts the bottom of the collider to the ground: a height of 1 with center
            // .1 gives .5 − .1 = .4.
            Assert.Equal(collider.size.y / 2 - collider.center.y, item.verticalOffset, 4);
            Assert.NotNull(item.itemIcon.texture);
        }
        // The plain boombox prefab keeps its own item, a single mesh and its original settings.
        var original = vanilla.spawnPrefab.GetComponent<BoomboxItem>();
        Assert.Same(vanilla, original.itemProperties);
        Assert.Equal("BoomboxBody", Assert.Single(vanilla.spawnPrefab.GetComponentsInChildren<MeshRenderer>(true)).gameObject.name);
        Assert.True(vanilla.automaticallySetUsingPower && vanilla.toolTips.Length == 1 && vanilla.creditsWorth == 60);
    }

    [Fact]
    public void TerminalWordsBuyTheCassettes()
    {
        Assert.Equal("kun_music", Buy("buy kun_music").itemProperties.itemName);
        // "icemusic" matches Ice_music, so the underscore need not be typed.
        Assert.Equal("Ice_music", Buy("buy icemusic").itemProperties.itemName);
        // A capitalized word and a trailing "!" still buy the item.
        var bought = Buy("Buy hajimi_music!");
        Assert.Equal("hajimi_music", bought.itemProperties.itemName);
        // The bought item appears 1.5 units in front of the player, within .1.
        Assert.InRange(Vector3.Distance(bought.transform.position, Player.transform.position + Player.transform.forward * 1.5f), 0, .1f);
        // RemovePunctuation lowercases the text and strips its punctuation.
        Assert.Equal("hello world", AccessTools.Method(typeof(Terminal), "RemovePunctuation").Invoke(Resources.FindObjectsOfTypeAll<Terminal>()[0], new object[] { "Hello, World!" }));
    }
}
