using System.Collections.Generic;
using WebCommu;

namespace ResourceManager
{
    /// <summary>
    /// A local info manager that also keeps which products use each of its resources.
    /// </summary>
    public class ResourceRefInfoManager<TInfo> : ResourceInfoManager<TInfo> where TInfo : ResourceInfo, new()
    {
        // resource id to the ids of the products that use it
        public Dictionary<string, HashSet<int>> m_ProductRefs;

        public ResourceRefInfoManager(string folder, WebCallClass webCall) : base(folder, webCall)
        {
            m_ProductRefs = new Dictionary<string, HashSet<int>>();
        }

        public void AddRef(string id, int productId)
        {
            if (!m_ProductRefs.ContainsKey(id))
            {
                m_ProductRefs.Add(id, new HashSet<int>());
            }
            m_ProductRefs[id].Add(productId);
        }

        /// <summary>
        /// Drops the product from every resource; resources no product uses lose their entry, and
        /// no file is deleted.
        /// </summary>
        public void DecRef(int productId)
        {
            foreach (string id in new List<string>(m_ProductRefs.Keys))
            {
                m_ProductRefs[id].Remove(productId);
                if (m_ProductRefs[id].Count == 0)
                {
                    m_ProductRefs.Remove(id);
                }
            }
        }
    }
}
