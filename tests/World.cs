/*
 * Builds the shared world once per test process and gives tests helpers to drive it. The static
 * constructor points the config at a temporary folder holding one store price. It calls
 * Vanilla.Build, adds Port, then lays out a plugin folder and repoints Port.Folder to it. The
 * instance constructor runs before each test: it destroys spawned items and resets the player's
 * slots. Run steps fixed frames, and Press, Hold and Use each advance .1 s so effects land before
 * asserts. Parallel runs are off because all tests share this state.
 */
using System;
using System.IO;
using System.Linq;
using BepInEx;
using GameNetcodeStuff;
using Unity.Netcode;
using UnityEngine;
using UnityEngine.InputSystem.Controls;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// The one world that the host loads the plugin into, once per process. Each test starts from an empty
// hand and no bought items.
public abstract class World
{
    public static readonly PlayerControllerB Player;
    public static readonly string Config;
    static NetworkManager client;
    static PlayerControllerB clientPlayer;

    static World()
    {
        string root = Directory.CreateTempSubdirectory("cassettes").FullName;
        Paths.ConfigPath = root;
        Config = Path.Combine(root, "welvoto.customizemusic.lc.cfg");
        // Only kun_music gets a price, so the other cassettes use their defaults.
        File.WriteAllText(Config, "[Store]\nkun_music = 42\n");
        Vanilla.Build();
        new GameObject("BepInEx_Manager").AddComponent<Port>();
        // The plugin's folder: its models, three songs with lyrics, a broken song and an empty library.
        string music = Path.Combine(root, "CustomBoomboxMusic");
        // Models are copied from Port.Folder before that folder is repointed at the temp root, so
        // this copy must come first.
        foreach (string file in Directory.GetFiles(Path.Combine(Port.Folder, "Models")))
            File.Copy(file, Path.Combine(Directory.CreateDirectory(Path.Combine(root, "Models")).FullName, Path.GetFileName(file)));
        foreach (string song in Directory.GetFiles(Path.Combine(AppContext.BaseDirectory, "songs")))
        {
            string copy = Path.Combine(Directory.CreateDirectory(Path.Combine(music, "困の音箱")).FullName, Path.GetFileName(song));
            File.Copy(song, copy);
            // Each song gets an .lrc lyric file beside it.
            File.WriteAllText(Path.ChangeExtension(copy, ".lrc"), "[00:00.00]sing along\n[00:00:50][00:01]second line\n");
        }
        // The file holds text instead of audio, which causes the load failure PlaybackTests
        // expects.
        File.WriteAllText(Path.Combine(Directory.CreateDirectory(Path.Combine(music, "infinity音箱")).FullName, "broken.ogg"), "not a song");
        Directory.CreateDirectory(Path.Combine(music, "基米之声"));
        Port.Folder = root;
        Player = GameNetworkManager.Instance.localPlayerController;
        Run(.1f);
    }

    protected World()
    {
        // Removes every spawned grabbable so each test starts with nothing bought.
        foreach (var item in Resources.FindObjectsOfTypeAll<GrabbableObject>().Where(i => i.IsSpawned)) UnityEngine.Object.Destroy(item.gameObject);
        Player.ItemSlots = new GrabbableObject[4];
        Player.currentlyHeldObjectServer = null;
        Player.currentItemSlot = 0;
        Player.isPlayerDead = false;
        Run(.1f);
    }

    public static void Run(float seconds)
    {
        // Frames are a fixed .02 s. The 1e-4 slack keeps float drift from adding a frame, so
        // Run(.1f) gives exactly five frames.
        for (float t = 0; t < seconds - 1e-4f; t += .02f) Engine.Frame(.02f);
    }

    public static void Press(KeyControl key)
    {
        key.Press();
        Run(.1f);
    }

    /// <summary>
    /// Submits the sentence to the first terminal found and returns the item it produces.
    /// </summary>
    public static GrabbableObject Buy(string sentence) => Resources.FindObjectsOfTypeAll<Terminal>()[0].OnSubmit(sentence);

    // Buys a cassette and takes it into hand, pocketing what was there.
    public static BoomboxItem Hold(string sentence)
    {
        var box = (BoomboxItem)Buy(sentence);
        Player.BeginGrabObject();
        Run(.1f);
        return box;
    }

    public static void Use() { Player.currentlyHeldObjectServer.UseItemOnClient(); Run(.1f); }

    public static NetworkManager Client(out PlayerControllerB player)
    {
        // The client joins lazily on first use and is reused by later tests. The Unity bool check
        // also treats a destroyed manager as missing.
        if (!client) client = Vanilla.Join(out clientPlayer);
        player = clientPlayer;
        return client;
    }
}
