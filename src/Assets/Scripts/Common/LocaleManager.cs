/*
 * Loads every locale's strings from the XML text asset Data/LocaleDB, picks a current locale and
 * serves text lookups by key; the same file also schedules local notifications whose messages come
 * from those lookups. LocaleManager builds one Locale per locale node in its constructor. It then
 * selects one locale, either from the device language or from the name UserConfig restores, and
 * every later lookup goes to that locale. Each successful switch saves the name through UserConfig
 * and raises LocaleChangedEvent. Notifications lives on a persistent object, schedules a batch of
 * localized messages when the app pauses and cancels them all when it resumes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Xml;
using UnityEngine;

using Assets.Scripts.Common;
using Assets.Scripts.Common.Config;
using Assets.Scripts.Common.Etc;
using SA.IOSNative.Core;
using SA.IOSNative.NotificationServices;
using TCRandom = UnityEngine.Random;

public class LocaleManager : NonScriptableSingleton<LocaleManager>
{
    /// <summary>
    /// Holds one locale's key-to-text table, built once from a locale XML node and only read
    /// afterward.
    /// </summary>
    public class Locale
    {
        public string name { get; private set; }

        Hashtable _texts = new Hashtable();

        /// <summary>
        /// Expects a name attribute on the node and string children with key and text attributes; a
        /// missing attribute makes the indexer return null and the .Value access throw. For a
        /// repeated key the first text is kept and later ones are only logged.
        /// </summary>
        public Locale(XmlNode node)
        {
            name = node.Attributes["name"].Value;
            XmlNodeList textNodes = node.SelectNodes("string");
            string id, text;

            foreach (XmlNode textNode in textNodes)
            {
                id = textNode.Attributes["key"].Value;
                text = textNode.Attributes["text"].Value;
                if (!_texts.Contains(id))
                    _texts.Add(id, text);
                else
                    Debug.LogError("Key " + id + " was already defined!");
            }
        }

        /// <summary>
        /// An unknown key returns a readable placeholder message instead of null, so callers always
        /// get a string they can display.
        /// </summary>
        public string GetString(string key)
        {
            if (_texts.Contains(key))
            {
                return (string)_texts[key];
            }
            return "String for key \"" + key + "\" not found!";
        }
    }

    public const string RewardedConfirmation = "advertisement_offer";
    public const string RewardedEarned = "advertisement_earned";
    public const string RewardedError = "advertisement_error";
    public const string NeverShow = "never_show_again";
    public const string NeverShowStoryInGameplay = "dont_show_puzzle_story";

    /// <summary>
    /// Joined with a number (1 to 3 in Notifications.Schedule) to form keys such as
    /// LocalNotification2.
    /// </summary>
    public const string NotificationPrefix = "LocalNotification";
    /// <summary>
    /// Callers must fill {0} with string.Format before using the result as a key.
    /// </summary>
    public const string WorldCompleteCongratulation = "world{0}_congratulations";

    public const string ShareTitle = "awards_fb_title";
    public const string ShareMessage = "awards_fb_message";
    public const string ShareWorldMessage = "Facebook.World{0}Post";

    public const string PurchaseError = "error_purchase";
    public const string DownloadProgress = "download_loading";
    public const string InternetError = "internet_title";

    /// <summary>
    /// Set only by _SetLocale; CurLang and GetText read it.
    /// </summary>
    Locale _currentLocale;
    Dictionary<string, Locale> _locales = new Dictionary<string, Locale>();



    public LocaleManager()
    {
        // Resources.Load returns null for a missing asset, and the as-cast gives null for a
        // non-text asset; textAsset.text would then throw.
        TextAsset textAsset = Resources.Load("Data/LocaleDB") as TextAsset;
        byte[] byteArray = Encoding.UTF8.GetBytes(textAsset.text);
        MemoryStream ms = new MemoryStream(byteArray);
        System.Xml.XmlDocument d = new System.Xml.XmlDocument();
        d.Load(ms);

        XmlNodeList localeNodes = d.SelectNodes("Languages_Texts/locale");
        foreach (XmlNode localeNode in localeNodes)
        {
            Locale locale = new Locale(localeNode);
            // Locale names must be unique, because Dictionary.Add throws ArgumentException on a
            // repeated name.
            _locales.Add(locale.name, locale);
        }

        // On this branch the device language decides the locale and AlreadySystemLanguageSet is
        // called afterward. The else branch applies whatever name RestoreLanguage returns, and
        // _SetLocale replaces an unknown name with "en".
        if (UserConfig.NeedSetSystemlanguage())
        {
            switch (Application.systemLanguage)
            {
                case SystemLanguage.English:
                    _SetLocale("en");
                    break;
                case SystemLanguage.Russian:
                    _SetLocale("ru");
                    break;
                case SystemLanguage.German:
                    _SetLocale("de");
                    break;
                case SystemLanguage.French:
                    _SetLocale("fr");
                    break;
                case SystemLanguage.Italian:
                    _SetLocale("it");
                    break;
                case SystemLanguage.Spanish:
                    _SetLocale("es");
                    break;
                case SystemLanguage.Korean:
                    _SetLocale("ko");
                    break;
                case SystemLanguage.Japanese:
                    _SetLocale("jp");
                    break;
                case SystemLanguage.Chinese:
                    // Only a stored fullLang of exactly "zh-Hans" selects "ch"; any other value,
                    // or a missing key, falls back to "en".
                    string fullLang = PlayerPrefs.GetString("fullLang");
                    if (fullLang == "zh-Hans")
                        _SetLocale("ch");
                    else
                        _SetLocale("en");
                    break;
                case SystemLanguage.Turkish:
                    _SetLocale("tr");
                    break;
                case SystemLanguage.Portuguese:
                    _SetLocale("pt");
                    break;
                // Any device language without its own case gets English.
                default:
                    _SetLocale("en");
                    break;
            }
            UserConfig.AlreadySystemLanguageSet();
        }
        else
            _SetLocale(UserConfig.RestoreLanguage());
    }

    /// <summary>
    /// Raised after every successful switch, including the one made inside the constructor.
    /// </summary>
    public static event Action LocaleChangedEvent;

    public static void SetLocale(string name)
    {
        instance._SetLocale(name);
    }

    /// <summary>
    /// The enum member's name is used as the locale name, so AppLang members must match the name
    /// attributes in LocaleDB.
    /// </summary>
    public static void SetLocale(AppLang lang)
    {
        instance._SetLocale(lang.ToString());
    }

    /// <summary>
    /// "zh" is mapped to "zh-Hant" before lookup. A known name becomes current, is saved through
    /// UserConfig.SaveLanguage and raises LocaleChangedEvent; an unknown name logs an error and
    /// retries with "en".
    /// </summary>
    void _SetLocale(string name)
    {
        if (name == "zh")
            name = "zh-Hant";
        
        if (_locales.ContainsKey(name))
        {
            _currentLocale = _locales[name];
            UserConfig.SaveLanguage(name);
            if (LocaleChangedEvent != null)
                LocaleChangedEvent();
        }
        else
        {
            Debug.LogError("Invalid locale name = " + name);
            _SetLocale("en");
        }
    }

    /// <summary>
    /// Name of the locale chosen by the last successful switch.
    /// </summary>
    public static string CurLang { get { return instance._currentLocale.name; } }

    /// <summary>
    /// Looks only in the current locale, with no fallback to another one, so a key missing there
    /// returns Locale.GetString's placeholder text.
    /// </summary>
    public static string GetText(string key)
    {
        return instance._currentLocale.GetString(key);
    }
}

namespace Assets.Scripts.Common
{

    /// <summary>
    /// Schedules a batch of local notifications when the app goes to the background and cancels
    /// them all when it comes back, so pending reminders are cleared each time the player returns.
    /// </summary>
    public class Notifications : MonoBehaviour
    {
        /// <summary>
        /// Seconds between consecutive notifications: 259200 s is 72 hours.
        /// </summary>
        const int TIME_FROM_INSTALL = 259200;
        /// <summary>
        /// Exclusive upper bound for the int overload of TCRandom.Range, so message numbers 1 to 3
        /// are drawn.
        /// </summary>
        const int MAX_TYPES_NUMBER = 4;
        const string TITLE = "Fold the World";

        /// <summary>
        /// The component lives on its own object kept across scenes, so that it gets
        /// OnApplicationPause wherever the player is.
        /// </summary>
        public static void Init()
        {
            DontDestroyOnLoad(new GameObject("Notifications").AddComponent<Notifications>().gameObject);
        }

        static void Cancel()
        {
            UM_NotificationController.Instance.CancelAllLocalNotifications();
        }

        /// <summary>
        /// Starts from the current time pulled into the 10:00–21:59 window by LimitHours, then
        /// schedules 64 notifications spaced TIME_FROM_INSTALL seconds apart, each given as a delay
        /// from now. Example at 14:00: the first fires in 259200 s, the second in 518400 s, and so
        /// on.
        /// </summary>
        static void Schedule()
        {
            DateTime sendTime = LimitHours(DateTime.Now);
            for (int i = 1; i <= 64; i++)
            {
                sendTime = sendTime.AddSeconds(TIME_FROM_INSTALL);
                // LimitHours can move the base earlier: 23:30 becomes 21:30, so the first delay is
                // 259200 - 7200 = 252000 s.
                int seconds = (int) (sendTime - DateTime.Now).TotalSeconds;
                int index = TCRandom.Range(1, MAX_TYPES_NUMBER);

                // Each notification draws its own key, so consecutive messages can repeat.
                string message = LocaleManager.GetText(string.Format("{0}{1}", LocaleManager.NotificationPrefix, index));

                UM_NotificationController.Instance.ScheduleLocalNotification(TITLE, message, seconds);
            }
        }

        /// <summary>
        /// Moves a time into 10:00–21:59 and keeps minutes and seconds. Hours 22–23 go back to 21
        /// (23:40 becomes 21:40). Hours 0–5 go back to 21 of the previous day (03:15 minus 6 hours
        /// is 21:15). Hours 6–9 go forward to 10 (07:20 becomes 10:20). Hours 10–21 are unchanged.
        /// </summary>
        static DateTime LimitHours(DateTime date)
        {
            if (date.Hour >= 22)
            {
                date = date.AddHours(-(date.Hour - 22 + 1));
            } else if (date.Hour < 6)
            {
                date = date.AddHours(-(date.Hour + 24 - 22 + 1));

            } else if (date.Hour < 10)
            {
                date = date.AddHours(10 - date.Hour);
            }
            return date;
        }

        /// <summary>
        /// Unity passes true when the app goes to the background and false when it returns. Each
        /// return cancels all local notifications, including those scheduled at the previous pause.
        /// </summary>
        void OnApplicationPause(bool pause)
        {
            if (pause)
                Schedule();
            else
                Cancel();
        }
    }
}
