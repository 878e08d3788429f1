// Stands in for the app's servers: the REST backend, the OAuth/SMS sign-in service, the OSS
// object store (requests to http://{bucket}.localhost:{port}/{key}) and the MQTT broker, all on
// 127.0.0.1. Start it with BackendServer.Start; the console program in Program.cs does the same.
using System;
using System.Buffers;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Hosting.Server;
using Microsoft.AspNetCore.Hosting.Server.Features;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using MQTTnet.Server;

namespace Backend
{
    public sealed class BackendServer : IDisposable
    {
        private WebApplication app;
        private MqttServer broker;
        private readonly List<MqttMessage> mqttMessages = new List<MqttMessage>();
        private TextWriter log;

        public int Port { get; private set; }
        public int MqttPort { get; private set; }
        /// <summary>"http://127.0.0.1:{Port}/", the value for OMAPI's website fields.</summary>
        public string BaseUrl => "http://127.0.0.1:" + Port + "/";
        /// <summary>The seeded objects' url prefix, "http://assets.localhost:{Port}".</summary>
        public string AssetsUrl => "http://" + Store.AssetsBucket + ".localhost:" + Port;
        public Store Store { get; } = new Store();

        /// <summary>
        /// Starts the server on 127.0.0.1; port 0 takes a free port (also for the broker).
        /// log receives each request line and each SMS code; null keeps quiet.
        /// </summary>
        public static BackendServer Start(int port = 0, int mqttPort = 0, TextWriter log = null)
        {
            BackendServer server = new BackendServer { log = log };
            server.StartAsync(port, mqttPort).GetAwaiter().GetResult();
            return server;
        }

        /// <summary>The last SMS code sent to the phone, of any type; null when none was.</summary>
        public string LastSmsCode(string phone)
        {
            lock (Store)
            {
                return Store.LastSms.TryGetValue(phone, out string code) ? code : null;
            }
        }

        /// <summary>A copy of the messages published to the broker, oldest first.</summary>
        public IReadOnlyList<MqttMessage> MqttMessages
        {
            get
            {
                lock (mqttMessages)
                {
                    return mqttMessages.ToList();
                }
            }
        }

        internal void Log(string line)
        {
            if (log != null)
            {
                lock (log)
                {
                    log.WriteLine(line);
                    log.Flush();
                }
            }
        }

        private async Task StartAsync(int port, int mqttPort)
        {
            WebApplicationBuilder builder = WebApplication.CreateSlimBuilder();
            builder.Logging.ClearProviders();
            builder.Services.AddSingleton<IHostLifetime, QuietLifetime>();
            builder.WebHost.ConfigureKestrel(k =>
            {
                k.Listen(IPAddress.Loopback, port);
                k.Limits.MaxRequestBodySize = null;
            });
            app = builder.Build();
            app.Use(async (ctx, next) =>
            {
                Log(ctx.Request.Method + " " + ctx.Request.Host + ctx.Request.Path + ctx.Request.QueryString);
                string bucket = ObjectStore.Bucket(ctx.Request.Host.Host);
                if (bucket != null)
                {
                    await ObjectStore.Handle(this, ctx, bucket);
                    return;
                }
                await next();
            });
            UserApi.Map(app, this);
            CoursewareApi.Map(app, this);
            MaterialApi.Map(app, this);
            SystemApi.Map(app, this);
            ActivityApi.Map(app, this);
            await app.StartAsync();
            string address = app.Services.GetRequiredService<IServer>().Features.Get<IServerAddressesFeature>().Addresses.First();
            Port = new Uri(address).Port;
            Store.Seed(AssetsUrl);

            MqttPort = mqttPort > 0 ? mqttPort : FreePort();
            MqttServerFactory factory = new MqttServerFactory();
            MqttServerOptions options = factory.CreateServerOptionsBuilder()
                .WithDefaultEndpoint()
                .WithDefaultEndpointBoundIPAddress(IPAddress.Loopback)
                .WithDefaultEndpointPort(MqttPort)
                .Build();
            broker = factory.CreateMqttServer(options);
            broker.InterceptingPublishAsync += e =>
            {
                MqttMessage message = new MqttMessage(e.ClientId, e.ApplicationMessage.Topic, e.ApplicationMessage.Payload.ToArray());
                lock (mqttMessages)
                {
                    mqttMessages.Add(message);
                }
                Log("MQTT " + message.Topic + " " + message.Text);
                return Task.CompletedTask;
            };
            await broker.StartAsync();
        }

        /// <summary>Leaves Ctrl+C and SIGTERM to the process hosting the server.</summary>
        private sealed class QuietLifetime : IHostLifetime
        {
            public Task WaitForStartAsync(CancellationToken cancellationToken)
            {
                return Task.CompletedTask;
            }

            public Task StopAsync(CancellationToken cancellationToken)
            {
                return Task.CompletedTask;
            }
        }

        private static int FreePort()
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        public void Stop()
        {
            if (broker != null)
            {
                broker.StopAsync(new MqttServerStopOptions()).GetAwaiter().GetResult();
                broker.Dispose();
                broker = null;
            }
            if (app != null)
            {
                app.StopAsync().GetAwaiter().GetResult();
                ((IDisposable)app).Dispose();
                app = null;
            }
        }

        public void Dispose()
        {
            Stop();
        }
    }
}
