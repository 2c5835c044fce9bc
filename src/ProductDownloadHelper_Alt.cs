/*
 * Runs the same four-stage product download (targets, datasets, models, videos), reference upkeep
 * and status refresh as static methods, with all state kept in a caller-owned ResultClass.
 * DownloadProduct runs each stage through SyncResources. For the given ResourceType it checks the
 * set, collects unready IDs, downloads them with ResourceTaskHelper_Alt.DownloadRes on the parent
 * MonoBehaviour and rebuilds that type's references. ResultClass holds the result code, the
 * refresh flag and a nested GetProgressClass whose offset and delta scale the task-level progress,
 * so GetProgress can be polled while a coroutine runs.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityJsonInterface;
using WebCommu;

namespace ResourceManager
{

    public class ProductDownloadHelper_Alt
    {
        /// <summary>
        /// Releases product id in the product manager and drops its references in all four managers
        /// of ResInfoDict.
        /// </summary>
        public static void DeleteProduct(int id, ResourceInfoDictionarySet ResInfoDict, ProductInfoManager pManager)
        {
            pManager.ReleaseProduct(id);

            ResInfoDict.m_TargetInfoManager.DecRef(id);
            ResInfoDict.m_DatasetInfoManager.DecRef(id);
            ResInfoDict.m_ModelInfoManager.DecRef(id);
            ResInfoDict.m_VideoInfoManager.DecRef(id);
        }

        /// <summary>
        /// Coroutines are started on parent because this class is not a MonoBehaviour. Stage
        /// weights 0.1, 0.2, 0.45 and 0.25 add up to 1, and SetOffset moves progress to the running
        /// total after each stage. A negative m_Result from a stage, or a cancel seen between
        /// stages, ends the run; the outcome is read from resultClass, since the coroutine returns
        /// nothing.
        /// </summary>
        public static IEnumerator DownloadProduct(MonoBehaviour parent, int pid, ProductInfoManager pManager, Dictionary<int, ProductResSet> pResSet, ResourceInfoDictionarySet ResInfoDict, WebInfodataCache cache, MyCRCClass crc, WebCallClass webCall, ResultClass resultClass, JsonInterface json)
        {
            // The cancel flag is read before Reset, so a cancel still recorded in resultClass
            // makes this call return at once.
            if (resultClass.m_SubResult.m_bCancelled)
            {
                yield break;
            }

            // Clears the result code, the refresh flag, the sub-result and product progress for
            // this run.
            resultClass.Reset();

            if (!pResSet.ContainsKey(pid))
            {
                yield break;
            }

            pManager.RequestProduct(pid);
            ProductResSet resset = pResSet[pid];

            // A product already Ready only gains references; nothing is downloaded.
            if (resset.GetProductStat() == ProductResSet.ResourceStat.Ready)
            {
                AddProductResRef(resset, ResInfoDict);
                resultClass.m_bNeedRefreshStat = true;
                yield break;
            }

            // References go in before the stages; each stage later drops and re-adds its own
            // type's references.
            AddProductResRef(resset, ResInfoDict);
            resultClass.m_bNeedRefreshStat = true;

            // --------------------------step 1-----------------------
            yield return parent.StartCoroutine(SyncResources(parent, resset, ResourceType.TARGET, cache, ResInfoDict, crc, webCall, resultClass, 0.1f, json));
            if (resultClass.m_Result < 0)
            {
                yield break;
            }
            // End of the target stage: 0 + 0.1.
            resultClass.m_ProgressClass.SetOffset(0.1f);
            if (resultClass.IsCancel())
            {
                yield break;
            }

            // --------------------------step 2-----------------------
            resset.InitDataset_ModelDependents(ResInfoDict.m_TargetInfoManager, ResInfoDict.m_DatasetInfoManager, ResInfoDict.m_ModelInfoManager);
            yield return parent.StartCoroutine(SyncResources(parent, resset, ResourceType.DATASET, cache, ResInfoDict, crc, webCall, resultClass, 0.2f, json));
            if (resultClass.m_Result < 0)
            {
                yield break;
            }
            // Targets plus datasets: 0.1 + 0.2.
            resultClass.m_ProgressClass.SetOffset(0.3f);
            if (resultClass.IsCancel())
            {
                yield break;
            }

            // --------------------------step 3-----------------------
            yield return parent.StartCoroutine(SyncResources(parent, resset, ResourceType.MODEL, cache, ResInfoDict, crc, webCall, resultClass, 0.45f, json));
            if (resultClass.m_Result < 0)
            {
                yield break;
            }
            // After models: 0.3 + 0.45.
            resultClass.m_ProgressClass.SetOffset(0.75f);
            if (resultClass.IsCancel())
            {
                yield break;
            }

            // --------------------------step 4-----------------------
            resset.InitVideoDependents(ResInfoDict.m_ModelInfoManager, ResInfoDict.m_VideoInfoManager);
            yield return parent.StartCoroutine(SyncResources(parent, resset, ResourceType.VIDEO, cache, ResInfoDict, crc, webCall, resultClass, 0.25f, json));
            // m_Result already holds the video stage's result through SyncResult; the offset
            // reaches 1 only when it is not negative.
            if (resultClass.m_Result >= 0)
            {
                resultClass.m_ProgressClass.SetOffset(1f);
            }
        }

        /// <summary>
        /// Removes and then re-adds all four reference lists for product id from its current set;
        /// an unknown id is ignored.
        /// </summary>
        public static void RefreshProductResRef(int id, Dictionary<int, ProductResSet> pResSet, ResourceInfoDictionarySet ResInfoDict)
        {
            if (!pResSet.ContainsKey(id))
            {
                return;
            }

            ProductResSet pset = pResSet[id];

            ResInfoDict.m_TargetInfoManager.DecRef(id);
            ResInfoDict.m_DatasetInfoManager.DecRef(id);
            ResInfoDict.m_ModelInfoManager.DecRef(id);
            ResInfoDict.m_VideoInfoManager.DecRef(id);

            AddProductResRef(pset, ResInfoDict);
        }

        /// <summary>
        /// Adds references only, with no prior removal; an unknown id is ignored.
        /// </summary>
        public static void AddProductResRef(int id, Dictionary<int, ProductResSet> pResSet, ResourceInfoDictionarySet ResInfoDict)
        {
            if (!pResSet.ContainsKey(id))
            {
                return;
            }

            ProductResSet pset = pResSet[id];

            AddProductResRef(pset, ResInfoDict);
        }

        /// <summary>
        /// Updates status without downloading, in stage order: targets, dependents built from the
        /// target manager, datasets, models, video dependents from the model manager, videos. It
        /// then recalculates the stat; an unknown id reports NotDownload.
        /// </summary>
        public static ProductResSet.ResourceStat RefreshProductStat(int id, Dictionary<int, ProductResSet> pResSet, ResourceInfoDictionarySet ResInfoDict, WebInfodataCache cache)
        {
            if (!pResSet.ContainsKey(id))
            {
                return ProductResSet.ResourceStat.NotDownload;
            }

            ProductResSet pset = pResSet[id];

            pset.CheckTargetUpdate(cache.m_AllTargetWebInfo, ResInfoDict.m_TargetInfoManager);

            pset.InitDataset_ModelDependents(ResInfoDict.m_TargetInfoManager, ResInfoDict.m_DatasetInfoManager, ResInfoDict.m_ModelInfoManager);

            pset.CheckDatasetUpdate(cache.m_AllDatasetWebInfo, ResInfoDict.m_DatasetInfoManager);

            pset.CheckModelUpdate(cache.m_AllModelWebInfo, ResInfoDict.m_ModelInfoManager);

            pset.InitVideoDependents(ResInfoDict.m_ModelInfoManager, ResInfoDict.m_VideoInfoManager);
            pset.CheckVideoUpdate(cache.m_AllVideoWebInfo, ResInfoDict.m_VideoInfoManager);

            pset.CalculateProductResStat();

            return pset.GetProductStat();
        }

        /// <summary>
        /// Downloads a caller-given ID set of one type outside the product flow, touching no
        /// references. The full Reset comes first, so progress runs from 0 to 1 over this single
        /// download; with delta 1, GetProgress equals the task progress. An empty set finishes at
        /// once with offset 1 and m_Result at OK.
        /// </summary>
        public static IEnumerator SyncResource(MonoBehaviour parent, HashSet<string> resSet, ResourceType resType, WebInfodataCache cache, ResourceInfoDictionarySet ResInfoDict, MyCRCClass crc, WebCallClass webCall, ResultClass resultClass, JsonInterface json)
        {
            resultClass.Reset();

            if (resSet.Count < 1)
            {
                resultClass.m_ProgressClass.SetOffset(1f);
                yield break;
            }

            resultClass.m_ProgressClass.SetDelta(1f);
            yield return parent.StartCoroutine(ResourceTaskHelper_Alt.DownloadRes(parent, resSet, resType, cache, ResInfoDict, crc, webCall, resultClass.m_SubResult, resultClass.m_ProgressClass.m_TaskProgress, json));
            // Folds the task progress into the offset and zeroes the delta before the task result
            // is copied up.
            resultClass.m_ProgressClass.UpdateProgress();
            resultClass.SyncResult();
        }

        /// <summary>
        /// Adds a reference from pset.ID to every ID in all four lists, reusing one HashSet cleared
        /// before each list; an ID repeated within a list gets one reference.
        /// </summary>
        private static void AddProductResRef(ProductResSet pset, ResourceInfoDictionarySet ResInfoDict)
        {
            HashSet<string> idlist = new HashSet<string>();

            idlist.Clear();
            pset.AddAllTargetsAssetIDs(idlist);
            foreach (string aid in idlist)
            {
                ResInfoDict.m_TargetInfoManager.AddRef(aid, pset.ID);
            }

            idlist.Clear();
            pset.AddAllDatasetIDs(idlist);
            foreach (string did in idlist)
            {
                ResInfoDict.m_DatasetInfoManager.AddRef(did, pset.ID);
            }

            idlist.Clear();
            pset.AddAllModelsAssetIDs(idlist);
            foreach (string aid in idlist)
            {
                ResInfoDict.m_ModelInfoManager.AddRef(aid, pset.ID);
            }

            idlist.Clear();
            pset.AddAllVideoIDs(idlist);
            foreach (string did in idlist)
            {
                ResInfoDict.m_VideoInfoManager.AddRef(did, pset.ID);
            }
        }

        /// <summary>
        /// Runs the update check for one type against its web info and manager; any other
        /// ResourceType does nothing.
        /// </summary>
        private static void CheckResUpdate(ProductResSet pset, ResourceType resType, WebInfodataCache cache, ResourceInfoDictionarySet ResInfoDict)
        {
            switch (resType)
            {
                case ResourceType.TARGET:
                    pset.CheckTargetUpdate(cache.m_AllTargetWebInfo, ResInfoDict.m_TargetInfoManager);
                    break;

                case ResourceType.DATASET:
                    pset.CheckDatasetUpdate(cache.m_AllDatasetWebInfo, ResInfoDict.m_DatasetInfoManager);
                    break;

                case ResourceType.MODEL:
                    pset.CheckModelUpdate(cache.m_AllModelWebInfo, ResInfoDict.m_ModelInfoManager);
                    break;

                case ResourceType.VIDEO:
                    pset.CheckVideoUpdate(cache.m_AllVideoWebInfo, ResInfoDict.m_VideoInfoManager);
                    break;
            }
        }

        /// <summary>
        /// Fills unfinishset with the type's unready IDs and returns that type's total count for
        /// RecalculateProgressParams. An unknown type leaves the set empty and returns 0, so no
        /// download starts.
        /// </summary>
        private static int GetUnreadyIDSet(ProductResSet pset, ResourceType resType, HashSet<string> unfinishset)
        {
            unfinishset.Clear();

            switch (resType)
            {
                case ResourceType.TARGET:
                    pset.GetUnReadyTargetsAssetIDs(unfinishset);
                    return pset.GetAllTargetsAssetCount();

                case ResourceType.DATASET:
                    pset.GetUnReadyDatasetIDs(unfinishset);
                    return pset.GetAllDatasetCount();

                case ResourceType.MODEL:
                    pset.GetUnReadyModelsAssetIDs(unfinishset);
                    return pset.GetAllModelsAssetCount();

                case ResourceType.VIDEO:
                    pset.GetUnReadyVideoIDs(unfinishset);
                    return pset.GetAllVideoCount();

                default:
                    break;
            }

            return 0;
        }

        /// <summary>
        /// Drops product pid's references in the manager for resType only.
        /// </summary>
        private static void DecResRef(int pid, ResourceType resType, ResourceInfoDictionarySet ResInfoDict)
        {
            switch (resType)
            {
                case ResourceType.TARGET:
                    ResInfoDict.m_TargetInfoManager.DecRef(pid);
                    break;

                case ResourceType.DATASET:
                    ResInfoDict.m_DatasetInfoManager.DecRef(pid);
                    break;

                case ResourceType.MODEL:
                    ResInfoDict.m_ModelInfoManager.DecRef(pid);
                    break;

                case ResourceType.VIDEO:
                    ResInfoDict.m_VideoInfoManager.DecRef(pid);
                    break;

                default:
                    break;
            }
        }

        /// <summary>
        /// Re-adds pset.ID's references for every current ID of one type; tempset is only a buffer
        /// and is cleared first, which lets SyncResources pass in its used unfinished set.
        /// </summary>
        private static void IncResRef(ProductResSet pset, ResourceType resType, ResourceInfoDictionarySet ResInfoDict, HashSet<string> tempset)
        {
            tempset.Clear();

            switch (resType)
            {
                case ResourceType.TARGET:
                    pset.AddAllTargetsAssetIDs(tempset);
                    foreach (string aid in tempset)
                    {
                        ResInfoDict.m_TargetInfoManager.AddRef(aid, pset.ID);
                    }
                    break;

                case ResourceType.DATASET:
                    pset.AddAllDatasetIDs(tempset);
                    foreach (string did in tempset)
                    {
                        ResInfoDict.m_DatasetInfoManager.AddRef(did, pset.ID);
                    }
                    break;

                case ResourceType.MODEL:
                    pset.AddAllModelsAssetIDs(tempset);
                    foreach (string aid in tempset)
                    {
                        ResInfoDict.m_ModelInfoManager.AddRef(aid, pset.ID);
                    }
                    break;

                case ResourceType.VIDEO:
                    pset.AddAllVideoIDs(tempset);
                    foreach (string did in tempset)
                    {
                        ResInfoDict.m_VideoInfoManager.AddRef(did, pset.ID);
                    }
                    break;

                default:
                    break;
            }
        }

        /// <summary>
        /// One stage of DownloadProduct. FlagReset clears the sub-result and task progress but
        /// keeps the product offset, which RecalculateProgressParams then advances by the
        /// already-ready share. After the download, or when none is needed, UpdateProgress folds in
        /// the task progress, the set is checked again, this type's references are rebuilt and the
        /// sub-result is copied to m_Result.
        /// </summary>
        private static IEnumerator SyncResources(MonoBehaviour parent, ProductResSet pset, ResourceType resType, WebInfodataCache cache, ResourceInfoDictionarySet ResInfoDict, MyCRCClass crc, WebCallClass webCall, ResultClass resultClass, float delta, JsonInterface json)
        {
            resultClass.m_ProgressClass.SetDelta(delta);

            resultClass.FlagReset();

            HashSet<string> unfinishSet = new HashSet<string>();

            CheckResUpdate(pset, resType, cache, ResInfoDict);
            int allcount = GetUnreadyIDSet(pset, resType, unfinishSet);

            if (resultClass.m_ProgressClass.RecalculateProgressParams(allcount, unfinishSet.Count))
            {
                yield return parent.StartCoroutine(ResourceTaskHelper_Alt.DownloadRes(parent, unfinishSet, resType, cache, ResInfoDict, crc, webCall, resultClass.m_SubResult, resultClass.m_ProgressClass.m_TaskProgress, json));
            }

            resultClass.m_ProgressClass.UpdateProgress();

            // This re-check and the reference rebuild run whether or not the download succeeded.
            CheckResUpdate(pset, resType, cache, ResInfoDict);
            DecResRef(pset.ID, resType, ResInfoDict);
            IncResRef(pset, resType, ResInfoDict, unfinishSet);

            resultClass.SyncResult();
        }

        /// <summary>
        /// Caller-owned state of a download: result code, refresh flag, product-level progress and
        /// the task-level result; the same instance is passed through DownloadProduct and each of
        /// its stages.
        /// </summary>
        public class ResultClass
        {
            /// <summary>
            /// Copied from m_SubResult by SyncResult; a negative value stops DownloadProduct after
            /// a stage.
            /// </summary>
            public int m_Result;
            /// <summary>
            /// Set once DownloadProduct has added the product's references; cleared by Reset.
            /// </summary>
            public bool m_bNeedRefreshStat;

            /// <summary>
            /// Kept internal; outside callers read progress through GetProgress.
            /// </summary>
            internal GetProgressClass m_ProgressClass;
            internal ResourceTaskHelper_Alt.ResultClass m_SubResult;

            public ResultClass()
            {
                m_Result = (int)COREModule.EM_COREMODULE_RESULT.OK;
                m_bNeedRefreshStat = false;

                m_ProgressClass = new GetProgressClass();
                m_SubResult = new ResourceTaskHelper_Alt.ResultClass();
            }

            /// <summary>
            /// Per-stage reset that keeps m_Result, the refresh flag and the product offset and
            /// delta.
            /// </summary>
            public void FlagReset()
            {
                m_SubResult.Reset();
                m_ProgressClass.m_TaskProgress.Reset();
            }

            /// <summary>
            /// Full reset used at the start of DownloadProduct and SyncResource, product progress
            /// included.
            /// </summary>
            public void Reset()
            {
                m_bNeedRefreshStat = false;
                m_Result = (int)COREModule.EM_COREMODULE_RESULT.OK;
                m_SubResult.Reset();
                m_ProgressClass.Reset();
            }

            /// <summary>
            /// The cancel is stored in the sub-result, where IsCancel and DownloadProduct read it,
            /// and is passed on to the task progress.
            /// </summary>
            public void Cancel()
            {
                m_SubResult.m_bCancelled = true;
                m_ProgressClass.Cancel();
            }

            public float GetProgress()
            {
                return m_ProgressClass.GetProgress();
            }

            internal bool IsCancel()
            {
                return m_SubResult.m_bCancelled;
            }

            /// <summary>
            /// Copies the task-level result up at the end of each stage or SyncResource call.
            /// </summary>
            internal void SyncResult()
            {
                m_Result = m_SubResult.m_Result;
            }
        }

        /// <summary>
        /// Product-level progress: an offset already counted as done plus a delta that scales the
        /// running download's task progress.
        /// </summary>
        internal class GetProgressClass
        {
            private float m_ProductDownloadProgressOffset;
            private float m_ProductDownloadProgressDelta;

            internal ResourceTaskHelper_Alt.GetProgressClass m_TaskProgress;

            internal GetProgressClass()
            {
                m_ProductDownloadProgressOffset = 0f;
                m_ProductDownloadProgressDelta = 0f;

                m_TaskProgress = new ResourceTaskHelper_Alt.GetProgressClass();
            }

            /// <summary>
            /// Example: offset 0.3, delta 0.45 and task progress 0.5 give 0.525; without a task
            /// progress object only the offset counts.
            /// </summary>
            internal float GetProgress()
            {
                if (m_TaskProgress != null)
                {
                    return m_ProductDownloadProgressOffset + m_ProductDownloadProgressDelta * m_TaskProgress.GetProgress();
                }

                return m_ProductDownloadProgressOffset;
            }

            internal void Cancel()
            {
                m_TaskProgress.Cancel();
            }

            internal void Reset()
            {
                m_ProductDownloadProgressOffset = 0f;
                m_ProductDownloadProgressDelta = 0f;

                m_TaskProgress.Reset();
            }

            /// <summary>
            /// Called when a download ends. It keeps the part reached, e.g. 0.1 + 0.2 × 0.5 = 0.2,
            /// then zeroes the delta and resets the task progress so the next stage starts from
            /// zero and nothing is counted twice.
            /// </summary>
            internal void UpdateProgress()
            {
                m_ProductDownloadProgressOffset += m_ProductDownloadProgressDelta * m_TaskProgress.GetProgress();
                m_ProductDownloadProgressDelta = 0f;
                m_TaskProgress.Reset();
            }

            /// <summary>
            /// Stage weight, later split by RecalculateProgressParams.
            /// </summary>
            internal void SetDelta(float delta)
            {
                m_ProductDownloadProgressDelta = delta;
            }

            /// <summary>
            /// Absolute value; used to move progress to a fixed stage boundary.
            /// </summary>
            internal void SetOffset(float offset)
            {
                m_ProductDownloadProgressOffset = offset;
            }

            /// <summary>
            /// Counts already-ready items at once. Example: delta 0.45, allcount 8, unfinishcount 2
            /// gives ratio 0.25, offset += 0.3375 and delta 0.1125 for the download. With nothing
            /// unfinished or no items, the whole delta is counted and false skips the download.
            /// </summary>
            internal bool RecalculateProgressParams(int allcount, int unfinishcount)
            {
                if (unfinishcount < 1 || allcount < 1)
                {
                    m_ProductDownloadProgressOffset += m_ProductDownloadProgressDelta;
                    return false;
                }

                // Float conversion avoids integer division, where 2 / 8 would give 0.
                float ratio = System.Convert.ToSingle(unfinishcount) / System.Convert.ToSingle(allcount);
                m_ProductDownloadProgressOffset += m_ProductDownloadProgressDelta * (1f - ratio);
                m_ProductDownloadProgressDelta *= ratio;

                return true;
            }
        }
    }
}
