// Stand-in for Unity IAP (UnityEngine.Purchasing): the products a controller knows.
using System.Collections.Generic;

namespace UnityEngine.Purchasing
{
    /// <summary>
    /// Wraps a product array, or an empty one for null. WithID gives the first product with that
    /// definition id, or null.
    /// </summary>
    public class ProductCollection
    {
        private readonly Product[] m_Products;

        internal ProductCollection(Product[] products)
        {
            m_Products = products ?? new Product[0];
        }

        public Product[] all
        {
            get { return m_Products; }
        }

        public HashSet<Product> set
        {
            get { return new HashSet<Product>(m_Products); }
        }

        public Product WithID(string id)
        {
            foreach (Product product in m_Products)
            {
                if (product.definition.id == id)
                {
                    return product;
                }
            }
            return null;
        }
    }
}
