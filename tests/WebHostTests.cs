/*
 * Tests for the server host, each built by TestHost.Create from a settings JSON string. One test
 * starts the controller on a free loopback port, seeds a tag list into the SQLite reporting
 * database, checks the served pages and files, then stops it. The other two test startup-word
 * parsing and the failure of Initialize for a PostgreSql timeline connection.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using Autofac;
using Server.Shell;
using Shared.Storage.Reporting.GroupReport;
using Shared.Storage.Reporting.GroupReport.Sql;
using Xunit;

namespace ManicTimeServer.Tests
{
    public class WebHostTests
    {
        [Fact]
        public async Task Controller_started_from_settings_serves_the_home_page_the_tag_combinations_and_content_files_then_stops()
        {
            // Port 0 makes the OS pick a free port. The listener is stopped again so the host can
            // bind that same port.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var url = $"http://localhost:{((IPEndPoint) listener.LocalEndpoint).Port}/";
            listener.Stop();
            using var host = TestHost.Create($@"{{""url"":""{url}"",""other"":{{""database"":{{""provider"":""SQLite""}}}},""reporting"":{{""database"":{{""provider"":""SQLite""}}}}}}");
            var groupReport = host.Container.Resolve<IGroupReportDatabase>();
            // The row is committed before Start so that /tagcombinationlist has exactly one key,
            // "work, meeting", to return.
            using (var transaction = await groupReport.StartTransactionAsync(CancellationToken.None))
            {
                groupReport.CreateCommonGroupList(transaction, new GroupReportCommonGroupList
                    { ReportGroupType = GroupReportTables.TagListReportGroupType, KeyHash = "h", Key = "work, meeting", Name = "Meeting" });
                transaction.Commit();
            }

            Assert.Equal("Listening on " + url, host.Controller.Start(false, new ServerStartupArguments(new string[0])));
            using var client = new HttpClient { BaseAddress = new Uri(url) };
            var home = await client.GetStringAsync("/");
            Assert.Contains("manicTime.settings = {\"demoMode\":false};", home);
            Assert.Contains("manicTime.timelinesPublished = false;", home);
            Assert.Contains("User: " + Environment.UserName, home);
            Assert.Equal("{\"tagCombinations\":[\"work, meeting\"]}", await client.GetStringAsync("/tagcombinationlist"));
            Assert.Equal(HttpStatusCode.OK, (await client.GetAsync("/js/libs/moment.js")).StatusCode);
            // A missing content file must give 404, not a fallback page.
            Assert.Equal(HttpStatusCode.NotFound, (await client.GetAsync("/js/libs/none.js")).StatusCode);

            host.Controller.Stop();
            // After Stop nothing listens, so the request fails at the connection and throws
            // instead of returning an error status.
            await Assert.ThrowsAnyAsync<HttpRequestException>(() => client.GetStringAsync("/"));
        }

        [Fact]
        public void Startup_words_set_their_flags_in_any_case_and_are_joined_again()
        {
            // "Console" and "WAIT" set flags whatever their case. "other" sets none but is still
            // kept in Arguments, joined by single spaces.
            var arguments = new ServerStartupArguments(new[] { "Console", "WAIT", "other" });
            Assert.True(arguments.ConsoleHost && arguments.Wait);
            Assert.False(arguments.Install || arguments.Uninstall || arguments.Start || arguments.Stop);
            Assert.Equal("Console WAIT other", arguments.Arguments);
        }

        [Fact]
        public void A_provider_without_a_service_provider_for_a_connection_stops_the_start_naming_both()
        {
            // Only the timeline connection names PostgreSql, so the error must quote both
            // 'PostgreSql' and 'Timeline'.
            using var host = TestHost.Create(@"{""timeline"":{""database"":{""provider"":""PostgreSql""}},""other"":{""database"":{""provider"":""SQLite""}},""reporting"":{""database"":{""provider"":""SQLite""}}}", false);
            var error = Assert.Throws<InvalidOperationException>(() => host.Controller.Initialize());
            Assert.Contains("'PostgreSql'", error.Message);
            Assert.Contains("'Timeline'", error.Message);
        }
    }
}
