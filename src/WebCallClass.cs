using System;
using System.Collections;
using System.IO;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using COREModule;

namespace WebCommu
{
    /// <summary>
    /// HTTP calls to the resource server whose base address its creator gives.
    /// </summary>
    public class WebCallClass
    {
        private static readonly HttpClient s_Client = new HttpClient();

        private Uri m_BaseAddress;

        public WebCallClass(string baseAddress)
        {
            m_BaseAddress = new Uri(baseAddress.EndsWith("/") ? baseAddress : baseAddress + "/");
        }

        /// <summary>
        /// Asks for the address (relative to the base address, or absolute) and yields each frame
        /// until the answer is in; the result then holds OK and the bytes, FAILED, or
        /// USER_CANCELLED when it was cancelled.
        /// </summary>
        public IEnumerator Request(string address, WebCallResultClass result)
        {
            result.Begin();
            Task fetch = Fetch(new Uri(m_BaseAddress, address), result, result.Token);
            // the answer comes a frame later at the soonest, however fast the server
            do
            {
                yield return null;
            }
            while (!fetch.IsCompleted);

            // observed here, so a failed call raises nothing later
            _ = fetch.Exception;
            // a cancel that comes before the routine goes on wins over an answer already in
            if (fetch.Status == TaskStatus.RanToCompletion && !result.IsCancelled)
            {
                result.m_Result = (int)EM_COREMODULE_RESULT.OK;
            }
            else
            {
                result.m_Bytes = null;
                result.m_Result = result.IsCancelled ? (int)EM_COREMODULE_RESULT.USER_CANCELLED : (int)EM_COREMODULE_RESULT.FAILED;
            }
        }

        private static async Task Fetch(Uri uri, WebCallResultClass result, CancellationToken token)
        {
            using (HttpResponseMessage response = await s_Client.GetAsync(uri, HttpCompletionOption.ResponseHeadersRead, token))
            {
                response.EnsureSuccessStatusCode();
                result.SetExpected(response.Content.Headers.ContentLength ?? 0);

                using (Stream stream = await response.Content.ReadAsStreamAsync(token))
                using (MemoryStream answer = new MemoryStream())
                {
                    byte[] buffer = new byte[16384];
                    int count;
                    while ((count = await stream.ReadAsync(buffer, 0, buffer.Length, token)) > 0)
                    {
                        answer.Write(buffer, 0, count);
                        result.AddReceived(count);
                    }
                    result.m_Bytes = answer.ToArray();
                }
            }
        }
    }
}
