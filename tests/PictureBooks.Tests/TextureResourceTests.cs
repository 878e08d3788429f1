using System;
using System.IO;
using BELREDOR.Misc;
using BELREDOR.PB;
using UnityEngine;
using Xunit;

namespace PictureBooks.Tests
{
    public class TextureResourceTests : AppTest
    {
        /// <summary>The pool is a lasting singleton: each test starts it empty.</summary>
        private static LtextureResourePool EmptyPool()
        {
            // Clearing before reading Instance drops whatever an earlier test left in the pool,
            // since the singleton outlives each test.
            SingletonNotMono<LtextureResourePool>.Instance.Clear();
            return SingletonNotMono<LtextureResourePool>.Instance;
        }

        private static LResourceArgs<Texture2D> Args(Action<Texture2D> ok, Action<string> error = null)
        {
            // The null-conditional call lets tests that expect success pass no error callback.
            return new LResourceArgs<Texture2D>(t => ok(t), e => error?.Invoke(e));
        }

        /// <summary>D3: one download serves every user of a URL; the texture leaves the pool only with its last user.</summary>
        [Fact]
        public void D3_PoolSharesATextureUntilItsLastUserClearsIt()
        {
            LtextureResourePool pool = EmptyPool();
            string url = Backend.AssetsUrl + "/img/red.png";
            Texture2D first = null, second = null, third = null;

            Assert.True(pool.Get(url, "p1", Args(t => first = t)));
            RunUntil(() => first != null);
            Assert.Equal(new Color32(220, 40, 40, 255), (Color32)first.GetPixel(0, 0));

            pool.Get(url, "p2", Args(t => second = t));
            // No frames run between this Get and the check, so an already pooled texture reaches
            // the callback at once.
            Assert.Same(first, second);

            pool.Clear(url, "p1");
            pool.Get(url, "p3", Args(t => third = t));
            // p2 still holds the URL, so clearing p1 keeps the texture pooled for p3.
            Assert.Same(first, third);

            pool.Clear(url, "p2");
            pool.Clear(url, "p3");
            // Resetting makes the RunUntil below wait for the new delivery instead of passing on
            // the old texture.
            third = null;
            pool.Get(url, "p4", Args(t => third = t));
            RunUntil(() => third != null);
            Assert.NotSame(first, third);
        }

        /// <summary>D3: a failed download is reported, and the URL is then served as the default texture.</summary>
        [Fact]
        public void D3_FailedDownloadIsReportedAndServedAsTheDefaultTexture()
        {
            LtextureResourePool pool = EmptyPool();
            // A fresh GUID keeps earlier downloads or failures from answering for this URL.
            string url = Backend.AssetsUrl + "/img/missing-" + Guid.NewGuid().ToString("N") + ".png";
            string error = null;
            Texture2D later = null;

            pool.Get(url, "p1", Args(t => Assert.Fail("no texture was served"), e => error = e));
            RunUntil(() => error != null);

            // This Get runs no frames before the check, so the default texture is served at once.
            pool.Get(url, "p1", Args(t => later = t));
            Assert.Same(ConstValues.DefaultTexture, later);
        }

        /// <summary>D2: an image element's texture comes from the bundle of its oss id; a missing bundle is reported.</summary>
        [Fact]
        public void D2_ImageBundleOfAnOssIdGivesItsTexture()
        {
            LtextureResourePool pool = EmptyPool();
            var source = new Texture2D(2, 2);
            source.SetPixels(new[] { Color.green, Color.green, Color.green, Color.green });
            source.Apply();
            File.WriteAllBytes(Config.ABDirectory + "/424242.assetbundle", source.EncodeToPNG());
            Texture2D texture = null;
            string error = null;

            pool.GetABTexture("424242", "p1", Args(t => texture = t));
            RunUntil(() => texture != null);
            Assert.Equal(2, texture.width);
            Assert.Equal(new Color32(0, 255, 0, 255), (Color32)texture.GetPixel(1, 1));

            // The error must still name the id 424243 that comes before the "+frame" suffix.
            pool.GetABTexture("424243+frame", "p1", Args(t => Assert.Fail("no bundle 424243 exists"), e => error = e));
            RunUntil(() => error != null);
            Assert.Contains("424243", error);
        }
    }
}
