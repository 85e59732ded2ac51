using System.IO;
using System.Linq;
using System.Threading;
using TMPro;
using UnityEngine;
using Xunit;

/// <summary>
/// Tests for a HUD that shows the playing cassette's title and a karaoke sweep of its current
/// lyric, for which cassette that HUD follows, for how a lyric file's time tags map to lines and
/// progress, and for where a pocketed cassette rides and which cameras draw it. Each test drives
/// the stub engine with Engine.Frame or Run and finds HUD labels by their GameObject names among
/// live objects.
/// </summary>
public class HudTests : World
{
    /// <summary>
    /// Single throws when no live text, or more than one, has the name, so each label must exist
    /// exactly once; destroyed objects drop out of the live list.
    /// </summary>
    static TextMeshProUGUI Text(string name) => Resources.FindObjectsOfTypeAll<TextMeshProUGUI>().Single(t => t.gameObject.name == name);

    [Fact]
    public void HudShowsTheSongAndSweepsItsLyric()
    {
        var box = Hold("buy kun_music");
        Use();
        // The lyrics load off the main thread.
        Assert.True(SpinWait.SpinUntil(() => { Engine.Frame(0); return Text("Cassette lyric").text != ""; }, 5000));
        TextMeshProUGUI title = Text("Cassette title"), lyric = Text("Cassette lyric");
        var mask = Resources.FindObjectsOfTypeAll<RectTransform>().Single(r => r.gameObject.name == "Karaoke reveal");
        Assert.Equal(("正在播放: " + box.boomboxAudio.clip.name, Record.SongColor, "sing along"), (title.text, title.color, lyric.text));
        // The mask width is expected to be (text width + 2) × playback time / 0.5; for example, a
        // width of 98 at 0.1 s gives 100 × 0.2 = 20.
        Assert.Equal((lyric.textBounds.size.x + 2) * box.boomboxAudio.time / .5f, mask.sizeDelta.x, 3);
        Use();
        Assert.Equal(("音响: 困の音箱", box.GetComponent<Record>().Accent, false), (title.text, title.color, lyric.enabled));
        Player.SwitchToItemSlot(1);
        Engine.Frame();
        Assert.True(title.enabled);
        Engine.Frame();
        Assert.False(title.enabled);
        Player.SwitchToItemSlot(0);
        // Replacing controlTipLines with a copy is expected to produce a new title label after the
        // next run, which NotSame checks.
        HUDManager.Instance.controlTipLines = HUDManager.Instance.controlTipLines.ToArray();
        Run(.1f);
        Assert.NotSame(title, Text("Cassette title"));
    }

    [Fact]
    public void HudFollowsTheHeldElseTheFirstPlayingPocketedCassette()
    {
        var first = Hold("buy kun_music");
        Use();
        var second = Hold("buy kun_music");
        Use();
        while (second.boomboxAudio.clip.name == first.boomboxAudio.clip.name) Press(UnityEngine.InputSystem.Keyboard.current.pageDownKey);
        Player.SwitchToItemSlot(2);
        Run(.1f);
        Assert.Equal("正在播放: " + first.boomboxAudio.clip.name, Text("Cassette title").text);
        Hold("buy icemusic");
        Assert.Equal("音响: infinity音箱", Text("Cassette title").text);
        Player.SwitchToItemSlot(1);
        Run(.1f);
        Assert.Equal("正在播放: " + second.boomboxAudio.clip.name, Text("Cassette title").text);
    }

    [Fact]
    public void LyricLinesFollowTheirTags()
    {
        string song = Path.Combine(Directory.CreateTempSubdirectory().FullName, "song.ogg");
        File.WriteAllText(Path.ChangeExtension(song, ".lrc"), "[ti:x]\n[00:01.00]one\n[00:02:50][00:04]two\n[01:00]last\n");
        using var track = new Track(song);
        Assert.True(SpinWait.SpinUntil(() => track.Line(2, out _) != "", 5000));
        // Traced from these cases: at 1.3, "one" runs from 1.00 to 2.50, so progress is 0.3 / 1.5
        // = 0.2; at 3, "two" runs from 2.50 to 4, so progress is 0.5 / 1.5 = 1/3. The [00:02:50]
        // tag therefore reads as 2.50 s.
        foreach (var (time, line, progress) in new[] { (.5, "", 0), (.96, "one", 0), (1.3, "one", .2f), (3, "two", 1 / 3f), (4.9, "two", .1f), (61, "last", .2f) })
        {
            Assert.Equal(line, track.Line(time, out float p));
            Assert.Equal(progress, p, 4);
        }
    }

    [Fact]
    public void PocketedCassetteRidesOnTheBackHiddenFromItsHoldersCameraOnly()
    {
        var box = Hold("buy kun_music");
        var body = box.GetComponent<BoxCollider>();
        var contact = body.center + Vector3.Scale(body.size, new Vector3(-.45f, -.52f, -.35f));
        // The box sits so that a point near one lower corner of its collider, taken in world
        // space, lands on the item holder.
        Assert.Equal(0, Vector3.Distance(Player.localItemHolder.position - box.transform.TransformVector(contact), box.transform.position), 4);
        var visibility = box.GetComponent<CarriedVisibility>();
        Assert.False(visibility.FirstPerson(Player.gameplayCamera));
        Use();
        Player.SwitchToItemSlot(1);
        var other = new GameObject("Spectator").AddComponent<Camera>();
        Run(.1f);
        var forward = Player.transform.forward;
        // Pocketed, the box sits 0.16 in front of the upper spine and 0.1 below it, with its up
        // axis along the player's forward.
        Assert.Equal(0, Vector3.Distance(Player.upperSpine.position + forward * .16f - Vector3.up * .1f, box.transform.position), 4);
        Assert.Equal(0, Vector3.Distance(forward, box.transform.up), 4);
        var renderers = box.GetComponentsInChildren<MeshRenderer>();
        Assert.All(renderers, r => Assert.True(r.enabled && !r.forceRenderingOff && other.drawnRenderers.Contains(r) && !Player.gameplayCamera.drawnRenderers.Contains(r)));
        Object.Destroy(other.gameObject);
        // Moving the camera a unit forward, or marking the player dead, must still not count as a
        // first-person view.
        Player.gameplayCamera.transform.localPosition += forward;
        Assert.False(visibility.FirstPerson(Player.gameplayCamera));
        Player.gameplayCamera.transform.localPosition -= forward;
        Player.isPlayerDead = true;
        Assert.False(visibility.FirstPerson(Player.gameplayCamera));
    }
}
