// Stands in for the app's material service ("elmetor"): the category trees of materials and
// themes, theme backgrounds, materials and colours, text-box styles, graffiti, effects, search,
// related materials, dynamic figures and their bundles, and the user's collected materials,
// photos (type 3) and doodles (type 4).
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;

namespace Backend
{
    internal static class MaterialApi
    {
        private const string Prefix = "api/v2/elmetor/";

        public static void Map(WebApplication app, BackendServer s)
        {
            app.Get(s, Prefix + "categories", Categories);
            app.Get(s, Prefix + "themes", r => Api.Page(r.Store.Themes.Where(t => Api.IntField(t, "category_id") == r.Int("category_id")), r));
            app.Get(s, Prefix + "themes/materials", r => Api.Page(Children(r.Store, r.Int("category_id")), r));
            app.Get(s, Prefix + "colors", r => Api.Page(r.Store.Colors.Where(c => r.Int("type") == 0 || Api.IntField(c, "category_id") == r.Int("type")), r));
            app.Get(s, Prefix + "textboxes", r => Api.Page(r.Store.TextBoxes, r));
            app.Get(s, Prefix + "graffiti", r => Api.Page(r.Store.Graffiti, r));
            app.Get(s, Prefix + "effects", r => Api.Page(r.Store.Effects, r));
            app.Get(s, Prefix + "search", r => Api.Page(Leaves(r.Store).Where(m => r.Has("name") && (Api.StringField(m, "name") ?? string.Empty).Contains(r["name"])), r));
            app.Get(s, Prefix + "relations", Relations);
            app.Get(s, Prefix + "dynamics", r => Api.Ok(Dynamics(r.Store).ToList()));
            app.Get(s, Prefix + "dynamics/info/{task_id}", r => DynamicInfo(r, Dynamics(r.Store).FirstOrDefault(d => Api.IntField(d, "task_id") == r.Int("task_id"))));
            app.Get(s, Prefix + "dynamics/category/{category_id}", r => DynamicInfo(r, Dynamics(r.Store).FirstOrDefault(d => Api.IntField(d, "category_id") == r.Int("category_id"))));
            app.Post(s, Prefix + "materials/collect", Collect);
            app.Get(s, Prefix + "materials/collected", Collected);
            app.Post(s, Prefix + "materials/upload", Upload);
            app.Get(s, Prefix + "materials/uploaded", r => Api.Page(r.Store.Uploads.Where(u => u.UserId == r.Int("user_id") && u.Type == r.Int("type", 3)).Reverse(), r));
            app.Get(s, Prefix + "materials/delete", Delete);
            app.Post(s, Prefix + "materials/edit", Edit);
        }

        /// <summary>
        /// Nodes of one level of a tree: type ("material" or "theme"), deep, parent_id (below
        /// level 1), theme_type (when above 0), is_show.
        /// </summary>
        private static IResult Categories(Req r)
        {
            int deep = r.Int("deep", 1);
            IEnumerable<JsonObject> nodes = r.Store.Categories.Where(c =>
                (!r.Has("type") || Api.StringField(c, "type") == r["type"])
                && Api.IntField(c, "deep") == deep
                && (deep == 1 || !r.Has("parent_id") || Api.IntField(c, "parent_id") == r.Int("parent_id"))
                && (r.Int("theme_type") <= 0 || Api.IntField(c, "theme_type") == r.Int("theme_type"))
                && (!r.Has("is_show") || (c["is_show"] == null ? 1 : Api.IntField(c, "is_show")) == r.Int("is_show")));
            return Api.Page(nodes, r);
        }

        private static IEnumerable<JsonObject> Children(Store store, int parentId)
        {
            return store.Categories.Where(c => Api.IntField(c, "parent_id") == parentId);
        }

        /// <summary>Materials: level 3 of the material tree and level 4 (theme materials) of the theme tree.</summary>
        private static IEnumerable<JsonObject> Leaves(Store store)
        {
            return store.Categories.Where(c => Api.IntField(c, "deep") == (Api.StringField(c, "type") == "theme" ? 4 : 3));
        }

        private static IEnumerable<JsonObject> Dynamics(Store store)
        {
            return Leaves(store).Where(c => Api.IntField(c, "asset_type") == 2);
        }

        private static JsonObject Material(Store store, int id)
        {
            return Leaves(store).FirstOrDefault(c => Api.IntField(c, "category_id") == id);
        }

        /// <summary>The other materials under the same parent as category_id.</summary>
        private static IResult Relations(Req r)
        {
            JsonObject material = Material(r.Store, r.Int("category_id"));
            if (material == null)
            {
                return Api.Fail(Codes.NotFound, "素材不存在");
            }
            return Api.Page(Leaves(r.Store).Where(c => Api.IntField(c, "parent_id") == Api.IntField(material, "parent_id") && c != material), r);
        }

        /// <summary>DynamicInfoModel: the urls of the object dynamics/{task_id}.bundle.</summary>
        private static IResult DynamicInfo(Req r, JsonObject dynamic)
        {
            string key = "dynamics/" + Api.IntField(dynamic, "task_id") + ".bundle";
            if (dynamic == null || r.Store.GetObject(Store.AssetsBucket, key) == null)
            {
                return Api.Fail(Codes.NotFound, "动态素材不存在");
            }
            string url = r.Server.AssetsUrl + "/" + key;
            return Api.Ok(new JsonObject { ["ios_url"] = url, ["android_url"] = url, ["win_url"] = url });
        }

        private static IResult Collect(Req r)
        {
            if (!r.Has("user_id"))
            {
                return Api.Fail(Codes.BadParameter, "缺少用户");
            }
            JsonObject material = Material(r.Store, r.Int("material_id"));
            if (material == null)
            {
                return Api.Fail(Codes.NotFound, "素材不存在");
            }
            Collection entry = new Collection(r.Int("user_id"), "material", r["material_id"]);
            r.Store.Collections.Remove(entry);
            r.Store.Collections.Add(entry);
            return Api.Ok(material, "已收藏");
        }

        /// <summary>The user's collected materials, latest first.</summary>
        private static IResult Collected(Req r)
        {
            int userId = r.Int("user_id");
            return Api.Page(r.Store.Collections.Where(c => c.Kind == "material" && c.UserId == userId).Reverse()
                .Select(c => Material(r.Store, int.Parse(c.Id))).Where(m => m != null), r);
        }

        private static IResult Upload(Req r)
        {
            if (!r.Has("user_id") || !r.Has("url") || !r.Has("type"))
            {
                return Api.Fail(Codes.BadParameter, "缺少用户、地址或类型");
            }
            int type = r.Int("type");
            Upload upload = new Upload
            {
                MaterialId = r.Store.NextId(),
                UserId = r.Int("user_id"),
                Type = type,
                Url = r["url"],
                ThumUrl = r["url"],
            };
            upload.Name = (type == 4 ? "涂鸦" : "照片") + upload.MaterialId;
            r.Store.Uploads.Add(upload);
            return Api.Ok(upload, "上传成功");
        }

        /// <summary>
        /// category_id names an upload's material_id or a collected material's category_id.
        /// </summary>
        private static IResult Delete(Req r)
        {
            int userId = r.Int("user_id");
            string id = r["category_id"];
            int removed = r.Store.Uploads.RemoveAll(u => u.UserId == userId && u.MaterialId.ToString() == id)
                + r.Store.Collections.RemoveAll(c => c.Kind == "material" && c.UserId == userId && c.Id == id);
            return removed > 0 ? Api.Ok(null, "已删除") : Api.Fail(Codes.NotFound, "素材不存在");
        }

        private static IResult Edit(Req r)
        {
            Upload upload = r.Store.Uploads.Find(u => u.MaterialId == r.Int("id"));
            if (upload == null || !r.Has("url"))
            {
                return Api.Fail(Codes.NotFound, "素材不存在");
            }
            upload.Url = r["url"];
            upload.ThumUrl = r["url"];
            return Api.Ok(upload, "修改成功");
        }
    }
}
