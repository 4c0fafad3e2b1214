/*
 * Plays one music clip through the AudioSource on the same GameObject. It starts at volume 0.4,
 * and Quieter can drop it to 0.1, for a time or until Louder is called. The GameObject is
 * destroyed when a one-shot clip ends, on StopSound, or once a fade reaches zero. OnDestroy then
 * removes the helper from SoundManager.
 */
using System.Collections;
using UnityEngine;

public class MusicHelper : CustomBehaviour
{
    private AudioSource _audio;

    public string Key
    {
        get;
        private set;
    }

    /// <summary>
    /// PlaySound depends on _audio being set here, so Awake must run first.
    /// </summary>
    private void Awake()
    {
        _audio = GetComponent<AudioSource>();
        _audio.ignoreListenerVolume = true;
        _audio.playOnAwake = false;
        _audio.volume = 0.4f;
    }

    private void OnDestroy()
    {
        SoundManager.RemoveMusic(this);
    }

    public void PlaySound(string key, AudioClip sound, bool throughScenes, bool loopPlay = false)
    {
        if (throughScenes)
        {
            // Keeps the music object alive across scene loads.
            DontDestroyOnLoad(gameObject);
        }

        Key = key;
        _audio.loop = loopPlay;
        _audio.clip = sound;
        _audio.Play();

        if (!loopPlay)
        {
            StartCoroutine(AutoRemove());
        }
    }

    /// <summary>
    /// A time of zero leaves the volume at 0.1 until Louder is called.
    /// </summary>
    public void Quieter(float time)
    {
        _audio.volume = 0.1f;

        if (time != 0)
        {
            StartCoroutine(WaiterQuiet(time));
        }
    }

    private IEnumerator WaiterQuiet(float time)
    {
        float elpTime = 0;
        while (elpTime < time)
        {
            elpTime += Time.deltaTime;
            yield return null;
        }

        Louder();
    }

    public void Louder()
    {
        _audio.volume = 0.4f;
    }

    public void StopSound()
    {
        Destroy(gameObject);
    }

    /// <summary>
    /// Stopping all coroutines also cancels any pending restore from Quieter and the AutoRemove
    /// wait. At the default 0.5 per second, the fade from 0.4 takes about 0.8 seconds.
    /// </summary>
    public void StopSoundWithFade(float intensity = 0.5f)
    {
      StopAllCoroutines();
      StartCoroutine(FadeAndStop(intensity));
    }

    private IEnumerator FadeAndStop(float intensity)
    {
      while (_audio.volume > 0)
      {
          _audio.volume -= intensity * Time.deltaTime;
          yield return null;
      }

      Destroy(gameObject);
    }

    IEnumerator AutoRemove()
    {
        while (_audio.isPlaying)
        {
            yield return null;
        }

        Destroy(gameObject);
    }
}
