// Stand-in for the maker's registration and update server, for running and testing on this machine only.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using Newtonsoft.Json;

namespace RegistrationServer
{
    /// <summary>
    /// One call of /add-device-firmware-event.
    /// </summary>
    public class FirmwareEvent
    {
        public string SerialNumber { get; set; }
        public string Version { get; set; }
        public string Event { get; set; }
    }

    /// <summary>
    /// Loopback HTTP server answering /register, /query-registration, /software-updates,
    /// /updates/, /release_notes/ and /add-device-firmware-event.
    /// Update files: &lt;folder&gt;/updates/&lt;type&gt;_&lt;version&gt;.&lt;ext&gt;; release notes: &lt;folder&gt;/release_notes/&lt;name&gt;.txt.
    /// </summary>
    public class RegistrationServer : IDisposable
    {
        private static readonly string[] RegistrationFields =
        {
            "serial_no", "model", "purchase_date", "country", "address", "email",
            "ownertype", "contact", "name", "reseller_id", "telephone", "notes"
        };

        private readonly HttpListener listener = new HttpListener();
        private readonly string folder;
        private readonly Dictionary<string, Dictionary<string, string>> registrations = new Dictionary<string, Dictionary<string, string>>();
        private readonly List<FirmwareEvent> firmwareEvents = new List<FirmwareEvent>();

        public RegistrationServer(int port, string folder)
        {
            this.folder = folder;
            BaseUrl = "http://127.0.0.1:" + port;
            listener.Prefixes.Add(BaseUrl + "/");
        }

        public string BaseUrl { get; private set; }

        public IReadOnlyList<FirmwareEvent> FirmwareEvents
        {
            get { lock (firmwareEvents) { return firmwareEvents.ToList(); } }
        }

        public void Start()
        {
            listener.Start();
            listener.BeginGetContext(OnContext, null);
        }

        public void Stop()
        {
            if (listener.IsListening)
            {
                listener.Stop();
            }
            listener.Close();
        }

        public void Dispose()
        {
            Stop();
        }

        private void OnContext(IAsyncResult asyncResult)
        {
            HttpListenerContext context;
            try
            {
                context = listener.EndGetContext(asyncResult);
                listener.BeginGetContext(OnContext, null);
            }
            catch (Exception)
            {
                return; // listener stopped
            }

            try
            {
                Handle(context);
            }
            catch (Exception e)
            {
                Console.Error.WriteLine(e);
                try { Reply(context, 500, "error"); } catch { }
            }
        }

        private void Handle(HttpListenerContext context)
        {
            HttpListenerRequest request = context.Request;
            string path = Uri.UnescapeDataString(request.Url.AbsolutePath);
            bool get = request.HttpMethod == "GET";
            bool post = request.HttpMethod == "POST";

            if (post && path == "/register")
            {
                Dictionary<string, string> form = ReadForm(request);
                string serial;
                if (!form.TryGetValue("serial_no", out serial) || serial.Length == 0)
                {
                    Reply(context, 400, "error");
                    return;
                }
                Dictionary<string, string> stored = RegistrationFields.ToDictionary(f => f, f => form.ContainsKey(f) ? form[f] : "");
                lock (registrations) { registrations[serial] = stored; }
                Reply(context, 200, "{\"result\":\"ok\"}");
            }
            else if (post && path == "/query-registration")
            {
                Dictionary<string, string> form = ReadForm(request);
                Dictionary<string, string> stored = null;
                string serial;
                lock (registrations)
                {
                    if (form.TryGetValue("serial_no", out serial) && registrations.TryGetValue(serial, out stored))
                    {
                        stored = new Dictionary<string, string>(stored);
                    }
                }
                if (stored == null)
                {
                    Reply(context, 200, "{\"found\":\"no\"}");
                    return;
                }
                if (stored["purchase_date"].Length == 0)
                {
                    stored.Remove("purchase_date"); // an empty string would not parse as a DateTime
                }
                stored["found"] = "yes";
                Reply(context, 200, JsonConvert.SerializeObject(stored, Formatting.None));
            }
            else if (get && path == "/software-updates")
            {
                Reply(context, 200, QueryUpdate(request.QueryString["type"], request.QueryString["currentVersion"], request.QueryString["operatingSystemVersion"]));
            }
            else if (get && path.StartsWith("/updates/"))
            {
                ServeFile(context, Path.Combine(folder, "updates", Path.GetFileName(path)), "application/octet-stream");
            }
            else if (get && path.StartsWith("/release_notes/") && path.EndsWith(".txt"))
            {
                ServeFile(context, Path.Combine(folder, "release_notes", Path.GetFileName(path)), "text/plain; charset=utf-8");
            }
            else if (get && path == "/add-device-firmware-event")
            {
                string serial = request.QueryString["serial_no"];
                string version = request.QueryString["version"];
                string ev = request.QueryString["event"];
                if (String.IsNullOrEmpty(serial) || String.IsNullOrEmpty(version) || (ev != "update" && ev != "registration"))
                {
                    Reply(context, 200, "error");
                    return;
                }
                lock (firmwareEvents) { firmwareEvents.Add(new FirmwareEvent { SerialNumber = serial, Version = version, Event = ev }); }
                Reply(context, 200, "OK");
            }
            else
            {
                Reply(context, 404, "not found");
            }
        }

        private string QueryUpdate(string type, string currentVersion, string operatingSystemVersion)
        {
            Version current;
            if (String.IsNullOrEmpty(type) || String.IsNullOrEmpty(operatingSystemVersion)
                || !Version.TryParse(currentVersion ?? "", out current))
            {
                return "error";
            }

            string updates = Path.Combine(folder, "updates");
            FileInfo newestFile = null;
            Version newest = current;
            string newestText = null;
            if (Directory.Exists(updates))
            {
                foreach (FileInfo file in new DirectoryInfo(updates).GetFiles(type + "_*"))
                {
                    string versionText = Path.GetFileNameWithoutExtension(file.Name).Substring(type.Length + 1);
                    Version version;
                    if (Version.TryParse(versionText, out version) && version > newest)
                    {
                        newest = version;
                        newestFile = file;
                        newestText = versionText;
                    }
                }
            }
            if (newestFile == null)
            {
                return "no updates";
            }
            return "{\"result\":" + JsonConvert.SerializeObject(new Dictionary<string, object>
            {
                { "version", newestText },
                { "url", BaseUrl + "/updates/" + Uri.EscapeDataString(newestFile.Name) },
                { "size", newestFile.Length }
            }, Formatting.None) + "}";
        }

        private static Dictionary<string, string> ReadForm(HttpListenerRequest request)
        {
            string body;
            using (StreamReader reader = new StreamReader(request.InputStream, Encoding.UTF8))
            {
                body = reader.ReadToEnd();
            }
            Dictionary<string, string> form = new Dictionary<string, string>();
            foreach (string pair in body.Split(new[] { '&' }, StringSplitOptions.RemoveEmptyEntries))
            {
                int eq = pair.IndexOf('=');
                string key = Decode(eq < 0 ? pair : pair.Substring(0, eq));
                form[key] = eq < 0 ? "" : Decode(pair.Substring(eq + 1));
            }
            return form;
        }

        private static string Decode(string text)
        {
            return Uri.UnescapeDataString(text.Replace('+', ' '));
        }

        private static void ServeFile(HttpListenerContext context, string file, string contentType)
        {
            if (!File.Exists(file))
            {
                Reply(context, 404, "not found");
                return;
            }
            Reply(context, 200, File.ReadAllBytes(file), contentType);
        }

        private static void Reply(HttpListenerContext context, int status, string text)
        {
            Reply(context, status, Encoding.UTF8.GetBytes(text), text.StartsWith("{") ? "application/json; charset=utf-8" : "text/plain; charset=utf-8");
        }

        private static void Reply(HttpListenerContext context, int status, byte[] body, string contentType)
        {
            HttpListenerResponse response = context.Response;
            response.StatusCode = status;
            response.ContentType = contentType;
            response.ContentLength64 = body.Length;
            response.OutputStream.Write(body, 0, body.Length);
            response.Close();
        }

        /// <summary>
        /// RegistrationServer.exe [port] [folder]; runs until Enter or Ctrl+C.
        /// </summary>
        public static void Main(string[] args)
        {
            int port = args.Length > 0 ? Int32.Parse(args[0]) : 5123;
            string folder = args.Length > 1 ? args[1] : AppDomain.CurrentDomain.BaseDirectory;
            ManualResetEvent quit = new ManualResetEvent(false);
            Console.CancelKeyPress += (s, e) => { e.Cancel = true; quit.Set(); };
            new Thread(() => { if (Console.ReadLine() != null) quit.Set(); }) { IsBackground = true }.Start();

            using (RegistrationServer server = new RegistrationServer(port, folder))
            {
                server.Start();
                Console.WriteLine("Registration server at " + server.BaseUrl + ", folder " + folder + ". Enter or Ctrl+C stops it.");
                quit.WaitOne();
            }
        }
    }
}
