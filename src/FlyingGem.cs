/*
 * Flies a gem from one point to another over one second measured by Time.time. It spins the gem
 * around Y at 700 degrees per second and shrinks the model to half its starting scale. On arrival
 * it hides the model, plays a sound, removes this component three seconds later and runs the
 * completion callback.
 */
using System;
using UnityEngine;

internal class FlyingGem : MonoBehaviour {

    public GameObject GemModel;

    private Action _endFlying;

    private Vector3 _startPosition;
    private Vector3 _endPosition;
    private float _startTime;
    private Vector3 _startScale;
    private Vector3 _finalScale;

    private const float Duration = 1.0f;

    public void StartFlying(Vector3 startPosition, Vector3 endPosition, Action onComplete = null) {
        _endFlying = onComplete;
        _startPosition = startPosition;
        _endPosition = endPosition;
        transform.position = startPosition;
        _startTime = Time.time;
        _startScale = GemModel.transform.localScale;
        _finalScale = _startScale * 0.5f;
    }

    /// <summary>
    /// The callback is cleared before it is called, so arrival followed by OnDisable, or the
    /// reverse, runs it only once.
    /// </summary>
    private void CallEndFlying() {
        lock (this) {
            if (_endFlying == null)
                return;

            var call = _endFlying;
            _endFlying = null;
            call();
        }
    }

    private void Update() {
        if (_disabled) {
            return;
        }

        // Half a second in, t is 0.5: the gem is midway and the model is at three quarters of its
        // start scale.
        var t = (Time.time - _startTime) / Duration;
        if (t >= 1) {
            GemModel.SetActive(false);
            SoundManager.PlaySound("sheep_slot", false, 1f);
            Destroy(this, 3.0f);
            CallEndFlying();
            // Stops further Update work during the three seconds before the component is
            // destroyed.
            _disabled = true;
        }
        else {
            transform.position = Vector3.Lerp(_startPosition, _endPosition, t);
            transform.Rotate(new Vector3(0, 700 * Time.deltaTime, 0));

            GemModel.transform.localScale = Vector3.Lerp(_startScale, _finalScale, t);
        }
    }

    private bool _disabled;

    /// <summary>
    /// Runs the callback if the gem is disabled before it arrives.
    /// </summary>
    private void OnDisable() {
        CallEndFlying();
    }
}
