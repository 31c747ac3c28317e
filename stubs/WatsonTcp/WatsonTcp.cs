// Stands in for the WatsonTcp package: a message server and client over TLS (SslStream with the given .pfx),
// with connection and message events and SendAndWait answered by the other side's SyncRequestReceived callback.
// Framing: 1 byte kind (0 message, 1 sync request, 2 sync response), 4 bytes id, 4 bytes length, the data.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Authentication;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace WatsonTcp
{
    public class WatsonTcpSettings
    {
        public bool AcceptInvalidCertificates { get; set; }
        public bool MutuallyAuthenticate { get; set; }
    }

    public class WatsonTcpCallbacks
    {
        public Func<SyncRequest, SyncResponse> SyncRequestReceived { get; set; }
    }

    public class WatsonTcpServerEvents
    {
        public event EventHandler<ConnectionEventArgs> ClientConnected;
        public event EventHandler<DisconnectionEventArgs> ClientDisconnected;
        public event EventHandler<MessageReceivedEventArgs> MessageReceived;
        internal void Connected(object sender, string ipPort) => ClientConnected?.Invoke(sender, new ConnectionEventArgs { IpPort = ipPort });
        internal void Disconnected(object sender, string ipPort, DisconnectReason reason) => ClientDisconnected?.Invoke(sender, new DisconnectionEventArgs { IpPort = ipPort, Reason = reason });
        internal void Message(object sender, string ipPort, byte[] data) => MessageReceived?.Invoke(sender, new MessageReceivedEventArgs { IpPort = ipPort, Data = data });
    }

    public class WatsonTcpClientEvents
    {
        public event EventHandler<ConnectionEventArgs> ServerConnected;
        public event EventHandler<DisconnectionEventArgs> ServerDisconnected;
        public event EventHandler<MessageReceivedEventArgs> MessageReceived;
        internal void Connected(object sender, string ipPort) => ServerConnected?.Invoke(sender, new ConnectionEventArgs { IpPort = ipPort });
        internal void Disconnected(object sender, string ipPort, DisconnectReason reason) => ServerDisconnected?.Invoke(sender, new DisconnectionEventArgs { IpPort = ipPort, Reason = reason });
        internal void Message(object sender, string ipPort, byte[] data) => MessageReceived?.Invoke(sender, new MessageReceivedEventArgs { IpPort = ipPort, Data = data });
    }

    public enum DisconnectReason { Normal, Shutdown }

    public class ConnectionEventArgs : EventArgs
    {
        public string IpPort { get; internal set; }
        public override string ToString() => IpPort;
    }

    public class DisconnectionEventArgs : ConnectionEventArgs
    {
        public DisconnectReason Reason { get; internal set; }
    }

    public class MessageReceivedEventArgs : EventArgs
    {
        public string IpPort { get; internal set; }
        public byte[] Data { get; internal set; }
    }

    public class SyncRequest
    {
        internal int Id;
        public byte[] Data { get; internal set; }
    }

    public class SyncResponse
    {
        internal readonly int Id;
        public byte[] Data { get; }

        public SyncResponse(SyncRequest request, string data)
        {
            Id = request.Id;
            Data = Encoding.UTF8.GetBytes(data ?? string.Empty);
        }

        internal SyncResponse(int id, byte[] data)
        {
            Id = id;
            Data = data;
        }
    }

    /// <summary>One TLS connection: reads frames on its own thread, answers sync requests, completes waits.</summary>
    internal class Connection
    {
        private readonly SslStream _ssl;
        private readonly object _writeLock = new object();
        private readonly ConcurrentDictionary<int, TaskCompletionSource<SyncResponse>> _waits = new ConcurrentDictionary<int, TaskCompletionSource<SyncResponse>>();
        private int _nextId;
        public readonly string IpPort;
        public volatile bool Open = true;

        public Connection(SslStream ssl, string ipPort)
        {
            _ssl = ssl;
            IpPort = ipPort;
        }

        public static RemoteCertificateValidationCallback Validation(WatsonTcpSettings settings) =>
            (sender, certificate, chain, errors) => settings.AcceptInvalidCertificates || errors == SslPolicyErrors.None;

        public void Run(WatsonTcpCallbacks callbacks, Action<byte[]> message, Action closed)
        {
            new Thread(() =>
            {
                try
                {
                    while (true)
                    {
                        var head = ReadExactly(9);
                        if (head == null)
                            break;
                        int id = BitConverter.ToInt32(head, 1), kind = head[0];
                        var data = ReadExactly(BitConverter.ToInt32(head, 5)) ?? throw new EndOfStreamException();
                        if (kind == 0)
                            message(data);
                        else if (kind == 1)
                            Task.Run(() => Write(2, id, callbacks.SyncRequestReceived?.Invoke(new SyncRequest { Id = id, Data = data })?.Data ?? new byte[0]));
                        else if (_waits.TryRemove(id, out var wait))
                            wait.TrySetResult(new SyncResponse(id, data));
                    }
                }
                catch (Exception) { }
                Close();
                closed();
            }) { IsBackground = true }.Start();
        }

        public SyncResponse SendAndWait(int timeoutMs, byte[] data)
        {
            var id = Interlocked.Increment(ref _nextId);
            var wait = _waits[id] = new TaskCompletionSource<SyncResponse>();
            Write(1, id, data);
            if (!wait.Task.Wait(timeoutMs))
            {
                _waits.TryRemove(id, out _);
                throw new TimeoutException("No answer within " + timeoutMs + " ms");
            }
            return wait.Task.Result;
        }

        private void Write(byte kind, int id, byte[] data)
        {
            var frame = new byte[9 + data.Length];
            frame[0] = kind;
            BitConverter.GetBytes(id).CopyTo(frame, 1);
            BitConverter.GetBytes(data.Length).CopyTo(frame, 5);
            data.CopyTo(frame, 9);
            lock (_writeLock)
            {
                _ssl.Write(frame);
                _ssl.Flush();
            }
        }

        private byte[] ReadExactly(int count)
        {
            var buffer = new byte[count];
            for (int read = 0, n; read < count; read += n)
                if ((n = _ssl.Read(buffer, read, count - read)) == 0)
                    return null;
            return buffer;
        }

        public void Close()
        {
            Open = false;
            _ssl.Close();
        }
    }

    public class WatsonTcpServer
    {
        private readonly TcpListener _listener;
        private readonly X509Certificate2 _certificate;
        private readonly ConcurrentDictionary<string, Connection> _clients = new ConcurrentDictionary<string, Connection>();
        private volatile bool _stopping;
        public WatsonTcpSettings Settings { get; } = new WatsonTcpSettings();
        public WatsonTcpServerEvents Events { get; } = new WatsonTcpServerEvents();
        public WatsonTcpCallbacks Callbacks { get; } = new WatsonTcpCallbacks();

        public WatsonTcpServer(string listenerIp, int listenerPort, string pfxCertFile, string pfxCertPassword)
        {
            _listener = new TcpListener(IPAddress.Parse(listenerIp), listenerPort);
            _certificate = new X509Certificate2(pfxCertFile, pfxCertPassword);
        }

        public void Start()
        {
            _listener.Start();
            new Thread(Accept) { IsBackground = true }.Start();
        }

        public void Stop()
        {
            _stopping = true;
            _listener.Stop();
            foreach (var client in _clients.Values)
                client.Close();
        }

        private void Accept()
        {
            while (!_stopping)
            {
                TcpClient tcp;
                try { tcp = _listener.AcceptTcpClient(); } catch (Exception) { return; }
                Task.Run(() =>
                {
                    try
                    {
                        var ssl = new SslStream(tcp.GetStream(), false, Connection.Validation(Settings));
                        ssl.AuthenticateAsServer(_certificate, Settings.MutuallyAuthenticate, SslProtocols.Tls12, false);
                        var connection = _clients[tcp.Client.RemoteEndPoint.ToString()] = new Connection(ssl, tcp.Client.RemoteEndPoint.ToString());
                        Events.Connected(this, connection.IpPort);
                        connection.Run(Callbacks, data => Events.Message(this, connection.IpPort, data), () =>
                        {
                            _clients.TryRemove(connection.IpPort, out _);
                            Events.Disconnected(this, connection.IpPort, _stopping ? DisconnectReason.Shutdown : DisconnectReason.Normal);
                        });
                    }
                    catch (Exception)
                    {
                        tcp.Close();
                    }
                });
            }
        }
    }

    public class WatsonTcpClient
    {
        private readonly string _serverIp;
        private readonly int _serverPort;
        private readonly X509Certificate2 _certificate;
        private Connection _connection;
        public WatsonTcpSettings Settings { get; } = new WatsonTcpSettings();
        public WatsonTcpClientEvents Events { get; } = new WatsonTcpClientEvents();
        public WatsonTcpCallbacks Callbacks { get; } = new WatsonTcpCallbacks();
        public bool Connected => _connection != null && _connection.Open;

        public WatsonTcpClient(string serverIp, int serverPort, string pfxCertFile, string pfxCertPassword)
        {
            _serverIp = serverIp;
            _serverPort = serverPort;
            _certificate = new X509Certificate2(pfxCertFile, pfxCertPassword);
        }

        public void Connect()
        {
            var tcp = new TcpClient(_serverIp, _serverPort);
            var ssl = new SslStream(tcp.GetStream(), false, Connection.Validation(Settings));
            ssl.AuthenticateAsClient(_serverIp, new X509CertificateCollection { _certificate }, SslProtocols.Tls12, false);
            _connection = new Connection(ssl, _serverIp + ":" + _serverPort);
            _connection.Run(Callbacks, data => Events.Message(this, _connection.IpPort, data), () => Events.Disconnected(this, _connection.IpPort, DisconnectReason.Normal));
            Events.Connected(this, _connection.IpPort);
        }

        public SyncResponse SendAndWait(int timeoutMs, string data, Dictionary<object, object> metadata)
        {
            if (!Connected)
                throw new IOException("Not connected");
            return _connection.SendAndWait(timeoutMs, Encoding.UTF8.GetBytes(data));
        }
    }
}
