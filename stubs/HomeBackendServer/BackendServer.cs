// Stand-in for the phone app's backend server (what 030's RestApiHelper and SyncHelper talk to):
// an HTTP server on 127.0.0.1 with Basic authentication. It answers from the files it holds:
//   GET {base}                          the API descriptor (links to the calls below)
//   GET {base}/isavailable              200 while the server runs
//   GET {base}/devicetypes/{audience}   one device type per folder under Data/{audience}/, dated by
//                                       the newest file in it
//   GET {base}/devicedata/{audience}/{id}.zip
//                                       the folder Data/{audience}/{id} as a zip, its entries named
//                                       from Data/ down (e.g. EndCustomer/DeviceApp/...)
// {audience} is "EndCustomer" or "Professional".
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace HomeBackendServer
{
    public class BackendServer : IDisposable
    {
        private const string EndCustomer = "EndCustomer";
        private const string Professional = "Professional";

        private readonly string dataFolder;
        private readonly string expectedAuthorization;
        private readonly HttpListener listener = new HttpListener();
        private Task serveTask;

        /// <param name="dataFolder">Folder holding EndCustomer/ and Professional/ with one folder per device type.</param>
        /// <param name="userName">User the server accepts (Basic authentication).</param>
        /// <param name="password">Its password.</param>
        public BackendServer(string dataFolder, string userName, string password)
        {
            this.dataFolder = Path.GetFullPath(dataFolder);
            expectedAuthorization = "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes(userName + ":" + password));
        }

        /// <summary>
        /// The folder of the data this stand-in ships with (next to its assembly).
        /// </summary>
        public static string DefaultDataFolder => Path.Combine(Path.GetDirectoryName(typeof(BackendServer).Assembly.Location), "Data");

        /// <summary>
        /// Base URL of the API (the setting the app's sync is pointed at), e.g. http://127.0.0.1:40123/api.
        /// </summary>
        public string BaseUrl { get; private set; }

        /// <summary>
        /// Number of requests answered so far.
        /// </summary>
        public int RequestCount { get; private set; }

        public void Start()
        {
            var port = FreePort();
            var prefix = $"http://127.0.0.1:{port}/";
            listener.Prefixes.Add(prefix);
            listener.Start();
            BaseUrl = prefix + "api";
            serveTask = Task.Run(Serve);
        }

        private static int FreePort()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            var port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }

        private async Task Serve()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = await listener.GetContextAsync();
                }
                catch (Exception) when (!listener.IsListening)
                {
                    return;
                }
                catch (HttpListenerException)
                {
                    return;
                }
                _ = Task.Run(() => Answer(context));
            }
        }

        private void Answer(HttpListenerContext context)
        {
            var response = context.Response;
            try
            {
                RequestCount++;
                if (context.Request.Headers["Authorization"] != expectedAuthorization)
                {
                    response.StatusCode = 401;
                    response.AddHeader("WWW-Authenticate", "Basic realm=\"backend\"");
                    return;
                }
                if (context.Request.HttpMethod != "GET")
                {
                    response.StatusCode = 405;
                    return;
                }

                var path = context.Request.Url.AbsolutePath.TrimEnd('/');
                var segments = path.Split('/', StringSplitOptions.RemoveEmptyEntries);
                if (segments.Length == 0 || segments[0] != "api")
                {
                    response.StatusCode = 404;
                    return;
                }

                if (segments.Length == 1)
                    WriteJson(response, ApiDescriptor());
                else if (segments.Length == 2 && segments[1] == "isavailable")
                    WriteJson(response, true);
                else if (segments.Length == 3 && segments[1] == "devicetypes" && IsAudience(segments[2]))
                    WriteJson(response, DeviceTypes(segments[2]));
                else if (segments.Length == 4 && segments[1] == "devicedata" && IsAudience(segments[2]) && segments[3].EndsWith(".zip"))
                    WriteZip(response, segments[2], segments[3].Substring(0, segments[3].Length - ".zip".Length));
                else
                    response.StatusCode = 404;
            }
            catch (Exception)
            {
                response.StatusCode = 500;
            }
            finally
            {
                response.Close();
            }
        }

        private static bool IsAudience(string segment) => segment == EndCustomer || segment == Professional;

        private object ApiDescriptor()
        {
            return new
            {
                IsAvailableUrl = BaseUrl + "/isavailable",
                EndCustomerDeviceTypesUrl = BaseUrl + "/devicetypes/" + EndCustomer,
                ProfessionalDeviceTypesUrl = BaseUrl + "/devicetypes/" + Professional,
            };
        }

        private List<object> DeviceTypes(string audience)
        {
            var folder = Path.Combine(dataFolder, audience);
            var result = new List<object>();
            if (!Directory.Exists(folder))
                return result;
            foreach (var typeFolder in Directory.GetDirectories(folder).OrderBy(f => f, StringComparer.Ordinal))
            {
                var id = Path.GetFileName(typeFolder);
                var files = Directory.GetFiles(typeFolder, "*", SearchOption.AllDirectories);
                var created = files.Length == 0 ? Directory.GetLastWriteTimeUtc(typeFolder) : files.Max(f => File.GetLastWriteTimeUtc(f));
                result.Add(new
                {
                    DeviceTypeId = id,
                    DeviceDataUrl = $"{BaseUrl}/devicedata/{audience}/{id}.zip",
                    DeviceDataCreatedDate = created,
                });
            }
            return result;
        }

        private void WriteZip(HttpListenerResponse response, string audience, string id)
        {
            var folder = Path.Combine(dataFolder, audience, id);
            if (id.Contains("..") || !Directory.Exists(folder))
            {
                response.StatusCode = 404;
                return;
            }
            using (var buffer = new MemoryStream())
            {
                using (var zip = new ZipArchive(buffer, ZipArchiveMode.Create, leaveOpen: true))
                {
                    foreach (var file in Directory.GetFiles(folder, "*", SearchOption.AllDirectories).OrderBy(f => f, StringComparer.Ordinal))
                    {
                        var entryName = Path.GetRelativePath(dataFolder, file).Replace('\\', '/');
                        zip.CreateEntryFromFile(file, entryName);
                    }
                }
                response.ContentType = "application/zip";
                response.ContentLength64 = buffer.Length;
                buffer.Position = 0;
                buffer.CopyTo(response.OutputStream);
            }
        }

        private static void WriteJson(HttpListenerResponse response, object value)
        {
            var bytes = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(value));
            response.ContentType = "application/json";
            response.ContentLength64 = bytes.Length;
            response.OutputStream.Write(bytes, 0, bytes.Length);
        }

        public void Dispose()
        {
            if (listener.IsListening)
                listener.Stop();
            listener.Close();
        }
    }
}
