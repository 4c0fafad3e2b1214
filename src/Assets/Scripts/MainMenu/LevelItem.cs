/*
 * A main-menu map entry for one level: it shows the level's state model, labels, path dots and
 * star markers, and starts that level when tapped. SetLevelState stores the world and level
 * indices and applies the state through ChangeLevelState. ChangeLevelState swaps the active state
 * model, toggles the labels and the touch collider, and recolours, shows or animates the path dots
 * handed over by SetupPath. Star markers are created or destroyed under slot objects found beneath
 * the parent transform. The collider is fetched in Init, so SetCollideEnable and any state change
 * need Init to have run first.
 */
using System.Collections.Generic;
using Assets.Scripts.Common.Etc;
using UnityEngine;

namespace Assets.Scripts.MainMenu
{
  public class LevelItem : InputListener
  {
    #region Member vars.

    // Const.
    private const int MAX_STAR_COUNT = 3;

    // Prefab.
    public GameObject starItemPrefab;

    // Gui.
    public TextMesh textMesh;
    public TextMesh textMeshWhite;

    // Info level.
    public GameObject levelInfo;
    public GameObject levelInfoWhite;

    // State model.
    public GameObject[] stateModels;

    // Normal.
    public Material fadeMaterial;
    public Material normMaterial;

    // Block control.
    private bool _block;

    // Star count.
    private int _stars = 0;

    // DoT and ScaleToCenter.
    private List<Transform> _levelPath;

    // Particles.
    public ParticleSystem _completeLevelParticles;

    // Collider.
    private BoxCollider _colliderTouch;

    // LeveNum.
    private KeyValuePair<int, int> _levelNum;

    // CurrentState.
    private int _currentState = 0;

    #endregion

    #region For MonoBehaviour.

    protected override void Init()
    {
      _colliderTouch = gameObject.GetComponent<BoxCollider>();

      // SetupPath may already have assigned the list before Init runs, so a new list is created
      // only while it is still null.
      if (_levelPath == null)
      {
        _levelPath = new List<Transform>();
      }

      // The item starts untappable until a state other than Closed enables the collider.
      SetCollideEnable(false);
    }

    #endregion

    #region Actions.

    public void SetLevelNameGUI(string name)
    {
      textMesh.text = name;
      textMeshWhite.text = name;
    }

    public void SetupPath(List<Transform> dots)
    {
      // The caller's list is stored as is, and every dot starts on the faded material.
      _levelPath = dots;

      for (int i = 0; i < dots.Count; ++i)
      {
        dots[i].gameObject.GetComponent<Renderer>().sharedMaterial = fadeMaterial;
      }
    }

    public void SetNormalState(bool state)
    {
      for (int i = 0; i < _levelPath.Count; ++i)
      {
        _levelPath[i].gameObject.GetComponent<Renderer>().sharedMaterial = (state) ? normMaterial : fadeMaterial;
      }
    }

    public void ActivatePath(bool state)
    {
      for (int i = 0; i < _levelPath.Count; ++i)
      {
        _levelPath[i].gameObject.SetActive(state);
      }
    }

    public void PlayPathAnimation()
    {
      SoundManager.PlaySound("map_way");
      StartCoroutine(DotAnimation());
    }

    #endregion

    #region DoT and ScaleToCenter.

    private System.Collections.IEnumerator DotAnimation()
    {
      // Each dot waits four smoothed frame times, e.g. about 0.067 s at 60 fps, so ten dots take
      // about 0.67 s to turn normal.
      float delay = 4 * Time.smoothDeltaTime;
      for (int i = 0; i < _levelPath.Count; ++i)
      {
        _levelPath[i].gameObject.GetComponent<Renderer>().sharedMaterial = normMaterial;
        yield return new WaitForSeconds(delay);
      }
    }

    #endregion

    #region Touch.

    public void SetLevelState(LevelState state, int world, int level)
    {
      _levelNum = new KeyValuePair<int, int>(world, level);
      // The state is applied before the name check, so a hidden item still holds its state.
      ChangeLevelState(state, false);

      // Set level nam.
      string levelName = Utils.GetLevelName(world + 1, level + 1);
      // The lookup is one-based, so world 0, level 4 is looked up as 1, 5; an item with no such
      // level is hidden.
      if (levelName == "LevelNotFound")
      {
        gameObject.SetActive(false);
        return;
      }
    }

    public void ChangeLevelState(LevelState state, bool inAwardProcess)
    {
      // Returns at once if the target model is already active, so repeating a state skips the
      // whole switch.
      if (stateModels[(int)state].activeSelf) return;

      stateModels[_currentState].SetActive(false);
      _currentState = (int)state;
      stateModels[_currentState].SetActive(true);

      switch (state)
      {
        case LevelState.Closed:
        {
          levelInfo.SetActive(false);
          levelInfoWhite.SetActive(false);
          SetCollideEnable(false);
          SetNormalState(false);
					ActivatePath(true);
          break;
        }
        case LevelState.Completed:
        {
          // During an award the dots are recoloured one by one by the animation instead of all at
          // once.
          if (!inAwardProcess)
          {
            SetNormalState(true);
            ActivatePath(true);
          }
          else
          {
            PlayPathAnimation();
          }
          levelInfo.SetActive(true);
          levelInfoWhite.SetActive(false);
          SetCollideEnable(true);
          break;
        }
        case LevelState.Opened:
        {
          levelInfo.SetActive(true);
          levelInfoWhite.SetActive(false);
          SetCollideEnable(true);
          SetNormalState(false);
          // The path stays faded unless an award is in progress, when the animation turns it
          // normal.
          if (inAwardProcess)
          {
            PlayPathAnimation();
          }
          ActivatePath(true);
          break;
        }
        case LevelState.Skip:
        {
          if (!inAwardProcess)
          {
            SetNormalState(true);
            ActivatePath(true);
          }
          else
          {
            PlayPathAnimation();
          }
          // Same path handling as Completed, but only the white label is shown.
          levelInfo.SetActive(false);
          levelInfoWhite.SetActive(true);
          SetCollideEnable(true);
          break;
        }
      }
    }

    #endregion

    #region Starts.

    public void SetStarsCount(int count)
    {
      // Only counts from 0 to 3 that differ from the current count are applied.
      if (count < 0 || count > MAX_STAR_COUNT || count == _stars) return;

      _stars = count;
      Transform worldItem = transform.parent;
      for (int i = 0; i < MAX_STAR_COUNT; ++i)
      {
        // Slots are named after the parent, with the suffixes _S01, _S02 and _S03.
        string name = worldItem.name + "_S" + (i + 1).ToString("00");
        Transform obj = worldItem.FindChild(name);
        if (obj != null)
        {
          // Add delete.

          if (i < count && obj.childCount == 0)
          {
            // For count 2, slots 1 and 2 get a star if they are empty, and slot 3 loses its first
            // child.
            GameObject star = Instantiate(starItemPrefab, obj.position, obj.rotation) as GameObject;
            star.name = obj.name + "_StarItem";
            star.transform.parent = obj;
          }
          else if (i >= count && obj.childCount != 0)
          {
            Transform starItem = obj.GetChild(0);
            Destroy(starItem.gameObject);
          }
        }
      }
    }

    public int GetStarsCount()
    {
      return _stars;
    }

    #endregion

    #region Reaction to KeyBoard and TouchScreen.

    public override void OnTouchTaped(iPhoneTouch t, RaycastHit hit)
    {
      if (!MainMenuManager.instance.ControlsEnabled)
        return;

      // The flag stays set after a tap, so later taps are ignored until Unblock is called.
      if (_block) return;
      _block = true;

      // Key is the world and Value is the level, both zero-based as passed to SetLevelState.
      MainMenuManager.instance.StartGame(_levelNum.Key, _levelNum.Value);
    }

    public override void OnTouchEnded(iPhoneTouch t)
    {
      base.OnClearTouch();
    }

    #endregion

    #region Others.

    public void SetCollideEnable(bool enable)
    {
      _colliderTouch.enabled = enable;
    }

    public void Unblock()
    {
      _block = false;
    }

    #endregion
  }
}
