using System.Collections.Generic;
using WebCommu;

namespace ResourceManager
{
    /// <summary>
    /// A target's local info, with the datasets and models it depends on.
    /// </summary>
    public class TargetAssetBundleInfo : ResourceInfo
    {
        public List<string> m_DependentDataset = new List<string>();
        public List<string> m_DependentModelAssets = new List<string>();

        internal override void SetWebInfo(WebFileInfo webinfo)
        {
            base.SetWebInfo(webinfo);
            m_DependentDataset = new List<string>(webinfo.m_DependentDataset);
            m_DependentModelAssets = new List<string>(webinfo.m_DependentModelAssets);
        }
    }
}
