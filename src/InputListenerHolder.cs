/*
 * Holds an InputListener reference and logs an error when it is unassigned.
 */
using UnityEngine;

public class InputListenerHolder : MonoBehaviour
{
    public InputListener listener;

    void Awake()
    {
        if (listener == null)
            Debug.LogError("Listener is null !!!!!");
    }
}
