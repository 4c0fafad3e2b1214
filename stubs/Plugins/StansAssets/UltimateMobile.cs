// Stand-in for Stan's Assets' Ultimate Mobile (UltimateMobileSettings, UM_InAppPurchaseManager,
// UM_GameServiceManager, UM_NotificationController, UM_ShareUtility and their result types),
// written from the game's calls. Billing connects but answers unpaid unless a test says otherwise;
// no sign-in is made; what the game asks for is recorded in public static lists and logged.
using System;
using System.Collections;
using System.Collections.Generic;
using Assets.Scripts.Common.Config;
using UnityEngine;

/// <summary>
/// The plugin's settings asset. Its products are the game's store ids (LocalConfig.Purchases.Ids,
/// the same id on Android); only the gem packs are consumable. One leaderboard is configured.
/// </summary>
public class UltimateMobileSettings
{
    private static UltimateMobileSettings _instance;

    public List<UM_InAppProduct> InAppProducts = new List<UM_InAppProduct>();
    public List<UM_Leaderboard> Leaderboards = new List<UM_Leaderboard> { new UM_Leaderboard() };

    public static UltimateMobileSettings Instance
    {
        get
        {
            if (_instance != null)
            {
                return _instance;
            }
            _instance = new UltimateMobileSettings();
            foreach (KeyValuePair<LocalConfig.Purchases.Id, string> pair in LocalConfig.Purchases.Ids)
            {
                _instance.InAppProducts.Add(new UM_InAppProduct
                {
                    id = pair.Value,
                    AndroidId = pair.Value,
                    IsConsumable = pair.Key.ToString().StartsWith("GemPack")
                });
            }
            return _instance;
        }
    }
}

/// <summary>A store product. The stand-in store quotes no prices, so they stay null.</summary>
public class UM_InAppProduct
{
    public string id { get; set; }
    public string AndroidId { get; set; }
    public bool IsConsumable { get; set; }
    public string ActualPrice { get; private set; }
    public string LocalizedPrice { get; private set; }
    public string CurrencyCode { get; private set; }

    /// <summary>The stand-in's template carries no price, so nothing changes.</summary>
    public void SetTemplate(GoogleProductTemplate template)
    {
    }
}

public class UM_Leaderboard
{
}

public class UM_BaseResult
{
    public bool IsSucceeded { get; set; }
}

public class UM_BillingConnectionResult
{
    public bool isSuccess;
    public string message;
}

public class UM_PurchaseResult
{
    public bool isSuccess;
    public UM_InAppProduct product;
}

/// <summary>
/// Connecting succeeds one frame after Init (the Android product list is retrieved first); a
/// purchase fails and nothing is owned, unless a test calls StandInPayNext or StandInSetOwned.
/// Results arrive one frame after the request, as the store answers later.
/// </summary>
public class UM_InAppPurchaseManager : SA_Singleton<UM_InAppPurchaseManager>
{
    internal static readonly HashSet<string> Owned = new HashSet<string>();
    private static bool _payNext;
    private bool _connected;

    public static event Action<UM_PurchaseResult> OnPurchaseFlowFinishedAction = delegate { };
    public static event Action<UM_BaseResult> OnPurchasesRestoreFinishedAction = delegate { };
    public static event Action<UM_BillingConnectionResult> OnBillingConnectFinishedAction = delegate { };

    /// <summary>For tests only (the game never calls it): the store reports the product as owned, or not.</summary>
    public static void StandInSetOwned(string productId, bool owned = true)
    {
        if (owned)
        {
            Owned.Add(productId);
        }
        else
        {
            Owned.Remove(productId);
        }
    }

    /// <summary>For tests only (the game never calls it): the next purchase is paid, or not.</summary>
    public static void StandInPayNext(bool pays = true)
    {
        _payNext = pays;
    }

    public bool IsPurchasingAvailable
    {
        get { return _connected; }
    }

    public void Init()
    {
        StartCoroutine(NextFrame(() =>
        {
            _connected = true;
            Debug.Log("UM billing: connected");
            AndroidInAppPurchaseManager.instance.RetrieveProducDetails();
            OnBillingConnectFinishedAction(new UM_BillingConnectionResult { isSuccess = true, message = "Connected" });
        }));
    }

    public bool IsProductPurchased(string id)
    {
        return Owned.Contains(id);
    }

    public void Purchase(string productId)
    {
        UM_InAppProduct product = UltimateMobileSettings.Instance.InAppProducts.Find(p => p.id == productId)
            ?? new UM_InAppProduct { id = productId };
        bool paid = _payNext;
        _payNext = false;
        if (paid && !product.IsConsumable)
        {
            Owned.Add(productId);
        }
        Debug.Log("UM billing: purchase " + productId + (paid ? " paid" : " failed"));
        StartCoroutine(NextFrame(() => OnPurchaseFlowFinishedAction(new UM_PurchaseResult { isSuccess = paid, product = product })));
    }

    /// <summary>Each owned product comes back as a successful purchase, then the restore finishes.</summary>
    public void RestorePurchases()
    {
        Debug.Log("UM billing: restore, " + Owned.Count + " owned");
        StartCoroutine(NextFrame(() =>
        {
            foreach (UM_InAppProduct product in UltimateMobileSettings.Instance.InAppProducts)
            {
                if (Owned.Contains(product.id))
                {
                    OnPurchaseFlowFinishedAction(new UM_PurchaseResult { isSuccess = true, product = product });
                }
            }
            OnPurchasesRestoreFinishedAction(new UM_BaseResult { IsSucceeded = _connected });
        }));
    }

    private static IEnumerator NextFrame(Action action)
    {
        yield return null;
        action();
    }
}

/// <summary>
/// No sign-in is made: the player stays disconnected unless a test calls StandInSignIn. Requests
/// are recorded.
/// </summary>
public class UM_GameServiceManager : SA_Singleton<UM_GameServiceManager>
{
    public static readonly List<string> UnlockedAchievements = new List<string>();
    public static readonly List<long> SubmittedScores = new List<long>();
    /// <summary>The native screens the game asked for: "Achievements" or "Leaderboard".</summary>
    public static readonly List<string> ShownUI = new List<string>();

    private UM_ConnectionState _connectionState = UM_ConnectionState.DISCONNECTED;

    public static event Action OnPlayerConnected = delegate { };
    public static event Action OnPlayerDisconnected = delegate { };

    /// <summary>For tests only (the game never calls it): the player is signed in.</summary>
    public static void StandInSignIn()
    {
        instance._connectionState = UM_ConnectionState.CONNECTED;
        OnPlayerConnected();
    }

    public UM_ConnectionState ConnectionSate
    {
        get { return _connectionState; }
    }

    public void Connect()
    {
        Debug.Log("UM game services: connect asked, no sign-in is made");
    }

    public void UnlockAchievement(string id)
    {
        UnlockedAchievements.Add(id);
        Debug.Log("UM game services: achievement unlocked " + id);
    }

    public void ResetAchievements()
    {
        UnlockedAchievements.Clear();
        Debug.Log("UM game services: achievements reset");
    }

    public void SubmitScore(UM_Leaderboard leaderboard, long score)
    {
        SubmittedScores.Add(score);
        Debug.Log("UM game services: score submitted " + score);
    }

    public void ShowAchievementsUI()
    {
        ShownUI.Add("Achievements");
        Debug.Log("UM game services: achievements UI");
    }

    public void ShowLeaderBoardUI(UM_Leaderboard leaderboard)
    {
        ShownUI.Add("Leaderboard");
        Debug.Log("UM game services: leaderboard UI");
    }
}

/// <summary>Keeps the scheduled local notifications; cancelling all empties the list.</summary>
public class UM_NotificationController : SA_Singleton<UM_NotificationController>
{
    public static readonly List<(int id, string title, string message, int seconds)> ScheduledNotifications =
        new List<(int id, string title, string message, int seconds)>();
    private static int _lastId;

    public int ScheduleLocalNotification(string title, string msg, int seconds)
    {
        _lastId++;
        ScheduledNotifications.Add((_lastId, title, msg, seconds));
        Debug.Log(string.Format("UM notifications: #{0} '{1}' in {2} s", _lastId, title, seconds));
        return _lastId;
    }

    public void CancelAllLocalNotifications()
    {
        ScheduledNotifications.Clear();
        Debug.Log("UM notifications: all cancelled");
    }
}

public static class UM_ShareUtility
{
    public static readonly List<(string subject, string body, string recipients)> SentMails =
        new List<(string subject, string body, string recipients)>();
    public static readonly List<(string caption, string message, Texture2D texture)> SharedMedia =
        new List<(string caption, string message, Texture2D texture)>();

    public static void SendMail(string subject, string body, string recipients)
    {
        SentMails.Add((subject, body, recipients));
        Debug.Log("UM share: mail to " + recipients + ": " + subject);
    }

    public static void ShareMedia(string caption, string message, Texture2D texture)
    {
        SharedMedia.Add((caption, message, texture));
        Debug.Log("UM share: " + caption + ": " + message);
    }
}
