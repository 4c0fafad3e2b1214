using UnityEngine;

/// <summary>
/// Sits on the GUI camera and makes it known to the anchored GUI elements; cam stays null until
/// such a camera has woken.
/// </summary>
public class GuiCameraHolder : MonoBehaviour
{
    public static Camera cam;

    private void Awake()
    {
        cam = GetComponent<Camera>();
    }
}
