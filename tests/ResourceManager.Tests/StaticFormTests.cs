/*
 * xUnit tests of the static forms ProductDownloadHelper_Alt and ResourceTaskHelper_Alt, which take
 * every dependency as an argument and report through a ResultClass instead of helper fields. Each
 * test passes the TestWorld's task helper as the coroutine host, along with its cache and web call
 * and a ResourceInfoDictionarySet from world.InfoDicts. The tests then check m_Result,
 * GetProgress, local files, reference sets and cached infos. They cover a full download, a cancel,
 * a single-kind sync, references shared across products, and info sync, including a server that
 * has stopped.
 */
using System.Collections.Generic;
using System.IO;
using ResourceManager;
using UnityJsonInterface;
using WebCommu;
using Xunit;

namespace ResourceManager.Tests
{
    /// <summary>
    /// ProductDownloadHelper_Alt and ResourceTaskHelper_Alt, run on the world's managers, cache
    /// and web call, with the task helper component as the parent behaviour.
    /// </summary>
    public class StaticFormTests
    {
        private static System.Collections.IEnumerator DownloadProduct(TestWorld world, int id, ProductDownloadHelper_Alt.ResultClass result, ResourceInfoDictionarySet dicts)
        {
            // Builds the full argument list in one place so each test changes only the product id,
            // the result and the dicts; each call creates its own MyCRCClass and JsonInterface.
            return ProductDownloadHelper_Alt.DownloadProduct(world.m_TaskHelper, id, world.m_Products, world.m_ResSets, dicts, world.m_TaskHelper.g_WebInfoCache, new MyCRCClass(), world.m_WebCall, result, new JsonInterface());
        }

        [Fact]
        public void StaticDownloadProductFetchesEveryStage()
        {
            using (TestWorld world = new TestWorld())
            {
                ResourceInfoDictionarySet dicts = world.InfoDicts();
                ProductDownloadHelper_Alt.ResultClass result = new ProductDownloadHelper_Alt.ResultClass();
                List<float> progress = new List<float>();
                // Progress is read from the ResultClass each time Run calls back.
                world.Run(DownloadProduct(world, 1, result, dicts), () => progress.Add(result.GetProgress()));

                Assert.Equal(1, result.m_Result);
                // A completed download also sets m_bNeedRefreshStat.
                Assert.True(result.m_bNeedRefreshStat);
                TestWorld.AssertRisesToOne(progress);
                world.AssertProductOneFetched();
                // The static RefreshProductStat needs the dicts and the cache passed in
                // explicitly.
                Assert.Equal(ProductResSet.ResourceStat.Ready, ProductDownloadHelper_Alt.RefreshProductStat(1, world.m_ResSets, dicts, world.m_TaskHelper.g_WebInfoCache));
            }
        }

        [Fact]
        public void StaticCancelStopsTheDownload()
        {
            using (TestWorld world = new TestWorld())
            {
                ProductDownloadHelper_Alt.ResultClass result = new ProductDownloadHelper_Alt.ResultClass();
                // Started directly so it can be cancelled through result.Cancel while it runs.
                UnityEngine.Coroutine download = world.m_TaskHelper.StartCoroutine(DownloadProduct(world, 1, result, world.InfoDicts()));
                world.Frames(() => Directory.GetFiles(world.LocalFolder("targets")).Length > 0);
                result.Cancel();
                world.Frames(() => download.IsDone);

                // Only a negative result is required, unlike the instance form's exact -2; the
                // message lists the target files to help read a failure.
                Assert.True(result.m_Result < 0, "result " + result.m_Result + " " + string.Join(",", Directory.GetFiles(world.LocalFolder("targets"))));
                foreach (string kind in new[] { "datasets", "models", "videos" })
                {
                    Assert.Empty(Directory.GetFiles(world.LocalFolder(kind)));
                }
            }
        }

        [Fact]
        public void SyncResourceFetchesOneKindWithTheWholeBar()
        {
            using (TestWorld world = new TestWorld())
            {
                ProductDownloadHelper_Alt.ResultClass result = new ProductDownloadHelper_Alt.ResultClass();
                // Syncs one kind, the images I1 and I2, after which progress must reach 1.
                world.Run(ProductDownloadHelper_Alt.SyncResource(world.m_TaskHelper, new HashSet<string> { "I1", "I2" }, ResourceType.IMAGE, world.m_TaskHelper.g_WebInfoCache, world.InfoDicts(), new MyCRCClass(), world.m_WebCall, result, new JsonInterface()));
                Assert.Equal(1, result.m_Result);
                Assert.Equal(1f, result.GetProgress(), 4);
                Assert.True(File.Exists(world.LocalPath("images", "I1")));
                Assert.True(File.Exists(world.LocalPath("images", "I2")));

                ProductDownloadHelper_Alt.ResultClass empty = new ProductDownloadHelper_Alt.ResultClass();
                // With no ids the routine finishes in its first step, so IsDone is already true
                // after StartCoroutine and progress already reads 1.
                UnityEngine.Coroutine none = world.m_TaskHelper.StartCoroutine(ProductDownloadHelper_Alt.SyncResource(world.m_TaskHelper, new HashSet<string>(), ResourceType.MODEL, world.m_TaskHelper.g_WebInfoCache, world.InfoDicts(), new MyCRCClass(), world.m_WebCall, empty, new JsonInterface()));
                Assert.True(none.IsDone);
                Assert.Equal(1f, empty.GetProgress());
            }
        }

        [Fact]
        public void StaticReferencesKeepTheOtherProducts()
        {
            using (TestWorld world = new TestWorld())
            {
                ResourceInfoDictionarySet dicts = world.InfoDicts();
                world.Run(DownloadProduct(world, 1, new ProductDownloadHelper_Alt.ResultClass(), dicts));
                world.Run(DownloadProduct(world, 2, new ProductDownloadHelper_Alt.ResultClass(), dicts));

                ProductDownloadHelper_Alt.DeleteProduct(1, dicts, world.m_Products);
                Assert.Equal(new[] { 2 }, world.m_Products.m_RequestedProducts);
                // T2's reference set is compared without sorting, so it must hold product 2 alone.
                Assert.Equal(new[] { 2 }, dicts.m_TargetInfoManager.m_ProductRefs["T2"]);
                Assert.False(dicts.m_VideoInfoManager.m_ProductRefs.ContainsKey("V1"));

                ProductDownloadHelper_Alt.RefreshProductResRef(1, world.m_ResSets, dicts);
                Assert.Equal(new[] { 1 }, dicts.m_VideoInfoManager.m_ProductRefs["V1"]);
                ProductDownloadHelper_Alt.DeleteProduct(1, dicts, world.m_Products);
                ProductDownloadHelper_Alt.AddProductResRef(1, world.m_ResSets, dicts);
                // D1 is shared by both products, so after the re-add it holds 1 and 2.
                Assert.Equal(new[] { 1, 2 }, new SortedSet<int>(dicts.m_DatasetInfoManager.m_ProductRefs["D1"]));
                Assert.Equal(new[] { 1 }, dicts.m_ModelInfoManager.m_ProductRefs["M1"]);
            }
        }

        [Fact]
        public void SyncInfoCoroutineFilesInfosAndFailsWhenTheServerIsGone()
        {
            using (TestWorld world = new TestWorld())
            {
                WebInfodataCache cache = world.m_TaskHelper.g_WebInfoCache;
                ResourceTaskHelper_Alt.ResultClass result = new ResourceTaskHelper_Alt.ResultClass();
                // The overload taking ResourceType.TARGET files T1 under targets.
                world.Run(ResourceTaskHelper_Alt.SyncInfoCoroutine(world.m_TaskHelper, new HashSet<string> { "T1" }, cache, ResourceType.TARGET, world.m_WebCall, result, new JsonInterface()));
                Assert.Equal(1, result.m_Result);
                Assert.NotNull(cache.GetTargetInfo("T1"));

                // Without a ResourceType the answers are filed by their own m_Type, so D1 lands in
                // datasets and not in targets.
                world.Run(ResourceTaskHelper_Alt.SyncInfoCoroutine(world.m_TaskHelper, new HashSet<string> { "D1", "M1", "V1", "I1" }, cache, world.m_WebCall, result, new JsonInterface()));
                Assert.Equal(1, result.m_Result);
                Assert.NotNull(cache.GetDatasetInfo("D1"));
                Assert.NotNull(cache.GetModelInfo("M1"));
                Assert.NotNull(cache.GetVideoInfo("V1"));
                Assert.NotNull(cache.GetImageInfo("I1"));
                Assert.Null(cache.GetTargetInfo("D1"));

                // With the server stopped, the same call must end negative and cache nothing for
                // T2; the reused result has its earlier 1 overwritten.
                world.m_Server.Stop();
                world.Run(ResourceTaskHelper_Alt.SyncInfoCoroutine(world.m_TaskHelper, new HashSet<string> { "T2" }, cache, ResourceType.TARGET, world.m_WebCall, result, new JsonInterface()));
                Assert.True(result.m_Result < 0);
                Assert.Null(cache.GetTargetInfo("T2"));
            }
        }
    }
}
