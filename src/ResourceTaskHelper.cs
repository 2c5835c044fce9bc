using UnityEngine;
using System.Collections;
using System.Collections.Generic;

using WebCommu;

using UnityJsonInterface;

using ResourceManager;

namespace ResourceManager
{
    public class ResourceTaskHelper : MonoBehaviour
    {

        /// <summary>
        /// None of the g_ references are assigned in this class, so they must be set on the
        /// component before any sync or download coroutine runs; g_WebCallClass is only passed
        /// through to GetFileInfoClass.GetFileInfos.
        /// </summary>
        public WebCallClass g_WebCallClass;

        /// <summary>
        /// Shared cache that the Sync...Info callbacks fill and the Gen...DownloadTask methods read
        /// back by id; an id with no entry there gets an error task instead of a normal one.
        /// </summary>
        public WebInfodataCache g_WebInfoCache;

        public TargetAssetBundleInfoManager g_TargetInfoManager;

        public DatasetInfoManager g_DatasetInfoManager;

        public ModelAssetBundleInfoManager g_ModelInfoManager;

        public VideoAssetFileInfoManager g_VideoInfoManager;

        public ImageResInfoManager g_ImageInfoManager;

        /// <summary>
        /// Passed both to every info request and to the video info manager when it builds a video
        /// task.
        /// </summary>
        public JsonInterface g_Json;

        /// <summary>
        /// Upper bound on attempts: every retry loop here decrements a counter after each pass and
        /// stops at zero, so one info request or one download call runs at most five passes.
        /// </summary>
        public const int c_RetryTime = 5;

        /// <summary>
        /// The id set that every sync and task-generation step reads. The DownloadRes and
        /// DownloadXxxRes coroutines overwrite it, first with the caller's ids and later with only
        /// the failed ones, so its earlier contents do not survive a download call.
        /// </summary>
        [HideInInspector]
        public HashSet<string> m_RequestInfoIDs;

        /// <summary>
        /// One checksum helper, created in Awake and handed to every task's StartDownload.
        /// </summary>
        private MyCRCClass m_CRC;

        /// <summary>
        /// Tasks for the current pass, in download order; each Gen... method clears it before
        /// filling it.
        /// </summary>
        private List<IDownloadInterf> m_DownloadTask;

        /// <summary>
        /// Maps each id to its result code for tasks that reported a non-OK result in the current
        /// pass. Entries are added with Dictionary.Add, so an id may be reported as failed at most
        /// once per pass or the callback throws.
        /// </summary>
        private Dictionary<string, int> m_FailedDownloadTask;

        /// <summary>
        /// Set by CancelDownload and cleared only by ResetDownloadFlag; the download loops check it
        /// before each task and at the start of each pass.
        /// </summary>
        internal bool m_bCancelled = false;

        /// <summary>
        /// The task whose StartDownload coroutine is running, or null between tasks and passes;
        /// read for progress and for abort.
        /// </summary>
        private IDownloadInterf m_CurrentTask = null;

        /// <summary>
        /// Progress share of one task, fixed at 1 / task count on the first pass of a download
        /// call; m_DownloadResOffset is the sum of the shares of tasks that already succeeded.
        /// </summary>
        private float m_DownloadResDelta = 0.0f;
        private float m_DownloadResOffset = 0.0f;
        /// <summary>
        /// Threshold for treating the share as not yet computed; the reset value 0 is below it.
        /// </summary>
        private const float m_mindelta = 0.000001f;

        //Init
        private void Awake()
        {
            // All collections are created here, so nothing in this class may be called on a
            // component whose Awake has not run, or these fields are still null.
            m_CRC = new MyCRCClass();

            m_DownloadTask = new List<IDownloadInterf>();
            m_FailedDownloadTask = new Dictionary<string, int>();

            m_RequestInfoIDs = new HashSet<string>();
        }

        // Use this for initialization
        void Start()
        {

        }

        // Update is called once per frame
        void Update()
        {

        }

        //Get images infomations form web
        //Need give m_RequestInfoIDs
        //If success, m_TaskResult = 1, else m_TaskResult <= 0. negative means hadling
        public IEnumerator SyncImagesInfo()
        {
            // With no ids there is nothing to fetch, so the step reports OK without a web call;
            // callers whose filter removed every id still go on to task generation.
            if (m_RequestInfoIDs.Count < 1)
            {
                m_TaskResult = (int)COREModule.EM_COREMODULE_RESULT.OK;
                yield break;
            }

            // FAILED stays the result if the callback never runs. Each pass waits until
            // GetFileInfos finishes, and the callback writes its code to m_TaskResult; any
            // positive code is normalized to OK and ends the loop. After five non-positive results
            // the last code is kept, and because callers stop only on a negative value, a zero
            // lets them continue.
            m_TaskResult = (int)COREModule.EM_COREMODULE_RESULT.FAILED;
            int retry = c_RetryTime;
            do
            {

                // The platform comes from ConvertPlatformInt, so an editor session requests the
                // same platform's files as the matching device build.
                yield return StartCoroutine(GetFileInfoClass.GetFileInfos(ConvertPlatformInt(Application.platform), m_RequestInfoIDs, OnImagesRequestReturn, g_WebCallClass, g_Json));

                retry--;

                if (m_TaskResult > 0)
                {
                    m_TaskResult = (int)COREModule.EM_COREMODULE_RESULT.OK;
                    break;
                }

            } while (retry > 0);
        }

        /// <summary>
        /// Caches the web list only on a positive result; the string argument is not used.
        /// </summary>
        void OnImagesRequestReturn(int result, string str, List<WebFileInfo> list)
        {
            m_TaskResult = result;
            if (result > 0)
            {
                g_WebInfoCache.UpdateImageInfo(list);
            }
        }

        //Get targets infomations form web
        //Need give m_RequestInfoIDs
        //If success, m_TaskResult = 1, else m_TaskResult <= 0. negative means hadling
        public IEnumerator SyncTargetsInfo()
        {
            // Same empty-set shortcut and five-attempt loop as SyncImagesInfo; only the callback
            // differs, storing target information.
            if (m_RequestInfoIDs.Count < 1)
            {
                m_TaskResult = (int)COREModule.EM_COREMODULE_RESULT.OK;
                yield break;
            }

            m_TaskResult = (int)COREModule.EM_COREMODULE_RESULT.FAILED;
            int retry = c_RetryTime;
            do
            {

                yield return StartCoroutine(GetFileInfoClass.GetFileInfos(ConvertPlatformInt(Application.platform), m_RequestInfoIDs, OnTargetRequestReturn, g_WebCallClass, g_Json));

                retry--;

                if (m_TaskResult > 0)
                {
                    m_TaskResult = (int)COREModule.EM_COREMODULE_RESULT.OK;
                    break;
                }

            } while (retry > 0);
        }

        /// <summary>
        /// A positive result is cached as target info for GenTargetsDownloadTask to read.
        /// </summary>
        void OnTargetRequestReturn(int result, string str, List<WebFileInfo> list)
        {
            m_TaskResult = result;
            if (result > 0)
            {
                g_WebInfoCache.UpdateTargetInfo(list);
            }
        }

        //Get datasets infomations form web
        //Need give m_RequestInfoIDs
        //If success, m_TaskResult = 1, else m_TaskResult <= 0. negative means hadling
        public IEnumerator SyncDatasetsInfo()
        {
            // Same flow as SyncImagesInfo, with the callback storing dataset information.
            if (m_RequestInfoIDs.Count < 1)
            {
                m_TaskResult = (int)COREModule.EM_COREMODULE_RESULT.OK;
                yield break;
            }

            m_TaskResult = (int)COREModule.EM_COREMODULE_RESULT.FAILED;
            int retry = c_RetryTime;
            do
            {

                yield return StartCoroutine(GetFileInfoClass.GetFileInfos(ConvertPlatformInt(Application.platform), m_RequestInfoIDs, OnDatasetRequestReturn, g_WebCallClass, g_Json));

                retry--;

                if (m_TaskResult > 0)
                {
                    m_TaskResult = (int)COREModule.EM_COREMODULE_RESULT.OK;
                    break;
                }

            } while (retry > 0);
        }

        /// <summary>
        /// A positive result is cached as dataset info for GenDatasetsDownloadTask.
        /// </summary>
        void OnDatasetRequestReturn(int result, string str, List<WebFileInfo> list)
        {
            m_TaskResult = result;
            if (result > 0)
            {
                g_WebInfoCache.UpdateDatasetInfo(list);
            }
        }

        //Get models infomations form web
        //Need give m_RequestInfoIDs
        //If success, m_TaskResult = 1, else m_TaskResult <= 0. negative means hadling
        public IEnumerator SyncModelsInfo()
        {
            // Same flow as SyncImagesInfo, with the callback storing model information.
            if (m_RequestInfoIDs.Count < 1)
            {
                m_TaskResult = (int)COREModule.EM_COREMODULE_RESULT.OK;
                yield break;
            }

            m_TaskResult = (int)COREModule.EM_COREMODULE_RESULT.FAILED;
            int retry = c_RetryTime;
            do
            {

                yield return StartCoroutine(GetFileInfoClass.GetFileInfos(ConvertPlatformInt(Application.platform), m_RequestInfoIDs, OnModelRequestReturn, g_WebCallClass, g_Json));

                retry--;

                if (m_TaskResult > 0)
                {
                    m_TaskResult = (int)COREModule.EM_COREMODULE_RESULT.OK;
                    break;
                }

            } while (retry > 0);
        }

        /// <summary>
        /// A positive result is cached as model info for GenModelsDownloadTask.
        /// </summary>
        void OnModelRequestReturn(int result, string str, List<WebFileInfo> list)
        {
            m_TaskResult = result;
            if (result > 0)
            {
                g_WebInfoCache.UpdateModelInfo(list);
            }
        }

        //Get videos infomations form web
        //Need give m_RequestInfoIDs
        //If success, m_TaskResult = 1, else m_TaskResult <= 0. negative means hadling
        public IEnumerator SyncVideosInfo()
        {
            // Same flow as SyncImagesInfo, with the callback storing video information.
            if (m_RequestInfoIDs.Count < 1)
            {
                m_TaskResult = (int)COREModule.EM_COREMODULE_RESULT.OK;
                yield break;
            }

            m_TaskResult = (int)COREModule.EM_COREMODULE_RESULT.FAILED;
            int retry = c_RetryTime;
            do
            {

                yield return StartCoroutine(GetFileInfoClass.GetFileInfos(ConvertPlatformInt(Application.platform), m_RequestInfoIDs, OnVideoRequestReturn, g_WebCallClass, g_Json));

                retry--;

                if (m_TaskResult > 0)
                {
                    m_TaskResult = (int)COREModule.EM_COREMODULE_RESULT.OK;
                    break;
                }

            } while (retry > 0);
        }

        /// <summary>
        /// A positive result is cached as video info for GenVideosDownloadTask.
        /// </summary>
        void OnVideoRequestReturn(int result, string str, List<WebFileInfo> list)
        {
            m_TaskResult = result;
            if (result > 0)
            {
                g_WebInfoCache.UpdateVideoInfo(list);
            }
        }

        /// <summary>
        /// Builds one task per requested id from the image cache. An id with no cached info gets an
        /// error task from the image manager, so it still has a task in the download pass. A null
        /// task from either call is skipped; that id then gets no task, and nothing in this class
        /// reports it as failed or retries it.
        /// </summary>
        public void GenImagesDownloadTask()
        {
            m_DownloadTask.Clear();

            foreach (string id in m_RequestInfoIDs)
            {
                WebFileInfo fileinfo = g_WebInfoCache.GetImageInfo(id);

                if (fileinfo == null)
                {
                    //Error
                    ImageResDownloadTask task = g_ImageInfoManager.GenErrorTask(id);

                    if (task != null)
                        m_DownloadTask.Add(task);
                    continue;
                }

                ImageResDownloadTask dltask = g_ImageInfoManager.GenTask(fileinfo);

                if (dltask != null)
                    m_DownloadTask.Add(dltask);
            }
        }

        /// <summary>
        /// Builds image tasks straight from the web response instead of the cache. It clears the
        /// list, requests info for m_RequestInfoIDs up to five times, and OnImgResInfoResult
        /// appends tasks on the first positive result. Failed attempts add nothing, so the list
        /// holds tasks from at most one response. The signature fits SyncInfoDele, so it can be the
        /// step passed to DownloadRes(SyncInfoDele).
        /// </summary>
        public IEnumerator GenImgResDownloadTask()
        {
            m_DownloadTask.Clear();

            int retry = c_RetryTime;
            m_TaskResult = (int)COREModule.EM_COREMODULE_RESULT.FAILED;
            do
            {

                yield return StartCoroutine(GetFileInfoClass.GetFileInfos(ConvertPlatformInt(Application.platform), m_RequestInfoIDs, OnImgResInfoResult, g_WebCallClass, g_Json));

                retry--;

                if (m_TaskResult > 0)
                {
                    m_TaskResult = (int)COREModule.EM_COREMODULE_RESULT.OK;
                    break;
                }

            } while (retry > 0);
        }

        /// <summary>
        /// Indexes the response by m_ID so each requested id needs one lookup; Dictionary.Add
        /// throws if the response lists an id twice. Tasks follow the order of m_RequestInfoIDs,
        /// not of the response, and absent ids get error tasks: requesting {a, b} with a response
        /// holding only a yields a normal task for a and an error task for b.
        /// </summary>
        void OnImgResInfoResult(int result, string str, List<WebFileInfo> list)
        {
            m_TaskResult = result;
            if (result > 0)
            {
                Dictionary<string, int> tables = new Dictionary<string, int>();

                for (int i = 0; i < list.Count; i++)
                {
                    tables.Add(list[i].m_ID, i);
                }

                foreach (string id in m_RequestInfoIDs)
                {
                    if (tables.ContainsKey(id))
                    {
                        //Found
                        ImageResDownloadTask dltask = g_ImageInfoManager.GenTask(list[tables[id]]);

                        if (dltask != null)
                            m_DownloadTask.Add(dltask);

                    }
                    else
                    {
                        //Not Found
                        ImageResDownloadTask task = g_ImageInfoManager.GenErrorTask(id);

                        if (task != null)
                            m_DownloadTask.Add(task);
                    }

                }

            }
        }

        /// <summary>
        /// Same as GenImagesDownloadTask, over the target cache and target manager.
        /// </summary>
        public void GenTargetsDownloadTask()
        {
            m_DownloadTask.Clear();

            foreach (string id in m_RequestInfoIDs)
            {
                WebFileInfo fileinfo = g_WebInfoCache.GetTargetInfo(id);

                if (fileinfo == null)
                {
                    //Error
                    TargetAssetDownloadTask task = g_TargetInfoManager.GenErrorTask(id);

                    if (task != null)
                        m_DownloadTask.Add(task);
                    continue;
                }

                TargetAssetDownloadTask dltask = g_TargetInfoManager.GenTask(fileinfo);

                if (dltask != null)
                    m_DownloadTask.Add(dltask);
            }
        }

        /// <summary>
        /// Same as GenImagesDownloadTask, over the dataset cache and dataset manager.
        /// </summary>
        public void GenDatasetsDownloadTask()
        {
            m_DownloadTask.Clear();

            foreach (string id in m_RequestInfoIDs)
            {
                WebFileInfo fileinfo = g_WebInfoCache.GetDatasetInfo(id);

                if (fileinfo == null)
                {
                    //Error
                    DatasetDownloadTask task = g_DatasetInfoManager.GenErrorTask(id);

                    if (task != null)
                        m_DownloadTask.Add(task);
                    continue;
                }

                DatasetDownloadTask dltask = g_DatasetInfoManager.GenTask(fileinfo);

                if (dltask != null)
                    m_DownloadTask.Add(dltask);
            }
        }

        /// <summary>
        /// Same as GenImagesDownloadTask, over the model cache and model manager.
        /// </summary>
        public void GenModelsDownloadTask()
        {
            m_DownloadTask.Clear();

            foreach (string id in m_RequestInfoIDs)
            {
                WebFileInfo fileinfo = g_WebInfoCache.GetModelInfo(id);

                if (fileinfo == null)
                {
                    //Error
                    ModelAssetBundleDownloadTask task = g_ModelInfoManager.GenErrorTask(id);

                    if (task != null)
                        m_DownloadTask.Add(task);
                    continue;
                }

                ModelAssetBundleDownloadTask dltask = g_ModelInfoManager.GenTask(fileinfo);

                if (dltask != null)
                    m_DownloadTask.Add(dltask);
            }
        }

        /// <summary>
        /// Same as GenImagesDownloadTask over the video cache, except that the video manager also
        /// gets g_Json to build a normal task.
        /// </summary>
        public void GenVideosDownloadTask()
        {
            m_DownloadTask.Clear();

            foreach(string id in m_RequestInfoIDs)
            {
                WebFileInfo fileinfo = g_WebInfoCache.GetVideoInfo(id);

                if(fileinfo == null)
                {
                    //Error
                    VideoAssetDownloadTask task = g_VideoInfoManager.GenErrorTask(id);

                    if(task != null)
                        m_DownloadTask.Add(task);
                    continue;
                }

               VideoAssetDownloadTask dltask = g_VideoInfoManager.GenTask(fileinfo, g_Json);

                if(dltask != null)
                    m_DownloadTask.Add(dltask);
            }
        }

        /// <summary>
        /// Single pass over the current task list with no retry and no progress setup. It clears
        /// old failures and stops with USER_CANCELLED if a cancel is seen before a task. Otherwise
        /// it leaves m_TaskResult as earlier steps set it, and the failed ids stay in
        /// m_FailedDownloadTask for the caller.
        /// </summary>
        private IEnumerator DownloadRes()
        {
            m_FailedDownloadTask.Clear();
            for (int i = 0; i < m_DownloadTask.Count; i++)
            {
                if (m_bCancelled)
                {
                    m_TaskResult = (int)COREModule.EM_COREMODULE_RESULT.USER_CANCELLED;
                    break;
                }
                m_CurrentTask = m_DownloadTask[i];

                // Tasks run one at a time: the yield waits for this task's coroutine to end before
                // the next starts, and the task reports back through OnDownloadResResult.
                yield return StartCoroutine(m_CurrentTask.StartDownload(this, m_CRC, OnDownloadResResult));

            }
            m_CurrentTask = null;
        }

        /// <summary>
        /// Overall progress of the current download call. Succeeded tasks contribute
        /// m_DownloadResOffset, and the running task adds its own fraction scaled by one share.
        /// With 4 tasks the share is 0.25; two successes give an offset of 0.5, and the third task
        /// at 0.4 gives 0.5 + 0.4 * 0.25 = 0.6. Failed tasks add nothing, so the value stays short
        /// of full until retries succeed.
        /// </summary>
        public float GetDownloadResProgress()
        {
            float progress = 0.0f;

            if (m_CurrentTask != null)
            {
                // The task writes its own progress fraction into the ref argument.
                m_CurrentTask.GetTaskStat(ref progress);
                return m_DownloadResOffset + (progress * m_DownloadResDelta);
            }
            else
                return m_DownloadResOffset;
        }

        /// <summary>
        /// Download with retries where the caller supplies the step that fills m_DownloadTask, such
        /// as GenImgResDownloadTask. The caller must fill m_RequestInfoIDs first, since this
        /// overload only replaces it on a retry. Each pass runs the step and downloads every task.
        /// On failures it keeps only the failed ids for the next pass, and after five such passes
        /// m_TaskResult stays FAILED.
        /// </summary>
        public IEnumerator DownloadRes(SyncInfoDele  GenTaskCoroutine)
        {
            m_DownloadResOffset = 0.0f;
            m_DownloadResDelta = 0.0f;
            m_CurrentTask = null;

            // A cancel left over from an earlier call ends this one at once; the flag is not
            // cleared here.
            if (m_bCancelled)
            {
                m_TaskResult = (int)COREModule.EM_COREMODULE_RESULT.USER_CANCELLED;
                yield break;
            }

            int retry = c_RetryTime;
            do
            {
                m_FailedDownloadTask.Clear();

                // Only a negative result aborts; a step that ended with zero still goes on to
                // download whatever tasks were built.
                yield return StartCoroutine(GenTaskCoroutine());
                if(m_TaskResult < 0)
                {
                    yield break;
                }

                //Continue downloading Process
                //Do not used delegate
                if (m_DownloadResDelta < m_mindelta)
                {
                    // The share is computed only on the first pass, while it is still zero. Later
                    // passes hold only the failed tasks but keep the first share, so the offset
                    // still adds up to 1: with 4 tasks and 1 failure, share 0.25 and offset 0.75,
                    // and the retried task brings it to 1.0. An empty first pass sets the offset
                    // straight to 1.
                    if (m_DownloadTask.Count > 0)
                    {
                        m_DownloadResDelta = 1.0f / m_DownloadTask.Count;
                    }
                    else
                    {
                        m_DownloadResOffset = 1.0f;
                        m_DownloadResDelta = 0.0f;
                    }

                }

                // FAILED is set before the tasks run, so it is the value left when a pass ends
                // with failures, including the last of five.
                m_TaskResult = (int)COREModule.EM_COREMODULE_RESULT.FAILED;
                m_CurrentTask = null;
                for (int i = 0; i < m_DownloadTask.Count; i++)
                {
                    // A task running when CancelDownload is called receives AbortDownload from
                    // there; this check keeps the next task from starting and ends the call with
                    // USER_CANCELLED.
                    if (m_bCancelled)
                    {
                        m_TaskResult = (int)COREModule.EM_COREMODULE_RESULT.USER_CANCELLED;
                        m_CurrentTask = null;
                        yield break;
                    }
                    m_CurrentTask = m_DownloadTask[i];

                    yield return StartCoroutine(m_CurrentTask.StartDownload(this, m_CRC, OnDownloadResResult));
                    
                }
                m_CurrentTask = null;

                // An empty failure map ends the call with OK; ids whose task was skipped as null
                // never appear in it.
                if (m_FailedDownloadTask.Count <= 0)
                {
                    m_TaskResult = (int)COREModule.EM_COREMODULE_RESULT.OK;
                    yield break;
                }

                //All failed ids will request reload
                if (m_bCancelled)
                {
                    m_TaskResult = (int)COREModule.EM_COREMODULE_RESULT.USER_CANCELLED;
                    yield break;
                }

                // The failed ids become the only request ids, so the next pass builds tasks just
                // for them.
                m_RequestInfoIDs.Clear();

                foreach (KeyValuePair<string, int> pair in m_FailedDownloadTask)
                {

                    m_RequestInfoIDs.Add(pair.Key);
                    
                }

                retry--;

            } while (retry > 0);

        }

        /// <summary>
        /// Same retry flow as the SyncInfoDele overload, but the info step is started by method
        /// name through StartCoroutine(string), which finds coroutine methods on this component.
        /// Task building is a separate plain call after it, so a name such as SyncImagesInfo pairs
        /// with GenImagesDownloadTask. Info is fetched again on each retry, then only for the
        /// failed ids.
        /// </summary>
        public IEnumerator DownloadRes(string GetInfoCoroutine, UnityEngine.Events.UnityAction GenTaskFunc)
        {
            m_DownloadResOffset = 0.0f;
            m_DownloadResDelta = 0.0f;
            m_CurrentTask = null;

            if (m_bCancelled)
            {
                m_TaskResult = (int)COREModule.EM_COREMODULE_RESULT.USER_CANCELLED;
                yield break;
            }

            int retry = c_RetryTime;
            do
            {
                m_FailedDownloadTask.Clear();

                // Waits for the named info coroutine; as in the delegate form, only a negative
                // result stops the call.
                yield return StartCoroutine(GetInfoCoroutine);
                if (m_TaskResult < 0)
                {
                    yield break;
                }

                // Task building runs after every info request, over the ids in m_RequestInfoIDs at
                // that moment.
                GenTaskFunc();

                //Continue downloading Process
                //Do not used delegate
                if (m_DownloadResDelta < m_mindelta)
                {
                    if (m_DownloadTask.Count > 0)
                    {
                        m_DownloadResDelta = 1.0f / m_DownloadTask.Count;
                    }
                    else
                    {
                        m_DownloadResOffset = 1.0f;
                        m_DownloadResDelta = 0.0f;
                    }

                }

                m_TaskResult = (int)COREModule.EM_COREMODULE_RESULT.FAILED;
                m_CurrentTask = null;
                for (int i = 0; i < m_DownloadTask.Count; i++)
                {
                    if (m_bCancelled)
                    {
                        m_TaskResult = (int)COREModule.EM_COREMODULE_RESULT.USER_CANCELLED;
                        m_CurrentTask = null;
                        yield break;
                    }
                    m_CurrentTask = m_DownloadTask[i];

                    yield return StartCoroutine(m_CurrentTask.StartDownload(this, m_CRC, OnDownloadResResult));

                }
                m_CurrentTask = null;

                if (m_FailedDownloadTask.Count <= 0)
                {
                    m_TaskResult = (int)COREModule.EM_COREMODULE_RESULT.OK;
                    yield break;
                }

                //All failed ids will request reload
                if (m_bCancelled)
                {
                    m_TaskResult = (int)COREModule.EM_COREMODULE_RESULT.USER_CANCELLED;
                    yield break;
                }

                m_RequestInfoIDs.Clear();

                foreach (KeyValuePair<string, int> pair in m_FailedDownloadTask)
                {

                    m_RequestInfoIDs.Add(pair.Key);

                }

                retry--;

            } while (retry > 0);
        }

        /// <summary>
        /// Takes the filter, the info coroutine name and the task builder as arguments; the steps
        /// match DownloadTargetRes, with the info step started by name.
        /// </summary>
        [System.Obsolete("Use DownloadxxxRes Instead")]
        internal IEnumerator DownloadRes(HashSet<string> resset, UnityEngine.Events.UnityAction<HashSet<string>> filterFunc, string GetInfoCoroutine, UnityEngine.Events.UnityAction GenTaskFunc)
        {
            m_DownloadResOffset = 0.0f;
            m_DownloadResDelta = 0.0f;
            m_CurrentTask = null;

            if (m_bCancelled)
            {
                m_TaskResult = (int)COREModule.EM_COREMODULE_RESULT.USER_CANCELLED;
                yield break;
            }

            m_RequestInfoIDs.Clear();

            foreach (string id in resset)
            {
                m_RequestInfoIDs.Add(id);
            }

            filterFunc(m_RequestInfoIDs);

            yield return StartCoroutine(GetInfoCoroutine);
            if (m_TaskResult < 0)
            {
                yield break;
            }

            m_FailedDownloadTask.Clear();

            m_RequestInfoIDs.Clear();

            foreach (string id in resset)
            {
                m_RequestInfoIDs.Add(id);
            }

            int retry = c_RetryTime;

            do
            {
                if (m_bCancelled)
                {
                    m_TaskResult = (int)COREModule.EM_COREMODULE_RESULT.USER_CANCELLED;
                    yield break;
                }

                if (m_FailedDownloadTask.Count > 0)
                {
                    m_RequestInfoIDs.Clear();

                    foreach (KeyValuePair<string, int> pair in m_FailedDownloadTask)
                    {
                        m_RequestInfoIDs.Add(pair.Key);
                    }

                    yield return StartCoroutine(GetInfoCoroutine);
                    if (m_TaskResult < 0)
                    {
                        yield break;
                    }
                }

                //Continue downloading Process
                //Do not used delegate
                GenTaskFunc();

                if (m_DownloadResDelta < m_mindelta)
                {
                    if (m_DownloadTask.Count > 0)
                    {
                        m_DownloadResDelta = 1.0f / m_DownloadTask.Count;
                    }
                    else
                    {
                        m_DownloadResOffset = 1.0f;
                        m_DownloadResDelta = 0.0f;
                    }

                }

                m_FailedDownloadTask.Clear();
                m_TaskResult = (int)COREModule.EM_COREMODULE_RESULT.FAILED;

                for (int i = 0; i < m_DownloadTask.Count; i++)
                {
                    if (m_bCancelled)
                    {
                        m_TaskResult = (int)COREModule.EM_COREMODULE_RESULT.USER_CANCELLED;
                        m_CurrentTask = null;
                        yield break;
                    }
                    m_CurrentTask = m_DownloadTask[i];

                    yield return StartCoroutine(m_CurrentTask.StartDownload(this, m_CRC, OnDownloadResResult));

                }
                m_CurrentTask = null;

                if (m_FailedDownloadTask.Count <= 0)
                {
                    m_TaskResult = (int)COREModule.EM_COREMODULE_RESULT.OK;
                    yield break;
                }

                retry--;

            } while (retry > 0);
        }

        /// <summary>
        /// Delegate form of the DownloadTargetRes flow. The caller's ids are copied in, and
        /// filterFunc may prune the set before the first info request. Task generation then runs
        /// over the full set, so ids removed by the filter still get tasks, built from whatever the
        /// cache holds for them. Retry passes fetch info again only for the failed ids.
        /// </summary>
        public IEnumerator DownloadRes(HashSet<string> resset, UnityEngine.Events.UnityAction<HashSet<string>> filterFunc, SyncInfoDele GetInfoCoroutine, UnityEngine.Events.UnityAction GenTaskFunc)
        {
            m_DownloadResOffset = 0.0f;
            m_DownloadResDelta = 0.0f;
            m_CurrentTask = null;

            if (m_bCancelled)
            {
                m_TaskResult = (int)COREModule.EM_COREMODULE_RESULT.USER_CANCELLED;
                yield break;
            }

            m_RequestInfoIDs.Clear();

            foreach (string id in resset)
            {
                m_RequestInfoIDs.Add(id);
            }

            // filterFunc edits m_RequestInfoIDs itself; only the ids it leaves are sent to the
            // info request.
            filterFunc(m_RequestInfoIDs);

            yield return StartCoroutine(GetInfoCoroutine());
            if (m_TaskResult < 0)
            {
                yield break;
            }

            m_FailedDownloadTask.Clear();

            // Restores the full id set after the filtered request, so task generation covers every
            // id the caller asked for.
            m_RequestInfoIDs.Clear();

            foreach (string id in resset)
            {
                m_RequestInfoIDs.Add(id);
            }

            int retry = c_RetryTime;

            do
            {
                if (m_bCancelled)
                {
                    m_TaskResult = (int)COREModule.EM_COREMODULE_RESULT.USER_CANCELLED;
                    yield break;
                }

                // On the first pass the failure map was just cleared, so info is not fetched a
                // second time; on later passes it holds the previous pass's failures.
                if (m_FailedDownloadTask.Count > 0)
                {
                    m_RequestInfoIDs.Clear();

                    foreach (KeyValuePair<string, int> pair in m_FailedDownloadTask)
                    {
                        m_RequestInfoIDs.Add(pair.Key);
                    }

                    yield return StartCoroutine(GetInfoCoroutine());
                    if (m_TaskResult < 0)
                    {
                        yield break;
                    }
                }

                //Continue downloading Process
                //Do not used delegate
                GenTaskFunc();

                if (m_DownloadResDelta < m_mindelta)
                {
                    if (m_DownloadTask.Count > 0)
                    {
                        m_DownloadResDelta = 1.0f / m_DownloadTask.Count;
                    }
                    else
                    {
                        m_DownloadResOffset = 1.0f;
                        m_DownloadResDelta = 0.0f;
                    }

                }

                // Cleared only after the retry ids were taken from it and before any task reports,
                // so afterwards it holds exactly this pass's failures.
                m_FailedDownloadTask.Clear();
                m_TaskResult = (int)COREModule.EM_COREMODULE_RESULT.FAILED;

                for (int i = 0; i < m_DownloadTask.Count; i++)
                {
                    if (m_bCancelled)
                    {
                        m_TaskResult = (int)COREModule.EM_COREMODULE_RESULT.USER_CANCELLED;
                        m_CurrentTask = null;
                        yield break;
                    }
                    m_CurrentTask = m_DownloadTask[i];

                    yield return StartCoroutine(m_CurrentTask.StartDownload(this, m_CRC, OnDownloadResResult));

                }
                m_CurrentTask = null;

                if (m_FailedDownloadTask.Count <= 0)
                {
                    m_TaskResult = (int)COREModule.EM_COREMODULE_RESULT.OK;
                    yield break;
                }

                retry--;

            } while (retry > 0);
        }

        /// <summary>
        /// Downloads target resources for the caller's ids in up to five passes; resset itself is
        /// only read. The cache filter narrows the set for the first info sync, then the full set
        /// is restored so GenTargetsDownloadTask builds tasks for every id from cached info. The
        /// result is OK after a pass with no failures, USER_CANCELLED on cancel, and FAILED after
        /// five passes with failures.
        /// </summary>
        public IEnumerator DownloadTargetRes(HashSet<string> resset)
        {
            m_DownloadResOffset = 0.0f;
            m_DownloadResDelta = 0.0f;
            m_CurrentTask = null;

            if (m_bCancelled)
            {
                m_TaskResult = (int)COREModule.EM_COREMODULE_RESULT.USER_CANCELLED;
                yield break;
            }

            m_RequestInfoIDs.Clear();

            foreach(string id in resset)
            {
                m_RequestInfoIDs.Add(id);
            }

            // The cache decides which ids still need a web request; SyncTargetsInfo sends whatever
            // is left, and skips the request with OK if nothing is.
            g_WebInfoCache.FilterTargetRequestIDs(m_RequestInfoIDs);

            // A negative sync result ends the call with that result left in m_TaskResult.
            yield return StartCoroutine(SyncTargetsInfo());
            if (m_TaskResult < 0)
            {
                yield break;
            }

            m_FailedDownloadTask.Clear();

            m_RequestInfoIDs.Clear();

            foreach (string id in resset)
            {
                m_RequestInfoIDs.Add(id);
            }

            int retry = c_RetryTime;

            do
            {
                if (m_bCancelled)
                {
                    m_TaskResult = (int)COREModule.EM_COREMODULE_RESULT.USER_CANCELLED;
                    yield break;
                }

                // Failures carry over from the previous pass because the map is cleared further
                // down. If a pass failed for {x}, the request ids become {x}, target info for x is
                // fetched again, and the rebuilt list holds one task.
                if (m_FailedDownloadTask.Count > 0)
                {
                    m_RequestInfoIDs.Clear();

                    foreach (KeyValuePair<string, int> pair in m_FailedDownloadTask)
                    {
                        m_RequestInfoIDs.Add(pair.Key);
                    }

                    yield return StartCoroutine(SyncTargetsInfo());
                    if (m_TaskResult < 0)
                    {
                        yield break;
                    }
                }

                //Continue downloading Process
                //Do not used delegate
                GenTargetsDownloadTask();

                if (m_DownloadResDelta < m_mindelta)
                {
                    if (m_DownloadTask.Count > 0)
                    {
                        m_DownloadResDelta = 1.0f / m_DownloadTask.Count;
                    }
                    else
                    {
                        m_DownloadResOffset = 1.0f;
                        m_DownloadResDelta = 0.0f;
                    }

                }

                m_FailedDownloadTask.Clear();
                m_TaskResult = (int)COREModule.EM_COREMODULE_RESULT.FAILED;

                for (int i = 0; i < m_DownloadTask.Count; i++)
                {
                    if (m_bCancelled)
                    {
                        m_TaskResult = (int)COREModule.EM_COREMODULE_RESULT.USER_CANCELLED;
                        m_CurrentTask = null;
                        yield break;
                    }
                    m_CurrentTask = m_DownloadTask[i];

                    yield return StartCoroutine(m_CurrentTask.StartDownload(this, m_CRC, OnDownloadResResult));
                    
                }
                m_CurrentTask = null;

                if (m_FailedDownloadTask.Count <= 0)
                {
                    m_TaskResult = (int)COREModule.EM_COREMODULE_RESULT.OK;
                    yield break;
                }

                // After the fifth pass with failures the loop ends with m_TaskResult still FAILED
                // and m_FailedDownloadTask holding the last failures.
                retry--;

            } while (retry > 0);

        }

        /// <summary>
        /// Same flow as DownloadTargetRes, using the dataset filter, SyncDatasetsInfo and
        /// GenDatasetsDownloadTask.
        /// </summary>
        public IEnumerator DownloadDatasetRes(HashSet<string> resset)
        {
            m_DownloadResOffset = 0.0f;
            m_DownloadResDelta = 0.0f;
            m_CurrentTask = null;

            if (m_bCancelled)
            {
                m_TaskResult = (int)COREModule.EM_COREMODULE_RESULT.USER_CANCELLED;
                yield break;
            }

            m_RequestInfoIDs.Clear();

            foreach (string id in resset)
            {
                m_RequestInfoIDs.Add(id);
            }

            g_WebInfoCache.FilterDatasetRequestIDs(m_RequestInfoIDs);

            yield return StartCoroutine(SyncDatasetsInfo());
            if (m_TaskResult < 0)
            {
                yield break;
            }

            m_FailedDownloadTask.Clear();

            m_RequestInfoIDs.Clear();

            foreach (string id in resset)
            {
                m_RequestInfoIDs.Add(id);
            }

            int retry = c_RetryTime;

            do
            {
                if (m_bCancelled)
                {
                    m_TaskResult = (int)COREModule.EM_COREMODULE_RESULT.USER_CANCELLED;
                    yield break;
                }

                if (m_FailedDownloadTask.Count > 0)
                {
                    m_RequestInfoIDs.Clear();

                    foreach (KeyValuePair<string, int> pair in m_FailedDownloadTask)
                    {
                        m_RequestInfoIDs.Add(pair.Key);
                    }

                    yield return StartCoroutine(SyncDatasetsInfo());
                    if (m_TaskResult < 0)
                    {
                        yield break;
                    }
                }

                //Continue downloading Process
                //Do not used delegate
                GenDatasetsDownloadTask();

                if (m_DownloadResDelta < m_mindelta)
                {
                    if (m_DownloadTask.Count > 0)
                    {
                        m_DownloadResDelta = 1.0f / m_DownloadTask.Count;
                    }
                    else
                    {
                        m_DownloadResOffset = 1.0f;
                        m_DownloadResDelta = 0.0f;
                    }

                }

                m_FailedDownloadTask.Clear();
                m_TaskResult = (int)COREModule.EM_COREMODULE_RESULT.FAILED;

                for (int i = 0; i < m_DownloadTask.Count; i++)
                {
                    if (m_bCancelled)
                    {
                        m_TaskResult = (int)COREModule.EM_COREMODULE_RESULT.USER_CANCELLED;
                        m_CurrentTask = null;
                        yield break;
                    }
                    m_CurrentTask = m_DownloadTask[i];

                    yield return StartCoroutine(m_CurrentTask.StartDownload(this, m_CRC, OnDownloadResResult));

                }
                m_CurrentTask = null;

                if (m_FailedDownloadTask.Count <= 0)
                {
                    m_TaskResult = (int)COREModule.EM_COREMODULE_RESULT.OK;
                    yield break;
                }

                retry--;

            } while (retry > 0);

        }

        /// <summary>
        /// Same flow as DownloadTargetRes, using the model filter, SyncModelsInfo and
        /// GenModelsDownloadTask.
        /// </summary>
        public IEnumerator DownloadModelRes(HashSet<string> resset)
        {
            m_DownloadResOffset = 0.0f;
            m_DownloadResDelta = 0.0f;
            m_CurrentTask = null;

            if (m_bCancelled)
            {
                m_TaskResult = (int)COREModule.EM_COREMODULE_RESULT.USER_CANCELLED;
                yield break;
            }

            m_RequestInfoIDs.Clear();

            foreach (string id in resset)
            {
                m_RequestInfoIDs.Add(id);
            }

            g_WebInfoCache.FilterModelRequestIDs(m_RequestInfoIDs);

            yield return StartCoroutine(SyncModelsInfo());
            if (m_TaskResult < 0)
            {
                yield break;
            }

            m_FailedDownloadTask.Clear();

            m_RequestInfoIDs.Clear();

            foreach (string id in resset)
            {
                m_RequestInfoIDs.Add(id);
            }

            int retry = c_RetryTime;

            do
            {
                if (m_bCancelled)
                {
                    m_TaskResult = (int)COREModule.EM_COREMODULE_RESULT.USER_CANCELLED;
                    yield break;
                }

                if (m_FailedDownloadTask.Count > 0)
                {
                    m_RequestInfoIDs.Clear();

                    foreach (KeyValuePair<string, int> pair in m_FailedDownloadTask)
                    {
                        m_RequestInfoIDs.Add(pair.Key);
                    }

                    yield return StartCoroutine(SyncModelsInfo());
                    if (m_TaskResult < 0)
                    {
                        yield break;
                    }
                }

                //Continue downloading Process
                //Do not used delegate
                GenModelsDownloadTask();

                if (m_DownloadResDelta < m_mindelta)
                {
                    if (m_DownloadTask.Count > 0)
                    {
                        m_DownloadResDelta = 1.0f / m_DownloadTask.Count;
                    }
                    else
                    {
                        m_DownloadResOffset = 1.0f;
                        m_DownloadResDelta = 0.0f;
                    }

                }

                m_FailedDownloadTask.Clear();
                m_TaskResult = (int)COREModule.EM_COREMODULE_RESULT.FAILED;

                for (int i = 0; i < m_DownloadTask.Count; i++)
                {
                    if (m_bCancelled)
                    {
                        m_TaskResult = (int)COREModule.EM_COREMODULE_RESULT.USER_CANCELLED;
                        m_CurrentTask = null;
                        yield break;
                    }
                    m_CurrentTask = m_DownloadTask[i];

                    yield return StartCoroutine(m_CurrentTask.StartDownload(this, m_CRC, OnDownloadResResult));

                }
                m_CurrentTask = null;

                if (m_FailedDownloadTask.Count <= 0)
                {
                    m_TaskResult = (int)COREModule.EM_COREMODULE_RESULT.OK;
                    yield break;
                }

                retry--;

            } while (retry > 0);

        }

        /// <summary>
        /// Same flow as DownloadTargetRes, using the video filter, SyncVideosInfo and
        /// GenVideosDownloadTask.
        /// </summary>
        public IEnumerator DownloadVideoRes(HashSet<string> resset)
        {
            m_DownloadResOffset = 0.0f;
            m_DownloadResDelta = 0.0f;
            m_CurrentTask = null;

            if (m_bCancelled)
            {
                m_TaskResult = (int)COREModule.EM_COREMODULE_RESULT.USER_CANCELLED;
                yield break;
            }

            m_RequestInfoIDs.Clear();

            foreach (string id in resset)
            {
                m_RequestInfoIDs.Add(id);
            }

            g_WebInfoCache.FilterVideoRequestIDs(m_RequestInfoIDs);

            yield return StartCoroutine(SyncVideosInfo());
            if (m_TaskResult < 0)
            {
                yield break;
            }

            m_FailedDownloadTask.Clear();

            m_RequestInfoIDs.Clear();

            foreach (string id in resset)
            {
                m_RequestInfoIDs.Add(id);
            }

            int retry = c_RetryTime;

            do
            {
                if (m_bCancelled)
                {
                    m_TaskResult = (int)COREModule.EM_COREMODULE_RESULT.USER_CANCELLED;
                    yield break;
                }

                if (m_FailedDownloadTask.Count > 0)
                {
                    m_RequestInfoIDs.Clear();

                    foreach (KeyValuePair<string, int> pair in m_FailedDownloadTask)
                    {
                        m_RequestInfoIDs.Add(pair.Key);
                    }

                    yield return StartCoroutine(SyncVideosInfo());
                    if (m_TaskResult < 0)
                    {
                        yield break;
                    }
                }

                //Continue downloading Process
                //Do not used delegate
                GenVideosDownloadTask();

                if (m_DownloadResDelta < m_mindelta)
                {
                    if (m_DownloadTask.Count > 0)
                    {
                        m_DownloadResDelta = 1.0f / m_DownloadTask.Count;
                    }
                    else
                    {
                        m_DownloadResOffset = 1.0f;
                        m_DownloadResDelta = 0.0f;
                    }

                }

                m_FailedDownloadTask.Clear();
                m_TaskResult = (int)COREModule.EM_COREMODULE_RESULT.FAILED;

                for (int i = 0; i < m_DownloadTask.Count; i++)
                {
                    if (m_bCancelled)
                    {
                        m_TaskResult = (int)COREModule.EM_COREMODULE_RESULT.USER_CANCELLED;
                        m_CurrentTask = null;
                        yield break;
                    }
                    m_CurrentTask = m_DownloadTask[i];

                    yield return StartCoroutine(m_CurrentTask.StartDownload(this, m_CRC, OnDownloadResResult));

                }
                m_CurrentTask = null;

                if (m_FailedDownloadTask.Count <= 0)
                {
                    m_TaskResult = (int)COREModule.EM_COREMODULE_RESULT.OK;
                    yield break;
                }

                retry--;

            } while (retry > 0);

        }

        /// <summary>
        /// Same flow as DownloadTargetRes, using the image filter, SyncImagesInfo and the
        /// cache-based GenImagesDownloadTask, not GenImgResDownloadTask.
        /// </summary>
        public IEnumerator DownloadImageRes(HashSet<string> resset)
        {
            m_DownloadResOffset = 0.0f;
            m_DownloadResDelta = 0.0f;
            m_CurrentTask = null;

            if (m_bCancelled)
            {
                m_TaskResult = (int)COREModule.EM_COREMODULE_RESULT.USER_CANCELLED;
                yield break;
            }

            m_RequestInfoIDs.Clear();

            foreach (string id in resset)
            {
                m_RequestInfoIDs.Add(id);
            }

            g_WebInfoCache.FilterImageRequestIDs(m_RequestInfoIDs);

            yield return StartCoroutine(SyncImagesInfo());
            if (m_TaskResult < 0)
            {
                yield break;
            }

            m_FailedDownloadTask.Clear();

            m_RequestInfoIDs.Clear();

            foreach (string id in resset)
            {
                m_RequestInfoIDs.Add(id);
            }

            int retry = c_RetryTime;

            do
            {
                if (m_bCancelled)
                {
                    m_TaskResult = (int)COREModule.EM_COREMODULE_RESULT.USER_CANCELLED;
                    yield break;
                }

                if (m_FailedDownloadTask.Count > 0)
                {
                    m_RequestInfoIDs.Clear();

                    foreach (KeyValuePair<string, int> pair in m_FailedDownloadTask)
                    {
                        m_RequestInfoIDs.Add(pair.Key);
                    }

                    yield return StartCoroutine(SyncImagesInfo());
                    if (m_TaskResult < 0)
                    {
                        yield break;
                    }
                }

                //Continue downloading Process
                //Do not used delegate
                GenImagesDownloadTask();

                if (m_DownloadResDelta < m_mindelta)
                {
                    if (m_DownloadTask.Count > 0)
                    {
                        m_DownloadResDelta = 1.0f / m_DownloadTask.Count;
                    }
                    else
                    {
                        m_DownloadResOffset = 1.0f;
                        m_DownloadResDelta = 0.0f;
                    }

                }

                m_FailedDownloadTask.Clear();
                m_TaskResult = (int)COREModule.EM_COREMODULE_RESULT.FAILED;

                for (int i = 0; i < m_DownloadTask.Count; i++)
                {
                    if (m_bCancelled)
                    {
                        m_TaskResult = (int)COREModule.EM_COREMODULE_RESULT.USER_CANCELLED;
                        m_CurrentTask = null;
                        yield break;
                    }
                    m_CurrentTask = m_DownloadTask[i];

                    yield return StartCoroutine(m_CurrentTask.StartDownload(this, m_CRC, OnDownloadResResult));

                }
                m_CurrentTask = null;

                if (m_FailedDownloadTask.Count <= 0)
                {
                    m_TaskResult = (int)COREModule.EM_COREMODULE_RESULT.OK;
                    yield break;
                }

                retry--;

            } while (retry > 0);

        }

        /// <summary>
        /// Passed to each task's StartDownload as its completion callback. A success advances
        /// progress by one share, and any other code records the id so the next pass retries it.
        /// </summary>
        void OnDownloadResResult(int result, string id)
        {
            //Do not add m_FailedDownloadTask  
            if (result == ResourceDownloadTask.c_DownloadOK)
            {
                m_DownloadResOffset += m_DownloadResDelta;
            }
            else
            {
                // The stored code is not read in this class; only the keys are used to pick the
                // retry ids.
                m_FailedDownloadTask.Add(id, result);
            }
        }

        /// <summary>
        /// Can be called while a download coroutine runs: it aborts the running task, and the loops
        /// stop before the next task or pass. The flag stays set, so every later DownloadRes or
        /// DownloadXxxRes call returns USER_CANCELLED at once until ResetDownloadFlag runs.
        /// </summary>
        public void CancelDownload()
        {
            m_bCancelled = true;

            if(m_CurrentTask != null)
            {
                m_CurrentTask.AbortDownload();
            }
        }

        /// <summary>
        /// Prepares for a new download after a cancel or a finished run by clearing the flag, the
        /// current task and the progress, and setting the result to OK.
        /// </summary>
        public void ResetDownloadFlag()
        {
            m_bCancelled = false;
            m_CurrentTask = null;
            m_DownloadResDelta = 0.0f;
            m_DownloadResOffset = 0.0f;
            m_TaskResult = (int)COREModule.EM_COREMODULE_RESULT.OK;
        }

        /// <summary>
        /// Maps the running platform to the type sent with info requests: Android and the Windows
        /// editor count as ANDROID, iPhone and the macOS editor as IOS, and every other platform as
        /// DESKTOP.
        /// </summary>
        int ConvertPlatformInt(RuntimePlatform plat)
        {
            if (plat == RuntimePlatform.Android || plat == RuntimePlatform.WindowsEditor)
                return (int)WebPlatType.ANDROID;
            if (plat == RuntimePlatform.IPhonePlayer || plat == RuntimePlatform.OSXEditor)
                return (int)WebPlatType.IOS;

            return (int)WebPlatType.DESKTOP;
        }

        //the task return value
        //May be utilized from other object
        [HideInInspector]
        public int m_TaskResult = (int)COREModule.EM_COREMODULE_RESULT.FAILED;

        /// <summary>
        /// Signature of a parameterless coroutine; the Sync...Info methods and
        /// GenImgResDownloadTask fit it, so either can be passed as a step to the DownloadRes
        /// overloads.
        /// </summary>
        public delegate IEnumerator SyncInfoDele();
    }
}
