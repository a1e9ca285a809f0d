// Working replacement for the ARDI server, written for this project: the server (ports, data file, data service, discovery).
//
// Three services on 127.0.0.1: the web API (WebApi.cs), the data (subscription) service and the UDP
// discovery responder. Every answer is computed from the data file, which is read again whenever its
// last-write time or length changes (checked on each request).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Linq;

namespace ArdiServerReplacement
{
    /// <summary>
    /// The ARDI server replacement. new ReplacementServer(dataFile, web, data, discovery): port 0 picks a free
    /// port, a negative discovery port turns the UDP responder off. Start() binds; the *Port properties then
    /// hold the ports in use. Stop() / Dispose() release them.
    /// </summary>
    public sealed partial class ReplacementServer : IDisposable
    {
        readonly int wantWeb, wantData, wantDiscovery;
        readonly object dataLock = new object();
        ServerData data;
        DateTime dataStamp;
        long dataLength;
        LoopbackHttp web, dataService;
        UdpClient discovery;
        CancellationTokenSource stopping;
        /// <summary>Auth codes handed out by /api/auth, with their user.</summary>
        readonly Dictionary<string, string> authCodes = new Dictionary<string, string>();
        readonly Dictionary<string, Subscription> subscriptions = new Dictionary<string, Subscription>();

        public ReplacementServer(string dataFile, int webPort = 0, int dataPort = 0, int discoveryPort = 0)
        {
            DataFile = Path.GetFullPath(dataFile ?? DefaultDataFile);
            wantWeb = webPort;
            wantData = dataPort;
            wantDiscovery = discoveryPort;
        }

        /// <summary>The demo data file shipped beside the assembly (site.xml).</summary>
        public static string DefaultDataFile
        {
            get { return Path.Combine(Path.GetDirectoryName(typeof(ReplacementServer).Assembly.Location), "site.xml"); }
        }

        public string DataFile { get; private set; }
        public int WebPort { get; private set; }
        public int DataPort { get; private set; }
        /// <summary>0 when the responder is off.</summary>
        public int DiscoveryPort { get; private set; }
        public bool IsRunning { get { return web != null; } }
        /// <summary>"127.0.0.1:WEBPORT", the address the client is given (add "/s/SITE", "user:password@").</summary>
        public string WebAddress { get { return "127.0.0.1:" + WebPort; } }
        /// <summary>Where requests and reload problems are written; null (the default) writes nothing.</summary>
        public TextWriter Log { get; set; }

        /// <summary>Subscriptions that have not expired.</summary>
        public int SubscriptionCount
        {
            get { lock (subscriptions) { Expire(Data()); return subscriptions.Count; } }
        }

        public void Start()
        {
            if (IsRunning) return;
            Reload(true);
            stopping = new CancellationTokenSource();
            try
            {
                web = new LoopbackHttp(wantWeb, HandleWeb);
                web.Start();
                dataService = new LoopbackHttp(wantData, HandleData);
                dataService.Start();
                WebPort = web.Port;
                DataPort = dataService.Port;
                if (wantDiscovery >= 0)
                {
                    discovery = new UdpClient(new IPEndPoint(IPAddress.Loopback, wantDiscovery));
                    DiscoveryPort = ((IPEndPoint)discovery.Client.LocalEndPoint).Port;
                    Task.Run(DiscoveryLoop);
                }
            }
            catch
            {
                Stop();
                throw;
            }
        }

        public void Stop()
        {
            if (stopping != null) stopping.Cancel();
            if (web != null) web.Dispose();
            if (dataService != null) dataService.Dispose();
            if (discovery != null) discovery.Dispose();
            web = dataService = null;
            discovery = null;
            lock (subscriptions) subscriptions.Clear();
        }

        public void Dispose() { Stop(); }

        /// <summary>Reads the data file now (requests re-read it by themselves when it changed); throws if it is invalid.</summary>
        public void Reload() { Reload(true); }

        void Reload(bool mustLoad)
        {
            lock (dataLock)
            {
                var info = new FileInfo(DataFile);
                if (!mustLoad && data != null && info.Exists && info.LastWriteTimeUtc == dataStamp && info.Length == dataLength)
                    return;
                try
                {
                    data = ServerData.Load(DataFile);
                    dataStamp = info.LastWriteTimeUtc;
                    dataLength = info.Exists ? info.Length : 0;
                    Write("data file read: " + DataFile);
                }
                catch (Exception e)
                {
                    if (mustLoad || data == null) throw;
                    Write("data file not read (keeping the previous data): " + e.Message);   // e.g. half written
                }
            }
        }

        ServerData Data()
        {
            Reload(false);
            lock (dataLock) return data;
        }

        void Write(string line)
        {
            TextWriter log = Log;
            if (log != null) lock (log) log.WriteLine(line);
        }

        static string NewCode()
        {
            return Convert.ToHexString(RandomNumberGenerator.GetBytes(8)).ToLowerInvariant();
        }

        static HttpReply Xml(XElement root, int status = 200)
        {
            var body = new MemoryStream();
            var settings = new System.Xml.XmlWriterSettings { Encoding = new UTF8Encoding(false), Indent = true };
            using (var w = System.Xml.XmlWriter.Create(body, settings)) new XDocument(root).Save(w);
            return new HttpReply { Status = status, Body = body.ToArray() };
        }

        static HttpReply Error(string message, int status = 200)
        {
            return Xml(new XElement("error", new XElement("message", message)), status);
        }

        // ---- data service: /subscribe, /update, /unsubscribe ----

        sealed class Subscription
        {
            public string Id;
            public List<string> Codes;
            public readonly Dictionary<string, string> Sent = new Dictionary<string, string>();
            public DateTime LastSeen;
            public int Busy;                      // requests in progress (a waiting /update keeps it alive)
        }

        void Expire(ServerData d)
        {
            DateTime limit = DateTime.UtcNow.AddSeconds(-d.SubscriptionTimeout);
            foreach (var s in subscriptions.Values.Where(s => s.Busy == 0 && s.LastSeen < limit).ToList())
                subscriptions.Remove(s.Id);
        }

        /// <summary>Points of the subscription whose value differs from what it was last sent; marks them sent.</summary>
        static XElement[] Changes(Subscription sub, ServerData d)
        {
            var changed = new List<XElement>();
            foreach (string code in sub.Codes)
            {
                string value, sent;
                if (!d.Points.TryGetValue(code, out value)) continue;         // not in the file: nothing to tell
                if (sub.Sent.TryGetValue(code, out sent) && sent == value) continue;
                sub.Sent[code] = value;
                changed.Add(new XElement("point", new XAttribute("code", code), new XAttribute("value", value)));
            }
            return changed.ToArray();
        }

        async Task<HttpReply> HandleData(HttpRequest req, CancellationToken token)
        {
            HttpReply reply = await DataReply(req, token);
            Write("data " + req.Method + " " + req.Target + " -> " + reply.Status + " " + reply.Body.Length + " bytes");
            return reply;
        }

        async Task<HttpReply> DataReply(HttpRequest req, CancellationToken token)
        {
            ServerData d = Data();
            string path = req.Path.TrimEnd('/');
            Subscription sub;
            if (path == "/subscribe")
            {
                lock (subscriptions)
                {
                    Expire(d);
                    if (subscriptions.Count >= d.SubscriberLimit) return HttpReply.Text("Too Many Users");
                    sub = new Subscription { Id = "s-" + NewCode(), LastSeen = DateTime.UtcNow };
                    sub.Codes = (req.Get("codes") ?? string.Empty).Split(',')
                        .Select(c => c.Trim()).Where(c => c.Length > 0).Distinct().ToList();
                    subscriptions.Add(sub.Id, sub);
                    return Xml(new XElement("subscription", new XElement("id", sub.Id), Changes(sub, d)));
                }
            }
            if (path == "/unsubscribe")
            {
                string id = req.Get("id") ?? string.Empty;
                lock (subscriptions) subscriptions.Remove(id);
                return Xml(new XElement("unsubscribed", new XElement("id", id)));
            }
            if (path != "/update") return Error("Not found: " + req.Path, 404);

            lock (subscriptions)
            {
                Expire(d);
                if (!subscriptions.TryGetValue(req.Get("id") ?? string.Empty, out sub))
                    return HttpReply.Text(string.Empty);   // unknown or expired: an empty body makes the client subscribe again
                sub.Busy++;
            }
            try
            {
                // Long poll: answer as soon as a value changed, at the latest after the file's updatewait.
                DateTime until = DateTime.UtcNow.AddSeconds(d.UpdateWait);
                while (true)
                {
                    XElement[] changed;
                    lock (sub) changed = Changes(sub, d);
                    if (changed.Length > 0 || DateTime.UtcNow >= until) return Xml(new XElement("update", changed));
                    await Task.Delay(50, token);
                    d = Data();
                }
            }
            finally
            {
                lock (subscriptions) { sub.Busy--; sub.LastSeen = DateTime.UtcNow; }
            }
        }

        // ---- UDP discovery: 05 C8 64 <len> "ARDI" -> "ACK|<discovery port>|<web port>" ----

        async Task DiscoveryLoop()
        {
            UdpClient udp = discovery;
            CancellationToken token = stopping.Token;
            while (!token.IsCancellationRequested)
            {
                UdpReceiveResult got;
                try { got = await udp.ReceiveAsync(token); }
                catch (OperationCanceledException) { return; }
                catch (ObjectDisposedException) { return; }
                catch (SocketException) { continue; }
                byte[] b = got.Buffer;
                bool valid = b.Length >= 4 && b[0] == 0x05 && b[1] == 0xC8 && b[2] == 0x64 && b.Length == 4 + b[3]
                    && Encoding.ASCII.GetString(b, 4, b[3]) == "ARDI";
                Write("discovery from " + got.RemoteEndPoint + (valid ? " -> ACK" : " ignored (not an ARDI request)"));
                if (!valid) continue;
                byte[] answer = Encoding.ASCII.GetBytes("ACK|" + DiscoveryPort + "|" + WebPort);
                try { await udp.SendAsync(answer, answer.Length, got.RemoteEndPoint); }
                catch (Exception e) { Write("discovery reply failed: " + e.Message); }
            }
        }
    }
}
