// Stand-in for Unity IAP (UnityEngine.Purchasing): the controller handed over on a successful initialization (never, here).
namespace UnityEngine.Purchasing
{
    public interface IStoreController
    {
        ProductCollection products { get; }

        void InitiatePurchase(string productId);

        void InitiatePurchase(Product product);

        void ConfirmPendingPurchase(Product product);
    }
}
