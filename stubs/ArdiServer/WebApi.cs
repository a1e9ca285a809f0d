// Working replacement for the ARDI server, written for this project: the web API replies and placeholder images.
//
// Served at / (the data file's default site) and under /s/<site>/. Replies follow docs/ARDI-API.md
// sections 2 and 6: HTTP 200 XML, <error><message>..</message></error> for what the file does not hold.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Linq;

namespace ArdiServerReplacement
{
    public sealed partial class ReplacementServer
    {
        static string Attr(XElement e, string name) { return ServerData.Attr(e, name); }

        Task<HttpReply> HandleWeb(HttpRequest req, CancellationToken token)
        {
            HttpReply reply = WebReply(req);
            Write("web " + req.Method + " " + req.Target + " -> " + reply.Status + " " + reply.Body.Length + " bytes");
            return Task.FromResult(reply);
        }

        HttpReply WebReply(HttpRequest req)
        {
            ServerData d = Data();
            string path = req.Path;
            while (path.Contains("//")) path = path.Replace("//", "/");
            if (path.Length > 1) path = path.TrimEnd('/');
            Site site = d.DefaultSite;
            while (path.StartsWith("/s/", StringComparison.Ordinal))      // site prefix (repeats tolerated)
            {
                int end = path.IndexOf('/', 3);
                string url = end < 0 ? path.Substring(3) : path.Substring(3, end - 3);
                site = d.FindSite(url);
                if (site == null) return Error("Unknown site: " + url, 404);
                path = end < 0 ? "/" : path.Substring(end);
            }
            switch (path)
            {
                case "/api/connect": return Connect(d);
                case "/api/auth": return Auth(d, req);
                case "/api/getconfiguration": return Configuration(site);
                case "/api/getardetails": return CheckCode(d, req) ?? Details(d, site, req);
                case "/api/search": return CheckCode(d, req) ?? Search(site, req);
                case "/api/getmaps": return Maps(site, req);
            }
            if (path.StartsWith("/media/warnings/", StringComparison.Ordinal) && path.EndsWith(".png", StringComparison.Ordinal))
                return WarningImage(d, path.Substring(16, path.Length - 20));
            if (path.StartsWith("/media/maps/", StringComparison.Ordinal))
                return MapImage(d, path.Substring(12));
            return Error("Not found: " + req.Path, 404);
        }

        // ---- /api/connect, /api/auth ----

        HttpReply Connect(ServerData d)
        {
            var x = new XElement("ardi", new XElement("name", d.Name));
            if (d.Version != null) x.Add(new XElement("version", d.Version));
            x.Add(new XElement("auth", d.AuthRequired ? "yes" : "no"),
                new XElement("sites", d.Sites.Select(s => new XElement("site", new XAttribute("url", s.Url), s.Name))),
                new XElement("service", new XAttribute("name", "web"), new XAttribute("port", WebPort)),
                new XElement("service", new XAttribute("name", "data"), new XAttribute("port", DataPort)));
            foreach (var s in d.Settings)
                x.Add(new XElement("setting", new XAttribute("name", s.Key), s.Value));
            return Xml(x);
        }

        HttpReply Auth(ServerData d, HttpRequest req)
        {
            string user = req.Get("username") ?? string.Empty, password;
            if (!d.Users.TryGetValue(user, out password) || password != (req.Get("password") ?? string.Empty))
                return Error("Invalid username or password");
            string code = NewCode();
            lock (authCodes) authCodes[code] = user;
            return Xml(new XElement("auth", new XElement("authcode", code)));
        }

        /// <summary>With auth on, a signed call needs a code from /api/auth whose user is still in the file.</summary>
        HttpReply CheckCode(ServerData d, HttpRequest req)
        {
            if (!d.AuthRequired) return null;
            string user, code = req.Get("apicode") ?? string.Empty;
            lock (authCodes)
                if (authCodes.TryGetValue(code, out user) && d.Users.ContainsKey(user)) return null;
            return Error("Invalid Authentication Code");
        }

        // ---- /api/getconfiguration ----

        static HttpReply Configuration(Site site)
        {
            var properties = new XElement("properties");
            foreach (XElement disp in site.Element.Elements("display"))
            {
                var display = new XElement("display");
                if (Attr(disp, "zero") != null && Attr(disp, "one") != null)
                    display.Add(new XElement("colours", new XAttribute("zero", Attr(disp, "zero")), new XAttribute("one", Attr(disp, "one"))));
                if (Attr(disp, "ring") != null)
                    display.Add(new XElement("vering", new XAttribute("with", Attr(disp, "ring"))));
                properties.Add(new XElement("property", new XAttribute("id", Attr(disp, "property")), display));
            }
            return Xml(new XElement("configuration", properties));
        }

        // ---- /api/getardetails ----

        static HttpReply Details(ServerData d, Site site, HttpRequest req)
        {
            string assetText = req.Get("asset"), tagText = req.Get("artag");
            int number;
            if (assetText != null)
            {
                if (!int.TryParse(assetText.Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out number))
                    return Error("Invalid asset id: " + assetText);
                XElement asset = site.Asset(number);
                if (asset == null) return Error("Asset " + number + " was not found");
                return Xml(new XElement("assets", AssetReply(d, site, asset)));
            }
            if (tagText == null) return Error("Missing asset or artag");
            if (!int.TryParse(tagText.Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out number))
                return Error("Invalid marker number: " + tagText);
            XElement marker;
            if (!site.Markers.TryGetValue(number, out marker)) return Xml(new XElement("assets"));   // unknown marker: none
            if (Attr(marker, "error") != null) return Error(Attr(marker, "error"));
            return Xml(new XElement("assets", Site.MarkerAssets(marker).Select(site.Asset)
                .Where(a => a != null).Select(a => AssetReply(d, site, a))));
        }

        static XElement AssetReply(ServerData d, Site site, XElement a)
        {
            int id = ServerData.Int(a, "id");
            var x = new XElement("asset", new XElement("id", id), new XElement("name", Attr(a, "name")));
            if (Attr(a, "description") != null) x.Add(new XElement("description", Attr(a, "description")));
            x.Add(new XElement("fullname", Site.FullName(a)));
            x.Add(new XElement("properties", a.Elements("property").Select(p => PropertyReply(d, site, id, p))));
            if (a.Elements("secondary").Any())
                x.Add(new XElement("secondaries", a.Elements("secondary").Select(p => PropertyReply(d, site, id, p))));
            x.Add(new XElement("alerts", a.Elements("alert").Select(al => AlertReply(d, site, id, al))));
            if (Attr(a, "isolation") != null) x.Add(new XElement("isolation", new XElement("status", Attr(a, "isolation"))));
            if (Attr(a, "upstreamalerts") != null) x.Add(new XElement("upstreamalerts", Attr(a, "upstreamalerts")));
            XElement relationships = Relationships(site, id);
            if (relationships.HasElements) x.Add(relationships);
            if (a.Elements("media").Any())
                x.Add(new XElement("media", a.Elements("media").Select(m => new XElement("item", new XAttribute("name", Attr(m, "name")), m.Value.Trim()))));
            if (Attr(a, "zeroenergy") != null) x.Add(new XElement("zeroenergy", Attr(a, "zeroenergy")));   // last (ARDI-API O41)
            return x;
        }

        /// <summary>Live types: the element holding the value, then the other children read from attributes.</summary>
        static readonly Dictionary<string, string[]> LiveTypes = new Dictionary<string, string[]>
        {
            { "MEASUREMENT", new[] { "measurement", "units", "places", "min", "max" } },
            { "STATUS", new[] { "state", "off", "on" } },
            { "STATE", new[] { "text" } },
            { "ENUM", new[] { "value", "enum" } },
            { "LOOKUP", new[] { "value", "text" } },     // the live part is <text> (code source:id:text)
        };

        /// <summary>Static types: children read from the attributes of the same name.</summary>
        static readonly Dictionary<string, string[]> StaticTypes = new Dictionary<string, string[]>
        {
            { "TAG", new[] { "text" } }, { "TEXT", new[] { "text" } }, { "DETAIL", new[] { "text" } },
            { "IPADDRESS", new[] { "ipv4" } }, { "URL", new[] { "address" } }, { "WARNINGS", new[] { "warnings" } },
            { "FETCHPAGE", new[] { "url" } }, { "STATUSPAGE", new[] { "state", "text", "url" } },
            { "ARDISTANCE", new[] { "markersize", "distance" } },
        };

        static string PointValue(ServerData d, string code)
        {
            string value;
            return d.Points.TryGetValue(code, out value) ? value : "^";
        }

        static XElement PropertyReply(ServerData d, Site site, int assetId, XElement p)
        {
            string type = (Attr(p, "type") ?? string.Empty).ToUpperInvariant();
            string id = Attr(p, "id");
            var x = new XElement("property", new XAttribute("name", Attr(p, "name") ?? string.Empty), new XAttribute("type", type));
            string[] children;
            if (LiveTypes.TryGetValue(type, out children))
            {
                string cls = Attr(p, "class") ?? "local";
                string source = Attr(p, "source") ?? assetId.ToString(CultureInfo.InvariantCulture);
                x.Add(new XAttribute("class", cls), new XAttribute("source", source));
                if (id != null) x.Add(new XAttribute("id", id));
                int sourceId;
                if (cls != "local" && cls != "overridden")
                    x.Add(new XAttribute("sourcename", Attr(p, "sourcename")
                        ?? (int.TryParse(source, out sourceId) ? site.AssetName(sourceId) : source)));
                foreach (string n in new[] { "group", "quality" })
                    if (Attr(p, n) != null) x.Add(new XAttribute(n, Attr(p, n)));

                // Bound (live) when the file gives a node: the value is the point source:id:node (LOOKUP: source:id:text).
                string node = Attr(p, "node");
                string code = source + ":" + id + ":" + (type == "LOOKUP" ? "text" : node);
                string live = node != null ? PointValue(d, code) : null;
                string valueName = children[0];
                x.Add(new XElement(valueName, node == null ? null : new XAttribute("node", node),
                    type == "LOOKUP" ? Attr(p, "value") ?? string.Empty : live ?? Attr(p, "value") ?? string.Empty));
                foreach (string n in children.Skip(1))
                {
                    string value = type == "LOOKUP" && n == "text" ? live ?? Attr(p, "text") ?? string.Empty : Attr(p, n);
                    if (value != null) x.Add(new XElement(n, value));
                }
                return x;
            }
            if (id != null) x.Add(new XAttribute("id", id));
            if (type == "ASSETREF")
            {
                int target = ServerData.Int(p, "asset");
                x.Add(new XElement("shortname", Attr(p, "shortname") ?? site.AssetName(target)), new XElement("id", target));
            }
            else if (StaticTypes.TryGetValue(type, out children))
            {
                foreach (string n in children)
                    if (Attr(p, n) != null) x.Add(new XElement(n, Attr(p, n)));
            }
            return x;                                       // LOCATION, GPS and unknown types: no children
        }

        static XElement AlertReply(ServerData d, Site site, int assetId, XElement al)
        {
            string origin = Attr(al, "asset");
            string code = (origin ?? assetId.ToString(CultureInfo.InvariantCulture)) + ":-1:" + Attr(al, "id");
            var x = new XElement("alert", new XAttribute("id", Attr(al, "id")), new XAttribute("name", Attr(al, "name")),
                new XAttribute("status", PointValue(d, code)));
            if (origin != null)
            {
                int originId;
                XElement o = int.TryParse(origin, out originId) ? site.Asset(originId) : null;
                x.Add(new XAttribute("asset", origin),
                    new XAttribute("assetern", o == null ? string.Empty : Attr(o, "ern") ?? string.Empty),
                    new XAttribute("assetname", o == null ? "Asset " + origin : Attr(o, "name")));
            }
            return x;
        }

        /// <summary>The site's links seen from one asset: upstream ends first, then downstream ends, per relationship.</summary>
        static XElement Relationships(Site site, int id)
        {
            var all = new XElement("relationships");
            List<XElement> links = site.Element.Elements("link").ToList();
            foreach (XElement kind in site.Element.Elements("relationship"))
            {
                string name = Attr(kind, "name");
                var group = new XElement("relationship", new XAttribute("name", name));
                foreach (string a in new[] { "upname", "downname" })
                    if (Attr(kind, a) != null) group.Add(new XAttribute(a, Attr(kind, a)));
                var mine = links.Where(l => Attr(l, "relationship") == name).ToList();
                foreach (XElement l in mine.Where(l => ServerData.Int(l, "down") == id))
                    group.Add(Link("upstream", site, ServerData.Int(l, "up")));
                foreach (XElement l in mine.Where(l => ServerData.Int(l, "up") == id))
                    group.Add(Link("downstream", site, ServerData.Int(l, "down")));
                if (group.HasElements) all.Add(group);
            }
            return all;
        }

        static XElement Link(string direction, Site site, int id)
        {
            return new XElement("link", new XAttribute("direction", direction), new XAttribute("id", id), new XAttribute("name", site.AssetName(id)));
        }

        // ---- /api/search ----

        static HttpReply Search(Site site, HttpRequest req)
        {
            string q = (req.Get("q") ?? string.Empty).Trim();
            var results = new XElement("results");
            if (q.Length > 0)
                foreach (XElement a in site.Assets.Where(a => (Attr(a, "name") ?? string.Empty).IndexOf(q, StringComparison.OrdinalIgnoreCase) >= 0))
                    results.Add(new XElement("result", new XAttribute("id", Attr(a, "id")), new XAttribute("fullname", Site.FullName(a)), Attr(a, "name")));
            return Xml(results);
        }

        // ---- /api/getmaps and the images ----

        HttpReply Maps(Site site, HttpRequest req)
        {
            if (site.Levels.Count == 0) return Error("Site " + site.Name + " has no maps");
            int id, last;
            if (!int.TryParse(req.Get("id") ?? string.Empty, out id)) return Error("Invalid asset id: " + req.Get("id"));
            XElement asset = site.Asset(id);
            if (asset == null) return Error("Asset " + id + " was not found");
            if (Attr(asset, "x") == null || Attr(asset, "y") == null) return Error("Asset " + id + " is not on a map");
            var x = new XElement("maps", new XElement("bounds",
                new[] { "minx", "miny", "width", "height" }.Select(n => new XAttribute(n, Attr(site.Maps, n) ?? "0"))));
            foreach (XElement level in site.Levels)
                x.Add(new XElement("map", new XAttribute("name", Attr(level, "name")),
                    // The client fetches src from the bare host (port 80): carry this server's port (ARDI-API 1.10).
                    new XAttribute("src", ":" + WebPort + "/media/maps/" + site.Url + "/" + Attr(level, "image")),
                    Attr(level, "current") == "yes" ? new XAttribute("current", "1") : null));
            x.Add(MapAsset(asset));
            XElement lastAsset = int.TryParse(req.Get("asset") ?? string.Empty, out last) && last != id ? site.Asset(last) : null;
            if (lastAsset != null && Attr(lastAsset, "x") != null && Attr(lastAsset, "y") != null) x.Add(MapAsset(lastAsset));
            return Xml(x);
        }

        static XElement MapAsset(XElement a)
        {
            return new XElement("asset", new XAttribute("name", Attr(a, "name")), new XAttribute("id", Attr(a, "id")),
                new XAttribute("x", Attr(a, "x")), new XAttribute("y", Attr(a, "y")), new XAttribute("onlevel", Attr(a, "level") ?? "1"));
        }

        /// <summary>/media/maps/SITE/IMAGE: a blank PNG of the level's pixel size.</summary>
        static HttpReply MapImage(ServerData d, string rest)
        {
            int slash = rest.IndexOf('/');
            Site site = slash < 0 ? null : d.FindSite(rest.Substring(0, slash));
            XElement level = site == null ? null : site.Levels.FirstOrDefault(l => Attr(l, "image") == rest.Substring(slash + 1));
            if (level == null) return HttpReply.Text("No such map image", "text/plain; charset=utf-8", 404);
            int w = Attr(level, "pixelwidth") != null ? ServerData.Int(level, "pixelwidth") : 1024;
            int h = Attr(level, "pixelheight") != null ? ServerData.Int(level, "pixelheight") : 1024;
            // The reply is a solid grey PNG built by Png and cached by size, and the level's own
            // image is never read. A real ARDI server would return the map picture stored for that
            // level.
            return new HttpReply { ContentType = "image/png", Body = Png(w, h, 0xE8, 0xE8, 0xE8) };
        }

        /// <summary>/media/warnings/NAME.png: a blank 64x64 PNG for a name some WARNINGS property lists.</summary>
        static HttpReply WarningImage(ServerData d, string name)
        {
            bool known = d.Sites.SelectMany(s => s.Assets).SelectMany(a => a.Elements("property"))
                .Where(p => (Attr(p, "type") ?? string.Empty).ToUpperInvariant() == "WARNINGS")
                .Any(p => (Attr(p, "warnings") ?? string.Empty).Split('^').Contains(name));
            if (!known) return HttpReply.Text("No such warning", "text/plain; charset=utf-8", 404);
            // Every known warning name gets the same solid amber square. A real ARDI server would
            // return that warning's own icon.
            return new HttpReply { ContentType = "image/png", Body = Png(64, 64, 0xFF, 0xCC, 0x00) };
        }

        static readonly Dictionary<string, byte[]> pngCache = new Dictionary<string, byte[]>();

        /// <summary>A solid-colour 8-bit RGB PNG of the given size.</summary>
        static byte[] Png(int width, int height, byte r, byte g, byte b)
        {
            width = Math.Clamp(width, 1, 8192);
            height = Math.Clamp(height, 1, 8192);
            string key = width + "x" + height + ":" + r + "," + g + "," + b;
            lock (pngCache)
            {
                byte[] cached;
                if (pngCache.TryGetValue(key, out cached)) return cached;
            }
            var pixels = new MemoryStream();
            using (var z = new ZLibStream(pixels, CompressionLevel.Optimal, true))
            {
                byte[] row = new byte[1 + 3 * width];                 // filter byte 0, then RGB triples
                for (int i = 0; i < width; i++) { row[1 + 3 * i] = r; row[2 + 3 * i] = g; row[3 + 3 * i] = b; }
                for (int y = 0; y < height; y++) z.Write(row, 0, row.Length);
            }
            var png = new MemoryStream();
            png.Write(new byte[] { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A }, 0, 8);
            var header = new byte[13];
            BigEndian(header, 0, width);
            BigEndian(header, 4, height);
            header[8] = 8;                                            // bit depth; colour type 2 (RGB)
            header[9] = 2;
            Chunk(png, "IHDR", header);
            Chunk(png, "IDAT", pixels.ToArray());
            Chunk(png, "IEND", new byte[0]);
            byte[] result = png.ToArray();
            lock (pngCache) pngCache[key] = result;
            return result;
        }

        static void Chunk(Stream s, string type, byte[] content)
        {
            byte[] head = new byte[8];
            BigEndian(head, 0, content.Length);
            Encoding.ASCII.GetBytes(type, 0, 4, head, 4);
            s.Write(head, 0, 8);
            s.Write(content, 0, content.Length);
            uint crc = 0xFFFFFFFF;
            foreach (byte x in head.Skip(4).Concat(content))
            {
                crc ^= x;
                for (int k = 0; k < 8; k++) crc = (crc & 1) != 0 ? (crc >> 1) ^ 0xEDB88320 : crc >> 1;
            }
            byte[] tail = new byte[4];
            BigEndian(tail, 0, (int)~crc);
            s.Write(tail, 0, 4);
        }

        static void BigEndian(byte[] b, int at, int value)
        {
            b[at] = (byte)(value >> 24); b[at + 1] = (byte)(value >> 16); b[at + 2] = (byte)(value >> 8); b[at + 3] = (byte)value;
        }
    }
}
