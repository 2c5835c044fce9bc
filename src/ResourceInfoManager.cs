using System.Collections.Generic;
using System.IO;
using WebCommu;

namespace ResourceManager
{
    /// <summary>
    /// The local infos of one kind of resource, by id, and the folder its files are written to
    /// by the tasks it makes.
    /// </summary>
    public class ResourceInfoManager<TInfo> where TInfo : ResourceInfo, new()
    {
        protected string m_Folder;
        protected WebCallClass m_WebCall;

        private Dictionary<string, TInfo> m_Infos;

        public ResourceInfoManager(string folder, WebCallClass webCall)
        {
            m_Folder = folder;
            m_WebCall = webCall;
            m_Infos = new Dictionary<string, TInfo>();
            Directory.CreateDirectory(folder);
        }

        /// <summary>
        /// The local info of that id, or null when there is no local copy.
        /// </summary>
        protected TInfo GetInfo(string id)
        {
            return m_Infos.GetValueOrDefault(id);
        }

        /// <summary>
        /// True when there is no local copy or the server's is newer.
        /// </summary>
        protected bool NeedDownload(WebFileInfo webinfo)
        {
            TInfo info = GetInfo(webinfo.m_ID);
            return info == null || info.CheckUpdate(webinfo.m_Ver);
        }

        /// <summary>
        /// Records the local info of a file a task has just written into the folder.
        /// </summary>
        protected void RecordInfo(WebFileInfo webinfo)
        {
            TInfo info = new TInfo();
            info.SetWebInfo(webinfo);
            m_Infos[webinfo.m_ID] = info;
        }
    }
}
