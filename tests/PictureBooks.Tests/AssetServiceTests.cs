/*
 * Tests AssetsManager against the in-process backend that UseBackend switches on, one scenario per
 * test. The constructor resets the manager's caches, so no test sees rows cached by an earlier
 * one. The Load helper turns a call that reports (state, count) through a callback into a plain
 * return value. Tests that need extra rows add them to Backend.Store under its lock and remove
 * them in a finally block. Tests that need a failing request point a Config.API path at an unknown
 * route and restore it afterwards, because Config is shared by every later test.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;
using BELREDOR.Misc;
using BELREDOR.Net.Json;
using BELREDOR.PB;
using UnityEngine.Events;
using Xunit;

namespace PictureBooks.Tests
{
    public class AssetServiceTests : ServiceTest
    {
        public AssetServiceTests()
        {
            // Dispose and ClearUserAssets together empty both the search and category caches and
            // the signed-in user's lists, so each test starts by fetching from the backend.
            UseBackend();
            AssetsManager.Dispose();
            AssetsManager.ClearUserAssets();
        }

        /// <summary>
        /// Passes the callback straight through to start and returns the state and count that the
        /// callback received, once Call has waited for it.
        /// </summary>
        private static (EnumLoadState, int) Load(System.Action<UnityAction<EnumLoadState, int>> start)
        {
            return Call<EnumLoadState, int>(cb => start(cb));
        }

        /// <summary>B3: search by name, and an item past the cached page is fetched from its own page, for each of two keys at once.</summary>
        [Fact]
        public void B3_SearchAndItemsPastTheFirstPage()
        {
            // The seeded backend holds seven categories whose names contain this character, and
            // every cached result must contain it too.
            Assert.Equal((EnumLoadState.OK, 7), Load(cb => AssetsManager.Search("小", cb)));
            Assert.All(AssetsManager.GetSearch("小").data, m => Assert.Contains("小", m.name));
            // An empty search term is answered with Fail and a count of 0, not with every
            // category.
            Assert.Equal((EnumLoadState.Fail, 0), Load(cb => AssetsManager.Search("", cb)));

            // NewPhone makes both keys unique to this run, so the search counts below match only
            // the rows added here.
            string key = "检索" + NewPhone(), other = "查找" + NewPhone();
            // Adds 35 rows per key. The first key gets ids 900000 to 900034 and the second gets
            // 900100 to 900134, and names run from key00 to key34 because of the D2 format.
            List<JsonObject> added = new[] { key, other }.SelectMany((k, n) => Enumerable.Range(0, 35).Select(i => new JsonObject
            {
                ["category_id"] = 900000 + 100 * n + i, ["parent_id"] = 0, ["deep"] = 3, ["type"] = "material", ["name"] = k + i.ToString("D2"),
            })).ToList();
            // The store is locked around every change and read in these tests.
            lock (Backend.Store)
            {
                Backend.Store.Categories.AddRange(added);
            }
            try
            {
                Assert.Equal((EnumLoadState.OK, 35), Load(cb => AssetsManager.Search(key, cb)));
                Assert.Equal((EnumLoadState.OK, 35), Load(cb => AssetsManager.Search(other, cb)));
                // The search reports all 35 matches but caches only the first 30, so indexes 32
                // and 33 lie past the cached page.
                Assert.Equal(30, AssetsManager.GetSearch(key).data.Count);
                CategoryAssetModel otherItem = null;
                // Starts the fetch for the other key without waiting, so two page requests for
                // different keys are pending while the next line runs.
                AssetsManager.GetSearch(other, 33, m => otherItem = m);
                Assert.Equal(key + "32", Call<CategoryAssetModel>(cb => AssetsManager.GetSearch(key, 32, cb)).name);
                // RunUntil keeps the engine loop running until the callback has set the item.
                RunUntil(() => otherItem != null);
                Assert.Equal(other + "33", otherItem.name);
                // The fetch for index 32 appended the rest of the key's results, bringing its
                // cached list from 30 to 35.
                Assert.Equal(35, AssetsManager.GetSearch(key).data.Count);
            }
            finally
            {
                lock (Backend.Store)
                {
                    // Removes exactly the objects this test added, found by reference.
                    Backend.Store.Categories.RemoveAll(added.Contains);
                }
            }
        }

        /// <summary>B4: collected materials are listed latest first; a failed collect leaves the list as it is; a collect before the list was loaded is answered.</summary>
        [Fact]
        public void B4_CollectMaterials()
        {
            int userId = SignIn().user_id;
            // A fresh user with nothing collected loads as Fail.
            Assert.Equal(EnumLoadState.Fail, Load(cb => AssetsManager.LoadUserCollectMaterial(userId, cb)).Item1);
            Assert.True(Call<bool>(cb => AssetsManager.UserCollectMaterial(111, cb)));
            Assert.True(Call<bool>(cb => AssetsManager.UserCollectMaterial(212, cb)));
            // Clearing forces the next load to read the collected list back from the backend, not
            // from what UserCollectMaterial cached.
            AssetsManager.ClearUserAssets();
            Assert.Equal((EnumLoadState.OK, 2), Load(cb => AssetsManager.LoadUserCollectMaterial(userId, cb)));
            // The collected materials are category 4 of the User type, and 212, collected last,
            // comes first.
            Assert.Equal(new[] { 212, 111 }, AssetsManager.GetCategory(EnumAssetType.User, 4).data.Select(m => m.category_id));

            string path = Config.API.collectMaterial;
            // The unknown route makes the collect request fail. The finally block restores the
            // path whether or not the assertion passes.
            Config.API.collectMaterial = "api/v2/nowhere";
            try
            {
                Assert.False(Call<bool>(cb => AssetsManager.UserCollectMaterial(113, cb)));
            }
            finally
            {
                Config.API.collectMaterial = path;
            }
            // The failed collect of 113 added nothing, so the list still holds 212 and 111.
            Assert.Equal(2, AssetsManager.GetCategory(EnumAssetType.User, 4).data.Count);

            // A material collected before the collected list was ever loaded.
            AssetsManager.Dispose();
            // After Dispose the collected list is not loaded, and collecting still reports
            // success.
            Assert.True(Call<bool>(cb => AssetsManager.UserCollectMaterial(113, cb)));
        }

        /// <summary>B5: photos and doodles are uploaded, listed, edited and deleted; a failed upload leaves the list as it is.</summary>
        [Fact]
        public void B5_PhotosAndDoodles()
        {
            int userId = SignIn().user_id;
            string red = Backend.AssetsUrl + "/img/red.png", blue = Backend.AssetsUrl + "/img/blue.png";
            Assert.True(Call<bool>(cb => AssetsManager.UserUploadMaterial(red, cb)));
            // The newest upload is at index 0 of the manager's list.
            int photo = AssetsManager.UserUploadMaterials.data[0].material_id;
            // For graffiti uploads and edits, a first callback value of 0 means success.
            Assert.Equal(0, Call<int, string>(cb => AssetsManager.UserUploadGraffitiMaterial(blue, cb)).Item1);
            int doodle = AssetsManager.UserGraffitiMaterials.data[0].material_id;

            // Reloading after the clear shows that both uploads reached the backend: one photo and
            // one doodle, each with its id and the photo's url.
            AssetsManager.ClearUserAssets();
            Assert.Equal((EnumLoadState.OK, 1), Load(cb => AssetsManager.LoadUserUploadMaterial(userId, cb)));
            Assert.Equal((photo, red), (AssetsManager.UserUploadMaterials.data[0].material_id, AssetsManager.UserUploadMaterials.data[0].url));
            Assert.Equal((EnumLoadState.OK, 1), Load(cb => AssetsManager.LoadUserGraffitiMaterial(userId, cb)));
            Assert.Equal(doodle, AssetsManager.UserGraffitiMaterials.data[0].material_id);

            Assert.Equal(0, Call<int, string>(cb => AssetsManager.EditorUserMaterial(photo, blue, cb)).Item1);
            // Deleting the doodle also removes it from the manager's graffiti list.
            Assert.True(Call<bool>(cb => AssetsManager.DeleteUserMaterial(doodle, cb, 2)));
            Assert.Empty(AssetsManager.UserGraffitiMaterials.data);
            lock (Backend.Store)
            {
                // The backend keeps one upload row for this user, the photo, whose url the edit
                // changed to blue.
                Assert.Equal((3, blue), Backend.Store.Uploads.Where(u => u.UserId == userId).Select(u => (u.Type, u.Url)).Single());
            }

            string path = Config.API.userUpload;
            Config.API.userUpload = "api/v2/nowhere";
            try
            {
                // The upload fails on the unknown route, and the restored path in finally keeps
                // the real route for later tests.
                Assert.False(Call<bool>(cb => AssetsManager.UserUploadMaterial(red, cb)));
            }
            finally
            {
                Config.API.userUpload = path;
            }
            // The failed upload left the cached list with only the original photo.
            Assert.Equal(photo, AssetsManager.UserUploadMaterials.data.Single().material_id);
        }

        /// <summary>B7: the text-box styles and the graffiti list.</summary>
        [Fact]
        public void B7_TextBoxStylesAndGraffiti()
        {
            // InitializeTextbox and InitializeGraffiti report success as 0, and the lists below
            // keep the backend's order.
            Assert.Equal(0, Call<int, string>(cb => AssetsManager.InitializeTextbox(cb)).Item1);
            Assert.Equal(new[] { "白云", "竖排", "对话框" }, AssetsManager.TextBoxList.Select(t => t.name));
            Assert.Equal("10|16|10|16", AssetsManager.TextBoxList[1].shape);
            Assert.Equal(0, Call<int, string>(cb => AssetsManager.InitializeGraffiti(cb)).Item1);
            Assert.Equal(new[] { "彩虹", "星星", "草地" }, AssetsManager.GraffitiModels.Select(g => g.name));
        }
    }
}
