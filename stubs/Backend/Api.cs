// Stands in for the app's REST backend: request parameters, the {"code","msg","result"} replies
// and paging shared by the area files (UserApi, CoursewareApi, MaterialApi, SystemApi).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.Json.Serialization;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Routing;

namespace Backend
{
    /// <summary>
    /// The codes the backend answers besides 0 (ok).
    /// </summary>
    public static class Codes
    {
        public const int Ok = 0;
        public const int BadParameter = 1001;
        public const int WrongSmsCode = 1002;
        public const int SmsRefused = 1003;
        public const int WrongPassword = 1004;
        public const int NotFound = 1005;
        public const int AlreadyRegistered = 1006;
        public const int Unpaid = 1007;
    }

    /// <summary>
    /// One request's parameters: a form field first, then the query, then the route.
    /// </summary>
    internal sealed class Req
    {
        public HttpContext Http;
        public Store Store;
        public BackendServer Server;
        public IFormCollection Form;

        public string this[string name]
        {
            get
            {
                if (Form != null && Form.ContainsKey(name))
                {
                    return Form[name].ToString();
                }
                if (Http.Request.Query.TryGetValue(name, out var q))
                {
                    return q.ToString();
                }
                return Http.Request.RouteValues.TryGetValue(name, out object r) ? r?.ToString() : null;
            }
        }

        public bool Has(string name)
        {
            return !string.IsNullOrEmpty(this[name]);
        }

        public int Int(string name, int fallback = 0)
        {
            return int.TryParse(this[name], out int v) ? v : fallback;
        }
    }

    internal static class Api
    {
        /// <summary>Random bytes as hex: codes, keys and tokens.</summary>
        public static string Secret(int bytes)
        {
            return Convert.ToHexString(RandomNumberGenerator.GetBytes(bytes));
        }

        public static readonly JsonSerializerOptions Json = new JsonSerializerOptions
        {
            PropertyNamingPolicy = JsonNamingPolicy.SnakeCaseLower,
            DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull,
            Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping,
        };

        private sealed class Envelope
        {
            public int Code { get; set; }
            public string Msg { get; set; }
            public object Result { get; set; }
        }

        private sealed class PageResult
        {
            public object Data { get; set; }
            public int Total { get; set; }
        }

        public static IResult Ok(object result, string msg = "ok")
        {
            return Reply(new Envelope { Code = Codes.Ok, Msg = msg, Result = result });
        }

        public static IResult Fail(int code, string msg)
        {
            return Reply(new Envelope { Code = code, Msg = msg });
        }

        public static IResult Reply(object body)
        {
            return Results.Text(JsonSerializer.Serialize(body, Json), "application/json; charset=utf-8");
        }

        /// <summary>
        /// One page of items as {"data":[...],"total":N}; page counts from 1.
        /// </summary>
        public static IResult Page<T>(IEnumerable<T> items, Req r, int perPageDefault = 30)
        {
            List<T> all = items.ToList();
            int page = Math.Max(1, r.Int("page", 1));
            int perPage = r.Int("per_page", perPageDefault);
            if (perPage <= 0)
            {
                perPage = perPageDefault;
            }
            return Ok(new PageResult { Data = all.Skip((page - 1) * perPage).Take(perPage).ToList(), Total = all.Count });
        }

        public static JsonObject Clone(JsonObject o)
        {
            return (JsonObject)o.DeepClone();
        }

        public static int IntField(JsonNode node, string field)
        {
            JsonNode v = node?[field];
            if (v is JsonValue value)
            {
                if (value.TryGetValue(out int i))
                {
                    return i;
                }
                if (value.TryGetValue(out string s) && int.TryParse(s, out i))
                {
                    return i;
                }
            }
            return 0;
        }

        public static string StringField(JsonNode node, string field)
        {
            JsonNode v = node?[field];
            return v is JsonValue value && value.TryGetValue(out string s) ? s : v?.ToJsonString();
        }

        public static JsonObject ParseObject(string json)
        {
            try
            {
                return JsonNode.Parse(json ?? string.Empty) as JsonObject;
            }
            catch (JsonException)
            {
                return null;
            }
        }

        /// <summary>
        /// Maps a handler; it runs under the store's lock after the form has been read.
        /// </summary>
        public static void Map(this IEndpointRouteBuilder app, BackendServer server, string method, string pattern, Func<Req, IResult> handler)
        {
            app.MapMethods(pattern, new[] { method }, async (HttpContext ctx) =>
            {
                Req r = new Req { Http = ctx, Store = server.Store, Server = server };
                if (ctx.Request.HasFormContentType)
                {
                    r.Form = await ctx.Request.ReadFormAsync();
                }
                lock (server.Store)
                {
                    return handler(r);
                }
            });
        }

        public static void Get(this IEndpointRouteBuilder app, BackendServer server, string pattern, Func<Req, IResult> handler)
        {
            app.Map(server, "GET", pattern, handler);
        }

        public static void Post(this IEndpointRouteBuilder app, BackendServer server, string pattern, Func<Req, IResult> handler)
        {
            app.Map(server, "POST", pattern, handler);
        }
    }
}
