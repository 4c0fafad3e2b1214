/*
 * Relays Unity's application pause and quit callbacks as C# events. Other code can subscribe to
 * them without being a MonoBehaviour itself.
 */
using System;
using Assets.Scripts.Common.Etc;
using UnityEngine;

public class UnityEventGeneration : Singleton<UnityEventGeneration>
{
    public event Action<bool> PauseEvent;
    public event Action QuitEvent;

    private void OnPauseHandler(bool pause)
    {
        Debug.Log("ApplicationPause was called");
        if (PauseEvent != null)
        {
            Debug.Log("calling pause event");
            PauseEvent(pause);
        }
    }

    private void OnQuitHandler()
    {
        if (QuitEvent != null)
            QuitEvent();
    }

    private void OnApplicationPause(bool pause)
    {
        OnPauseHandler(pause);
    }

    protected override void OnApplicationQuit()
    {
        // Subscribers are notified before the base singleton runs its own quit handling.
        OnQuitHandler();
        base.OnApplicationQuit();
    }
}
