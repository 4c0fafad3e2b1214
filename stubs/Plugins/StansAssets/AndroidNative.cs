// Stand-in for Stan's Assets' Android Native (AndroidInAppPurchaseManager, AndroidInventory,
// BillingResult, GoogleProductTemplate, ImmersiveMode), written from the game's calls. The
// inventory lists the settings' products and owns only what a test marked with
// UM_InAppPurchaseManager.StandInSetOwned.
using System;
using UnityEngine;

public class AndroidInAppPurchaseManager : SA_Singleton<AndroidInAppPurchaseManager>
{
    private readonly AndroidInventory _inventory = new AndroidInventory();

    public static event Action<BillingResult> ActionRetrieveProducsFinished = delegate { };

    public AndroidInventory Inventory
    {
        get { return _inventory; }
    }

    /// <summary>Raised by the Ultimate Mobile connection once billing is connected.</summary>
    internal void RetrieveProducDetails()
    {
        ActionRetrieveProducsFinished(new BillingResult(true, "Products retrieved"));
    }
}

public class AndroidInventory
{
    public GoogleProductTemplate GetProductDetails(string SKU)
    {
        return UltimateMobileSettings.Instance.InAppProducts.Exists(p => p.AndroidId == SKU) ? new GoogleProductTemplate() : null;
    }

    public bool IsProductPurchased(string SKU)
    {
        return UM_InAppPurchaseManager.Owned.Contains(SKU);
    }
}

public class BillingResult
{
    public BillingResult(bool isSuccess, string message)
    {
        this.isSuccess = isSuccess;
        this.message = message;
    }

    public bool isSuccess { get; private set; }
    public string message { get; private set; }
}

public class GoogleProductTemplate
{
}

public class ImmersiveMode : SA_Singleton<ImmersiveMode>
{
    /// <summary>There is no system UI to hide here.</summary>
    public void EnableImmersiveMode()
    {
    }
}
