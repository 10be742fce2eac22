// Replaces the two web services the app calls, Google's geocoding and elevation XML APIs, with a small HTTP server
// on loopback that answers from its places file (places.txt). The app reaches it through the http_proxy setting,
// so its URLs stay as written: the request line carries the full URL.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security;
using System.Text;
using System.Threading;

namespace MapsApi
{
    /// <summary>
    /// Each connection is read only for its request line and headers, then answered with 200 OK and
    /// closed, on a pool thread of its own. Geocoding searches only the places file's names for the
    /// address as a substring and gives at most the first hit, where Google's service geocodes the
    /// address itself. Elevation takes exactly one latitude,longitude pair and gives the nearest
    /// listed place's height, where the real service accepts several pairs separated by pipes.
    /// </summary>
    public sealed class MapsServer
    {
        readonly TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
        readonly List<(string Name, double Latitude, double Longitude, double Elevation)> places;

        MapsServer()
        {
            using (var reader = new StreamReader(typeof(MapsServer).Assembly.GetManifestResourceStream("places.txt")))
            {
                places = reader.ReadToEnd().Split('\n').Where(l => l.Trim().Length > 0 && !l.StartsWith("#"))
                    .Select(l => l.Split(';')).Select(f => (f[0].Trim(), Number(f[1]), Number(f[2]), Number(f[3]))).ToList();
            }
        }

        public string ProxyUrl => "http://127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port;

        public static MapsServer Start()
        {
            var server = new MapsServer();
            server.listener.Start();
            new Thread(server.Serve) { IsBackground = true }.Start();
            return server;
        }

        void Serve()
        {
            while (true)
            {
                var client = listener.AcceptTcpClient();
                ThreadPool.QueueUserWorkItem(_ =>
                {
                    using (client)
                    {
                        var stream = client.GetStream();
                        var reader = new StreamReader(stream);
                        string request = reader.ReadLine() ?? "";
                        while (!string.IsNullOrEmpty(reader.ReadLine()))
                        {
                        }
                        var url = new Uri(request.Split(' ').ElementAtOrDefault(1) ?? "http://localhost/", UriKind.Absolute);
                        string body = Answer(url.AbsolutePath, Query(url.Query));
                        var bytes = Encoding.UTF8.GetBytes(body);
                        var head = Encoding.ASCII.GetBytes("HTTP/1.1 200 OK\r\nContent-Type: text/xml; charset=UTF-8\r\nContent-Length: "
                            + bytes.Length + "\r\nConnection: close\r\n\r\n");
                        stream.Write(head, 0, head.Length);
                        stream.Write(bytes, 0, bytes.Length);
                    }
                });
            }
        }

        // geocode: the first place whose name holds the address, ignoring case; elevation: that of the nearest place.
        // Laid out one element a line, as the real services answer.
        string Answer(string path, Dictionary<string, string> query)
        {
            if (path == "/maps/api/geocode/xml")
            {
                string address = query.TryGetValue("address", out var a) ? a.Trim() : "";
                var place = places.FirstOrDefault(p => address.Length > 0 && p.Name.IndexOf(address, StringComparison.OrdinalIgnoreCase) >= 0);
                return place.Name == null ? "<GeocodeResponse>\n <status>ZERO_RESULTS</status>\n</GeocodeResponse>\n"
                    : "<GeocodeResponse>\n <status>OK</status>\n <result>\n  <formatted_address>" + SecurityElement.Escape(place.Name) + "</formatted_address>\n  <geometry>\n   <location>\n    <lat>"
                        + Text(place.Latitude) + "</lat>\n    <lng>" + Text(place.Longitude) + "</lng>\n   </location>\n  </geometry>\n </result>\n</GeocodeResponse>\n";
            }
            if (path == "/maps/api/elevation/xml" && query.TryGetValue("locations", out var locations) && locations.Split(',').Length == 2)
            {
                double lat = Number(locations.Split(',')[0]), lon = Number(locations.Split(',')[1]);
                var place = places.OrderBy(p => Math.Pow(p.Latitude - lat, 2) + Math.Pow((p.Longitude - lon) * Math.Cos(lat * Math.PI / 180), 2)).First();
                return "<ElevationResponse>\n <status>OK</status>\n <result>\n  <location>\n   <lat>" + Text(lat) + "</lat>\n   <lng>" + Text(lon) + "</lng>\n  </location>\n  <elevation>"
                    + Text(place.Elevation) + "</elevation>\n </result>\n</ElevationResponse>\n";
            }
            // The real services wrap this status in a GeocodeResponse or ElevationResponse root;
            // here it stands bare.
            return "<status>INVALID_REQUEST</status>\n";
        }

        static Dictionary<string, string> Query(string query)
        {
            return query.TrimStart('?').Split('&').Select(p => p.Split(new[] { '=' }, 2)).Where(p => p.Length == 2)
                .ToDictionary(p => p[0], p => Uri.UnescapeDataString(p[1].Replace('+', ' ')));
        }

        static double Number(string text) => double.Parse(text.Trim(), CultureInfo.InvariantCulture);

        static string Text(double value) => value.ToString(CultureInfo.InvariantCulture);
    }
}
