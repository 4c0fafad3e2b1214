/*
 * A MonoBehaviour base that hides the inherited transform and collider properties with versions
 * that look the component up once and cache it.
 */
using UnityEngine;

public class CustomBehaviour : MonoBehaviour
{
    private Transform _transform;
    public new Transform transform
    {
        get
        {
            // Unity's == treats a destroyed object as null, so a destroyed cached component is
            // looked up again.
            if (_transform == null)
            {
                _transform = GetComponent<Transform>();
            }
            return _transform;
        }
    }

    private Collider _collider;
    public new Collider collider
    {
        get
        {
            if (_collider == null)
            {
                // Returns null when the GameObject has no Collider, and the lookup then repeats on
                // every access.
                _collider = transform.GetComponent<Collider>();
            }
            return _collider;
        }
    }
}
