/*
 * A BepInEx plugin that adds three cassette variants of the vanilla boombox as shop items, wiring
 * Harmony patches by hand in Awake. On GameNetworkManager.Start, Register clones the vanilla item,
 * and Add gives each clone a cloned network prefab, a new model, Record and CarriedVisibility
 * components, and a configurable price. Terminal input is rewritten so typed words match the item
 * names. The boombox's activate and start-music methods are turned into Record commands for boxes
 * that carry a Record.
 */
using System.Linq;
using BepInEx;
using HarmonyLib;
using LethalLib.Modules;
using UnityEngine;

[BepInPlugin("welvoto.customizemusic.lc", "CustomizeMusic LC", "1.0.8")]
[BepInDependency("evaisa.lethallib", BepInDependency.DependencyFlags.HardDependency)]
public sealed class Port : BaseUnityPlugin
{
    /// <summary>
    /// The plugin DLL's directory; Models reads its files from the Models folder beneath it.
    /// </summary>
    internal static string Folder;
    /// <summary>
    /// Register runs on every GameNetworkManager.Start; this flag makes the items register only
    /// once.
    /// </summary>
    private static bool ready;
    private static Port plugin;

    private void Awake()
    {
        plugin = this;
        Folder = System.IO.Path.GetDirectoryName(Info.Location);
        var harmony = new Harmony(Info.Metadata.GUID);
        harmony.Patch(AccessTools.Method(typeof(GameNetworkManager), "Start"), prefix: new HarmonyMethod(typeof(Port), nameof(Register)));
        harmony.Patch(AccessTools.Method(typeof(Terminal), "RemovePunctuation"), postfix: new HarmonyMethod(typeof(Port), nameof(Keywords)));
        harmony.Patch(AccessTools.Method(typeof(BoomboxItem), "ItemActivate"), prefix: new HarmonyMethod(typeof(Port), nameof(Activate)));
        harmony.Patch(AccessTools.Method(typeof(BoomboxItem), "StartMusic"), prefix: new HarmonyMethod(typeof(Port), nameof(Play)));
    }

    [HarmonyPatch(typeof(GameNetworkManager), "Start"), HarmonyPrefix]
    private static void Register()
    {
        if (ready) return;
        // The vanilla boombox item serves as the template for every cassette.
        Item vanilla = UnityEngine.Resources.FindObjectsOfTypeAll<Item>().First(
            i => i.itemName == "Boombox" && i.spawnPrefab != null && i.spawnPrefab.GetComponent<BoomboxItem>() != null);
        // First throws when no loaded Item is a boombox with a BoomboxItem prefab.
        Add(vanilla, "kun_music", "sleepy", "困の音箱");
        Add(vanilla, "Ice_music", "infinity", "infinity音箱");
        Add(vanilla, "hajimi_music", "hachimi", "基米之声");
        ready = true;
    }

    private static void Add(Item vanilla, string name, string skin, string library)
    {
        Item item = Object.Instantiate(vanilla);
        item.name = item.itemName = name;
        item.requiresBattery = false;
        item.syncUseFunction = false;
        item.automaticallySetUsingPower = true;
        item.positionOffset = Vector3.zero;
        item.rotationOffset = new Vector3(0f, 90f, 80f);
        item.toolTips = System.Array.Empty<string>();

        // Prefab names get a prefix; the hachimi skin uses "ha_music" instead of its item name.
        item.spawnPrefab = NetworkPrefabs.CloneNetworkPrefab(vanilla.spawnPrefab, "WELVOTO_" + (skin == "hachimi" ? "ha_music" : name));
        BoomboxItem box = item.spawnPrefab.GetComponent<BoomboxItem>();
        // The prefab's box is pointed at the clone, so Models.Apply edits the clone's offset and
        // icon rather than the vanilla item's.
        box.itemProperties = item;
        Models.Apply(box, skin);

        var record = item.spawnPrefab.AddComponent<Record>();
        record.library = library;
        item.spawnPrefab.AddComponent<CarriedVisibility>();

        // The price is a Store config entry keyed by item name, defaulting to the vanilla
        // boombox's credits.
        int price = plugin.Config.Bind("Store",  name, vanilla.creditsWorth, "Terminal price in credits").Value;
        Items.RegisterShopItem(item, price);
        plugin.Logger.LogInfo($"Registered {name}: {price} credits, {box.propColliders.Length} collider, {((BoxCollider)box.propColliders[0]).size}");
    }

    // Maps the typed terminal words to the cassette item names.
    [HarmonyPatch(typeof(Terminal), "RemovePunctuation"), HarmonyPostfix]
    private static void Keywords(ref string __result)
    {
        // Only whole words split on single spaces are replaced; for example, "buy kunmusic"
        // becomes "buy kun_music".
        string[] words = __result.Split(' ');
        for (int i = 0; i < words.Length; i++)
            switch (words[i])
            {
                case "kunmusic": words[i] = "kun_music"; break;
                case "icemusic": words[i] = "ice_music"; break;
                case "hajimimusic": words[i] = "hajimi_music"; break;
            }
        __result = string.Join(" ", words);
    }

    // Use key: the owner sends a play or pause command to the cassette instead of vanilla's behaviour.
    private static bool Activate(BoomboxItem __instance, bool used)
    {
        var record = __instance.GetComponent<Record>();
        // Returning true lets vanilla run for ordinary boomboxes; false skips it for cassettes.
        if (record == null) return true;
        // Only the owner issues a command; for everyone else the use does nothing.
        if (__instance.IsOwner) record.Command(used ? Cmd.Play : Cmd.Pause);
        return false;
    }

    // Vanilla music start/stop becomes a cassette command while the box is not pocketed.
    [HarmonyPatch(typeof(BoomboxItem), "StartMusic"), HarmonyPrefix]
    private static bool Play(BoomboxItem __instance, bool startMusic)
    {
        var record = __instance.GetComponent<Record>();
        if (record == null) return true;
        // For pocketed boxes or non-owners nothing is sent, but vanilla is still skipped.
        if (!__instance.isPocketed && __instance.IsOwner)
            record.Command(startMusic ? Cmd.Play : Cmd.Pause);
        return false;
    }
}
