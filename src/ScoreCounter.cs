/*
 * Measures the player's time and fold count on the current level and turns them into a score. The
 * level's target time and fold goal are read from the balance data in Awake. The clock stops while
 * a popup is open, while input is blocked or a tip is shown, during a photo frame, and once the
 * level reports Completed.
 */
using Assets.Scripts.Common.Etc;
using Assets.Scripts.Gui.Popups.Common;
using UnityEngine;

public class ScoreCounter : MonoBehaviour {
    string levelName;
    
    float playedTime;
    float levelTime;
    
    /// <summary>
    /// Starts at 1, so the fold ratio never divides by zero.
    /// </summary>
    int playerFoldCount = 1;
    int levelFoldCount = 500;
    
    GameState gameState;

    private bool _isPopup;
    private bool _isInputBlocked;

    private void Awake()  {
        levelName = Utils.CurrentLevelName();
        
        // These are unsubscribed in OnDestroy.
        PopupManager.PopupOpened += OnPopupOpened;
        PopupManager.PopupClosed += OnPopupClosed;
        GameManager.LevelCompleteEvent += OnLevelComplete;
        
        var lvlFold = Balance.instance.GetBalanceItem(levelName);
        levelTime = lvlFold.levelTime;
        levelFoldCount = lvlFold.foldGoals;
    }

    private void Update() {
        _isInputBlocked = !InputManager.instance.IsActive || InputManager.instance.IsActiveTip;
        // Compares by enum value, so Completed and every later state stop the clock.
        if ((int)gameState >= (int)GameState.Completed
            || _isPopup || _isInputBlocked || GameManager.instance.IsPhotoFrame) return;
        playedTime += Time.deltaTime;
    }

    void OnDestroy() {
        GameManager.LevelCompleteEvent -= OnLevelComplete;
        PopupManager.PopupOpened -= OnPopupOpened;
        PopupManager.PopupClosed -= OnPopupClosed;
    }

    public void IncreaseMoveCount() {
        this.playerFoldCount ++;
    }

    public int LevelResultTimeScore {
        get {
            var levelCompleted = gameState == GameState.Completed;
            if (!levelCompleted) return 0;
            // Example: a target of 60 s played in 120 s gives 400 * sqrt(0.5) = 282. Faster play
            // scores above 400.
            return (int)(400 * Mathf.Sqrt(levelTime / playedTime));
        }
    }

    public int LevelResultFoldScore {
        get {
            var levelCompleted = gameState == GameState.Completed;
            if (!levelCompleted)
                return 0;
            // Example: a goal of 10 folds reached in 40 gives 400 * 0.5 = 200.
            return (int)(400 * Mathf.Sqrt(levelFoldCount / (float) playerFoldCount));
        }
    }   
    
    public int LevelResultTotalScore {
        get {
            return LevelResultTimeScore + LevelResultFoldScore;
        }
    }

    private void OnPopupOpened() {
        _isPopup = true;
    }

    private void OnPopupClosed() {
        // Closing one popup keeps the clock paused while another is still open.
        _isPopup = PopupManager.IsAnyPopupOpened;
    }

    void OnLevelComplete(GameState state) {
        gameState = state;
    }
}
