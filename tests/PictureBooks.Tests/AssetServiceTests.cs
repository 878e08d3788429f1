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
            UseBackend();
            AssetsManager.Dispose();
            AssetsManager.ClearUserAssets();
        }

        private static (EnumLoadState, int) Load(System.Action<UnityAction<EnumLoadState, int>> start)
        {
            return Call<EnumLoadState, int>(cb => start(cb));
        }

        private static IEnumerable<string> Names<T>(Result<T> result) where T : AssetModel
        {
            return result.data.Select(m => m.name);
        }

        /// <summary>B1: material categories level by level under their parents, cached once loaded.</summary>
        [Fact]
        public void B1_MaterialCategoriesInThreeLevels()
        {
            Assert.Equal((EnumLoadState.OK, 2), Load(cb => AssetsManager.LoadCategory(EnumAssetType.Category, 1, cb)));
            Assert.Equal(new[] { "动物", "植物" }, Names(AssetsManager.GetCategory(EnumAssetType.Category, 1)));
            Assert.Equal((EnumLoadState.OK, 2), Load(cb => AssetsManager.LoadCategory(EnumAssetType.Category, 2, cb, 1)));
            Assert.Equal(new[] { "陆地动物", "海洋动物" }, Names(AssetsManager.GetCategory(EnumAssetType.Category, 2, 1)));
            Assert.Equal((EnumLoadState.OK, 5), Load(cb => AssetsManager.LoadCategory(EnumAssetType.Category, 3, cb, 11)));
            Assert.Equal(new[] { 111, 112, 113, 114, 115 }, AssetsManager.GetCategory(EnumAssetType.Category, 3, 11).data.Select(m => m.category_id));
            Assert.Equal((EnumLoadState.More, 5), Load(cb => AssetsManager.LoadCategory(EnumAssetType.Category, 3, cb, 11)));
            Assert.Equal((EnumLoadState.Fail, 0), Load(cb => AssetsManager.LoadCategory(EnumAssetType.Category, 3, cb, 999)));
        }

        /// <summary>B2: theme levels by theme type, then a theme's backgrounds, colours and materials.</summary>
        [Fact]
        public void B2_ThemesBackgroundsColoursAndMaterials()
        {
            Assert.Equal((EnumLoadState.OK, 2), Load(cb => AssetsManager.LoadCategory(EnumAssetType.Theme, 1, cb)));
            Assert.Equal((EnumLoadState.OK, 2), Load(cb => AssetsManager.LoadCategory(EnumAssetType.Theme, 2, cb, 1001, 1, 1)));
            Assert.Equal(new[] { "经典童话", "现代童话" }, Names(AssetsManager.GetCategory(EnumAssetType.Theme, 2, 1001, 1)));
            Assert.Equal((EnumLoadState.OK, 2), Load(cb => AssetsManager.LoadCategory(EnumAssetType.Theme, 3, cb, 1011)));

            Assert.Equal((EnumLoadState.OK, 3), Load(cb => AssetsManager.LoadThemeBg(1111, cb)));
            Assert.Equal(new[] { 1, 2, 3 }, AssetsManager.GetThemeBg(1111).data.Select(t => t.theme_id));
            Assert.Equal(Backend.AssetsUrl + "/img/green.png", AssetsManager.GetThemeBg(1111).data[0].url);
            Assert.Equal((EnumLoadState.OK, 2), Load(cb => AssetsManager.LoadThemeColor(1111, cb)));
            Assert.Equal("#FF8C5AFF", AssetsManager.GetThemeColor(1111).data[1].bottom_color_value);
            Assert.Equal((EnumLoadState.OK, 3), Load(cb => AssetsManager.LoadThemeMaterial(1111, cb)));
            Assert.Equal(new[] { "蘑菇", "小木屋", "小猫咪" }, Names(AssetsManager.GetCategory(EnumAssetType.Theme, 4, 1111)));
        }

        /// <summary>B3: search by name, and an item past the cached page is fetched from its own page.</summary>
        [Fact]
        public void B3_SearchAndItemsPastTheFirstPage()
        {
            Assert.Equal((EnumLoadState.OK, 7), Load(cb => AssetsManager.Search("小", cb)));
            Assert.All(AssetsManager.GetSearch("小").data, m => Assert.Contains("小", m.name));
            Assert.Equal((EnumLoadState.Fail, 0), Load(cb => AssetsManager.Search("", cb)));

            string key = "检索" + NewPhone();
            List<JsonObject> added = Enumerable.Range(0, 35).Select(i => new JsonObject
            {
                ["category_id"] = 900000 + i, ["parent_id"] = 0, ["deep"] = 3, ["type"] = "material", ["name"] = key + i.ToString("D2"),
            }).ToList();
            lock (Backend.Store)
            {
                Backend.Store.Categories.AddRange(added);
            }
            try
            {
                Assert.Equal((EnumLoadState.OK, 35), Load(cb => AssetsManager.Search(key, cb)));
                Assert.Equal(30, AssetsManager.GetSearch(key).data.Count);
                Assert.Equal(key + "32", Call<CategoryAssetModel>(cb => AssetsManager.GetSearch(key, 32, cb)).name);
                Assert.Equal(35, AssetsManager.GetSearch(key).data.Count);
            }
            finally
            {
                lock (Backend.Store)
                {
                    Backend.Store.Categories.RemoveAll(added.Contains);
                }
            }
        }

        /// <summary>B4: collected materials are listed latest first; a failed collect leaves the list as it is.</summary>
        [Fact]
        public void B4_CollectMaterials()
        {
            int userId = SignIn().user_id;
            Assert.Equal(EnumLoadState.Fail, Load(cb => AssetsManager.LoadUserCollectMaterial(userId, cb)).Item1);
            Assert.True(Call<bool>(cb => AssetsManager.UserCollectMaterial(111, cb)));
            Assert.True(Call<bool>(cb => AssetsManager.UserCollectMaterial(212, cb)));
            AssetsManager.ClearUserAssets();
            Assert.Equal((EnumLoadState.OK, 2), Load(cb => AssetsManager.LoadUserCollectMaterial(userId, cb)));
            Assert.Equal(new[] { 212, 111 }, AssetsManager.GetCategory(EnumAssetType.User, 4).data.Select(m => m.category_id));

            string path = Config.API.collectMaterial;
            Config.API.collectMaterial = "api/v2/nowhere";
            try
            {
                Assert.False(Call<bool>(cb => AssetsManager.UserCollectMaterial(113, cb)));
            }
            finally
            {
                Config.API.collectMaterial = path;
            }
            Assert.Equal(2, AssetsManager.GetCategory(EnumAssetType.User, 4).data.Count);
        }

        /// <summary>B5: photos and doodles are uploaded, listed, edited and deleted; a failed upload leaves the list as it is.</summary>
        [Fact]
        public void B5_PhotosAndDoodles()
        {
            int userId = SignIn().user_id;
            string red = Backend.AssetsUrl + "/img/red.png", blue = Backend.AssetsUrl + "/img/blue.png";
            Assert.True(Call<bool>(cb => AssetsManager.UserUploadMaterial(red, cb)));
            int photo = AssetsManager.UserUploadMaterials.data[0].material_id;
            Assert.Equal(0, Call<int, string>(cb => AssetsManager.UserUploadGraffitiMaterial(blue, cb)).Item1);
            int doodle = AssetsManager.UserGraffitiMaterials.data[0].material_id;

            AssetsManager.ClearUserAssets();
            Assert.Equal((EnumLoadState.OK, 1), Load(cb => AssetsManager.LoadUserUploadMaterial(userId, cb)));
            Assert.Equal((photo, red), (AssetsManager.UserUploadMaterials.data[0].material_id, AssetsManager.UserUploadMaterials.data[0].url));
            Assert.Equal((EnumLoadState.OK, 1), Load(cb => AssetsManager.LoadUserGraffitiMaterial(userId, cb)));
            Assert.Equal(doodle, AssetsManager.UserGraffitiMaterials.data[0].material_id);

            Assert.Equal(0, Call<int, string>(cb => AssetsManager.EditorUserMaterial(photo, blue, cb)).Item1);
            Assert.True(Call<bool>(cb => AssetsManager.DeleteUserMaterial(doodle, cb, 2)));
            Assert.Empty(AssetsManager.UserGraffitiMaterials.data);
            lock (Backend.Store)
            {
                Assert.Equal((3, blue), Backend.Store.Uploads.Where(u => u.UserId == userId).Select(u => (u.Type, u.Url)).Single());
            }

            string path = Config.API.userUpload;
            Config.API.userUpload = "api/v2/nowhere";
            try
            {
                Assert.False(Call<bool>(cb => AssetsManager.UserUploadMaterial(red, cb)));
            }
            finally
            {
                Config.API.userUpload = path;
            }
            Assert.Equal(photo, AssetsManager.UserUploadMaterials.data.Single().material_id);
        }

        /// <summary>B6: the related materials of a material are the others under its parent, kept once loaded.</summary>
        [Fact]
        public void B6_RelatedMaterials()
        {
            List<CategoryAssetModel> related = Ok<List<CategoryAssetModel>>((ok, err) => AssetsManager.GetReationCategory(111, ok, err));
            Assert.Equal(new[] { 112, 113, 114, 115 }, related.Select(m => m.category_id));
            List<CategoryAssetModel> again = null;
            AssetsManager.GetReationCategory(111, list => again = list, null);
            Assert.Same(related, again);
            Assert.Equal("Data is Null", Error<List<CategoryAssetModel>>((ok, err) => AssetsManager.GetReationCategory(999999, ok, err)));
        }

        /// <summary>B7: the text-box styles and the graffiti list.</summary>
        [Fact]
        public void B7_TextBoxStylesAndGraffiti()
        {
            Assert.Equal(0, Call<int, string>(cb => AssetsManager.InitializeTextbox(cb)).Item1);
            Assert.Equal(new[] { "白云", "竖排", "对话框" }, AssetsManager.TextBoxList.Select(t => t.name));
            Assert.Equal("10|16|10|16", AssetsManager.TextBoxList[1].shape);
            Assert.Equal(0, Call<int, string>(cb => AssetsManager.InitializeGraffiti(cb)).Item1);
            Assert.Equal(new[] { "彩虹", "星星", "草地" }, AssetsManager.GraffitiModels.Select(g => g.name));
        }
    }
}
