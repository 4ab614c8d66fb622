/*
 * Serves each request the listener passes in. Handle allows only GET, routes three fixed paths to
 * a rendered view or JSON, and otherwise sends a file found under WebContentDir. CreateHomeModel
 * lists the app scripts on disk and asks TimelinesPublished for a database flag, and
 * GetTagCombinations feeds the JSON route. Both queries resolve their database from the container
 * on each call. Every outcome, including a thrown exception, ends with the response closed.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.Json;
using System.Threading;
using Autofac;
using Oblatix.ManicTime.Server.Web.ViewRendering.Razor;
using Oblatix.ManicTime.Shared;
using Oblatix.ManicTime.Shared.Logging;
using RazorViews;
using Shared.Storage.Reporting.GroupReport;
using Shared.Storage.Reporting.GroupReport.Sql;
using Shared.Storage.Timelines;

namespace Oblatix.ManicTime.Server.Handlers
{
    /// <summary>
    /// Answers the web host's requests: GET / (home page), /localstorage, /tagcombinationlist, else files of the web content folder.
    /// </summary>
    public class WebRequestHandler
    {
        public const string MainCss = "css/main.css";
        private const string AppScriptsDir = "js/ng-app";

        /// <summary>
        /// The keys are compared case-insensitively, so "logo.PNG" still gets image/png. An
        /// extension that is not listed is sent as application/octet-stream.
        /// </summary>
        private static readonly Dictionary<string, string> ContentTypes = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            { ".html", "text/html; charset=utf-8" },
            { ".js", "application/javascript; charset=utf-8" },
            { ".css", "text/css; charset=utf-8" },
            { ".json", "application/json; charset=utf-8" },
            { ".png", "image/png" },
            { ".svg", "image/svg+xml" },
            { ".ico", "image/x-icon" }
        };

        private readonly IComponentContext _container;
        private readonly GlobalAppSettings _appSettings;

        public string WebContentDir { get; }

        public WebRequestHandler(IComponentContext container, GlobalAppSettings appSettings)
        {
            _container = container;
            _appSettings = appSettings;
            WebContentDir = Path.Combine(Paths.ApplicationDir, "WebContent");
        }

        public void Handle(HttpListenerContext context)
        {
            var response = context.Response;
            try
            {
                // Any other method ends here with 405 and an empty body, and the finally block
                // still closes the response.
                if (context.Request.HttpMethod != "GET")
                {
                    response.StatusCode = (int) HttpStatusCode.MethodNotAllowed;
                    return;
                }
                // Percent-escapes are decoded first, so "/a%20b.css" is looked up as "/a b.css".
                var path = Uri.UnescapeDataString(context.Request.Url.AbsolutePath);
                // Routes are compared in lower case, so "/LocalStorage" matches, but the file
                // lookup below keeps the original case of the path.
                switch (path.ToLowerInvariant())
                {
                    case "/":
                        Send(response, "text/html; charset=utf-8", Encoding.UTF8.GetBytes(
                            RazorViewRenderer.Render<Master, HomeModel>(CreateHomeModel(context.User?.Identity?.Name))));
                        break;
                    case "/localstorage":
                        Send(response, "text/html; charset=utf-8", Encoding.UTF8.GetBytes(RazorViewRenderer.Render<LocalStorage>()));
                        break;
                    case "/tagcombinationlist":
                        Send(response, "application/json; charset=utf-8",
                            JsonSerializer.SerializeToUtf8Bytes(new { tagCombinations = GetTagCombinations() }));
                        break;
                    default:
                        var file = GetContentFile(path);
                        if (file == null)
                        {
                            response.StatusCode = (int) HttpStatusCode.NotFound;
                            return;
                        }
                        Send(response, ContentTypes.TryGetValue(Path.GetExtension(file), out var contentType) ? contentType : "application/octet-stream",
                            File.ReadAllBytes(file));
                        break;
                }
            }
            catch (Exception x)
            {
                // Any exception from routing, rendering, a query or a file read is logged and
                // answered with 500.
                ApplicationLog.WriteError(x);
                response.StatusCode = (int) HttpStatusCode.InternalServerError;
            }
            finally
            {
                // Closing in finally sends what was written and ends the request on the early 405
                // and 404 returns too.
                response.Close();
            }
        }

        /// <summary>
        /// requestUser is the request's authenticated name. When it is null or empty, the account
        /// running the process is shown instead.
        /// </summary>
        public HomeModel CreateHomeModel(string requestUser)
        {
            var appScriptsDir = Path.Combine(WebContentDir, AppScriptsDir);
            // Scripts are found recursively under js/ng-app and given as forward-slash paths
            // relative to WebContentDir, sorted ordinally, so WebContent\js\ng-app\b\x.js becomes
            // "js/ng-app/b/x.js". A missing folder gives no scripts. Settings is JSON such as
            // {"demoMode":false}, wrapped in HtmlString so the view writes it unencoded.
            return new HomeModel
            {
                MainCss = MainCss,
                JsFileNames = Directory.Exists(appScriptsDir)
                    ? Directory.GetFiles(appScriptsDir, "*.js", SearchOption.AllDirectories)
                        .Select(f => Path.GetRelativePath(WebContentDir, f).Replace('\\', '/'))
                        .OrderBy(f => f, StringComparer.Ordinal)
                        .ToArray()
                    : new string[0],
                Settings = new HtmlString(JsonSerializer.Serialize(new { demoMode = _appSettings.DemoMode })),
                TimelinesPublished = TimelinesPublished() ? "true" : "false",
                IsDemoMode = _appSettings.DemoMode,
                CurrentUser = string.IsNullOrEmpty(requestUser) ? Environment.UserName : requestUser
            };
        }

        /// <summary>
        /// Whether the timeline database holds a change log.
        /// </summary>
        public bool TimelinesPublished()
        {
            // The database is resolved on each call, not held. The transaction is waited on
            // synchronously and disposed by the using block before the result returns.
            var timelineDatabase = _container.Resolve<ITimelineDatabase>();
            using (var transaction = timelineDatabase.StartTransactionAsync(CancellationToken.None).GetAwaiter().GetResult())
            {
                return timelineDatabase.GetChangeLogTables(transaction).Count > 0;
            }
        }

        /// <summary>
        /// The keys of the tag-list common group lists of the group report database.
        /// </summary>
        public string[] GetTagCombinations()
        {
            var groupReportDatabase = _container.Resolve<IGroupReportDatabase>();
            using (var transaction = groupReportDatabase.StartTransactionAsync(CancellationToken.None).GetAwaiter().GetResult())
            {
                return groupReportDatabase.GetCommonGroupLists(transaction, GroupReportTables.TagListReportGroupType, "")
                    .Select(l => l.Key)
                    .ToArray();
            }
        }

        private string GetContentFile(string path)
        {
            // The trailing separator matters here. Without it, a sibling folder such as
            // WebContentOld would also pass the prefix test below.
            var root = Path.GetFullPath(WebContentDir) + Path.DirectorySeparatorChar;
            // Leading slashes are removed so that Combine appends the path to root instead of
            // treating it as rooted. GetFullPath then resolves any .. segments.
            var file = Path.GetFullPath(Path.Combine(root, path.TrimStart('/')));
            // The resolved path must start with root and name an existing file. A path that climbs
            // out of the folder, or names a directory, gives null.
            return file.StartsWith(root, StringComparison.Ordinal) && File.Exists(file) ? file : null;
        }

        private static void Send(HttpListenerResponse response, string contentType, byte[] content)
        {
            response.ContentType = contentType;
            // Type and length are set before the body is written, because HttpListener sends the
            // headers with the first write.
            response.ContentLength64 = content.Length;
            response.OutputStream.Write(content, 0, content.Length);
        }
    }
}
