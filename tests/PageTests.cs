/*
 * Renders three Razor views with RazorViewRenderer and checks the HTML they produce by substring
 * and regex. The master page is checked with both flag sets, and the local storage page's script
 * tags must name non-empty files under the application's WebContent folder. The mail template is
 * checked with tables, rows and groups. The assertions pin HTML encoding of model text, which
 * conditional parts appear, and how groups are laid out in rows.
 */
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Oblatix.ManicTime.Server.Handlers;
using Oblatix.ManicTime.Server.Mailing;
using Oblatix.ManicTime.Server.Web.ViewRendering.Razor;
using Oblatix.ManicTime.Shared;
using RazorViews;
using Xunit;

namespace ManicTimeServer.Tests
{
    public class PageTests
    {
        /// <summary>
        /// CurrentUser holds angle brackets, so the page must show it encoded. Settings is an
        /// HtmlString, so it goes into the script unencoded, as the assertion on manicTime.settings
        /// expects.
        /// </summary>
        private static HomeModel Home(bool demo, string timelinesPublished) => new HomeModel
        {
            MainCss = "css/main.css", JsFileNames = new[] { "js/ng-app/app.js" }, Settings = new HtmlString("{\"demoMode\":true}"),
            TimelinesPublished = timelinesPublished, IsDemoMode = demo, CurrentUser = "ann<admin>"
        };

        [Fact]
        public void Master_shows_the_user_links_scripts_and_the_analytics_and_demo_parts_only_when_asked()
        {
            // With demo mode and TimelinesPublished both set, the Statistics link, the analytics
            // section and the demo header must all appear.
            var page = RazorViewRenderer.Render<Master, HomeModel>(Home(true, "true"));
            Assert.Contains("href=\"/css/main.css\"", page);
            Assert.Contains("<script src=\"/js/ng-app/app.js\"></script>", page);
            Assert.Contains("manicTime.settings = {\"demoMode\":true};", page);
            Assert.Contains("User: ann&lt;admin&gt;</p>", page);
            Assert.Contains(">Statistics</a>", page);
            Assert.Contains("<h2>Analytics</h2>", page);
            Assert.Contains("<div demo-header></div>", page);

            // With both flags off, the analytics heading and the demo header are gone while
            // Administration still shows.
            var plain = RazorViewRenderer.Render<Master, HomeModel>(Home(false, "false"));
            Assert.DoesNotContain("<h2>Analytics</h2>", plain);
            Assert.DoesNotContain("demo-header", plain);
            Assert.Contains("<h2>Administration</h2>", plain);
        }

        [Fact]
        public void LocalStorage_names_scripts_that_the_build_put_in_the_web_content_folder()
        {
            var page = RazorViewRenderer.Render<LocalStorage>();
            // Captures each script path after its leading slash, in page order, so that the list
            // can be compared and each path resolved under WebContent.
            var scripts = Regex.Matches(page, "<script src=\"/([^\"]+)\"").Select(m => m.Groups[1].Value).ToArray();
            Assert.Equal(new[] { "js/libs/jquery-1.10.1.js", "js/libs/moment.js", "js/libs/angular.1.0.7.js", "js/libs/jquery-ui-1.10.3.custom.js" }, scripts);
            // FileInfo.Length throws for a missing file, so a build that didn't copy a script
            // fails here, as does one that copied it empty.
            Assert.All(scripts, s => Assert.True(new FileInfo(Path.Combine(Paths.ApplicationDir, "WebContent", s)).Length > 0, s));
            Assert.Contains("url: 'http://localhost:8080/tagcombinationlist'", page);
            Assert.Contains("$scope.tags = data.tagCombinations;", page);
            Assert.Contains("<div id=\"TagContainer\"></div>", page);
            Assert.Contains("source: function (request, response) {", page);
        }

        [Fact]
        public void MailTemplate_puts_each_value_in_its_place_the_groups_in_two_columns_and_encodes_text()
        {
            // The model reaches each branch. The first table has the trend on, one row filling
            // every field and one row with an empty Current. The second table has no trend, and
            // the middle group has no Percentage.
            var model = new MailTemplateViewModel
            {
                Title = "Weekly <report>", ServerUrl = "http://server/", DashboardUrl = "http://server/#/", Period = "week",
                WorkTotalDays = 5, WeekendDays = 2, WorkFreeDays = 1, OkColor = "#00ff00", WarningColor = "#ff0000", NoValueCaption = "n/a",
                Tables = new[]
                {
                    new MailTemplateTable { Title = "Hours", TitleUrl = "http://server/hours", TrendEnabled = true, Rows = new[]
                    {
                        new MailTemplateRow { Title = "Ann", Subtitle = "Team A", Current = "40h", CurrentOk = true, CurrentSubInfo = new[] { "8h/day" },
                            Previous = "38h", PreviousOk = false, PreviousSubInfo = new[] { "7.6h/day" }, Trend = "+5%", TrendOk = true, TrendSubInfo = "up" },
                        new MailTemplateRow { Title = "Bob", Current = "" }
                    } },
                    new MailTemplateTable { Title = "Apps", TitleUrl = "http://server/apps", Rows = new[] { new MailTemplateRow { Title = "Editor", Current = "3h" } } }
                },
                Groups = new[]
                {
                    new MailTemplateGroup { Name = "G1", Url = "http://server/g1", Items = new[] { new MailTemplateGroupItem { DisplayName = "x < y", DisplayValue = "2h", Percentage = 40 } } },
                    new MailTemplateGroup { Name = "G2", Url = "http://server/g2", Items = new[] { new MailTemplateGroupItem { DisplayName = "b", DisplayValue = "1h" } } },
                    new MailTemplateGroup { Name = "G3", Url = "http://server/g3", Items = new[] { new MailTemplateGroupItem { DisplayName = "c", DisplayValue = "3h", Percentage = 60 } } }
                }
            };
            var mail = RazorViewRenderer.Render<MailTemplate, MailTemplateViewModel>(model);

            Assert.Contains("<title>Weekly &lt;report&gt;</title>", mail);
            // Raw "x < y" must not appear at all, so the group name is only ever written encoded.
            Assert.DoesNotContain("x < y", mail);
            Assert.Contains("x &lt; y", mail);
            Assert.Contains("In this week: <b>5</b> workdays, <b>2</b> weekend days, <b>1</b> work free days", mail);
            // Only the table with TrendEnabled gets a Trend header, hence exactly one.
            Assert.Single(Regex.Matches(mail, "<span>Trend</span>"));
            // The grey 11px cell holds a subtitle. Only one row has a Subtitle, so the cell
            // appears once and holds Team A.
            Assert.Single(Regex.Matches(mail, "font-size: 11px; color: #898f9c\">"));
            Assert.Contains("font-size: 11px; color: #898f9c\">Team A</td>", mail);
            Assert.Contains(">40h</a>", mail);
            Assert.Contains("color: #00ff00", mail);
            // The row whose Current is empty shows NoValueCaption in its place.
            Assert.Contains(">n/a</a>", mail);
            Assert.Contains("8h/day", mail);
            Assert.Contains("7.6h/day", mail);
            Assert.Contains("width=\"40%\"", mail);
            // The group left without a Percentage must not produce a zero-width bar next to the
            // 40% one.
            Assert.DoesNotContain("width=\"0%\"", mail);
            // Each group row begins with this padded cell. Three groups give two rows: G1 and G2
            // in the first and G3 alone in the second.
            var groupRows = mail.Split("<td style=\"padding-bottom: 10px\">").Skip(1).ToArray();
            Assert.Equal(2, groupRows.Length);
            Assert.Contains("> G1</a>", groupRows[0]);
            Assert.Contains("> G2</a>", groupRows[0]);
            Assert.Contains("> G3</a>", groupRows[1]);
        }
    }
}
