/*
 * Gem shop popup. On open it picks which of two shop layouts to show, based on whether the VIP
 * product is bought. It then fills every title, description, amount and price text and subscribes
 * to the seller's price and purchase events, so later changes refresh the same texts. Closed
 * reports the shop closing to analytics and removes both handlers. Button handlers request a pack
 * or VIP through Seller, log the planned and completed purchase, and play a sound one frame after
 * success; the free pack goes through a rewarded ad instead.
 */
using System.Collections;
using System.Collections.Generic;
using Assets.Scripts.Common.Analytics.Events;
using Assets.Scripts.Common.Shop;
using UnityEngine;
using Assets.Scripts.Gui.Popups.Common;
using Assets.Scripts.Common.Etc;
using Assets.Scripts.Common.PSDK;

namespace Assets.Scripts.Gui.Popups
{
    /// <summary>
    /// Popup to buy gems.
    /// </summary>
    public class Purchase : Popup
    {
        /// <summary>
        /// Index 0 is shown while VIP is not bought and index 1 once it is, so at least two entries
        /// are needed.
        /// </summary>
        public GameObject[] shopVersions;

        /// <summary>
        /// Each text slot is an array so one value is written to several meshes at once. Slots 1 to
        /// 4 are free, small, medium and VIP, and slot 1 has no price because it comes from an ad.
        /// </summary>
        public TextMesh[] textPriceOnButton2;
        public TextMesh[] textPriceOnButton3;
        public TextMesh[] textPriceOnButton4;

        public TextMesh[] textAmountOnButton1;
        public TextMesh[] textAmountOnButton2;
        public TextMesh[] textAmountOnButton3;
        public TextMesh[] textAmountOnButton4;

        public TextMesh[] textDescription1;
        public TextMesh[] textDescription2;
        public TextMesh[] textDescription3;
        public TextMesh[] textDescription4;

        public TextMesh[] textPreDescription1;
        public TextMesh[] textPreDescription2;
        public TextMesh[] textPreDescription3;
        public TextMesh[] textPreDescription4;

        public TextMesh[] textTitle1;
        public TextMesh[] textTitle2;
        public TextMesh[] textTitle3;
        public TextMesh[] textTitle4;


        public override void Opened(Dictionary<string, object> args)
        {
            // Texts are filled before subscribing, so the popup shows current data even if no
            // update event ever fires.
            UpdateShopVersion();
            UpdatePrices();
            Seller.PriceUpdated += UpdatePrices;
            Seller.PurchasesUpdated += UpdateShopVersion;
        }

        public override void Enable()
        {
            // VIP ownership is checked again whenever the popup is re-enabled, since a purchase
            // may have completed while it was inactive.
            base.Enable();
            UpdateShopVersion();
        }

        public override void Closed()
        {
            Monetization.GemsShopClosed();
            Seller.PurchasesUpdated -= UpdateShopVersion;
            Seller.PriceUpdated -= UpdatePrices;
        }

        /// <summary>
        /// Update price info from purchaseHelper.
        /// </summary>
        private void UpdatePrices()
        {
            // Counts are stored in slot order: 0 rewarded, 1 small, 2 medium, 3 VIP.
            var gems = new int[4];
            gems[0] = Seller.GetGemPackCount(GemPack.Rewarded);
            gems[1] = Seller.GetGemPackCount(GemPack.Small);
            gems[2] = Seller.GetGemPackCount(GemPack.Medium);
            gems[3] = Seller.GetGemPackCount(GemPack.Vip);

            UpdateTextOnTextMeshes(textTitle1, LocaleManager.GetText("purchase_free"));
            UpdateTextOnTextMeshes(textTitle2, LocaleManager.GetText("purchase_pack1"));
            UpdateTextOnTextMeshes(textTitle3, LocaleManager.GetText("purchase_pack2"));
            UpdateTextOnTextMeshes(textTitle4, LocaleManager.GetText("purchase_pack4"));

            var gemCurrency = LocaleManager.GetText("gem_cerrency");
            var sponsorDescription = LocaleManager.GetText("purchase_descr_sponsor");
            var allWorldsDescription = LocaleManager.GetText("purchase_descr_allworlds");

            var preDescriptionFree = LocaleManager.GetText("purchase_get_free");
            var preDescriptionBuy = LocaleManager.GetText("purchase_buy_for");

            UpdateTextOnTextMeshes(textPreDescription1, preDescriptionFree);
            UpdateTextOnTextMeshes(textPreDescription2, preDescriptionBuy);
            UpdateTextOnTextMeshes(textPreDescription3, preDescriptionBuy);
            UpdateTextOnTextMeshes(textPreDescription4, preDescriptionBuy);

            UpdateTextOnTextMeshes(textDescription1, string.Format("{0}", sponsorDescription));
            UpdateTextOnTextMeshes(textDescription2, string.Format("{0} {1}", gems[1], gemCurrency));
            UpdateTextOnTextMeshes(textDescription3, string.Format("{0} {1}", gems[2], gemCurrency));
            // The VIP slot spans two lines: the all-worlds text, then the bonus gems. For example,
            // 500 gems gives a second line of "+500" followed by the currency word.
            UpdateTextOnTextMeshes(textDescription4, string.Format("{0}\n+{1} {2}", allWorldsDescription, gems[3], gemCurrency));

            UpdateTextOnTextMeshes(textAmountOnButton1, gems[0].ToString());
            UpdateTextOnTextMeshes(textAmountOnButton2, gems[1].ToString());
            UpdateTextOnTextMeshes(textAmountOnButton3, gems[2].ToString());
            UpdateTextOnTextMeshes(textAmountOnButton4, gems[3].ToString());

            UpdateTextOnTextMeshes(textPriceOnButton2, Seller.GetGemPackStorePrice(GemPack.Small));
            UpdateTextOnTextMeshes(textPriceOnButton3, Seller.GetGemPackStorePrice(GemPack.Medium));
            UpdateTextOnTextMeshes(textPriceOnButton4, Seller.GetPrice(Product.Vip, Currency.Money));
        }

        /// <summary>
        /// Helper to improve redability of sectin with many the same actions.
        /// </summary>
        /// <param name="textMeshes">Behaviours to apply text to.</param>
        /// <param name="text">Data to set.</param>
        private static void UpdateTextOnTextMeshes(IEnumerable<TextMesh> textMeshes, string text)
        {
            foreach (var textMesh in textMeshes)
            {
                // Unassigned entries are logged and skipped so the remaining meshes still get the
                // text.
                if (textMesh == null)
                {
                    Debug.LogWarning("textMesh is null!");
                    continue;
                }
                textMesh.text = text;
            }
        }

        /// <summary>
        /// Update which shopVersion to show.
        /// </summary>
        private void UpdateShopVersion()
        {
            var bought = Seller.IsPurchased(Product.Vip);

            shopVersions[0].SetActive(!bought);
            shopVersions[1].SetActive(bought);
            // Text sizes are recomputed after the switch so the meshes in the layout that just
            // became active are scaled too.
            Singleton<TextMeshScallerManager>.instance.UpdateTextSizeMulti();
        }

        /// <summary>
        /// Start purchashing a gem pack.
        /// </summary>
        /// <param name="pack">Gem pack to buy.</param>
        private void RequestGems(GemPack pack)
        {
            // The enum name forms the analytics id; for example, GemPack.Small gives
            // "GemPackSmall". The same id is sent when planning and after success.
            var packName = string.Format("GemPack{0}", pack);
            Monetization.PlanToPurchaseFromGemShop(packName);
            // Only the success flag is used; the callback's integer argument is ignored. On
            // failure an error popup is shown and no purchased event is sent.
            Seller.RequestGems(pack, delegate(bool success, int _)
            {
                if (!success)
                {
                    Utils.ShowInfoPopop("error_purchase");
                    return;
                }
                Monetization.Purchased(packName, Currency.Money);
                // The purchase sound is deferred to the next frame through a coroutine run on this
                // popup.
                StartCoroutine(Utils.ExecInNextFrame(delegate { SoundManager.PlaySound("purchase", false); }));
            });
        }

        /// <summary>
        /// Called by event from ui element.
        /// </summary>
        private void GetFreePack()
        {
            // Nothing is granted here; this only shows the ad, or an error popup when none is
            // ready.
            if (!Assets.Scripts.Common.PSDK.Rewarded.IsReady(true))
            {
                Utils.ShowInfoPopop("advertisement_error");
                return;
            }

            Assets.Scripts.Common.PSDK.Rewarded.Show(true, false);
        }

        /// <summary>
        /// Called by event from ui element.
        /// </summary>
        private void BuySmallPack()
        {
            RequestGems(GemPack.Small);
        }

        /// <summary>
        /// Called by event from ui element.
        /// </summary>
        private void BuyMediumPack()
        {
            RequestGems(GemPack.Medium);
        }

        /// <summary>
        /// Called by event from ui element.
        /// </summary>
        private void BuyLargePack()
        {
            RequestGems(GemPack.Large);
        }

        /// <summary>
        /// Called by event from ui element.
        /// </summary>
        private void BuyVip()
        {
            // VIP goes through Seller.Buy with money as currency, and analytics uses the product
            // name for both the plan and the purchased event.
            Monetization.PlanToPurchaseFromGemShop(Product.Vip.ToString());
            Seller.Buy(Product.Vip, Currency.Money, delegate(Product product, Currency currency, bool success)
            {
                if (!success)
                {
                    Utils.ShowInfoPopop("error_purchase");
                    return;
                }
                Monetization.Purchased(product.ToString(), currency);
                StartCoroutine(Utils.ExecInNextFrame(delegate { SoundManager.PlaySound("purchase", false); }));
            });
        }
    }
}
