/// <summary>
/// Simple controller for camera in main menu
/// Version 1.1
/// </summary>
public class CameraController2 : CustomBehaviour {

    //----------Own----------

    public CameraSplineMover cameraMover;

    //----------Methods----------

    public void SetupSpline(int index) {
        cameraMover.Setup(index);
    }

    public void PlaySplineAnim(int index, AnimPlayMode mode, bool instantly, Callback call = null) {
        cameraMover.Play(index, mode, instantly, call);
    }
}
