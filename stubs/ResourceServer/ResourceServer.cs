// Stand-in for the resource server: a small HTTP server on 127.0.0.1 that answers info queries and
// serves files from a data folder, read again at every request.
//   GET /info?plat=<p>&id=<id>&id=...  -> {"m_Status":1,"m_Message":"OK","m_Files":[records]}
//   GET /files/<p>/<id>                -> the bytes of <data>/<p>/<id>, 404 when absent
using System;
using System.IO;
using System.IO.Hashing;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;

namespace ResourceServerStub
{
    public class ResourceServer
    {
        private string m_DataFolder;
        private HttpListener m_Listener;

        public int Port { get; private set; }

        /// <summary>
        /// Port 0 takes a free loopback port.
        /// </summary>
        public ResourceServer(string dataFolder, int port)
        {
            m_DataFolder = dataFolder;
            Port = port > 0 ? port : FreePort();
        }

        public string BaseAddress
        {
            get { return "http://127.0.0.1:" + Port + "/"; }
        }

        public void Start()
        {
            m_Listener = new HttpListener();
            m_Listener.Prefixes.Add(BaseAddress);
            m_Listener.Start();
            Task.Run(Serve);
        }

        public void Stop()
        {
            m_Listener.Close();
        }

        private static int FreePort()
        {
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }

        private async Task Serve()
        {
            while (m_Listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = await m_Listener.GetContextAsync();
                }
                catch (Exception)
                {
                    return; // stopped
                }
                _ = Task.Run(() => Answer(context));
            }
        }

        private void Answer(HttpListenerContext context)
        {
            HttpListenerResponse response = context.Response;
            try
            {
                string[] parts = context.Request.Url.AbsolutePath.Trim('/').Split('/');
                byte[] body = null;
                if (parts.Length == 1 && parts[0] == "info")
                {
                    body = Encoding.UTF8.GetBytes(InfoAnswer(context.Request.QueryString["plat"], context.Request.QueryString.GetValues("id")));
                    response.ContentType = "application/json";
                }
                else if (parts.Length == 3 && parts[0] == "files")
                {
                    string path = FilePath(parts[1], Uri.UnescapeDataString(parts[2]));
                    if (path != null)
                    {
                        body = File.ReadAllBytes(path);
                    }
                }

                if (body == null)
                {
                    response.StatusCode = 404;
                }
                else
                {
                    response.ContentLength64 = body.Length;
                    response.OutputStream.Write(body, 0, body.Length);
                }
            }
            catch (Exception e)
            {
                Console.Error.WriteLine(e.Message);
                response.StatusCode = 500;
            }
            finally
            {
                response.Close();
            }
        }

        /// <summary>
        /// The file of that id for that platform, or null when there is none.
        /// </summary>
        private string FilePath(string plat, string id)
        {
            if (id != Path.GetFileName(id) || plat != Path.GetFileName(plat))
            {
                return null;
            }
            string path = Path.Combine(m_DataFolder, plat, id);
            return File.Exists(path) ? path : null;
        }

        /// <summary>
        /// The records of the asked ids whose file exists for the platform, each with the file's
        /// address, size and CRC-32.
        /// </summary>
        private string InfoAnswer(string plat, string[] ids)
        {
            JArray files = new JArray();
            JArray records = JArray.Parse(File.ReadAllText(Path.Combine(m_DataFolder, "files.json")));
            foreach (JObject record in records)
            {
                string id = (string)record["m_ID"];
                string path = ids == null || Array.IndexOf(ids, id) < 0 ? null : FilePath(plat, id);
                if (path == null)
                {
                    continue;
                }

                byte[] bytes = File.ReadAllBytes(path);
                JObject file = (JObject)record.DeepClone();
                file["m_URL"] = "files/" + plat + "/" + Uri.EscapeDataString(id);
                file["m_Size"] = bytes.Length;
                file["m_CRC"] = Crc32.HashToUInt32(bytes);
                files.Add(file);
            }

            JObject answer = new JObject();
            answer["m_Status"] = 1;
            answer["m_Message"] = "OK";
            answer["m_Files"] = files;
            return answer.ToString();
        }
    }
}
