using System;
using System.IO;
using System.Linq;
using System.Xml;
using Assets.Scripts.Gui.Popups;
using Eon.Gui;
using UnityEngine;
using UnityEngine.StandIn;
using Popup = Assets.Scripts.Gui.Popups.Common.Popup;

namespace Game.Tests
{
    /// <summary>
    /// Placeholder views for the menu, screen and popup tests: the few objects and fields the code
    /// reads, which the game's scenes and prefabs (not in the repository) would hold.
    /// </summary>
    internal static class Views
    {
        /// <summary>
        /// Registers the prefab Prefabs/Popups/&lt;T&gt;: an inactive root with its PopupRoot child
        /// and the popup; fill sets the fields its code reads (objects under the given PopupRoot).
        /// </summary>
        public static void Popup<T>(Action<T, Transform> fill = null) where T : Popup
        {
            var go = new GameObject(typeof(T).Name);
            go.SetActive(false);
            var root = Child(go.transform, "PopupRoot");
            var popup = go.AddComponent<T>();
            if (fill != null)
                fill(popup, root);
            Engine.RegisterPrefab("Prefabs/Popups/" + typeof(T).Name, go);
        }

        public static void InfoView()
        {
            Popup<Info>((p, root) =>
            {
                p.Message = Text(root, "Message");
                Button(root, "Ok", p.gameObject, "OnOk");
            });
        }

        /// <summary>Confirm, or a subclass such as ConfirmRewarded that loads its own prefab.</summary>
        public static void ConfirmView<T>() where T : Confirm
        {
            Popup<T>((p, root) =>
            {
                p.Message = Text(root, "Message");
                p.OptionTitle = Text(root, "OptionTitle");
                p.OptionCheckbox = Button(root, "Option", p.gameObject, "OnOption");
                Button(root, "Ok", p.gameObject, "OnOk");
                Button(root, "Cancel", p.gameObject, "OnCancel");
            });
        }

        public static void WaitingView()
        {
            Popup<Waiting>((p, root) => p.Message = Text(root, "Message"));
        }

        public static void GiftView()
        {
            Popup<Gift>((p, root) =>
            {
                p.Message = Text(root, "Message");
                p.Count = Text(root, "Count");
            });
        }

        /// <summary>Settings and the Confirm and Info popups it opens.</summary>
        public static void SettingsPopups()
        {
            Popup<Settings>((p, root) =>
            {
                var go = p.gameObject;
                p.SoundButton = Button(root, "Sound", go, "OnSound");
                p.MusicButton = Button(root, "Music", go, "OnMusic");
                p.RestoreButton = Button(root, "Restore", go, "OnRestore");
                p.CreditsButton = Button(root, "Credits", go, "OnCredits");
                foreach (var handler in new[] { "OnReset", "OnLanguage", "OnScoring", "OnAchievement" })
                    Button(root, handler.Substring(2), go, handler);
                p.HeaderTextMesh = Text(root, "Header");
                p.AchButtonTextMesh = Text(root, "AchText");
                p.RestoreTextMesh = Text(root, "RestoreText");
                p.ResetTextMesh = Text(root, "ResetText");
                p.CreditsTextMesh = Text(root, "CreditsText");
                p.LangTextMesh = Text(root, "LangText");
                p.SoundTextMesh = Text(root, "SoundText");
                p.MusicTextMesh = Text(root, "MusicText");
                p.ScoresTextMesh = Text(root, "ScoresText");
            });
            ConfirmView<Confirm>();
            InfoView();
        }

        public static void GalleryView()
        {
            Popup<Gallery>((p, root) =>
            {
                p.Title = Text(root, "Title");
                p.PageNumber = Text(root, "PageNumber");
                p.StoryText = Text(root, "StoryText");
                p.PageHolder = Child(root, "PageHolder");
                p.Locked = Child(root, "Locked").gameObject;
                Button(root, "Next", p.gameObject, "OnNext");
                Button(root, "Prev", p.gameObject, "OnPrev");
            });
        }

        /// <summary>Pause with its texts and the buttons of its handlers.</summary>
        public static void PauseView()
        {
            Popup<Pause>((p, root) =>
            {
                p.WorldName = Text(root, "WorldName");
                p.LevelName = Text(root, "LevelName");
                p.SkipTitle = Text(root, "SkipTitle");
                p.SkipCount = Text(root, "SkipCount");
                p.SoundButton = Button(root, "Sound", p.gameObject, "ToggleSound");
                p.MusicButton = Button(root, "Music", p.gameObject, "ToggleMusic");
                foreach (var handler in new[] { "Resume", "Restart", "ShowMenu", "SkipLevel" })
                    Button(root, handler, p.gameObject, handler);
            });
        }

        /// <summary>Awards with the fade, the clips, fireworks, Share and Rewarded buttons and the texts that its show reads.</summary>
        public static void AwardsView()
        {
            Popup<Awards>((p, root) =>
            {
                p.FadeRenderer = Child(root, "Fade").gameObject.AddComponent<MeshRenderer>();
                p.FlyObject = Child(root, "Fly").gameObject;
                var fireworks = Child(root, "Fireworks").gameObject;
                fireworks.AddComponent<ParticleSystem>();
                p.FireworksPrefab = fireworks;
                p.StarsAnimation = Proxy(root, "Stars", "award_show", "award_sheep_01", "award_sheep_02", "award_sheep_03");
                p.FlyAnimation = Proxy(root, "FlyAnimation", "Award_fly");
                p.ShareButton = Button(root, "Share", p.gameObject, "Share");
                p.RewardedButton = Button(root, "Rewarded", p.gameObject, "ShowRewarded");
                foreach (var field in typeof(Awards).GetFields())
                    if (field.FieldType == typeof(TextMesh))
                        field.SetValue(p, Text(root, field.Name));
            });
        }

        /// <summary>The gem shop; a serialized array is empty, not null, when nothing is assigned.</summary>
        public static void PurchaseView()
        {
            Popup<Purchase>((p, root) =>
            {
                foreach (var field in typeof(Purchase).GetFields())
                    if (field.FieldType == typeof(TextMesh[]))
                        field.SetValue(p, new TextMesh[0]);
                p.shopVersions = new[] { Child(root, "Shop").gameObject, Child(root, "ShopVip").gameObject };
            });
        }

        /// <summary>An animation proxy with the clips named (art that is not in the repository: blank clips).</summary>
        public static AnimationProxy Proxy(Transform root, string name, params string[] clips)
        {
            var go = Child(root, name).gameObject;
            go.SetActive(false);
            go.AddComponent<Animation>();
            var proxy = go.AddComponent<AnimationProxy>();
            proxy.clips = clips.Select(c => new AnimationProxy.AnimClip
            {
                clip = Resources.Load<AnimationClip>(c), clipsQueue = new AnimationClip[0]
            }).ToArray();
            go.SetActive(true);
            return proxy;
        }

        public static Transform Child(Transform parent, string name)
        {
            var go = new GameObject(name);
            go.transform.parent = parent;
            return go.transform;
        }

        public static TextMesh Text(Transform parent, string name = "Text")
        {
            return Child(parent, name).gameObject.AddComponent<TextMesh>();
        }

        /// <summary>
        /// A button named name whose action invokes method on target; it has the on, off and icon
        /// children that Eon.Gui.Button looks up.
        /// </summary>
        public static Button Button(Transform parent, string name, GameObject target = null, string method = null)
        {
            var go = new GameObject(name);
            go.SetActive(false);
            go.transform.parent = parent;
            foreach (var child in new[] { "Button_OFF", "Button_ON", "Button_icon", "icon_off" })
                Child(go.transform, child);
            var button = go.AddComponent<Button>();
            button.action = new ActionSetup
            {
                target = target,
                invokeMethod = method,
                actionType = method == null ? ActionType.NONE : ActionType.TOUCH_UP
            };
            button.anchor = new AnchorSetup();
            go.SetActive(true);
            return button;
        }

        /// <summary>Presses and releases the button as InputManager does, then runs the frame that invokes its handler.</summary>
        public static void Tap(Button button)
        {
            button.OnTouchDown();
            button.OnTouchUp(true);
            Engine.Step();
        }

        /// <summary>Taps the button at path under the popup's PopupRoot.</summary>
        public static void Tap(Component popup, string path)
        {
            Tap(popup.transform.Find("PopupRoot/" + path).GetComponent<Button>());
        }

        /// <summary>Presses Back (Escape) through a live InputManager.</summary>
        public static void Back()
        {
            if (InputManager.instance == null)
                new GameObject("Input").AddComponent<InputManager>();
            Engine.PressKey(KeyCode.Escape);
            Engine.Step();
        }

        /// <summary>
        /// Ends the scene as a scene change does: every object is destroyed and gets OnDestroy, so
        /// the game's static events let go of it.
        /// </summary>
        public static void EndScene()
        {
            foreach (var t in UnityEngine.Object.FindObjectsOfType<Transform>())
                UnityEngine.Object.Destroy(t.gameObject);
            Engine.Step();
        }

        /// <summary>The first language of the data file other than English.</summary>
        public static AppLang OtherLanguage()
        {
            var doc = new XmlDocument();
            doc.Load(LocaleFile());
            foreach (XmlNode node in doc.SelectNodes("Languages_Texts/locale"))
                if (node.Attributes["name"].Value != "en")
                    return (AppLang)Enum.Parse(typeof(AppLang), node.Attributes["name"].Value);
            throw new InvalidOperationException("LocaleDB has one language");
        }

        /// <summary>The Language popup's handler that its button for lang invokes.</summary>
        public static string LanguageHandler(AppLang lang)
        {
            var names = new[] { "English", "Russian", "German", "French", "Italian", "Spanish", "Korean", "Japanese", "Chinese", "ChineseTraditional", "Turkish", "Portuguese" };
            return "On" + names[(int)lang];
        }

        private static string LocaleFile()
        {
            return Path.Combine(AppContext.BaseDirectory, "Resources", "Data", "LocaleDB.xml");
        }

        /// <summary>The English text of key.</summary>
        public static string En(string key)
        {
            return Locale("en", key);
        }

        /// <summary>The first component of type T on an active object, or null.</summary>
        public static T Find<T>() where T : UnityEngine.Object
        {
            return UnityEngine.Object.FindObjectOfType<T>();
        }

        /// <summary>The text of key in language lang, read from the data file the game loads.</summary>
        public static string Locale(string lang, string key)
        {
            var doc = new XmlDocument();
            doc.Load(LocaleFile());
            var node = doc.SelectSingleNode(string.Format("Languages_Texts/locale[@name='{0}']/string[@key='{1}']", lang, key));
            return node.Attributes["text"].Value;
        }
    }
}
