/*
 * Each boombox gets a music player that picks songs from a per-library folder of .ogg files. The
 * server owns the play state: song index, volume, playing flag, position and start stamp. Clients
 * send commands and receive snapshots of that state over a per-object named message channel.
 * Record binds the channel once networking is up, runs keyboard commands, keeps clip playback in
 * step with server time, and places and labels the item in LateUpdate. Track loads one song by a
 * streaming web request and its .lrc lyrics on a background task; Update polls both each frame.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using GameNetcodeStuff;
using Unity.Collections;
using UnityEngine.InputSystem;
using Unity.Netcode;
using UnityEngine;
using UnityEngine.Networking;
using Object = UnityEngine.Object;

/// <summary>
/// Snapshot must stay first and Play through Louder must stay contiguous, because Receive treats
/// Snapshot as a state request and range-checks every other value between Play and Louder.
/// </summary>
enum Cmd { Snapshot, Play, Pause, Previous, Next, Random, Quieter, Louder }

/// <summary>
/// A higher order value runs after components with lower ones, so the transform set in LateUpdate
/// is applied after theirs.
/// </summary>
[DefaultExecutionOrder(250)]
public sealed class Record : MonoBehaviour {
    internal static readonly Color SongColor = new Color(1f, 0.92f, 0.45f);
    /// <summary>
    /// Libraries without their own case fall back to orange, and Highlight then falls back to
    /// Accent.
    /// </summary>
    internal Color Accent => library switch { "困の音箱" => new Color(1f, 0.47f, 0.66f), "infinity音箱" => new Color(0.12f, 0.94f, 0.76f), _ => new Color(1f, 0.62f, 0.26f) };
    internal Color Highlight => library switch { "困の音箱" => new Color(0.82f, 0.68f, 1f), "infinity音箱" => new Color(1f / 3f, 1f, 1f), _ => Accent };
    /// <summary>
    /// Shared by all instances and keyed by library, so each folder is scanned once per process and
    /// later file changes are not seen.
    /// </summary>
    static readonly Dictionary<string, string[]> catalogs = new Dictionary<string, string[]>();
    public string library;
    string[] files;
    int[] order;
    /// <summary>
    /// Volume is a step from 0 to 10, mapped to the AudioSource as volume * 0.1, so 7 gives 0.7.
    /// </summary>
    int cursor, index, volume = 7, roundSeed;
    /// <summary>
    /// position is the song offset in seconds at stamp, which is the server time when playback last
    /// started; retry is the next time a snapshot may be requested.
    /// </summary>
    double position, stamp, retry;
    double Now => network.ServerTime.Time;
    bool playing, known, bound, pocketVisible;
    string channel;
    NetworkManager network;
    BoomboxItem box;
    Track current, upcoming;
    System.Random random;
    Vector3 handContact;
    bool startedClip;
    AudioSource Source => box.boomboxAudio;
    /// <summary>
    /// With position 30, stamp 100 and Now 112.5 this gives 42.5 while playing and 30 while paused;
    /// Max keeps a clock behind stamp from subtracting.
    /// </summary>
    double TimeInSong => position + (playing ? Math.Max(0, Now - stamp) : 0);

    void Start() {
        box = GetComponent<BoomboxItem>();
        BoxCollider body = GetComponent<BoxCollider>();
        // A local point near one lower corner of the collider; LateUpdate places the item so this
        // point sits on the hand parent. A unit box centred at zero gives (-0.45, -0.52, -0.35).
        handContact = body.center + Vector3.Scale(body.size, new Vector3(-.45f, -.52f, -.35f));
        if (!catalogs.TryGetValue(library, out files)) {
            // Ordinal sorting gives every peer the same index-to-file array, and the server sends
            // only an index. This matches only if the folders hold the same files.
            files = Directory.GetFiles(Path.Combine(Port.Folder, "CustomBoomboxMusic", library), "*.ogg").OrderBy(x => x, StringComparer.Ordinal).ToArray();
            catalogs[library] = files;
        }
    }
    void Bind() {
        network = NetworkManager.Singleton;
        // Bind is retried from every Update until these hold, so an empty library never binds and
        // the component stays idle.
        if (!network || !network.IsListening || !box.IsSpawned || files.Length == 0) return;
        channel = "welvoto.cassette.4." + box.NetworkObjectId;
        network.CustomMessagingManager.RegisterNamedMessageHandler(channel, Receive);
        bound = true;
        // The server loads the first shuffled song but leaves playing false until a command starts
        // it.
        if (network.IsServer) { Shuffle(); index = order[0]; known = true; Apply(); }
    }
    void Shuffle() {
        roundSeed = StartOfRound.Instance.randomMapSeed;
        // The Guid hash makes the order differ between runs even on the same map; the int
        // arithmetic wraps on overflow.
        random = new System.Random(roundSeed + (int)box.NetworkObjectId * 7919 + Guid.NewGuid().GetHashCode());
        order = Enumerable.Range(0, files.Length).ToArray();
        // Fisher–Yates shuffle over the file indices.
        for (int i = order.Length - 1; i > 0; i--) { int j = random.Next(i + 1), t = order[i]; order[i] = order[j]; order[j] = t; }
        cursor = 0;
    }
    void OnDestroy() {
        if (bound && network && network.CustomMessagingManager != null) network.CustomMessagingManager.UnregisterNamedMessageHandler(channel);
        current?.Dispose(); upcoming?.Dispose();
    }
    internal void Command(Cmd cmd) {
        if (!bound) return;
        // The server already holds the state, so it ignores Snapshot; a client forwards the
        // command as one int.
        if (network.IsServer) { if (cmd != Cmd.Snapshot) Execute(cmd); return; }
        using var writer = new FastBufferWriter(8, Allocator.Temp);
        writer.WriteValueSafe((int)cmd); network.CustomMessagingManager.SendNamedMessage(channel, NetworkManager.ServerClientId, writer);
    }

    void Receive(ulong sender, FastBufferReader reader) {
        if (network.IsServer) {
            // Only payloads of exactly four bytes are read.
            if (reader.Length - reader.Position != sizeof(int)) return;
            reader.ReadValueSafe(out int value);
            if (value == (int)Cmd.Snapshot) { SendState(sender); return; }
            // Snapshot is answered for any sender; other commands need a valid value and a
            // connected client with a player object.
            if (value < (int)Cmd.Play || value > (int)Cmd.Louder || !network.ConnectedClients.TryGetValue(sender, out var client) || !client.PlayerObject) return;
            var player = client.PlayerObject.GetComponent<PlayerControllerB>();
            // && binds tighter than ||, so a command passes if the sender holds the box, or if the
            // box is not held and the sender is within 5 units.
            if (!player || box.playerHeldBy != player && (box.isHeld || Vector3.Distance(player.transform.position, transform.position) > 5)) return;
            Execute((Cmd)value);
        } else if (sender == NetworkManager.ServerClientId) {
            // The minimum size matches what SendState writes: int, int, bool, double, double.
            if (reader.Length - reader.Position < 2 * sizeof(int) + sizeof(bool) + 2 * sizeof(double)) return;
            reader.ReadValueSafe(out int i); reader.ReadValueSafe(out int v);
            reader.ReadValueSafe(out bool p); reader.ReadValueSafe(out double pos); reader.ReadValueSafe(out double at);
            if (i < 0 || i >= files.Length) return;
            // Any change except volume restarts the song through Apply; a volume-only change just
            // sets the source volume.
            bool newSong = !known || index != i || playing != p || stamp != at || position != pos;
            index = i; volume = v; playing = p; position = pos; stamp = at; known = true;
            if (newSong) Apply(); else Source.volume = volume * .1f;
        }
    }
    void SendState(ulong client) {
        using var writer = new FastBufferWriter(4 * sizeof(int) + sizeof(bool) + 2 * sizeof(double), Allocator.Temp);
        writer.WriteValueSafe(index); writer.WriteValueSafe(volume); writer.WriteValueSafe(playing); writer.WriteValueSafe(position); writer.WriteValueSafe(stamp);
        network.CustomMessagingManager.SendNamedMessage(channel, client, writer);
    }
    /// <summary>
    /// Play while playing and Pause while paused return early and broadcast nothing; every other
    /// command ends by sending state to each non-server client.
    /// </summary>
    void Execute(Cmd cmd) {
        if (cmd == Cmd.Quieter || cmd == Cmd.Louder) { volume = Mathf.Clamp(volume + (cmd == Cmd.Louder ? 1 : -1), 0, 10); Source.volume = volume * .1f; }
        else if ((cmd == Cmd.Play && playing) || (cmd == Cmd.Pause && !playing)) return;
        else {
            if (cmd == Cmd.Pause) { position = TimeInSong; playing = false; }
            else {
                // Random steps 1 to Length-1, so with 5 files it never lands on the same song;
                // with one file it acts as Next. Previous from cursor 0 with 5 files gives (0 - 1
                // + 5) % 5 = 4.
                int step = cmd == Cmd.Previous ? -1 : cmd == Cmd.Random && order.Length > 1 ? random.Next(1, order.Length) : 1;
                // Play resumes at the stored position; the other commands move the cursor and
                // start from 0.
                if (cmd != Cmd.Play) { cursor = (cursor + step + order.Length) % order.Length; index = order[cursor]; position = 0; }
                stamp = Now; playing = true;
            }
            Apply();
        }
        foreach (ulong target in network.ConnectedClientsIds) if (target != NetworkManager.ServerClientId) SendState(target);
    }
    void Apply() {
        Source.Stop();
        // The clip is cleared before Dispose destroys it, and a preloaded upcoming track for the
        // same path is reused.
        if (current?.Path != files[index]) {
            Source.clip = null;
            current?.Dispose();
            if (upcoming?.Path == files[index]) { current = upcoming; upcoming = null; }
            else current = new Track(files[index]);
        }
        Source.loop = false; Source.pitch = 1; Source.volume = volume * .1f;
        box.isBeingUsed = box.isPlayingMusic = playing;
        // Update starts the clip at TimeInSong once it has loaded.
        startedClip = false;
    }
    void Update() {
        if (!bound) { Bind(); if (!bound) return; }
        // Until the first snapshot arrives, a client asks at most once per second of server time.
        if (!known) { if (Now >= retry) { Command(Cmd.Snapshot); retry = Now + 1; } return; }
        // A new map seed reshuffles; IndexOf always finds index, since order is a permutation, so
        // the cursor stays on the current song.
        if (network.IsServer && roundSeed != StartOfRound.Instance.randomMapSeed) { Shuffle(); cursor = Array.IndexOf(order, index); }
        current.Poll(); upcoming?.Poll();
        if (playing && current.Clip) {
            // Only the server advances at the song's end; clients wait for its broadcast.
            if (TimeInSong >= current.Clip.length) { if (network.IsServer) Execute(Cmd.Next); }
            else if (!startedClip) { Source.clip = current.Clip; Source.time = (float)TimeInSong; Source.Play(); startedClip = true; }
        }
        if (playing && current.Failed && network.IsServer) Execute(Cmd.Pause);
        // The server preloads only the next song in order, after the current clip has started, so
        // Random and Previous still load fresh.
        if (network.IsServer && playing && startedClip && order.Length > 1) {
            string nextPath = files[order[(cursor + 1) % order.Length]];
            if (upcoming?.Path != nextPath) { upcoming?.Dispose(); upcoming = new Track(nextPath); }
        }
        HandleKeys();
    }
    void HandleKeys() {
        var keyboard = Keyboard.current;
        if (keyboard == null) return;
        Cmd cmd;
        if (keyboard.rKey.wasPressedThisFrame) cmd = Cmd.Random;
        else if (keyboard.pageUpKey.wasPressedThisFrame) cmd = Cmd.Previous;
        else if (keyboard.pageDownKey.wasPressedThisFrame) cmd = Cmd.Next;
        else if (keyboard.equalsKey.wasPressedThisFrame || keyboard.numpadPlusKey.wasPressedThisFrame) cmd = Cmd.Louder;
        else if (keyboard.minusKey.wasPressedThisFrame || keyboard.numpadMinusKey.wasPressedThisFrame) cmd = Cmd.Quieter;
        else return;
        var player = GameNetworkManager.Instance.localPlayerController;
        if (!player || player.isPlayerDead || player.inTerminalMenu || player.isTypingChat || player.quickMenuManager.isMenuOpen) return;
        // The target is the held boombox with a Record, else one hit by the ray within grab
        // distance, else the first such one in the inventory. Every Record runs this, and only the
        // matching one sends.
        var held = player.currentlyHeldObjectServer as BoomboxItem;
        if (!held || !held.GetComponent<Record>()) {
            held = null;
            var camera = player.gameplayCamera.transform;
            if (Physics.Raycast(camera.position, camera.forward, out var hit, player.grabDistance, 1 << 6 | 1 << 8 | 1 << 9 | 1 << 30))
                held = hit.collider.GetComponentInParent<BoomboxItem>();
            if (!held || !held.GetComponent<Record>()) held = player.ItemSlots.OfType<BoomboxItem>().FirstOrDefault(b => b && b.GetComponent<Record>());
        }
        if (held == box) Command(cmd);
    }
    void LateUpdate() {
        if (!box) return;
        var holder = box.playerHeldBy;
        // Pocketed counts only for a living holder.
        bool pocketed = box.isPocketed && holder && !holder.isPlayerDead;
        if (holder && (pocketed || box.isHeld)) {
            Vector3 flatForward = Vector3.ProjectOnPlane(holder.transform.forward, Vector3.up).normalized;
            transform.rotation = pocketed ? Quaternion.LookRotation(holder.transform.right, flatForward) : Quaternion.LookRotation(-holder.transform.right, -flatForward);
            if (pocketed && holder.upperSpine) {
                if (!pocketVisible) box.EnableItemMeshes(true);
                // Meshes are re-enabled when the item becomes pocketed, and it is shown at the
                // upper spine, 0.16 forward and 0.1 down.
                transform.position = holder.upperSpine.position + flatForward * .16f - Vector3.up * .1f;
            } else if (box.parentObject) transform.position = box.parentObject.position - transform.TransformVector(handContact);
        }
        pocketVisible = pocketed;

        // The HUD is drawn only for the local holder once state is known.
        if (!holder || holder != GameNetworkManager.Instance.localPlayerController || !known || !HUDManager.Instance) return;
        var held = holder.currentlyHeldObjectServer;
        bool handIsDifferent = held != box;
        // With another item in hand, the HUD shows only if this box is pocketed and playing and
        // the hand holds no Record boombox; then only the first playing Record boombox in the
        // slots draws.
        if (handIsDifferent && !(pocketed && playing && (!held || !held.GetComponent<Record>()))) return;
        if (handIsDifferent && holder.ItemSlots.OfType<BoomboxItem>().FirstOrDefault(x => x && x.isPlayingMusic && x.GetComponent<Record>()) != box) return;

        float progress = 0; string line = playing && startedClip && Source.clip ? current.Line(Source.time, out progress) : "";
        CassetteHud.Draw(playing ? "正在播放: " + current.Title : "音响: " + library, playing ? SongColor : Accent, line, progress, Highlight);
    }
}
sealed class Track : IDisposable {
    internal readonly string Path;
    internal readonly string Title;
    /// <summary>
    /// Matches [mm:ss], [mm:ss.xx] and [mm:ss:xx].
    /// </summary>
    static readonly Regex stamp = new Regex(@"\[(\d+):(\d+(?:[.:]\d+)?)\]", RegexOptions.Compiled);
    UnityWebRequest request;
    readonly Task<KeyValuePair<double, string>[]> lyrics;
    internal Track(string path) {
        Path = path; Title = System.IO.Path.GetFileNameWithoutExtension(path);
        lyrics = Task.Run(() => ReadLyrics(System.IO.Path.ChangeExtension(path, ".lrc")));
        request = UnityWebRequestMultimedia.GetAudioClip(new Uri(path).AbsoluteUri, AudioType.OGGVORBIS);
        ((DownloadHandlerAudioClip)request.downloadHandler).streamAudio = true;
        request.SendWebRequest();
    }
    static KeyValuePair<double, string>[] ReadLyrics(string path) {
        var lines = new List<KeyValuePair<double, string>>();
        if (File.Exists(path))
            foreach (string raw in File.ReadLines(path)) {
                var tags = stamp.Matches(raw);
                if (tags.Count == 0) continue;
                var last = tags[tags.Count - 1];
                // Text after the last tag is shared by every tag on the line.
                string text = raw.Substring(last.Index + last.Length).Trim();
                foreach (Match tag in tags)
                    if (double.TryParse(tag.Groups[2].Value.Replace(':', '.'), NumberStyles.Float, CultureInfo.InvariantCulture, out double seconds))
                        lines.Add(new KeyValuePair<double, string>(60 * int.Parse(tag.Groups[1].Value) + seconds, text));
            }
        // Sorting allows the binary search in Line; a missing file gives an empty array.
        return lines.OrderBy(x => x.Key).ToArray();
    }

    internal string Line(double time, out float progress) {
        progress = 0;
        // Until the task has run to completion, and after a fault, no lyric is shown.
        if (lyrics.Status != TaskStatus.RanToCompletion) return "";
        var all = lyrics.Result;
        int i = 0, hi = all.Length;
        // Finds the first entry later than time + 0.05, so i - 1 is the current line, shown 0.05 s
        // early.
        while (i < hi) { int mid = (i + hi) / 2; if (all[mid].Key <= time + .05) i = mid + 1; else hi = mid; }
        if (i == 0) return "";
        var value = all[i - 1];
        double duration = i < all.Length ? Math.Max(.4, all[i].Key - value.Key) : 5;
        // Duration runs to the next line, at least 0.4 s, or 5 s for the last line, capped at 9. A
        // line at 10 s, next at 14 s, time 12 gives 0.5.
        progress = Mathf.Clamp01((float)((time - value.Key) / Math.Min(9, duration)));
        return value.Value;
    }
    internal void Poll() {
        if (request == null || !request.isDone) return;
        if (request.result == UnityWebRequest.Result.Success) Clip = DownloadHandlerAudioClip.GetContent(request);
        Failed = !Clip;
        if (Failed) Debug.LogWarning("[CustomizeMusic] Cannot load " + Title + ": " + request.error);
        // The request is released after one result, so later polls do nothing.
        request.Dispose(); request = null;
    }
    internal AudioClip Clip;
    internal bool Failed;
    public void Dispose() {
        // A pending request is aborted and the loaded clip destroyed.
        if (request != null) { request.Abort(); request.Dispose(); }
        if (Clip) Object.Destroy(Clip);
    }
}
