/*
 * Checks the background music through the start program's commands. Playing picks the single
 * ambient or arena sound line from the shown state, and each test loads MainMenu, runs frames and
 * reads the AmbientMusic's AudioSource.
 */
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>The music player kept across scenes.</summary>
public class MusicTests
{
    static string Playing()
    {
        // SingleOrDefault gives null when no music line shows and throws if two match.
        return Play.Show().SingleOrDefault(l => l.StartsWith("sound Ambient_") || l == "sound Arena");
    }

    [Fact]
    public void MusicPlaysInTurnSkipsOnF11TakesTheArenaClipAndStopsWhenOff()
    {
        Play.Scene("MainMenu");
        AudioSource source = Object.FindObjectOfType<AmbientMusic>().GetComponent<AudioSource>();
        Assert.StartsWith("sound Ambient_", Playing());
        Assert.Equal(Settings.musicVolume, source.volume);

        // One clip after another: when the clip has run out the next one starts.
        Play.Do("frames " + (int)(source.clip.length / 0.02f + 2));
        Assert.StartsWith("sound Ambient_", Playing());
        Assert.True(source.time < 0.1f);

        Play.Do("frames 100");
        Play.Do("tap F11");
        Assert.True(source.time < 0.1f);

        Play.Do("click GladiatorArenaButton");
        Assert.Equal("sound Arena", Playing());
        Assert.Same(source, Object.FindObjectOfType<AmbientMusic>().GetComponent<AudioSource>());

        // Settings is static, so finally restores music for later tests.
        Settings.music = false;
        try
        {
            Play.Do("frames 1");
            Assert.Null(Playing());
        }
        finally { Settings.music = true; }
    }

    [Fact]
    public void WithNoClipToPlayTheNextTryComesThirtySecondsLater()
    {
        Play.Scene("MainMenu");
        AmbientMusic music = Object.FindObjectOfType<AmbientMusic>();
        AudioSource source = music.GetComponent<AudioSource>();
        AudioClip[] clips = music.audioClips;
        // The clip runs out with no clip to follow it: silence, and one try again 30 s later.
        music.audioClips = new AudioClip[0];
        Play.Do("frames " + (int)(source.clip.length / 0.02f + 2));
        Assert.Null(Playing());

        music.audioClips = clips;
        // 1400 frames are 28 s, still short of the 30 s wait, while 150 more reach 31 s.
        Play.Do("frames 1400");
        Assert.Null(Playing());
        Play.Do("frames 150");
        Assert.StartsWith("sound Ambient_", Playing());
    }
}
