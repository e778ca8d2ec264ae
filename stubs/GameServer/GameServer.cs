// Stand-in for the game's online server (CloudService.ConnectionManager talks to it): plain HTTP
// on 127.0.0.1, answering the status check and the account check, one key=value a line.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Threading.Tasks;

namespace GameServer
{
    /// <summary>
    /// GET /status?platform=..&amp;os=..&amp;version=.. answers status=0, version, message and motd;
    /// GET /checkuser?deviceid=.. answers accountid, the same number for a device id as long as
    /// the server runs (the first device gets 1, the next 2, ...). Anything else is 404.
    /// </summary>
    public class StandInServer : IDisposable
    {
        public const int Version = 1;

        readonly HttpListener mListener = new HttpListener();
        readonly Dictionary<string, int> mAccounts = new Dictionary<string, int>();

        public string StatusMessage = "Server online";
        public string MOTD;

        public StandInServer(int port, string motd)
        {
            Address = "http://127.0.0.1:" + port + "/";
            MOTD = motd;
            mListener.Prefixes.Add(Address);
        }

        /// <summary>The address the game's setting names, ending with "/".</summary>
        public string Address { get; }

        public void Start()
        {
            mListener.Start();
            Task.Run(Serve);
        }

        public void Dispose()
        {
            mListener.Close();
        }

        /// <summary>The account id this device id was given, or -1.</summary>
        public int AccountOf(string deviceId)
        {
            lock (mAccounts)
                return mAccounts.TryGetValue(deviceId, out int id) ? id : -1;
        }

        async Task Serve()
        {
            while (mListener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = await mListener.GetContextAsync();
                }
                catch (Exception)
                {
                    return;
                }
                Answer(context);
            }
        }

        void Answer(HttpListenerContext context)
        {
            string body = null;
            string path = context.Request.Url.AbsolutePath;
            if (path == "/status")
            {
                body = "status=0\nversion=" + Version + "\nmessage=" + StatusMessage + "\nmotd=" + MOTD + "\n";
            }
            else if (path == "/checkuser" && !string.IsNullOrEmpty(context.Request.QueryString["deviceid"]))
            {
                string device = context.Request.QueryString["deviceid"];
                int id;
                lock (mAccounts)
                {
                    if (!mAccounts.TryGetValue(device, out id))
                    {
                        id = mAccounts.Count + 1;
                        mAccounts[device] = id;
                    }
                }
                body = "accountid=" + id + "\n";
            }

            Console.Error.WriteLine("GameServer: " + context.Request.Url.PathAndQuery + (body == null ? " -> 404" : ""));
            context.Response.StatusCode = body == null ? 404 : 200;
            context.Response.ContentType = "text/plain; charset=utf-8";
            byte[] bytes = Encoding.UTF8.GetBytes(body ?? "not found\n");
            context.Response.ContentLength64 = bytes.Length;
            try
            {
                context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                context.Response.Close();
            }
            catch (Exception e) when (e is IOException || e is HttpListenerException || e is ObjectDisposedException)
            {
            }
        }
    }
}
