// Stand-in RIS server, written for this project because no real Race Information Server can be
// had: the command line that starts it.
//   mono RisStandInServer.exe --port 23232 --user admin --password secret [--log-dir <folder>] [--data-dir <folder>]
// With --data-dir it keeps users, roles, data sets, schemas, custom objects and the configuration
// in a file in that folder over a restart; without it, in memory only.
using System;
using System.Threading;

namespace RisStandInServer
{
    static class Program
    {
        static int Main(string[] args)
        {
            int port = 23232;
            string user = null;
            string password = null;
            string logDirectory = null;
            string dataDirectory = null;
            for (var i = 0; i + 1 < args.Length; i += 2)
            {
                switch (args[i])
                {
                    case "--port": port = int.Parse(args[i + 1]); break;
                    case "--user": user = args[i + 1]; break;
                    case "--password": password = args[i + 1]; break;
                    case "--log-dir": logDirectory = args[i + 1]; break;
                    case "--data-dir": dataDirectory = args[i + 1]; break;
                    default:
                        user = null;
                        i = args.Length;
                        break;
                }
            }

            if (user == null || password == null || args.Length % 2 != 0)
            {
                Console.Error.WriteLine("usage: RisStandInServer --port <port> --user <name> --password <password> [--log-dir <folder>] [--data-dir <folder>]");
                return 2;
            }

            var server = new StandInServer(logDirectory, dataDirectory);
            server.Start(port, user, password);
            Console.WriteLine($"Stand-in RIS server listening on 127.0.0.1:{server.Port}; request log {server.RequestLogPath}. Ctrl+C stops it.");

            var stop = new ManualResetEvent(false);
            Console.CancelKeyPress += (sender, e) =>
            {
                e.Cancel = true;
                stop.Set();
            };
            stop.WaitOne();
            server.Stop();
            return 0;
        }
    }
}
