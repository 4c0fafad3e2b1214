/*
 * Holds a fixed, process-wide table of story pages and answers queries about it. Each entry ties a
 * world, a level and a waypoint name to a page number, and carries Collected and Seen flags that
 * are changed on the shared items themselves, so every query here reads whatever flags were set
 * last. Lookups scan the whole list in order. The text and page lookups keep scanning after a hit,
 * so when several entries match, the last one wins. Page text comes from LocaleManager under a key
 * built from world, level and page number.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Assets.Scripts.Common;
using Assets.Scripts.Common.Etc;

using UnityEngine;

public static class StoryContainer
{
    /// <summary>
    /// The list is built once, when the class is first used, and is the single shared store;
    /// nothing here adds or removes entries after that. Entries are grouped by their first
    /// argument, 1 to 3. Within each group the third argument counts up from 1 (to 53, 53 and 50),
    /// which is what lets GetText(world, page) find one entry per page. The same waypoint string
    /// can appear under different levels, such as waypoint3_3 in two world 1 levels, so lookups
    /// must match on level too.
    /// </summary>
    private static List<StoryItem> _storyList = new List<StoryItem>(){

		new StoryItem(1,1,1,"waypoint2_10"),
        new StoryItem(1,2,2,"waypoint1_5"),
        new StoryItem(1,2,3,"waypoint3_3"),
        new StoryItem(1,3,4,"waypoint3_2"),
        new StoryItem(1,3,5,"waypoint4_23"),
        new StoryItem(1,4,6,"waypoint2_12"),
        new StoryItem(1,4,7,"waypoint3_5"),
        new StoryItem(1,4,8,"waypoint4_5"),
        new StoryItem(1,5,9,"waypoint6_4"),
        new StoryItem(1,5,10,"waypoint7_3"),
        new StoryItem(1,5,11,"waypoint8_8"),
        new StoryItem(1,6,12,"waypoint5_3"),
        new StoryItem(1,6,13,"waypoint8_2"),
        new StoryItem(1,6,14,"waypoint11_4"),
        new StoryItem(1,7,15,"waypoint2_11"),
        new StoryItem(1,7,16,"waypoint4_8"),
        new StoryItem(1,8,17,"waypoint3_6"),
        new StoryItem(1,8,18,"waypoint4_6"),
        new StoryItem(1,8,19,"waypoint7_5"),
        new StoryItem(1,9,20,"waypoint3_3"),
        new StoryItem(1,9,21,"waypoint5_3"),
        new StoryItem(1,9,22,"waypoint7_2"),
        new StoryItem(1,9,23,"waypoint10_2"),
        new StoryItem(1,9,24,"waypoint13_3"),
        new StoryItem(1,10,25,"waypoint6_6"),
        new StoryItem(1,10,26,"waypoint15_b_4"),
        new StoryItem(1,11,27,"waypoint5_8"),
        new StoryItem(1,11,28,"waypoint9_5"),
        new StoryItem(1,11,29,"waypoint11_6"),
        new StoryItem(1,12,30,"waypoint4_5"),
        new StoryItem(1,12,31,"waypoint5_6"),
        new StoryItem(1,12,32,"waypoint7_5"),
        new StoryItem(1,13,33,"waypoint4_3"),
        new StoryItem(1,13,34,"waypoint13_5"),
        new StoryItem(1,14,35,"waypoint3_4"),
        new StoryItem(1,14,36,"waypoint9_3"),
        new StoryItem(1,14,37,"waypoint13_10"),
        new StoryItem(1,15,38,"waypoint5_6"),
        new StoryItem(1,15,39,"waypoint7_17"),
        new StoryItem(1,16,40,"waypoint6_9"),
        new StoryItem(1,16,41,"waypoint9_3"),
        new StoryItem(1,17,42,"waypoint4_10"),
        new StoryItem(1,17,43,"waypoint9_7"),
        new StoryItem(1,17,44,"waypoint20_13"),
        new StoryItem(1,18,45,"waypoint3_4"),
        new StoryItem(1,18,46,"waypoint8_14"),
        new StoryItem(1,18,47,"waypoint14_3"),
        new StoryItem(1,19,48,"waypoint8_13"),
        new StoryItem(1,19,49,"waypoint11_10"),
        new StoryItem(1,19,50,"waypoint18_3"),
        new StoryItem(1,20,51,"waypoint5_3"),
        new StoryItem(1,20,52,"waypoint8_3"),
        new StoryItem(1,20,53,"waypoint17_5"),
		
		new StoryItem(2,1,1,"waypoint1_11"),
        new StoryItem(2,1,2,"waypoint6_21"),
        new StoryItem(2,2,3,"waypoint3_2"),
        new StoryItem(2,2,4,"waypoint7_7"),
        new StoryItem(2,2,5,"waypoint11_4"),
        new StoryItem(2,3,6,"waypoint4_10"),
        new StoryItem(2,3,7,"waypoint10_4"),
        new StoryItem(2,3,8,"waypoint17_3"),
        new StoryItem(2,4,9,"waypoint4_7"),
        new StoryItem(2,4,10,"waypoint14_12"),
        new StoryItem(2,5,11,"waypoint1_9"),
        new StoryItem(2,5,12,"waypoint9_5"),
        new StoryItem(2,5,13,"waypoint14_4"),
        new StoryItem(2,6,14,"waypoint3_12"),
        new StoryItem(2,6,15,"waypoint6_19"),
        new StoryItem(2,7,16,"waypoint3_11"),
        new StoryItem(2,7,17,"waypoint19_3"),
        new StoryItem(2,7,18,"waypoint25_11"),
        new StoryItem(2,7,19,"waypoint26_3"),
        new StoryItem(2,8,20,"waypoint4_5"),
        new StoryItem(2,8,21,"waypoint6_8"),
        new StoryItem(2,8,22,"waypoint16_6"),
        new StoryItem(2,9,23,"waypoint4_2"),
        new StoryItem(2,9,24,"waypoint10_5"),
        new StoryItem(2,9,25,"waypoint18_8"),
        new StoryItem(2,9,26,"waypoint20_16"),
        new StoryItem(2,10,27,"waypoint3_18"),
        new StoryItem(2,10,28,"waypoint16_9"),
        new StoryItem(2,11,29,"waypoint4_14"),
        new StoryItem(2,11,30,"waypoint10_10"),
        new StoryItem(2,11,31,"waypoint16_5"),
        new StoryItem(2,12,32,"waypoint3_6"),
        new StoryItem(2,12,33,"waypoint14_9"),
        new StoryItem(2,13,34,"waypoint8_6"),
        new StoryItem(2,13,35,"waypoint17_3"),
        new StoryItem(2,13,36,"waypoint23_9"),
        new StoryItem(2,14,37,"waypoint10_28"),
        new StoryItem(2,15,38,"waypoint4_6"),
        new StoryItem(2,15,39,"waypoint11_11"),
        new StoryItem(2,15,40,"waypoint15_2"),
        new StoryItem(2,15,41,"waypoint33_10"),
        new StoryItem(2,16,42,"waypoint10_21"),
        new StoryItem(2,16,43,"waypoint15_11"),
        new StoryItem(2,17,44,"waypoint5_5"),
        new StoryItem(2,17,45,"waypoint13_8"),
        new StoryItem(2,18,46,"waypoint5_3"),
        new StoryItem(2,18,47,"waypoint8_18"),
        new StoryItem(2,18,48,"waypoint12_4"),
        new StoryItem(2,18,49,"waypoint18_8"),
        new StoryItem(2,19,50,"waypoint4_4"),
        new StoryItem(2,19,51,"waypoint6_4"),
        new StoryItem(2,19,52,"waypoint12_7"),
        new StoryItem(2,20,53,"waypoint13_10"),
		
		new StoryItem(3,1,1,"waypoint4_2"),
        new StoryItem(3,1,2,"waypoint6_b_4"),
        new StoryItem(3,2,3,"waypoint4_3"),
        new StoryItem(3,2,4,"waypoint6_11"),
        new StoryItem(3,3,5,"waypoint12_4"),
        new StoryItem(3,4,6,"waypoint2_10"),
        new StoryItem(3,4,7,"waypoint18_8"),
        new StoryItem(3,4,8,"waypoint24_8"),
        new StoryItem(3,5,9,"waypoint3_4"),
        new StoryItem(3,5,10,"waypoint6_7"),
        new StoryItem(3,5,11,"waypoint12_5"),
        new StoryItem(3,6,12,"waypoint8_4"),
        new StoryItem(3,6,13,"waypoint12_6"),
        new StoryItem(3,6,14,"waypoint20_1"),
        new StoryItem(3,7,15,"waypoint5_12"),
        new StoryItem(3,7,16,"waypoint14_8"),
        new StoryItem(3,7,17,"waypoint21_19"),
        new StoryItem(3,8,18,"waypoint7_4"),
        new StoryItem(3,8,19,"waypoint15_6"),
        new StoryItem(3,9,20,"waypoint9_13"),
        new StoryItem(3,9,21,"waypoint19_4"),
        new StoryItem(3,10,22,"waypoint6_6"),
        new StoryItem(3,10,23,"waypoint13_27"),
        new StoryItem(3,10,24,"waypoint23_11"),
        new StoryItem(3,11,25,"waypoint10_4"),
        new StoryItem(3,11,26,"waypoint14_3"),
        new StoryItem(3,11,27,"waypoint22_13"),
        new StoryItem(3,12,28,"waypoint5_9"),
        new StoryItem(3,12,29,"waypoint15_8"),
        new StoryItem(3,13,30,"waypoint6_2"),
        new StoryItem(3,13,31,"waypoint14_4"),
        new StoryItem(3,13,32,"waypoint23_3"),
        new StoryItem(3,14,33,"waypoint8_7"),
        new StoryItem(3,14,34,"waypoint12_9"),
        new StoryItem(3,14,35,"waypoint22_6"),
        new StoryItem(3,15,36,"waypoint6_4"),
        new StoryItem(3,15,37,"waypoint20_7"),
        new StoryItem(3,16,38,"waypoint6_9"),
        new StoryItem(3,16,39,"waypoint23_5"),
        new StoryItem(3,16,40,"waypoint30_4"),
        new StoryItem(3,17,41,"waypoint5_2"),
        new StoryItem(3,17,42,"waypoint12_2"),
        new StoryItem(3,17,43,"waypoint17_5"),
        new StoryItem(3,18,44,"waypoint6_10"),
        new StoryItem(3,18,45,"waypoint15_5"),
        new StoryItem(3,18,46,"waypoint28_9"),
        new StoryItem(3,19,47,"waypoint5_6"),
        new StoryItem(3,19,48,"waypoint10_4"),
        new StoryItem(3,19,49,"waypoint24_6"),
        new StoryItem(3,20,50,"waypoint29_5")

	};

    /// <summary>
    /// Gives the same result as GetText for the given world, level and waypoint; it only forwards
    /// the call.
    /// </summary>
    public static string GetStoryPage(int world, int level, Waypoint waypoint)
    {
        return GetText(world, level, waypoint);
    }

    /// <summary>
    /// Matches on PageName only. List.Find returns null when no entry has that name, so callers
    /// must check the result before using it.
    /// </summary>
    public static StoryItem StoryItemByName(string pageName)
    {
        return _storyList.Find(x => x.PageName == pageName);
    }

    /// <summary>
    /// Returns the live backing list, not a copy. Changing an item's flags through it changes what
    /// every count and lookup here reports.
    /// </summary>
    public static List<StoryItem> StoryList
    {
        get
        {
            return _storyList;
        }
    }

    /// <summary>
    /// Counts every entry for the level, collected or not; for world 1, level 9 that is 5.
    /// </summary>
    public static int StoryItemsCountForLevel(int world, int level)
    {
        return _storyList.Count(s => s.World == world && s.Level == level);
    }

    /// <summary>
    /// Counts the level's entries whose Collected flag is true. Set against
    /// StoryItemsCountForLevel, it gives progress such as 2 of 5.
    /// </summary>
    public static int CollectedStoryItemsCountForLevel(int world, int level)
    {
        return _storyList.Count(s => s.World == world && s.Level == level && s.Collected == true);
    }

    /// <summary>
    /// Counts all entries in the world across its levels, for example 53 for world 1.
    /// </summary>
    public static int StoryItemsCountForWorld(int world)
    {
        return _storyList.Count(s => s.World == world);
    }

    public static int CollectedStoryItemsCountForWorld(int world)
    {
        return _storyList.Count(s => s.World == world && s.Collected == true);
    }

    /// <summary>
    /// Compares the world's total with its collected count, so the result is true only when every
    /// entry in the world is collected. A world number with no entries gives 0 == 0 and returns
    /// true.
    /// </summary>
    public static bool StoryCompleteForWorld(int world)
    {
        int count = _storyList.Count(s => s.World == world);
        int countCol = _storyList.Count(s => s.World == world && s.Collected == true);

        return count == countCol;
    }

	/// <summary>
	/// World, level and waypoint name must all match an entry that is collected. A waypoint with no
	/// entry at that level returns false rather than failing.
	/// </summary>
	public static bool IsStoryItemCollected(int world, int level, string waypointName){
      return _storyList.Any(x => x.World == world && x.Level == level && x.WaypointName == waypointName && x.Collected == true);
    }
	
	public static int StoryItemsCount(){
      return _storyList.Count;
	}
	
	public static int CollectedStoryItemsCount(){
      // Counts collected entries across all worlds; StoryItemsCount gives the matching total of
      // 156.
      return _storyList.Count(s => s.Collected == true);
	}
	
	public static string GetText(int world, int level, Waypoint waypoint){

        // Returned unchanged when no entry matches the world, level and waypoint name.
        string text = "not story";
        foreach (var item in _storyList)
        {
            // waypoint.name is read only for entries whose world and level already match, because
            // && stops early. There is no break, so a later match would overwrite an earlier one.
            if (item.World == world && item.Level == level &&
        		item.WaypointName == waypoint.name)
            {
                // Builds the localization key from the matched entry; the world 1, level 5, page
                // 10 entry gives story_1_5_10.
                text = LocaleManager.GetText(String.Format("story_{0}_{1}_{2}", item.World, item.Level, item.PageNumber));
            }
        }

        return text;
	}

    /// <summary>
    /// Finds the page by world and page number alone and takes the level from the matched entry.
    /// Because page numbers differ within each world, world 2, page 20 resolves to the key
    /// story_2_8_20.
    /// </summary>
    public static string GetText(int world, int page)
    {
        string text = "not story";
        foreach (var item in _storyList)
        {
            if (item.World == world  &&
                item.PageNumber == page)
            {
                text = LocaleManager.GetText(String.Format("story_{0}_{1}_{2}", item.World, item.Level, item.PageNumber));
            }
        }

        return text;
    }

    /// <summary>
    /// Returns a new list holding every entry of the world in table order. The caller can reorder
    /// or shrink it without touching the shared store, though the items inside are the same shared
    /// objects.
    /// </summary>
    public static List<StoryItem> GetPageToWorld(int worldIndex)
    {

        var result = _storyList.FindAll(
        delegate(StoryItem item)
        {
            return item.World == worldIndex;
        }
        );

        return result;
    }
	
	/// <summary>
	/// Collects waypoint names for a world and level in table order. World 1, level 9 yields five
	/// names, and an unknown level yields an empty list.
	/// </summary>
	public static List<string> GetWaypointForPage(int world, int level){
      List<string> result = new List<string>();
      foreach (var item in _storyList)
      {
          if (item.World == world && item.Level == level)
          {
              result.Add(item.WaypointName);
          }
      }
      return result;
	}

	public static string GetPageName(int world, int level, string waypoint){
      // Returned when no entry matches the world, level and waypoint name.
      string pageName = "unknow";
       foreach (var item in _storyList)
       {
           if (item.World == world && item.Level == level &&
       		item.WaypointName == waypoint)
           {
               // Joins Utils.GetLevelName's result for the world and level with _page and the
               // entry's page number.
               pageName = string.Format("{0}_page{1}", Utils.GetLevelName(world, level), item.PageNumber);
           }
       }

       return pageName;
	}
	
	public static int GetPageIndex(int world, int level, Waypoint waypoint){
      // -1 means the waypoint has no story page at this world and level. Page numbers found in the
      // table are all 1 or more, so -1 cannot be mistaken for a real page.
      int pageIndex = -1;
      foreach (var item in _storyList)
      {
		  // As in GetText, the last matching entry in the list wins.
		  if (item.World == world && item.Level == level &&
      		item.WaypointName == waypoint.name){
		  	  pageIndex = item.PageNumber;
          }
      }
      return pageIndex;
	}

    /// <summary>
    /// Clears both Collected and Seen on every entry, returning the whole table to its starting
    /// state in memory.
    /// </summary>
    public static void ResetStoryItemsCollectedStatus()
    {
        foreach (StoryItem itm in StoryList)
        {
            itm.Collected = false;
            itm.Seen = false;
        }
    }

    /// <summary>
    /// Marks every entry collected but leaves each Seen flag as it was.
    /// </summary>
    public static void UnlockAllStoryItems()
    {
        foreach (StoryItem itm in StoryList)
        {
            itm.Collected = true;
        }

        for (var tWorld = 0; tWorld < 3; tWorld++) {
            Singleton<Achievements>.instance.UpdateStoryCompleteAchievement(tWorld);
        }
    }
}
