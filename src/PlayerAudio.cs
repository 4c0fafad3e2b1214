/*
 * Plays the character's sounds through SoundManager. Block and idle sounds mute the ones this
 * object started before playing, while step sounds pick one of three variants with pitch taken
 * from animator speed.
 */
using Assets.Scripts.Common.Etc;
using UnityEngine;

public class PlayerAudio : Singleton<PlayerAudio>
{
    public Animator animator;

    public void Block()
    {
        Mute();
        string sound;

        // AnimMode 0 is glad; any other value plays the gloomy block.
        if (animator.GetFloat("AnimMode") == 0f)
        {
            sound = "yolo_glad_block";
        } 
        else 
        {
            sound = "yolo_gloomy_block";
        }

        SoundManager.PlaySound(this, sound, false, 1f);
    }

    public void Mute()
    {
        SoundManager.StopAllSound(this);
    }
    
    public void PlayIdle(string name)
    {
        Mute();
        SoundManager.PlaySound(this, name, false, 1f);
    }

    public void Slap(float pitch)
    {
        // Random.Range with ints excludes the maximum, so variants 1 to 3.
        int soundVariant = Random.Range(1, 4);
        var soundName = string.Format("move_stick_0{0}", soundVariant);

        // Animator speed 7 gives pitch 1, speed 2 clamps up to 0.8 and the cap of 8 gives about
        // 1.14.
        pitch = MathExt.Clamp(pitch / 7f, 0.8f, 1.4f);

        SoundManager.PlaySound(soundName, false, pitch);
    }

    public void UnSlap(float pitch)
    {
        int soundVariant = Random.Range(1, 4);
        var soundName = string.Format("move_unstick_0{0}", soundVariant);

        pitch = MathExt.Clamp(pitch / 7f, 0.8f, 1.4f);

        SoundManager.PlaySound(soundName, false, pitch);
    }
}
