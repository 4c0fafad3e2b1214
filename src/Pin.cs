/*
 * Keeps the object facing its parent's forward, with world right as up.
 */
using UnityEngine;

public class Pin : MonoBehaviour
{
    private void Update()
    {
        if (transform.parent != null)
            transform.LookAt(transform.position + transform.parent.forward, Vector3.right);
    }
}
