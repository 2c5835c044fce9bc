/*
 * Builds a throwaway world for resource-manager tests: a temp folder whose data subfolder holds
 * files.json and one file per resource, a ResourceServer serving that folder, and a
 * ResourceTaskHelper and ProductDownloadHelper wired to it. Publish keeps an in-memory record list
 * and rewrites the JSON and server file on every call, so tests can re-publish a resource later to
 * change its version and bytes. Coroutines run on the task helper and are driven by Frames, which
 * steps frames until a condition holds or 30 seconds pass. Dispose stops the server and deletes
 * the whole temp tree.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Newtonsoft.Json.Linq;
using ResourceManager;
using ResourceServerStub;
using UnityEngine;
using UnityJsonInterface;
using WebCommu;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ResourceManager.Tests
{
    /// <summary>
    /// A resource server stand-in over data the test writes, and the two components built as the
    /// engine would. Product 1 is T1 and T2, which share D1; T1 uses M1, which plays V1, T2 uses M2.
    /// Product 2 is T2 and T3 (D2, M3). I1 and I2 are images.
    /// </summary>
    public class TestWorld : IDisposable
    {
        // every local file of product 1, as kind folder and id
        public static readonly string[][] s_ProductOneFiles = new string[][]
        {
            new[] { "targets", "T1" }, new[] { "targets", "T2" }, new[] { "datasets", "D1" },
            new[] { "models", "M1" }, new[] { "models", "M2" }, new[] { "videos", "V1" },
        };

        /// <summary>
        /// A fresh Guid-named folder per instance, so leftover files from one test never reach the
        /// next.
        /// </summary>
        public string m_Root;
        public ResourceServer m_Server;
        public WebCallClass m_WebCall;
        public ResourceTaskHelper m_TaskHelper;
        public ProductDownloadHelper m_ProductHelper;
        public ProductInfoManager m_Products;
        public Dictionary<int, ProductResSet> m_ResSets;

        /// <summary>
        /// In-memory copy of files.json; Publish edits it and writes all of it back out.
        /// </summary>
        private JArray m_Records = new JArray();

        public TestWorld()
        {
            m_Root = Path.Combine(Path.GetTempPath(), "resmgr-" + Guid.NewGuid().ToString("N"));
            // The data/0 folder must exist before Publish writes resource files into it; the local
            // kind folders are only passed as paths here.
            Directory.CreateDirectory(Path.Combine(m_Root, "data", "0"));
            Publish("T1", ResourceType.TARGET, 1, "T1 first", new[] { "D1" }, new[] { "M1" }, null);
            Publish("T2", ResourceType.TARGET, 1, "T2 first", new[] { "D1" }, new[] { "M2" }, null);
            // T3 is published, but product 3 below names T_MISSING, which is never published, so
            // that product has a target the server has no record for.
            Publish("T3", ResourceType.TARGET, 1, "T3 first", new[] { "D2" }, new[] { "M3" }, null);
            Publish("D1", ResourceType.DATASET, 1, "D1 first", null, null, null);
            Publish("D2", ResourceType.DATASET, 1, "D2 first", null, null, null);
            Publish("M1", ResourceType.MODEL, 1, "M1 first", null, null, new[] { "V1" });
            // M2 and M3 get an empty video array, so their records carry an empty
            // m_DependentVideoAssets key, whereas targets get no video key at all.
            Publish("M2", ResourceType.MODEL, 1, "M2 first", null, null, new string[0]);
            Publish("M3", ResourceType.MODEL, 1, "M3 first", null, null, new string[0]);
            Publish("V1", ResourceType.VIDEO, 1, "V1 first", null, null, null);
            Publish("I1", ResourceType.IMAGE, 1, "I1 first", null, null, null);
            Publish("I2", ResourceType.IMAGE, 1, "I2 first", null, null, null);

            // BaseAddress is read only after Start, and WebCallClass is built from it, so all five
            // info managers reach this server.
            m_Server = new ResourceServer(Path.Combine(m_Root, "data"), 0);
            m_Server.Start();
            m_WebCall = new WebCallClass(m_Server.BaseAddress);

            // Both helpers live on one GameObject; coroutines from Run are started on
            // m_TaskHelper, and the product helper reaches resources through m_ResInfoHelper.
            GameObject scene = new GameObject();
            m_TaskHelper = scene.AddComponent<ResourceTaskHelper>();
            m_TaskHelper.g_WebCallClass = m_WebCall;
            m_TaskHelper.g_WebInfoCache = new WebInfodataCache();
            m_TaskHelper.g_TargetInfoManager = new TargetAssetBundleInfoManager(LocalFolder("targets"), m_WebCall);
            m_TaskHelper.g_DatasetInfoManager = new DatasetInfoManager(LocalFolder("datasets"), m_WebCall);
            m_TaskHelper.g_ModelInfoManager = new ModelAssetBundleInfoManager(LocalFolder("models"), m_WebCall);
            m_TaskHelper.g_VideoInfoManager = new VideoAssetFileInfoManager(LocalFolder("videos"), m_WebCall);
            m_TaskHelper.g_ImageInfoManager = new ImageResInfoManager(LocalFolder("images"), m_WebCall);
            m_TaskHelper.g_Json = new JsonInterface();
            m_ProductHelper = scene.AddComponent<ProductDownloadHelper>();
            m_ProductHelper.m_ResInfoHelper = m_TaskHelper;

            Dictionary<int, ProductInfo> catalogue = new Dictionary<int, ProductInfo>();
            catalogue.Add(1, new ProductInfo { m_VerDesc = "Product one", m_TargetAssets = new List<string> { "T1", "T2" } });
            catalogue.Add(2, new ProductInfo { m_VerDesc = "Product two", m_TargetAssets = new List<string> { "T2", "T3" } });
            catalogue.Add(3, new ProductInfo { m_VerDesc = "Product three", m_TargetAssets = new List<string> { "T1", "T_MISSING" } });
            m_Products = new ProductInfoManager(catalogue);
            m_ResSets = new Dictionary<int, ProductResSet>();
            // Each catalogue id gets its own ProductResSet, whose targets come from the product
            // list and the shared target info manager.
            foreach (int id in catalogue.Keys)
            {
                m_ResSets.Add(id, new ProductResSet(id));
                m_ResSets[id].InitTargets(m_Products, m_TaskHelper.g_TargetInfoManager);
            }
        }

        /// <summary>
        /// Writes (or replaces) a record in files.json and its file in the server's data folder.
        /// </summary>
        public void Publish(string id, ResourceType type, int ver, string desc, string[] datasets, string[] models, string[] videos)
        {
            JObject record = new JObject();
            record["m_ID"] = id;
            record["m_Type"] = (int)type;
            record["m_Ver"] = ver;
            record["m_VerDesc"] = desc;
            // The datasets argument alone decides whether both dependency arrays are written, so
            // targets pass both and other kinds pass null for both.
            if (datasets != null)
            {
                record["m_DependentDataset"] = new JArray(datasets);
                record["m_DependentModelAssets"] = new JArray(models);
            }
            if (videos != null)
            {
                record["m_DependentVideoAssets"] = new JArray(videos);
            }
            // Walks backwards so RemoveAt does not shift the records still to be checked; any
            // earlier record with this id is dropped before the new one is added.
            for (int i = m_Records.Count - 1; i >= 0; i--)
            {
                if ((string)m_Records[i]["m_ID"] == id)
                {
                    m_Records.RemoveAt(i);
                }
            }
            m_Records.Add(record);
            File.WriteAllText(Path.Combine(m_Root, "data", "files.json"), m_Records.ToString());
            // The content includes the version, so re-publishing with a new ver gives the server
            // file different bytes, e.g. "bytes of T1 version 2".
            WriteServerFile(id, "bytes of " + id + " version " + ver);
        }

        public void WriteServerFile(string id, string content)
        {
            File.WriteAllText(Path.Combine(m_Root, "data", "0", id), content);
        }

        public byte[] ServerBytes(string id)
        {
            return File.ReadAllBytes(Path.Combine(m_Root, "data", "0", id));
        }

        public string LocalFolder(string kind)
        {
            return Path.Combine(m_Root, "local", kind);
        }

        public string LocalPath(string kind, string id)
        {
            return Path.Combine(LocalFolder(kind), id);
        }

        /// <summary>
        /// Every local file of product 1 holds the server's bytes.
        /// </summary>
        public void AssertProductOneFetched()
        {
            foreach (string[] file in s_ProductOneFiles)
            {
                // file[0] is the kind folder and file[1] the id, matching the pairs in
                // s_ProductOneFiles.
                Assert.Equal(ServerBytes(file[1]), File.ReadAllBytes(LocalPath(file[0], file[1])));
            }
        }

        /// <summary>
        /// The progress seen frame by frame never falls and ends at 1.
        /// </summary>
        public static void AssertRisesToOne(List<float> progress)
        {
            // A single value skips this loop; an empty list makes the index below -1, so a caller
            // must record at least one frame.
            for (int i = 1; i < progress.Count; i++)
            {
                Assert.True(progress[i] >= progress[i - 1], "progress fell back at frame " + i);
            }
            // Precision 4 compares both values rounded to four decimal places, so 0.99999f passes
            // as 1.
            Assert.Equal(1f, progress[progress.Count - 1], 4);
        }

        public ResourceInfoDictionarySet InfoDicts()
        {
            // Hands out the same manager instances the task helper holds, so changes made through
            // either are seen by both.
            ResourceInfoDictionarySet dicts = new ResourceInfoDictionarySet();
            dicts.m_TargetInfoManager = m_TaskHelper.g_TargetInfoManager;
            dicts.m_DatasetInfoManager = m_TaskHelper.g_DatasetInfoManager;
            dicts.m_ModelInfoManager = m_TaskHelper.g_ModelInfoManager;
            dicts.m_VideoInfoManager = m_TaskHelper.g_VideoInfoManager;
            dicts.m_ImageInfoManager = m_TaskHelper.g_ImageInfoManager;
            return dicts;
        }

        /// <summary>
        /// Starts the routine and steps frames until it has ended, calling eachFrame after each.
        /// </summary>
        public void Run(IEnumerator routine, Action eachFrame = null)
        {
            Coroutine co = m_TaskHelper.StartCoroutine(routine);
            // Progress is polled through co.IsDone after each stepped frame rather than by
            // blocking on the routine.
            Frames(() => co.IsDone, eachFrame);
        }

        public void Frames(Func<bool> until, Action eachFrame = null)
        {
            Stopwatch watch = Stopwatch.StartNew();
            // The condition is checked before any frame is stepped, so a condition already true
            // steps none.
            while (!until())
            {
                // The time limit is asserted before each step, turning a routine that never ends
                // into a failed test.
                Assert.True(watch.Elapsed < TimeSpan.FromSeconds(30), "frames ran out of time");
                MonoBehaviour.StepFrame();
                if (eachFrame != null)
                {
                    eachFrame();
                }
                // Yields the test thread briefly between frames, giving the server's own threads
                // time to run.
                Thread.Sleep(1);
            }
        }

        public void DownloadProduct(int id)
        {
            // Statistics are reset first so each download is measured on its own.
            m_ProductHelper.ResetStat();
            Run(m_ProductHelper.DownloadProduct(id, m_Products, m_ResSets));
        }

        public void Dispose()
        {
            // The server is stopped before its data folder is removed, and the recursive delete
            // also clears everything downloaded under local.
            m_Server.Stop();
            Directory.Delete(m_Root, true);
        }
    }
}
