// Stand-in for the DevExtreme ASP.NET server libraries, written from this program's callers:
// the load options that the browser's DevExpress.data.AspNet store sends with each load request.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace DevExtreme.AspNet.Data
{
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
        [JsonConverter(typeof(TextConverter))]
        public string GroupInterval { get; set; }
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
        /// <summary>Nested lists of strings, numbers, booleans and nulls, e.g. [["Name","contains","x"],"or",["Id","=",3]].</summary>
        public IList Filter { get; set; }
        public string[] SearchExpr { get; set; }
        public string SearchOperation { get; set; }
        public object SearchValue { get; set; }
        /// <summary>Members that make the paging order stable; "Id" or the first simple member when none is given.</summary>
        public string[] PrimaryKey { get; set; }

        /// <summary>Fills the options from the raw request values, by the names the client sends.</summary>
        public static void Parse(DataSourceLoadOptionsBase o, Func<string, string> value)
        {
            T Json<T>(string name) where T : class
            {
                var s = value(name);
                return string.IsNullOrEmpty(s) ? null : JsonSerializer.Deserialize<T>(s, Options);
            }
            o.Skip = int.TryParse(value("skip"), out var skip) ? skip : 0;
            o.Take = int.TryParse(value("take"), out var take) ? take : 0;
            o.RequireTotalCount = bool.TryParse(value("requireTotalCount"), out var b) && b;
            o.RequireGroupCount = bool.TryParse(value("requireGroupCount"), out b) && b;
            o.IsCountQuery = bool.TryParse(value("isCountQuery"), out b) && b;
            o.Sort = Json<SortingInfo[]>("sort");
            o.Group = Json<GroupingInfo[]>("group");
            var filter = value("filter");
            if (!string.IsNullOrEmpty(filter))
                o.Filter = Plain(JsonDocument.Parse(filter).RootElement) as IList;
            var search = value("searchExpr");
            if (!string.IsNullOrEmpty(search))
                o.SearchExpr = search.StartsWith('[') ? Json<string[]>("searchExpr") : new[] { search.Trim('"') };
            o.SearchOperation = value("searchOperation");
            o.SearchValue = value("searchValue");
        }

        static readonly JsonSerializerOptions Options = new() { PropertyNameCaseInsensitive = true };

        static object Plain(JsonElement e) => e.ValueKind switch
        {
            JsonValueKind.Array => new List<object>(System.Linq.Enumerable.Select(e.EnumerateArray(), Plain)),
            JsonValueKind.String => e.GetString(),
            JsonValueKind.True => true,
            JsonValueKind.False => false,
            JsonValueKind.Number => e.TryGetInt64(out var l) ? l : e.TryGetDecimal(out var d) ? d : e.GetDouble(),
            JsonValueKind.Object => e.GetRawText(),
            _ => null,
        };
    }

    /// <summary>Reads a JSON string or number as text.</summary>
    internal sealed class TextConverter : JsonConverter<string>
    {
        public override string Read(ref Utf8JsonReader r, Type t, JsonSerializerOptions o)
            => r.TokenType == JsonTokenType.Number ? r.GetDecimal().ToString(CultureInfo.InvariantCulture) : r.GetString();
        public override void Write(Utf8JsonWriter w, string v, JsonSerializerOptions o) => w.WriteStringValue(v);
    }
}
