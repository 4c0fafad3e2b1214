/*
 * Tappable table prop that reveals its StateModels one at a time. Touch begin records the item's
 * screen depth; each tap projects the touch into the world, advances a step counter and a stage
 * counter, calls a sound hook and spawns the current mode's particle there. Init hides every model
 * and collects their distinct MaterialHolders. LateInit subscribes to level mode changes, which
 * restyle those holders and choose the particle. Once all stages are shown, a tap restarts the
 * count when loopStates is set; otherwise it only plays sound and particles.
 */
using System;
using System.Collections.Generic;
using Assets.Scripts.Common.Etc;
using Assets.Scripts.Level;
using UnityEngine;

public class InteractiveTableItem : InputListener
{
  public GameObject[] StateModels;
  public GameObject[] TapModeParticles;

  public bool loopStates = false;
  /// <summary>
  /// A stage advances on tap stageSteps + 1; with the default of 3, that is every fourth tap.
  /// </summary>
  public int stageSteps = 3;

  public float particleLifeTime = 3f;
  private GameObject _currenttapParticleGameObject;

  private List<MaterialHolder> _materialHolders = new List<MaterialHolder>();

  /// <summary>
  /// Screen-space depth of the item, set at touch begin and used to unproject tap positions.
  /// </summary>
  private float _cameraOffset;
  protected int _currentStage;
  protected int _currentStageStep;
  protected LevelMode currentLevelMode;

  override protected void Init()
  { 
    foreach(GameObject stateModel in StateModels)
    {
      var materialHolder = stateModel.GetComponent<MaterialHolder>();
      // Each holder is kept once, even if several models share it.
      if(materialHolder != null && !_materialHolders.Contains(materialHolder))
      {
        _materialHolders.Add(materialHolder);
      }
    }
    DeactivateAllStateModels();
    // The level starts in Day, whose particle plays until the mode changes.
    _currenttapParticleGameObject = TapModeParticles[(int)currentLevelMode];
  }

  override protected void LateInit()
  {
    // Subscribing here requires GameManager's current level to exist when this runs.
    GameManager.instance.CurrentLevel.LevelModeChangeEvent += LevelModeChangeHandler;
  }

  private void LevelModeChangeHandler(LevelMode levelMode)
  {
    currentLevelMode = levelMode;

    foreach (MaterialHolder materialHolder in _materialHolders)
    {
      materialHolder.SetMaterial(levelMode);
    }

    // A mode without a matching particle entry keeps the previous particle.
    if (TapModeParticles.Length > (int)levelMode)
    {
      _currenttapParticleGameObject = TapModeParticles[(int) levelMode];
    }
  }

  private void ResetValues()
  {
    _currentStage = 0;
    _currentStageStep = 0;
  }

  override public void OnTouchBegan(iPhoneTouch t, RaycastHit hit)
  {
    Vector3 screenPos = Camera.main.WorldToScreenPoint(this.transform.position);
    // The z of WorldToScreenPoint is the distance in front of the camera, so later taps are
    // unprojected at the item's depth.
    _cameraOffset = screenPos.z;
  }

  override public void OnTouchTaped(iPhoneTouch t, RaycastHit hit)
  {
    Interact(TouchToWorldProj(t.position));
  }

  override public void OnTouchEnded(iPhoneTouch t)
  {
    OnClearTouch();
  }

  private void Interact(Vector3 interactWorldPosition)
  {
    UpdateStatus(interactWorldPosition);
  }

  private Vector3 TouchToWorldProj(Vector2 touch)
  {
    Vector2 touchPosition = new Vector2(touch.x, touch.y);

    Vector3 touchWorldPoint = Camera.main.ScreenToWorldPoint(new Vector3(touchPosition.x, touchPosition.y, _cameraOffset));
    Vector3 camPosition = Camera.main.transform.position;
    // Passes the camera position, the unprojected point and 0f to MathExt.ProjectPoint; its result
    // is where the particles spawn.
    Vector3 touchProj = MathExt.ProjectPoint(camPosition, touchWorldPoint, 0f);
    return touchProj;
  }

  private void UpdateStatus(Vector3 touchWorldPos)
  {
    // With three models and stageSteps 3, taps 1 to 3 only raise the step to 3; tap 4 resets it
    // and shows model 0, and this repeats until _currentStage reaches 3.
    if(_currentStage < StateModels.Length)
    {
      if(_currentStageStep < stageSteps)
      {
        _currentStageStep++;
        PlaySound(false);
      }
      else
      {
        _currentStageStep = 0;
        NextStageTranslation();
        PlaySound(true);
      }
    }
    else if (loopStates)
    {
      // Looping restarts the count but leaves the last shown model visible until the next stage
      // change; the recursive call plays the particles, hence the return.
      ResetValues();
      UpdateStatus(touchWorldPos);
      return;
    }
    else
    {
      PlaySound(false);
    }
    PlayParticles(touchWorldPos);
  }

  protected virtual void NextStageTranslation()
  {
    DeactivateAllStateModels();
    // Shows the model at the current stage index before the index moves past it.
    ActivateStateModel(_currentStage);
    _currentStage++;
  }

  protected void ActivateStateModel(int modelIndex)
  {
    var meshRenderer = StateModels[modelIndex].GetComponent<MeshRenderer>();
    if(meshRenderer != null)
    {
      meshRenderer.enabled = true;
    }
  }

  protected void DeactivateAllStateModels()
  {
    foreach (var stateModel in StateModels)
    {
      MeshRenderer meshRenderer = stateModel.GetComponent<MeshRenderer>();
      if(meshRenderer != null)
      {
        meshRenderer.enabled = false;
      }
    }
  }

  /// <summary>
  /// Hook for subclasses; stageChange is true only on the tap that reveals a new model.
  /// </summary>
  protected virtual void PlaySound(bool stageChange)
  {
    
  }

  protected void PlayParticles(Vector3 worldPos)
  {
    // The particle of the current mode, chosen in LevelModeChangeHandler. Each copy destroys itself
    // after particleLifeTime seconds.
    GameObject newTapParticle = Instantiate(_currenttapParticleGameObject, worldPos, Quaternion.identity) as GameObject;
    if (newTapParticle != null)
    {
      newTapParticle.SetActive(true);
      Destroy(newTapParticle, particleLifeTime);
    }
  }
}
