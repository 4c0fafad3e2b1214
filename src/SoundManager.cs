using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.Common.Config;
using Assets.Scripts.Common.Etc;
using UnityEngine;
using Random = UnityEngine.Random;

/// <summary>
/// Plays sounds and music by key. Every sound gets its own SoundHelper object, found again by its
/// sender and key, and destroyed when it reports back through RemoveSound; music plays through a
/// MusicHelper, one piece at a time. Sound clips are loaded from Resources/Sounds/&lt;key&gt;, music
/// clips come from the scene's ResourceContainer. The switches start from the user's settings;
/// while one is off nothing of its kind plays.
/// </summary>
public static class SoundManager
{
    private const string SoundsPath = "Sounds/";

    private static readonly List<SoundHelper> Sounds = new List<SoundHelper>();
    private static readonly List<MusicHelper> Music = new List<MusicHelper>();

    private static bool _soundsEnabled = UserConfig.IsSoundEnabled();
    private static bool _musicEnabled = UserConfig.IsMusicEnabled();

    /// <summary>
    /// The music asked for last, started again when music is switched back on.
    /// </summary>
    private static Action _lastMusic;

    public static bool CanPlaySounds
    {
        get { return _soundsEnabled; }
    }

    /// <summary>
    /// Applies the user's saved sound and music settings.
    /// </summary>
    public static void Init()
    {
        SetSoundsEnabled(UserConfig.IsSoundEnabled());
        SetMusicEnabled(UserConfig.IsMusicEnabled());
    }

    public static void SetSoundsEnabled(bool enabled)
    {
        _soundsEnabled = enabled;
        if (enabled)
            return;

        foreach (var helper in Sounds.ToList())
        {
            if (helper != null)
                helper.StopSound();
        }
        Sounds.Clear();
    }

    public static void SetMusicEnabled(bool enabled)
    {
        var wasEnabled = _musicEnabled;
        _musicEnabled = enabled;

        if (!enabled)
            StopMusic();
        else if (!wasEnabled && _lastMusic != null)
            _lastMusic();
    }

    public static void PlaySound(string key, bool loop = false, float pitch = 1)
    {
        PlaySound(null, key, loop, pitch);
    }

    public static void PlaySound(object sender, string key, bool loop = false, float pitch = 1)
    {
        Play(sender, key, Resources.Load<AudioClip>(SoundsPath + key), loop, pitch);
    }

    /// <summary>
    /// Handler of the PSDK's sound event: plays the clip at the given resource path once.
    /// </summary>
    public static void PlayAudioClip(string soundPath)
    {
        Play(null, soundPath, Resources.Load<AudioClip>(soundPath), false, 1);
    }

    /// <summary>
    /// One of the glue sounds, picked at random.
    /// </summary>
    public static void PlayGlue()
    {
        PlaySound("glue_" + Random.Range(1, 3));
    }

    public static void StopSound(object sender, string key, bool withFade)
    {
        foreach (var helper in Find(sender, key))
        {
            if (withFade)
                helper.StopSoundWithFade();
            else
                helper.StopSound();
        }
    }

    public static void StopAllSound(object sender)
    {
        foreach (var helper in Sounds.Where(s => s != null && s.Sender == sender).ToList())
        {
            helper.StopSound();
        }
    }

    public static void ChangeSpeed(object sender, string key, float pitch)
    {
        foreach (var helper in Find(sender, key))
        {
            helper.ChangePitch(pitch);
        }
    }

    /// <summary>
    /// Called by a SoundHelper after every stop.
    /// </summary>
    public static void RemoveSound(SoundHelper helper)
    {
        Sounds.Remove(helper);
        UnityEngine.Object.Destroy(helper.gameObject);
    }

    public static void PlayMusic(string key, bool throughScenes, bool loop)
    {
        // "MenuTheme" is the only music asked for by key; its clip is the container's.
        PlayMusic(key, Singleton<ResourceContainer>.instance.MenuTheme, throughScenes, loop);
    }

    /// <summary>
    /// Loops one of the container's gameplay themes, picked at random, for the current scene.
    /// </summary>
    public static void PlayGameplayTheme()
    {
        var themes = Singleton<ResourceContainer>.instance.GameplayThemes;
        PlayMusic("GameplayTheme", themes[Random.Range(0, themes.Length)], false, true);
    }

    /// <summary>
    /// Turns the music down until it is replaced.
    /// </summary>
    public static void QuieterMusic()
    {
        foreach (var helper in Music)
        {
            helper.Quieter(0);
        }
    }

    /// <summary>
    /// Called by a MusicHelper when it is destroyed.
    /// </summary>
    public static void RemoveMusic(MusicHelper helper)
    {
        Music.Remove(helper);
    }

    private static void Play(object sender, string key, AudioClip clip, bool loop, float pitch)
    {
        if (!_soundsEnabled)
            return;

        // Helpers destroyed with their scene never report back, so they are dropped here.
        Sounds.RemoveAll(s => s == null);

        var helper = new GameObject("Sound_" + key, typeof(AudioSource), typeof(SoundHelper)).GetComponent<SoundHelper>();
        Sounds.Add(helper);
        helper.PlaySound(sender, key, clip, loop, pitch);
    }

    private static List<SoundHelper> Find(object sender, string key)
    {
        return Sounds.Where(s => s != null && s.Sender == sender && s.Key == key).ToList();
    }

    private static void PlayMusic(string key, AudioClip clip, bool throughScenes, bool loop)
    {
        _lastMusic = () => PlayMusic(key, clip, throughScenes, loop);
        if (!_musicEnabled)
            return;

        StopMusic();
        var helper = new GameObject("Music_" + key, typeof(AudioSource), typeof(MusicHelper)).GetComponent<MusicHelper>();
        Music.Add(helper);
        helper.PlaySound(key, clip, throughScenes, loop);
    }

    private static void StopMusic()
    {
        foreach (var helper in Music.ToList())
        {
            helper.StopSound();
        }
    }
}
