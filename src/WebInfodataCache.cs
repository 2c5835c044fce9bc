/*
 * Keeps the latest WebFileInfo records received from the resource server in five dictionaries
 * keyed by id, one for each kind: target, dataset, model, video and image. Records come in through
 * the per-kind Update methods, or through UpdateWebFileInfo, which routes each record by its
 * m_Type. In both cases a record for an id already held replaces the older one. Lookups return
 * null for an id that is not held. The Filter methods strip ids that are already held from a
 * request set in place, so the caller asks the server only for what is missing.
 */
using System.Collections.Generic;
using ResourceManager;

namespace WebCommu
{
    /// <summary>
    /// The server's latest info per kind of resource, by id.
    /// </summary>
    public class WebInfodataCache
    {
        /// <summary>
        /// The five dictionaries are independent, so one id can sit in more than one kind;
        /// GetWebFileInfo then returns the record from the kind that comes first in AllKinds.
        /// </summary>
        public Dictionary<string, WebFileInfo> m_AllTargetWebInfo = new Dictionary<string, WebFileInfo>();
        public Dictionary<string, WebFileInfo> m_AllDatasetWebInfo = new Dictionary<string, WebFileInfo>();
        public Dictionary<string, WebFileInfo> m_AllModelWebInfo = new Dictionary<string, WebFileInfo>();
        public Dictionary<string, WebFileInfo> m_AllVideoWebInfo = new Dictionary<string, WebFileInfo>();
        public Dictionary<string, WebFileInfo> m_AllImageWebInfo = new Dictionary<string, WebFileInfo>();

        /// <summary>
        /// Merges the list into the target kind through UpdateInfo, which decides what happens to
        /// ids already present and to duplicates; the other four Update methods do the same for
        /// their own kinds.
        /// </summary>
        public void UpdateTargetInfo(List<WebFileInfo> list)
        {
            UpdateInfo(m_AllTargetWebInfo, list);
        }

        public void UpdateDatasetInfo(List<WebFileInfo> list)
        {
            UpdateInfo(m_AllDatasetWebInfo, list);
        }

        public void UpdateModelInfo(List<WebFileInfo> list)
        {
            UpdateInfo(m_AllModelWebInfo, list);
        }

        public void UpdateVideoInfo(List<WebFileInfo> list)
        {
            UpdateInfo(m_AllVideoWebInfo, list);
        }

        public void UpdateImageInfo(List<WebFileInfo> list)
        {
            UpdateInfo(m_AllImageWebInfo, list);
        }

        /// <summary>
        /// Gives null when the id is not held, and a null id throws ArgumentNullException from the
        /// dictionary lookup; the other four Get methods behave the same way.
        /// </summary>
        public WebFileInfo GetTargetInfo(string id)
        {
            return m_AllTargetWebInfo.GetValueOrDefault(id);
        }

        public WebFileInfo GetDatasetInfo(string id)
        {
            return m_AllDatasetWebInfo.GetValueOrDefault(id);
        }

        public WebFileInfo GetModelInfo(string id)
        {
            return m_AllModelWebInfo.GetValueOrDefault(id);
        }

        public WebFileInfo GetVideoInfo(string id)
        {
            return m_AllVideoWebInfo.GetValueOrDefault(id);
        }

        public WebFileInfo GetImageInfo(string id)
        {
            return m_AllImageWebInfo.GetValueOrDefault(id);
        }

        /// <summary>
        /// Removes the ids this kind already holds, leaving those still to be asked for.
        /// </summary>
        public void FilterTargetRequestIDs(HashSet<string> idset)
        {
            // The caller's set is changed in place: {T1, T2} with only T1 held leaves {T2}.
            idset.RemoveWhere(m_AllTargetWebInfo.ContainsKey);
        }

        public void FilterDatasetRequestIDs(HashSet<string> idset)
        {
            idset.RemoveWhere(m_AllDatasetWebInfo.ContainsKey);
        }

        public void FilterModelRequestIDs(HashSet<string> idset)
        {
            idset.RemoveWhere(m_AllModelWebInfo.ContainsKey);
        }

        public void FilterVideoRequestIDs(HashSet<string> idset)
        {
            idset.RemoveWhere(m_AllVideoWebInfo.ContainsKey);
        }

        public void FilterImageRequestIDs(HashSet<string> idset)
        {
            idset.RemoveWhere(m_AllImageWebInfo.ContainsKey);
        }

        /// <summary>
        /// Files each info under its m_Type; an unknown type is left out.
        /// </summary>
        public void UpdateWebFileInfo(List<WebFileInfo> list)
        {
            foreach (WebFileInfo info in list)
            {
                // GetKind compares m_Type with the ResourceType values cast to int, so any other
                // code gives null and that record is skipped without an error.
                Dictionary<string, WebFileInfo> kind = GetKind(info.m_Type);
                if (kind != null)
                {
                    // Overwrites any record already stored under the id, so when two records in
                    // the list share an id, the later one stays.
                    kind[info.m_ID] = info;
                }
            }
        }

        /// <summary>
        /// The info of that id in whichever kind holds it, or null.
        /// </summary>
        public WebFileInfo GetWebFileInfo(string id)
        {
            // AllKinds fixes the search order as target, dataset, model, video, image.
            foreach (Dictionary<string, WebFileInfo> kind in AllKinds())
            {
                WebFileInfo info = kind.GetValueOrDefault(id);
                if (info != null)
                {
                    return info;
                }
            }
            return null;
        }

        /// <summary>
        /// Removes the ids any kind already holds.
        /// </summary>
        public void FilterRequestIDs(HashSet<string> idset)
        {
            foreach (Dictionary<string, WebFileInfo> kind in AllKinds())
            {
                // After the loop the set keeps only ids held in no kind; an empty set stays empty.
                idset.RemoveWhere(kind.ContainsKey);
            }
        }

        /// <summary>
        /// Adds or replaces by m_ID and never removes, so records missing from the list stay
        /// cached. A null list throws at the foreach, and a null m_ID throws from the dictionary
        /// indexer.
        /// </summary>
        private static void UpdateInfo(Dictionary<string, WebFileInfo> kind, List<WebFileInfo> list)
        {
            foreach (WebFileInfo info in list)
            {
                kind[info.m_ID] = info;
            }
        }

        /// <summary>
        /// Maps a ResourceType code, as stored in m_Type, to its dictionary, or to null for any
        /// other value.
        /// </summary>
        private Dictionary<string, WebFileInfo> GetKind(int type)
        {
            switch (type)
            {
                case (int)ResourceType.TARGET:
                    return m_AllTargetWebInfo;
                case (int)ResourceType.DATASET:
                    return m_AllDatasetWebInfo;
                case (int)ResourceType.MODEL:
                    return m_AllModelWebInfo;
                case (int)ResourceType.VIDEO:
                    return m_AllVideoWebInfo;
                case (int)ResourceType.IMAGE:
                    return m_AllImageWebInfo;
                default:
                    return null;
            }
        }

        /// <summary>
        /// Builds a new array on each call, but its elements are the live dictionaries themselves,
        /// so changes made through it reach the cache.
        /// </summary>
        private Dictionary<string, WebFileInfo>[] AllKinds()
        {
            return new Dictionary<string, WebFileInfo>[] { m_AllTargetWebInfo, m_AllDatasetWebInfo, m_AllModelWebInfo, m_AllVideoWebInfo, m_AllImageWebInfo };
        }
    }
}
