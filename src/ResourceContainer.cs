/*
 * Singleton exposing a menu music clip and several gameplay music clips.
 */
using Assets.Scripts.Common.Etc;
using UnityEngine;

public class ResourceContainer : Singleton<ResourceContainer>
{
	public AudioClip MenuTheme;
	public AudioClip[] GameplayThemes;
}
