using UnityEngine.Events;
using WebCommu;

namespace ResourceManager
{
    /// <summary>
    /// Downloads an image into its manager's folder.
    /// </summary>
    public class ImageResDownloadTask : ResourceDownloadTask
    {
        public ImageResDownloadTask(WebFileInfo webinfo, string folder, WebCallClass webCall, UnityAction<WebFileInfo> recordInfo) : base(webinfo, folder, webCall, recordInfo)
        {
        }

        /// <summary>
        /// The error form: calls back a failure at once.
        /// </summary>
        public ImageResDownloadTask(string id) : base(id)
        {
        }
    }
}
