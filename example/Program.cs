// The start: plays the host's part. It builds the vanilla scene, loads the plugin as BepInEx does, runs
// frames, and reads one command a line; after each it prints what the player perceives.
using System;
using System.Globalization;
using System.Linq;
using GameNetcodeStuff;
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;

// Each frame advances 0.02 seconds, so 50 frames make a second, and wait turns its seconds into
// whole frames with this step.
const float frame = 0.02f;
// The invariant culture makes double.Parse accept a dot, as in wait 1.5, and makes the printed
// numbers use one.
CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
Vanilla.Build();
new GameObject("BepInEx_Manager").AddComponent<Port>();
Engine.Frame(frame);
var player = GameNetworkManager.Instance.localPlayerController;
var keys = Keyboard.current;
Console.WriteLine("Commands: buy <sentence>, grab, use, pocket, r, pageup, pagedown, =, -, wait <seconds>");
string line;
while ((line = Console.ReadLine()) != null)
{
    // Split keeps at most two parts, so words[1] holds everything after the command, while buy
    // still passes the whole line and the terminal sees the word buy too.
    string[] words = line.Trim().Split(' ', 2);
    int frames = 1;
    switch (words[0])
    {
        case "buy": Resources.FindObjectsOfTypeAll<Terminal>()[0].OnSubmit(line.Trim()); break;
        case "grab": player.BeginGrabObject(); break;
        case "use": if (player.currentlyHeldObjectServer) player.currentlyHeldObjectServer.UseItemOnClient(); break;
        // Cycles through the slots: with four slots, slot 3 wraps round to 0.
        case "pocket": player.SwitchToItemSlot((player.currentItemSlot + 1) % player.ItemSlots.Length); break;
        case "r": keys.rKey.Press(); break;
        case "pageup": keys.pageUpKey.Press(); break;
        case "pagedown": keys.pageDownKey.Press(); break;
        case "=": keys.equalsKey.Press(); break;
        case "-": keys.minusKey.Press(); break;
        // wait 1.5 gives Math.Round(1.5 / 0.02) = 75 frames.
        case "wait": frames = (int)Math.Round(double.Parse(words[1]) / frame); break;
        // Empty input, like an unknown command, runs no frame and prints no status.
        case "": continue;
        default: Console.WriteLine("unknown command: " + words[0]); continue;
    }
    // Every other command runs at least one frame, so a key pressed above is seen during it.
    for (int i = 0; i < frames; i++) Engine.Frame(frame);
    Console.WriteLine(Status());
}

string Status()
{
    string Name(GrabbableObject item) => item ? item.itemProperties.itemName : "nothing";
    var held = player.currentlyHeldObjectServer;
    var pockets = player.ItemSlots.Where(s => s && s != held).Select(Name).ToList();
    var texts = Resources.FindObjectsOfTypeAll<TextMeshProUGUI>();
    var title = texts.FirstOrDefault(t => t.gameObject.name == "Cassette title");
    var lyric = texts.FirstOrDefault(t => t.gameObject.name == "Cassette lyric");
    var reveal = Resources.FindObjectsOfTypeAll<RectTransform>().FirstOrDefault(r => r.gameObject.name == "Karaoke reveal");
    string hud = title && title.enabled ? title.text : "-";
    // The reveal's width over the lyric's text width plus 2, as a whole percent: a reveal 51 wide
    // on a lyric 100 wide shows 50%.
    if (lyric && lyric.enabled) hud += $" / \"{lyric.text}\" {reveal.sizeDelta.x / (lyric.textBounds.size.x + 2):P0}";
    // Only spawned sources count, which leaves out unspawned copies such as registered prefabs.
    var playing = Resources.FindObjectsOfTypeAll<BoomboxItem>().Where(b => b.IsSpawned && b.boomboxAudio.isPlaying)
        .Select(b => $"{Name(b)}: {b.boomboxAudio.clip.name} {b.boomboxAudio.time:F1}/{b.boomboxAudio.clip.length:F1}s vol {b.boomboxAudio.volume:F1}");
    var drawn = player.gameplayCamera.drawnRenderers;
    // Lists carried items with a Record component that the player's own camera draws, matching
    // each drawn renderer to the item it sits under.
    var seen = player.ItemSlots.Where(s => s && s.GetComponent<Record>() && drawn.Any(r => r.GetComponentInParent<GrabbableObject>() == s)).Select(Name);
    return $"hand: {Name(held)} | pockets: {(pockets.Count > 0 ? string.Join(", ", pockets) : "-")} | HUD: {hud} | playing: {string.Join("; ", playing.DefaultIfEmpty("-"))} | own camera draws: {string.Join(", ", seen.DefaultIfEmpty("-"))}";
}
