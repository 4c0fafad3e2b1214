/*
 * Singleton that holds the per-world roots of 3D sound objects and the firework audio sources.
 * EnableSonudsForWorld leaves only one world's root active. Fireworks play only when root 2 is
 * active and their source is enabled.
 */
using Assets.Scripts.Common.Etc;
using UnityEngine;

public class Sound3DController : Singleton<Sound3DController>
{
    public AudioSource _whaleAudio;

    public AudioSource _fireworkAudio_1;
    public AudioSource _fireworkAudio_2;

    public GameObject[] rootWorldSoundGameObjects;

    public void PlayFireworkFirst()
    {
        // The array must have at least three entries.
        if (rootWorldSoundGameObjects[2].activeSelf)
        {
            if (_fireworkAudio_1.enabled)
            {
                _fireworkAudio_1.Play();
            }
        }
    }

    public void PlayFireworkSecond()
    {
        if (rootWorldSoundGameObjects[2].activeSelf)
        {
            if (_fireworkAudio_2.enabled)
            {
                _fireworkAudio_2.Play();
            }
        }
    }

    public void EnableSonudsForWorld(int world)
    {
        // Only worlds 0 to 2 are accepted. Any other value logs a warning and changes nothing.
        if (world < 0 || world > 2)
        {
            Debug.LogWarning("EnableSonudsForWorld " + world + "failed!");

            return;
        }

        foreach (GameObject rootWorldSound in rootWorldSoundGameObjects)
        {
            // The chosen root is switched off and back on in every pass, so after the loop it is
            // the only active root.
            rootWorldSound.SetActive(false);

            rootWorldSoundGameObjects[world].SetActive(true);
        }
        
    }
}
