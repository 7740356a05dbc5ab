// Stand-in for the vendor's update service, which cannot be had. It hosts the IUpdateService contract that
// CYDAREL's client calls (BasicHttpBinding) at http://127.0.0.1:PORT/UpdateService and answers
// GetLatestVersion(productKey) from a data file: one line per product, "productKey version creationUtc file"
// (creation as ISO 8601, file relative to the data file); an unknown product key gets no version. The files the
// data file names are served over HTTP at http://127.0.0.1:PORT+1/files/<name>, the download location it answers.
// Usage: mono UpdateService.exe DATAFILE [PORT, default 8731]
namespace UpdateService
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.IO;
    using System.Net;
    using System.Runtime.Serialization;
    using System.ServiceModel;
    using System.Threading;

    [ServiceContract(Name = "IUpdateService", Namespace = "http://tempuri.org/")]
    public interface IUpdateService
    {
        [OperationContract(Action = "http://tempuri.org/IUpdateService/GetLatestVersion", ReplyAction = "http://tempuri.org/IUpdateService/GetLatestVersionResponse")]
        LatestVersionResponse GetLatestVersion(string request);
    }

    [DataContract]
    public class LatestVersionResponse
    {
        [DataMember] public string Version { get; set; }
        [DataMember] public long Creation { get; set; }
        [DataMember] public string Location { get; set; }
    }

    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single)]
    public class UpdateService : IUpdateService
    {
        private readonly Dictionary<string, LatestVersionResponse> versions = new Dictionary<string, LatestVersionResponse>();
        private readonly Dictionary<string, string> files = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        public UpdateService(string dataFile, string filesAddress)
        {
            string folder = Path.GetDirectoryName(Path.GetFullPath(dataFile));
            foreach (string line in File.ReadAllLines(dataFile))
            {
                string[] parts = line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
                if (parts.Length < 4 || parts[0].StartsWith("#"))
                    continue;

                DateTime creation = DateTime.Parse(parts[2], CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal);
                string name = Path.GetFileName(parts[3]);
                files[name] = Path.Combine(folder, parts[3]);
                versions[parts[0]] = new LatestVersionResponse { Version = parts[1], Creation = creation.ToFileTimeUtc(), Location = filesAddress + Uri.EscapeDataString(name) };
            }
        }

        public LatestVersionResponse GetLatestVersion(string request)
        {
            LatestVersionResponse response;
            Console.WriteLine("GetLatestVersion({0})", request);
            return request != null && versions.TryGetValue(request, out response) ? response : null;
        }

        public void ServeFiles(HttpListener listener)
        {
            while (listener.IsListening)
            {
                HttpListenerContext context = listener.GetContext();
                ThreadPool.QueueUserWorkItem(_ => ServeFile(context));
            }
        }

        private void ServeFile(HttpListenerContext context)
        {
            string path;
            try
            {
                if (files.TryGetValue(Uri.UnescapeDataString(context.Request.Url.Segments[context.Request.Url.Segments.Length - 1]), out path) && File.Exists(path))
                {
                    using (FileStream file = File.OpenRead(path))
                    {
                        context.Response.ContentType = "application/octet-stream";
                        context.Response.ContentLength64 = file.Length;
                        file.CopyTo(context.Response.OutputStream);
                    }
                }
                else
                {
                    context.Response.StatusCode = 404;
                }

                context.Response.Close();
            }
            catch (Exception ex)
            {
                // The client went away (a cancelled download).
                Console.WriteLine(ex.Message);
                context.Response.Abort();
            }
        }
    }

    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length < 1)
            {
                Console.WriteLine("Usage: mono UpdateService.exe DATAFILE [PORT, default 8731]");
                return 1;
            }

            int port = args.Length > 1 ? int.Parse(args[1]) : 8731;
            string serviceAddress = string.Format("http://127.0.0.1:{0}/UpdateService", port);
            string filesAddress = string.Format("http://127.0.0.1:{0}/files/", port + 1);
            UpdateService service = new UpdateService(args[0], filesAddress);

            ServiceHost host = new ServiceHost(service, new Uri(serviceAddress));
            host.AddServiceEndpoint(typeof(IUpdateService), new BasicHttpBinding(), "");
            host.Open();

            // Mono's service host holds its port alone, so the files are served on the next one.
            HttpListener listener = new HttpListener();
            listener.Prefixes.Add(filesAddress);
            listener.Start();

            Console.WriteLine("Update service listening at {0}, files at {1}", serviceAddress, filesAddress);
            service.ServeFiles(listener);
            return 0;
        }
    }
}
