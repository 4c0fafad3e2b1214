/*
 * Keeps one result for each level in 3 worlds of 20 levels each, tracks the current world and
 * level, and persists both through UserConfig. Setup must run before anything that reads
 * _progress. CompleteLevel merges a new result with the stored one, saves it, checks the
 * achievements and sends the total score. Score, the skip count and the achievement check read
 * saved results from UserConfig, not this array, so they see only what has already been saved.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.Common;
using Assets.Scripts.Common.Config;
using Assets.Scripts.Common.Etc;
using Assets.Scripts.MainMenu;
using UnityEngine;
using Eon;

public class GameProgress : NonScriptableSingleton<GameProgress> {

    /// <summary>
    /// Indexed [world][level]. It is null until Setup runs.
    /// </summary>
    private LevelResult[][] _progress;

    /// <summary>
    /// Key is the world, Value is the level.
    /// </summary>
    private KeyValuePair<int, int> _currentLevelNum;

    /// <summary>
    /// Minimum scores for one, two and three stars; StarCount needs a score strictly above each.
    /// </summary>
    private static readonly int[] _starScore = new[] {200, 300, 400};
    public KeyValuePair<int, int> CurrentLevelNum {
        get { return _currentLevelNum; }
        set { _currentLevelNum = value; }
    }

    public LevelResult CurrentLevelResult {
        // Throws when the stored current level is outside 3x20 or Setup has not run.
        get { return _progress[_currentLevelNum.Key][_currentLevelNum.Value]; }
    }

    /// <summary>
    /// The sizes 3 and 20 are also hard-coded in other methods, so they must change together.
    /// </summary>
    public void Setup() {
        _progress = new LevelResult[3][];
        for(int i = 0; i < _progress.Length; i++) {
            _progress[i] = new LevelResult[20];
            for(int j = 0; j < _progress[i].Length; j++) {
                _progress[i][j] = UserConfig.RestoreLevelResult(i,j);
            }
        }
        _currentLevelNum = UserConfig.RestoreCurrentLevel();
    }

    /// <summary>
    /// Clears every level to Initial and makes 0,0 current. It refreshes the main menu when one
    /// exists and resets the tutorial and rate flags. Requires Setup first.
    /// </summary>
    public void Reset() {

        InitProgress();
        UserConfig.SaveScrollShow(false);
        SetCurrentLevel(0, 0);

        if(MainMenuManager.instance != null) {
            MainMenuManager.instance.ResetCurrentWorld();
            MainMenuManager.instance.UpdateProgress();
        }

        UserConfig.SaveTutorialComplete("3_2", false, true);
        UserConfig.SaveTutorialComplete("4_1", false, true);
        UserConfig.SaveRateState(false);

    }

    private void InitProgress() {
        for(int i = 0; i < _progress.Length; i++) {
            for(int j = 0; j < _progress[i].Length; j++) {
                _progress[i][j] = LevelResult.Initial;
                UserConfig.SaveLevelResult(i,j,LevelResult.Initial);
            }
        }
    }

    //for testing!!!
    public void Unlock() {
        // Marks every level Completed with score 77 and saves each one.
        var lr = new LevelResult() {
            levelState = LevelState.Completed,
            score = 77
        };
        for(int i = 0; i < _progress.Length; i++) {
            for(int j = 0; j < _progress[i].Length; j++) {
                _progress[i][j] = lr;
                UserConfig.SaveLevelResult(i,j,_progress[i][j]);
            }
        }
    }

    public LevelResult[] GetWorldProgress(int worldNum) {
        // Returns the live array, so writes through it change progress without saving.
        return _progress[worldNum];
    }

    public void SetLevelResult(int world, int level, LevelResult lr) {
        // Indices out of range are ignored. The result is not saved.
        if(world < 3 && level < 20 && world >= 0 && level >= 0) {
            _progress[world][level] = lr;
        }
    }

    /// <summary>
    /// Returns the first level whose state orders below Skip. If the world's states run Completed,
    /// Completed, Opened, the answer is 2. A world with none, or a negative world, gives -1; a
    /// world of 3 or more throws.
    /// </summary>
    public int GetOpenLevelForWorld(int world) {
        if (world < 0) return -1;

        int result = -1;
        for(int i = 0; i < 20; i++) {
            if(_progress[world][i].levelState < LevelState.Skip) {
                result = i;
                break;
            }
        }
        return result;
    }

    public int GetCompletedLevelsCount() {
        return _progress.SelectMany(res=>res).Count(res=>res.levelState == LevelState.Completed);
    }

    public bool IsWorldComplete(int world) {
        return GetWorldProgress(world).All(result=>result.levelState==LevelState.Completed);
    }

    public LevelResult MergeLevelResults(LevelResult resultOne, LevelResult resultTwo) {
        // A new result whose state does not order above Opened leaves the old result
        // unchanged.
        var passed = resultTwo.levelState > LevelState.Opened;
        // State and score are each the larger of the two. skip follows whichever state won, and
        // the old one on a tie. Example: old Completed with 500 and new Completed with 300 merge
        // to Completed with 500.
        var result = new LevelResult() {
            levelState = resultTwo.levelState > resultOne.levelState ? resultTwo.levelState : resultOne.levelState,
            score = resultTwo.score > resultOne.score ? resultTwo.score : resultOne.score,
            skip = resultTwo.levelState > resultOne.levelState ? resultTwo.levelState == LevelState.Skip : resultOne.levelState == LevelState.Skip
        };

        return passed ? result : resultOne;
    }

    /// <summary>
    /// return LevelResult from string such as "2,200"
    /// where 2 is state, and 200 is score
    /// </summary>
    public static LevelResult LevelResultFromString(string lResString) {
        // Null input throws. Fewer than two parts gives state 0 and score 0; extra parts are
        // ignored. A part that fails to parse becomes 0, because TryParse sets its out value to 0.
        var ss = lResString.Split(',');
        var state = 0;
        var score = 0;
        if(ss.Length >= 2) {
            if(!int.TryParse(ss[0], out state)) {
                Debug.LogError("failed to parse levelresult string: " + lResString);
            }
            if(!int.TryParse(ss[1], out score)) {
                Debug.LogError("failed to parse levelresult string: " + lResString);
            }
        }
        return new LevelResult {
            levelState = (LevelState)state, score = score
        };
    }

    /// <summary>
    /// convert LevelResult to string such as "2,200"
    /// where 2 is state, and 200 is score
    /// </summary>
    public static string LevelResultToString(LevelResult levelRes) {
        // skip is not written, and LevelResultFromString never sets it.
        return string.Format("{0},{1}", (int) levelRes.levelState, levelRes.score);
    }

    public void SetCurrentLevel(int world, int level) {
        _currentLevelNum = new KeyValuePair<int, int>(world, level);
        // Saved at once, so Setup restores this level next time.
        UserConfig.SaveCurrentLevel(_currentLevelNum);
    }

    public int StarCount() {
        var world = _currentLevelNum.Key;
        var level = _currentLevelNum.Value;

        return StarCount(_progress[world][level].score);
    }

    /// <summary>
    /// Checks the thresholds from highest to lowest: 350 gives 2, 401 gives 3, and exactly 200
    /// gives 0.
    /// </summary>
    public static int StarCount(float score) {

        var result = 0;
        for (var j = _starScore.Length; j > 0; j--) {
            if (score > _starScore[j - 1]) {
                return j;
            }
        }
        return result;
    }

    /// <summary>
    /// Builds a key from each story item's level name and page number, and counts the pages whose
    /// saved state is true.
    /// </summary>
    public int StoryPagesUnlockedCount() {

        var result = 0;
        foreach (var storyItem in StoryContainer.StoryList) {
            var key = string.Format("{0}_page{1}", Utils.GetLevelName(storyItem.World, storyItem.Level),
                                storyItem.PageNumber);
            var val = UserConfig.RestoreStoryPageState(key);
            if (val) {
                result++;
            }
        }

        return result;
    }

    /// <summary>
    /// Same keys as StoryPagesUnlockedCount, counting the saved seen state instead.
    /// </summary>
    public int StoryPagesSeenCount() {

        var result = 0;
        foreach (var storyItem in StoryContainer.StoryList) {
            var key = string.Format("{0}_page{1}", Utils.GetLevelName(storyItem.World, storyItem.Level),
                                storyItem.PageNumber);
            var val = UserConfig.RestoreStorySeenPageState(key);
            if (val) {
                result++;
            }
        }

        return result;
    }

    /// <summary>
    /// Counts saved results from UserConfig, not _progress.
    /// </summary>
    public int GetSkippedLevelsCount() {
        int skippedLevelsCount = 0;
        List<LevelResult> levelResults = new List<LevelResult>();
        for(int i = 0; i < 3; i++) {
            for(int j = 0; j < 20; j++) {
                LevelResult lr = UserConfig.RestoreLevelResult(i, j);
                levelResults.Add(lr);
            }
        }

        skippedLevelsCount = levelResults.Count(s => s.levelState == LevelState.Skip);
        return skippedLevelsCount;
    }

    /// <summary>
    /// The allowance is 2 skips. The result goes negative once more than 2 levels are skipped.
    /// </summary>
    public int GetAvaliableSkips() {
        int totalSkipsConst = 2;
        return totalSkipsConst - GetSkippedLevelsCount();
    }

    void CompleteLevel(int world, int level, int score, bool skip = false, bool showAward = true) {
        var newResult = new LevelResult() {
            levelState = skip ? LevelState.Skip : LevelState.Completed,
            score = score,
            skip = skip
        };

        var oldResult = _progress[world][level];
        var resultLevel = MergeLevelResults(oldResult, newResult);

        // The award flag and current level are saved only when the merged result is Completed and
        // the old state ordered below Skip, so finishing an already skipped level shows no award.
        if(resultLevel.levelState == LevelState.Completed && oldResult.levelState < LevelState.Skip) {
            UserConfig.SaveLevelAwardNeedToShow(showAward, world, level);
            UserConfig.SaveCurrentLevel(new KeyValuePair<int, int>(world, level));
        }
        _progress[world][level] = resultLevel;
        // Must be saved before the achievement check and score send, since both read UserConfig.
        UserConfig.SaveLevelResult(world, level, resultLevel);
        CheckCompleteAchievement();

        SendScore();
    }

    public void CompleteLevel(string levelName, int score, bool skip = false, bool showAward = true) {
        int world;
        int level;
        // A name that does not resolve to a level is ignored.
        if(Utils.GetLevelByName(levelName, out world, out level)) {
            CompleteLevel(world, level, score, skip, showAward);
        }
    }

    public void CompleteCurrentLevel(int score, bool skip = false) {
        var world = _currentLevelNum.Key;
        var level = _currentLevelNum.Value;

        CompleteLevel(world, level, score, skip);
    }

    public void ResetAwardFlag() {
        UserConfig.SaveLevelAwardNeedToShow(false);
    }

    /// <summary>
    /// Grants a world achievement for each world whose 20 saved levels are all at least Completed.
    /// The points award needs every one of the 60 levels to score 500 or more. It runs after every
    /// completion, so it grants again each time.
    /// </summary>
    void CheckCompleteAchievement() {
        bool gotAward = true;
        for(int i = 0; i < 3; i++) {
            bool thisWorldIsDone = true;
            for(int j = 0; j < 20; j++) {
                var result = UserConfig.RestoreLevelResult(i, j);
                if(result.score < 500) {
                    gotAward = false;
                }
                if(result.levelState < LevelState.Completed) {
                    thisWorldIsDone = false;
                }
            }
            if(thisWorldIsDone) {
                Singleton<Achievements>.instance.TakeWorldOpened(i);
            }
        }
        if(gotAward) {
            Singleton<Achievements>.instance.TakeBagOfPoints();
        }
    }

    private static void SendScore() {
        GameServices.SendScore(Score);
    }

    /// <summary>
    /// Sum of the saved scores of all 60 levels.
    /// </summary>
    public static int Score {
        get {
            int result = 0;
            for(int i = 0; i < 3; i++) {
                for(int j = 0; j < 20; j++) {
                    var levleRes = UserConfig.RestoreLevelResult(i, j);
                    result += levleRes.score;
                }
            }
            return result;
        }
    }
}
