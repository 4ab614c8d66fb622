/*
 * Builds the HTML body of a periodic summary e-mail from a MailTemplateViewModel. Execute writes,
 * in order, a header with logo, title and optional subtitle, then a line of workday, weekend-day
 * and work-free-day counts. It then writes one comparison table per entry in Model.Tables and
 * finally Model.Groups, laid out two per row as lists of name, value and percentage bar. Layout is
 * nested tables with inline styles. Good and bad values take their colours from Model.OkColor and
 * Model.WarningColor, so all tables share one palette.
 */
using Oblatix.ManicTime.Server.Web.ViewRendering.Razor;
#line 2 "..\..\MailTemplate.cshtml"
using Oblatix.ManicTime.Server.Mailing;

#line default
#line hidden

namespace RazorViews
{
	/// <summary>
	/// The model type fixes what the template can read; every value written below comes from it or
	/// from its Tables, Rows, Groups and Items.
	/// </summary>
	public class MailTemplate : RazorTemplateBase<MailTemplateViewModel>
	{
		
/// <summary>
/// Fixed markup goes out through WriteLiteral and model values through Write. The C# branches and
/// loops only decide whether a markup piece appears and how often, so an opening tag written before
/// a branch must be closed on every path through it.
/// </summary>
public override void Execute()
{
WriteLiteral(@"
<html>
<head>
    <meta name=""viewport"" content=""width=device-width"" />
    <meta http-equiv=""X-UA-Compatible"" content=""IE=edge"" />
    <meta http-equiv=""Content-Type"" content=""text/html; charset=UTF-8"" />
    <title>");
#line 8 "..\..\MailTemplate.cshtml"
            // Title is written twice: here as the document title and again as the header link text
            // that points at DashboardUrl.
            Write(Model.Title);

#line default
#line hidden
WriteLiteral(@"</title>
    <!--[if mso]>
        <style>
            body {
                font-family: helvetica, geneva, sans-serif !important;
            }
        </style>
    <![endif]-->
</head>

<body style=""font-family: helvetica, geneva, sans-serif;background: #F2F2F2"">
    <center>
        <table cellspacing=""0"" cellpadding=""10"" width=""630"" align=""center"" style=""background: #ffffff;width: 630px"">
            <tr>
                <td style=""padding-bottom: 20px"">
                    <table style=""width: 100% !important; border-collapse: collapse; font-size: 14px;color: #141823;"" cellspacing=""0"" cellpadding=""0"">
                        <tr>
                            <td style=""width: 64px""><a href=""");
#line 27 "..\..\MailTemplate.cshtml"
                                                      Write(Model.ServerUrl);

#line default
#line hidden
// The logo uses a cid: source, which mail clients resolve to an inline MIME part whose Content-ID
// is logo, so the message carrying this HTML needs such a part for the image to appear. The logo
// links to ServerUrl, while the title beside it links to DashboardUrl.
WriteLiteral("\" target=\"_blank\"><img src=\"cid:logo\" width=\"48\" /></a></td>\r\n                      " +
"      <td>\r\n                                <table>\r\n                      " +
"              <tr>\r\n                                        <td><a href=\"");
#line 30 "..\..\MailTemplate.cshtml"
                                                     Write(Model.DashboardUrl);

#line default
#line hidden
WriteLiteral("\" target=\"_blank\" style=\"text-decoration: none; font-size: 21px; color: #141823\">");
#line 30 "..\..\MailTemplate.cshtml"
                                                                                                                                      Write(Model.Title);

#line default
#line hidden
WriteLiteral("</a></td>\r\n                                    </tr>\r\n");
#line 32 "..\..\MailTemplate.cshtml"
 // The subtitle row is written only when Subtitle has text, so a null or empty subtitle leaves the
 // header table with the title row alone.
 if (!string.IsNullOrEmpty(Model.Subtitle))
{

#line default
#line hidden
WriteLiteral("                                        <tr>\r\n                                          " +
"  <td><span style=\"text-decoration: none; font-size: 16px; color: #141823\">");
#line 34 "..\..\MailTemplate.cshtml"
                                                                                                                 Write(Model.Subtitle);

#line default
#line hidden
WriteLiteral("</span></td>\r\n                                        </tr>\r\n");
#line 36 "..\..\MailTemplate.cshtml"
}

#line default
#line hidden
WriteLiteral(@"                                </table>
                            </td>
                        </tr>
                    </table>
                </td>
            </tr>
            <tr>
                <td style=""padding-bottom: 30px"">
                    <table style=""width: 100% !important; font-size: 14px; color: #141823;"" cellspacing=""0"" cellpadding=""2"">
                        <tr>
                            <td><span>In this ");
#line 47 "..\..\MailTemplate.cshtml"
                                        // Period is inserted as a bare word in three places. With
                                        // Period "week", this line reads "In this week:" and the
                                        // column headers below read "This week" and "Previous
                                        // week", so it has to be a singular noun without an
                                        // article.
                                        Write(Model.Period);

#line default
#line hidden
WriteLiteral(": <b>");
#line 47 "..\..\MailTemplate.cshtml"
                                                           // The three day counts are written exactly as given;
                                                           // the template neither sums them nor checks them
                                                           // against the period.
                                                           Write(Model.WorkTotalDays);

#line default
#line hidden
WriteLiteral("</b> workdays, <b>");
#line 47 "..\..\MailTemplate.cshtml"
                                                                                     Write(Model.WeekendDays);

#line default
#line hidden
WriteLiteral("</b> weekend days, <b>");
#line 47 "..\..\MailTemplate.cshtml"
                                                                                                                         Write(Model.WorkFreeDays);

#line default
#line hidden
WriteLiteral("</b> work free days</span></td>\r\n                        </tr>\r\n                 " +
"   </table>\r\n                </td>\r\n            </tr>\r\n");
#line 51 "..\..\MailTemplate.cshtml"
 // Each table becomes one outer layout row with a linked title and a comparison grid. An empty
 // Tables collection writes nothing, and the mail goes straight from the day counts to the groups.
 foreach (var table in Model.Tables)
{


#line default
#line hidden
WriteLiteral(@"                <tr>
                    <td style=""padding-bottom: 20px"">
                        <table style=""width: 100% !important;"" cellspacing=""0"" cellpadding=""0"" width=""100%"" align=""center"">
                            <tr>
                                <td>
                                    <table style=""width: 100% !important; border-collapse: collapse;"" cellspacing=""0"" cellpadding=""0"" width=""100%"">
                                        <tr>
                                            <td style=""font-size: 18px; text-transform: uppercase; text-align: left; color: #141823;""><a href=""");
#line 60 "..\..\MailTemplate.cshtml"
                                                                                                                                          // The title links to TitleUrl and is shown uppercase
                                                                                                                                          // through CSS text-transform, not by changing the
                                                                                                                                          // text.
                                                                                                                                          Write(table.TitleUrl);

#line default
#line hidden
WriteLiteral("\" style=\"text-decoration: none; color: #141823\">");
#line 60 "..\..\MailTemplate.cshtml"
                                                                                                                                                                            Write(table.Title);

#line default
#line hidden
WriteLiteral("</a></td>\r\n                                        </tr>\r\n                           " +
"         </table>\r\n                                </td>\r\n                  " +
"          </tr>\r\n\r\n                            <tr>\r\n                        " +
"        <td align=\"center\" style=\"padding: 0 10px 20px 10px\">\r\n               " +
"                         <table style=\"width: 100% !important; border-collapse:" +
" collapse; color: #141823;\" cellspacing=\"0\" cellpadding=\"0\" width=\"100%\">\r\n   " +
"                                         <thead style=\"font-size: 11px; color:" +
" #898f9c; border-bottom: 1px solid #e8e8e8\">\r\n                                " +
"            <tr>\r\n                                                <th style=\"w" +
"idth: 220px\"></th>\r\n                                                <th style=" +
"\"text-align: center; padding: 6px 0; text-transform: uppercase\"><span>This ");
#line 74 "..\..\MailTemplate.cshtml"
                                                                                 // Header columns are an unlabeled 220px column for
                                                                                 // row titles, the current period, the previous
                                                                                 // period and, only with TrendEnabled, a 100px trend
                                                                                 // column.
                                                                                 Write(Model.Period);

#line default
#line hidden
WriteLiteral("</span></th>\r\n                                                <th style=\"text-align:" +
" center; padding: 6px 0; text-transform: uppercase\"><span>Previous ");
#line 75 "..\..\MailTemplate.cshtml"
                                                                                           Write(Model.Period);

#line default
#line hidden
WriteLiteral("</span></th>\r\n");
#line 76 "..\..\MailTemplate.cshtml"
                                                    // This header guard uses the same TrendEnabled flag
                                                    // as the trend cell written for each row further
                                                    // down. Both are needed together: if only one were
                                                    // written, the body rows would have a different
                                                    // column count from the header.
                                                    if (table.TrendEnabled)
                                                    {

#line default
#line hidden
WriteLiteral("                                                    <th style=\"text-align: center; pad" +
"ding: 6px 0; text-transform: uppercase; width: 100px\"><span>Trend</span></th>\r" +
"\n");
#line 78 "..\..\MailTemplate.cshtml"
                                                    }

#line default
#line hidden
WriteLiteral(@"                                            </tr>
                                        </thead>

");
#line 82 "..\..\MailTemplate.cshtml"
                                        // Each row writes a title cell and two value cells, plus a
                                        // trend cell when TrendEnabled is set, and all of them
                                        // share the row's AlignVertical choice.
                                        foreach (var row in table.Rows)
                                        {

#line default
#line hidden
WriteLiteral("                                            <tr style=\"border-bottom: 1px solid #e8e8" +
"e8;\">\r\n                                                <td style=\"padding: 6px 0;");
#line 84 "..\..\MailTemplate.cshtml"
                                                                                   // When AlignVertical is true, vertical-align: top is
                                                                                   // appended as the last declaration of the cell's
                                                                                   // style, which keeps titles and values on the top
                                                                                   // line when a subtitle or sub-info lines make a cell
                                                                                   // taller. When false, nothing is appended and the
                                                                                   // default alignment applies.
                                                                                   Write(row.AlignVertical ? "vertical-align: top" : "");

#line default
#line hidden
WriteLiteral("\">\r\n                                                    <table cellpadding=\"0\" cellsp" +
"acing=\"0\">\r\n                                                        <tr>\r\n     " +
"                                                       <td style=\"font-size: 1" +
"4px;\">");
#line 87 "..\..\MailTemplate.cshtml"
                                                                Write(row.Title);

#line default
#line hidden
WriteLiteral("</td>\r\n                                                        </tr>\r\n");
#line 89 "..\..\MailTemplate.cshtml"
                                                         // The small grey subtitle under the row title
                                                         // appears only for a non-empty Subtitle.
                                                         if (!string.IsNullOrEmpty(row.Subtitle))
                                                        {

#line default
#line hidden
WriteLiteral("                                                            <tr>\r\n                      " +
"                                          <td style=\"padding-top: 2px; font-" +
"size: 11px; color: #898f9c\">");
#line 91 "..\..\MailTemplate.cshtml"
                                                                                                                     Write(row.Subtitle);

#line default
#line hidden
WriteLiteral("</td>\r\n                                                            </tr>\r\n");
#line 93 "..\..\MailTemplate.cshtml"
                                                        }

#line default
#line hidden
WriteLiteral(@"                                                    </table>
                                                </td>
                                                <td style=""text-align: right; font-size: 14px; padding: 6px 0;");
#line 95 "..\..\MailTemplate.cshtml"
                                                                                                         Write(row.AlignVertical ? "vertical-align: top" : "");

#line default
#line hidden
WriteLiteral("\">\r\n                                                    <div>\r\n                     " +
"                                   <a href=\"");
#line 97 "..\..\MailTemplate.cshtml"
                                                                    // The current value is always wrapped in a link to
                                                                    // CurrentUrl, even when the value is missing and
                                                                    // NoValueCaption is shown in its place.
                                                                    Write(row.CurrentUrl);

#line default
#line hidden
WriteLiteral("\" style=\"text-decoration: none; color: ");
#line 97 "..\..\MailTemplate.cshtml"
                                                                                                        // CurrentOk is a nullable bool with three outcomes:
                                                                                                        // null gives the neutral text colour #141823, true
                                                                                                        // gives Model.OkColor and false gives
                                                                                                        // Model.WarningColor. For example, a row with
                                                                                                        // CurrentOk false and Current "5h" shows "5h" in the
                                                                                                        // warning colour.
                                                                                                        Write(!row.CurrentOk.HasValue ? "#141823" : row.CurrentOk.Value ? Model.OkColor : Model.WarningColor);

#line default
#line hidden
WriteLiteral("\">");
#line 97 "..\..\MailTemplate.cshtml"
                                                                                                                                                                                                                             // A null or empty Current falls back to
                                                                                                                                                                                                                             // Model.NoValueCaption, so the link never has empty
                                                                                                                                                                                                                             // text.
                                                                                                                                                                                                                             Write(string.IsNullOrEmpty(row.Current) ? Model.NoValueCaption : row.Current);

#line default
#line hidden
WriteLiteral("</a>\r\n                                                    </div>\r\n");
#line 99 "..\..\MailTemplate.cshtml"
                                                     // The sub-info block appears only for a non-null
                                                     // array with at least one entry, and each string
                                                     // gets its own small right-aligned grey line. The
                                                     // null test comes first because reading Length on a
                                                     // null array would throw.
                                                     if (row.CurrentSubInfo != null && row.CurrentSubInfo.Length > 0)
                                                    {

#line default
#line hidden
WriteLiteral("                                                        <div style=\"padding-top: 2p" +
"x\">\r\n                                                            <table st" +
"yle=\"width: 100% !important;\" cellspacing=\"0\" cellpadding=\"1\" width=\"100%\">\r\n" +
"");
#line 102 "..\..\MailTemplate.cshtml"
                                                                foreach (var info in row.CurrentSubInfo)
                                                                {

#line default
#line hidden
WriteLiteral("                                                                    <tr>\r\n             " +
"                                                           <td style=\"text-a" +
"lign: right\">\r\n                                                             " +
"               <span style=\"font-size: 10px; color:#898f9c\">");
#line 105 "..\..\MailTemplate.cshtml"
                                                                                                                                        Write(info);

#line default
#line hidden
WriteLiteral(@"</span>
                                                                        </td>
                                                                    </tr>
");
#line 108 "..\..\MailTemplate.cshtml"
                                                                }

#line default
#line hidden
WriteLiteral(@"                                                            </table>
                                                        </div>
");
#line 111 "..\..\MailTemplate.cshtml"
                                                    }

#line default
#line hidden
WriteLiteral(@"                                                </td>
                                                <td style=""text-align: right; font-size: 14px; padding: 6px 0; ");
#line 113 "..\..\MailTemplate.cshtml"
                                                                                                          // The previous-period cell mirrors the current one,
                                                                                                          // reading PreviousUrl, PreviousOk, Previous and
                                                                                                          // PreviousSubInfo with the same fallbacks. The only
                                                                                                          // markup difference is 1px instead of 2px top
                                                                                                          // padding on its sub-info block.
                                                                                                          Write(row.AlignVertical ? "vertical-align: top" : "");

#line default
#line hidden
WriteLiteral("\">\r\n                                                    <div>\r\n                     " +
"                                   <a href=\"");
#line 115 "..\..\MailTemplate.cshtml"
                                                                    Write(row.PreviousUrl);

#line default
#line hidden
WriteLiteral("\" style=\"text-decoration: none; color: ");
#line 115 "..\..\MailTemplate.cshtml"
                                                                                                         // Same three-way rule as CurrentOk: null is neutral,
                                                                                                         // true is OkColor and false is WarningColor.
                                                                                                         Write(!row.PreviousOk.HasValue ? "#141823" : row.PreviousOk.Value ? Model.OkColor : Model.WarningColor);

#line default
#line hidden
WriteLiteral("\">");
#line 115 "..\..\MailTemplate.cshtml"
                                                                                                                                                                                                                                       Write(string.IsNullOrEmpty(row.Previous) ? Model.NoValueCaption : row.Previous);

#line default
#line hidden
WriteLiteral("</a>\r\n                                                    </div>\r\n");
#line 117 "..\..\MailTemplate.cshtml"
                                                     if (row.PreviousSubInfo != null && row.PreviousSubInfo.Length > 0)
                                                    {

#line default
#line hidden
WriteLiteral("                                                        <div style=\"padding-top: 1p" +
"x\">\r\n                                                            <table st" +
"yle=\"width: 100% !important;\" cellspacing=\"0\" cellpadding=\"1\" width=\"100%\">\r\n" +
"");
#line 120 "..\..\MailTemplate.cshtml"
                                                                foreach (var info in row.PreviousSubInfo)
                                                                {

#line default
#line hidden
WriteLiteral("                                                                    <tr>\r\n             " +
"                                                           <td style=\"text-a" +
"lign: right\">\r\n                                                             " +
"               <span style=\"font-size: 10px; color: #898f9c\">");
#line 123 "..\..\MailTemplate.cshtml"
                                                                                                                                        Write(info);

#line default
#line hidden
WriteLiteral(@"</span>
                                                                        </td>
                                                                    </tr>
");
#line 126 "..\..\MailTemplate.cshtml"
                                                                }

#line default
#line hidden
WriteLiteral(@"                                                            </table>
                                                        </div>
");
#line 129 "..\..\MailTemplate.cshtml"
                                                    }

#line default
#line hidden
WriteLiteral("                                                </td>\r\n");
#line 131 "..\..\MailTemplate.cshtml"
                                                    // Guarded by the same TrendEnabled flag as the trend
                                                    // header, so each body row keeps the header's column
                                                    // count.
                                                    if(table.TrendEnabled)
                                                    {

#line default
#line hidden
WriteLiteral("                                                    <td style=\"text-align: right; fo" +
"nt-size: 14px; padding: 6px 0;");
#line 132 "..\..\MailTemplate.cshtml"
                                                                                                                Write(row.AlignVertical ? "vertical-align: top" : "");

#line default
#line hidden
WriteLiteral("\">\r\n                                                        <div>\r\n           " +
"                                                 <span style=\"color: ");
#line 134 "..\..\MailTemplate.cshtml"
                                                                                        // The trend colour depends on the text, not only on
                                                                                        // the flag. A null or empty Trend uses the neutral
                                                                                        // colour whatever TrendOk holds, while a non-empty
                                                                                        // Trend uses OkColor when TrendOk is true and
                                                                                        // WarningColor otherwise. Unlike the other value
                                                                                        // cells, the trend is plain text rather than a link.
                                                                                        Write(string.IsNullOrEmpty(row.Trend) ? "#141823" : row.TrendOk ? Model.OkColor : Model.WarningColor);

#line default
#line hidden
WriteLiteral(";\">");
#line 134 "..\..\MailTemplate.cshtml"
                                                                                                                                                                                                Write(string.IsNullOrEmpty(row.Trend) ? Model.NoValueCaption : row.Trend);

#line default
#line hidden
WriteLiteral("</span>\r\n                                                        </div>\r\n");
#line 136 "..\..\MailTemplate.cshtml"
                                                         // TrendSubInfo is a single string, so at most one
                                                         // grey line appears under the trend, and only when
                                                         // it has text.
                                                         if (!string.IsNullOrEmpty(row.TrendSubInfo))
                                                        {

#line default
#line hidden
WriteLiteral("                                                            <div style=\"padding-top: " +
"1px\">\r\n                                                                <span" +
" style=\"font-size: 10px; color: #898f9c\">");
#line 138 "..\..\MailTemplate.cshtml"
                                                                                                              Write(row.TrendSubInfo);

#line default
#line hidden
WriteLiteral("</span>\r\n                                                            </div>\r\n");
#line 140 "..\..\MailTemplate.cshtml"
                                                        }

#line default
#line hidden
WriteLiteral("                                                    </td>\r\n");
#line 142 "..\..\MailTemplate.cshtml"
                                                    }

#line default
#line hidden
WriteLiteral("                                            </tr>\r\n");
#line 144 "..\..\MailTemplate.cshtml"
                                        }

#line default
#line hidden
WriteLiteral(@"                                    </table>
                                </td>
                            </tr>
                        </table>
                    </td>
                </tr>
");
#line 151 "..\..\MailTemplate.cshtml"
}

#line default
#line hidden

#line 153 "..\..\MailTemplate.cshtml"
 // Groups are laid out two per row: i advances by 2, and each pass fills cells for Groups[i] and,
 // when it exists, Groups[i + 1]. With five groups the rows hold groups (0, 1), (2, 3) and (4).
 for (var i = 0; i < Model.Groups.Length; i += 2)
{

#line default
#line hidden
WriteLiteral(@"                <tr>
                    <td style=""padding-bottom: 10px"">
                        <table width=""100%"" style=""width: 100% !important; font-size: 14px; color: #141823;"" cellspacing=""0"" cellpadding=""2"">
                            <tr>
");
#line 157 "..\..\MailTemplate.cshtml"
                                // False only for the last group of an odd-length array; the inner
                                // loop then runs once, so no index past the end is read.
                                var hasSecondColumn = i + 1 < Model.Groups.Length;
                                for (var j = 0; j < (hasSecondColumn ? 2 : 1); j++)
                                {
                                    var group = Model.Groups[i + j];
                                    // A group with an empty Items array writes no cell. Its row
                                    // may then hold a single 50% cell, or be an empty row when
                                    // both groups in the pair are empty.
                                    if (group.Items.Length > 0)
                                    {

#line default
#line hidden
WriteLiteral(@"                                        <td style=""width: 50%; vertical-align: top"">
                                            <table style=""width: 100% !important;"" cellspacing=""0"" cellpadding=""0"" align=""center"" width=""100%"">
                                                <tr>
                                                    <td>
                                                        <table style=""width: 100% !important; border-collapse: collapse;"" cellspacing=""0"" cellpadding=""0"" width=""100%"">
                                                            <tr>
                                                                <td style=""font-size: 18px; text-transform: uppercase; text-align: left; color: #141823;""><a href=""");
#line 165 "..\..\MailTemplate.cshtml"
                                                                                                                                                                  // The group heading links to group.Url and is styled
                                                                                                                                                                  // like the comparison table titles above.
                                                                                                                                                                  Write(group.Url);

#line default
#line hidden
WriteLiteral("\" style=\"text-decoration: none; color: #141823\"> ");
#line 165 "..\..\MailTemplate.cshtml"
                                                                                                                                                                                               Write(group.Name);

#line default
#line hidden
WriteLiteral(@"</a></td>
                                                            </tr>
                                                        </table>
                                                    </td>
                                                </tr>
                                                <tr>
                                                    <td align=""center"" style=""padding: 6px 10px 10px 10px"">
                                                        <table style=""width: 100% !important; text-align: right; border-collapse: collapse;"" cellspacing=""0"" cellpadding=""0"" width=""100%"">
                                                            <tbody>
                                                                <tr>
                                                                    <td style=""line-height: 11px; padding: 0 5px"">
");
#line 173 "..\..\MailTemplate.cshtml"
                                                                         // Each item becomes a two-column line, with the name
                                                                         // at 80% width and the value at 20%, followed by a
                                                                         // thin bar row.
                                                                         foreach (var item in group.Items)
                                                                        {

#line default
#line hidden
WriteLiteral(@"                                                                            <div>
                                                                                <table style=""width: 100% !important"" width=""100%"">
                                                                                    <tbody>
                                                                                        <tr>
                                                                                            <td style=""width: 80% !important; text-align: left;""><span style=""font-size: 10px; line-height: 120%;"">");
#line 177 "..\..\MailTemplate.cshtml"
                                                                                                                                                                                       // DisplayName and DisplayValue are written as
                                                                                                                                                                                       // ready-made text; the template does no number
                                                                                                                                                                                       // formatting of its own.
                                                                                                                                                                                       Write(item.DisplayName);

#line default
#line hidden
WriteLiteral("</span></td>\r\n                                                                          " +
"                  <td style=\"text-align: right; width: 20%\"><span style=\"font-" +
"size: 10px; line-height: 120%;\">");
#line 178 "..\..\MailTemplate.cshtml"
                                                                                                                                                                         Write(item.DisplayValue);

#line default
#line hidden
WriteLiteral(@"</span></td>
                                                                                        </tr>
                                                                                        <tr>
                                                                                            <td colspan=""2"">
                                                                                                <table cellpadding=""0"" cellspacing=""0"" style=""line-height: 3px; font-size: 3px; width: 100% !important"" width=""100%"">
                                                                                                    <tbody>
                                                                                                        <tr>
");
#line 184 "..\..\MailTemplate.cshtml"
                                                                                                            // The bar is a blue cell sized by Percentage
                                                                                                            // followed by a grey cell that takes the rest of the
                                                                                                            // width. With Percentage 30, the blue cell gets
                                                                                                            // width 30% and the grey cell fills the remaining
                                                                                                            // 70%. With 0 or less, the blue cell is skipped and
                                                                                                            // the whole bar is grey.
                                                                                                            if (item.Percentage > 0)
                                                                                                            {

#line default
#line hidden
WriteLiteral("                                                                                         " +
"       <td width=\"");
#line 186 "..\..\MailTemplate.cshtml"
                                                                                                                                                   // Percentage goes straight into the width attribute
                                                                                                                                                   // before a literal % sign, so it has to be on a 0 to
                                                                                                                                                   // 100 scale; a fraction such as 0.3 would draw a
                                                                                                                                                   // 0.3% bar.
                                                                                                                                                   Write(item.Percentage);

#line default
#line hidden
WriteLiteral("%\" style=\"background: #196392\">&nbsp;</td>\r\n");
#line 187 "..\..\MailTemplate.cshtml"
                                                                                                            }

#line default
#line hidden
WriteLiteral(@"                                                                                                            <td style=""background: #e8e8e8"">&nbsp;</td>
                                                                                                        </tr>
                                                                                                    </tbody>
                                                                                                </table>
                                                                                            </td>
                                                                                        </tr>
                                                                                    </tbody>
                                                                                </table>
                                                                            </div>
");
#line 199 "..\..\MailTemplate.cshtml"
                                                                        }

#line default
#line hidden
WriteLiteral(@"                                                                    </td>
                                                                </tr>
                                                            </tbody>
                                                        </table>
                                                    </td>
                                                </tr>
                                            </table>
                                        </td>
");
#line 208 "..\..\MailTemplate.cshtml"
                                    }

#line default
#line hidden
#line 208 "..\..\MailTemplate.cshtml"
                                }

#line default
#line hidden
WriteLiteral(@"                            </tr>
                        </table>
                    </td>
                </tr>
");
#line 212 "..\..\MailTemplate.cshtml"
}

#line default
#line hidden
// Closes the outer layout table and the document. Each branch above closes its own rows, so the
// top-level table ends only here.
WriteLiteral(@"        </table>
    </center>
</body>
</html>

");
}
	}
}
