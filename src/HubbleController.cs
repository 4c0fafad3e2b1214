/*
 * Keeps a projector pointed along the player's up axis or its opposite, whichever side the main
 * camera is on. It also switches the projector and its texture animation on and off. Setup must
 * run before the enable methods, since they use the components it caches.
 */
using UnityEngine;
using System.Collections;
using Assets.Scripts.Common.Etc;

public class HubbleController : CustomBehaviour {
    ///<summary> Material of rotating plane</summary>
    Material projMat;
    ///<summary> Texture projector with anim and 180 rotate property</summary>
    ProjectorAnimTexture projAnim;
    Projector proj;
    bool _enabled = false;
    bool _projToUp = false;

    Vector3 dirToCam = Vector3.zero;

    public void Setup() {
        proj = GetComponent<Projector>();
        projAnim = GetComponent<ProjectorAnimTexture>();
        projAnim.Setup();
        // The projector gets its own copy of the material, so changes to it stay local to this
        // object.
        projMat = new Material(proj.material);
        proj.material = projMat;
    }

    public void StartInteraction() {
        // Started and stopped by name so StopInteraction can end it; OrientHubble then runs once
        // per frame.
        StartCoroutine("OrientationCor");
    }

    public void StopInteraction() {
        StopCoroutine("OrientationCor");
    }

    IEnumerator OrientationCor() {
        while (true) {
            OrientHubble();
            yield return null;
        }
    }

    ///<summary> Is projector shoud be rotated to updirection</summary>
    public void OrientHubble() {

        dirToCam = (Camera.main.transform.position - transform.position).normalized;

        // A positive dot means the camera is on the player's up side. Align runs only when that
        // side changes, and because _projToUp starts false, a camera below at the first check
        // triggers no alignment.
        bool projUp = Vector3.Dot(dirToCam, Player.instance.transform.up) > 0f ? true : false;
        
        if (_projToUp != projUp) {
            _projToUp = projUp;
            Align();
        }
    }

    public void Align() {
        Vector3 watchUp = Player.instance.transform.up;
        Vector3 lookUp = _projToUp ? watchUp : -watchUp;
        Vector3 noseDirVector = Vector3.left;
        // Forward becomes lookUp, with Vector3.left as the up hint.
        gameObject.transform.LookAt(transform.position + lookUp, noseDirVector);
    }

    #region public methods
    public void Enable() {
        SwitchState(true);
    }

    public void Enable(bool state) {
        SwitchState(state);
    }

    public void Disable() {
        SwitchState(false);
    }
    #endregion
    #region private methods

    void SwitchState(bool state) {
        // Acts only on a real change, so repeated Enable calls do not restart the animation.
        if (state) {
            if (!_enabled)
                EnableProjectorComponent(true);
        } else {
            if (_enabled)
                EnableProjectorComponent(false);
        }
    }
    void EnableProjectorComponent(bool state) {
        proj.enabled = state;
        if (state) {
            //проигрывание текстуры
            projAnim.StartAnim();
        } else {
            projAnim.StopAnim();

        }
        _enabled = state;
    }
    #endregion
}
