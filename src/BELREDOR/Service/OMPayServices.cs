/*
 * Sends payment requests as POST form fields through HttpHelper: placing an order, requesting
 * Alipay and WeChat pay orders, and forwarding an Alipay callback string. Each method builds an
 * ordered key/value list, appends a path to a base URL from Config, and turns the reply into
 * callbacks. Order parses a JSON envelope and reports either its result or its message. The pay
 * methods report an integer status with text: 0 success, -1 transport error, -2 empty reply, and
 * for WeChat also 1001 when the envelope fails to parse or has a nonzero code.
 */
using BestHTTP;
using BELREDOR.Net.Http;
using BELREDOR.Net.Json;
using BELREDOR.Service;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

namespace BELREDOR.Service
{
    public static class OMPayServices
    {

        /// <summary>
        /// The numeric ids and type go out through ToString. goodsPrice is sent exactly as given,
        /// so its formatting is up to the caller.
        /// </summary>
        public static void Order(int userId, int goodsId, string goodsPrice, int goodsType, OMPayType payType, UnityAction<OrderModel> callback, UnityAction<string> errorCallback)
        {
            List<KeyValuePair<string, string>> parame = new List<KeyValuePair<string, string>>();
            KeyValuePair<string, string> userIdPair = new KeyValuePair<string, string>("user_id", userId.ToString());
            KeyValuePair<string, string> goodsIdPair = new KeyValuePair<string, string>("goods_id", goodsId.ToString());
            KeyValuePair<string, string> goodsPricePair = new KeyValuePair<string, string>("goods_price", goodsPrice);
            KeyValuePair<string, string> goodsTypePair = new KeyValuePair<string, string>("goods_type", goodsType.ToString());
            // The enum is sent as its underlying integer, so a member with value 2 goes as "2".
            KeyValuePair<string, string> payTypePair = new KeyValuePair<string, string>("pay_type", ((int)payType).ToString());
            parame.Add(userIdPair);
            parame.Add(goodsIdPair);
            parame.Add(goodsPricePair);
            parame.Add(goodsTypePair);
            parame.Add(payTypePair);

            // The path is joined by plain concatenation, so orderWebSite must end with a slash.
            // Transport failures reach errorCallback directly because it is passed as the error
            // handler.
            HttpHelper.SendRequest(BELREDOR.Misc.Config.API.orderWebSite + "api/v2/order/orders", parame, (jsonStr) =>
            {
                if (!string.IsNullOrEmpty(jsonStr))
                {
                    JsonModel<OrderModel> model = JsonUtil.JsonToObject<JsonModel<OrderModel>>(jsonStr);
                    // Only code 0 counts as success. Any other code hands the server's msg to
                    // errorCallback.
                    if (model != null && model.code == 0)
                    {
                        callback.Invoke(model.result);
                    }
                    else
                    {
                        // A parse that yields null is reported as "Json is Null", which keeps it
                        // apart from the empty-reply case below.
                        errorCallback.Invoke(model == null ? "Json is Null" : model.msg);
                    }
                }
                else
                {
                    errorCallback.Invoke("Data is Null");
                }
            }, errorCallback, HTTPMethods.Post);
        }

        /// <summary>
        /// AlipayAPI
        /// </summary>
        /// <param name="orderNum"></param>
        /// <param name="subject"></param>
        /// <param name="description"></param>
        /// <param name="totalCount"></param>
        /// <param name="callback"></param>
        public static void OMPayOrderWithAliPay(string orderNum, string subject, string description, string totalCount, UnityAction<int, string> callback)
        {
            List<KeyValuePair<string, string>> parame = new List<KeyValuePair<string, string>>();
            KeyValuePair<string, string> orderNumPair = new KeyValuePair<string, string>("order_number", orderNum);
            KeyValuePair<string, string> subjectPair = new KeyValuePair<string, string>("subject", subject);
            // The description travels under the form key "body".
            KeyValuePair<string, string> descriptionPair = new KeyValuePair<string, string>("body", description);
            KeyValuePair<string, string> totalCountPair = new KeyValuePair<string, string>("total_amount", totalCount);
            parame.Add(orderNumPair);
            parame.Add(subjectPair);
            parame.Add(descriptionPair);
            parame.Add(totalCountPair);

            HttpHelper.SendRequest(BELREDOR.Misc.Config.API.payWebSite + "api/v2/pay/alipay", parame, (result) =>
            {
                if (!string.IsNullOrEmpty(result))
                {
                    //alipayResult
                    callback(0, result);

                }
                else
                {
                    callback(-2, "Result is Null");
                }
            }, (error) =>
            {
                callback(-1, error);
            }, HTTPMethods.Post);
        }

        /// <summary>
        /// A single string is forwarded under "paramer_str", and any non-empty reply is handed back
        /// raw with status 0.
        /// </summary>
        public static void OMPayCallbackWithAliPay(string paramer, UnityAction<int, string> callback)
        {

            List<KeyValuePair<string, string>> parame = new List<KeyValuePair<string, string>>();
            KeyValuePair<string, string> paramerPair = new KeyValuePair<string, string>("paramer_str", paramer);
            parame.Add(paramerPair);

            // The field list goes out as the form of a POST.
            HttpHelper.SendRequest(BELREDOR.Misc.Config.Url(BELREDOR.Misc.Config.API.aliPayCallback), parame, (json) =>
            {
                if (!string.IsNullOrEmpty(json))
                {
                    callback(0, json);
                }
                else
                {
                    callback(-2, "Result is Null");
                }
            }, (error) =>
            {
                callback(-1, error);
            }, HTTPMethods.Post);
        }

        //WXAPI
        public static void OMPayOrderWithWXPay(string orderNum, string body, string totalCount, string trade_type, UnityAction<int, string> callback, string detail = "")
        {
            List<KeyValuePair<string, string>> parame = new List<KeyValuePair<string, string>>();
            KeyValuePair<string, string> orderNumPair = new KeyValuePair<string, string>("order_number", orderNum);
            KeyValuePair<string, string> bodyPair = new KeyValuePair<string, string>("body", body);
            KeyValuePair<string, string> totalCountPair = new KeyValuePair<string, string>("total_amount", totalCount);
            KeyValuePair<string, string> typePair = new KeyValuePair<string, string>("trade_type", trade_type);
            parame.Add(orderNumPair);
            parame.Add(bodyPair);
            parame.Add(totalCountPair);
            parame.Add(typePair);

            HttpHelper.SendRequest(BELREDOR.Misc.Config.API.payWebSite + "api/v2/pay/wxpay", parame, (jsonStr) =>
            {
                if (!string.IsNullOrEmpty(jsonStr))
                {
                    // Unlike the Alipay order, this reply is parsed as a JSON envelope before
                    // success is decided.
                    JsonModel<WXPayModel> model = JsonUtil.JsonToObject<JsonModel<WXPayModel>>(jsonStr);
                    if (model != null && model.code == 0)
                    {
                        // Only the inner result is serialized back to JSON for the caller, so the
                        // envelope's code and msg are dropped.
                        string payModelJsonStr = JsonUtil.ObjectToString<WXPayModel>(model.result);
                        callback(0, payModelJsonStr);
                    }
                    else
                    {
                        // A failed parse and a nonzero code share status 1001 and the same text as
                        // an empty reply, so only the status tells them apart.
                        callback(1001, "Result is Null");
                    }
                }
                else
                {
                    // An empty reply is answered like the Alipay order's, so the caller always hears back.
                    callback(-2, "Result is Null");
                }

            }, (error) =>
            {
                // The error is logged before it is forwarded with status -1.
                Debug.Log("error:" + error);
                callback(-1, error);
            }, HTTPMethods.Post);
        }
    }
}
