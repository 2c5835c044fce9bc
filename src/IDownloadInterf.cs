using System.Collections;
using UnityEngine;
using UnityEngine.Events;

namespace ResourceManager
{
    /// <summary>
    /// One file's download. StartDownload calls back exactly once, (17, id) on success and another
    /// code otherwise.
    /// </summary>
    public interface IDownloadInterf
    {
        IEnumerator StartDownload(MonoBehaviour parent, MyCRCClass crc, UnityAction<int, string> callback);

        void AbortDownload();

        /// <summary>
        /// 0..1 of the current file.
        /// </summary>
        void GetTaskStat(ref float progress);
    }
}
