// Stand-in for Unity IAP (UnityEngine.Purchasing and .Extension): the interfaces between the store and IAPManager.
using System;
using System.Collections.Generic;
using UnityEngine.Purchasing.Extension;

namespace UnityEngine.Purchasing
{
    /// <summary>What the game implements (IAPManager) to hear from the store.</summary>
    public interface IStoreListener
    {
        void OnInitialized(IStoreController controller, IExtensionProvider extensions);
        void OnInitializeFailed(InitializationFailureReason error);
        PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e);
        void OnPurchaseFailed(Product i, PurchaseFailureReason p);
    }

    public interface IStoreController
    {
        ProductCollection products { get; }
        /// <summary>
        /// Only the product-id form is declared, while Unity IAP's controller also has
        /// InitiatePurchase overloads taking a Product or a payload.
        /// </summary>
        void InitiatePurchase(string productId);
        void ConfirmPendingPurchase(Product product);
        void FetchAdditionalProducts(HashSet<ProductDefinition> products, Action successCallback, Action<InitializationFailureReason> failCallback);
    }

    public interface IExtensionProvider
    {
        T GetExtension<T>() where T : IStoreExtension;
    }

    public interface IAppleExtensions : IStoreExtension
    {
        void RestoreTransactions(Action<bool> callback);
        void RefreshAppReceipt(Action<string> successCallback, Action errorCallback);
        void RegisterPurchaseDeferredListener(Action<Product> callback);
    }

    public interface IGooglePlayConfiguration : IStoreConfiguration
    {
        void SetPublicKey(string key);
    }
}

namespace UnityEngine.Purchasing.Extension
{
    /// <summary>
    /// Empty here, unlike Unity IAP's module, which declares Configure.
    /// </summary>
    public interface IPurchasingModule
    {
    }

    public interface IStoreExtension
    {
    }

    public interface IStoreConfiguration
    {
    }
}
