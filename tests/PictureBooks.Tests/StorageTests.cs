/*
 * Tests of cloud storage uploads and downloads, of animated-figure asset bundles, and of HTTP
 * image and file downloads, all against the test backend. The Ok overload here subscribes to an
 * observable and hands its value or error message to the callback form of Ok. StoredObject reads
 * an uploaded object back from the backend store by splitting its url into a bucket and a key.
 * Tests that change the store restore it in finally, and every store access holds its lock.
 */
using System;
using System.IO;
using System.Reflection;
using BELREDOR.Misc;
using BELREDOR.Net;
using BELREDOR.Net.Http;
using BELREDOR.Service;
using UniRx;
using UnityEngine;
using Xunit;

namespace PictureBooks.Tests
{
    public class StorageTests : ServiceTest
    {
        private static T Ok<T>(IObservable<T> source)
        {
            // The value goes to ok, and an error is reduced to its message for err.
            return Ok<T>((ok, err) => source.Subscribe(v => ok(v), e => err(e.Message)));
        }

        private static byte[] StoredObject(string url)
        {
            lock (Backend.Store)
            {
                Uri uri = new Uri(url);
                return Backend.Store.GetObject(uri.Host.Split('.')[0], uri.AbsolutePath.TrimStart('/'));
            }
        }

        /// <summary>D1: with the STS settings, bytes and files go up directly or through the queue, come down again (by a storage url through the client, over a larger older file), and Dispose ends the queue.</summary>
        [Fact]
        public void D1_CloudStorageUploadsAndDownloads()
        {
            UseBackend();
            // The private static client, read by reflection to see when storage has opened and
            // that Dispose clears it.
            FieldInfo client = typeof(OssServices).GetField("client", BindingFlags.NonPublic | BindingFlags.Static);
            try
            {
                // Any initialization error fails the test.
                OssServices.Initialized(e => Assert.Fail(e));
                RunUntil(() => client.GetValue(null) != null);

                // 250 KB of seeded random bytes, so the download can be compared byte for byte.
                byte[] blob = new byte[250 * 1024];
                new System.Random(5).NextBytes(blob);
                string url = Ok(OssServices.RxPutObjectFromBytesInThread(blob, ".zip"));
                // A byte upload with this extension lands under "others" and today's date.
                Assert.StartsWith("http://picturebooks.localhost:" + Backend.Port + "/others/" + DateTime.Today.ToString("yyyy-MM-dd") + "/", url);
                string saved = Path.Combine(Config.Root, "blob.zip");
                Ok(OssServices.RxDownloadInThread(url, saved));
                Assert.Equal(blob, File.ReadAllBytes(saved));
                // A larger 300 KB file is written first. A download through another host with the
                // same path must replace it fully, leaving no extra bytes.
                File.WriteAllBytes(saved, new byte[300 * 1024]);
                Ok(OssServices.RxDownloadInThread("http://picturebooks.aliyuncs.com" + new Uri(url).AbsolutePath, saved));
                Assert.Equal(blob, File.ReadAllBytes(saved));

                string clip = Path.Combine(Config.Root, "clip.mp4");
                File.WriteAllBytes(clip, new byte[] { 1, 2, 3 });
                // A file with the .mp4 extension goes under "/videos/".
                Assert.Contains("/videos/", Ok(OssServices.RxPutObjectFromFileInThread(clip)));

                // Queued uploads return their url at once; the test waits until both objects
                // appear.
                string queuedBytes = OssServices.PutObjectFromBytes(new byte[] { 7 }, ".png");
                string queuedFile = OssServices.PutObjectFromFile(clip);
                Assert.Contains("/uploads/", queuedBytes);
                RunUntil(() => StoredObject(queuedBytes) != null && StoredObject(queuedFile) != null);
                Assert.Equal(new byte[] { 1, 2, 3 }, StoredObject(queuedFile));
            }
            finally
            {
                OssServices.Dispose();
            }
            Assert.Null(client.GetValue(null));
            // After Dispose the client is gone, and a direct upload reports a
            // NullReferenceException through the observable's error.
            Assert.IsType<NullReferenceException>(Call<Exception>(cb => OssServices.RxPutObjectFromBytesInThread(new byte[1]).Subscribe(v => cb(null), e => cb(e))));
        }

        /// <summary>D2: a figure's bundle is downloaded once, loaded and kept; an empty download fails without blocking the next request.</summary>
        [Fact]
        public void D2_AnimatedFigureBundles()
        {
            UseBackend();
            AssetBundle bundle = Ok<AssetBundle>((ok, err) => ABServices.LoadBynamicAB(501, ok, err));
            // The bundle is saved in a folder named by the figure id, under the name of the asset
            // it holds, here "501-3".
            string path = Config.DynamicDirectory + "/501/501-3.assetbundle";
            Assert.Equal(StoredObject(Backend.AssetsUrl + "/dynamics/501.bundle"), File.ReadAllBytes(path));
            Assert.Equal("501-3", Assert.Single(ABServices.SortAB<Texture2D>(bundle)).name);
            AssetBundle again = null;
            // A second load returns the same bundle object.
            ABServices.LoadBynamicAB(501, b => again = b, null);
            Assert.Same(bundle, again);
            ABServices.DeleteLocalAB(path);
            Assert.False(File.Exists(path));

            byte[] stored = StoredObject(Backend.AssetsUrl + "/dynamics/502.bundle");
            // The stored 502 bundle is replaced by an empty one. The finally block puts the real
            // bytes back.
            lock (Backend.Store)
            {
                Backend.Store.PutObject("assets", "dynamics/502.bundle", new byte[0]);
            }
            try
            {
                Assert.Equal("File does not exist", Error<AssetBundle>((ok, err) => ABServices.LoadBynamicAB(502, ok, err)));
            }
            finally
            {
                lock (Backend.Store)
                {
                    Backend.Store.PutObject("assets", "dynamics/502.bundle", stored);
                }
            }
            // After the failed load, the next request for 502 still succeeds.
            Assert.Equal("502-3", Assert.Single(Ok<AssetBundle>((ok, err) => ABServices.LoadBynamicAB(502, ok, err)).LoadAllAssets<GameObject>()).name);
        }

        /// <summary>D3: an image is downloaded into the disk cache and then read from it; file downloads keep the body in place of an older file, and an error reply is no file.</summary>
        [Fact]
        public void D3_ImagesWithDiskCacheAndFileDownloads()
        {
            UseBackend();
            string url = Backend.AssetsUrl + "/img/red.png";
            Color32 red = new Color32(220, 40, 40, 255);
            // Pixel (1, 1) of the test image must be this red.
            Assert.Equal(red, (Color32)Ok<Texture2D>((ok, err) => HttpHelper.LoadTexture(url, ok, err)).GetPixel(1, 1));
            // The cache file is named by the MD5 of the url.
            Assert.True(NetUtil.CheckFileExists(Config.ImageDirectory, NetUtil.StrToMD5(url)));
            Texture2D cached = null;
            // The cached load calls back before the next line reads the texture.
            HttpHelper.LoadTexture(url, t => cached = t, null);
            Assert.Equal(red, (Color32)cached.GetPixel(1, 1));
            // A missing image reports its 404 status, and a url without a scheme is refused.
            Assert.StartsWith("Finished : 404", Error<Texture2D>((ok, err) => HttpHelper.LoadTexture(Backend.AssetsUrl + "/img/none.png", ok, err)));
            Assert.StartsWith("Error URL", Error<Texture2D>((ok, err) => HttpHelper.LoadTexture("img/red.png", ok, err)));

            string saved = Path.Combine(Config.Root, "sample.mp4");
            // An older one-byte file is in place; the download must overwrite it with the stored
            // body.
            File.WriteAllBytes(saved, new byte[] { 9 });
            Ok(HttpHelper.DownloadFleAsObservable(Backend.AssetsUrl + "/videos/sample.mp4", saved));
            Assert.Equal(StoredObject(Backend.AssetsUrl + "/videos/sample.mp4"), File.ReadAllBytes(saved));
            string missing = Path.Combine(Config.Root, "none.bundle");
            // A 404 reply leaves no file behind.
            Assert.Contains("404", Error<Unit>((ok, err) => HttpHelper.DownloadFleAsObservable(Backend.AssetsUrl + "/none.bundle", missing).Subscribe(v => ok(v), e => err(e.Message))));
            Assert.False(File.Exists(missing));
        }
    }
}
