using WebCommu;

namespace ResourceManager
{
    /// <summary>
    /// The local targets and the products that use them.
    /// </summary>
    public class TargetAssetBundleInfoManager : ResourceRefInfoManager<TargetAssetBundleInfo>
    {
        public TargetAssetBundleInfoManager(string folder, WebCallClass webCall) : base(folder, webCall)
        {
        }

        public TargetAssetBundleInfo GetTargetAssetInfo(string id)
        {
            return GetInfo(id);
        }

        /// <summary>
        /// Null when the local copy is not older than the server's, else a task that downloads it.
        /// </summary>
        public TargetAssetDownloadTask GenTask(WebFileInfo webinfo)
        {
            return NeedDownload(webinfo) ? new TargetAssetDownloadTask(webinfo, m_Folder, m_WebCall, RecordInfo) : null;
        }

        /// <summary>
        /// Null when a local copy exists, else the error form of the task.
        /// </summary>
        public TargetAssetDownloadTask GenErrorTask(string id)
        {
            return GetInfo(id) != null ? null : new TargetAssetDownloadTask(id);
        }
    }
}
