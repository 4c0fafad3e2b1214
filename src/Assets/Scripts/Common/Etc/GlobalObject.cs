/*
 * Marks its GameObject in Awake so it survives scene loads.
 */
using UnityEngine;

namespace Assets.Scripts.Common.Etc
{
    public class GlobalObject : MonoBehaviour
    {
        // Use this for initialization
        private void Awake()
        {
            DontDestroyOnLoad(gameObject);
        }
    }
}
