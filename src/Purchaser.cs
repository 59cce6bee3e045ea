/*
 * Drives Unity IAP as a singleton store. InitializePurchasing registers consumable products from
 * master data and starts initialization, and OnInitialized stores the controller once the store is
 * ready. BuyProduct remembers one pending product id, payload and pair of callbacks, and
 * ProcessPurchase or OnPurchaseFailed then reports back through them. The controller fields are
 * static and the pending state is a single slot, so a new BuyProduct call replaces the callbacks
 * of any purchase still in flight.
 */
using System;
using UnityEngine;
using UnityEngine.Purchasing;

public class Purchaser : Singleton<Purchaser>, IStoreListener
{
    public bool b_Purchasing;

    /// <summary>
    /// Returns the store's localized price text. It returns an empty string when the store is not
    /// ready, the id is unknown, or the product cannot currently be bought.
    /// </summary>
    public string GetPriceWithID(string id)
    {
        if (m_StoreController != null)
        {
            Product p = m_StoreController.products.WithID(id);
            if (p != null)
            {
                if (p.availableToPurchase)
                {
                    return p.metadata.localizedPriceString;
                }
                else
                {
                    return string.Empty;
                }
            }
            else
            {
                return string.Empty;
            }
        }
        else
        {
            return string.Empty;
        }
    }
    /// <summary>
    /// Static, so a ready store is shared by every instance; IsInitialized requires both this and
    /// the extension provider to be set.
    /// </summary>
    private static IStoreController m_StoreController;          // The Unity Purchasing system.
    private static IExtensionProvider m_StoreExtensionProvider; // The store-specific Purchasing subsystems.

    private string m_PuchasingProductID;
    private string m_PuchasingPayload;
    private Action<string, string> m_PurchaseCallBack;
    private Action<string, string> m_FailedCallBack;

    /// <summary>
    /// Returns at once when already initialized. Initialization itself finishes later, in
    /// OnInitialized or OnInitializeFailed.
    /// </summary>
    public void InitializePurchasing()
    {
        if (IsInitialized())
        {
            return;
        }

        var builder = ConfigurationBuilder.Instance(StandardPurchasingModule.Instance());

        // The loop below reads the goods list from UIManager after this call, not from a value
        // returned here.
        MasterData.instance.GetListSellData("RUBY");
        foreach (SellData item in Singleton<UIManager>.instance.list_GoodsData)
        {
            // Each product is registered as consumable under its own id, with separate Google Play
            // and App Store billing codes.
            builder.AddProduct(item.productcode, ProductType.Consumable, new IDs()
            {
                {item.billing_code_android, GooglePlay.Name },
                {item.billing_code_ios,     AppleAppStore.Name}
            });
        }

        var packagelist = MasterData.instance.getPackageList();
        foreach (PackageData item in packagelist)
        {
            builder.AddProduct(item.pg_code, ProductType.Consumable, new IDs()
            {
                {item.billing_code_android, GooglePlay.Name },
                {item.billing_code_ios,     AppleAppStore.Name}
            });
        }

        UnityPurchasing.Initialize(this, builder);
    }


    private bool IsInitialized()
    {
        return m_StoreController != null && m_StoreExtensionProvider != null;
    }


    /// <summary>
    /// Stores the pending purchase before starting it, so the store callbacks can match the product
    /// id and hand back the token as the payload.
    /// </summary>
    public void BuyProduct(string _productID, string _token, Action<string, string> _purchaseCallBack, Action<string, string> _failedCallBack)
    {
        m_PuchasingProductID = _productID;
        m_PuchasingPayload = _token;
        m_PurchaseCallBack = _purchaseCallBack;
        m_FailedCallBack = _failedCallBack;

        BuyProductID(_productID);
    }

    /// <summary>
    /// Failures before the store dialog opens are reported as NotInitalized, NoProduct or
    /// NotAvailable, each with an empty detail string.
    /// </summary>
    void BuyProductID(string productId)
    {
        if (IsInitialized())
        {
            Product product = m_StoreController.products.WithID(productId);
            if (product != null && product.availableToPurchase)
            {
                m_StoreController.InitiatePurchase(product);
            }
            else
            {
                if (product == null)
                {
                    if (m_FailedCallBack != null)
                        m_FailedCallBack.Invoke("NoProduct", string.Empty);
                }
                else
                {
                    if (m_FailedCallBack != null)
                        m_FailedCallBack.Invoke("NotAvailable", string.Empty);
                }
            }
        }
        else
        {
            if (m_FailedCallBack != null)
                m_FailedCallBack.Invoke("NotInitalized", string.Empty);
        }
    }

    public void RestorePurchases()
    {
        if (!IsInitialized())
        {
            return;
        }

        // Restore runs only on Apple platforms, and its result callback does nothing.
        if (Application.platform == RuntimePlatform.IPhonePlayer ||
            Application.platform == RuntimePlatform.OSXPlayer)
        {
            var apple = m_StoreExtensionProvider.GetExtension<IAppleExtensions>();

            apple.RestoreTransactions((result) =>
            {
            });
        }
    }

    public void OnInitialized(IStoreController controller, IExtensionProvider extensions)
    {
        m_StoreController = controller;
        m_StoreExtensionProvider = extensions;
    }


    public void OnInitializeFailed(InitializationFailureReason error)
    {
    }


    /// <summary>
    /// A purchase counts as the pending one only on an exact, case-sensitive id match. Any other
    /// product, including one delivered while nothing is pending, goes to the failure callback as
    /// UnrecognizedProduct. Complete is returned either way, so Unity IAP treats the transaction as
    /// finished.
    /// </summary>
    public PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs args)
    {
        if (string.Equals(args.purchasedProduct.definition.id, m_PuchasingProductID, StringComparison.Ordinal))
        {
            if (m_PurchaseCallBack != null)
                m_PurchaseCallBack.Invoke(args.purchasedProduct.receipt, m_PuchasingPayload);
        }
        else
        {
            if (m_FailedCallBack != null)
                m_FailedCallBack.Invoke("UnrecognizedProduct", string.Empty);
        }

        return PurchaseProcessingResult.Complete;
    }


    /// <summary>
    /// The failure reason enum is passed as text in the second callback argument.
    /// </summary>
    public void OnPurchaseFailed(Product product, PurchaseFailureReason failureReason)
    {
        if (m_FailedCallBack != null)
            m_FailedCallBack.Invoke("PurchaseFailure", failureReason.ToString());
    }
}
