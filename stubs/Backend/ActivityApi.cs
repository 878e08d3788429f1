// Stands in for the app's activity service: the current activity (its page, entered books and
// videos) and the paged lists of its entries. The entries are the same for every user_id.
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Builder;

namespace Backend
{
    internal static class ActivityApi
    {
        private const string Prefix = "api/v2/activity/";

        public static void Map(WebApplication app, BackendServer s)
        {
            app.Get(s, Prefix + "info", r => Api.Ok(r.Store.Activity));
            app.Get(s, Prefix + "works", r => Api.Page(Entries(r.Store, "work"), r));
            app.Get(s, Prefix + "videos", r => Api.Page(Entries(r.Store, "video"), r));
        }

        /// <summary>ActivityBookModel ("work") or ActivityVideoModel ("video") entries.</summary>
        private static IEnumerable<JsonObject> Entries(Store store, string list)
        {
            return store.Activity[list].AsArray().Select(n => n.AsObject());
        }
    }
}
