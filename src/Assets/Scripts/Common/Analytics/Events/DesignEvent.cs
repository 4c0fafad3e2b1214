using System.Collections.Generic;

namespace Assets.Scripts.Common.Analytics.Events
{
    /// <summary>
    /// A GameAnalytics design event built from its parts and sent as "group:type:part:...". An event
    /// created with a null group sends nothing; a null part is sent as an empty part.
    /// </summary>
    public class DesignEvent
    {
        private readonly List<object> _parts = new List<object>();

        public static DesignEvent Create(string group, string type)
        {
            var designEvent = new DesignEvent();
            designEvent._parts.Add(group);
            designEvent._parts.Add(type);
            return designEvent;
        }

        public DesignEvent Add(params object[] parts)
        {
            _parts.AddRange(parts);
            return this;
        }

        public void Send()
        {
            if (_parts[0] == null)
                return;

            GameAnalyticsSDK.GameAnalytics.NewDesignEvent(string.Join(":", _parts));
        }

        public void Send(float value)
        {
            if (_parts[0] == null)
                return;

            GameAnalyticsSDK.GameAnalytics.NewDesignEvent(string.Join(":", _parts), value);
        }
    }
}
