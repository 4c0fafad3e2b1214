/*
 * Reports rewarded-video analytics. Closing the popup sends a result event and a don't-show-again
 * event, both under user-initiated or forced, plus a level-tagged result when the popup was
 * forced. A request reports whether a video was available.
 */
namespace Assets.Scripts.Common.Analytics.Events
{
	public static class Rewarded
	{
        public static void PopupClosed(bool userInitiated, bool confirmed, bool neverShow)
        {
            var type = userInitiated ? "UserInitiated" : "Forced";
            var result = confirmed ? "Yes" : "No";
            var neverShowLabel = neverShow ? "Checked" : "Unchecked";

            DesignEvent.Create("RVPopup", type)
                .Add("Result", result)
                .Send();

            DesignEvent.Create("RVPopup", type)
                .Add("Don't show again", neverShowLabel)
                .Send();

            // Only forced popups get the extra event, which carries the current 1-based config
            // level converted to a level id.
            if (userInitiated == false)
            {
                var result2 = confirmed ? "BeforeLevelResultYes" : "BeforeLevelResultNo";
                var levelId = Utils.GetLevelId(Config.LocalConfig.WorldNo - 1, Config.LocalConfig.LevelNo - 1);

                DesignEvent.Create("RVPopup", type)
                    .Add(result2, levelId)
                    .Send();
            }
        }

        public static void Request(bool haveVideo)
        {
            var result = haveVideo ? "HaveVideo" : "NoVideo";

            DesignEvent.Create("RVRequest", result)
                .Send();
        }
    }
}
