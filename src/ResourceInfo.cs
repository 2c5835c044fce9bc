using WebCommu;

namespace ResourceManager
{
    /// <summary>
    /// A resource's local info: its id and the version of the file in its manager's folder.
    /// </summary>
    public class ResourceInfo
    {
        public string m_ID;
        public int m_Ver;

        /// <summary>
        /// True when the server's version is newer than the local one.
        /// </summary>
        public bool CheckUpdate(int serverVer)
        {
            return serverVer > m_Ver;
        }

        /// <summary>
        /// Takes the id and version of the downloaded file's web info; the kinds with dependency
        /// lists take those too.
        /// </summary>
        internal virtual void SetWebInfo(WebFileInfo webinfo)
        {
            m_ID = webinfo.m_ID;
            m_Ver = webinfo.m_Ver;
        }
    }
}
