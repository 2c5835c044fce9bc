using UnityEngine.Events;
using WebCommu;

namespace ResourceManager
{
    /// <summary>
    /// Downloads a model's asset bundle into its manager's folder.
    /// </summary>
    public class ModelAssetBundleDownloadTask : ResourceDownloadTask
    {
        public ModelAssetBundleDownloadTask(WebFileInfo webinfo, string folder, WebCallClass webCall, UnityAction<WebFileInfo> recordInfo) : base(webinfo, folder, webCall, recordInfo)
        {
        }

        /// <summary>
        /// The error form: calls back a failure at once.
        /// </summary>
        public ModelAssetBundleDownloadTask(string id) : base(id)
        {
        }
    }
}
