// Stand-in for Unity IAP (UnityEngine.Purchasing): store-specific extensions and configurations.
using System;

namespace UnityEngine.Purchasing
{
    /// <summary>
    /// Declares marker interfaces for store extensions and configurations, plus Apple's receipt,
    /// payment and restore members.
    /// </summary>
    public interface IStoreExtension
    {
    }

    public interface IStoreConfiguration
    {
    }

    public interface IExtensionProvider
    {
        T GetExtension<T>() where T : IStoreExtension;
    }

    public interface IAppleExtensions : IStoreExtension
    {
        void RegisterPurchaseDeferredListener(Action<Product> callback);

        void RestoreTransactions(Action<bool> callback);

        void RefreshAppReceipt(Action<string> successCallback, Action errorCallback);
    }

    public interface IAppleConfiguration : IStoreConfiguration
    {
        string appReceipt { get; }

        bool canMakePayments { get; }
    }
}
