// Stand-in for the game's servers: a small HTTP/1.1 listener on 127.0.0.1 that the check-login and update hosts share.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace GameServerStandIn
{
    /// <summary>
    /// One HTTP request as read from the socket: method, path (without the query), query, headers, body and
    /// the caller's address.
    /// </summary>
    public class HttpRequest
    {
        public string Method;
        public string Path;
        public string Query;
        public Dictionary<string, string> Headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        public byte[] Body;
        public string RemoteAddress;

        public string BodyText { get { return Body == null ? string.Empty : Encoding.UTF8.GetString(Body); } }
    }

    public class HttpResponse
    {
        public int Status = 200;
        public string ContentType = "text/plain; charset=utf-8";
        public byte[] Body = new byte[0];

        public static HttpResponse Text(int status, string text, string contentType)
        {
            return new HttpResponse { Status = status, ContentType = contentType, Body = Encoding.UTF8.GetBytes(text) };
        }
    }

    /// <summary>
    /// Accepts connections on 127.0.0.1:port (0 picks a free port), answers one request per connection
    /// ("Connection: close") with what the handler returns.
    /// </summary>
    public class HttpHost
    {
        private readonly Func<HttpRequest, HttpResponse> mHandler;
        private readonly string mName;
        private TcpListener mListener;
        private Thread mAcceptThread;
        private volatile bool mRunning;

        public int Port { get; private set; }

        public HttpHost(string name, Func<HttpRequest, HttpResponse> handler)
        {
            mName = name;
            mHandler = handler;
        }

        public void Start(int port)
        {
            mListener = new TcpListener(IPAddress.Loopback, port);
            mListener.Start();
            Port = ((IPEndPoint)mListener.LocalEndpoint).Port;
            mRunning = true;
            mAcceptThread = new Thread(AcceptLoop) { IsBackground = true, Name = mName };
            mAcceptThread.Start();
        }

        public void Stop()
        {
            mRunning = false;
            if (mListener != null)
            {
                mListener.Stop();
            }
        }

        private void AcceptLoop()
        {
            while (mRunning)
            {
                TcpClient client;
                try
                {
                    client = mListener.AcceptTcpClient();
                }
                catch (Exception)
                {
                    return;
                }
                ThreadPool.QueueUserWorkItem(delegate { Serve(client); });
            }
        }

        private void Serve(TcpClient client)
        {
            try
            {
                using (client)
                {
                    NetworkStream stream = client.GetStream();
                    HttpRequest request = Read(stream);
                    if (request == null)
                    {
                        return;
                    }
                    request.RemoteAddress = ((IPEndPoint)client.Client.RemoteEndPoint).Address.ToString();
                    HttpResponse response;
                    try
                    {
                        response = mHandler(request);
                    }
                    catch (Exception e)
                    {
                        Console.WriteLine("[{0}] {1} {2} failed: {3}", mName, request.Method, request.Path, e);
                        response = HttpResponse.Text(500, e.Message, "text/plain");
                    }
                    Console.WriteLine("[{0}] {1} {2} -> {3}", mName, request.Method, request.Path, response.Status);
                    Write(stream, request.Method == "HEAD", response);
                }
            }
            catch (Exception e)
            {
                Console.WriteLine("[{0}] connection error: {1}", mName, e.Message);
            }
        }

        private static HttpRequest Read(NetworkStream stream)
        {
            // Headers end at the first empty line; the body follows, Content-Length bytes long.
            var head = new MemoryStream();
            while (true)
            {
                int b = stream.ReadByte();
                if (b < 0)
                {
                    return null;
                }
                head.WriteByte((byte)b);
                byte[] h = head.GetBuffer();
                long n = head.Length;
                if (n >= 4 && h[n - 4] == '\r' && h[n - 3] == '\n' && h[n - 2] == '\r' && h[n - 1] == '\n')
                {
                    break;
                }
            }
            string[] lines = Encoding.ASCII.GetString(head.ToArray()).Split(new[] { "\r\n" }, StringSplitOptions.None);
            string[] first = lines[0].Split(' ');
            if (first.Length < 2)
            {
                return null;
            }
            var request = new HttpRequest { Method = first[0].ToUpperInvariant() };
            string target = first[1];
            int q = target.IndexOf('?');
            request.Path = Uri.UnescapeDataString(q >= 0 ? target.Substring(0, q) : target);
            request.Query = q >= 0 ? target.Substring(q + 1) : string.Empty;
            for (int i = 1; i < lines.Length; i++)
            {
                int colon = lines[i].IndexOf(':');
                if (colon > 0)
                {
                    request.Headers[lines[i].Substring(0, colon).Trim()] = lines[i].Substring(colon + 1).Trim();
                }
            }
            string lengthText;
            int length = 0;
            if (request.Headers.TryGetValue("Content-Length", out lengthText))
            {
                // A missing or unparsable Content-Length leaves the length at 0, so a body sent
                // with chunked Transfer-Encoding, which HTTP/1.1 allows in place of
                // Content-Length, is not read and the request gets an empty body.
                int.TryParse(lengthText, out length);
            }
            request.Body = new byte[length];
            int read = 0;
            while (read < length)
            {
                int n = stream.Read(request.Body, read, length - read);
                if (n <= 0)
                {
                    break;
                }
                read += n;
            }
            return request;
        }

        private static void Write(NetworkStream stream, bool headOnly, HttpResponse response)
        {
            // Only 200, 404 and 400 get their standard reason phrases. Every other status gets the
            // phrase "Error", so a handler exception goes out as "500 Error", where HTTP/1.1 names
            // 500 "Internal Server Error".
            string reason = response.Status == 200 ? "OK" : response.Status == 404 ? "Not Found" : response.Status == 400 ? "Bad Request" : "Error";
            string header = string.Format("HTTP/1.1 {0} {1}\r\nContent-Type: {2}\r\nContent-Length: {3}\r\nConnection: close\r\n\r\n",
                response.Status, reason, response.ContentType, response.Body.Length);
            byte[] headerBytes = Encoding.ASCII.GetBytes(header);
            stream.Write(headerBytes, 0, headerBytes.Length);
            if (!headOnly)
            {
                stream.Write(response.Body, 0, response.Body.Length);
            }
            stream.Flush();
        }
    }
}
