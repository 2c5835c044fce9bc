/*
 * Tracks, for one product, whether each of its targets and the datasets, models and videos they
 * depend on is missing locally, needs a server check, needs an update or is ready, and collects
 * the server's version descriptions for items that need updating. A full pass runs in this order:
 * InitTargets, CheckTargetUpdate, InitDataset_ModelDependents, CheckDatasetUpdate and
 * CheckModelUpdate, InitVideoDependents, CheckVideoUpdate, then CalculateProductResStat. The order
 * matters because each step reads the states or dependency lists that the previous step left.
 * Shared dictionaries keep one state per resource id, and each nested TargetDependent keeps the
 * ids its own target uses plus a summary per category. GetProductStat and the id and count queries
 * read that finished state.
 */
using System;
using System.Collections.Generic;

namespace ResourceManager
{
    /// <summary>
    /// Product的资源容器类
    /// 1. 保存独立资源(dataset, models, videoasset)的校验状态
    /// 2. 保存各个Target对Dataset和Models的依赖状态
    /// 3. 每次检查都重新生成
    /// 4. 既然要做所有Target对Dataset和Models的依赖状态，那就需要每次更新都去解析所有的Target和Model文件。这个确实不可取，或者可以放后台。
    /// </summary>
    public class ProductResSet
    {
        /// <summary>
        /// Product id given to ProductInfoManager.GetProduct whenever product data is needed.
        /// </summary>
        private int m_ID;
        // 独立资源状态
        public Dictionary<string, ResourceStat> m_DependentDatasets;
        /// <summary>
        /// Model id to state, filled from the targets' model lists in the same pass as the
        /// datasets.
        /// </summary>
        public Dictionary<string, ResourceStat> m_DependentModels;
        /// <summary>
        /// Video id to state, filled from the video lists of locally present models rather than
        /// from targets.
        /// </summary>
        public Dictionary<string, ResourceStat> m_DependentVideos;

        // 各个Target自身的依赖状态
        public Dictionary<string, TargetDependent> m_TargetDependencies;
        
        /// <summary>
        /// Iteration source for every per-target loop; each id in it is also a key of
        /// m_TargetDependencies.
        /// </summary>
        private HashSet<string> m_AllTargets;
        /// <summary>
        /// Built alongside m_DependentModels so InitVideoDependents can push each model's videos
        /// onto every target that uses that model.
        /// </summary>
        private Dictionary<string, HashSet<string>> m_Model_TargetMapping;// 模型资源ID到引用它的Target的映射
        /// <summary>
        /// Each of these four holds resource id to trimmed server version description, only for
        /// items found to need an update in the latest check of that category.
        /// </summary>
        private Dictionary<string, string> m_TargetUpdateStringDict;
        private Dictionary<string, string> m_DatasetUpdateStringDict;
        private Dictionary<string, string> m_ModelUpdateStringDict;
        private Dictionary<string, string> m_VideoUpdateStringDict;
        public int ID
        {
            get { return m_ID; }
        }
        /// <summary>
        /// Starts with every collection empty; nothing has a state until InitTargets runs.
        /// </summary>
        public ProductResSet(int ProductID)
        {
            m_ID = ProductID;
            m_DependentDatasets = new Dictionary<string, ResourceStat>();
            m_DependentModels = new Dictionary<string, ResourceStat>();
            m_DependentVideos = new Dictionary<string, ResourceStat>();
            m_TargetDependencies = new Dictionary<string, TargetDependent>();
            m_AllTargets = new HashSet<string>();
            m_Model_TargetMapping = new Dictionary<string, HashSet<string>>();
            m_TargetUpdateStringDict = new Dictionary<string, string>();
            m_DatasetUpdateStringDict = new Dictionary<string, string>();
            m_ModelUpdateStringDict = new Dictionary<string, string>();
            m_VideoUpdateStringDict = new Dictionary<string, string>();
        }

        /// <summary>
        /// Appends to the caller's list without clearing it. Below 1 only the product's own version
        /// description is added; otherwise it is followed by the target, dataset, model and video
        /// update descriptions, category by category, each category in its dictionary's enumeration
        /// order.
        /// </summary>
        public void CopyUpdateStrings(List<string> list, int UpdateInfoState, ProductInfoManager pManager)
        {
            if (UpdateInfoState < 1)
            {// 就产品本身描述信息拷贝一份。
                list.Add(pManager.GetProduct(m_ID).m_VerDesc);
                return;
            }

            list.Add(pManager.GetProduct(m_ID).m_VerDesc);

            //常规 C# 和 .NET 开发规则下，从多个线程访问字典允许执行的操作仅有读取。 具体方法是，针对 Dictionary<TKey, TValue> 类，必须使用线程同步来确保同时对字典执行的读取和写入操作不超过一个。
            foreach (KeyValuePair<string, string> pair in m_TargetUpdateStringDict)
            {
                // string.Copy gives the caller new string instances instead of references to the
                // stored values.
                list.Add(string.Copy(pair.Value));
            }

            foreach (KeyValuePair<string, string> pair in m_DatasetUpdateStringDict)
            {
                list.Add(string.Copy(pair.Value));
            }

            foreach (KeyValuePair<string, string> pair in m_ModelUpdateStringDict)
            {
                list.Add(string.Copy(pair.Value));
            }

            foreach (KeyValuePair<string, string> pair in m_VideoUpdateStringDict)
            {
                list.Add(string.Copy(pair.Value));
            }

        }


        #region 有Update信息的才增删改这些字典。
        /// <summary>
        /// Index 0 is targets, 1 datasets, 2 models, and any other value is videos; each Check
        /// method clears only its own category, so earlier descriptions from other categories
        /// survive.
        /// </summary>
        private void ClearUpdateStringDict(int index)
        {
            if (index == 0)
                m_TargetUpdateStringDict.Clear();
            else if (index == 1)
                m_DatasetUpdateStringDict.Clear();
            else if (index == 2)
                m_ModelUpdateStringDict.Clear();
            else
                m_VideoUpdateStringDict.Clear();
        }

        /// <summary>
        /// Uses the same index mapping as ClearUpdateStringDict. A description that is empty or
        /// only whitespace is dropped, so an item can be NeedUpdate yet contribute no text to
        /// CopyUpdateStrings.
        /// </summary>
        private void AddUpdateString(int index, string id, string str)
        {
            string _temp = str.Trim();
            if (String.IsNullOrEmpty(_temp)) return;

            if (index == 0)
                AddStringToDict(id, _temp, m_TargetUpdateStringDict);
            else if (index == 1)
                AddStringToDict(id, _temp, m_DatasetUpdateStringDict);
            else if (index == 2)
                AddStringToDict(id, _temp, m_ModelUpdateStringDict);
            else
                AddStringToDict(id, _temp, m_VideoUpdateStringDict);
        }

        /// <summary>
        /// Insert-or-overwrite: a second description for the same id replaces the first, so each id
        /// yields at most one string.
        /// </summary>
        private void AddStringToDict(string id, string str, Dictionary<string, string> dict)
        {
            if (dict.ContainsKey(id))
            {
                dict[id] = str;
            }
            else
            {
                dict.Add(id, str);
            }
        }
        #endregion

        /// <summary>
        /// 初始化各个Targets的基本状态和要求
        /// </summary>
        public bool InitTargets(ProductInfoManager pManager, TargetAssetBundleInfoManager tManager)
        {
            // Also locked by InitDataset_ModelDependents, InitVideoDependents and
            // CalculateProductResStat, so these rebuilds of the shared collections do not overlap;
            // the Check methods and the query methods do not take this lock.
            lock (m_TargetDependencies)
            {
                // Everything is cleared before the product lookup, so a missing product leaves the
                // set empty and returns false.
                m_DependentDatasets.Clear();
                m_DependentModels.Clear();
                m_DependentVideos.Clear();
                m_TargetDependencies.Clear();
                m_AllTargets.Clear();

                ProductInfo _pInfo = pManager.GetProduct(this.ID);
                if (_pInfo == null) return false;
                for (int i = 0; i < _pInfo.m_TargetAssets.Count; i++)
                {
                    m_AllTargets.Add(_pInfo.m_TargetAssets[i]);
                    // Target ids in the product's list must be distinct, because Dictionary.Add
                    // throws on a repeated key even though the HashSet just above ignores it.
                    m_TargetDependencies.Add(_pInfo.m_TargetAssets[i], new TargetDependent(GetTargetAssetStat(_pInfo.m_TargetAssets[i], tManager)));
                }
                return true;
            }
        }
        /// <summary>
        /// Gives only a first guess from local presence: missing becomes NotDownload, present
        /// becomes NeedCheck, and the server comparison in CheckTargetUpdate refines it.
        /// </summary>
        private ResourceStat GetTargetAssetStat(string id, TargetAssetBundleInfoManager tManager)
        {
            if (tManager.GetTargetAssetInfo(id) == null) return ResourceStat.NotDownload;
            return ResourceStat.NeedCheck;
        }

        /// <summary>
        /// 只检查每一个Target的更新情况，依赖数据还没有进行检查
        /// </summary>
        public void CheckTargetUpdate(Dictionary<string, WebCommu.WebFileInfo> wfileinfos, TargetAssetBundleInfoManager tManager)
        {
            // Each target ends up as NotDownload (no local info), NeedUpdate (server version
            // higher), Ready (server not higher) or NeedCheck (local but absent from the server
            // list). It requires InitTargets to have run, since it indexes m_TargetDependencies
            // for every id.
            ClearUpdateStringDict(0);// 有Update信息的才增删改这些字典。

            foreach (string s in m_AllTargets)
            {
                if (tManager.GetTargetAssetInfo(s) == null)
                {// 本地没有，直接设置为NotDownload
                    m_TargetDependencies[s].m_TargetStat = ResourceStat.NotDownload;
                    continue;
                }
                if (wfileinfos.ContainsKey(s))
                {
                    if (tManager.GetTargetAssetInfo(s).CheckUpdate(wfileinfos[s].m_Ver))
                    {
                        // 服务器比本地高
                        m_TargetDependencies[s].m_TargetStat = ResourceStat.NeedUpdate;
                        // Only targets that need an update contribute a description, keyed by
                        // target id.
                        AddUpdateString(0, s, wfileinfos[s].m_VerDesc);
                    }
                    else
                    {
                        // 服务器不比本地高
                        m_TargetDependencies[s].m_TargetStat = ResourceStat.Ready;
                    }
                }
                else
                    m_TargetDependencies[s].m_TargetStat = ResourceStat.NeedCheck;// 本地有，但服务器没有，也可设置为真正检查状态。
            }
        }

        /// <summary>
        /// 必须在targets校验后才调用。
        /// </summary>
        public void InitDataset_ModelDependents(TargetAssetBundleInfoManager tManager, DatasetInfoManager dManager, ModelAssetBundleInfoManager mManager)
        {
            lock (m_TargetDependencies)
            {
                // Datasets, models and videos are rebuilt from scratch on each call, so their
                // earlier states and update strings no longer describe the current lists until the
                // matching Check methods run again.
                m_DependentDatasets.Clear();
                m_DependentModels.Clear();
                m_DependentVideos.Clear();
                m_Model_TargetMapping.Clear();
                foreach (string s in m_AllTargets)
                {
                    m_TargetDependencies[s].ClearDatasets();
                    m_TargetDependencies[s].ClearModels();
                    // Videos are cleared here as well because they are derived from models, which
                    // are about to be rebuilt.
                    m_TargetDependencies[s].ClearVideos();
                    // Only targets with local info are read for dependencies; a NotDownload target
                    // keeps empty lists because its dependency data is not available.
                    if (m_TargetDependencies[s].m_TargetStat != ResourceStat.NotDownload)
                    {
                        TargetAssetBundleInfo _tInfo = tManager.GetTargetAssetInfo(s);
                        for (int i = 0; i < _tInfo.m_DependentDataset.Count; i++)
                        {
                            m_TargetDependencies[s].AddDependentDataset(_tInfo.m_DependentDataset[i]);
                            // The first target to mention a dataset decides that its initial state
                            // is computed; later targets only record the id in their own set.
                            if (!m_DependentDatasets.ContainsKey(_tInfo.m_DependentDataset[i]))
                            {
                                m_DependentDatasets.Add(_tInfo.m_DependentDataset[i], GetDatasetStat(_tInfo.m_DependentDataset[i], dManager));
                            }
                        }

                        // Register Mapping for Model_Target Dependency
                        for (int i = 0; i < _tInfo.m_DependentModelAssets.Count; i++)
                        {
                            string assetId = _tInfo.m_DependentModelAssets[i];
                            if (!m_Model_TargetMapping.ContainsKey(assetId))
                                m_Model_TargetMapping.Add(assetId, new HashSet<string>());
                            // Example: if targets T1 and T2 both list model M, the mapping holds M
                            // → {T1, T2}, and M is added to m_DependentModels once.
                            m_Model_TargetMapping[assetId].Add(s);// target to assets mapping
                            m_TargetDependencies[s].AddDependentModel(assetId);

                            if (!m_DependentModels.ContainsKey(assetId))
                            {
                                m_DependentModels.Add(assetId, GetModelAssetStat(assetId, mManager));
                            }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// These two helpers follow the same rule as GetTargetAssetStat: NotDownload when there is
        /// no local info, otherwise NeedCheck until the Check method compares versions.
        /// </summary>
        private ResourceStat GetModelAssetStat(string id, ModelAssetBundleInfoManager mManager)
        {
            if (mManager.GetModelAssetInfo(id) == null) return ResourceStat.NotDownload;
            return ResourceStat.NeedCheck;
        }
        private ResourceStat GetDatasetStat(string id, DatasetInfoManager dManager)
        {
            if (dManager.GetDatasetInfo(id) == null) return ResourceStat.NotDownload;
            return ResourceStat.NeedCheck;
        }

        /// <summary>
        /// 必须在调用InitDataset_ModelDependents后才调用。
        /// </summary>
        public void CheckDatasetUpdate(Dictionary<string, WebCommu.WebFileInfo> datasetinfos, DatasetInfoManager dManager)
        {
            // Call after InitDataset_ModelDependents, since it checks only datasets already listed
            // in m_DependentDatasets. The outcome rules are the same as for targets.
            ClearUpdateStringDict(1);

            // 对所有Dataset进行校验
            string[] keys = new string[m_DependentDatasets.Count];
            // Copying the keys first lets the loop assign new values without enumerating the
            // dictionary it is modifying.
            m_DependentDatasets.Keys.CopyTo(keys, 0);
            foreach (string s in keys)
            {
                if (dManager.GetDatasetInfo(s) == null)
                {// 本地没有，直接设置为NotDownload
                    m_DependentDatasets[s] = ResourceStat.NotDownload;
                    continue;
                }
                if (datasetinfos.ContainsKey(s))
                {
                    if (dManager.GetDatasetInfo(s).CheckUpdate(datasetinfos[s].m_Ver))
                    {
                        // 服务器比本地高
                        m_DependentDatasets[s] = ResourceStat.NeedUpdate;
                        // Recorded only for datasets whose server version is higher.
                        AddUpdateString(1, s, datasetinfos[s].m_VerDesc);
                    }
                    else
                    {
                        // 服务器不比本地高
                        m_DependentDatasets[s] = ResourceStat.Ready;
                    }
                }
                else
                    m_DependentDatasets[s] = ResourceStat.NeedCheck;// 本地有，但服务器没有，也可设置为真正检查状态。
            }
        }

        /// <summary>
        /// 必须在InitDataset_ModelDependents后才调用
        /// </summary>
        public void CheckModelUpdate(Dictionary<string, WebCommu.WebFileInfo> modelassetinfos, ModelAssetBundleInfoManager mManager)
        {
            // Same outcome rules as the dataset check. Its results feed InitVideoDependents, which
            // skips models left as NotDownload.
            ClearUpdateStringDict(2);

            string[] keys = new string[m_DependentModels.Count];
            // Keys are copied for the same reason as in CheckDatasetUpdate.
            m_DependentModels.Keys.CopyTo(keys, 0);
            foreach (string s in keys)
            {
                if (mManager.GetModelAssetInfo(s) == null)
                {// 本地没有，直接设置为NotDownload
                    m_DependentModels[s] = ResourceStat.NotDownload;
                    continue;
                }
                if (modelassetinfos.ContainsKey(s))
                {
                    if (mManager.GetModelAssetInfo(s).CheckUpdate(modelassetinfos[s].m_Ver))
                    {
                        // 服务器比本地高
                        m_DependentModels[s] = ResourceStat.NeedUpdate;
                        AddUpdateString(2, s, modelassetinfos[s].m_VerDesc);
                    }
                    else
                    {
                        // 服务器不比本地高
                        m_DependentModels[s] = ResourceStat.Ready;
                    }
                }
                else
                    m_DependentModels[s] = ResourceStat.NeedCheck;// 本地有，但服务器没有，也可设置为真正检查状态。
            }
        }
        /// <summary>
        /// 必须在InitDataset_ModelDependents后才调用。
        /// </summary>
        public void InitVideoDependents(ModelAssetBundleInfoManager mManager, VideoAssetFileInfoManager vManager)
        {
            lock (m_TargetDependencies)
            {
                // Only the video data is rebuilt; target, dataset and model states are left as
                // they are.
                m_DependentVideos.Clear();
                foreach (string s in m_AllTargets)
                {
                    m_TargetDependencies[s].ClearVideos();
                }

                foreach (KeyValuePair<string, ResourceStat> pair in m_DependentModels)
                {//有独立的模型依赖
                    // Any model state except NotDownload means local info exists, so its video
                    // list can be read.
                    if (pair.Value != ResourceStat.NotDownload)
                    {
                        ModelAssetBundleInfo temp = mManager.GetModelAssetInfo(pair.Key);
                        // Every model key has a mapping entry because both were added in the same
                        // loop of InitDataset_ModelDependents. Example: model M used by T1 and T2
                        // with videos V1 and V2 gives both targets V1 and V2.
                        foreach (string t in m_Model_TargetMapping[pair.Key])
                        {
                            for (int i = 0; i < temp.m_DependentVideoAssets.Count; i++)
                            {
                                m_TargetDependencies[t].AddDependentVideo(temp.m_DependentVideoAssets[i]);
                            }
                        }
                        for (int i = 0; i < temp.m_DependentVideoAssets.Count; i++)
                        {
                            // As with datasets, a video shared by several models gets its initial
                            // state only once.
                            if (!m_DependentVideos.ContainsKey(temp.m_DependentVideoAssets[i]))
                            {
                                m_DependentVideos.Add(temp.m_DependentVideoAssets[i], GetVideoFileStat(temp.m_DependentVideoAssets[i], vManager));
                            }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// NotDownload when there is no local info, otherwise NeedCheck pending CheckVideoUpdate.
        /// </summary>
        private ResourceStat GetVideoFileStat(string id, VideoAssetFileInfoManager vManager)
        {
            if (vManager.GetVideoAssetInfo(id) == null) return ResourceStat.NotDownload;
            return ResourceStat.NeedCheck;
        }
        /// <summary>
        /// 必须在InitVideoDependents后才调用
        /// </summary>
        public void CheckVideoUpdate(Dictionary<string, WebCommu.WebFileInfo> wfileinfos, VideoAssetFileInfoManager vManager)
        {
            // Same outcome rules as the other checks, applied to the videos gathered by
            // InitVideoDependents.
            ClearUpdateStringDict(3);

            // 对所有视屏资源进行校验
            string[] keys = new string[m_DependentVideos.Count];
            // Keys are copied so values can be reassigned inside the loop.
            m_DependentVideos.Keys.CopyTo(keys, 0);
            foreach (string s in keys)
            {
                if (vManager.GetVideoAssetInfo(s) == null)
                {// 本地没有，直接设置为NotDownload
                    m_DependentVideos[s] = ResourceStat.NotDownload;
                    continue;
                }
                if (wfileinfos.ContainsKey(s))
                {
                    if (vManager.GetVideoAssetInfo(s).CheckUpdate(wfileinfos[s].m_Ver))
                    {
                        // 服务器比本地高
                        m_DependentVideos[s] = ResourceStat.NeedUpdate;
                        AddUpdateString(3, s, wfileinfos[s].m_VerDesc);
                    }
                    else
                    {
                        // 服务器不比本地高
                        m_DependentVideos[s] = ResourceStat.Ready;
                    }
                }
                else
                    m_DependentVideos[s] = ResourceStat.NeedCheck;// 本地有，但服务器没有，也可设置为真正检查状态。
            }
        }
        /// <summary>
        /// 必须在CheckDatasetUpdate， CheckModelUpdate， CheckVideoUpdate 后才调用。
        /// </summary>
        public void CalculateProductResStat()
        {
            // The result that CalculateResStat returns is discarded here; what matters is the
            // per-category summaries it stores, which GetResStat and GetProductStat read later.
            lock (m_TargetDependencies)
            {
                foreach (string s in m_AllTargets)
                {
                    m_TargetDependencies[s].CalculateResStat(this);
                }
            }
        }

        /// <summary>
        /// 增加使用到的Assetbundle
        /// </summary>
        public void AddAllTargetsAssetIDs(HashSet<string> alltargets)
        {
            foreach (string s in m_AllTargets)
            {
                alltargets.Add(s);
            }
        }

        /// <summary>
        /// 增加使用到的Dataset
        /// </summary>
        public void AddAllDatasetIDs(HashSet<string> alldataset)
        {
            foreach (KeyValuePair<string, ResourceStat> pair in m_DependentDatasets)
            {
                alldataset.Add(pair.Key);
            }
        }

        public void AddAllModelsAssetIDs(HashSet<string> allmodels)
        {
            foreach (KeyValuePair<string, ResourceStat> pair in m_DependentModels)
            {
                allmodels.Add(pair.Key);
            }
        }
        public void AddAllVideoIDs(HashSet<string> allvideos)
        {
            foreach (KeyValuePair<string, ResourceStat> pair in m_DependentVideos)
            {
                allvideos.Add(pair.Key);
            }
        }
        /// <summary>
        /// These counts reflect the most recent Init calls; they stay zero until those have run.
        /// </summary>
        public int GetAllTargetsAssetCount()
        {
            return m_AllTargets.Count;
        }
        public int GetAllDatasetCount()
        {
            return m_DependentDatasets.Count;
        }
        public int GetAllModelsAssetCount()
        {
            return m_DependentModels.Count;
        }
        public int GetAllVideoCount()
        {
            return m_DependentVideos.Count;
        }

        /// <summary>
        /// 获得没有准备好的Assetbundle
        /// </summary>
        public void GetUnReadyTargetsAssetIDs(HashSet<string> unfinishtargets)
        {
            unfinishtargets.Clear();
            foreach (string s in m_AllTargets)
            {
                if (m_TargetDependencies[s].m_TargetStat != ResourceStat.Ready)
                {
                    unfinishtargets.Add(s);
                }
            }
        }
        public void GetUnReadyDatasetIDs(HashSet<string> unfinishdataset)
        {
            unfinishdataset.Clear();
            foreach (KeyValuePair<string, ResourceStat> pair in m_DependentDatasets)
            {
                if (pair.Value != ResourceStat.Ready)
                {
                    unfinishdataset.Add(pair.Key);
                }
            }
        }
        public void GetUnReadyModelsAssetIDs(HashSet<string> unfinishmodels)
        {
            unfinishmodels.Clear();
            foreach (KeyValuePair<string, ResourceStat> pair in m_DependentModels)
            {
                if (pair.Value != ResourceStat.Ready)
                {
                    unfinishmodels.Add(pair.Key);
                }
            }
        }
        public void GetUnReadyVideoIDs(HashSet<string> unfinishvideos)
        {
            unfinishvideos.Clear();
            foreach (KeyValuePair<string, ResourceStat> pair in m_DependentVideos)
            {
                if (pair.Value != ResourceStat.Ready)
                {
                    unfinishvideos.Add(pair.Key);
                }
            }
        }
        /// <summary>
        /// 一定要先 移除数据库里已经下载完成的信息之后在调用此函数。
        /// </summary>
        public ResourceStat GetProductStat()
        {
            // Precedence is NotDownload, then NeedCheck, then NeedUpdate, then Ready, and an empty
            // product is Ready. Example: targets giving Ready, NeedUpdate and NeedCheck produce
            // NeedCheck, whatever the order.
            ResourceStat _res = ResourceStat.Ready;
            ResourceStat _sub = ResourceStat.Ready;
            foreach (string s in m_AllTargets)
            {
                _sub = m_TargetDependencies[s].GetResStat();
                // A single missing target makes the whole product NotDownload and stops the loop.
                if (_sub == ResourceStat.NotDownload) return ResourceStat.NotDownload;
                if (_sub == ResourceStat.NeedCheck)
                    _res = ResourceStat.NeedCheck;
                else if (_sub == ResourceStat.NeedUpdate)
                    _res = _res == ResourceStat.Ready ? ResourceStat.NeedUpdate : _res;
            }
            return _res;
        }

        /// <summary>
        /// 定义几种标记的依赖关系
        /// </summary>
        public class TargetDependent
        {
            /// <summary>
            /// Set by InitTargets and CheckTargetUpdate; the other three states are summaries
            /// written only by CalculateResStat.
            /// </summary>
            internal ResourceStat m_TargetStat;
            internal ResourceStat m_ModelStat;
            internal ResourceStat m_DatasetStat;
            internal ResourceStat m_VideoStat;

            private HashSet<string> m_DependentDataset;
            private HashSet<string> m_DependentModel;
            private HashSet<string> m_DependentVideo;
            /// <summary>
            /// The category summaries start as NotDownload, so GetResStat reports NotDownload until
            /// CalculateResStat has run.
            /// </summary>
            internal TargetDependent(ResourceStat stat)
            {
                m_TargetStat = stat;
                m_DependentDataset = new HashSet<string>();
                m_DependentModel = new HashSet<string>();
                m_DependentVideo = new HashSet<string>();
                m_DatasetStat = ResourceStat.NotDownload;
                m_ModelStat = ResourceStat.NotDownload;
                m_VideoStat = ResourceStat.NotDownload;
            }

            internal void ClearDatasets()
            {
                m_DependentDataset.Clear();
            }
            internal void ClearModels()
            {
                m_DependentModel.Clear();
            }
            internal void ClearVideos()
            {
                m_DependentVideo.Clear();
            }

            internal void AddDependentDataset(string id)
            {
                m_DependentDataset.Add(id);
            }
            internal void AddDependentModel(string id)
            {
                m_DependentModel.Add(id);
            }
            internal void AddDependentVideo(string id)
            {
                m_DependentVideo.Add(id);
            }

            /// <summary>
            /// True when this target lists the model id directly in its own model set.
            /// </summary>
            internal bool ContainModel(string id)
            {
                return m_DependentModel.Contains(id);
            }

            /// <summary>
            /// Looks up each dependency id in the parent's dictionaries. A missing or NotDownload
            /// dependency ends the calculation with NotDownload, and any category not reached yet
            /// stays NotDownload from the reset above.
            /// </summary>
            internal ResourceStat CalculateResStat(ProductResSet parent)
            {
                m_DatasetStat = ResourceStat.NotDownload;
                m_ModelStat = ResourceStat.NotDownload;
                m_VideoStat = ResourceStat.NotDownload;
                ResourceStat _res = ResourceStat.Ready;
                // If the target itself is missing, all three summaries stay NotDownload.
                if (m_TargetStat == ResourceStat.NotDownload)
                    return ResourceStat.NotDownload;
                if (m_TargetStat == ResourceStat.NeedCheck)
                    _res = ResourceStat.NeedCheck;
                else if (m_TargetStat == ResourceStat.NeedUpdate)
                    _res = ResourceStat.NeedUpdate;

                // A category with no ids stays Ready.
                m_DatasetStat = ResourceStat.Ready;
                foreach (string s in m_DependentDataset)
                {
                    if (!parent.m_DependentDatasets.ContainsKey(s))
                    {
                        m_DatasetStat = ResourceStat.NotDownload;
                        return ResourceStat.NotDownload;
                    }
                    if (parent.m_DependentDatasets[s] == ResourceStat.NotDownload)
                    {
                        m_DatasetStat = ResourceStat.NotDownload;
                        return ResourceStat.NotDownload;
                    }
                    // Each NeedCheck forces the result to NeedCheck; a NeedUpdate only replaces
                    // Ready. Any other value, such as Expired, leaves both unchanged.
                    if (parent.m_DependentDatasets[s] == ResourceStat.NeedCheck)
                    {
                        m_DatasetStat = ResourceStat.NeedCheck;
                        _res = ResourceStat.NeedCheck;
                    }
                    else if (parent.m_DependentDatasets[s] == ResourceStat.NeedUpdate)
                    {
                        m_DatasetStat = ResourceStat.NeedUpdate;
                        // Example: if the target is Ready and a dataset is NeedUpdate, the result
                        // becomes NeedUpdate; a later NeedCheck model changes it to NeedCheck; a
                        // later NeedUpdate video keeps it NeedCheck.
                        _res = _res == ResourceStat.Ready ? ResourceStat.NeedUpdate : _res;
                    }
                }

                m_ModelStat = ResourceStat.Ready;
                foreach (string s in m_DependentModel)
                {
                    if (!parent.m_DependentModels.ContainsKey(s))
                    {
                        m_ModelStat = ResourceStat.NotDownload;
                        return ResourceStat.NotDownload;
                    }
                    if (parent.m_DependentModels[s] == ResourceStat.NotDownload)
                    {
                        m_ModelStat = ResourceStat.NotDownload;
                        return ResourceStat.NotDownload;
                    }
                    if (parent.m_DependentModels[s] == ResourceStat.NeedCheck)
                    {
                        m_ModelStat = ResourceStat.NeedCheck;
                        _res = ResourceStat.NeedCheck;
                    }
                    else if (parent.m_DependentModels[s] == ResourceStat.NeedUpdate)
                    {
                        m_ModelStat = ResourceStat.NeedUpdate;
                        _res = _res == ResourceStat.Ready ? ResourceStat.NeedUpdate : _res;
                    }
                }

                m_VideoStat = ResourceStat.Ready;
                foreach (string s in m_DependentVideo)
                {
                    if (!parent.m_DependentVideos.ContainsKey(s))
                    {
                        m_VideoStat = ResourceStat.NotDownload;
                        return ResourceStat.NotDownload;
                    }
                    if (parent.m_DependentVideos[s] == ResourceStat.NotDownload)
                    {
                        m_VideoStat = ResourceStat.NotDownload;
                        return ResourceStat.NotDownload;
                    }
                    if (parent.m_DependentVideos[s] == ResourceStat.NeedCheck)
                    {
                        m_VideoStat = ResourceStat.NeedCheck;
                        _res = ResourceStat.NeedCheck;
                    }
                    else if (parent.m_DependentVideos[s] == ResourceStat.NeedUpdate)
                    {
                        m_VideoStat = ResourceStat.NeedUpdate;
                        _res = _res == ResourceStat.Ready ? ResourceStat.NeedUpdate : _res;
                    }
                }
                return _res;
            }


            /// <summary>
            /// Rebuilds the state from the stored summaries, not from the parent's dictionaries, so
            /// it is current only after the latest CalculateResStat. Checking models before
            /// datasets does not change the outcome, because the ladder depends only on which
            /// states occur.
            /// </summary>
            internal ResourceStat GetResStat() // 问题，这种计算方式就意味着，每次下载完都需要重新计算这些数据。
            {
                ResourceStat _res = ResourceStat.Ready;
                if (m_TargetStat == ResourceStat.NotDownload)
                    return ResourceStat.NotDownload;
                if (m_TargetStat == ResourceStat.NeedCheck)
                    _res = ResourceStat.NeedCheck;
                else if (m_TargetStat == ResourceStat.NeedUpdate)
                    _res = ResourceStat.NeedUpdate;

                if (m_ModelStat == ResourceStat.NotDownload)
                    return ResourceStat.NotDownload;
                if (m_ModelStat == ResourceStat.NeedCheck)
                    _res = ResourceStat.NeedCheck;
                else if (m_ModelStat == ResourceStat.NeedUpdate)
                    _res = _res == ResourceStat.Ready ? ResourceStat.NeedUpdate : _res;

                if (m_DatasetStat == ResourceStat.NotDownload)
                    return ResourceStat.NotDownload;
                if (m_DatasetStat == ResourceStat.NeedCheck)
                    _res = ResourceStat.NeedCheck;
                else if (m_DatasetStat == ResourceStat.NeedUpdate)
                    _res = _res == ResourceStat.Ready ? ResourceStat.NeedUpdate : _res;

                if (m_VideoStat == ResourceStat.NotDownload)
                    return ResourceStat.NotDownload;
                if (m_VideoStat == ResourceStat.NeedCheck)
                    _res = ResourceStat.NeedCheck;
                else if (m_VideoStat == ResourceStat.NeedUpdate)
                    _res = _res == ResourceStat.Ready ? ResourceStat.NeedUpdate : _res;

                return _res;
            }
        }
        /// <summary>
        /// Ready is 0 and the rest take 1 through 4 in declaration order; the aggregation ladders
        /// test only Ready, NotDownload, NeedUpdate and NeedCheck.
        /// </summary>
        public enum ResourceStat
        {
            Ready = 0,
            NotDownload,
            NeedUpdate,
            Expired,
            NeedCheck,
        }
    }
}
