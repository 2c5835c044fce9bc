/*
 * Holds the local info managers for five resource kinds (target, dataset, model, video, image) and
 * answers whether an id is recorded in any of them.
 */
using WebCommu;

namespace ResourceManager
{
    public class ResourceInfoDictionarySet // contains all local resource info [ released ]
    {
        // member
        // target information
        public TargetAssetBundleInfoManager m_TargetInfoManager;

        // dataset information
        public DatasetInfoManager m_DatasetInfoManager;

        // 3d model information
        public ModelAssetBundleInfoManager m_ModelInfoManager;

        // video information
        public VideoAssetFileInfoManager m_VideoInfoManager;

        // image information
        public ImageResInfoManager m_ImageInfoManager;

        /// <summary>
        /// Queries the managers in fixed order and returns true at the first non-null lookup, so
        /// later managers are skipped; each manager reached must be assigned, or its call throws
        /// NullReferenceException.
        /// </summary>
        public bool ContainID(string id)
        {
            if (null != m_TargetInfoManager.GetTargetAssetInfo(id))
            {
                return true;
            }

            if (null != m_DatasetInfoManager.GetDatasetInfo(id))
            {
                return true;
            }

            if (null != m_ModelInfoManager.GetModelAssetInfo(id))
            {
                return true;
            }

            if (null != m_VideoInfoManager.GetVideoAssetInfo(id))
            {
                return true;
            }

            if (null != m_ImageInfoManager.GetImgResInfo(id))
            {
                return true;
            }

            // Reached only when all five lookups returned null.
            return false;
        }
    }
}
