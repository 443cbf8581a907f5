/*
 * Connects the game to Unity IAP for one consumable product, the super offer. Init registers it
 * and starts initialisation; the store answers through OnInitialized or OnInitializeFailed, which
 * set IsShopAvailable. BuyConsumable works only after OnInitialized has stored the controller, and
 * a paid purchase comes back through ProcessPurchase, which updates BaseProfile and calls
 * GameController.BuyOffer.
 */
using UnityEngine;
using UnityEngine.Purchasing;

public class Purchaser : MonoBehaviour, IStoreListener
{
    public const string SuperOfferId = "com.selrarel.cats.evolution.superoffer";

    /// <summary>
    /// True once the store has answered OnInitialized.
    /// </summary>
    public static bool IsShopAvailable;

    public GameController GameController;

    /// <summary>
    /// Null until OnInitialized; Init and BuyConsumable both test it.
    /// </summary>
    private IStoreController _storeController;

    public void Init()
    {
        if (_storeController != null)
        {
            return;
        }

        // Cleared first so the shop reads as unavailable until the store answers.
        IsShopAvailable = false;
        var builder = ConfigurationBuilder.Instance(StandardPurchasingModule.Instance());
        builder.AddProduct(SuperOfferId, ProductType.Consumable);
        UnityPurchasing.Initialize(this, builder);
    }

    public void BuyConsumable(string id)
    {
        if (_storeController == null)
        {
            Debug.Log("BuyConsumable: the store is not initialised, " + id + " not bought");
            return;
        }

        Debug.Log("BuyConsumable: purchasing " + id);
        _storeController.InitiatePurchase(id);
    }

    public void OnInitialized(IStoreController controller, IExtensionProvider extensions)
    {
        Debug.Log("Purchaser: store initialised");
        _storeController = controller;
        IsShopAvailable = true;
    }

    public void OnInitializeFailed(InitializationFailureReason error)
    {
        Debug.Log("Purchaser: store initialisation failed: " + error);
        IsShopAvailable = false;
    }

    /// <summary>
    /// Grants a paid product. The special offer is marked bought and no longer active.
    /// </summary>
    public PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e)
    {
        var id = e.purchasedProduct.definition.id;
        if (id == SuperOfferId)
        {
            Debug.Log("Purchaser: special offer bought");
            // OfferActive 0 is what OfferTimer.ActiveOffer reads as false.
            BaseProfile.instance.OfferBuy = 1;
            BaseProfile.instance.OfferActive = 0;
            GameController.BuyOffer();
        }
        else
        {
            Debug.Log("Purchaser: unknown product paid: " + id);
        }
        // Complete is returned for unknown ids as well, telling the store the purchase is finished
        // so it is not delivered again.
        return PurchaseProcessingResult.Complete;
    }

    public void OnPurchaseFailed(Product product, PurchaseFailureReason reason)
    {
        Debug.Log("Purchaser: purchase of " + product.definition.id + " failed: " + reason);
    }
}
