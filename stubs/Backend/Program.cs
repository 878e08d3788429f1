// Stands in for the app's backend servers as a console program:
//   dotnet run --project stubs/Backend [-- port [mqttPort]]
// serves on 127.0.0.1:5080 (MQTT on 1883) unless ports are given, logging each request line and
// each SMS code, until Ctrl+C.
using System;
using System.Runtime.InteropServices;
using System.Threading;

namespace Backend
{
    internal static class Program
    {
        public static void Main(string[] args)
        {
            int port = args.Length > 0 ? int.Parse(args[0]) : 5080;
            int mqttPort = args.Length > 1 ? int.Parse(args[1]) : 1883;
            ManualResetEventSlim stop = new ManualResetEventSlim();
            Action<PosixSignalContext> onSignal = ctx =>
            {
                ctx.Cancel = true;
                stop.Set();
            };
            using PosixSignalRegistration onInt = PosixSignalRegistration.Create(PosixSignal.SIGINT, onSignal);
            using PosixSignalRegistration onTerm = PosixSignalRegistration.Create(PosixSignal.SIGTERM, onSignal);
            using BackendServer server = BackendServer.Start(port, mqttPort, Console.Out);
            Console.WriteLine("Backend on " + server.BaseUrl + ", objects at http://{bucket}.localhost:" + server.Port + "/, MQTT on 127.0.0.1:" + server.MqttPort);
            stop.Wait();
        }
    }
}
