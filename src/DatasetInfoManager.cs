using WebCommu;

namespace ResourceManager
{
    /// <summary>
    /// The local datasets and the products that use them.
    /// </summary>
    public class DatasetInfoManager : ResourceRefInfoManager<DatasetInfo>
    {
        public DatasetInfoManager(string folder, WebCallClass webCall) : base(folder, webCall)
        {
        }

        public DatasetInfo GetDatasetInfo(string id)
        {
            return GetInfo(id);
        }

        /// <summary>
        /// Null when the local copy is not older than the server's, else a task that downloads it.
        /// </summary>
        public DatasetDownloadTask GenTask(WebFileInfo webinfo)
        {
            return NeedDownload(webinfo) ? new DatasetDownloadTask(webinfo, m_Folder, m_WebCall, RecordInfo) : null;
        }

        /// <summary>
        /// Null when a local copy exists, else the error form of the task.
        /// </summary>
        public DatasetDownloadTask GenErrorTask(string id)
        {
            return GetInfo(id) != null ? null : new DatasetDownloadTask(id);
        }
    }
}
