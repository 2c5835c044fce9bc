using UnityEngine.Events;
using WebCommu;

namespace ResourceManager
{
    /// <summary>
    /// Downloads a video into its manager's folder.
    /// </summary>
    public class VideoAssetDownloadTask : ResourceDownloadTask
    {
        public VideoAssetDownloadTask(WebFileInfo webinfo, string folder, WebCallClass webCall, UnityAction<WebFileInfo> recordInfo) : base(webinfo, folder, webCall, recordInfo)
        {
        }

        /// <summary>
        /// The error form: calls back a failure at once.
        /// </summary>
        public VideoAssetDownloadTask(string id) : base(id)
        {
        }
    }
}
