/*
 * Builds and sends the game's monetization analytics: design events for opening, acting in and
 * closing the gem and world shops, purchase-success events, and a Google Play business event for
 * store purchases. The static _shopOpenedFrom is set to Gameplay or Menu when the gem shop opens,
 * added to later gem-shop actions, and cleared when that shop closes. StorePurchased reads it to
 * pick the cart type. A purchase made while the gem shop is open counts as gemsStore, and any
 * other counts as worldsStore. Shop sources that are out of place and unknown currencies are
 * logged.
 */
using System.Linq;

namespace Assets.Scripts.Common.Analytics.Events
{
    public static class Monetization
    {
        private const string Group = "Monetization";

        /// <summary>
        /// Numbering starts at 1, so the members run from 1 to 6 and 0 matches none of them. The
        /// gameplay and menu methods each accept a different subset.
        /// </summary>
        public enum GemShopOpenedBy
        {
            Plus = 1,
            Hint,
            Teleport,
            WorldButton2,
            WorldButton3,
            WorldButton23,
        }

        /// <summary>
        /// Null until a gem shop opens, and null again after GemsShopClosed.
        /// </summary>
        private static string _shopOpenedFrom;

        public static void GemsShopOpenedFromGameplay(GemShopOpenedBy openedBy)
        {
            // Only Plus, Hint and Teleport count as gameplay sources; any other value is logged
            // and no event is sent.
            if (openedBy != GemShopOpenedBy.Plus && openedBy != GemShopOpenedBy.Hint &&
                openedBy != GemShopOpenedBy.Teleport)
            {
                UnityEngine.Debug.LogWarning("GA: gem store can't be opened from gameplay only by " +
                                             $"{GemShopOpenedBy.Plus}, {GemShopOpenedBy.Hint}, {GemShopOpenedBy.Teleport}");
                return;
            }

            var by = GetOpenedBy(openedBy);
            if (by == null)
                return;

            _shopOpenedFrom = "Gameplay";

            // Config numbers are 1-based and GetLevelId takes 0-based ones. WorldNo 2 and LevelNo
            // 6 give GetLevelId(1, 5), which yields "26".
            var world = Config.LocalConfig.WorldNo - 1;
            var level = Config.LocalConfig.LevelNo - 1;
            var levelId = Utils.GetLevelId(world, level);

            DesignEvent.Create(Group, "StoreOpened")
                .Add("GemsShop", _shopOpenedFrom, by, levelId)
                .Send();
        }

        public static void GemsShopOpenedFromMenu(GemShopOpenedBy openedBy, int world)
        {
            if (openedBy != GemShopOpenedBy.Plus && openedBy != GemShopOpenedBy.WorldButton2 &&
                openedBy != GemShopOpenedBy.WorldButton3 && openedBy != GemShopOpenedBy.WorldButton23)
            {
                UnityEngine.Debug.LogWarning("GA: gem store can be opened from menu only by " +
                                             "Plus, World2, World3, World23");
                return;
            }

            var by = GetOpenedBy(openedBy);
            if (by == null)
                return;

            _shopOpenedFrom = "Menu";

            // For Plus, the detail is the passed world number as text. For the world buttons, it
            // names the worlds offered.
            var detail = GetOpenedFromMenuDetail(openedBy, world);

            DesignEvent.Create(Group, "StoreOpened")
                .Add("GemsShop", _shopOpenedFrom, by, detail)
                .Send();
        }

        public static void SwitchedToNonPurchasedWorld(int world)
        {
            // The label reports whether the first world (index 0) is complete, and it is sent
            // alongside the world the player switched to.
            var w1Complete = Etc.NonScriptableSingleton<GameProgress>.instance.IsWorldComplete(0) ? "World1_complete" : "World1_notcomplete";

            DesignEvent.Create(Group, "StoreOpened")
                .Add("WorldsShop", world, w1Complete)
                .Send();
        }

        public static void GemsShopClosed()
        {
            DesignEvent.Create(Group, "ShopAction")
                .Add("GemsShop", _shopOpenedFrom, "Close")
                .Send();

            // Clearing the value here makes a later StorePurchased report worldsStore.
            _shopOpenedFrom = null;
        }

        public static void SwitchedFromNonPurchasedWorld()
        {
            DesignEvent.Create(Group, "ShopAction")
                .Add("WorldsShop", "Close")
                .Send();
        }

        public static void PlanToPurchaseFromGemShop(string item)
        {
            DesignEvent.Create(Group, "ShopAction")
                .Add("GemsShop", _shopOpenedFrom, item)
                .Send();
        }

        public static void PlanToPurchaseFromWorldsShop(string item, Shop.Currency currency)
        {
            var currencyOption = GetCurrencyOption(currency);
            if (currencyOption == null)
                return;

            DesignEvent.Create(Group, "ShopAction")
                .Add("WorldsShop", item, currencyOption)
                .Send();
        }

        public static void Purchased(string item, Shop.Currency currency)
        {
            // Three separate events share item and currency and differ only in parameter name and
            // sent value: launch count, global Game play time in seconds, and completed level
            // count.
            var sessionNumber = Config.UserConfig.GetLaunchCount();
            var gameDuration = (float) Etc.Singleton<Eon.TimeCounter>.instance.PlayTimeGlobal();
            var levelCompleted = Etc.NonScriptableSingleton<GameProgress>.instance.GetCompletedLevelsCount();

            var eventParam = "SessionNumber";
            CreatePurchaseEvent(item, currency, eventParam)
                .Send(sessionNumber);

            eventParam = "GameDuration";
            CreatePurchaseEvent(item, currency, eventParam)
                .Send(gameDuration);

            eventParam = "CompletedLevels";
            CreatePurchaseEvent(item, currency, eventParam)
                .Send(levelCompleted);
        }

        public static void PurchasesRestored()
        {
            DesignEvent.Create(Group, "RestorePurchases")
                .Send();
        }

        public static void StorePurchased(string storeId, string price, string currency)
        {
            // If no configured id maps to storeId, FirstOrDefault yields a default pair whose Key
            // is the enum's default value.
            var id = Config.LocalConfig.Purchases.Ids.FirstOrDefault(pair => pair.Value == storeId).Key;
            if (id == Config.LocalConfig.Purchases.Id.Invalid)
                return;

            string itemType;

            // Gem packs map to gemsPack, and world or VIP unlocks map to contentPack. Any other id
            // is logged and nothing is sent.
            switch (id)
            {
                case Config.LocalConfig.Purchases.Id.GemPackSmall:
                case Config.LocalConfig.Purchases.Id.GemPackMedium:
                case Config.LocalConfig.Purchases.Id.GemPackLarge:
                    itemType = "gemsPack";
                    break;

                case Config.LocalConfig.Purchases.Id.World2:
                case Config.LocalConfig.Purchases.Id.World3:
                case Config.LocalConfig.Purchases.Id.AllWorlds:
                case Config.LocalConfig.Purchases.Id.Vip:
                    itemType = "contentPack";
                    break;

                default:
                    UnityEngine.Debug.LogWarning($"Purchase id {id} not found");
                    return;
            }

            // A price that fails to parse leaves 0. The value is scaled by 100 and truncated to
            // int, so "1.5" is sent as 150.
            float.TryParse(price, out var priceValue);
            priceValue *= 100;

            var cartType = _shopOpenedFrom != null ? "gemsStore" : "worldsStore";

            GameAnalyticsSDK.GameAnalytics.NewBusinessEventGooglePlay(currency, (int) priceValue, itemType, storeId,
                cartType, string.Empty, string.Empty);
        }

        /// <summary>
        /// Maps a source to its label, returning null only for values outside the enum's cases,
        /// such as 0.
        /// </summary>
        private static string GetOpenedBy(GemShopOpenedBy openedBy)
        {
            switch (openedBy)
            {
                case GemShopOpenedBy.Plus:
                    return "PlusButton";
                case GemShopOpenedBy.Hint:
                    return "HintButton";
                case GemShopOpenedBy.Teleport:
                    return "TeleportButton";
                case GemShopOpenedBy.WorldButton2:
                case GemShopOpenedBy.WorldButton3:
                case GemShopOpenedBy.WorldButton23:
                    return "BuyWorldButton";
                default:
                    UnityEngine.Debug.LogWarning($"GA: gem store can't be opened by {openedBy}");
                    return null;
            }
        }

        private static string GetOpenedFromMenuDetail(GemShopOpenedBy openedBy, int world)
        {
            switch (openedBy)
            {
                case GemShopOpenedBy.Plus:
                    return world.ToString();
                case GemShopOpenedBy.WorldButton2:
                    return "World2";
                case GemShopOpenedBy.WorldButton3:
                    return "World3";
                case GemShopOpenedBy.WorldButton23:
                    return "World2+3";
                default:
                    UnityEngine.Debug.LogWarning($"GA: gem store can't be opened by {openedBy}");
                    return null;
            }
        }

        private static DesignEvent CreatePurchaseEvent(string item, Shop.Currency currency, string param)
        {
            var currencyOption = GetCurrencyOption(currency);
            if (currencyOption == null)
                return DesignEvent.Create(null, null);

            return DesignEvent.Create(Group, "PurchaseSuccess")
                .Add(item, currencyOption, param);
        }

        private static string GetCurrencyOption(Shop.Currency currency)
        {
            switch (currency)
            {
                case Shop.Currency.Money:
                    return "Money";
                case Shop.Currency.Gems:
                    return "Gems";
                default:
                    UnityEngine.Debug.LogError($"{currency} is invalid currency");
                    return null;
            }
        }
    }
}
