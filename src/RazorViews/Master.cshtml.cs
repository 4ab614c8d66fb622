/*
 * Renders the outer HTML shell of the single-page AngularJS web app from a HomeModel. Execute
 * writes the stylesheet link and a small inline script that sets manicTime.settings and
 * manicTime.timelinesPublished from the model. It then writes one script tag per entry in
 * JsFileNames, optional demo-mode tracking and header, and the navigation, content area and footer
 * that the client fills in. The inline globals come before the script tags so the app scripts can
 * read them as they load.
 */
using Oblatix.ManicTime.Server.Handlers;
using Oblatix.ManicTime.Server.Web.ViewRendering.Razor;

#line 3 "..\..\Master.cshtml"
using Oblatix.ManicTime.Server.Handlers;

#line default
#line hidden

namespace RazorViews
{
	public class Master : RazorTemplateBase<HomeModel>
	{
		
public override void Execute()
{
WriteLiteral("\r\n");
WriteLiteral("\r\n<!DOCTYPE html>\r\n<html ng-app=\"app\">\r\n<head>\r\n    <meta charset=\"utf-8\">\r\n   " +
" <meta http-equiv=\"X-UA-Compatible\" content=\"IE=Edge\">\r\n    <meta http-equiv=" +
"\"content-type\" content=\"text/html; charset=utf-8\" />\r\n    <meta name=\"viewpo" +
"rt\" content=\"width=device-width, initial-scale=1\">\r\n    <link rel=\"stylesheet" +
"\" type=\"text/css\" href=\"");
#line 11 "..\..\Master.cshtml"
                    Write(ContentUrl(Model.MainCss));

#line default
#line hidden
WriteLiteral("\" />\r\n    <title ng-bind=\"\'ManicTime Server - \' + title\">ManicTime Server</ti" +
"tle>\r\n    <script>\r\n        var manicTime = {};\r\n        manicTime.settings =" +
" ");
#line 14 "..\..\Master.cshtml"
                        // Settings is written directly after the assignment with no quotes added,
                        // so its text must already be a JavaScript expression, such as a JSON
                        // object.
                        Write(Model.Settings);

#line default
#line hidden
WriteLiteral(";\r\n        manicTime.timelinesPublished = ");
#line 15 "..\..\Master.cshtml"
                                   // TimelinesPublished is a string. Written here, "true" or
                                   // "false" becomes a JavaScript boolean literal, and the same
                                   // string is compared with "true" on the server to decide the
                                   // Analytics footer.
                                   Write(Model.TimelinesPublished);

#line default
#line hidden
WriteLiteral(";\r\n    </script>\r\n\r\n");
#line 18 "..\..\Master.cshtml"
     // Script tags follow the order of JsFileNames, which is the order the browser runs them in,
     // so a file must be listed after any file it depends on.
     foreach (var fileName in Model.JsFileNames)
    {

#line default
#line hidden
WriteLiteral("        <script src=\"");
#line 20 "..\..\Master.cshtml"
                  Write(ContentUrl(fileName));

#line default
#line hidden
WriteLiteral("\"></script>\r\n");
#line 21 "..\..\Master.cshtml"
    }

#line default
#line hidden
#line 23 "..\..\Master.cshtml"
 // Only demo mode adds the Google Analytics loader and a pageview hit, together with the demo body
 // class and the demo-header element written below.
 if (Model.IsDemoMode)
{

#line default
#line hidden
WriteLiteral(@"        <script>
            (function(i, s, o, g, r, a, m) {
                i['GoogleAnalyticsObject'] = r;
                i[r] = i[r] || function() {
                    (i[r].q = i[r].q || []).push(arguments)
                }, i[r].l = 1 * new Date();
                a = s.createElement(o),
                    m = s.getElementsByTagName(o)[0];
                a.async = 1;
                a.src = g;
                m.parentNode.insertBefore(a, m)
            })(window, document, 'script', '//www.google-analytics.com/analytics.js', 'ga');

            ga('create', 'UA-00000000-0', 'auto');
            ga('send', 'pageview');

        </script>
");
#line 42 "..\..\Master.cshtml"
}

#line default
#line hidden
WriteLiteral("</head>\r\n<body class=\"");
#line 44 "..\..\Master.cshtml"
                       Write(Model.IsDemoMode ? "body-navbar-demo" : "");

#line default
#line hidden
WriteLiteral("\">\r\n");
#line 45 "..\..\Master.cshtml"
 if (Model.IsDemoMode)
{

#line default
#line hidden
WriteLiteral("        <div demo-header></div>\r\n");
#line 47 "..\..\Master.cshtml"
}

#line default
#line hidden
// Most of the page is chosen on the client. ng-include loads /js/ng-app/<region>/container.html,
// and the Administration nav link uses the second entry of masterLinks.settingsLinks, so both
// depend on what mainController puts on the scope.
WriteLiteral("\r\n\r\n    <div ng-controller=\"mainController\" class=\"container-fluid\">\r\n        <!--[i" +
"f lt IE 9]>\r\n            <div class=\"panel panel-danger\" ng-show=\"isOldIE\">\r\n   " +
"             <div class=\"panel-heading\">\r\n                    <h3 class=\"pan" +
"el-title text-center\">IE 8 or older is not supported. Please use a newer brow" +
"ser.</h3>\r\n                </div>\r\n            </div>\r\n        <![endif]-->" +
"\r\n  \r\n        <nav class=\"navbar navbar-main\" role=\"navigation\">\r\n\r\n           " +
" <a class=\"navbar-brand\" href=\"#/\">\r\n                <div class=\"logo-color\"><" +
"/div>\r\n            </a>\r\n            <ul class=\"nav navbar-nav navbar-right" +
"\">\r\n                <li ng-class=\"{\'active\': region!=\'settings\'}\"><a href=" +
"\"#/\">Statistics</a></li>\r\n                <li ng-class=\"{\'active\': region==" +
"\'settings\'}\">\r\n                    <a href=\"#{{masterLinks.settingsLinks[1]." +
"to}}\">Administration</a>\r\n                </li>\r\n                <li>\r\n  " +
"                  <p class=\"navbar-text text-right\">User: ");
#line 71 "..\..\Master.cshtml"
                                                      Write(Model.CurrentUser);

#line default
#line hidden
WriteLiteral(@"</p>
                </li>
            </ul>
        </nav>
        <toaster-container></toaster-container>
        <ng-include src=""'/js/ng-app/' + region + '/container.html'""></ng-include>
        <footer class=""row"">
");
#line 77 "..\..\Master.cshtml"
             // The comparison is exact and case-sensitive, so only the string "true" shows the
             // Analytics column; "True" or "1" would hide it.
             if (Model.TimelinesPublished == "true")
            {

#line default
#line hidden
WriteLiteral(@"                <div class=""col-sm-2 col-sm-offset-1"">
                    <h2>Analytics</h2>
                    <ul>
                        <li ng-repeat=""link in masterLinks.analyticsLinks"">
                            <div class=""footer-link-section"" ng-if=""link.type==='section'"">{{link.name}}</div>
                            <a href=""#{{link.to}}"" ng-if=""link.type==='link'"">{{link.name}}</a>
                        </li>
                    </ul>
                </div>
");
#line 86 "..\..\Master.cshtml"
            }

#line default
#line hidden
WriteLiteral(@"            <div class=""col-sm-2 col-sm-offset-1"">
                <h2>Administration</h2>
                <ul>
                    <li ng-repeat=""link in masterLinks.settingsLinks"">
                        <div class=""footer-link-section"" ng-if=""link.type==='section'"">{{link.name}}</div>
                        <a href=""#{{link.to}}"" ng-if=""link.type==='link'"">{{link.name}}</a>
                    </li>
                </ul>
            </div>
            <div class=""col-sm-6 pull-right text-right"">
                <p>
                    <div ng-include src=""'/js/ng-app/versionInfo/versionInfo.html'""></div>
                </p>
            </div>
        </footer>
    </div>

</body>
</html>
");
}
	}
}
