// Stand-in for the Titanium.Web.Proxy package (not served here): the HTTP session, its request and response,
// the CONNECT request and a WebSocket frame decoder. Written from NetworkFilter's callers.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using Titanium.Web.Proxy.Models;

namespace Titanium.Web.Proxy.Http
{
    public class HttpWebClient
    {
        public Request Request { get; }
        /// <summary>Empty (no body) until the origin answers.</summary>
        public Response Response { get; internal set; } = new Response();
        /// <summary>Set for a CONNECT tunnel, null for plain HTTP.</summary>
        public ConnectRequest ConnectRequest { get; internal set; }
        /// <summary>The local address the connection to the origin is made from, if set.</summary>
        public IPEndPoint UpStreamEndPoint { get; set; }

        internal HttpWebClient(Request request) => Request = request;
    }

    public class ConnectRequest
    {
        public TunnelType TunnelType { get; }

        internal ConnectRequest(TunnelType tunnelType) => TunnelType = tunnelType;
    }

    public class HeaderCollection
    {
        private readonly List<KeyValuePair<string, string>> _headers = new List<KeyValuePair<string, string>>();

        internal HeaderCollection(IEnumerable<string> lines)
        {
            foreach (var line in lines.Where(l => l.Contains(':')))
            {
                var colon = line.IndexOf(':');
                _headers.Add(new KeyValuePair<string, string>(line.Substring(0, colon).Trim(), line.Substring(colon + 1).Trim()));
            }
        }

        public bool HeaderExists(string name) => GetFirstValue(name) != null;

        internal string GetFirstValue(string name) =>
            _headers.FirstOrDefault(h => string.Equals(h.Key, name, StringComparison.OrdinalIgnoreCase)).Value;

        /// <summary>The header lines, each ending with CRLF, leaving out the named ones.</summary>
        internal string Without(params string[] names) => string.Concat(_headers
            .Where(h => !names.Contains(h.Key, StringComparer.OrdinalIgnoreCase)).Select(h => $"{h.Key}: {h.Value}\r\n"));
    }

    public class Request
    {
        public string Method { get; }
        public Uri RequestUri { get; }
        public string HttpVersion { get; }
        public HeaderCollection Headers { get; }
        internal long ContentLength { get; }
        internal byte[] Body { get; set; }

        /// <summary>From the start line ("GET http://host/path HTTP/1.1" or "CONNECT host:port HTTP/1.1") and headers.</summary>
        internal Request(string head)
        {
            var lines = head.Split(new[] { "\r\n" }, StringSplitOptions.None);
            var start = lines[0].Split(' ');
            Method = start[0].ToUpperInvariant();
            RequestUri = new Uri(Method == "CONNECT" ? "https://" + start[1] : start[1]);
            HttpVersion = start[2];
            Headers = new HeaderCollection(lines.Skip(1));
            ContentLength = long.TryParse(Headers.GetFirstValue("Content-Length"), out var length) ? length : 0;
        }
    }

    public class Response
    {
        public int StatusCode { get; }
        public HeaderCollection Headers { get; } = new HeaderCollection(new string[0]);
        public string ContentType { get; }
        /// <summary>-1 when the origin did not say.</summary>
        public long ContentLength { get; } = -1;
        public bool HasBody { get; }

        internal Response() { }

        internal Response(string head, string requestMethod)
        {
            var lines = head.Split(new[] { "\r\n" }, StringSplitOptions.None);
            StatusCode = int.Parse(lines[0].Split(' ')[1]);
            Headers = new HeaderCollection(lines.Skip(1));
            ContentType = Headers.GetFirstValue("Content-Type");
            ContentLength = long.TryParse(Headers.GetFirstValue("Content-Length"), out var length) ? length : -1;
            HasBody = requestMethod != "HEAD" && StatusCode >= 200 && StatusCode != 204 && StatusCode != 304 && ContentLength != 0;
        }
    }

    public enum WebsocketOpCode
    {
        Continuation = 0,
        Text = 1,
        Binary = 2,
        ConnectionClose = 8,
        Ping = 9,
        Pong = 10
    }

    public class WebSocketFrame
    {
        public bool IsFinal { get; }
        public WebsocketOpCode OpCode { get; }
        public byte[] Data { get; }

        internal WebSocketFrame(bool isFinal, WebsocketOpCode opCode, byte[] data)
        {
            IsFinal = isFinal;
            OpCode = opCode;
            Data = data;
        }
    }

    /// <summary>Splits a WebSocket byte stream into frames (unmasking client frames); keeps a partial frame for the next call.</summary>
    public class WebSocketDecoder
    {
        private readonly List<byte> _pending = new List<byte>();

        public IEnumerable<WebSocketFrame> Decode(byte[] buffer, int offset, int count)
        {
            _pending.AddRange(new ArraySegment<byte>(buffer, offset, count));
            var frames = new List<WebSocketFrame>();
            while (_pending.Count >= 2)
            {
                var b = _pending.ToArray();
                long length = b[1] & 0x7f;
                var pos = 2;
                if (length == 126) { if (b.Length < 4) break; length = b[2] << 8 | b[3]; pos = 4; }
                else if (length == 127) { if (b.Length < 10) break; length = 0; for (; pos < 10; pos++) length = length << 8 | b[pos]; }
                var mask = (b[1] & 0x80) != 0 ? pos : -1;
                if (mask >= 0) pos += 4;
                if (b.Length < pos + length) break;
                var data = new byte[length];
                for (var i = 0; i < length; i++) data[i] = (byte)(b[pos + i] ^ (mask >= 0 ? b[mask + i % 4] : 0));
                frames.Add(new WebSocketFrame((b[0] & 0x80) != 0, (WebsocketOpCode)(b[0] & 0x0f), data));
                _pending.RemoveRange(0, pos + (int)length);
            }
            return frames;
        }
    }
}
