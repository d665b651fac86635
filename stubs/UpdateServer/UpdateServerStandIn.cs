// Stand-in for the maker's update server, which is not rebuilt. It listens on 127.0.0.1 and
// serves the calls that the program's PackageManager makes:
//   POST MethodName=GetUpdatesAvailable  the UpdatePackageSharedInfo of each update package
//                                        (*.avupdate, made by UpdatePackager.PackageUpdate) in
//                                        its folder that names the asked productID
//   POST MethodName=GetDownloadLink_v2   GetDownloadLinkResponse/GetDownloadLinkResult: the
//                                        address of the package with the asked packageID
//   GET  /packages/<file>                the package file itself
// A package's details are read from the package as UpdatePackager.ExtractUpdatePackageDetails
// reads them (the XML details entry of the password-protected zip). The folder is read again on
// every call. Listing all of a product's packages is the server's part: the program itself
// hides what is installed and refuses what was released after its maintenance date.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Web;
using System.Xml;
using Ionic.Zip;

namespace UpdateServer
{
    public class UpdateServerStandIn : IDisposable
    {
        // UpdatePackager's own constants for its package files.
        private const string PACKAGE_FILE_EXTENSION = ".avupdate";
        private const string PACKAGE_PASSWORD = "PACKAGE_PASSWORD_PLACEHOLDER";
        private const string XML_PACKAGE_DETAILS_FILENAME = "_____PackageDetails_____.XML";
        private const string PACKAGES_PATH = "/packages/";

        private readonly HttpListener listener = new HttpListener();
        private readonly string packagesFolder;
        private readonly int port;
        private Thread listenThread;

        /// <summary>
        /// A stand-in for the packages in the folder, on a free port of 127.0.0.1.
        /// </summary>
        public UpdateServerStandIn(string packagesFolder) : this(packagesFolder, 0)
        {
        }

        /// <summary>
        /// A stand-in for the packages in the folder, on the given port of 127.0.0.1.
        /// </summary>
        public UpdateServerStandIn(string packagesFolder, int port)
        {
            this.packagesFolder = Path.GetFullPath(packagesFolder);
            this.port = port;
        }

        /// <summary>
        /// The address to put in the program's UpdateServerAddress setting, without a trailing slash.
        /// </summary>
        public string BaseUrl { get; private set; }

        public void Start()
        {
            var listenPort = port;
            if (listenPort == 0)
            {
                var probe = new TcpListener(IPAddress.Loopback, 0);
                probe.Start();
                listenPort = ((IPEndPoint)probe.LocalEndpoint).Port;
                probe.Stop();
            }

            BaseUrl = "http://127.0.0.1:" + listenPort;
            listener.Prefixes.Add(BaseUrl + "/");
            listener.Start();
            listenThread = new Thread(listen) { IsBackground = true, Name = "UpdateServerStandIn" };
            listenThread.Start();
        }

        private void listen()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = listener.GetContext();
                }
                catch (Exception)
                {
                    return;
                }
                try
                {
                    handle(context);
                }
                catch (Exception ex)
                {
                    respond(context, 500, "text/plain", Encoding.UTF8.GetBytes(ex.Message));
                }
            }
        }

        private void handle(HttpListenerContext context)
        {
            var request = context.Request;
            if (request.HttpMethod == "GET" && request.Url.AbsolutePath.StartsWith(PACKAGES_PATH))
            {
                var fileName = Uri.UnescapeDataString(request.Url.AbsolutePath.Substring(PACKAGES_PATH.Length));
                foreach (var packageFile in Directory.GetFiles(packagesFolder, "*" + PACKAGE_FILE_EXTENSION))
                {
                    if (Path.GetFileName(packageFile) == fileName)
                    {
                        respond(context, 200, "application/octet-stream", File.ReadAllBytes(packageFile));
                        return;
                    }
                }
                respond(context, 404, "text/plain", Encoding.UTF8.GetBytes("No such package"));
                return;
            }
            if (request.HttpMethod != "POST")
            {
                respond(context, 404, "text/plain", Encoding.UTF8.GetBytes("No such page"));
                return;
            }

            string body;
            using (var reader = new StreamReader(request.InputStream))
            {
                body = reader.ReadToEnd();
            }
            var form = HttpUtility.ParseQueryString(body);
            switch (form["MethodName"])
            {
                case "GetUpdatesAvailable":
                    respondXml(context, writer => writeUpdatesAvailable(writer, form["productID"]));
                    return;
                case "GetDownloadLink_v2":
                    var packageFile = findPackageFile(form["packageID"]);
                    if (packageFile == null)
                    {
                        respond(context, 404, "text/plain", Encoding.UTF8.GetBytes("No such package"));
                        return;
                    }
                    respondXml(context, writer =>
                    {
                        writer.WriteStartElement("GetDownloadLinkResponse");
                        writer.WriteElementString("GetDownloadLinkResult", BaseUrl + PACKAGES_PATH + Uri.EscapeDataString(Path.GetFileName(packageFile)));
                        writer.WriteEndElement();
                    });
                    return;
                default:
                    respond(context, 400, "text/plain", Encoding.UTF8.GetBytes("Unknown MethodName"));
                    return;
            }
        }

        private void writeUpdatesAvailable(XmlWriter writer, string productID)
        {
            writer.WriteStartElement("ArrayOfUpdatePackageSharedInfo");
            foreach (var packageFile in Directory.GetFiles(packagesFolder, "*" + PACKAGE_FILE_EXTENSION))
            {
                var details = readPackageDetails(packageFile);
                if (details == null)
                {
                    continue;
                }
                var productIDs = new List<string>();
                foreach (XmlNode product in details["ProductID"].ChildNodes)
                {
                    productIDs.Add(product.InnerText);
                }
                if (!productIDs.Contains(productID))
                {
                    continue;
                }

                writer.WriteStartElement("UpdatePackageSharedInfo");
                writer.WriteElementString("PackageID", details["PackageID"].InnerText);
                writer.WriteElementString("PackageType", details["PackageType"].InnerText);
                writer.WriteElementString("PackageName", details["PackageName"].InnerText);
                writer.WriteElementString("ProductIDs", string.Join(",", productIDs));
                writer.WriteElementString("PackageVersion", details["Version"].InnerText);
                writer.WriteElementString("Description", details["Description"] == null ? "" : details["Description"].InnerText);
                writer.WriteElementString("ReleaseDate", details["ReleaseDate"].InnerText);
                writer.WriteElementString("FeatureID", details["FeatureID"].InnerText);
                writer.WriteElementString("PackageSizeInBytes", new FileInfo(packageFile).Length.ToString(CultureInfo.InvariantCulture));
                writer.WriteEndElement();
            }
            writer.WriteEndElement();
        }

        private string findPackageFile(string packageID)
        {
            foreach (var packageFile in Directory.GetFiles(packagesFolder, "*" + PACKAGE_FILE_EXTENSION))
            {
                var details = readPackageDetails(packageFile);
                if (details != null && details["PackageID"].InnerText == packageID)
                {
                    return packageFile;
                }
            }
            return null;
        }

        /// <summary>
        /// The package's UpdatePackageDetailsXml element, or null for a file that is no package
        /// with XML details.
        /// </summary>
        private static XmlElement readPackageDetails(string packageFile)
        {
            try
            {
                using (var zip = ZipFile.Read(packageFile))
                {
                    if (!zip.ContainsEntry(XML_PACKAGE_DETAILS_FILENAME))
                    {
                        return null;
                    }
                    using (var data = new MemoryStream())
                    {
                        zip[XML_PACKAGE_DETAILS_FILENAME].ExtractWithPassword(data, PACKAGE_PASSWORD);
                        data.Position = 0;
                        // Read as text, as the program reads it: the declaration names UTF-16,
                        // which the UTF-8 file is not.
                        var document = new XmlDocument { XmlResolver = null };
                        document.LoadXml(new StreamReader(data).ReadToEnd());
                        return document.DocumentElement;
                    }
                }
            }
            catch (Exception)
            {
                return null;
            }
        }

        private static void respondXml(HttpListenerContext context, Action<XmlWriter> write)
        {
            var data = new MemoryStream();
            using (var writer = XmlWriter.Create(data, new XmlWriterSettings { Encoding = new UTF8Encoding(false) }))
            {
                write(writer);
            }
            respond(context, 200, "text/xml; charset=utf-8", data.ToArray());
        }

        private static void respond(HttpListenerContext context, int statusCode, string contentType, byte[] body)
        {
            context.Response.StatusCode = statusCode;
            context.Response.ContentType = contentType;
            context.Response.ContentLength64 = body.Length;
            context.Response.OutputStream.Write(body, 0, body.Length);
            context.Response.OutputStream.Close();
        }

        public void Dispose()
        {
            if (listener.IsListening)
            {
                listener.Stop();
            }
            listener.Close();
        }
    }
}
