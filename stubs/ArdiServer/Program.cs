// Working replacement for the ARDI server, written for this project: the console program.
//
//   dotnet run --project stubs/ArdiServer -- [--web 8080] [--data 8079] [--discovery 19250] [--data-file site.xml] [--quiet]
//
// Port 0 picks a free port, --discovery -1 turns the UDP responder off. Binds 127.0.0.1 only.
// Prints the ports in use, logs each request, and runs until Ctrl+C (or SIGTERM).
using System;
using System.Globalization;
using System.Threading;

namespace ArdiServerReplacement
{
    static class Program
    {
        static int Main(string[] args)
        {
            int web = 8080, data = 8079, discovery = 19250;
            string file = ReplacementServer.DefaultDataFile;
            bool quiet = false;
            try
            {
                for (int i = 0; i < args.Length; i++)
                {
                    switch (args[i])
                    {
                        case "--web": web = Port(args[++i]); break;
                        case "--data": data = Port(args[++i]); break;
                        case "--discovery": discovery = int.Parse(args[++i], CultureInfo.InvariantCulture); break;
                        case "--data-file": file = args[++i]; break;
                        case "--quiet": quiet = true; break;
                        case "-h": case "--help": Usage(); return 0;
                        default: throw new ArgumentException("unknown argument " + args[i]);
                    }
                }
            }
            catch (Exception e) when (e is FormatException || e is ArgumentException || e is IndexOutOfRangeException || e is OverflowException)
            {
                Console.Error.WriteLine("ArdiServer: " + e.Message);
                Usage();
                return 2;
            }

            using (var server = new ReplacementServer(file, web, data, discovery))
            {
                if (!quiet) server.Log = Console.Out;
                try { server.Start(); }
                catch (Exception e)
                {
                    Console.Error.WriteLine("ArdiServer: cannot start: " + e.Message);
                    return 1;
                }
                Console.WriteLine("ARDI server replacement, data file " + server.DataFile);
                Console.WriteLine("web       http://127.0.0.1:" + server.WebPort + "/");
                Console.WriteLine("data      http://127.0.0.1:" + server.DataPort + "/");
                Console.WriteLine("discovery " + (server.DiscoveryPort == 0 ? "off" : "udp 127.0.0.1:" + server.DiscoveryPort));
                Console.WriteLine("Ctrl+C stops it.");
                var done = new ManualResetEventSlim();
                Console.CancelKeyPress += (s, e) => { e.Cancel = true; done.Set(); };
                AppDomain.CurrentDomain.ProcessExit += (s, e) => done.Set();
                done.Wait();
                server.Stop();
            }
            return 0;
        }

        static int Port(string text)
        {
            int port = int.Parse(text, CultureInfo.InvariantCulture);
            if (port < 0 || port > 65535) throw new ArgumentException("port out of range: " + text);
            return port;
        }

        static void Usage()
        {
            Console.Error.WriteLine("usage: ArdiServer [--web PORT] [--data PORT] [--discovery PORT|-1] [--data-file FILE] [--quiet]");
            Console.Error.WriteLine("       defaults: web 8080, data 8079, discovery 19250, data file site.xml beside the program; 0 = a free port");
        }
    }
}
