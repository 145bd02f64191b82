// Stand-in for the DevExtreme ASP.NET server libraries, written from this program's callers:
// the load options that the browser's DevExpress.data.AspNet store sends with each load request.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Text.Json;

namespace DevExtreme.AspNet.Data
{
    /// <summary>One sort level: member path and direction.</summary>
    public class SortingInfo
    {
        public string Selector { get; set; }
        public bool Desc { get; set; }
    }

    /// <summary>One group level. IsExpanded false asks for keys and counts only; GroupInterval is
    /// "year", "quarter", "month", "day", "dayOfWeek", "hour", "minute", "second" or a number.</summary>
    public class GroupingInfo : SortingInfo
    {
        public bool? IsExpanded { get; set; }
        public string GroupInterval { get; set; }
    }

    /// <summary>One summary item: member path and "count", "sum", "min", "max" or "avg".</summary>
    public class SummaryInfo
    {
        public string Selector { get; set; }
        public string SummaryType { get; set; }
    }

    public class DataSourceLoadOptionsBase
    {
        public int Skip { get; set; }
        public int Take { get; set; }
        public bool RequireTotalCount { get; set; }
        public bool RequireGroupCount { get; set; }
        public bool IsCountQuery { get; set; }
        public SortingInfo[] Sort { get; set; }
        public GroupingInfo[] Group { get; set; }
        /// <summary>Filter expression as nested lists of strings, numbers, booleans and nulls.</summary>
        public IList Filter { get; set; }
        public SummaryInfo[] TotalSummary { get; set; }
        public string[] SearchExpr { get; set; }
        public string SearchOperation { get; set; }
        public object SearchValue { get; set; }
        /// <summary>Members that make the paging order stable; "Id" is used when none is given.</summary>
        public string[] PrimaryKey { get; set; }

        /// <summary>Fills the options from raw request values (names as the client sends them).</summary>
        public static void Parse(DataSourceLoadOptionsBase o, Func<string, string> value)
        {
            int Int(string k) => int.TryParse(value(k), NumberStyles.Integer, CultureInfo.InvariantCulture, out var i) ? i : 0;
            bool Bool(string k) => bool.TryParse(value(k), out var b) && b;
            T Json<T>(string k) where T : class
            {
                var s = value(k);
                return string.IsNullOrEmpty(s) ? null : JsonSerializer.Deserialize<T>(s, JsonOptions);
            }
            o.Skip = Int("skip");
            o.Take = Int("take");
            o.RequireTotalCount = Bool("requireTotalCount");
            o.RequireGroupCount = Bool("requireGroupCount");
            o.IsCountQuery = Bool("isCountQuery");
            o.Sort = Json<SortingInfo[]>("sort");
            o.Group = Json<GroupingInfo[]>("group");
            o.TotalSummary = Json<SummaryInfo[]>("totalSummary");
            var filter = value("filter");
            if (!string.IsNullOrEmpty(filter))
                o.Filter = ToPlain(JsonDocument.Parse(filter).RootElement) as IList;
            var search = value("searchExpr");
            if (!string.IsNullOrEmpty(search))
                o.SearchExpr = search.TrimStart().StartsWith('[') ? JsonSerializer.Deserialize<string[]>(search) : new[] { search.Trim('"') };
            o.SearchOperation = value("searchOperation");
            o.SearchValue = value("searchValue");
        }

        static readonly JsonSerializerOptions JsonOptions = new() { PropertyNameCaseInsensitive = true, NumberHandling = System.Text.Json.Serialization.JsonNumberHandling.AllowReadingFromString };

        static object ToPlain(JsonElement e)
        {
            switch (e.ValueKind)
            {
                case JsonValueKind.Array:
                    var list = new List<object>();
                    foreach (var i in e.EnumerateArray()) list.Add(ToPlain(i));
                    return list;
                case JsonValueKind.String: return e.GetString();
                case JsonValueKind.True: return true;
                case JsonValueKind.False: return false;
                case JsonValueKind.Number:
                    if (e.TryGetInt64(out var l)) return l;
                    if (e.TryGetDecimal(out var d)) return d;
                    return e.GetDouble();
                case JsonValueKind.Object: return e.GetRawText();
                default: return null;
            }
        }
    }
}
