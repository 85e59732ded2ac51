/*
 * Tests that a connected client mirrors the server's cassette playback, and that the server acts
 * on a cassette command sent as a named message only when it comes from the holder or from a
 * player close enough. Client joins once and is reused. Hold, Use and Press drive the host. Run
 * advances frames so that messages arrive before each assert.
 */
using System.Linq;
using Unity.Collections;
using Unity.Netcode;
using UnityEngine;
using UnityEngine.InputSystem;
using Xunit;

public class NetworkTests : World
{
    /// <summary>
    /// Finds the client-side instance: the one other spawned box with the same NetworkObjectId.
    /// Single throws if none or several match.
    /// </summary>
    static BoomboxItem CopyOf(BoomboxItem box) =>
        Resources.FindObjectsOfTypeAll<BoomboxItem>().Single(b => b != box && b.IsSpawned && b.NetworkObjectId == box.NetworkObjectId);

    [Fact]
    public void ClientsPlayWhatTheServerPlays()
    {
        Client(out _);
        var box = Hold("buy kun_music");
        Use();
        var copy = CopyOf(box).boomboxAudio;
        void Same()
        {
            Assert.True(copy.isPlaying);
            Assert.Equal((box.boomboxAudio.clip.name, box.boomboxAudio.volume), (copy.clip.name, copy.volume));
            // Playback positions are compared after rounding to two decimals, so a small lag
            // between the two sides passes.
            Assert.Equal(box.boomboxAudio.time, copy.time, 2);
        }
        Same();
        Press(Keyboard.current.pageDownKey);
        Same();
        // A volume change alone leaves the clip as it plays.
        copy.pitch = 1.5f;
        Press(Keyboard.current.minusKey);
        Assert.Equal(1.5f, copy.pitch);
        // One minus press takes the default volume of .7 down by one step of .1.
        Assert.Equal(.6f, copy.volume, 4);
        Use();
        Assert.False(copy.isPlaying);
    }

    [Fact]
    public void ServerTakesOneCommandFromTheHolderOrSomeoneNear()
    {
        var client = Client(out var player);
        var box = (BoomboxItem)Buy("buy kun_music");
        Run(.1f);
        void Send(params int[] values)
        {
            // Eight bytes are enough for the two ints that Send(1, 1) writes.
            using var writer = new FastBufferWriter(8, Allocator.Temp);
            foreach (int value in values) writer.WriteValueSafe(value);
            // The message name ends with the box's NetworkObjectId, so each message targets a
            // single box.
            client.CustomMessagingManager.SendNamedMessage("welvoto.cassette.4." + box.NetworkObjectId, NetworkManager.ServerClientId, writer);
            Run(.1f);
        }
        // The asserts show the server's reach check falls between these distances: at 6.6 the
        // command is ignored, at 6.4 it is taken.
        player.transform.position = new Vector3(0, 0, 6.6f);
        Send(1);
        Assert.False(box.isPlayingMusic);
        player.transform.position = new Vector3(0, 0, 6.4f);
        // Neither the value 8 nor a payload of two values starts music. Only a lone 1 does.
        Send(8);
        Send(1, 1);
        Assert.False(box.isPlayingMusic);
        Send(1);
        Assert.True(box.isPlayingMusic);
        // Once the host picks the box up, command 2 from the nearby client leaves it playing.
        Player.BeginGrabObject();
        Send(2);
        Assert.True(box.isPlayingMusic);
        // The client's player holds it: its use key goes through the server.
        box.playerHeldBy = player;
        box.NetworkObject.ChangeOwnership(client.LocalClientId);
        CopyOf(box).ItemActivate(false);
        Run(.1f);
        Assert.False(box.isPlayingMusic);
    }
}
