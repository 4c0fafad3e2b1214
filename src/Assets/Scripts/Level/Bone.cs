/*
 * Exposes the InteractiveItem components on a transform's direct children and its nearest parent
 * Bone, both found lazily and kept in fields, and turns the transform from a look direction and an
 * up vector.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Linq;

namespace Assets.Scripts.Level
{
    public class Bone : CustomBehaviour
    {
        private List<InteractiveItem> _items;
        private Bone _parent; 


        public List<InteractiveItem> InteractiveItems
        {
            // The list is built once on first read, and an empty result is cached too, so items
            // added as children later are never picked up.
            get { return _items ?? (_items = TakeItems()); }
        }

        public Bone Parent
        {
            get
            {
                // The parent lookup is cached, but a null result is looked up again on each call. A
                // bone at the scene root has no parent bone.
                return _parent ?? (_parent = transform.parent != null ? transform.parent.GetComponent<Bone>() : null);
            }
        }

        public Vector3 GetLookDir()
        {
            // Cross(forward, up) is the negative of transform.right, the transform's left axis,
            // normalized.
            return Vector3.Cross(transform.forward, transform.up).normalized;
        }

        public void SetLookDirection(Vector3 direction, Vector3 updir)
        {
            var t = transform.position + updir;

            var cross = Vector3.Cross(direction, updir);
            transform.LookAt(t, cross);
        } 

        private List<InteractiveItem> TakeItems()
        {
            var items = (from Transform childTransform in gameObject.transform
                         select new { transform = childTransform, item = childTransform.GetComponent<InteractiveItem>() }
                         into a where a.item != null select a.item).ToList();

            return items;
        }
    }
}
