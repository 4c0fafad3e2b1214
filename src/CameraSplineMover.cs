/*
 * Moves a camera along spline paths. Each SplineAnim holds a position dummy and a look-at dummy,
 * both animated by a "Go" clip, and the camera copies the position dummy and looks at the rotation
 * dummy. Setup poses the camera at a spline's start. Play starts both clips and sets IsInAction,
 * so Update follows the dummies each frame. Complete clears IsInAction, passes the final pose to
 * CameraController.SetDefaultPos and runs the stored callback.
 */
using Assets.Scripts.MainMenu.Camera;
using UnityEngine;

public class CameraSplineMover : CustomBehaviour
{
    public UnityEngine.Camera cam;
    public SplineAnim[] splines;

    private bool IsInAction { get; set; }
    private Animation _moveAnimation;
    private Animation _lookAnimation;
    private Callback _callback;
    private int _currentSpline;

    /// <summary>
    /// Snaps the camera to the spline at _currentSpline (index 0 unless set earlier); this needs at
    /// least one entry in splines.
    /// </summary>
    void Awake()
    {
        UpdateCam(_currentSpline);
    }

    void Update()
    {
        if (IsInAction)
        {
            UpdateCam(_currentSpline);
        }
    }

    public CameraSplineMover() { IsInAction = false; }

    /// <summary>
    /// Passes speed 0 and start 0f to both dummies. It then copies the dummy pose to the camera
    /// immediately instead of waiting for Update.
    /// </summary>
    public void Setup(int dummyIndex)
    {
        //position
        splines[dummyIndex].positionDummy.playClip("Go", 0, AnimPlayMode.FORWARD, 0f, false);

        //rotation
        splines[dummyIndex].rotationDummy.playClip("Go", 0, AnimPlayMode.FORWARD, 0f, false);

        //update cam
        cam.transform.position = splines[dummyIndex].positionDummy.transform.position;
        cam.transform.LookAt(splines[dummyIndex].rotationDummy.transform);

        _currentSpline = dummyIndex;
    }

    /// <summary>
    /// Update and Complete follow the spline being played.
    /// </summary>
    public void Play(int dummyIndex, AnimPlayMode mode, bool instantly, Callback callback)
    {
        _callback = callback;
        _currentSpline = dummyIndex;

        if (mode == AnimPlayMode.FORWARD)
        {
            // Forward play starts at 0 and runs at speed 40 when instantly is set, otherwise at 1.
            splines[dummyIndex].positionDummy.playClip("Go", instantly ? 40 : 1, mode, 0f, false);
            splines[dummyIndex].rotationDummy.playClip("Go", instantly ? 40 : 1, mode, 0f, false);
        }
        else
        {
            // Reverse play ignores instantly: it always uses speed 1 and passes -1f as the start
            // value.
            splines[dummyIndex].positionDummy.playClip("Go", 1, mode, -1f, false);
            splines[dummyIndex].rotationDummy.playClip("Go", 1, mode, -1f, false);
        }

        IsInAction = true;
    }

    private void Complete()
    {
        CameraController.instance.SetDefaultPos(splines[_currentSpline].positionDummy.transform.position, UnityEngine.Camera.main.transform.forward);

        IsInAction = false;

        if (_callback != null)
        {
            _callback();
        }
    }

    private void UpdateCam(int splineIndex)
    {
        //position
        cam.transform.position = splines[splineIndex].positionDummy.transform.position;

        //rotation
        cam.transform.LookAt(splines[splineIndex].rotationDummy.transform);
    }
}
