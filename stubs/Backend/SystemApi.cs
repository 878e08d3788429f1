// Stands in for the app's system endpoints: OSS STS credentials, feedback, the version check,
// the order and payment services (an order is created but payment never succeeds) and the share
// page.
using System;
using System.Net;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;

namespace Backend
{
    internal static class SystemApi
    {
        public static void Map(WebApplication app, BackendServer s)
        {
            app.Get(s, "api/v2/elmetor/oss/config", OssConfig);
            app.Post(s, "api/v2/elmetor/feedback", Feedback);
            app.Get(s, "api/v2/elmetor/version", r => Api.Ok(r.Store.Version));
            app.Post(s, "api/v2/order/orders", Order);
            app.Post(s, "api/v2/pay/alipay", r => Results.Text("unpaid"));
            app.Post(s, "api/v2/pay/alipay/callback", r => r.Has("paramer_str") ? Results.Text("unpaid") : Api.Fail(Codes.BadParameter, "缺少支付结果"));
            app.Post(s, "api/v2/pay/wxpay", r => Api.Fail(Codes.Unpaid, "unpaid"));
            app.Get(s, "share", Share);
        }

        /// <summary>
        /// OSSModel: the endpoint names the host "localhost" so that the app's
        /// "http://{bucket}.localhost:{port}/" object urls reach this server.
        /// </summary>
        private static IResult OssConfig(Req r)
        {
            return Api.Ok(new JsonObject
            {
                ["endpoint"] = "http://localhost:" + r.Server.Port,
                ["oss_bucket"] = Store.UploadBucket,
                ["access_key_id"] = "STS." + Api.Secret(8),
                ["access_key_secret"] = Api.Secret(16),
                ["security_token"] = Api.Secret(32),
                ["expiration"] = DateTime.UtcNow.AddHours(1).ToString("yyyy-MM-ddTHH:mm:ssZ"),
            });
        }

        /// <summary>Form field "content": FeedbackModel JSON, kept as sent.</summary>
        private static IResult Feedback(Req r)
        {
            if (!r.Has("content"))
            {
                return Api.Fail(Codes.BadParameter, "反馈内容为空");
            }
            r.Store.Feedback.Add(r["content"]);
            return Api.Ok(Api.ParseObject(r["content"]), "感谢反馈");
        }

        private static IResult Order(Req r)
        {
            if (!r.Has("user_id") || !r.Has("goods_id"))
            {
                return Api.Fail(Codes.BadParameter, "缺少用户或商品");
            }
            Order order = new Order
            {
                OrderNumber = DateTime.Now.ToString("yyyyMMddHHmmss") + r.Store.NextId(),
                UserId = r.Int("user_id"),
                GoodsId = r.Int("goods_id"),
                GoodsPrice = r["goods_price"],
                GoodsType = r.Int("goods_type"),
                PayType = r.Int("pay_type"),
            };
            r.Store.Orders.Add(order);
            return Api.Ok(order, "订单已创建");
        }

        private static IResult Share(Req r)
        {
            JsonObject cm = r.Store.FindCourseware(r["courseware_id"]);
            string title = WebUtility.HtmlEncode(cm != null ? Api.StringField(cm, "courseware_name") : r.Has("video_url") ? "视频" : "绘本");
            string body = r.Has("video_url") ? "<video src=\"" + WebUtility.HtmlEncode(r["video_url"]) + "\" controls></video>"
                : "<p>" + title + (r.Has("page_id") ? " · " + WebUtility.HtmlEncode(r["page_id"]) : string.Empty) + "</p>";
            return Results.Content("<!DOCTYPE html><html><head><meta charset=\"utf-8\"><title>" + title + "</title></head><body>" + body + "</body></html>", "text/html; charset=utf-8");
        }
    }
}
