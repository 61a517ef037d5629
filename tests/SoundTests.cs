/*
 * Tests two audio systems through the engine host: the list-based AudioManager2 with its AudioList
 * pools and AudioData entries, and the AudioObject-based AudioManager with its audioPool. Helpers
 * build clips, lists, managers and PlayerData volume settings, and each test advances time only
 * through World.Run. The checks cover expected volumes, reuse of pooled objects, fades, collapse
 * windows, random track picks and delays. The constructor clears host state, so every test starts
 * from an empty scene.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityStandIn;
using Xunit;

public class SoundTests
{
    public SoundTests() => Host.Clear();

    /// <summary>
    /// Samples = seconds × 1000 at 1000 Hz, so the clip length in seconds equals the argument; 0.5
    /// gives 500 samples and half a second of play.
    /// </summary>
    static AudioClip Clip(string id, float seconds) => AudioClip.Create(id, (int)(seconds * 1000), 1, 1000, false);

    /// <summary>
    /// Collapse is switched on only when a positive collapseTime is given, so the default 0 leaves
    /// the entry uncollapsed.
    /// </summary>
    static AudioData Data(string id, float seconds = 1, float volume = 1, float collapseTime = 0)
        => new AudioData { clip = Clip(id, seconds), volume = volume, collapse = collapseTime > 0, collapseTime = collapseTime };

    static AudioList List(AudioType type, params AudioData[] data)
    {
        var go = new GameObject("AudioTemplate");
        var template = go.AddComponent<AudioTemplate>();
        template.audioSource = go.AddComponent<AudioSource>();
        // The template carries its own AudioSource; the tests expect GetTemplate to clone it
        // rather than hand out the prefab.
        var list = new AudioList { type = type, audioTemplatePrefab = template };
        list.audioList.AddRange(data);
        return list;
    }

    static AudioManager2 Manager2(params AudioList[] sets)
    {
        var manager = new GameObject("AudioManager2").AddComponent<AudioManager2>();
        manager.audioSet.AddRange(sets);
        return manager;
    }

    static PlayerData Settings(float sound, float music)
    {
        var data = new GameObject("PlayerData").AddComponent<PlayerData>();
        (data.Sound, data.Music) = (sound, music);
        return data;
    }

    static AudioObject Sound(string id, float seconds, float volume, float collapseTime = 0, bool music = false)
    {
        var go = new GameObject(id);
        var source = go.AddComponent<AudioSource>();
        (source.clip, source.volume, source.loop) = (Clip(id, seconds), volume, music);
        var sound = go.AddComponent<AudioObject>();
        // The id is set by name through Host.Set, since the helper does not assign it as a field.
        Host.Set(sound, "id", id);
        (sound.collapse, sound.collapseTime) = (collapseTime > 0, collapseTime);
        sound.audioType = music ? AudioObject.AudioType.Music : AudioObject.AudioType.Sound;
        return sound;
    }

    static AudioManager Manager(params AudioObject[] sounds)
    {
        var go = new GameObject("AudioManager");
        // The object stays inactive while the component is added, so Unity defers Awake until
        // activation, and the sounds list is already filled when it runs.
        go.SetActive(false);
        var manager = go.AddComponent<AudioManager>();
        manager.sounds.AddRange(sounds);
        go.SetActive(true);
        return manager;
    }

    static AudioSource Source(AudioObject audio) => audio.GetActiveAudioSource();

    [Fact]
    public void AudioManager2PlaysWhereAskedAtItsVolumeAndReusesTemplates()
    {
        var world = List(AudioType.World, Data("step", 0.5f, 0.8f));
        var ui = List(AudioType.UI, Data("click", 0.2f));
        var manager = Manager2(world, ui);
        // Frames pass before any call, so the manager's startup has run first.
        World.Run(0.1f);
        // The first argument scales World and UI clips: step gets 0.8 × 0.5 = 0.4 and click gets 1
        // × 0.5 = 0.5.
        manager.UpdateVolumeSettings(0.5f, 0.25f);
        manager.PreLoadClips();
        var parent = new GameObject("Parent").transform;
        parent.position = Vector3.right;
        var step = manager.PlayAudioInWorld("step", AudioType.World, new Vector3(1, 2, 3), parent);
        AudioManager2.PlayClick();
        Assert.True(step.IsPlaying && step.audioSource.clip.name == "step" && step.audioSource.volume == 0.4f);
        Assert.True(step.transform.position == new Vector3(1, 2, 3) && step.transform.parent == parent);
        Assert.True(ui.pool[0].IsPlaying && ui.pool[0].audioSource.clip.name == "click" && ui.pool[0].audioSource.volume == 0.5f);
        manager.UpdateVolumeSettings(1, 1);
        Assert.Equal(0.8f, step.audioSource.volume);
        World.Run(0.6f);
        // Step lasts 0.5 s, so it has finished after 0.6 s; playing it again hands back the same
        // template, and the pool stays at one.
        Assert.True(manager.PlayAudio("step") == step && world.pool.Count == 1);
    }

    [Fact]
    public void BackgroundMusicFollowsItsThemeAndFadesOnChange()
    {
        Random.InitState(3);
        Settings(1, 0.5f);
        var music = List(AudioType.Music, Data("default-1", 4), Data("default-2", 4), Data("night-1", 9), Data("night-2", 9));
        var manager = Manager2(music);
        World.Run(0.1f);
        var track = music.pool[0];
        // With Music set to 0.5 and data volume 4 → 1, the starting track plays at 0.5, drawn from
        // the default theme.
        Assert.True(track.IsPlaying && track.original.ID.StartsWith("default") && track.audioSource.volume == 0.5f);
        for (int i = 0; i < 4; i++)
        {
            var played = track.original;
            // Each track lasts 4 s, so 5.04 s is enough for it to end and the next one to start;
            // the check is that the next track differs from the one before.
            World.Run(5.04f);
            track = music.pool.Find(t => t.IsPlaying);
            Assert.True(track.original != played && track.original.ID.StartsWith("default"));
        }
        manager.StartBackgroundMusicTheme("night");
        World.Run(0.5f);
        // Halfway through the theme change, the old track is at 0.25, half of 0.5.
        Assert.Equal(0.25f, track.audioSource.volume, 2);
        World.Run(0.6f);
        var night = music.pool.Find(t => t.IsPlaying);
        Assert.True(!track.IsPlaying && night.original.ID.StartsWith("night"));
        // Passing true is expected to replace the current night track at once, leaving a single
        // different night track playing.
        manager.NextMusicTrack(true);
        var next = music.pool.FindAll(t => t.IsPlaying);
        Assert.True(next.Count == 1 && next[0].original != night.original && next[0].original.ID.StartsWith("night"));
    }

    [Fact]
    public void AudioListPoolsTemplatesAndPicksItsData()
    {
        Random.InitState(1);
        var list = List(AudioType.World, Data("a"), Data("b"));
        var parent = new GameObject("Parent").transform;
        var first = list.GetTemplate(parent);
        Assert.True(first != list.audioTemplatePrefab && first.originalTemplate == list.audioTemplatePrefab && first.transform.parent == parent);
        first.Setup(list.audioList[0], 1);
        first.Play();
        var second = list.GetTemplate(null);
        // The first template is still playing, so a second call must add a new pool entry.
        Assert.True(second != first && list.pool.Count == 2);
        // Twenty seeded draws from two entries are expected to reach both.
        Assert.Equal(2, Enumerable.Range(0, 20).Select(_ => list.GetRandomData()).Distinct().Count());
    }

    [Fact]
    public void AudioManagerPlaysPooledClonesAtPlayerDataVolume()
    {
        var data = Settings(0.5f, 1);
        var manager = Manager(Sound("hit", 0.5f, 0.6f));
        AudioManager.PlayAudio("hit", new Vector3(1, 2, 3));
        var clone = manager.audioPool[0];
        Assert.True(clone.IsPlaying() && Source(clone).clip.name == "hit" && clone.transform.position == new Vector3(1, 2, 3));
        // Sound 0.5 × clip volume 0.6 = 0.3.
        Assert.True(Source(clone).volume == 0.3f && clone.transform.parent.name == "AudioPool");
        data.Sound = 1;
        manager.UpdateVolume(AudioObject.AudioType.Sound);
        Assert.Equal(0.6f, Source(clone).volume);
        World.Run(0.6f);
        AudioManager.PlayAudio("hit");
        Assert.True(manager.audioPool.Count == 1 && clone.IsPlaying());
    }

    [Fact]
    public void AudioManagerMusicFadesInAndOutAndStops()
    {
        Settings(1, 0.5f);
        var manager = Manager(Sound("calm", 1, 1, music: true), Sound("storm", 1, 0.8f, music: true));
        AudioManager.PlayMusic("calm", 1, 1);
        var calm = manager.audioPool[0];
        World.Run(0.5f);
        Assert.Equal(0.25f, Source(calm).volume, 2);
        World.Run(0.6f);
        AudioManager.PlayMusic("calm");
        // Playing music that is already playing keeps it going: time has passed 1 s, the volume is
        // at its full 0.5, and no clone is added.
        Assert.True(Source(calm).volume == 0.5f && Source(calm).time > 1 && manager.audioPool.Count == 1);
        AudioManager.PlayMusic("storm", 1, 1);
        World.Run(1.1f);
        var storm = manager.audioPool[1];
        // Storm plays at 0.8 × 0.5 = 0.4 once calm has faded out.
        Assert.True(!calm.IsPlaying() && Source(storm).volume == 0.4f);
        manager.MusicVolumeToPercent(0.5f, 1);
        World.Run(1.1f);
        // Half of 0.4 is 0.2.
        Assert.Equal(0.2f, Source(storm).volume);
        manager.MusicRecoverVolume();
        World.Run(2.1f);
        Assert.Equal(0.4f, Source(storm).volume);
        AudioManager.StopMusic(1);
        World.Run(0.5f);
        // The one-second fade-out is half done here, so the clip still plays, quieter than before.
        Assert.True(storm.IsPlaying() && Source(storm).volume < 0.3f);
        World.Run(0.6f);
        Assert.False(storm.IsPlaying());
    }

    [Fact]
    public void CollapseHoldsWithinItsTimeAndUnknownIdsPlayNothing()
    {
        Settings(1, 1);
        var world = List(AudioType.World, Data("splash", 2, 1, 0.5f));
        var manager2 = Manager2(world);
        var manager = Manager(Sound("splash", 2, 1, 0.5f));
        World.Run(0.1f);
        // An unknown id and a known id under the wrong type both yield null.
        Assert.Null(manager2.PlayAudio("nothing") ?? manager2.PlayAudio("splash", AudioType.UI));
        AudioManager.PlayAudio("nothing");
        AudioManager.PlayMusic("nothing");
        Assert.True(world.pool.Count == 0 && manager.audioPool.Count == 0);
        for (int i = 0; i < 3; i++)
        {
            manager2.PlayAudio("splash");
            AudioManager.PlayAudio("splash");
            // Calls come at 0, 0.4 and 0.6 s while each 2 s clip still plays; only two pooled
            // objects are expected, so one call inside the 0.5 s window adds nothing.
            World.Run(i == 0 ? 0.4f : 0.2f);
        }
        Assert.True(world.pool.Count == 2 && manager.audioPool.Count == 2);
    }

    [Fact]
    public void RandomDataSkipsExceptedTracksAndStartsOver()
    {
        Random.InitState(7);
        var l = List(AudioType.Music, Data("day-1"), Data("day-2"), Data("day-3"), Data("night-1"));
        var a = l.audioList;
        AudioData Pick(string theme, params int[] except)
        {
            // The indices are turned into the except list handed to the picker by ref.
            var list = new List<AudioData>(System.Array.ConvertAll(except, i => a[i]));
            return theme == null ? l.GetRandomData(ref list) : l.GetRandomDataTheme(ref list, theme);
        }
        for (int i = 0; i < 10; i++)
        {
            // With indices 0, 2 and 3 excluded, only a[1] is left.
            Assert.Same(a[1], Pick(null, 0, 2, 3));
            // With every track excluded, the pick starts over; the test expects anything but a[0],
            // the last entry excluded.
            Assert.NotSame(a[0], Pick(null, 1, 3, 2, 0));
            Assert.Same(a[1], Pick("day", 0, 2));
            // With all day tracks excluded, the pick must still come from day, so it is neither
            // a[1] nor the night track.
            var track = Pick("day", 0, 2, 1);
            Assert.True(track != a[1] && track != a[3]);
            // The night theme has a single track, so excluding it still returns that track.
            Assert.Same(a[3], Pick("night", 3));
            // A theme with no matching track gives null.
            Assert.Null(Pick("dusk"));
        }
    }

    [Fact]
    public void DelayedSoundsWaitTheirDelay()
    {
        Settings(1, 1);
        var manager = Manager(Sound("bell", 1, 1));
        AudioManager.PlayAudio("bell", 0.5f);
        AudioManager.PlayAudio("bell", new Vector3(0, 3, 0), 1);
        World.Run(0.4f);
        // Neither the 0.5 s nor the 1 s delay has passed at 0.4 s, so nothing is pooled.
        Assert.Empty(manager.audioPool);
        World.Run(0.2f);
        Assert.True(manager.audioPool.Count == 1 && manager.audioPool[0].IsPlaying());
        World.Run(0.5f);
        // The first clip still plays at 1.1 s, so the delayed positioned call takes a second
        // clone.
        Assert.True(manager.audioPool.Count == 2 && manager.audioPool[1].transform.position == new Vector3(0, 3, 0));
    }
}
