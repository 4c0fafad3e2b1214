/*
 * Plays a glass sound that is broke on a stage change and crack otherwise.
 */
using UnityEngine;

public class TableGlasses : InteractiveTableItem
{
    private int _prevSoundIndex;
    protected override void PlaySound(bool stageChange)
    {
        var soundName = "glass";

        soundName += "_" + (stageChange ? "broke" : "crack");

        var index = 0;
        // The int Random.Range excludes 5, so the index is 1–4 and differs from the previous one,
        // as in glass_crack_03.
        do
        {
            index = Random.Range(1, 5);
        } while (index == _prevSoundIndex);

        _prevSoundIndex = index;
        soundName += "_" + index.ToString("00");

        SoundManager.PlaySound(soundName, false, 1f);
    }
}
