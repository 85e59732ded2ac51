/*
 * Tests host-side playback. Use pauses and resumes at the same position, and a pocketed cassette
 * keeps playing while a plain boombox stops. Hotkeys change songs and volume on the held box, then
 * on the looked-at box, then on the pocketed one. Songs follow on when one ends. A broken file
 * logs an error and leaves the box silent, and an empty library stays silent too.
 */
using System;
using System.IO;
using System.Linq;
using HarmonyLib;
using UnityEngine.InputSystem;
using Xunit;

public class PlaybackTests : World
{
    static Keyboard Keys => Keyboard.current;

    [Fact]
    public void UsePlaysPausesAndResumesAndPocketingKeepsPlaying()
    {
        var box = Hold("buy kun_music");
        var audio = box.boomboxAudio;
        Use();
        Run(.4f);
        string song = audio.clip.name;
        float at = audio.time;
        Use();
        Assert.False(audio.isPlaying);
        Run(1);
        Use();
        Assert.Equal(song, audio.clip.name);
        // The second of pause adds nothing. The .15 margin allows for the .1 s Run inside Use.
        Assert.InRange(audio.time, at, at + .15f);
        // Calling StartMusic with both flags false through reflection stops playback, as the next
        // assert shows.
        AccessTools.Method(typeof(BoomboxItem), "StartMusic").Invoke(box, new object[] { false, false });
        Run(.1f);
        Assert.False(audio.isPlaying);
        Use();
        // Switching to the empty slot pockets the cassette, which keeps playing.
        Player.SwitchToItemSlot(1);
        Run(.1f);
        Assert.True(audio.isPlaying);
        var vanilla = Hold("buy boombox");
        Use();
        Assert.Equal("Boombox music", vanilla.boomboxAudio.clip.name);
        Assert.True(vanilla.boomboxAudio.isPlaying);
        // Switching slots pockets the plain boombox, and it stops.
        Player.SwitchToItemSlot(0);
        Assert.False(vanilla.boomboxAudio.isPlaying);
    }

    [Fact]
    public void HotkeysActOnTheHeldThenTheLookedAtThenThePocketedCassette()
    {
        var held = Hold("buy kun_music");
        Use();
        var songs = new[] { held.boomboxAudio.clip.name }.ToList();
        for (int i = 0; i < 3; i++) { Press(Keys.pageDownKey); songs.Add(held.boomboxAudio.clip.name); }
        // The library holds three songs, so three page-down presses visit three distinct songs and
        // the fourth name wraps back to the first.
        Assert.Equal(3, songs.Take(3).Distinct().Count());
        Assert.Equal(songs[0], songs[3]);
        Press(Keys.pageUpKey);
        Assert.Equal(songs[2], held.boomboxAudio.clip.name);
        Press(Keys.rKey);
        Assert.NotEqual(songs[2], held.boomboxAudio.clip.name);
        // Volume is capped at 1: from .7, four presses give .8, .9, 1, 1.
        for (int i = 0; i < 4; i++) Press(Keys.equalsKey);
        Assert.Equal(1f, held.boomboxAudio.volume, 4);
        // Eleven steps down from 1 clamp at 0 instead of going negative.
        for (int i = 0; i < 11; i++) Press(Keys.minusKey);
        Assert.Equal(0f, held.boomboxAudio.volume);
        Press(Keys.numpadPlusKey);
        Player.isPlayerDead = true;
        // A press while the player is dead is ignored, so the volume stays at the .1 set by the
        // first numpad plus.
        Press(Keys.numpadPlusKey);
        Player.isPlayerDead = false;
        Assert.Equal(.1f, held.boomboxAudio.volume, 4);
        var floor = (BoomboxItem)Buy("buy kun_music");
        // With the hand empty, the equals key goes to the looked-at floor box and raises it from
        // .7 to .8, while the pocketed cassette stays at .1.
        Player.SwitchToItemSlot(1);
        Press(Keys.equalsKey);
        Assert.Equal((.8f, .1f), (floor.boomboxAudio.volume, held.boomboxAudio.volume));
        UnityEngine.Object.Destroy(floor.gameObject);
        // With no held or looked-at box left, the key acts on the pocketed cassette: .1 goes to 0.
        Press(Keys.numpadMinusKey);
        Assert.Equal(0f, held.boomboxAudio.volume);
    }

    [Fact]
    public void SongsFollowOnAndFailuresPauseAndEmptyLibrariesStaySilent()
    {
        var audio = Hold("buy kun_music").boomboxAudio;
        Use();
        string first = audio.clip.name;
        // Runs .1 s past the rest of the clip so the next song has begun.
        Run(audio.clip.length - audio.time + .1f);
        Assert.True(audio.isPlaying);
        Assert.NotEqual(first, audio.clip.name);
        string song = audio.clip.name;
        float at = audio.time;
        // Starting the game keeps the song. Its position only advances by about the .1 s that was
        // run.
        StartOfRound.Instance.StartGame();
        Run(.1f);
        Assert.Equal(song, audio.clip.name);
        Assert.InRange(audio.time, at + .05f, at + .15f);
        // Console output is captured to check the load error for the broken file.
        var log = new StringWriter();
        var console = Console.Out;
        Console.SetOut(log);
        var broken = Hold("buy icemusic");
        Use();
        Console.SetOut(console);
        Assert.False(broken.isPlayingMusic);
        Assert.Contains("Cannot load broken", log.ToString());
        // The empty library plays nothing, whether used or given a volume key.
        var silent = Hold("buy hajimi_music");
        Use();
        Press(Keys.equalsKey);
        Assert.Equal((false, 1f), (silent.boomboxAudio.isPlaying, silent.boomboxAudio.volume));
    }
}
