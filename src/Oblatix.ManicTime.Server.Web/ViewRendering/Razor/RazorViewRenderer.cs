/*
 * Each call builds a new template, sets Model first in the generic overload, then runs it, so
 * every render starts with its own empty output.
 */
namespace Oblatix.ManicTime.Server.Web.ViewRendering.Razor
{
    /// <summary>
    /// Runs a view to a string.
    /// </summary>
    public static class RazorViewRenderer
    {
        public static string Render<TTemplate>() where TTemplate : RazorTemplateBase, new()
        {
            return new TTemplate().Run();
        }

        public static string Render<TTemplate, TModel>(TModel model) where TTemplate : RazorTemplateBase<TModel>, new()
        {
            return new TTemplate { Model = model }.Run();
        }
    }
}
