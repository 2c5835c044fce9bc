using WebCommu;
using UnityJsonInterface;

namespace ResourceManager
{
    /// <summary>
    /// The local videos and the products that use them.
    /// </summary>
    public class VideoAssetFileInfoManager : ResourceRefInfoManager<VideoAssetFileInfo>
    {
        public VideoAssetFileInfoManager(string folder, WebCallClass webCall) : base(folder, webCall)
        {
        }

        public VideoAssetFileInfo GetVideoAssetInfo(string id)
        {
            return GetInfo(id);
        }

        /// <summary>
        /// Null when the local copy is not older than the server's, else a task that downloads it.
        /// The JSON wrapper is taken as the callers hand it in and left unused: a video is a plain
        /// file, written whole as the server sends it.
        /// </summary>
        public VideoAssetDownloadTask GenTask(WebFileInfo webinfo, JsonInterface json)
        {
            return NeedDownload(webinfo) ? new VideoAssetDownloadTask(webinfo, m_Folder, m_WebCall, RecordInfo) : null;
        }

        /// <summary>
        /// Null when a local copy exists, else the error form of the task.
        /// </summary>
        public VideoAssetDownloadTask GenErrorTask(string id)
        {
            return GetInfo(id) != null ? null : new VideoAssetDownloadTask(id);
        }
    }
}
