using System.Collections.Generic;
using WebCommu;

namespace ResourceManager
{
    /// <summary>
    /// A model's local info, with the videos it depends on.
    /// </summary>
    public class ModelAssetBundleInfo : ResourceInfo
    {
        public List<string> m_DependentVideoAssets = new List<string>();

        internal override void SetWebInfo(WebFileInfo webinfo)
        {
            base.SetWebInfo(webinfo);
            m_DependentVideoAssets = new List<string>(webinfo.m_DependentVideoAssets);
        }
    }
}
