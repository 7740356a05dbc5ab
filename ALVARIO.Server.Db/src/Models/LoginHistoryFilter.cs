/*
 * Query settings that GetRecordsAsync applies: a time range, four case-insensitive substring
 * searches where empty means no filter, type and status choices, and the sort column and order.
 */
using System;

namespace ALVARIO.Server.Db.Models
{
    internal class LoginHistoryFilter
    {
        public LoginHistoryFilterTimeRange TimeRange { get; set; }
        public string Domain { get; set; }
        public string User { get; set; }
        public string Host { get; set; }
        public string Identifier { get; set; }
        public LoginHistoryFilterType Type { get; set; }
        public LoginHistoryFilterStatus Status { get; set; }
        public LoginHistoryFilterSortColumn Sort { get; set; }
        public SortOrder Order { get; set; }
    }
}
