using System.Collections.Generic;

namespace ResourceManager
{
    /// <summary>
    /// The product catalogue its creator gives, and the set of products in use.
    /// </summary>
    public class ProductInfoManager
    {
        private Dictionary<int, ProductInfo> m_Products;

        public HashSet<int> m_RequestedProducts;

        public ProductInfoManager(Dictionary<int, ProductInfo> products)
        {
            m_Products = products;
            m_RequestedProducts = new HashSet<int>();
        }

        /// <summary>
        /// Null when the id is not in the catalogue.
        /// </summary>
        public ProductInfo GetProduct(int id)
        {
            return m_Products.GetValueOrDefault(id);
        }

        public void RequestProduct(int id)
        {
            m_RequestedProducts.Add(id);
        }

        public void ReleaseProduct(int id)
        {
            m_RequestedProducts.Remove(id);
        }
    }
}
