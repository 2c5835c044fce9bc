/*
 * xUnit tests of ResourceTaskHelper's per-kind download coroutines, each on a fresh TestWorld.
 * They cover images, videos, the three DownloadRes forms, a refetch after a CRC mismatch, and
 * ResourceInfoDictionarySet.ContainID. Success is read from m_TaskResult being 1 and from local
 * files matching the server's bytes.
 */
using System.Collections.Generic;
using System.IO;
using Xunit;

namespace ResourceManager.Tests
{
    public class ResourceTaskHelperTests
    {
        [Fact]
        public void DownloadImageResFetchesBothImages()
        {
            using (TestWorld world = new TestWorld())
            {
                world.m_TaskHelper.ResetDownloadFlag();
                world.Run(world.m_TaskHelper.DownloadImageRes(new HashSet<string> { "I1", "I2" }));

                Assert.Equal(1, world.m_TaskHelper.m_TaskResult);
                // Progress is compared to four decimal places to allow for float rounding.
                Assert.Equal(1f, world.m_TaskHelper.GetDownloadResProgress(), 4);
                Assert.Equal(world.ServerBytes("I1"), File.ReadAllBytes(world.LocalPath("images", "I1")));
                Assert.Equal(world.ServerBytes("I2"), File.ReadAllBytes(world.LocalPath("images", "I2")));
            }
        }

        [Fact]
        public void DownloadVideoResFindsTheVideoInfo()
        {
            using (TestWorld world = new TestWorld())
            {
                world.m_TaskHelper.ResetDownloadFlag();
                world.Run(world.m_TaskHelper.DownloadVideoRes(new HashSet<string> { "V1" }));

                Assert.Equal(1, world.m_TaskHelper.m_TaskResult);
                Assert.Equal(world.ServerBytes("V1"), File.ReadAllBytes(world.LocalPath("videos", "V1")));
            }
        }

        [Fact]
        public void EachDownloadResFormFetchesItsKind()
        {
            using (TestWorld world = new TestWorld())
            {
                ResourceTaskHelper helper = world.m_TaskHelper;
                helper.ResetDownloadFlag();
                // This DownloadRes form is given no ids, so the test fills m_RequestInfoIDs before
                // the call.
                helper.m_RequestInfoIDs.Clear();
                helper.m_RequestInfoIDs.Add("I1");
                world.Run(helper.DownloadRes(helper.GenImgResDownloadTask));
                Assert.Equal(1, helper.m_TaskResult);
                Assert.True(File.Exists(world.LocalPath("images", "I1")));

                helper.m_RequestInfoIDs.Clear();
                helper.m_RequestInfoIDs.UnionWith(new[] { "T1", "T2" });
                // This form takes the info coroutine by its method name, "SyncTargetsInfo",
                // together with the task builder.
                world.Run(helper.DownloadRes("SyncTargetsInfo", helper.GenTargetsDownloadTask));
                Assert.Equal(1, helper.m_TaskResult);
                Assert.True(File.Exists(world.LocalPath("targets", "T1")));
                Assert.True(File.Exists(world.LocalPath("targets", "T2")));

                // The full form takes the ids, the cache filter that drops ids already cached, the
                // info coroutine and the task builder.
                world.Run(helper.DownloadRes(new HashSet<string> { "D1", "D2" }, helper.g_WebInfoCache.FilterDatasetRequestIDs, helper.SyncDatasetsInfo, helper.GenDatasetsDownloadTask));
                Assert.Equal(1, helper.m_TaskResult);
                Assert.True(File.Exists(world.LocalPath("datasets", "D1")));
                Assert.True(File.Exists(world.LocalPath("datasets", "D2")));
            }
        }

        [Fact]
        public void AFileThatChangedAfterItsInfoFailsItsCrcAndIsFetchedAgain()
        {
            using (TestWorld world = new TestWorld())
            {
                ResourceTaskHelper helper = world.m_TaskHelper;
                helper.ResetDownloadFlag();
                helper.m_RequestInfoIDs.Clear();
                helper.m_RequestInfoIDs.Add("T1");
                // Caches T1's info, CRC included, before the server file changes.
                world.Run(helper.SyncTargetsInfo());
                uint cachedCrc = helper.g_WebInfoCache.GetTargetInfo("T1").m_CRC;
                // same size, other bytes: only the CRC tells
                world.WriteServerFile("T1", "BYTES OF T1 VERSION 1");

                // Even though the cached CRC is stale, the download must succeed, leave a new CRC
                // in the cache and store the server's new bytes.
                world.Run(helper.DownloadTargetRes(new HashSet<string> { "T1" }));

                Assert.Equal(1, helper.m_TaskResult);
                Assert.NotEqual(cachedCrc, helper.g_WebInfoCache.GetTargetInfo("T1").m_CRC);
                Assert.Equal(world.ServerBytes("T1"), File.ReadAllBytes(world.LocalPath("targets", "T1")));
            }
        }

        [Fact]
        public void ContainIDAsksEveryManager()
        {
            using (TestWorld world = new TestWorld())
            {
                ResourceInfoDictionarySet dicts = world.InfoDicts();
                Assert.False(dicts.ContainID("I1"));

                // Product 1 brings T1, D1, M1 and V1, and the image download adds I1, so every
                // kind then holds an id.
                world.DownloadProduct(1);
                world.m_TaskHelper.ResetDownloadFlag();
                world.Run(world.m_TaskHelper.DownloadImageRes(new HashSet<string> { "I1" }));

                foreach (string id in new[] { "T1", "D1", "M1", "V1", "I1" })
                {
                    Assert.True(dicts.ContainID(id), id);
                }
                // T3 is never fetched in this test, so no manager holds it.
                Assert.False(dicts.ContainID("T3"));
            }
        }
    }
}
