// Stand-in for Unity IAP (UnityEngine.Purchasing): the list of products to register; store configurations answer blank.
using System.Collections.Generic;

namespace UnityEngine.Purchasing
{
    /// <summary>
    /// Keeps product definitions in a set. Unlike Unity IAP, where the per-store IDs set each
    /// store's id, AddProduct ignores them, so the store-specific id is always the plain id.
    /// </summary>
    public class ConfigurationBuilder
    {
        private readonly HashSet<ProductDefinition> m_Products = new HashSet<ProductDefinition>();

        internal ConfigurationBuilder()
        {
        }

        public HashSet<ProductDefinition> products
        {
            get { return m_Products; }
        }

        public ConfigurationBuilder AddProduct(string id, ProductType type)
        {
            m_Products.Add(new ProductDefinition(id, type));
            return this;
        }

        public ConfigurationBuilder AddProduct(string id, ProductType type, IDs storeIDs)
        {
            m_Products.Add(new ProductDefinition(id, type));
            return this;
        }

        public T Configure<T>() where T : IStoreConfiguration
        {
            object blank = new BlankConfiguration();
            return blank is T ? (T)blank : default(T);
        }

        private class BlankConfiguration : IAppleConfiguration
        {
            public string appReceipt
            {
                get { return string.Empty; }
            }

            public bool canMakePayments
            {
                get { return false; }
            }
        }
    }
}
