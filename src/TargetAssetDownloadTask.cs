using UnityEngine.Events;
using WebCommu;

namespace ResourceManager
{
    /// <summary>
    /// Downloads a target's asset bundle into its manager's folder.
    /// </summary>
    public class TargetAssetDownloadTask : ResourceDownloadTask
    {
        public TargetAssetDownloadTask(WebFileInfo webinfo, string folder, WebCallClass webCall, UnityAction<WebFileInfo> recordInfo) : base(webinfo, folder, webCall, recordInfo)
        {
        }

        /// <summary>
        /// The error form: calls back a failure at once.
        /// </summary>
        public TargetAssetDownloadTask(string id) : base(id)
        {
        }
    }
}
