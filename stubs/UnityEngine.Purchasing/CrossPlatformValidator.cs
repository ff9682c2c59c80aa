// Stand-in for Unity IAP (UnityEngine.Purchasing.Security): the local receipt validator.
namespace UnityEngine.Purchasing.Security
{
    public class CrossPlatformValidator
    {
        public CrossPlatformValidator(byte[] googlePublicKey, byte[] appleRootCert, string appBundleId)
        {
        }
    }
}
