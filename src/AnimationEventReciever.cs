/*
 * Relays an animation event's string to target as a method name, and no error is raised when
 * target has no such method.
 */
using UnityEngine;

public class AnimationEventReciever : MonoBehaviour {
	public GameObject target;
	public void OnRecieve (string param) {
		target.SendMessage(param, SendMessageOptions.DontRequireReceiver);
	}
}
