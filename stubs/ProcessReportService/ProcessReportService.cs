// Stand-in for the community process-report service that ProcessViewer's ProcessReporter talks to (the service is
// not part of the shipped code). An HTTP service on this machine that stores the reports per file name (in memory)
// and answers the counts:
//   POST <base>report?name=<file name>        -> the new count of that file name (plain text)
//   POST <base>counts  body: ["a.exe", ...]   -> {"a.exe": 3, ...} (JSON, 0 for file names never reported)
// Run: ProcessReportService [prefix], default http://127.0.0.1:5057/ (the app.config key ProcessReportURL).
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;

namespace ProcessReportService
{
    public class ReportService
    {
        private readonly HttpListener _listener = new HttpListener();
        private readonly ConcurrentDictionary<string, int> _reports = new ConcurrentDictionary<string, int>(StringComparer.OrdinalIgnoreCase);

        public ReportService(string prefix)
        {
            _listener.Prefixes.Add(prefix);
        }

        public void Start()
        {
            _listener.Start();
            Task.Run(Serve);
        }

        public void Stop() => _listener.Stop();

        private async Task Serve()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = await _listener.GetContextAsync();
                }
                catch (Exception)
                {
                    return;
                }
                Answer(context);
            }
        }

        private void Answer(HttpListenerContext context)
        {
            string answer = null;
            string path = context.Request.Url.AbsolutePath;
            if (path.EndsWith("/report") && !string.IsNullOrEmpty(context.Request.QueryString["name"]))
            {
                answer = _reports.AddOrUpdate(context.Request.QueryString["name"], 1, (name, count) => count + 1).ToString();
            }
            else if (path.EndsWith("/counts"))
            {
                var names = JsonSerializer.Deserialize<List<string>>(new StreamReader(context.Request.InputStream).ReadToEnd());
                answer = JsonSerializer.Serialize(names.Distinct(StringComparer.OrdinalIgnoreCase).ToDictionary(name => name, name => _reports.GetValueOrDefault(name)));
            }
            context.Response.StatusCode = answer == null ? 404 : 200;
            byte[] body = Encoding.UTF8.GetBytes(answer ?? "");
            context.Response.OutputStream.Write(body, 0, body.Length);
            context.Response.Close();
        }

        public static void Main(string[] args)
        {
            var service = new ReportService(args.Length > 0 ? args[0] : "http://127.0.0.1:5057/");
            service.Start();
            Console.WriteLine("Process report service running, Enter stops it.");
            Console.ReadLine();
            service.Stop();
        }
    }
}
