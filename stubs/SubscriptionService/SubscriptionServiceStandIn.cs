// Stand-in for the online subscription sign-in service, which is not rebuilt. It listens on
// 127.0.0.1 and serves the two calls the program makes:
//   POST /oauth/access_token      password and refresh_token grants
//   GET  /api/v1/user/details     the account behind an access token
// Every sign-in is accepted and answered as an unpaid account (no subscription period, no
// features). Only a test's own call to SetAccountAnswer gives another answer.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Web;
using Newtonsoft.Json;

namespace SubscriptionService
{
    public class SubscriptionServiceStandIn : IDisposable
    {
        private readonly HttpListener listener = new HttpListener();
        private readonly Dictionary<string, string> accessTokens = new Dictionary<string, string>();
        private readonly Dictionary<string, string> refreshTokens = new Dictionary<string, string>();
        private readonly object stateLock = new object();
        private readonly int port;
        private Thread listenThread;

        private string accountDisplayName;
        private DateTime accountSubscriptionExpiry = DateTime.MinValue;
        private Dictionary<string, string> accountFeatures = new Dictionary<string, string>();

        /// <summary>
        /// Seconds that an issued access token lasts.
        /// </summary>
        public int AccessTokenLifetimeSeconds = 3600;

        /// <summary>
        /// The address to hand to SubscriptionAuthenticationClient and SubscriptionAccountClient,
        /// without a trailing slash.
        /// </summary>
        public string BaseUrl { get; private set; }

        /// <summary>
        /// A stand-in on a free port of 127.0.0.1.
        /// </summary>
        public SubscriptionServiceStandIn() : this(0)
        {
        }

        /// <summary>
        /// A stand-in on the given port of 127.0.0.1.
        /// </summary>
        public SubscriptionServiceStandIn(int port)
        {
            this.port = port;
        }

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
            listenThread = new Thread(listen) { IsBackground = true, Name = "SubscriptionServiceStandIn" };
            listenThread.Start();
        }

        /// <summary>
        /// For tests only: the account that later sign-ins are answered with.
        /// </summary>
        public void SetAccountAnswer(string displayName, DateTime subscriptionExpiry, Dictionary<string, string> features)
        {
            lock (stateLock)
            {
                accountDisplayName = displayName;
                accountSubscriptionExpiry = subscriptionExpiry;
                accountFeatures = new Dictionary<string, string>(features);
            }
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
                    respond(context, 500, new { error = "server_error", error_description = ex.Message });
                }
            }
        }

        private void handle(HttpListenerContext context)
        {
            var path = context.Request.Url.AbsolutePath.TrimEnd('/');
            if (context.Request.HttpMethod == "POST" && path == "/oauth/access_token")
            {
                string body;
                using (var reader = new StreamReader(context.Request.InputStream))
                {
                    body = reader.ReadToEnd();
                }
                var form = HttpUtility.ParseQueryString(body);
                string userLogin;
                lock (stateLock)
                {
                    switch (form["grant_type"])
                    {
                        case "password":
                            userLogin = form["username"];
                            if (string.IsNullOrEmpty(userLogin) || string.IsNullOrEmpty(form["password"]))
                            {
                                respond(context, 401, new { error = "invalid_credentials", error_description = "The user credentials were incorrect." });
                                return;
                            }
                            break;
                        case "refresh_token":
                            var refreshToken = form["refresh_token"] ?? "";
                            if (!refreshTokens.TryGetValue(refreshToken, out userLogin))
                            {
                                respond(context, 400, new { error = "invalid_request", error_description = "The refresh token is invalid" });
                                return;
                            }
                            refreshTokens.Remove(refreshToken);
                            break;
                        default:
                            respond(context, 400, new { error = "unsupported_grant_type", error_description = "The grant type is not supported" });
                            return;
                    }
                    var accessToken = Guid.NewGuid().ToString("N");
                    var newRefreshToken = Guid.NewGuid().ToString("N");
                    accessTokens[accessToken] = userLogin;
                    refreshTokens[newRefreshToken] = userLogin;
                    respond(context, 200, new { token_type = "Bearer", expires_in = AccessTokenLifetimeSeconds, access_token = accessToken, refresh_token = newRefreshToken });
                }
                return;
            }
            if (context.Request.HttpMethod == "GET" && path == "/api/v1/user/details")
            {
                lock (stateLock)
                {
                    string userLogin;
                    if (!accessTokens.TryGetValue(context.Request.QueryString["access_token"] ?? "", out userLogin))
                    {
                        respond(context, 401, new { error = "invalid_token", error_description = "The access token is invalid" });
                        return;
                    }
                    respond(context, 200, new
                    {
                        display_name = accountDisplayName ?? userLogin,
                        subscription_expiry = accountSubscriptionExpiry,
                        features = accountFeatures
                    });
                }
                return;
            }
            respond(context, 404, new { error = "not_found", error_description = "No such page" });
        }

        private static void respond(HttpListenerContext context, int statusCode, object body)
        {
            var bytes = System.Text.Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(body));
            context.Response.StatusCode = statusCode;
            context.Response.ContentType = "application/json";
            context.Response.ContentLength64 = bytes.Length;
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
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
