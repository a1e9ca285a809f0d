// Working replacement for the ARDI server, written for this project: the data file's model and reader.
//
// The data file (site.xml) is plain XML; its comment header describes every element. Asset, property,
// alert and media elements are kept as the file's XElements (attribute bags) and turned into replies
// by WebApi.cs; everything else is read into the small classes below.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;

namespace ArdiServerReplacement
{
    /// <summary>One reading of the data file: server settings, users and sites.</summary>
    sealed class ServerData
    {
        public string Name;
        public string Version;                    // null: no <version> in the connect reply
        public bool AuthRequired;
        public int SubscriberLimit = int.MaxValue;
        public double SubscriptionTimeout = 5;    // seconds an unpolled subscription lives
        public double UpdateWait = 1;             // seconds an /update waits for a change (long poll)
        public readonly List<KeyValuePair<string, string>> Settings = new List<KeyValuePair<string, string>>();
        public readonly Dictionary<string, string> Users = new Dictionary<string, string>();
        public readonly List<Site> Sites = new List<Site>();
        public Site DefaultSite;
        /// <summary>Live point values of all sites by code (the data service is one for the server).</summary>
        public readonly Dictionary<string, string> Points = new Dictionary<string, string>(StringComparer.Ordinal);

        public Site FindSite(string url)
        {
            return Sites.FirstOrDefault(s => s.Url == url);
        }

        public static ServerData Load(string path)
        {
            XElement root = XDocument.Load(path).Root;
            var d = new ServerData();
            d.Name = Attr(root, "name") ?? "ARDI Server";
            d.Version = Attr(root, "version");
            d.AuthRequired = Attr(root, "auth") != "no";
            if (Attr(root, "subscriberlimit") != null) d.SubscriberLimit = Int(root, "subscriberlimit");
            if (Attr(root, "subscriptiontimeout") != null) d.SubscriptionTimeout = Num(root, "subscriptiontimeout");
            if (Attr(root, "updatewait") != null) d.UpdateWait = Num(root, "updatewait");
            foreach (XElement s in root.Elements("setting"))
                d.Settings.Add(new KeyValuePair<string, string>(Attr(s, "name"), s.Value));
            foreach (XElement u in root.Elements("user"))
                d.Users[Attr(u, "name")] = Attr(u, "password") ?? string.Empty;
            foreach (XElement s in root.Elements("site"))
            {
                var site = new Site(s);
                d.Sites.Add(site);
                if (Attr(s, "default") == "yes" && d.DefaultSite == null) d.DefaultSite = site;
                foreach (var p in site.Points)
                    if (!d.Points.ContainsKey(p.Key)) d.Points.Add(p.Key, p.Value);
            }
            if (d.Sites.Count == 0) throw new FormatException("the data file has no <site>");
            if (d.DefaultSite == null) d.DefaultSite = d.Sites[0];
            return d;
        }

        public static string Attr(XElement e, string name)
        {
            XAttribute a = e.Attribute(name);
            return a == null ? null : a.Value;
        }

        public static int Int(XElement e, string name)
        {
            return int.Parse(Attr(e, name), NumberStyles.Integer, CultureInfo.InvariantCulture);
        }

        public static double Num(XElement e, string name)
        {
            return double.Parse(Attr(e, name), NumberStyles.Float, CultureInfo.InvariantCulture);
        }
    }

    /// <summary>A site: its assets, markers, relationships, maps, display settings and live points.</summary>
    sealed class Site
    {
        public readonly string Url, Name;
        public readonly XElement Element;
        public readonly List<XElement> Assets = new List<XElement>();
        readonly Dictionary<int, XElement> assetsById = new Dictionary<int, XElement>();
        public readonly Dictionary<int, XElement> Markers = new Dictionary<int, XElement>();
        public readonly Dictionary<string, string> Points = new Dictionary<string, string>(StringComparer.Ordinal);
        public readonly XElement Maps;                     // null: the site has no maps
        public readonly List<XElement> Levels = new List<XElement>();

        public Site(XElement e)
        {
            Element = e;
            Url = ServerData.Attr(e, "url");
            Name = ServerData.Attr(e, "name") ?? Url;
            if (string.IsNullOrEmpty(Url)) throw new FormatException("a <site> has no url");
            foreach (XElement a in e.Elements("asset"))
            {
                int id = ServerData.Int(a, "id");
                if (assetsById.ContainsKey(id)) throw new FormatException("asset " + id + " twice in site " + Url);
                assetsById.Add(id, a);
                Assets.Add(a);
            }
            foreach (XElement m in e.Elements("marker"))
                Markers[ServerData.Int(m, "tag")] = m;
            foreach (XElement p in e.Elements("points").Elements("point"))
                Points[ServerData.Attr(p, "code")] = ServerData.Attr(p, "value") ?? string.Empty;
            Maps = e.Element("maps");
            if (Maps != null) Levels.AddRange(Maps.Elements("level"));
        }

        public XElement Asset(int id)
        {
            XElement a;
            return assetsById.TryGetValue(id, out a) ? a : null;
        }

        public string AssetName(int id)
        {
            XElement a = Asset(id);
            return a == null ? "Asset " + id : ServerData.Attr(a, "name");
        }

        /// <summary>Location path and name, the form the client cuts the name off again.</summary>
        public static string FullName(XElement asset)
        {
            string location = ServerData.Attr(asset, "location");
            string name = ServerData.Attr(asset, "name") ?? string.Empty;
            return string.IsNullOrEmpty(location) ? name : location + " " + name;
        }

        /// <summary>The asset ids a marker stands for ("101 102", commas allowed).</summary>
        public static IEnumerable<int> MarkerAssets(XElement marker)
        {
            string list = ServerData.Attr(marker, "assets") ?? string.Empty;
            foreach (string s in list.Split(new[] { ' ', ',' }, StringSplitOptions.RemoveEmptyEntries))
                yield return int.Parse(s, CultureInfo.InvariantCulture);
        }
    }
}
