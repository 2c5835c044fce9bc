/*
 * xUnit tests of ProductDownloadHelper, each on a fresh TestWorld that is disposed at the end.
 * They check a product download through the result code in m_DownloadResult, the files in each
 * kind's local folder, the state given by RefreshProductStat and the per-product reference sets
 * kept by the info managers. Every test drives the helper's coroutines through the world's Run,
 * Frames or DownloadProduct and reads the results only after those calls return. The same helper
 * object is reused within a test, so later steps also show that it can run again.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Xunit;

namespace ResourceManager.Tests
{
    public class ProductDownloadHelperTests
    {
        [Fact]
        public void DownloadProductFetchesEveryStageWithProgressUpToOne()
        {
            using (TestWorld world = new TestWorld())
            {
                List<float> progress = new List<float>();
                world.m_ProductHelper.ResetStat();
                // The second argument records GetProductDownloadProgress into the list each time
                // Run calls it, and AssertRisesToOne then checks that series.
                world.Run(world.m_ProductHelper.DownloadProduct(1, world.m_Products, world.m_ResSets), () => progress.Add(world.m_ProductHelper.GetProductDownloadProgress()));

                // 1 is the result expected on full success, while FailuresEndNegative expects
                // negative values.
                Assert.Equal(1, world.m_ProductHelper.m_DownloadResult);
                world.AssertProductOneFetched();
                TestWorld.AssertRisesToOne(progress);
                // Once every stage has been fetched, the product's state reads Ready.
                Assert.Equal(ProductResSet.ResourceStat.Ready, world.m_ProductHelper.RefreshProductStat(1, world.m_ResSets));
            }
        }

        [Fact]
        public void CancelStopsTheDownloadAndResetStatLetsItRunAgain()
        {
            using (TestWorld world = new TestWorld())
            {
                world.m_ProductHelper.ResetStat();
                // Started directly instead of through Run so the test can cancel it part way; the
                // returned Coroutine shows when it has ended.
                UnityEngine.Coroutine download = world.m_TaskHelper.StartCoroutine(world.m_ProductHelper.DownloadProduct(1, world.m_Products, world.m_ResSets));
                // Steps until the first target file appears, so the cancel comes after the target
                // stage has started.
                world.Frames(() => Directory.GetFiles(world.LocalFolder("targets")).Length > 0);
                world.m_ProductHelper.CancelProductDownload();
                world.Frames(() => download.IsDone);

                // A cancelled download is expected to end with exactly -2, unlike the -1 expected
                // for product 42 in FailuresEndNegative.
                Assert.Equal(-2, world.m_ProductHelper.m_DownloadResult);
                // No dataset, model or video file may exist, so the cancel must stop every stage
                // after targets.
                foreach (string kind in new[] { "datasets", "models", "videos" })
                {
                    Assert.Empty(Directory.GetFiles(world.LocalFolder(kind)));
                }

                // The same helper then downloads product 1 to the end, showing that a cancel
                // leaves it able to run again.
                world.DownloadProduct(1);
                Assert.Equal(1, world.m_ProductHelper.m_DownloadResult);
                Assert.Equal(ProductResSet.ResourceStat.Ready, world.m_ProductHelper.RefreshProductStat(1, world.m_ResSets));
            }
        }

        [Fact]
        public void AnUpdateIsSeenListedAndFetchedAlone()
        {
            using (TestWorld world = new TestWorld())
            {
                world.DownloadProduct(1);
                // A fixed old timestamp is set on every fetched file so the test can tell
                // afterwards which files were written again.
                DateTime old = new DateTime(2000, 1, 1, 0, 0, 0, DateTimeKind.Utc);
                foreach (string[] file in TestWorld.s_ProductOneFiles)
                {
                    File.SetLastWriteTimeUtc(world.LocalPath(file[0], file[1]), old);
                }
                // Publishes a changed T1 on the server while the product's other resources stay as
                // they were.
                world.Publish("T1", ResourceType.TARGET, 2, "T1 second", new[] { "D1" }, new[] { "M1" }, null);

                // The request set is cleared and refilled so SyncTargetsInfo queries T1 and T2
                // only; after that sync the product is expected to read NeedUpdate.
                world.m_TaskHelper.m_RequestInfoIDs.Clear();
                world.m_TaskHelper.m_RequestInfoIDs.UnionWith(new[] { "T1", "T2" });
                world.Run(world.m_TaskHelper.SyncTargetsInfo());
                Assert.Equal(1, world.m_TaskHelper.m_TaskResult);
                Assert.Equal(ProductResSet.ResourceStat.NeedUpdate, world.m_ProductHelper.RefreshProductStat(1, world.m_ResSets));

                List<string> notes = new List<string>();
                // With 1 the update strings are the product's note followed by T1's new note; with
                // 0 they are only the product's note.
                world.m_ResSets[1].CopyUpdateStrings(notes, 1, world.m_Products);
                Assert.Equal(new[] { "Product one", "T1 second" }, notes);
                notes.Clear();
                world.m_ResSets[1].CopyUpdateStrings(notes, 0, world.m_Products);
                Assert.Equal(new[] { "Product one" }, notes);

                world.DownloadProduct(1);
                Assert.Equal(1, world.m_ProductHelper.m_DownloadResult);
                // The local T1 now matches the server's bytes.
                Assert.Equal(world.ServerBytes("T1"), File.ReadAllBytes(world.LocalPath("targets", "T1")));
                foreach (string[] file in TestWorld.s_ProductOneFiles)
                {
                    // Only T1's write time has moved off the old stamp, which shows the second
                    // download fetched T1 alone.
                    Assert.Equal(file[1] == "T1", File.GetLastWriteTimeUtc(world.LocalPath(file[0], file[1])) != old);
                }
                Assert.Equal(ProductResSet.ResourceStat.Ready, world.m_ProductHelper.RefreshProductStat(1, world.m_ResSets));
            }
        }

        [Fact]
        public void ProductStateIsItsWorstResource()
        {
            using (TestWorld world = new TestWorld())
            {
                // Product 1 before any download and product 99 both read NotDownload.
                Assert.Equal(ProductResSet.ResourceStat.NotDownload, world.m_ProductHelper.RefreshProductStat(1, world.m_ResSets));
                Assert.Equal(ProductResSet.ResourceStat.NotDownload, world.m_ProductHelper.RefreshProductStat(99, world.m_ResSets));

                // targets alone: their datasets, models and videos are still missing
                world.m_TaskHelper.ResetDownloadFlag();
                world.Run(world.m_TaskHelper.DownloadTargetRes(new HashSet<string> { "T1", "T2" }));
                // Having the targets but missing the other kinds still counts as NotDownload.
                Assert.Equal(ProductResSet.ResourceStat.NotDownload, world.m_ProductHelper.RefreshProductStat(1, world.m_ResSets));

                world.DownloadProduct(1);
                Assert.Equal(ProductResSet.ResourceStat.Ready, world.m_ProductHelper.RefreshProductStat(1, world.m_ResSets));

                // a newer model on the server, and a local video the server does not list
                world.m_TaskHelper.g_WebInfoCache.m_AllModelWebInfo["M2"].m_Ver = 5;
                // One model with a higher cached version is enough to turn the whole product
                // NeedUpdate.
                Assert.Equal(ProductResSet.ResourceStat.NeedUpdate, world.m_ProductHelper.RefreshProductStat(1, world.m_ResSets));
                world.m_TaskHelper.g_WebInfoCache.m_AllVideoWebInfo.Remove("V1");
                // With V1 removed from the cache the state reads NeedCheck, which outranks
                // NeedUpdate, because M2 is still newer at this point.
                Assert.Equal(ProductResSet.ResourceStat.NeedCheck, world.m_ProductHelper.RefreshProductStat(1, world.m_ResSets));
            }
        }

        [Fact]
        public void DeleteProductKeepsTheOtherProductsReferences()
        {
            using (TestWorld world = new TestWorld())
            {
                world.DownloadProduct(1);
                world.DownloadProduct(2);
                TargetAssetBundleInfoManager targets = world.m_TaskHelper.g_TargetInfoManager;
                // T2 is shared, so after both downloads its reference set holds products 1 and 2;
                // SortedSet makes the check independent of order.
                Assert.Equal(new[] { 1, 2 }, new SortedSet<int>(targets.m_ProductRefs["T2"]));

                // Deleting product 1 drops it from the requested list and from every reference
                // set, and removes ids that no product refers to any more. The local files stay,
                // as the asserts below check.
                world.m_ProductHelper.DeleteProduct(1, world.m_Products);
                Assert.Equal(new[] { 2 }, world.m_Products.m_RequestedProducts);
                Assert.Equal(new[] { 2 }, new SortedSet<int>(targets.m_ProductRefs["T2"]));
                Assert.False(targets.m_ProductRefs.ContainsKey("T1"));
                Assert.Equal(new[] { 2 }, new SortedSet<int>(world.m_TaskHelper.g_DatasetInfoManager.m_ProductRefs["D1"]));
                Assert.False(world.m_TaskHelper.g_ModelInfoManager.m_ProductRefs.ContainsKey("M1"));
                Assert.False(world.m_TaskHelper.g_VideoInfoManager.m_ProductRefs.ContainsKey("V1"));
                Assert.True(File.Exists(world.LocalPath("targets", "T1")));

                // RefreshProductResRef rebuilds product 1's references from its resource set,
                // which V1 shows here.
                world.m_ProductHelper.RefreshProductResRef(1, world.m_ResSets);
                Assert.Equal(new[] { 1 }, new SortedSet<int>(world.m_TaskHelper.g_VideoInfoManager.m_ProductRefs["V1"]));
                world.m_ProductHelper.DeleteProduct(1, world.m_Products);
                // After a second delete, AddProductResRef adds product 1 back beside product 2's
                // references.
                world.m_ProductHelper.AddProductResRef(1, world.m_ResSets);
                Assert.Equal(new[] { 1, 2 }, new SortedSet<int>(targets.m_ProductRefs["T2"]));
                Assert.Equal(new[] { 1 }, new SortedSet<int>(world.m_TaskHelper.g_ModelInfoManager.m_ProductRefs["M1"]));

                world.m_ProductHelper.DeleteProduct(1, world.m_Products);
                // For product 99 both calls leave the references as they were, so only T2 and T3
                // remain.
                world.m_ProductHelper.RefreshProductResRef(99, world.m_ResSets);
                world.m_ProductHelper.AddProductResRef(99, world.m_ResSets);
                Assert.Equal(new[] { "T2", "T3" }, new SortedSet<string>(targets.m_ProductRefs.Keys));
            }
        }

        [Fact]
        public void FailuresEndNegative()
        {
            using (TestWorld world = new TestWorld())
            {
                // Product 42 is expected to fail with exactly -1.
                world.DownloadProduct(42);
                Assert.Equal(-1, world.m_ProductHelper.m_DownloadResult);

                // T_MISSING is not on the server: every pass fails it, and no later stage runs
                world.DownloadProduct(3);
                // Only a negative result is required here.
                Assert.True(world.m_ProductHelper.m_DownloadResult < 0);
                Assert.False(File.Exists(world.LocalPath("targets", "T_MISSING")));
                // The empty datasets folder shows that the failed target stage stops the stages
                // after it.
                Assert.Empty(Directory.GetFiles(world.LocalFolder("datasets")));
            }
        }
    }
}
