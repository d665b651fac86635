// Stand-in for Microsoft.VisualStudio.WebHost.Server (Visual Studio's development web server):
// serves the files of one folder over HTTP GET on 127.0.0.1 at the port asked for.
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Web;

namespace Microsoft.VisualStudio.WebHost
{
    public class Server
    {
        private readonly int port;
        private readonly string virtualPath;
        private readonly string physicalPath;
        private TcpListener listener;
        private Thread acceptThread;

        public Server(int port, string virtualPath, string physicalPath)
        {
            this.port = port;
            this.virtualPath = "/" + (virtualPath ?? "").Trim('/');
            this.physicalPath = Path.GetFullPath(physicalPath);
        }

        public string RootUrl
        {
            get { return "http://localhost:" + port + (virtualPath == "/" ? "/" : virtualPath + "/"); }
        }

        /// <summary>
        /// Throws SocketException when the port is taken.
        /// </summary>
        public void Start()
        {
            listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            acceptThread = new Thread(acceptLoop) { IsBackground = true, Name = "WebHost " + port };
            acceptThread.Start();
        }

        public void Stop()
        {
            var current = listener;
            listener = null;
            if (current != null)
            {
                current.Stop();
            }
        }

        private void acceptLoop()
        {
            try
            {
                while (listener != null)
                {
                    TcpClient client = listener.AcceptTcpClient();
                    ThreadPool.QueueUserWorkItem(state => serve((TcpClient)state), client);
                }
            }
            catch (SocketException)
            {
                // Stop closes the listener.
            }
            catch (ObjectDisposedException)
            {
            }
        }

        private void serve(TcpClient client)
        {
            using (client)
            using (NetworkStream stream = client.GetStream())
            {
                var reader = new StreamReader(stream, Encoding.ASCII);
                string requestLine = reader.ReadLine();
                while (!string.IsNullOrEmpty(reader.ReadLine()))
                {
                }

                string[] parts = (requestLine ?? "").Split(' ');
                if (parts.Length < 2 || (parts[0] != "GET" && parts[0] != "HEAD"))
                {
                    respond(stream, "405 Method Not Allowed", "text/plain", Encoding.ASCII.GetBytes("Method not allowed"), true);
                    return;
                }

                string file = mapToFile(parts[1]);
                if (file == null)
                {
                    respond(stream, "404 Not Found", "text/plain", Encoding.ASCII.GetBytes("Not found"), true);
                    return;
                }

                respond(stream, "200 OK", MimeMapping.GetMimeMapping(file), File.ReadAllBytes(file), parts[0] == "GET");
            }
        }

        private string mapToFile(string rawUrl)
        {
            string path = HttpUtility.UrlDecode(rawUrl.Split('?')[0]);
            if (!path.StartsWith(virtualPath, StringComparison.OrdinalIgnoreCase))
            {
                return null;
            }

            string relative = path.Substring(virtualPath.Length).TrimStart('/');
            string full = Path.GetFullPath(Path.Combine(physicalPath, relative.Replace('/', Path.DirectorySeparatorChar)));
            if (!full.StartsWith(physicalPath, StringComparison.OrdinalIgnoreCase))
            {
                return null;
            }

            if (Directory.Exists(full))
            {
                full = Path.Combine(full, "index.html");
            }

            return File.Exists(full) ? full : null;
        }

        private static void respond(Stream stream, string status, string contentType, byte[] body, bool withBody)
        {
            string header = "HTTP/1.0 " + status + "\r\nContent-Type: " + contentType + "\r\nContent-Length: " + body.Length + "\r\nConnection: close\r\n\r\n";
            byte[] headerBytes = Encoding.ASCII.GetBytes(header);
            stream.Write(headerBytes, 0, headerBytes.Length);
            if (withBody)
            {
                stream.Write(body, 0, body.Length);
            }
        }
    }
}
