/*
 * Animates a Projector's _ShadowTex by cycling textures loaded from Resources at 30 frames per
 * second, or shows a single texture on LOW hardware. Setup must run before StartAnim. StartAnim
 * restarts the coroutine only while not already enabled, and StopAnim makes the coroutine exit at
 * its next step.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Assets.Scripts.Common.Etc;
using Assets.Scripts.Platforms.Platforms;

public class ProjectorAnimTexture : MonoBehaviour 
{
	public string texturesPath;

	Texture[] textures;
	Projector proj;
	
	HubbleController hubble;

	int frameCount;
	int curFrame;

	/// <summary>
	/// Set by the coroutine itself, so on LOW hardware it stays false.
	/// </summary>
	bool _enabled = false;

	float framesPerSecond  = 30;

	public void Setup()
	{
		proj              = GetComponent<Projector>();
		hubble = GetComponent<HubbleController>();

		if(Platform.hardwareLevel == HardwareLevel.LOW)
		{
			textures = new Texture[1];
			textures[0] = Resources.Load<Texture>(texturesPath + "/underpage_76");	
		}
		else
		{
			textures          = Resources.LoadAll<Texture>(texturesPath);
		}

		frameCount        = textures.Length;
	}

	public void StartAnim()
	{
		if(_enabled == false)
		{
			if(Platform.hardwareLevel == HardwareLevel.LOW)
			{
				UpdateTexture(0);
			}
			else
			{
				StopCoroutine("UpdateTextures");
				StartCoroutine("UpdateTextures");
			}
		}
	}

	public void StopAnim()
	{
		_enabled = false;
	}

	private void UpdateTexture(int index)
	{
		proj.material.SetTexture("_ShadowTex", textures[index]);
	}
	
	private IEnumerator UpdateTextures () 
	{
		_enabled = true;
		while (true) {
			if (frameCount == 0 || _enabled == false) yield break;

			UpdateTexture (curFrame);

			//Update Hubble 
			if(curFrame < frameCount - 1) 
			{
				// Align runs each time frame 0 is shown with more frames to follow; with 3 frames
				// the order is 0 with Align, 1, 2, then 0 with Align again.
				if(curFrame == 0)
				{
					hubble.Align();
				}
				curFrame++;	
			
			}
			else
			{
				// curFrame is not reset on stop, so a restarted animation resumes where it
				// stopped.
				curFrame = 0;
			}
			yield return new WaitForSeconds (1.0f / framesPerSecond);
		}
	}
}
