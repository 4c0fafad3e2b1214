/*
 * Loads per-level targets, a fold goal and a time, from the Resources XML asset Data/BalanceDB
 * into a map keyed by level name, and serves them by name with a fallback.
 */
using System.Collections.Generic;
using Assets.Scripts.Common.Etc;
using UnityEngine;

public class LevelBalanceItem
{
    public int foldGoals;
    public int levelTime;

    public LevelBalanceItem(int time, int folds)
    {
        levelTime = time;
        foldGoals = folds;
    }
}

public class Balance : NonScriptableSingleton<Balance>
{
    public struct LevelBalanceItemProxy
    {
        public string name;
        public int folds;
        public int time;
    }

    private Dictionary<string,LevelBalanceItem> _levelBalance = new Dictionary<string, LevelBalanceItem>();

    public void Setup()
    {
        TextAsset file = Resources.Load("Data/BalanceDB") as TextAsset;
        if (file != null)
        {
            List<LevelBalanceItemProxy> list = FileEditor.LoadFromXml<List<LevelBalanceItemProxy>>(file);
            foreach (LevelBalanceItemProxy item in list)
            {
                // Add throws on a repeated level name. Because the map is never cleared, a second
                // Setup call would also throw on the first name.
                _levelBalance.Add(item.name, new LevelBalanceItem(item.time, item.folds));
            }
        }
        else
        {
            Debug.Log("Wrong balance path!");
        }
    }

    public LevelBalanceItem GetBalanceItem(string levelName)
    {
        if (_levelBalance.ContainsKey(levelName))
        {
            return _levelBalance[levelName];
        }
        else
        {
            // Unknown or unloaded levels get a fresh item with time 60 and fold goal 500,
            // following the constructor's time-then-folds order.
            return new LevelBalanceItem(60, 500);
        }
    }
}
