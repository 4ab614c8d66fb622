/*
 * Plain data holders with no logic. MailTemplateViewModel holds arrays of tables and groups, each
 * table holds rows, and each group holds items.
 */
namespace Oblatix.ManicTime.Server.Mailing
{
    /// <summary>
    /// What the report mail (MailTemplate) shows: tables of this and the previous period, then groups in two columns.
    /// </summary>
    public class MailTemplateViewModel
    {
        public string Title { get; set; }
        public string Subtitle { get; set; }
        public string ServerUrl { get; set; }
        public string DashboardUrl { get; set; }
        public string Period { get; set; }
        public int WorkTotalDays { get; set; }
        public int WeekendDays { get; set; }
        public int WorkFreeDays { get; set; }
        public string OkColor { get; set; }
        public string WarningColor { get; set; }
        public string NoValueCaption { get; set; }
        /// <summary>
        /// The arrays have no default value, so an unset Tables or Groups is null.
        /// </summary>
        public MailTemplateTable[] Tables { get; set; }
        public MailTemplateGroup[] Groups { get; set; }
    }

    public class MailTemplateTable
    {
        public string Title { get; set; }
        public string TitleUrl { get; set; }
        public bool TrendEnabled { get; set; }
        public MailTemplateRow[] Rows { get; set; }
    }

    public class MailTemplateRow
    {
        public string Title { get; set; }
        public string Subtitle { get; set; }
        public bool AlignVertical { get; set; }
        public string Current { get; set; }
        public string CurrentUrl { get; set; }
        /// <summary>
        /// CurrentOk and PreviousOk are nullable, so each has a third, unset state, while TrendOk
        /// is a plain bool.
        /// </summary>
        public bool? CurrentOk { get; set; }
        /// <summary>
        /// The current and previous sides each carry an array of sub-info strings, while
        /// TrendSubInfo is a single string.
        /// </summary>
        public string[] CurrentSubInfo { get; set; }
        public string Previous { get; set; }
        public string PreviousUrl { get; set; }
        public bool? PreviousOk { get; set; }
        public string[] PreviousSubInfo { get; set; }
        public string Trend { get; set; }
        public bool TrendOk { get; set; }
        public string TrendSubInfo { get; set; }
    }

    public class MailTemplateGroup
    {
        public string Name { get; set; }
        public string Url { get; set; }
        public MailTemplateGroupItem[] Items { get; set; }
    }

    public class MailTemplateGroupItem
    {
        public string DisplayName { get; set; }
        public string DisplayValue { get; set; }
        /// <summary>
        /// Holds whole numbers only.
        /// </summary>
        public int Percentage { get; set; }
    }
}
