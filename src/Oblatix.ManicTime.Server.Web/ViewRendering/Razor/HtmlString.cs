namespace Oblatix.ManicTime.Server.Web.ViewRendering.Razor
{
    /// <summary>
    /// Text that is already HTML: a view writes it as is.
    /// </summary>
    public class HtmlString
    {
        private readonly string _html;

        public HtmlString(string html)
        {
            _html = html;
        }

        public override string ToString()
        {
            // Write appends this text without encoding. A null html writes nothing.
            return _html;
        }
    }
}
