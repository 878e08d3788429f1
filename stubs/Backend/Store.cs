// Stands in for the app's backend storage: users, SMS codes, OAuth codes and tokens, courseware
// and pages, collections, uploads, orders, feedback, the object store, the activity and the seeded catalogue,
// all in memory. Lock the store while reading it from another thread.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.Json.Nodes;
using System.Text.Json.Serialization;

namespace Backend
{
    public sealed class User
    {
        public int UserId { get; set; }
        public string Username { get; set; }
        public string Phone { get; set; }
        public string Avatar { get; set; }
        public bool IsPassword => Password != null;
        public int Sex { get; set; }
        public string Birthday { get; set; }
        public string PersonalProfile { get; set; }
        public bool IsCertified { get; set; }
        public Certification CertifiedMsg { get; set; }

        /// <summary>
        /// The password as the app sent it (Base64 of MD5 for register, login, reset and change).
        /// </summary>
        [JsonIgnore]
        public string Password { get; set; }
    }

    public sealed class Certification
    {
        public string TeacherName { get; set; }
        public string KgName { get; set; }
    }

    /// <summary>
    /// A user's photo (type 3) or doodle (type 4).
    /// </summary>
    public sealed class Upload
    {
        public int MaterialId { get; set; }
        public string Name { get; set; }
        public string ThumUrl { get; set; }
        public string Url { get; set; }
        [JsonIgnore]
        public int UserId { get; set; }
        [JsonIgnore]
        public int Type { get; set; }
    }

    public sealed class Order
    {
        public string OrderNumber { get; set; }
        public int UserId { get; set; }
        public int GoodsId { get; set; }
        public string GoodsPrice { get; set; }
        public int GoodsType { get; set; }
        public int PayType { get; set; }
    }

    /// <summary>
    /// A user's collected item: Kind is "courseware", "video" or "material". A collect call that
    /// names no user is kept with UserId 0 and counts for every user.
    /// </summary>
    public sealed record Collection(int UserId, string Kind, string Id);

    public sealed record MqttMessage(string ClientId, string Topic, byte[] Payload)
    {
        public string Text => Encoding.UTF8.GetString(Payload);
    }

    public sealed class Store
    {
        public const string AssetsBucket = "assets";
        public const string UploadBucket = "picturebooks";

        public List<User> Users { get; } = new List<User>();
        /// <summary>Key "phone/type".</summary>
        public Dictionary<string, string> SmsCodes { get; } = new Dictionary<string, string>();
        public Dictionary<string, string> LastSms { get; } = new Dictionary<string, string>();
        /// <summary>OAuth codes, access and refresh tokens, each mapped to its module.</summary>
        public Dictionary<string, string> AuthCodes { get; } = new Dictionary<string, string>();
        public Dictionary<string, string> AccessTokens { get; } = new Dictionary<string, string>();
        public Dictionary<string, string> RefreshTokens { get; } = new Dictionary<string, string>();

        /// <summary>CoursewareModel JSON as stored, without page_list; pages live in Pages.</summary>
        public List<JsonObject> Coursewares { get; } = new List<JsonObject>();
        public Dictionary<string, JsonObject> Pages { get; } = new Dictionary<string, JsonObject>();
        public List<Collection> Collections { get; } = new List<Collection>();
        public List<Upload> Uploads { get; } = new List<Upload>();
        public List<Order> Orders { get; } = new List<Order>();
        public List<string> Feedback { get; } = new List<string>();
        /// <summary>Object bytes by "bucket/key".</summary>
        public Dictionary<string, byte[]> Objects { get; } = new Dictionary<string, byte[]>();

        /// <summary>Category tree nodes: type "material" or "theme", deep 1..3 (4 for theme materials).</summary>
        public List<JsonObject> Categories { get; private set; }
        public List<JsonObject> Themes { get; private set; }
        public List<JsonObject> Colors { get; private set; }
        public List<JsonObject> TextBoxes { get; private set; }
        public List<JsonObject> Graffiti { get; private set; }
        public List<JsonObject> Effects { get; private set; }
        public List<JsonObject> Banners { get; private set; }
        public List<JsonObject> Covers { get; private set; }
        public List<JsonObject> Kindergartens { get; private set; }
        public List<string> Templates { get; private set; }
        public JsonObject Version { get; private set; }
        /// <summary>ActivityModel: activity_info, work (entered books), video (entered videos).</summary>
        public JsonObject Activity { get; private set; }

        private int nextId = 100000;

        public int NextId()
        {
            return ++nextId;
        }

        public static string NewId()
        {
            return DateTime.Now.ToString("yyyy") + Guid.NewGuid().ToString("N");
        }

        public User FindUser(int id)
        {
            return Users.Find(u => u.UserId == id);
        }

        public User FindUserByPhone(string phone)
        {
            return Users.Find(u => u.Phone == phone);
        }

        public JsonObject FindCourseware(string id)
        {
            return Coursewares.Find(c => Api.StringField(c, "courseware_id") == id);
        }

        public byte[] GetObject(string bucket, string key)
        {
            return Objects.TryGetValue(bucket + "/" + key, out byte[] data) ? data : null;
        }

        public void PutObject(string bucket, string key, byte[] data)
        {
            Objects[bucket + "/" + key] = data;
        }

        /// <summary>
        /// The deck as the app reads it: page_list holds the stored pages in page_ids order.
        /// </summary>
        public JsonObject WithPages(JsonObject cm)
        {
            JsonObject copy = Api.Clone(cm);
            JsonArray data = new JsonArray();
            foreach (string id in PageIds(cm))
            {
                if (Pages.TryGetValue(id, out JsonObject page))
                {
                    data.Add(Api.Clone(page));
                }
            }
            copy["page_list"] = new JsonObject { ["data"] = data, ["total"] = data.Count };
            copy["total"] = data.Count;
            return copy;
        }

        public static List<string> PageIds(JsonObject cm)
        {
            return (cm["page_ids"] as JsonArray)?.Select(n => n?.ToString()).Where(s => s != null).ToList() ?? new List<string>();
        }

        /// <summary>
        /// Loads the seed files embedded from data/: every "{assets}" in them becomes assetsUrl,
        /// each file under data/objects/ becomes an object of the assets bucket, and each material
        /// with an oss_id gets its image bundle in the storage bucket.
        /// </summary>
        internal void Seed(string assetsUrl)
        {
            Assembly asm = typeof(Store).Assembly;
            Dictionary<string, string> names = asm.GetManifestResourceNames().ToDictionary(n => n.Replace('\\', '/'));
            Stream Open(string path)
            {
                return asm.GetManifestResourceStream(names[path]);
            }
            foreach (string path in names.Keys.Where(n => n.StartsWith("data/objects/")))
            {
                using Stream s = Open(path);
                using MemoryStream ms = new MemoryStream();
                s.CopyTo(ms);
                PutObject(AssetsBucket, path.Substring("data/objects/".Length), ms.ToArray());
            }
            JsonNode Load(string file)
            {
                using StreamReader reader = new StreamReader(Open("data/" + file));
                return JsonNode.Parse(reader.ReadToEnd().Replace("{assets}", assetsUrl));
            }
            List<JsonObject> List(string file)
            {
                return Load(file).AsArray().Select(n => n.AsObject()).ToList();
            }
            Categories = List("categories.json");
            // The image bundle of a material, ABs/{oss_id}.assetbundle in the app's storage bucket,
            // holds the material's picture.
            foreach (JsonObject material in Categories.Where(c => !string.IsNullOrEmpty(Api.StringField(c, "oss_id"))))
            {
                PutObject(UploadBucket, "ABs/" + Api.StringField(material, "oss_id") + ".assetbundle", GetObject(AssetsBucket, Api.StringField(material, "thum_url").Substring(assetsUrl.Length + 1)));
            }
            Themes = List("themes.json");
            Colors = List("colors.json");
            TextBoxes = List("textboxes.json");
            Graffiti = List("graffiti.json");
            Effects = List("effects.json");
            Banners = List("banners.json");
            Covers = List("covers.json");
            Kindergartens = List("kindergartens.json");
            Templates = Load("templates.json").AsArray().Select(n => n.ToString()).ToList();
            Version = Load("version.json").AsObject();
            Activity = Load("activity.json").AsObject();
            foreach (JsonObject cm in List("coursewares.json"))
            {
                if (cm["page_list"]?["data"] is JsonArray pages)
                {
                    foreach (JsonNode page in pages)
                    {
                        Pages[Api.StringField(page, "page_id")] = Api.Clone(page.AsObject());
                    }
                }
                cm.Remove("page_list");
                Coursewares.Add(cm);
            }
        }
    }
}
