/*
 * Describes collectable story pages. Story and PageItem hold serialized page lists keyed by
 * waypoint name. StoryItem identifies one page by world, level and page number and keeps no state
 * of its own: Collected and Seen read and write UserConfig under PageName on every access.
 */
using System;
using System.Collections.Generic;

using Assets.Scripts.Common.Config;

//публичные свойства: страницы коллекции, параметры
[Serializable]
public class Story {
    public List<PageItem> Pages;
    public Story() {
        Pages = new List<PageItem>();
    }
}
//отдельная страничка, тоже публичные свойства
[Serializable]
public class PageItem {
    public string WaypointName;
}

public class StoryItem {
    private int _world;
    private int _level;
    private int _pageNum;
    private string _wpName;

    public StoryItem(int world, int level, int pageNum, string waypoint) {
        _world = world;
        _level = level;
        _pageNum = pageNum;
        _wpName = waypoint;
    }

    public int World {
        get { return _world; }
    }

    public int Level {
        get { return _level; }
    }

    public int PageNumber {
        get { return _pageNum; }
    }

    public string WaypointName {
        get { return _wpName; }
    }

    public string PageName {
        // Built from the level name and the page number, so page 2 gives the level name followed
        // by "_page2".
        get { return string.Format("{0}_page{1}", Utils.GetLevelName(_world, _level), _pageNum); }
    }

    public bool Collected {
        get { return UserConfig.RestoreStoryPageState(PageName); }
        set { UserConfig.SaveStoryPageState(PageName, value, true); }
    }

    public bool Seen {
        get { return UserConfig.RestoreStorySeenPageState(PageName); }
        set { UserConfig.SaveStoryPageSeenState(PageName, value); }
    }
}
