// Stand-in for the game's own classes (global namespace, GameNetcodeStuff) with the host's part of them:
// the vanilla boombox, the player's grab, use and pocket, the HUD, the round and the terminal. Vanilla.Build
// makes the scene that the example and the tests start from, and Vanilla.Join a second peer.
using System;
using System.Linq;
using System.Runtime.CompilerServices;
using GameNetcodeStuff;
using LethalLib.Modules;
using TMPro;
using Unity.Netcode;
using UnityEngine;

public sealed class Item : ScriptableObject
{
    public string itemName;
    public GameObject spawnPrefab;
    public int creditsWorth;
    public bool requiresBattery, syncUseFunction, automaticallySetUsingPower;
    public Vector3 positionOffset, rotationOffset, restingRotation;
    public float verticalOffset;
    public string[] toolTips;
    public Sprite itemIcon;
}

public class GrabbableObject : NetworkBehaviour
{
    public Item itemProperties;
    public MeshRenderer mainObjectRenderer;
    public Collider[] propColliders;
    public PlayerControllerB playerHeldBy;
    public Transform parentObject;
    public bool isHeld, isPocketed, isBeingUsed;

    public void EnableItemMeshes(bool enable)
    {
        foreach (var renderer in GetComponentsInChildren<MeshRenderer>(true)) renderer.enabled = enable;
    }

    public virtual void ItemActivate(bool used, bool buttonDown = true) { }

    // The host's use key on the held item.
    public void UseItemOnClient(bool buttonDown = true)
    {
        if (itemProperties.automaticallySetUsingPower) isBeingUsed = !isBeingUsed;
        ItemActivate(isBeingUsed, buttonDown);
    }

    public virtual void PocketItem() => EnableItemMeshes(false);
    public virtual void EquipItem() => EnableItemMeshes(true);

    // A held or pocketed item follows the holder's hand.
    protected virtual void LateUpdate()
    {
        if (!parentObject) return;
        transform.rotation = parentObject.rotation;
        transform.position = parentObject.position;
    }
}

public class BoomboxItem : GrabbableObject
{
    public AudioSource boomboxAudio;
    public bool isPlayingMusic;

    public override void ItemActivate(bool used, bool buttonDown = true) => StartMusic(used);

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void StartMusic(bool startMusic, bool pitchDown = false)
    {
        // Plays whatever clip the source holds and ignores pitchDown, while the game's boombox
        // picks a random track from its list before playing.
        if (startMusic) boomboxAudio.Play();
        else boomboxAudio.Stop();
        isPlayingMusic = startMusic;
    }

    public override void PocketItem()
    {
        StartMusic(false);
        base.PocketItem();
    }
}

public sealed class QuickMenuManager : MonoBehaviour
{
    public bool isMenuOpen;
}

namespace GameNetcodeStuff
{
    public sealed class PlayerControllerB : NetworkBehaviour
    {
        public bool isPlayerDead, inTerminalMenu, isTypingChat;
        public Camera gameplayCamera;
        public Transform upperSpine, localItemHolder;
        public QuickMenuManager quickMenuManager;
        public GrabbableObject currentlyHeldObjectServer;
        public float grabDistance = 3f;
        public GrabbableObject[] ItemSlots = new GrabbableObject[4];
        public int currentItemSlot;

        // The host's grab key: the item that the camera looks at goes into hand, what was there into a pocket.
        public void BeginGrabObject()
        {
            var eye = gameplayCamera.transform;
            // The grab takes effect at once on this peer, without the server call that the game
            // makes.
            if (!Physics.Raycast(eye.position, eye.forward, out var hit, grabDistance, 1 << 6)) return;
            var item = hit.collider.GetComponentInParent<GrabbableObject>();
            int slot = ItemSlots[currentItemSlot] ? Array.FindIndex(ItemSlots, s => !s) : currentItemSlot;
            if (!item || item.isHeld || slot < 0) return;
            item.playerHeldBy = this;
            item.isHeld = true;
            item.parentObject = localItemHolder;
            foreach (var collider in item.propColliders) collider.enabled = false;
            item.NetworkObject.ChangeOwnership(NetworkObject.OwnerClientId);
            ItemSlots[slot] = item;
            SwitchToItemSlot(slot);
        }

        // The host's scroll: what is in hand goes into its pocket, what is in the slot into hand.
        public void SwitchToItemSlot(int slot)
        {
            var held = currentlyHeldObjectServer;
            if (held && held != ItemSlots[slot]) { held.isPocketed = true; held.PocketItem(); }
            currentItemSlot = slot;
            currentlyHeldObjectServer = ItemSlots[slot];
            if (!currentlyHeldObjectServer) return;
            currentlyHeldObjectServer.isPocketed = false;
            currentlyHeldObjectServer.EquipItem();
        }
    }
}

public sealed class GameNetworkManager : MonoBehaviour
{
    public static GameNetworkManager Instance;
    public PlayerControllerB localPlayerController;

    void Awake() => Instance = this;

    // The host starts, with the local player as its player object.
    void Start()
    {
        var network = NetworkManager.Singleton;
        if (!network.StartHost()) return;
        localPlayerController.NetworkObject.Spawn();
        network.ConnectedClients[NetworkManager.ServerClientId].PlayerObject = localPlayerController.NetworkObject;
    }
}

public sealed class HUDManager : MonoBehaviour
{
    public static HUDManager Instance;
    public TextMeshProUGUI[] controlTipLines;
    void Awake() => Instance = this;
}

public sealed class StartOfRound : MonoBehaviour
{
    public static StartOfRound Instance;
    public int randomMapSeed = 1;
    void Awake() => Instance = this;

    // A new round, with a new map seed.
    public void StartGame() => randomMapSeed = new System.Random().Next(2, 100000000);
}

public sealed class Terminal : MonoBehaviour
{
    public Item[] buyableItemsList;

    [MethodImpl(MethodImplOptions.NoInlining)]
    private string RemovePunctuation(string s) => new string(s.Where(c => !char.IsPunctuation(c)).ToArray()).ToLower();

    // The host's part: a typed sentence that names a shop item buys it; it appears in front of the player.
    public GrabbableObject OnSubmit(string sentence)
    {
        string[] words = RemovePunctuation(sentence).Split(' ');
        // A shop item is bought as soon as its name is among the words, with no confirmation,
        // credit cost or delivery, unlike the game's terminal.
        var item = buyableItemsList.Concat(Items.shopItems.Select(s => s.item)).FirstOrDefault(i => words.Contains(i.itemName.ToLower()));
        if (!item) return null;
        var player = GameNetworkManager.Instance.localPlayerController.transform;
        var bought = Instantiate(item.spawnPrefab);
        bought.transform.position = player.position + player.forward * 1.5f + Vector3.up * item.verticalOffset;
        bought.GetComponent<NetworkObject>().Spawn();
        return bought.GetComponent<GrabbableObject>();
    }
}

// Stand-in only: builds the vanilla scene, and joins a second peer.
public static class Vanilla
{
    public static void Build()
    {
        new GameObject("NetworkManager").AddComponent<NetworkManager>();

        var item = new Item { name = "Boombox", itemName = "Boombox", creditsWorth = 60, automaticallySetUsingPower = true, toolTips = new[] { "Toggle music : [RMB]" } };
        var prefab = new GameObject("BoomboxItem") { layer = 6 };
        prefab.AddComponent<NetworkObject>();
        NetworkPrefabs.Register(prefab, "BoomboxItem");
        var box = prefab.AddComponent<BoomboxItem>();
        box.itemProperties = item;
        box.boomboxAudio = prefab.AddComponent<AudioSource>();
        box.boomboxAudio.clip = new AudioClip { name = "Boombox music", length = 30 };
        var collider = prefab.AddComponent<BoxCollider>();
        collider.center = new Vector3(0, .17f, 0);
        collider.size = new Vector3(.6f, .34f, .2f);
        box.propColliders = new Collider[] { collider };
        var body = new GameObject("BoomboxBody");
        body.transform.SetParent(prefab.transform, false);
        box.mainObjectRenderer = body.AddComponent<MeshRenderer>();
        box.mainObjectRenderer.sharedMaterial = new Material("_BaseColorMap", "_BaseColor", "_EmissiveColorMap", "_EmissiveColor") { name = "BoomboxMat" };
        item.spawnPrefab = prefab;

        new GameObject("GameNetworkManager").AddComponent<GameNetworkManager>().localPlayerController = Player("Player");

        var canvas = new GameObject("Canvas", typeof(RectTransform), typeof(Canvas));
        ((RectTransform)canvas.transform).sizeDelta = new Vector2(860, 520);
        var rows = Enumerable.Range(1, 3).Select(i =>
        {
            var row = new GameObject("ControlTip" + i, typeof(RectTransform)) { layer = 5 };
            row.transform.SetParent(canvas.transform, false);
            var text = row.AddComponent<TextMeshProUGUI>();
            text.fontSize = 16;
            return text;
        }).ToArray();
        new GameObject("HUDManager").AddComponent<HUDManager>().controlTipLines = rows;
        new GameObject("StartOfRound").AddComponent<StartOfRound>();
        new GameObject("Terminal").AddComponent<Terminal>().buyableItemsList = new[] { item };
    }

    // A player with a camera that looks at the floor in front, an upper spine and a hand.
    static PlayerControllerB Player(string name)
    {
        var body = new GameObject(name);
        body.AddComponent<NetworkObject>();
        var player = body.AddComponent<PlayerControllerB>();
        player.quickMenuManager = body.AddComponent<QuickMenuManager>();
        Transform Part(string part, Vector3 at)
        {
            var child = new GameObject(part).transform;
            child.SetParent(body.transform, false);
            child.localPosition = at;
            return child;
        }
        player.gameplayCamera = Part("Camera", new Vector3(0, 1.6f, 0)).gameObject.AddComponent<Camera>();
        player.gameplayCamera.transform.localRotation = Quaternion.LookRotation(new Vector3(0, -1.6f, 1.5f), Vector3.up);
        player.upperSpine = Part("UpperSpine", new Vector3(0, 1.35f, -.05f));
        player.localItemHolder = Part("Hand", new Vector3(.3f, 1.1f, .45f));
        return player;
    }

    // A second peer: a client NetworkManager that joins the host, and its player on the host.
    public static NetworkManager Join(out PlayerControllerB player)
    {
        var client = new GameObject("Client NetworkManager").AddComponent<NetworkManager>();
        client.StartClient();
        player = Player("Client player");
        player.NetworkObject.Spawn();
        player.NetworkObject.ChangeOwnership(client.LocalClientId);
        NetworkManager.Singleton.ConnectedClients[client.LocalClientId].PlayerObject = player.NetworkObject;
        return client;
    }
}
