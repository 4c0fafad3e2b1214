/*
 * Makes the listed renderers blink by toggling their enabled flag from a coroutine, on for the on
 * time and off for the off time. Start, OnEnable and Blink each stop any running loop before
 * starting a new one, so only one loop runs; disabling the component stops it.
 */
using System.Collections;
using UnityEngine;

namespace Assets.Scripts.Common.Game
{
    public class Blinker : MonoBehaviour
    {
        public Renderer[] renderers;
        private float _blinkOnTime = 3.0f;    // Time to leave on the mesh for
        private float _blinkOffTime = 0.5f;   // Time to leave off the mesh for
        private bool _blink;
        private bool _blinkState;

        private void Start()
        {
            StartBlink();
        }

        public void Blink(float blinkOnTime, float blinkOffTime)
        {
            _blinkOnTime = blinkOnTime;
            _blinkOffTime = blinkOffTime;
            StartBlink();
        }

        private void StartBlink()
        {
            StopAllCoroutines();
            StartCoroutine(Blinking());
        }

        private void StopBlink()
        {
            StopAllCoroutines();
            _blink = false;
        }

        private void OnEnable()
        {
            StartBlink();
        }

        private void OnDisable()
        {
            StopBlink();
        }

        private IEnumerator Blinking()
        {
            _blink = true;

            // The loop runs only while both times are positive; otherwise it ends and leaves the
            // renderers as they were last set.
            while (_blink && _blinkOnTime > 0 && _blinkOffTime > 0)
            {
                foreach (var r in renderers)
                {
                    if (r != null)
                    {
                        r.enabled = !_blinkState;
                    }
                    else
                    {
                        Debug.LogWarning("Blinker renderrer is NULL!!!");
                    }
                }

                _blinkState = !_blinkState;
                // After showing, the state flips to true and the on time is waited; after hiding,
                // the off time is waited.
                yield return new WaitForSeconds(_blinkState ? _blinkOnTime : _blinkOffTime);
            }

            _blink = false;
        }
    }
}
