/*
 * Downloads one product's resources as a Unity coroutine in four stages (targets, datasets,
 * models, videos) and keeps the product's reference counts in the four info managers reached
 * through m_ResInfoHelper. DownloadProduct runs each stage through an Update* coroutine. Each one
 * checks what is not ready, downloads it through the helper and then rebuilds this product's
 * references from the set's current ID lists. Progress is an offset plus a delta that scales the
 * helper's own progress, so GetProductDownloadProgress can be polled while the coroutine runs. The
 * cancel flag is cleared only in ResetStat, so ResetStat has to run before a download can proceed
 * after a cancel.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityJsonInterface;
using WebCommu;

namespace ResourceManager
{

    public class ProductDownloadHelper : MonoBehaviour
    {
        /// <summary>
        /// Supplies the download coroutines, their progress and task result, the web info cache and
        /// the target, dataset, model and video info managers; every method here dereferences it,
        /// so it must be assigned before any of them runs.
        /// </summary>
        public ResourceTaskHelper m_ResInfoHelper;

        /// <summary>
        /// Set to true once DownloadProduct has added the product's references, on the
        /// already-ready path as well; only ResetStat sets it back to false.
        /// </summary>
        [HideInInspector]
        public bool m_bNeedRefreshStat;

        /// <summary>
        /// Part of the overall progress already counted as done; DownloadProduct sets it to the
        /// fixed stage boundaries 0.1, 0.3, 0.75 and 1, and the Update* coroutines advance it
        /// inside a stage.
        /// </summary>
        private float m_ProductDownloadProgressOffset;
        /// <summary>
        /// Share of overall progress still covered by the helper's running download; each stage
        /// sets it to its weight, RecalculateProgressParams narrows it to the unfinished fraction,
        /// and it is set to zero when the stage ends.
        /// </summary>
        private float m_ProductDownloadProgressDelta;

        /// <summary>
        /// Set by CancelProductDownload and cleared only by ResetStat; DownloadProduct checks it on
        /// entry and between stages.
        /// </summary>
        private bool m_bCancel;

        /// <summary>
        /// COREModule result code: USER_CANCELLED, FAILED for an unknown id, a stage's negative
        /// task result, or the video stage's task result as is; the already-ready path leaves it
        /// unchanged.
        /// </summary>
        public int m_DownloadResult;

        // Use this for initialization
        void Start()
        {

        }

        // Update is called once per frame
        void Update()
        {

        }

        /// <summary>
        /// Prepares for a new download by zeroing progress, clearing the cancel flag, the helper's
        /// download flag and the refresh flag, and setting the result back to OK.
        /// </summary>
        public void ResetStat()
        {
            m_ProductDownloadProgressOffset = 0f;
            m_ProductDownloadProgressDelta = 0f;
            m_bCancel = false;

            m_ResInfoHelper.ResetDownloadFlag();
            m_bNeedRefreshStat = false;

            m_DownloadResult = (int)COREModule.EM_COREMODULE_RESULT.OK;
        }

        /// <summary>
        /// Example: in the model stage with nothing ready, offset 0.3 and delta 0.45; with the
        /// helper at 0.5 this returns 0.3 + 0.45 × 0.5 = 0.525.
        /// </summary>
        public float GetProductDownloadProgress()
        {
            return m_ProductDownloadProgressOffset + m_ProductDownloadProgressDelta * m_ResInfoHelper.GetDownloadResProgress();
        }

        /// <summary>
        /// Stage weights 0.1, 0.2, 0.45 and 0.25 add up to 1, and after each stage the offset is
        /// set to the running total, replacing whatever a stage accumulated. A negative helper task
        /// result ends the run with that code. The local cancel flag is only looked at between
        /// stages; the running helper download is told to cancel through CancelProductDownload.
        /// </summary>
        public IEnumerator DownloadProduct(int id, ProductInfoManager pManager, Dictionary<int, ProductResSet> pResSet)
        {
            if (m_bCancel)
            {
                m_DownloadResult = (int)COREModule.EM_COREMODULE_RESULT.USER_CANCELLED;
                yield break;
            }

            // Only the offset is reset here; each Update* coroutine sets its own delta.
            m_ProductDownloadProgressOffset = 0f;
            m_ResInfoHelper.ResetDownloadFlag();

            // An id with no resource set is reported as FAILED before RequestProduct is called.
            if (!pResSet.ContainsKey(id))
            {
                m_DownloadResult = (int)COREModule.EM_COREMODULE_RESULT.FAILED;
                yield break;
            }

            pManager.RequestProduct(id);

            ProductResSet resset = pResSet[id];

            // A product already Ready downloads nothing but still gains references to all of its
            // resources.
            if (resset.GetProductStat() == ProductResSet.ResourceStat.Ready)
            {
                AddProductResRef(resset);
                m_bNeedRefreshStat = true;
                yield break;
            }

            // References are added before the stages start; each stage then drops and re-adds this
            // product's references for its own resource type.
            AddProductResRef(resset);
            m_bNeedRefreshStat = true;

            // ---------- target download starts here -----------

            // update targets
            yield return StartCoroutine(UpdateTargetsBundles(resset, 0.1f));
            // Negative task results mean a failed stage and are passed to m_DownloadResult
            // unchanged.
            if (m_ResInfoHelper.m_TaskResult < 0)
            {
                m_DownloadResult = m_ResInfoHelper.m_TaskResult;
                yield break;
            }

            // End of the target stage: 0 + 0.1.
            m_ProductDownloadProgressOffset = 0.1f;
            if (m_bCancel)
            {
                m_DownloadResult = (int)COREModule.EM_COREMODULE_RESULT.USER_CANCELLED;
                yield break;
            }

            // ---------- dataset download starts here -----------

            resset.InitDataset_ModelDependents(m_ResInfoHelper.g_TargetInfoManager, m_ResInfoHelper.g_DatasetInfoManager, m_ResInfoHelper.g_ModelInfoManager);

            // update datasets
            yield return StartCoroutine(UpdateDatasets(resset, 0.2f));
            if (m_ResInfoHelper.m_TaskResult < 0)
            {
                m_DownloadResult = m_ResInfoHelper.m_TaskResult;
                yield break;
            }

            // Targets plus datasets: 0.1 + 0.2.
            m_ProductDownloadProgressOffset = 0.3f;
            if (m_bCancel)
            {
                m_DownloadResult = (int)COREModule.EM_COREMODULE_RESULT.USER_CANCELLED;
                yield break;
            }

            // ---------- model download starts here -----------

            // update models
            yield return StartCoroutine(UpdateModelAssets(resset, 0.45f));
            if (m_ResInfoHelper.m_TaskResult < 0)
            {
                m_DownloadResult = m_ResInfoHelper.m_TaskResult;
                yield break;
            }

            // After models: 0.3 + 0.45.
            m_ProductDownloadProgressOffset = 0.75f;
            if (m_bCancel)
            {
                m_DownloadResult = (int)COREModule.EM_COREMODULE_RESULT.USER_CANCELLED;
                yield break;
            }

            // ---------- video download starts here -----------

            resset.InitVideoDependents(m_ResInfoHelper.g_ModelInfoManager, m_ResInfoHelper.g_VideoInfoManager);

            // 更新视频
            yield return StartCoroutine(UpdateVideos(resset, 0.25f));
            // The video stage's task result becomes the final result whether or not it is
            // negative; the offset reaches 1 only when it is not.
            m_DownloadResult = m_ResInfoHelper.m_TaskResult;
            if (m_ResInfoHelper.m_TaskResult >= 0)
            {
                m_ProductDownloadProgressOffset = 1f;
            }
        }

        /// <summary>
        /// The flag is seen by DownloadProduct between stages and on every later call until
        /// ResetStat; the helper is asked to cancel its running download.
        /// </summary>
        public void CancelProductDownload()
        {
            m_bCancel = true;
            m_ResInfoHelper.CancelDownload();
        }

        /// <summary>
        /// Releases product id in the product manager and removes its references from all four info
        /// managers.
        /// </summary>
        public void DeleteProduct(int id, ProductInfoManager pManager)
        {
            pManager.ReleaseProduct(id);

            m_ResInfoHelper.g_TargetInfoManager.DecRef(id);
            m_ResInfoHelper.g_DatasetInfoManager.DecRef(id);
            m_ResInfoHelper.g_ModelInfoManager.DecRef(id);
            m_ResInfoHelper.g_VideoInfoManager.DecRef(id);
        }

        /// <summary>
        /// Splits the current stage weight by how much is still missing, counting ready items as
        /// done at once. Example: delta 0.2, allcount 10, unfinishcount 4 gives ratio 0.4, offset
        /// += 0.12 and delta 0.08 left for the download. With nothing unfinished or an empty total,
        /// the whole weight counts as done and false tells the caller to skip downloading.
        /// </summary>
        private bool RecalculateProgressParams(int allcount, int unfinishcount)
        {
            if (unfinishcount < 1)
            {
                m_ProductDownloadProgressOffset += m_ProductDownloadProgressDelta;
                return false;
            }

            if (allcount < 1)
            {
                m_ProductDownloadProgressOffset += m_ProductDownloadProgressDelta;
                return false;
            }

            // Float conversion avoids integer division, where 4 / 10 would give 0.
            float ratio = Convert.ToSingle(unfinishcount) / Convert.ToSingle(allcount);
            m_ProductDownloadProgressOffset += m_ProductDownloadProgressDelta * (1f - ratio);
            m_ProductDownloadProgressDelta *= ratio;

            return true;
        }

        /// <summary>
        /// Target stage: checks target status against the cached web info, collects unready target
        /// asset IDs and downloads them, then folds the helper's final progress into the offset.
        /// Afterwards it checks again and rebuilds this product's target references from the set's
        /// current list; the rebuild runs whether or not the download succeeded.
        /// </summary>
        private IEnumerator UpdateTargetsBundles(ProductResSet pset, float delta)
        {
            m_ProductDownloadProgressDelta = delta;

            m_ResInfoHelper.ResetDownloadFlag();

            HashSet<string> targetlist_unfinish = new HashSet<string>();

            pset.CheckTargetUpdate(m_ResInfoHelper.g_WebInfoCache.m_AllTargetWebInfo, m_ResInfoHelper.g_TargetInfoManager);
            pset.GetUnReadyTargetsAssetIDs(targetlist_unfinish);

            // 计算进度参数
            int allcount = pset.GetAllTargetsAssetCount();
            if (RecalculateProgressParams(allcount, targetlist_unfinish.Count))
            {
                // 下载更新
                yield return StartCoroutine(m_ResInfoHelper.DownloadTargetRes(targetlist_unfinish));

                // Keeps the part of the delta the helper reached; the delta is zeroed next so
                // later progress polls do not add it a second time.
                m_ProductDownloadProgressOffset += m_ProductDownloadProgressDelta * m_ResInfoHelper.GetDownloadResProgress();
            }

            m_ProductDownloadProgressDelta = 0f;


            // Repeats the check so it runs against the managers' state after the download.
            pset.CheckTargetUpdate(m_ResInfoHelper.g_WebInfoCache.m_AllTargetWebInfo, m_ResInfoHelper.g_TargetInfoManager);

            // Removes this product's target references so the loop below can add them back for the
            // current asset ID list.
            m_ResInfoHelper.g_TargetInfoManager.DecRef(pset.ID);

            // The unfinished set is reused as the buffer for all target asset IDs.
            targetlist_unfinish.Clear();
            pset.AddAllTargetsAssetIDs(targetlist_unfinish);

            foreach (string aid in targetlist_unfinish)
            {
                m_ResInfoHelper.g_TargetInfoManager.AddRef(aid, pset.ID);
            }
        }

        /// <summary>
        /// Dataset stage, with the same check, download, re-check and reference rebuild as the
        /// target stage; DownloadProduct calls InitDataset_ModelDependents just before it.
        /// </summary>
        private IEnumerator UpdateDatasets(ProductResSet pset, float delta)
        {
            m_ProductDownloadProgressDelta = delta;

            m_ResInfoHelper.ResetDownloadFlag();

            pset.CheckDatasetUpdate(m_ResInfoHelper.g_WebInfoCache.m_AllDatasetWebInfo, m_ResInfoHelper.g_DatasetInfoManager);
            HashSet<string> dataset_unfinish = new HashSet<string>();
            pset.GetUnReadyDatasetIDs(dataset_unfinish);

            // 计算进度参数
            int allcount = pset.GetAllDatasetCount();
            if (RecalculateProgressParams(allcount, dataset_unfinish.Count))
            {
                // 下载更新
                yield return StartCoroutine(m_ResInfoHelper.DownloadDatasetRes(dataset_unfinish));

                m_ProductDownloadProgressOffset += m_ProductDownloadProgressDelta * m_ResInfoHelper.GetDownloadResProgress();
            }

            m_ProductDownloadProgressDelta = 0f;


            pset.CheckDatasetUpdate(m_ResInfoHelper.g_WebInfoCache.m_AllDatasetWebInfo, m_ResInfoHelper.g_DatasetInfoManager);

            m_ResInfoHelper.g_DatasetInfoManager.DecRef(pset.ID);

            dataset_unfinish.Clear();
            pset.AddAllDatasetIDs(dataset_unfinish);

            foreach (string aid in dataset_unfinish)
            {
                m_ResInfoHelper.g_DatasetInfoManager.AddRef(aid, pset.ID);
            }
        }

        /// <summary>
        /// Model stage, with the same steps against the model web info and manager; DownloadProduct
        /// gives it the largest weight, 0.45.
        /// </summary>
        private IEnumerator UpdateModelAssets(ProductResSet pset, float delta)
        {
            m_ProductDownloadProgressDelta = delta;

            m_ResInfoHelper.ResetDownloadFlag();

            pset.CheckModelUpdate(m_ResInfoHelper.g_WebInfoCache.m_AllModelWebInfo, m_ResInfoHelper.g_ModelInfoManager);
            HashSet<string> model_unfinish = new HashSet<string>();
            pset.GetUnReadyModelsAssetIDs(model_unfinish);

            // 计算进度参数
            int allcount = pset.GetAllModelsAssetCount();

            if (RecalculateProgressParams(allcount, model_unfinish.Count))
            {
                // 下载更新
                yield return StartCoroutine(m_ResInfoHelper.DownloadModelRes(model_unfinish));

                m_ProductDownloadProgressOffset += m_ProductDownloadProgressDelta * m_ResInfoHelper.GetDownloadResProgress();
            }

            m_ProductDownloadProgressDelta = 0f;


            pset.CheckModelUpdate(m_ResInfoHelper.g_WebInfoCache.m_AllModelWebInfo, m_ResInfoHelper.g_ModelInfoManager);

            m_ResInfoHelper.g_ModelInfoManager.DecRef(pset.ID);

            model_unfinish.Clear();
            pset.AddAllModelsAssetIDs(model_unfinish);

            foreach (string aid in model_unfinish)
            {
                m_ResInfoHelper.g_ModelInfoManager.AddRef(aid, pset.ID);
            }
        }

        /// <summary>
        /// Video stage, run after InitVideoDependents with the same steps; its task result is the
        /// one DownloadProduct reports.
        /// </summary>
        private IEnumerator UpdateVideos(ProductResSet pset, float delta)
        {
            m_ProductDownloadProgressDelta = delta;

            m_ResInfoHelper.ResetDownloadFlag();

            pset.CheckVideoUpdate(m_ResInfoHelper.g_WebInfoCache.m_AllVideoWebInfo, m_ResInfoHelper.g_VideoInfoManager);
            HashSet<string> video_unfinish = new HashSet<string>();
            pset.GetUnReadyVideoIDs(video_unfinish);

            // 计算进度参数
            int allcount = pset.GetAllVideoCount();

            if (RecalculateProgressParams(allcount, video_unfinish.Count))
            {
                // 下载更新
                yield return StartCoroutine(m_ResInfoHelper.DownloadVideoRes(video_unfinish));

                m_ProductDownloadProgressOffset += m_ProductDownloadProgressDelta * m_ResInfoHelper.GetDownloadResProgress();
            }

            m_ProductDownloadProgressDelta = 0f;


            pset.CheckVideoUpdate(m_ResInfoHelper.g_WebInfoCache.m_AllVideoWebInfo, m_ResInfoHelper.g_VideoInfoManager);

            m_ResInfoHelper.g_VideoInfoManager.DecRef(pset.ID);

            video_unfinish.Clear();
            pset.AddAllVideoIDs(video_unfinish);

            foreach (string aid in video_unfinish)
            {
                m_ResInfoHelper.g_VideoInfoManager.AddRef(aid, pset.ID);
            }
        }


        /// <summary>
        /// Adds a reference from pset.ID to every target asset, dataset, model asset and video ID.
        /// One HashSet is cleared and reused for the four lists, so an ID listed twice within one
        /// list gets a single reference.
        /// </summary>
        private void AddProductResRef(ProductResSet pset)
        {
            HashSet<string> idlist = new HashSet<string>();

            idlist.Clear();

            pset.AddAllTargetsAssetIDs(idlist);

            foreach (string aid in idlist)
            {
                m_ResInfoHelper.g_TargetInfoManager.AddRef(aid, pset.ID);
            }

            idlist.Clear();

            pset.AddAllDatasetIDs(idlist);

            foreach (string did in idlist)
            {
                m_ResInfoHelper.g_DatasetInfoManager.AddRef(did, pset.ID);
            }

            idlist.Clear();

            pset.AddAllModelsAssetIDs(idlist);

            foreach (string aid in idlist)
            {
                m_ResInfoHelper.g_ModelInfoManager.AddRef(aid, pset.ID);
            }

            idlist.Clear();

            pset.AddAllVideoIDs(idlist);

            foreach (string did in idlist)
            {
                m_ResInfoHelper.g_VideoInfoManager.AddRef(did, pset.ID);
            }
        }

        /// <summary>
        /// Rebuilds all four reference lists for product id by removing them and adding them back
        /// from the set's current IDs; an unknown id is ignored.
        /// </summary>
        public void RefreshProductResRef(int id, Dictionary<int, ProductResSet> pResSet)
        {
            if (!pResSet.ContainsKey(id))
            {
                return;
            }

            ProductResSet pset = pResSet[id];

            m_ResInfoHelper.g_TargetInfoManager.DecRef(id);
            m_ResInfoHelper.g_DatasetInfoManager.DecRef(id);
            m_ResInfoHelper.g_ModelInfoManager.DecRef(id);
            m_ResInfoHelper.g_VideoInfoManager.DecRef(id);

            AddProductResRef(pset);
        }

        /// <summary>
        /// Adds references for product id without removing existing ones; an unknown id is ignored.
        /// </summary>
        public void AddProductResRef(int id, Dictionary<int, ProductResSet> pResSet)
        {
            if (!pResSet.ContainsKey(id))
            {
                return;
            }

            ProductResSet pset = pResSet[id];

            AddProductResRef(pset);
        }

        /// <summary>
        /// Updates the set's status without downloading. It runs in DownloadProduct's order:
        /// targets, then dataset and model dependents from the target manager, datasets, models,
        /// video dependents from the model manager, and videos. It then recalculates and returns
        /// the product stat; an unknown id reports NotDownload.
        /// </summary>
        public ProductResSet.ResourceStat RefreshProductStat(int id, Dictionary<int, ProductResSet> pResSet)
        {
            if (!pResSet.ContainsKey(id))
            {
                return ProductResSet.ResourceStat.NotDownload;
            }

            ProductResSet pset = pResSet[id];
            
            pset.CheckTargetUpdate(m_ResInfoHelper.g_WebInfoCache.m_AllTargetWebInfo, m_ResInfoHelper.g_TargetInfoManager);

            pset.InitDataset_ModelDependents(m_ResInfoHelper.g_TargetInfoManager, m_ResInfoHelper.g_DatasetInfoManager, m_ResInfoHelper.g_ModelInfoManager);
            pset.CheckDatasetUpdate(m_ResInfoHelper.g_WebInfoCache.m_AllDatasetWebInfo, m_ResInfoHelper.g_DatasetInfoManager);

            pset.CheckModelUpdate(m_ResInfoHelper.g_WebInfoCache.m_AllModelWebInfo, m_ResInfoHelper.g_ModelInfoManager);


            pset.InitVideoDependents(m_ResInfoHelper.g_ModelInfoManager, m_ResInfoHelper.g_VideoInfoManager);
            pset.CheckVideoUpdate(m_ResInfoHelper.g_WebInfoCache.m_AllVideoWebInfo, m_ResInfoHelper.g_VideoInfoManager);

            pset.CalculateProductResStat();

            return pset.GetProductStat();
        }
    }
}
