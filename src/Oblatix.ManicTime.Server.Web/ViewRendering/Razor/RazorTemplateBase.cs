using System;
using System.Globalization;
using System.Net;
using System.Text;

namespace Oblatix.ManicTime.Server.Web.ViewRendering.Razor
{
    /// <summary>
    /// The base of a compiled Razor view: Execute() writes the page through WriteLiteral and Write.
    /// </summary>
    public abstract class RazorTemplateBase
    {
        /// <summary>
        /// Each Run creates a new builder, so the output of one run never carries into the next.
        /// </summary>
        private StringBuilder _output;

        public abstract void Execute();

        public void WriteLiteral(string text)
        {
            _output.Append(text);
        }

        /// <summary>
        /// Writes the value HTML-encoded, an <see cref="HtmlString"/> as is.
        /// </summary>
        public void Write(object value)
        {
            if (value is HtmlString html)
            {
                _output.Append(html.ToString());
                return;
            }
            // Convert.ToString gives an empty string for null, so null writes nothing. The
            // invariant culture makes numbers and dates print the same on every machine.
            _output.Append(WebUtility.HtmlEncode(Convert.ToString(value, CultureInfo.InvariantCulture)));
        }

        /// <summary>
        /// The absolute URL path of a file of the web content folder.
        /// </summary>
        public string ContentUrl(string path)
        {
            // Every leading '~' and '/' is trimmed, so "~\css\main.css" becomes "/css/main.css".
            return "/" + path.Replace('\\', '/').TrimStart('~', '/');
        }

        internal string Run()
        {
            _output = new StringBuilder();
            Execute();
            return _output.ToString();
        }
    }

    public abstract class RazorTemplateBase<TModel> : RazorTemplateBase
    {
        public TModel Model { get; set; }
    }
}
