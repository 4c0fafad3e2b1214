/*
 * Plays a particle effect and a glue sound when a touch begins on a collider whose name matches
 * this object's name. The static IsInk flag, shared by every bottle, picks the ink effect over the
 * plain colour effect. Awake resets IsInk to false and subscribes to the input manager, and
 * OnDestroy unsubscribes.
 */
using Assets.Scripts.Common.Etc;
using UnityEngine;

namespace Assets.Scripts.Level.Objects
{
    public class InkBottle : MonoBehaviour
    {
        public ParticleSystem ParticleColor;
        public ParticleSystem ParticleColorInk;

	    private void Subscribe()
		{
			Singleton<InputManager>.instance.TouchBegan_Event += OnTouchBegan;
		}

		private void Unsubscribe()
		{
			if (Singleton<InputManager>.instance != null)
			{
				Singleton<InputManager>.instance.TouchBegan_Event -= OnTouchBegan;
			}
		}

	    public static bool IsInk;

	    private void StartParticle()
	    {
		    if (IsInk)
		    {
				ParticleColorInk.Play();
	    	}
			else
			{
				ParticleColor.Play();
			}

	    	SoundManager.PlaySound("glue_2", false, 1f);
		 }
		   

	    void OnTouchBegan(iPhoneTouch t, RaycastHit hit)
		{
			if (hit.collider != null
				&& hit.collider.name == name)
			{
				StartParticle();
			}
		}

		private void Awake()
		{
			IsInk = false;
			Subscribe();			
		}

		private void OnDestroy()
		{
			Unsubscribe();			
		}
	}
}
