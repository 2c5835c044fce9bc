using System.Collections.Generic;

namespace WebCommu
{
    /// <summary>
    /// One record of the resource server's info answer.
    /// </summary>
    public class WebFileInfo
    {
        public string m_ID;
        // a ResourceManager.ResourceType value
        public int m_Type;
        public int m_Ver;
        public string m_VerDesc;

        // the file's address on the server, its size and CRC-32
        public string m_URL;
        public long m_Size;
        public uint m_CRC;

        // targets only
        public List<string> m_DependentDataset = new List<string>();
        public List<string> m_DependentModelAssets = new List<string>();
        // models only
        public List<string> m_DependentVideoAssets = new List<string>();
    }
}
