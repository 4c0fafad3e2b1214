/*
 * A table item that plays a glue sound and, on each stage step, shows only the current stage's
 * model before advancing the counter.
 */
using UnityEngine;
using Assets.Scripts.Level;

public class TableSmile : InteractiveTableItem {

    protected override void NextStageTranslation()
    {
        DeactivateAllStateModels();
        ActivateStateModel(_currentStage);
        _currentStage++;
    }

    protected override void PlaySound(bool stageChange)
    {
        SoundManager.PlaySound("glue_1", false, 1f);
    }
}
