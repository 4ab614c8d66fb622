using Oblatix.ManicTime.Server.Web.ViewRendering.Razor;

namespace Oblatix.ManicTime.Server.Handlers
{
    /// <summary>
    /// What the home page (Master) shows.
    /// </summary>
    public class HomeModel
    {
        /// <summary>The stylesheet, a path in the web content folder.</summary>
        public string MainCss { get; set; }

        /// <summary>The app's scripts, paths in the web content folder.</summary>
        public string[] JsFileNames { get; set; }

        /// <summary>The client settings as a JavaScript object.</summary>
        public HtmlString Settings { get; set; }

        /// <summary>"true" when the timeline database holds a change log, else "false".</summary>
        public string TimelinesPublished { get; set; }

        /// <summary>
        /// Holds the same value as demoMode inside Settings.
        /// </summary>
        public bool IsDemoMode { get; set; }

        /// <summary>
        /// The request's authenticated name, or the process's user when the request carries none.
        /// </summary>
        public string CurrentUser { get; set; }
    }
}
