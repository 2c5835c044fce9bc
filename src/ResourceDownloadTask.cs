using System.Collections;
using System.IO;
using COREModule;
using UnityEngine;
using UnityEngine.Events;
using WebCommu;

namespace ResourceManager
{
    /// <summary>
    /// The download code of every kind: fetches the info's address, checks size and CRC, writes
    /// the file as its id into the manager's folder and records the local info there. The error
    /// form, made on an id alone, calls back a failure at once with no web call.
    /// </summary>
    public class ResourceDownloadTask : IDownloadInterf
    {
        /// <summary>
        /// The code both helpers test for.
        /// </summary>
        public const int c_DownloadOK = 17;

        private string m_ID;
        // null in the error form
        private WebFileInfo m_WebInfo;
        private string m_Folder;
        private WebCallClass m_WebCall;
        private UnityAction<WebFileInfo> m_RecordInfo;
        private WebCallResultClass m_WebCallResult;

        public ResourceDownloadTask(WebFileInfo webinfo, string folder, WebCallClass webCall, UnityAction<WebFileInfo> recordInfo)
        {
            m_ID = webinfo.m_ID;
            m_WebInfo = webinfo;
            m_Folder = folder;
            m_WebCall = webCall;
            m_RecordInfo = recordInfo;
            m_WebCallResult = new WebCallResultClass();
        }

        public ResourceDownloadTask(string id)
        {
            m_ID = id;
            m_WebCallResult = new WebCallResultClass();
        }

        public IEnumerator StartDownload(MonoBehaviour parent, MyCRCClass crc, UnityAction<int, string> callback)
        {
            if (m_WebInfo == null)
            {
                callback((int)EM_COREMODULE_RESULT.FAILED, m_ID);
                yield break;
            }

            yield return parent.StartCoroutine(m_WebCall.Request(m_WebInfo.m_URL, m_WebCallResult));

            int result = m_WebCallResult.m_Result;
            byte[] bytes = m_WebCallResult.m_Bytes;
            if (result > 0 && (bytes.Length != m_WebInfo.m_Size || !crc.CheckCRC(bytes, m_WebInfo.m_CRC)))
            {
                result = (int)EM_COREMODULE_RESULT.FAILED;
            }

            if (result > 0)
            {
                File.WriteAllBytes(Path.Combine(m_Folder, m_ID), bytes);
                m_RecordInfo(m_WebInfo);
                result = c_DownloadOK;
            }
            callback(result, m_ID);
        }

        public void AbortDownload()
        {
            m_WebCallResult.Cancel();
        }

        public void GetTaskStat(ref float progress)
        {
            progress = m_WebCallResult.GetProgress();
        }
    }
}
