/*
 * Moves its object in a straight line over a given time, from where it stands when StartMove is
 * called to a target, advancing each frame in Update. On arrival it raises a static completion
 * event shared by all instances, unless the move was started as fake.
 */
using UnityEngine;
using System;

public class FlyObject : MonoBehaviour {

    public static event Action FlyComleteEvent;

    void OnFlyComplete() {
        if (FlyComleteEvent != null) FlyComleteEvent();
    }

    Vector3 _startPosition;
    Vector3 _endPosition;

    bool _inMove;

    bool _fake;

    float _timeForMove;
    float _completeTime;

    float _waitTime;

    void Update() {
        if (_inMove) {
            Moving();
        }
    }

    public void StartMove(Vector3 endPosition, float time, bool fake) {
        _startPosition = transform.position;
        _endPosition = endPosition;
        _timeForMove = time;
        _completeTime = 0f;
        _fake = fake;

        _inMove = true;
    }

    void Moving() {
        bool endMove = false;
        // Elapsed time is clamped to the move time so the last frame lands exactly on the end:
        // with time 1, elapsed 0.95 and a 0.1 frame, 1.05 becomes 1 and the move ends.
        float delta = _completeTime + Time.deltaTime;
        if (delta > _timeForMove) {
            endMove = true;
            delta = _timeForMove;
        }

        _completeTime = delta;

        transform.position = CalcPoint();

        if (endMove) EndMoving();
    }

    void EndMoving() {
        _inMove = false;
        if (!_fake) {
            OnFlyComplete();
        }
    }

    Vector3 CalcPoint() {
        // A time of zero or less lands on the end position at once.
        Vector3 point = Vector3.Lerp(_startPosition, _endPosition, _timeForMove > 0 ? _completeTime / _timeForMove : 1f);
        return point;
    }

    void Destroy() {
        Destroy(gameObject);
    }
}
