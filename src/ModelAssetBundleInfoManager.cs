using WebCommu;

namespace ResourceManager
{
    /// <summary>
    /// The local models and the products that use them.
    /// </summary>
    public class ModelAssetBundleInfoManager : ResourceRefInfoManager<ModelAssetBundleInfo>
    {
        public ModelAssetBundleInfoManager(string folder, WebCallClass webCall) : base(folder, webCall)
        {
        }

        public ModelAssetBundleInfo GetModelAssetInfo(string id)
        {
            return GetInfo(id);
        }

        /// <summary>
        /// Null when the local copy is not older than the server's, else a task that downloads it.
        /// </summary>
        public ModelAssetBundleDownloadTask GenTask(WebFileInfo webinfo)
        {
            return NeedDownload(webinfo) ? new ModelAssetBundleDownloadTask(webinfo, m_Folder, m_WebCall, RecordInfo) : null;
        }

        /// <summary>
        /// Null when a local copy exists, else the error form of the task.
        /// </summary>
        public ModelAssetBundleDownloadTask GenErrorTask(string id)
        {
            return GetInfo(id) != null ? null : new ModelAssetBundleDownloadTask(id);
        }
    }
}
