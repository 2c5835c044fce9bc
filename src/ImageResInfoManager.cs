using WebCommu;

namespace ResourceManager
{
    /// <summary>
    /// The local images.
    /// </summary>
    public class ImageResInfoManager : ResourceInfoManager<ImageResInfo>
    {
        public ImageResInfoManager(string folder, WebCallClass webCall) : base(folder, webCall)
        {
        }

        public ImageResInfo GetImgResInfo(string id)
        {
            return GetInfo(id);
        }

        /// <summary>
        /// Null when the local copy is not older than the server's, else a task that downloads it.
        /// </summary>
        public ImageResDownloadTask GenTask(WebFileInfo webinfo)
        {
            return NeedDownload(webinfo) ? new ImageResDownloadTask(webinfo, m_Folder, m_WebCall, RecordInfo) : null;
        }

        /// <summary>
        /// Null when a local copy exists, else the error form of the task.
        /// </summary>
        public ImageResDownloadTask GenErrorTask(string id)
        {
            return GetInfo(id) != null ? null : new ImageResDownloadTask(id);
        }
    }
}
