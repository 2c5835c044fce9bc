using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using COREModule;
using Newtonsoft.Json;
using UnityEngine.Events;
using UnityJsonInterface;

namespace WebCommu
{
    /// <summary>
    /// The resource server's info query: the records of the asked ids for one platform.
    /// </summary>
    public static class GetFileInfoClass
    {
        public static IEnumerator GetFileInfos(int plat, HashSet<string> ids, UnityAction<int, string, List<WebFileInfo>> callback, WebCallClass webCall, JsonInterface json)
        {
            return GetFileInfos(plat, ids, callback, new WebCallResultClass(), webCall, json);
        }

        /// <summary>
        /// Calls back exactly once: the server's status, message and records on success, a
        /// negative EM_COREMODULE_RESULT and an empty list when the call failed or was cancelled.
        /// Ids the server lacks are left out of the list.
        /// </summary>
        public static IEnumerator GetFileInfos(int plat, HashSet<string> ids, UnityAction<int, string, List<WebFileInfo>> callback, WebCallResultClass result, WebCallClass webCall, JsonInterface json)
        {
            StringBuilder address = new StringBuilder("info?plat=" + plat);
            foreach (string id in ids)
            {
                address.Append("&id=").Append(Uri.EscapeDataString(id));
            }

            IEnumerator request = webCall.Request(address.ToString(), result);
            while (request.MoveNext())
            {
                yield return request.Current;
            }

            FileInfoAnswer answer = null;
            if (result.m_Result > 0)
            {
                try
                {
                    answer = json.ToObject<FileInfoAnswer>(Encoding.UTF8.GetString(result.m_Bytes));
                }
                catch (JsonException)
                {
                    answer = null;
                }
            }

            if (answer == null)
            {
                // the call failed or was cancelled, or its answer was not an info answer
                callback(result.m_Result < 0 ? result.m_Result : (int)EM_COREMODULE_RESULT.FAILED, "", new List<WebFileInfo>());
            }
            else
            {
                callback(answer.m_Status, answer.m_Message, answer.m_Status > 0 && answer.m_Files != null ? answer.m_Files : new List<WebFileInfo>());
            }
        }

        // the answer's shape, filled by the JSON reader
#pragma warning disable 0649
        private class FileInfoAnswer
        {
            public int m_Status;
            public string m_Message;
            public List<WebFileInfo> m_Files;
        }
#pragma warning restore 0649
    }
}
