/*
 * Plays one sound effect at full volume through its own AudioSource. It records the sender, key
 * and loop state so callers can find it. Pitch can be changed while the sound plays. A one-shot
 * clip, a stop or a finished fade all end in StopSound, which halts playback and passes the helper
 * to SoundManager.RemoveSound.
 */
using System.Collections;
using UnityEngine;

public class SoundHelper : CustomBehaviour
{
    private AudioSource _audio;

    public object Sender
    {
        get;
        private set;
    }

    public string Key
    {
        get;
        private set;
    }

    public bool IsLooped
    {
        get;
        private set;
    }

    private void Awake()
    {
        _audio = GetComponent<AudioSource>();
        _audio.ignoreListenerVolume = true;
        _audio.playOnAwake = false;
        _audio.volume = 1;
    }

    public void PlaySound(object sender, string key, AudioClip sound, bool loopPlay = false, float pitch = 1)
    {
        Sender = sender;
        IsLooped = loopPlay;
        Key = key;
        _audio.loop = loopPlay;
        _audio.clip = sound;
        _audio.pitch = pitch;
        _audio.Play();

        if (!loopPlay)
        {
            // Looped sounds get no auto-return and play until they are stopped.
            StartCoroutine(AutoReturn());
        }
    }

    public void StopSound()
    {
        // This cancels AutoReturn or FadeAndStop, including the coroutine that is calling it.
        StopAllCoroutines();
        _audio.Stop();

        SoundManager.RemoveSound(this);
    }

    public void StopSoundWithFade(float intensity = 2f)
    {
        // Cleared so the sound no longer reports as looped while it fades.
        IsLooped = false;
        StopAllCoroutines();
        StartCoroutine(FadeAndStop(intensity));
    }

    public void ChangePitch(float pitch)
    {
        _audio.pitch = pitch;
    }

    private IEnumerator FadeAndStop(float intensity)
    {
        while (_audio.volume>0)
        {
            // At the default rate of 2 per second, volume 1 reaches zero in about half a second.
            _audio.volume -= intensity*Time.deltaTime;
            yield return null;
        }
        StopSound();
    }

    private IEnumerator AutoReturn()
    {
        while (_audio.isPlaying)
        {
            yield return null;
        }
        StopSound();
    }

}
