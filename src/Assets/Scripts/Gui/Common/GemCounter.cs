using System;
using Assets.Scripts.Common.Shop;
using UnityEngine;

namespace Assets.Scripts.Gui.Common
{
    /// <summary>
    /// Gem balance widget. It follows Seller.GemsUpdated, and its "+" button asks for the gem shop
    /// through the static AddButtonClickedEvent, which the game and menu screens both handle.
    /// </summary>
    public class GemCounter : MonoBehaviour
    {
        public static event Action AddButtonClickedEvent;

        public TextMesh countText;

        public void SetGemCount(int count)
        {
            countText.text = count.ToString();
        }

        public void Show()
        {
            gameObject.SetActive(true);
        }

        public void Hide()
        {
            gameObject.SetActive(false);
        }

        private void Awake()
        {
            SetGemCount(Seller.GetGems());
            Seller.GemsUpdated += OnGemsUpdated;
        }

        private void OnDestroy()
        {
            Seller.GemsUpdated -= OnGemsUpdated;
        }

        /// <summary>
        /// The event carries the change, so the balance itself is read again.
        /// </summary>
        private void OnGemsUpdated(int change)
        {
            SetGemCount(Seller.GetGems());
        }

        /// <summary>
        /// Called by name by the "+" button's action.
        /// </summary>
        private void OnAddButton()
        {
            if (AddButtonClickedEvent != null)
                AddButtonClickedEvent();
        }
    }
}
