// The engine's part of a scene that downloads one product: adds the two components, fills their
// public fields as the scene would, runs DownloadProduct frame by frame and prints its progress,
// its result and the product's state.
//   DownloadProduct <server address> <local folder> <product id>
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using ResourceManager;
using UnityEngine;
using UnityJsonInterface;
using WebCommu;

namespace DownloadProductExample
{
    public static class Program
    {
        /// <summary>
        /// Returns 2 without touching the server when the argument count is wrong, and otherwise 0
        /// whatever the download's result; a product id that is not an integer makes int.Parse
        /// throw.
        /// </summary>
        public static int Main(string[] args)
        {
            if (args.Length != 3)
            {
                Console.Error.WriteLine("usage: DownloadProduct <server address> <local folder> <product id>");
                return 2;
            }
            string folder = args[1];
            int productId = int.Parse(args[2]);

            GameObject scene = new GameObject();
            ResourceTaskHelper taskHelper = scene.AddComponent<ResourceTaskHelper>();
            WebCallClass webCall = new WebCallClass(args[0]);
            taskHelper.g_WebCallClass = webCall;
            taskHelper.g_WebInfoCache = new WebInfodataCache();
            // Every manager shares the one WebCallClass and gets its own subfolder under the local
            // folder, which its base constructor creates.
            taskHelper.g_TargetInfoManager = new TargetAssetBundleInfoManager(Path.Combine(folder, "targets"), webCall);
            taskHelper.g_DatasetInfoManager = new DatasetInfoManager(Path.Combine(folder, "datasets"), webCall);
            taskHelper.g_ModelInfoManager = new ModelAssetBundleInfoManager(Path.Combine(folder, "models"), webCall);
            taskHelper.g_VideoInfoManager = new VideoAssetFileInfoManager(Path.Combine(folder, "videos"), webCall);
            taskHelper.g_ImageInfoManager = new ImageResInfoManager(Path.Combine(folder, "images"), webCall);
            taskHelper.g_Json = new JsonInterface();

            ProductDownloadHelper productHelper = scene.AddComponent<ProductDownloadHelper>();
            productHelper.m_ResInfoHelper = taskHelper;

            // the sample data's catalogue: both products use target_shared
            Dictionary<int, ProductInfo> catalogue = new Dictionary<int, ProductInfo>();
            // Both products list target_shared, so the two products refer to that target id.
            catalogue.Add(1, new ProductInfo { m_VerDesc = "Product one", m_TargetAssets = new List<string> { "target_shared", "target_one" } });
            catalogue.Add(2, new ProductInfo { m_VerDesc = "Product two", m_TargetAssets = new List<string> { "target_shared", "target_two" } });
            ProductInfoManager pManager = new ProductInfoManager(catalogue);

            Dictionary<int, ProductResSet> pResSet = new Dictionary<int, ProductResSet>();
            // A resource set is built for every catalogue id, not only the one asked for, and each
            // is set up with the target manager before the download starts.
            foreach (int id in catalogue.Keys)
            {
                ProductResSet resset = new ProductResSet(id);
                resset.InitTargets(pManager, taskHelper.g_TargetInfoManager);
                pResSet.Add(id, resset);
            }

            productHelper.ResetStat();
            // The returned Coroutine is polled through IsDone below.
            Coroutine download = productHelper.StartCoroutine(productHelper.DownloadProduct(productId, pManager, pResSet));
            // Starting at -1 makes the first progress value printed unless it is exactly -1.
            float shown = -1f;
            while (!download.IsDone)
            {
                // Each pass steps one frame, so the request routines in WebCallClass advance a
                // frame at a time.
                MonoBehaviour.StepFrame();
                float progress = productHelper.GetProductDownloadProgress();
                if (progress != shown)
                {
                    Console.WriteLine("progress " + progress.ToString("0.000"));
                    shown = progress;
                }
                // The sleep gives the HTTP fetch time to run between frames.
                Thread.Sleep(1);
            }

            Console.WriteLine("result " + productHelper.m_DownloadResult);
            // RefreshProductStat is read after the download finishes, from the same resource sets
            // the download was given.
            Console.WriteLine("state " + productHelper.RefreshProductStat(productId, pResSet));
            return 0;
        }
    }
}
