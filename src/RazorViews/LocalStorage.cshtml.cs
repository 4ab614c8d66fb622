/*
 * Renders one standalone HTML page whose embedded AngularJS app is a tag stopwatch that keeps its
 * data in the browser's localStorage. Execute writes the whole page as fixed literals. Inside the
 * script, refreshData fetches tag combinations over AJAX. start and stop record timed activities
 * against a chosen tag, and onStartup restores tags, finished activities and any running activity
 * when the controller loads. The localStorage keys "tags", "tagActivities" and
 * "currentTagActivity" hold the state that carries over between page loads.
 */
using Oblatix.ManicTime.Server.Web.ViewRendering.Razor;

namespace RazorViews
{
	/// <summary>
	/// Takes no model, so every call produces the same page.
	/// </summary>
	public class LocalStorage : RazorTemplateBase
	{
		
/// <summary>
/// The script tags load jQuery before AngularJS so that Angular wraps directive elements with
/// jQuery rather than its own lite version, which is what makes element.autocomplete from jQuery UI
/// available in the autoComplete directive. The directive's source reads scope[ui-items] on every
/// search, so it sees the tags array that refreshData assigns from a jQuery callback. On select, a
/// zero-delay $timeout fires an input event after jQuery UI has set the field value, so ng-model
/// picks up the chosen tag.
/// </summary>
public override void Execute()
{
// The manifest attribute points browsers that support the application cache at the named manifest,
// which can let this page open without the server.
WriteLiteral(@"<!DOCTYPE HTML>
<html manifest=""manictime.manifest"">
<head>
	<title>nek title</title>
");
WriteLiteral(@"
");
// start saves the tag and an ISO start time under currentTagActivity, then chains one-second
// $timeouts that recompute duration from that saved start, so onStartup can resume counting after
// a reload. timeoutFunctionPromise is replaced on every tick, so stop cancels the pending tick.
// getDuration pads moment's hour, minute and second fields with pad: pad(7, 2) keeps the last two
// characters of "0000000007", giving "07", so 3,725,000 ms shows as 01:02:05. clearEvents sets
// length to 0, which empties the same array that ng-repeat and later pushes use.
WriteLiteral(@"
    <script src=""/js/libs/jquery-1.10.1.js""></script>
    <script src=""/js/libs/moment.js""></script>
    <script src=""/js/libs/angular.1.0.7.js""></script>
    <script src=""/js/libs/jquery-ui-1.10.3.custom.js""></script>
    <script>
        var app = angular.module('Stopwatch', []);

        app.directive('autoComplete', function ($timeout) {
            return function (scope, element, iAttrs) {
                element.autocomplete({
                    source: function (request, response) {
                        response($.ui.autocomplete.filter(scope[iAttrs.uiItems] || [], request.term));
                    },
                    select: function () {
                        $timeout(function () {
                            element.trigger('input');
                        }, 0);
                    }
                });
            };
        });

        app.controller('MainCtrl', function ($scope, $timeout) {
            $scope.refreshData = function () {
                $.ajax({
                    beforeSend: function(req) {
                        req.setRequestHeader('Accept', 'application/json');
                    },
                    url: 'http://localhost:8080/tagcombinationlist',
                    type: 'GET',
                    contentType: 'application/json',
                    success: function(data) {
                        $('#TagContainer').empty();
                        $.each(data.tagCombinations, function(i, item) {
                            var timelineDOM = $('<div></div>').text(item);
                            $('#TagContainer').append(timelineDOM);
                        });
                        $scope.tags = data.tagCombinations;
                        localStorage[""tags""] = JSON.stringify(data.tagCombinations);
                        alert('updated!');
                    },
                    timeout: 5000,
                    error: function(jqXHR, textStatus, errorThrown) {
                        alert('Error getting data!');
                    }
                });
            };

            $scope.start = function () {
                $scope.currentTagActivity = {
                    title: $scope.selectedTag,
                    start: moment().format()
                };

                localStorage['currentTagActivity'] = JSON.stringify($scope.currentTagActivity);
                $scope.started = true;
                updateStopwatchCounter();
            };

            $scope.stop = function () {
                $timeout.cancel(timeoutFunctionPromise);
                $scope.currentTagActivity.end = moment().format();
                $scope.tagActivities.push($scope.currentTagActivity);
                localStorage[""tagActivities""] = JSON.stringify($scope.tagActivities);
                $scope.currentActivity = null;

                localStorage.removeItem('currentTagActivity');
                $scope.started = false;
            };

            $scope.clearEvents = function() {
                $scope.tagActivities.length = 0;
                localStorage[""tagActivities""] = JSON.stringify($scope.tagActivities);
            };

            var timeoutFunctionPromise;

            var updateStopwatchCounter = function () {
                timeoutFunctionPromise = $timeout(function intervalFunc() {
                    $scope.duration = getRunningStopwatchDuration();
                    timeoutFunctionPromise = $timeout(intervalFunc, 1000);
                }, 1000);
            };

            var getRunningStopwatchDuration = function () {
                if ($scope.currentTagActivity) {
                    var start = moment($scope.currentTagActivity.start);
                    var end = moment();
                    return getDuration(start, end);
                }

                return 'unknown';
            };

            var getCurrentActivity = function() {
                if (localStorage['currentTagActivity']) {
                    return JSON.parse(localStorage['currentTagActivity']);
                }
                return null;
            };

            var getDuration = function(start, end) {
                var duration = moment.duration(end.valueOf() - start.valueOf());
                return pad(duration.hours(), 2) + ':' + pad(duration.minutes(), 2) + ':' + pad(duration.seconds(), 2);
            };

            var pad = function(num, size) {
                var s = ""000000000"" + num;
                return s.substr(s.length - size);
            };

            var onStartup = function () {
                $scope.started = localStorage['currentTagActivity'] !== undefined;
                if ($scope.started) {
                    $scope.currentTagActivity = getCurrentActivity();
                    updateStopwatchCounter();
                }
                
                if (localStorage[""tags""]) {
                    $scope.tags = JSON.parse(localStorage[""tags""]);
                }
                
                if (localStorage[""tagActivities""]) {
                    $scope.tagActivities = JSON.parse(localStorage[""tagActivities""]);
                } else {
                    $scope.tagActivities = [];
                }
            };

            onStartup();

        });
    </script>
</head>
<body ng-app=""Stopwatch"" ng-controller=""MainCtrl"">
    <div>
        <button ng-click=""refreshData()"">Refresh tag data</button>
        <button ng-click=""sendData()"">Send tags to server</button>
    </div>
    <div id=""TagContainer""></div>
    <div>
        <span ng-show=""started"">Current tag: {{currentTagActivity.title}} ({{duration}})</span>
        <input auto-complete ui-items=""tags"" ng-model=""selectedTag"" ng-hide=""started"">
        <button ng-click=""start()"" ng-hide=""started"">Start</button>
        <button ng-click=""stop()"" ng-show=""started"">Stop</button>
    </div>
    <div>
        <h2>Tags</h2>
        <div ng-repeat=""ta in tagActivities"">
            {{ta.title}} - <b>start</b>:{{ta.start}} - <b>end</b>:{{ta.end}}
        </div>
        <div><button ng-click=""clearEvents()"">Clear</button></div>
    </div>
</body>");
}
	}
}
