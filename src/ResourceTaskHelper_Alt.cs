using System.Collections;
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine;
using WebCommu;
using UnityJsonInterface;

namespace ResourceManager
{
    public class ResourceTaskHelper_Alt
    {
        /// <summary>
        /// Threshold below which the progress delta counts as unset, so it is computed only on the
        /// first pass and kept across retries.
        /// </summary>
        private const float m_mindelta = 1e-06f;
        /// <summary>
        /// Number of passes used by both the info query loop and the download retry loop.
        /// </summary>
        private const int c_RetryTime = 3;

        /// <summary>
        /// Shared result and cancel flag passed by reference through the coroutines, where positive
        /// or OK means success, negative means error and USER_CANCELLED means cancel.
        /// </summary>
        public class ResultClass
        {
            public int m_Result;

            internal bool m_bCancelled;
            internal WebCallResultClass m_WebCallResult;

            public ResultClass()
            {
                m_Result = (int)COREModule.EM_COREMODULE_RESULT.OK;
                m_bCancelled = false;
                m_WebCallResult = new WebCallResultClass();
            }

            /// <summary>
            /// Sets the flag checked between steps and also cancels the web call in progress, so a
            /// pending info query can stop early.
            /// </summary>
            public void Cancel()
            {
                m_bCancelled = true;

                m_WebCallResult.Cancel();
            }

            public void Reset()
            {
                m_Result = (int)COREModule.EM_COREMODULE_RESULT.OK;
                m_bCancelled = false;
                m_WebCallResult.Reset();
            }

            //End of ResultClass
        }

        /// <summary>
        /// Reports overall progress as offset plus the fraction of the current task, where each
        /// finished task adds one delta to the offset.
        /// </summary>
        internal class GetProgressClass
        {
            //Link to canceller
            internal float m_DownloadResDelta;
            internal float m_DownloadResOffset;

            internal IDownloadInterf m_CurrentTask;

            public GetProgressClass()
            {
                m_DownloadResDelta = 0.0f;
                m_DownloadResOffset = 0.0f;
                m_CurrentTask = null;
            }

            internal void Cancel()
            {
                if (null != m_CurrentTask)
                {
                    m_CurrentTask.AbortDownload();
                }
            }

            /// <summary>
            /// For example, with 4 tasks the delta is 0.25, so after 2 successes with the current
            /// task at half done the progress is 0.5 + 0.5 * 0.25 = 0.625.
            /// </summary>
            internal float GetProgress()
            {
                float fTaskProgress = 0.0f;

                if (null != m_CurrentTask)
                {
                    m_CurrentTask.GetTaskStat(ref fTaskProgress);

                    // The offset only grows on a success, so a failed task drops its partial share
                    // and progress can fall back on the next task.
                    return m_DownloadResOffset + fTaskProgress * m_DownloadResDelta;
                }

                return m_DownloadResOffset;
            }

            internal void Reset()
            {
                m_DownloadResDelta = 0.0f;
                m_DownloadResOffset = 0.0f;
                m_CurrentTask = null;
            }

            //End of Class GetProgressClass
        }

        //-------Routine

        // helper func
        static public IEnumerator SyncInfoCoroutine(MonoBehaviour parent, HashSet<string> resset, WebInfodataCache webinfocache, ResourceType resType, WebCallClass webCall, ResultClass result, JsonInterface json)
        {
            // start get current file info (update cache again)
            if (resset.Count < 1)
            {
                // An empty set means nothing needs querying, so this counts as success without any
                // web call.
                result.m_Result = (int)COREModule.EM_COREMODULE_RESULT.OK;
                yield break;
            }

            // user cancel
            if (result.m_bCancelled)
            {
                result.m_Result = (int)COREModule.EM_COREMODULE_RESULT.USER_CANCELLED;
                yield break;
            }

            // start download from file server
            result.m_Result = (int)COREModule.EM_COREMODULE_RESULT.FAILED; // reset error id

            // if error, yield and retry
            int retry = c_RetryTime;
            // Runs up to three queries, leaving the loop on the first positive status, and if
            // every query fails, the last status stays in m_Result for the caller to check.
            do
            {
                // error test [ optimize: send error to next task ]
                UnityAction<int, string, List<WebFileInfo>> errprocess = (int stat, string str, List<WebFileInfo> list) =>
                {
                    // Any non-positive status from the query is kept as the result, so the caller
                    // sees the server or web error code.
                    result.m_Result = stat;

                    if (stat > 0)
                    {
                        // success, insert to cache
                        GetUpdateDele(webinfocache, resType).Invoke(list);
                    }
                };

                // result is error or remote is none, update cache
                // update cache: query info
                int plat = ConvertPlatformInt(Application.platform);
                // Queries by platform code, so file details are asked for the build's own
                // platform.
                yield return parent.StartCoroutine(GetFileInfoClass.GetFileInfos(plat, resset, errprocess, result.m_WebCallResult, webCall, json));

                retry--;
                if (result.m_Result > 0)
                {
                    result.m_Result = (int)COREModule.EM_COREMODULE_RESULT.OK;
                    break;
                }

                // user cancel
                if (result.m_bCancelled)
                {
                    result.m_Result = (int)COREModule.EM_COREMODULE_RESULT.USER_CANCELLED;
                    yield break;
                }
            } while (retry > 0);

            //End of SyncInfoCoroutine
        }

        // update relative request set
        delegate void FilterInfoRequestDele(HashSet<string> idset);

        // get relative updater
        delegate void UpdateCacheInfoDele(List<WebFileInfo> list);

        /// <summary>
        /// Any type not listed falls to the image handler, so a new ResourceType needs its own case
        /// here and in the two switches below.
        /// </summary>
        static UpdateCacheInfoDele GetUpdateDele(WebInfodataCache cache, ResourceType restype)
        {
            switch (restype)
            {
                case ResourceType.TARGET:
                    {
                        return cache.UpdateTargetInfo;
                    }
                case ResourceType.DATASET:
                    {
                        return cache.UpdateDatasetInfo;
                    }
                case ResourceType.MODEL:
                    {
                        return cache.UpdateModelInfo;
                    }
                case ResourceType.VIDEO:
                    {
                        return cache.UpdateVideoInfo;
                    }
                default:// ResourceType.IMAGE
                    {
                        return cache.UpdateImageInfo;
                    }
            }
        }

        static FilterInfoRequestDele GetFilterDele(WebInfodataCache cache, ResourceType resType)
        {
            switch (resType)
            {
                case ResourceType.TARGET:
                    {
                        return cache.FilterTargetRequestIDs;
                    }
                case ResourceType.DATASET:
                    {
                        return cache.FilterDatasetRequestIDs;
                    }
                case ResourceType.MODEL:
                    {
                        return cache.FilterModelRequestIDs;
                    }
                case ResourceType.VIDEO:
                    {
                        return cache.FilterVideoRequestIDs;
                    }
                default:// ResourceType.IMAGE
                    {
                        return cache.FilterImageRequestIDs;
                    }
            }
        }

        // get web info from web cache
        static WebFileInfo GetWebInfoFromCache(WebInfodataCache cache, ResourceType resType, string id)
        {
            switch (resType)
            {
                case ResourceType.TARGET:
                    {
                        return cache.GetTargetInfo(id);
                    }
                case ResourceType.DATASET:
                    {
                        return cache.GetDatasetInfo(id);
                    }
                case ResourceType.MODEL:
                    {
                        return cache.GetModelInfo(id);
                    }
                case ResourceType.VIDEO:
                    {
                        return cache.GetVideoInfo(id);
                    }
                default:// ResourceType.IMAGE
                    {
                        return cache.GetImageInfo(id);
                    }
            }
        }

        // generate download task
        static IDownloadInterf GenDownloadTask(ResourceInfoDictionarySet InfoDicts, ResourceType resType, WebFileInfo webinfo, string id, JsonInterface json)
        {
            // case 1: webdata not match res
            if (null == webinfo) // error res from server
            {
                // search res info dictionary, if found, skip
                switch (resType)
                {
                    case ResourceType.TARGET:
                        {
                            return InfoDicts.m_TargetInfoManager.GenErrorTask(id);
                        }
                    case ResourceType.DATASET:
                        {
                            return InfoDicts.m_DatasetInfoManager.GenErrorTask(id);
                        }
                    case ResourceType.MODEL:
                        {
                            return InfoDicts.m_ModelInfoManager.GenErrorTask(id);
                        }
                    case ResourceType.VIDEO:
                        {
                            return InfoDicts.m_VideoInfoManager.GenErrorTask(id);
                        }
                    default:// ResourceType.IMAGE
                        {
                            return InfoDicts.m_ImageInfoManager.GenErrorTask(id);
                        }
                }
            } // else "download" task generator

            // case 2: generate task
            switch (resType)
            {
                case ResourceType.TARGET:
                    {
                        return InfoDicts.m_TargetInfoManager.GenTask(webinfo);
                    }
                case ResourceType.DATASET:
                    {
                        return InfoDicts.m_DatasetInfoManager.GenTask(webinfo);
                    }
                case ResourceType.MODEL:
                    {
                        return InfoDicts.m_ModelInfoManager.GenTask(webinfo);
                    }
                case ResourceType.VIDEO:
                    {
                        return InfoDicts.m_VideoInfoManager.GenTask(webinfo, json);
                    }
                default:// ResourceType.IMAGE
                    {
                        return InfoDicts.m_ImageInfoManager.GenTask(webinfo);
                    }
            }
        }

        // generate all needed download task
        static int GenDownloadTasks(WebInfodataCache cache, ResourceInfoDictionarySet InfoDicts, ResourceType resType, HashSet<string> idset, List<IDownloadInterf> tasklist, JsonInterface json)
        {
            tasklist.Clear();
            foreach (string id in idset)
            {
                // The task list is built only from cached web info, so the info sync must come
                // before this call.
                WebFileInfo webinfo = GetWebInfoFromCache(cache, resType, id);
                IDownloadInterf newtask = GenDownloadTask(InfoDicts, resType, webinfo, id, json);

                // case 3: add to task
                if (null != newtask)
                {
                    // A null task means nothing needs downloading for this id.
                    tasklist.Add(newtask);
                }
            }

            return tasklist.Count;
        }

        // download resource ( group resource process, querying and download )
        // [ version : all pass by reference ]
        static internal IEnumerator DownloadRes(MonoBehaviour parent, HashSet<string> resset, ResourceType resType, WebInfodataCache cache, ResourceInfoDictionarySet InfoDicts, MyCRCClass CRC, WebCallClass webCall, ResultClass result, GetProgressClass progressclass, JsonInterface json)
        {
            // reset progress
            progressclass.m_DownloadResOffset = 0.0f;
            // Progress is cleared on entry so GetProgress never reports a previous run.
            progressclass.m_DownloadResDelta = 0.0f;
            progressclass.m_CurrentTask = null;

            // user cancel
            if (result.m_bCancelled)
            {
                result.m_Result = (int)COREModule.EM_COREMODULE_RESULT.USER_CANCELLED;
                yield break;
            }

            HashSet<string> queryInfoSet = new HashSet<string>();
            HashSet<string> downloadIDSet = new HashSet<string>();

            // filter existing one
            foreach (string id in resset)
            {
                // queryInfoSet is cut down by the filter to ids that still need server info, while
                // downloadIDSet keeps every requested id.
                queryInfoSet.Add(id); // get all request again
                downloadIDSet.Add(id); // intersection of info
            }
            GetFilterDele(cache, resType)(queryInfoSet);

            //-------
            // single res request once in this version, since many routine are singleton.
            // this also fix downloadIDSet wont be cleared.
            List<IDownloadInterf> downloadList = new List<IDownloadInterf>();
            downloadList.Clear();

            IDownloadInterf currtask = null;

            int retry = c_RetryTime;
            // Each pass syncs info for the ids that failed, rebuilds their tasks and downloads
            // them again, up to three passes.
            do
            {
                // [ process 1 ] filter existing local web info ( infodataCache & local info dict ) and cache it

                // if query set is empty then skip query info [ means all is cached once ]
                yield return parent.StartCoroutine(SyncInfoCoroutine(parent, queryInfoSet, cache, resType, webCall, result, json));

                // if error then return error
                if (result.m_Result < 0)
                {
                    // return to main loop => state error
                    yield break;
                }

                // user cancel
                if (result.m_bCancelled)
                {
                    result.m_Result = (int)COREModule.EM_COREMODULE_RESULT.USER_CANCELLED;
                    yield break;
                }

                // [ process 2 ] cache to downloadlist (intersect with cache itself again)
                // update CRC list or res dictionary in generate download task process, need web info
                int count = GenDownloadTasks(cache, InfoDicts, resType, downloadIDSet, downloadList, json);

                // case 1: all local exist -> return ok
                if (count < 1)
                {
                    result.m_Result = (int)COREModule.EM_COREMODULE_RESULT.OK;

                    // skip remaining progress
                    progressclass.m_DownloadResOffset = 1.0f;
                    progressclass.m_DownloadResDelta = 0.0f;

                    yield break;
                }

                // update delta
                if (progressclass.m_DownloadResDelta < m_mindelta)
                {
                    // The delta is set once from the first pass's task count, so retry passes add
                    // to the same scale, for example 4 tasks give 0.25 each.
                    progressclass.m_DownloadResDelta = 1.0f / count;
                }

                // [ process 3 ] download from "partial" set info dict [ summation of 2 ]
                // [ web can be error, and will re-request -> change to web yield / foreach model ]

                // start download from file server => 2017/6/13 update
                // need to filter specified incorrect id => from query list
                queryInfoSet.Clear();
                result.m_Result = (int)COREModule.EM_COREMODULE_RESULT.FAILED; // reset error id

                for (int i = 0; i < count; i++)
                {
                    // user cancel
                    if (result.m_bCancelled)
                    {
                        result.m_Result = (int)COREModule.EM_COREMODULE_RESULT.USER_CANCELLED;

                        // clear task
                        progressclass.m_CurrentTask = null;
                        currtask = null;
                        yield break;
                    }

                    // each download task add to querylist if failed
                    currtask = downloadList[i];
                    UnityAction<int, string> eachsuccessdele = (int stat, string id) =>
                    {
                        // Only status 17 counts as a finished download, and any other status sends
                        // the id back for another info query and download.
                        if (ResourceDownloadTask.c_DownloadOK != stat)
                        {
                            // work around
                            queryInfoSet.Add(id);
                        }
                        else
                        {
                            progressclass.m_DownloadResOffset += progressclass.m_DownloadResDelta;
                        }
                    };

                    // update progress
                    progressclass.m_CurrentTask = currtask;

                    // Downloads run one after another, each waiting for the previous one to
                    // finish.
                    yield return parent.StartCoroutine(currtask.StartDownload(parent, CRC, eachsuccessdele));
                }
                currtask = null;
                progressclass.m_CurrentTask = null;

                // No failed ids means every task finished, so the whole call succeeds.
                if (queryInfoSet.Count <= 0)
                {
                    result.m_Result = (int)COREModule.EM_COREMODULE_RESULT.OK;
                    yield break;
                }

                // user cancel
                if (result.m_bCancelled)
                {
                    result.m_Result = (int)COREModule.EM_COREMODULE_RESULT.USER_CANCELLED;
                    yield break;
                }

                // if error, add intersect filter [ means res is update again in the download process ] back to select id set
                downloadIDSet.Clear();
                foreach (string id in queryInfoSet)
                {
                    downloadIDSet.Add(id);
                }

                // If all passes leave failures, the loop ends with m_Result still FAILED.
                retry--;
                // [ recursive logic ]
            } while (retry > 0);

            //End of DownloadRes
        }

        //------------ deprecation process below ------------

        // helper func
        static public IEnumerator SyncInfoCoroutine(MonoBehaviour parent, HashSet<string> resset, WebInfodataCache webinfocache, WebCallClass webCall, ResultClass result, JsonInterface json)
        {
            // start get current file info (update cache again)
            if (resset.Count < 1)
            {
                result.m_Result = (int)COREModule.EM_COREMODULE_RESULT.OK;
                yield break;
            }

            // user cancel
            if (result.m_bCancelled)
            {
                result.m_Result = (int)COREModule.EM_COREMODULE_RESULT.USER_CANCELLED;
                yield break;
            }

            // start download from file server
            result.m_Result = (int)COREModule.EM_COREMODULE_RESULT.FAILED; // reset error id

            // if error, yield and retry
            int retry = c_RetryTime;
            do
            {
                // error test [ optimize: send error to next task ]
                UnityAction<int, string, List<WebFileInfo>> errprocess = (int stat, string str, List<WebFileInfo> list) =>
                {
                    result.m_Result = stat;

                    if (stat > 0)
                    {
                        // success, insert to cache
                        webinfocache.UpdateWebFileInfo(list);
                    }
                };

                // result is error or remote is none, update cache
                // update cache: query info
                int plat = ConvertPlatformInt(Application.platform);
                yield return parent.StartCoroutine(GetFileInfoClass.GetFileInfos(plat, resset, errprocess, result.m_WebCallResult, webCall, json));

                retry--;
                if (result.m_Result > 0)
                {
                    result.m_Result = (int)COREModule.EM_COREMODULE_RESULT.OK;
                    break;
                }

                // user cancel
                if (result.m_bCancelled)
                {
                    result.m_Result = (int)COREModule.EM_COREMODULE_RESULT.USER_CANCELLED;
                    yield break;
                }
            } while (retry > 0);

            //End of SyncInfoCoroutine
        }

        // generate download task
        static IDownloadInterf GenDownloadTask(ResourceInfoDictionarySet InfoDicts, WebFileInfo webinfo, string id, JsonInterface json)
        {
            // case 1: webdata not match res
            if (null == webinfo) // error res from server
            {
                // search res info dictionary, if found, skip
                if (!InfoDicts.ContainID(id))
                {
                    return new ErrorDownloadTask(id);
                }

                return null;
            } // else "download" task generator

            // case 2: generate task
            switch (webinfo.m_Type)
            {
                case (int)ResourceType.TARGET:
                    {
                        return InfoDicts.m_TargetInfoManager.GenTask(webinfo);
                    }
                case (int)ResourceType.MODEL:
                    {
                        return InfoDicts.m_ModelInfoManager.GenTask(webinfo);
                    }
                case (int)ResourceType.DATASET:
                    {
                        return InfoDicts.m_DatasetInfoManager.GenTask(webinfo);
                    }
                case (int)ResourceType.VIDEO:
                    {
                        return InfoDicts.m_VideoInfoManager.GenTask(webinfo, json);
                    }
                case (int)ResourceType.IMAGE:
                    {
                        return InfoDicts.m_ImageInfoManager.GenTask(webinfo);
                    }
                default:
                    {
                        return null;
                    }
            }
        }

        // generate all needed download task
        static int GenDownloadTasks(WebInfodataCache cache, ResourceInfoDictionarySet InfoDicts, HashSet<string> idset, List<IDownloadInterf> tasklist, JsonInterface json)
        {
            tasklist.Clear();
            foreach (string id in idset)
            {
                WebFileInfo webinfo = cache.GetWebFileInfo(id);
                IDownloadInterf newtask = GenDownloadTask(InfoDicts, webinfo, id, json);

                // case 3: add to task
                if (null != newtask)
                {
                    tasklist.Add(newtask);
                }
            }

            return tasklist.Count;
        }

        // download resource ( group resource process, querying and download )
        // [ version : all pass by reference ]
        static internal IEnumerator DownloadRes(MonoBehaviour parent, HashSet<string> resset, WebInfodataCache cache, ResourceInfoDictionarySet InfoDicts, MyCRCClass CRC, WebCallClass webCall, ResultClass result, GetProgressClass progressclass, JsonInterface json)
        {
            // reset progress
            progressclass.m_DownloadResOffset = 0.0f;
            progressclass.m_DownloadResDelta = 0.0f;
            progressclass.m_CurrentTask = null;

            // user cancel
            if (result.m_bCancelled)
            {
                result.m_Result = (int)COREModule.EM_COREMODULE_RESULT.USER_CANCELLED;
                yield break;
            }

            HashSet<string> queryInfoSet = new HashSet<string>();
            HashSet<string> downloadIDSet = new HashSet<string>();

            // filter existing one
            foreach (string id in resset)
            {
                queryInfoSet.Add(id); // get all request again
                downloadIDSet.Add(id); // intersection of info
            }
            cache.FilterRequestIDs(queryInfoSet);

            //-------
            // single res request once in this version, since many routine are singleton.
            // this also fix downloadIDSet wont be cleared.
            List<IDownloadInterf> downloadList = new List<IDownloadInterf>();
            downloadList.Clear();

            IDownloadInterf currtask = null;

            int retry = c_RetryTime;
            do
            {
                // [ process 1 ] filter existing local web info ( infodataCache & local info dict ) and cache it

                // if query set is empty then skip query info [ means all is cached once ]
                yield return parent.StartCoroutine(SyncInfoCoroutine(parent, queryInfoSet, cache, webCall, result, json));

                // if error then return error
                if (result.m_Result < 0)
                {
                    // return to main loop => state error
                    yield break;
                }

                // user cancel
                if (result.m_bCancelled)
                {
                    result.m_Result = (int)COREModule.EM_COREMODULE_RESULT.USER_CANCELLED;
                    yield break;
                }

                // [ process 2 ] cache to downloadlist (intersect with cache itself again)
                // update CRC list or res dictionary in generate download task process, need web info
                int count = GenDownloadTasks(cache, InfoDicts, downloadIDSet, downloadList, json);

                // case 1: all local exist -> return ok
                if (count < 1)
                {
                    result.m_Result = (int)COREModule.EM_COREMODULE_RESULT.OK;

                    // skip remaining progress
                    progressclass.m_DownloadResOffset = 1.0f;
                    progressclass.m_DownloadResDelta = 0.0f;

                    yield break;
                }

                // update delta
                if (progressclass.m_DownloadResDelta < m_mindelta)
                {
                    progressclass.m_DownloadResDelta = 1.0f / count;
                }

                // [ process 3 ] download from "partial" set info dict [ summation of 2 ]
                // [ web can be error, and will re-request -> change to web yield / foreach model ]

                // start download from file server => 2017/6/13 update
                // need to filter specified incorrect id => from query list
                queryInfoSet.Clear();
                result.m_Result = (int)COREModule.EM_COREMODULE_RESULT.FAILED; // reset error id

                for (int i = 0; i < count; i++)
                {
                    // user cancel
                    if (result.m_bCancelled)
                    {
                        result.m_Result = (int)COREModule.EM_COREMODULE_RESULT.USER_CANCELLED;

                        // clear task
                        progressclass.m_CurrentTask = null;
                        currtask = null;
                        yield break;
                    }

                    // each download task add to querylist if failed
                    currtask = downloadList[i];
                    UnityAction<int, string> eachsuccessdele = (int stat, string id) =>
                    {
                        if (ResourceDownloadTask.c_DownloadOK != stat)
                        {
                            // work around
                            queryInfoSet.Add(id);
                        }
                        else
                        {
                            progressclass.m_DownloadResOffset += progressclass.m_DownloadResDelta;
                        }
                    };

                    // update progress
                    progressclass.m_CurrentTask = currtask;

                    yield return parent.StartCoroutine(currtask.StartDownload(parent, CRC, eachsuccessdele));
                }
                currtask = null;
                progressclass.m_CurrentTask = null;

                if (queryInfoSet.Count <= 0)
                {
                    result.m_Result = (int)COREModule.EM_COREMODULE_RESULT.OK;
                    yield break;
                }

                // user cancel
                if (result.m_bCancelled)
                {
                    result.m_Result = (int)COREModule.EM_COREMODULE_RESULT.USER_CANCELLED;
                    yield break;
                }

                // if error, add intersect filter [ means res is update again in the download process ] back to select id set
                downloadIDSet.Clear();
                foreach (string id in queryInfoSet)
                {
                    downloadIDSet.Add(id);
                }

                retry--;
                // [ recursive logic ]
            } while (retry > 0);

            //End of DownloadRes
        }

        // enum converter
        // project func
        static int ConvertPlatformInt(RuntimePlatform plat)
        {
            // The editors map to mobile platform codes, so Windows editor runs fetch Android files
            // and macOS editor runs fetch iOS files.
            if (plat == RuntimePlatform.Android || plat == RuntimePlatform.WindowsEditor)
            {
                return (int)WebPlatType.ANDROID;
            }

            if (plat == RuntimePlatform.IPhonePlayer || plat == RuntimePlatform.OSXEditor)
            {
                return (int)WebPlatType.IOS;
            }

            // use as default by web server
            return (int)WebPlatType.DESKTOP;
        }

        //End of Class ResourceTaskHelper_Alt
    }
}
