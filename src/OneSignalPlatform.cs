/*
 * Contract for a per-platform OneSignal push back end: log levels, registration, sending, reading
 * and deleting tags, pause handling, ids, and raising a received notification from JSON. GetTags
 * and IdsAvailable return void.
 */
using System.Collections.Generic;

public interface OneSignalPlatform
{
    void SetLogLevel(OneSignal.LOG_LEVEL logLevel, OneSignal.LOG_LEVEL visualLevel);
    void RegisterForPushNotifications();
    void SendTag(string tagName, string tagValue);
    void SendTags(IDictionary<string, string> tags);
    void GetTags();
    void DeleteTag(string key);
    void DeleteTags(IList<string> keys);
    void OnApplicationPause(bool paused);
    void IdsAvailable();
    void FireNotificationReceivedEvent(string jsonString, OneSignal.NotificationReceived notificationReceived);
}
