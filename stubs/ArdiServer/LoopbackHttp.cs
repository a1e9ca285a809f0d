// Working replacement for the ARDI server, written for this project: a small HTTP/1.1 server on 127.0.0.1.
//
// TcpListener-based so that it binds the loopback address only, takes port 0 (a free port), accepts any
// Host header and tolerates the client's unescaped query text. Keep-alive, Content-Length and chunked
// request bodies, url-encoded or multipart forms, "Expect: 100-continue"; every reply has a Content-Length.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace ArdiServerReplacement
{
    sealed class HttpRequest
    {
        public string Method, Path, Target;
        /// <summary>Query and form fields, URL-decoded; the first of a repeated name wins.</summary>
        public readonly Dictionary<string, string> Query = new Dictionary<string, string>();
        public readonly Dictionary<string, string> Form = new Dictionary<string, string>();

        public string Get(string name)
        {
            string v;
            if (Query.TryGetValue(name, out v)) return v;
            return Form.TryGetValue(name, out v) ? v : null;
        }

        public static void ParseFields(string text, Dictionary<string, string> into)
        {
            foreach (string pair in text.Split('&'))
            {
                if (pair.Length == 0) continue;
                int eq = pair.IndexOf('=');
                string name = WebUtility.UrlDecode(eq < 0 ? pair : pair.Substring(0, eq));
                string value = eq < 0 ? string.Empty : WebUtility.UrlDecode(pair.Substring(eq + 1));
                if (!into.ContainsKey(name)) into.Add(name, value);
            }
        }

        /// <summary>Text fields of a multipart/form-data body (in case a form is sent that way).</summary>
        public static void ParseMultipart(string contentType, string body, Dictionary<string, string> into)
        {
            int b = contentType.IndexOf("boundary=", StringComparison.OrdinalIgnoreCase);
            if (b < 0) return;
            string boundary = "--" + contentType.Substring(b + 9).Split(';')[0].Trim().Trim('"');
            foreach (string part in body.Split(new[] { boundary }, StringSplitOptions.None))
            {
                int split = part.IndexOf("\r\n\r\n", StringComparison.Ordinal);
                int n = part.IndexOf("name=", StringComparison.OrdinalIgnoreCase);
                if (split < 0 || n < 0 || n > split) continue;
                string name = part.Substring(n + 5).Split(';', '\r')[0].Trim().Trim('"');
                string value = part.Substring(split + 4);
                if (value.EndsWith("\r\n", StringComparison.Ordinal)) value = value.Substring(0, value.Length - 2);
                if (!into.ContainsKey(name)) into.Add(name, value);
            }
        }
    }

    sealed class HttpReply
    {
        public int Status = 200;
        public string ContentType = "text/xml; charset=utf-8";
        public byte[] Body = new byte[0];

        public static HttpReply Text(string text, string type = "text/plain; charset=utf-8", int status = 200)
        {
            return new HttpReply { Status = status, ContentType = type, Body = new UTF8Encoding(false).GetBytes(text) };
        }
    }

    sealed class LoopbackHttp : IDisposable
    {
        readonly TcpListener listener;
        readonly Func<HttpRequest, CancellationToken, Task<HttpReply>> handler;
        readonly CancellationTokenSource stop = new CancellationTokenSource();
        readonly HashSet<TcpClient> clients = new HashSet<TcpClient>();

        public LoopbackHttp(int port, Func<HttpRequest, CancellationToken, Task<HttpReply>> handler)
        {
            this.handler = handler;
            listener = new TcpListener(IPAddress.Loopback, port);
        }

        public int Port { get { return ((IPEndPoint)listener.LocalEndpoint).Port; } }

        public void Start()
        {
            listener.Start();
            Task.Run(AcceptLoop);
        }

        public void Dispose()
        {
            if (stop.IsCancellationRequested) return;
            stop.Cancel();
            listener.Stop();
            lock (clients)
            {
                foreach (TcpClient c in clients) c.Dispose();
                clients.Clear();
            }
        }

        async Task AcceptLoop()
        {
            while (!stop.IsCancellationRequested)
            {
                TcpClient client;
                try { client = await listener.AcceptTcpClientAsync(stop.Token); }
                catch { return; }
                lock (clients) clients.Add(client);
                _ = Task.Run(() => Serve(client));
            }
        }

        async Task Serve(TcpClient client)
        {
            try
            {
                client.NoDelay = true;
                var reader = new ByteReader(client.GetStream());
                Stream stream = client.GetStream();
                while (!stop.IsCancellationRequested)
                {
                    string line = await reader.ReadLine();
                    if (line == null) return;
                    if (line.Length == 0) continue;                 // stray CRLF between requests
                    string[] parts = line.Split(' ');
                    if (parts.Length < 2) return;
                    string version = parts.Length > 2 ? parts[parts.Length - 1] : "HTTP/1.0";
                    var req = new HttpRequest { Method = parts[0].ToUpperInvariant() };
                    // Everything between method and version is the target: the client does not escape spaces.
                    req.Target = string.Join(" ", parts, 1, Math.Max(1, parts.Length - 2));

                    var headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                    for (string h = await reader.ReadLine(); !string.IsNullOrEmpty(h); h = await reader.ReadLine())
                    {
                        int colon = h.IndexOf(':');
                        if (colon > 0) headers[h.Substring(0, colon).Trim()] = h.Substring(colon + 1).Trim();
                    }

                    string value;
                    if (headers.TryGetValue("Expect", out value) && value.Equals("100-continue", StringComparison.OrdinalIgnoreCase))
                        await Write(stream, "HTTP/1.1 100 Continue\r\n\r\n");
                    byte[] body = new byte[0];
                    if (headers.TryGetValue("Transfer-Encoding", out value) && value.IndexOf("chunked", StringComparison.OrdinalIgnoreCase) >= 0)
                        body = await reader.ReadChunked();
                    else if (headers.TryGetValue("Content-Length", out value))
                        body = await reader.ReadExactly(int.Parse(value));

                    int q = req.Target.IndexOf('?');
                    string path = q < 0 ? req.Target : req.Target.Substring(0, q);
                    if (path.StartsWith("http://", StringComparison.OrdinalIgnoreCase))  // absolute form
                    {
                        int slash = path.IndexOf('/', 7);
                        path = slash < 0 ? "/" : path.Substring(slash);
                    }
                    req.Path = Uri.UnescapeDataString(path);
                    if (q >= 0) HttpRequest.ParseFields(req.Target.Substring(q + 1), req.Query);
                    if (headers.TryGetValue("Content-Type", out value) && value.StartsWith("application/x-www-form-urlencoded", StringComparison.OrdinalIgnoreCase))
                        HttpRequest.ParseFields(Encoding.UTF8.GetString(body), req.Form);
                    else if (value != null && value.StartsWith("multipart/form-data", StringComparison.OrdinalIgnoreCase))
                        HttpRequest.ParseMultipart(value, Encoding.UTF8.GetString(body), req.Form);

                    HttpReply reply;
                    try { reply = await handler(req, stop.Token); }
                    catch (OperationCanceledException) { return; }
                    catch (Exception e) { reply = HttpReply.Text("<error><message>" + WebUtility.HtmlEncode(e.Message) + "</message></error>", "text/xml; charset=utf-8", 500); }

                    bool keepAlive = version == "HTTP/1.1";
                    if (headers.TryGetValue("Connection", out value))
                        keepAlive = value.Equals("keep-alive", StringComparison.OrdinalIgnoreCase);
                    string head = "HTTP/1.1 " + reply.Status + " " + Reason(reply.Status) + "\r\n"
                        + "Content-Type: " + reply.ContentType + "\r\n"
                        + "Content-Length: " + reply.Body.Length + "\r\n"
                        + "Cache-Control: no-store\r\n"
                        + "Connection: " + (keepAlive ? "keep-alive" : "close") + "\r\n\r\n";
                    await Write(stream, head);
                    if (req.Method != "HEAD") await stream.WriteAsync(reply.Body, 0, reply.Body.Length);
                    await stream.FlushAsync();
                    if (!keepAlive) return;
                }
            }
            catch (Exception) { }          // the peer went away or the server stopped
            finally
            {
                lock (clients) clients.Remove(client);
                client.Dispose();
            }
        }

        static Task Write(Stream s, string text)
        {
            byte[] b = Encoding.ASCII.GetBytes(text);
            return s.WriteAsync(b, 0, b.Length);
        }

        static string Reason(int status)
        {
            switch (status)
            {
                case 200: return "OK";
                case 404: return "Not Found";
                case 405: return "Method Not Allowed";
                default: return "Internal Server Error";
            }
        }

        /// <summary>Buffered reads of lines and byte counts from the connection.</summary>
        sealed class ByteReader
        {
            readonly Stream stream;
            readonly byte[] buffer = new byte[8192];
            int pos, len;

            public ByteReader(Stream s) { stream = s; }

            async Task<bool> Fill()
            {
                if (pos < len) return true;
                len = await stream.ReadAsync(buffer, 0, buffer.Length);
                pos = 0;
                return len > 0;
            }

            /// <summary>A line without its CRLF; null at the end of the stream.</summary>
            public async Task<string> ReadLine()
            {
                var line = new List<byte>();
                while (true)
                {
                    if (!await Fill()) return line.Count == 0 ? null : Encoding.UTF8.GetString(line.ToArray());
                    byte b = buffer[pos++];
                    if (b == '\n') break;
                    if (line.Count > 65536) throw new IOException("line too long");
                    line.Add(b);
                }
                if (line.Count > 0 && line[line.Count - 1] == '\r') line.RemoveAt(line.Count - 1);
                return Encoding.UTF8.GetString(line.ToArray());
            }

            public async Task<byte[]> ReadExactly(int count)
            {
                byte[] result = new byte[count];
                for (int done = 0; done < count;)
                {
                    if (!await Fill()) throw new EndOfStreamException();
                    int n = Math.Min(count - done, len - pos);
                    Array.Copy(buffer, pos, result, done, n);
                    pos += n;
                    done += n;
                }
                return result;
            }

            public async Task<byte[]> ReadChunked()
            {
                var body = new MemoryStream();
                while (true)
                {
                    string size = (await ReadLine() ?? "0").Split(';')[0].Trim();
                    int n = Convert.ToInt32(size, 16);
                    if (n == 0) break;
                    byte[] chunk = await ReadExactly(n);
                    body.Write(chunk, 0, n);
                    await ReadLine();
                }
                for (string trailer = await ReadLine(); !string.IsNullOrEmpty(trailer); trailer = await ReadLine()) { }
                return body.ToArray();
            }
        }
    }
}
