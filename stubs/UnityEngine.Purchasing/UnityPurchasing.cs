// Stand-in for Unity IAP (UnityEngine.Purchasing): the entry point; initialization always reports purchasing unavailable.
namespace UnityEngine.Purchasing
{
    public static class UnityPurchasing
    {
        public static void Initialize(IStoreListener listener, ConfigurationBuilder builder)
        {
            if (listener != null)
            {
                listener.OnInitializeFailed(InitializationFailureReason.PurchasingUnavailable);
            }
        }
    }
}
