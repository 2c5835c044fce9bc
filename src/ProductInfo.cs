using System.Collections.Generic;

namespace ResourceManager
{
    /// <summary>
    /// One product of the catalogue: its version note and the targets it is made of.
    /// </summary>
    public class ProductInfo
    {
        public string m_VerDesc;
        public List<string> m_TargetAssets = new List<string>();
    }
}
