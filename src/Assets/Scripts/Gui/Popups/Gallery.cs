using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.Common.Etc;
using Assets.Scripts.Gui.Popups.Common;
using Assets.Scripts.MainMenu;
using Assets.Scripts.Managers;
using UnityEngine;

namespace Assets.Scripts.Gui.Popups
{
    /// <summary>
    /// Story pages of one world, shown one at a time. args need "World" (one-based) and "Page"
    /// (one-based) as boxed ints and "InGame" as a boxed bool. The caller fades the screen out
    /// before opening; closing fades it back in and resumes the level or the menu.
    /// </summary>
    public class Gallery : Popup
    {
        public const string WorldArgument = "World";
        public const string PageArgument = "Page";
        public const string InGameArgument = "InGame";

        public TextMesh Title;
        public TextMesh PageNumber;
        public TextMesh StoryText;

        /// <summary>
        /// The shown page's art is placed here.
        /// </summary>
        public Transform PageHolder;

        /// <summary>
        /// Shown instead of the art while the page is not collected.
        /// </summary>
        public GameObject Locked;

        private int _world;
        private int _page;
        private bool _inGame;
        private List<StoryItem> _items;
        private IEnumerable<GameObject> _pages;
        private GameObject _pageObject;

        public override void Opened(Dictionary<string, object> args)
        {
            _world = (int) args[WorldArgument];
            _page = (int) args[PageArgument];
            _inGame = (bool) args[InGameArgument];
            // The world's items are in page order, so page N is item N - 1.
            _items = StoryContainer.GetPageToWorld(_world);

            var worldName = LocaleManager.GetText(string.Format("world_name{0}", _world));
            Title.text = string.Format("{0} {1}", worldName, LocaleManager.GetText("world"));

            // The pages come back lazily, so only the art of a page that is shown gets loaded.
            ResourceManager.GetGalleryPages(_world, _items.Select(item => item.PageName), new GameObjectListCallbacks
            {
                OnLoad = pages =>
                {
                    _pages = pages;
                    ShowPage();
                }
            });
        }

        public void OnNext()
        {
            // Paging wraps around at both ends.
            _page = _page < _items.Count ? _page + 1 : 1;
            ShowPage();
        }

        public void OnPrev()
        {
            _page = _page > 1 ? _page - 1 : _items.Count;
            ShowPage();
        }

        public void OnClose()
        {
            Close();
            if (_inGame)
            {
                Singleton<ModernUI>.instance.StartFade(false, Singleton<GameManager>.instance.OnResume);
            }
            else
            {
                Singleton<ModernUI>.instance.StartFade(false, Singleton<MainMenuManager>.instance.OnResume);
            }
        }

        protected override void Back()
        {
            OnClose();
        }

        private void ShowPage()
        {
            if (_pageObject != null)
            {
                Destroy(_pageObject);
            }

            var item = _items[_page - 1];
            PageNumber.text = string.Format("{0}/{1}", _page, _items.Count);
            Locked.SetActive(!item.Collected);
            if (!item.Collected)
            {
                StoryText.text = string.Empty;
                return;
            }

            StoryText.text = StoryContainer.GetText(_world, _page);
            _pageObject = Instantiate(_pages.ElementAt(_page - 1)) as GameObject;
            _pageObject.transform.parent = PageHolder;
            _pageObject.transform.localPosition = Vector3.zero;
            item.Seen = true;
        }
    }
}
