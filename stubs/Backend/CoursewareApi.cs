// Stands in for the app's courseware service: decks and pages as the app saves them (stored as
// sent, JSON kept verbatim), copy and delete, the user's lists and collections, videos found on
// the pages, covers, templates and the home page feeds (banner, recommend, user and kindergarten
// space).
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;

namespace Backend
{
    internal static class CoursewareApi
    {
        private const string Prefix = "api/v2/courseware/";

        public static void Map(WebApplication app, BackendServer s)
        {
            app.Get(s, Prefix + "info/{courseware_id}", Info);
            app.Get(s, Prefix + "page/{page_id}", Page);
            app.Post(s, Prefix + "save", Save);
            app.Post(s, Prefix + "page/save", SavePage);
            app.Get(s, Prefix + "copy", Copy);
            app.Get(s, Prefix + "delete", Delete);
            app.Get(s, Prefix + "list", List);
            app.Get(s, Prefix + "videos", r => Api.Page(Videos(r.Store, UserDecks(r.Store, r.Int("user_id"))), r));
            app.Post(s, Prefix + "collect", r => Collect(r, "courseware", r["courseware_id"]));
            app.Post(s, Prefix + "videos/collect", r => Collect(r, "video", r["page_material_id"]));
            app.Get(s, Prefix + "templates", r => Api.Page(r.Store.Templates.Select(r.Store.FindCourseware).Where(c => c != null).Select(Summary), r, 100));
            app.Get(s, Prefix + "covers", r => Api.Page(r.Store.Covers.Where(c => !r.Has("type") || Api.IntField(c, "cover_type") == r.Int("type")), r));
            app.Post(s, Prefix + "cover/edit", EditCover);
            app.Get(s, Prefix + "home/banner", r => Api.Page(r.Store.Banners, r, 10));
            app.Get(s, Prefix + "home/recommend", r => Api.Ok(Space(r.Store, UserDecks(r.Store, 0), null)));
            app.Get(s, Prefix + "home/user", r => Api.Ok(Space(r.Store, UserDecks(r.Store, r.Int("user_id")), Collected(r.Store, r.Int("user_id")))));
            app.Get(s, Prefix + "home/kindergarten", Kindergarten);
        }

        private static IResult Info(Req r)
        {
            JsonObject cm = r.Store.FindCourseware(r["courseware_id"]);
            return cm == null ? Api.Fail(Codes.NotFound, "课件不存在") : Api.Ok(r.Store.WithPages(cm));
        }

        private static IResult Page(Req r)
        {
            return r.Store.Pages.TryGetValue(r["page_id"] ?? string.Empty, out JsonObject page) ? Api.Ok(page) : Api.Fail(Codes.NotFound, "页不存在");
        }

        /// <summary>
        /// Form field "courseware": CoursewareModel JSON. Pages it carries in page_list that are not
        /// stored yet are stored too; the reply is the stored deck with its pages.
        /// </summary>
        private static IResult Save(Req r)
        {
            JsonObject cm = Api.ParseObject(r["courseware"]);
            string id = Api.StringField(cm, "courseware_id");
            if (string.IsNullOrEmpty(id))
            {
                return Api.Fail(Codes.BadParameter, "缺少课件");
            }
            if (cm["page_list"]?["data"] is JsonArray pages)
            {
                foreach (JsonNode page in pages.OfType<JsonObject>())
                {
                    string pageId = Api.StringField(page, "page_id");
                    if (pageId != null && !r.Store.Pages.ContainsKey(pageId))
                    {
                        StorePage(r.Store, Api.Clone(page.AsObject()));
                    }
                }
            }
            cm.Remove("page_list");
            cm["page_ids"] ??= new JsonArray();
            cm["temp"] = 0;
            int index = r.Store.Coursewares.IndexOf(r.Store.FindCourseware(id));
            if (index >= 0)
            {
                r.Store.Coursewares[index] = cm;
            }
            else
            {
                r.Store.Coursewares.Add(cm);
            }
            return Api.Ok(r.Store.WithPages(cm), "保存成功");
        }

        private static void StorePage(Store store, JsonObject page)
        {
            page["temp"] = 0;
            page["is_alter"] = 0;
            store.Pages[Api.StringField(page, "page_id")] = page;
        }

        /// <summary>
        /// Form field "page": PageModel JSON. temp 2 or -1 marks a delete: the page leaves the store
        /// and every deck's page_ids. The reply is the page.
        /// </summary>
        private static IResult SavePage(Req r)
        {
            JsonObject page = Api.ParseObject(r["page"]);
            string id = Api.StringField(page, "page_id");
            if (string.IsNullOrEmpty(id))
            {
                return Api.Fail(Codes.BadParameter, "缺少页");
            }
            int temp = Api.IntField(page, "temp");
            if (temp == 2 || temp == -1)
            {
                r.Store.Pages.Remove(id);
                foreach (JsonObject cm in r.Store.Coursewares)
                {
                    if (cm["page_ids"] is JsonArray ids)
                    {
                        foreach (JsonNode n in ids.Where(n => n?.ToString() == id).ToList())
                        {
                            ids.Remove(n);
                        }
                    }
                }
                return Api.Ok(page, "已删除");
            }
            StorePage(r.Store, page);
            return Api.Ok(page, "保存成功");
        }

        /// <summary>A new deck for user_id with new ids for it and each of its pages.</summary>
        private static IResult Copy(Req r)
        {
            JsonObject source = r.Store.FindCourseware(r["courseware_id"]);
            if (source == null)
            {
                return Api.Fail(Codes.NotFound, "课件不存在");
            }
            JsonObject cm = Api.Clone(source);
            cm["courseware_id"] = Store.NewId();
            cm["user_id"] = r.Int("user_id");
            JsonArray ids = new JsonArray();
            foreach (string pageId in Store.PageIds(source))
            {
                if (r.Store.Pages.TryGetValue(pageId, out JsonObject page))
                {
                    string newId = Store.NewId();
                    JsonObject copy = (JsonObject)JsonNode.Parse(page.ToJsonString().Replace(pageId, newId));
                    StorePage(r.Store, copy);
                    ids.Add(newId);
                }
            }
            cm["page_ids"] = ids;
            r.Store.Coursewares.Add(cm);
            return Api.Ok(r.Store.WithPages(cm), "复制成功");
        }

        private static IResult Delete(Req r)
        {
            JsonObject cm = r.Store.FindCourseware(r["courseware_id"]);
            if (cm == null)
            {
                return Api.Fail(Codes.NotFound, "课件不存在");
            }
            r.Store.Coursewares.Remove(cm);
            foreach (string pageId in Store.PageIds(cm))
            {
                r.Store.Pages.Remove(pageId);
            }
            r.Store.Collections.RemoveAll(c => c.Kind == "courseware" && c.Id == Api.StringField(cm, "courseware_id"));
            return Api.Ok(Summary(cm), "已删除");
        }

        /// <summary>
        /// The user's decks (courseware_type below 0 or absent: every type), or with collect=1 the
        /// decks the user collected.
        /// </summary>
        private static IResult List(Req r)
        {
            int userId = r.Int("user_id");
            if (r["collect"] == "1")
            {
                return Api.Page(Collected(r.Store, userId).Select(Summary), r);
            }
            int type = r.Int("courseware_type", -1);
            return Api.Page(UserDecks(r.Store, userId).Where(c => type < 0 || Api.IntField(c, "courseware_type") == type).Select(Summary), r);
        }

        /// <summary>
        /// collect 1 adds, 0 removes; the collection is the user_id's when the call names one (the
        /// app's calls do not), otherwise everyone's.
        /// </summary>
        private static IResult Collect(Req r, string kind, string id)
        {
            if (string.IsNullOrEmpty(id))
            {
                return Api.Fail(Codes.BadParameter, "缺少ID");
            }
            if (kind == "courseware" && r.Store.FindCourseware(id) == null)
            {
                return Api.Fail(Codes.NotFound, "课件不存在");
            }
            Collection entry = new Collection(r.Int("user_id"), kind, id);
            r.Store.Collections.Remove(entry);
            if (r.Int("collect", 1) == 1)
            {
                r.Store.Collections.Add(entry);
                return Api.Ok(null, "已收藏");
            }
            return Api.Ok(null, "已取消收藏");
        }

        private static IResult EditCover(Req r)
        {
            JsonObject cm = r.Store.FindCourseware(r["courseware_id"]);
            if (cm == null)
            {
                return Api.Fail(Codes.NotFound, "课件不存在");
            }
            if (r.Has("name"))
            {
                cm["courseware_name"] = r["name"];
            }
            else if (r.Has("cover_url"))
            {
                cm["thum_url"] = r["cover_url"];
                cm["cover_type"] = r.Int("cover_type");
            }
            else
            {
                return Api.Fail(Codes.BadParameter, "缺少名称或封面");
            }
            return Api.Ok(Summary(cm), "修改成功");
        }

        private static IResult Kindergarten(Req r)
        {
            JsonObject kg = r.Store.Kindergartens.Find(k => Api.IntField(k, "kg_id") == r.Int("kg_id"));
            if (kg == null)
            {
                return Api.Fail(Codes.NotFound, "幼儿园不存在");
            }
            List<JsonObject> decks = (kg["courseware_ids"] as JsonArray ?? new JsonArray()).Select(n => r.Store.FindCourseware(n?.ToString())).Where(c => c != null).ToList();
            return Api.Ok(Space(r.Store, decks, null));
        }

        private static List<JsonObject> UserDecks(Store store, int userId)
        {
            return store.Coursewares.Where(c => Api.IntField(c, "user_id") == userId).ToList();
        }

        private static List<JsonObject> Collected(Store store, int userId)
        {
            return store.Collections.Where(c => c.Kind == "courseware" && (c.UserId == userId || c.UserId == 0))
                .Select(c => c.Id).Distinct().Select(store.FindCourseware).Where(c => c != null).ToList();
        }

        /// <summary>RecCoursewareModel of a deck.</summary>
        private static JsonObject Summary(JsonObject cm)
        {
            return new JsonObject
            {
                ["courseware_id"] = Api.StringField(cm, "courseware_id"),
                ["courseware_name"] = Api.StringField(cm, "courseware_name"),
                ["thum_url"] = Api.StringField(cm, "thum_url"),
                ["courseware_type"] = Api.IntField(cm, "courseware_type"),
            };
        }

        /// <summary>RecVideoModel of each recorded video element on the decks' pages.</summary>
        private static List<JsonObject> Videos(Store store, IEnumerable<JsonObject> decks)
        {
            List<JsonObject> videos = new List<JsonObject>();
            foreach (JsonObject cm in decks)
            {
                foreach (string pageId in Store.PageIds(cm))
                {
                    if (store.Pages.TryGetValue(pageId, out JsonObject page) && page["videos"] is JsonArray list)
                    {
                        foreach (JsonNode v in list.OfType<JsonObject>())
                        {
                            videos.Add(new JsonObject
                            {
                                ["page_material_id"] = Api.StringField(v, "element_id"),
                                ["courseware_id"] = Api.StringField(cm, "courseware_id"),
                                ["name"] = Api.StringField(v, "text") ?? Api.StringField(cm, "courseware_name"),
                                ["local_path"] = Api.StringField(v, "local_path"),
                                ["oss_url"] = Api.StringField(v, "oss_url"),
                                ["cover_url"] = Api.StringField(v, "cover_url"),
                            });
                        }
                    }
                }
            }
            return videos;
        }

        /// <summary>RecommendModel: book (type 1), course (type 0), selected, videos.</summary>
        private static JsonObject Space(Store store, List<JsonObject> decks, List<JsonObject> selected)
        {
            JsonArray Of(IEnumerable<JsonObject> items)
            {
                return new JsonArray(items.Select(i => (JsonNode)Summary(i)).ToArray());
            }
            return new JsonObject
            {
                ["book"] = Of(decks.Where(c => Api.IntField(c, "courseware_type") == 1)),
                ["course"] = Of(decks.Where(c => Api.IntField(c, "courseware_type") == 0)),
                ["selected"] = Of(selected ?? new List<JsonObject>()),
                ["videos"] = new JsonArray(Videos(store, decks).Select(v => (JsonNode)v).ToArray()),
            };
        }
    }
}
