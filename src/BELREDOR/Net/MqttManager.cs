/*
 * Sends one message per call over a fresh MQTT connection that is opened, used and closed within
 * that call's background task.
 */
using BELREDOR.Misc;
using MQTTnet;
using System;
using System.Threading.Tasks;
using UnityEngine;

namespace BELREDOR.Net
{
    /// <summary>
    /// MQTT 推送：把消息发布到 Config.API 的 mqttHost:mqttPort，主题 app/{APPID}。连接、发布与断开在线程池上进行，
    /// 不阻塞帧循环；失败只记录日志
    /// </summary>
    public static class MqttManager
    {
        public static void MqttPush(string message)
        {
            // Host, port and topic are read on the calling thread before the task starts, so the
            // task uses the values current at the call.
            string host = Config.API.mqttHost;
            int port = Config.API.mqttPort;
            string topic = "app/" + Config.APPID;
            Task.Run(async () =>
            {
                try
                {
                    // The using block disposes the client even when connecting or publishing
                    // throws.
                    using (IMqttClient client = new MqttClientFactory().CreateMqttClient())
                    {
                        await client.ConnectAsync(new MqttClientOptionsBuilder().WithTcpServer(host, port).Build());
                        await client.PublishStringAsync(topic, message);
                        // Disconnect is skipped when publishing throws; the exception goes
                        // straight to the catch below.
                        await client.DisconnectAsync();
                    }
                }
                catch (Exception e)
                {
                    Debug.LogWarning("MQTT push failed: " + e.Message);
                }
            });
        }
    }
}
