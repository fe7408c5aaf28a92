// Stands in for the servers the client talks to (Core.svc, FileStorage.svc, the log, update and
// notice services): the console program that hosts them all on loopback.
using System;
using System.Configuration;
using System.Threading;

namespace Weldefen.Coolendar2.StandIn
{
    static class Program
    {
        /// <summary>
        /// Settings "Port", "DataFile" and "UpdateFile" of Coolendar2StandInServer.exe.config; "--port N"
        /// and "--data PATH" on the command line take precedence.
        /// </summary>
        static int Main(string[] args)
        {
            int port = ParsePort(ConfigurationManager.AppSettings["Port"]) ?? StandInServer.DefaultPort;
            string dataFilePath = ConfigurationManager.AppSettings["DataFile"];

            for (int i = 0; i + 1 < args.Length; i += 2)
            {
                if (string.Equals(args[i], "--port", StringComparison.OrdinalIgnoreCase) && ParsePort(args[i + 1]).HasValue)
                    port = ParsePort(args[i + 1]).Value;
                else if (string.Equals(args[i], "--data", StringComparison.OrdinalIgnoreCase))
                    dataFilePath = args[i + 1];
                else
                {
                    Console.Error.WriteLine("Usage: Coolendar2StandInServer [--port N] [--data PATH]");
                    return 1;
                }
            }

            using (var stopped = new ManualResetEvent(false))
            using (var server = new StandInServer(dataFilePath, port, ConfigurationManager.AppSettings["UpdateFile"]))
            {
                server.Start();
                Console.WriteLine("Coolendar2 stand-in server, data file {0}", server.DataFilePath);
                foreach (var address in server.Addresses)
                    Console.WriteLine("  {0}", address);
                Console.WriteLine("Sign in at \"localhost{0}\". Press Ctrl+C to stop.", port == StandInServer.DefaultPort ? "" : ":" + port);

                Console.CancelKeyPress += (s, e) =>
                {
                    e.Cancel = true;
                    stopped.Set();
                };
                stopped.WaitOne();
            }

            return 0;
        }

        static int? ParsePort(string value)
        {
            int port;
            if (int.TryParse(value, out port) && port > 0 && port < 65536)
                return port;
            return null;
        }
    }
}
