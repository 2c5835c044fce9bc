using UnityEngine.Events;
using WebCommu;

namespace ResourceManager
{
    /// <summary>
    /// Downloads a dataset into its manager's folder.
    /// </summary>
    public class DatasetDownloadTask : ResourceDownloadTask
    {
        public DatasetDownloadTask(WebFileInfo webinfo, string folder, WebCallClass webCall, UnityAction<WebFileInfo> recordInfo) : base(webinfo, folder, webCall, recordInfo)
        {
        }

        /// <summary>
        /// The error form: calls back a failure at once.
        /// </summary>
        public DatasetDownloadTask(string id) : base(id)
        {
        }
    }
}
