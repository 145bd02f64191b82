// Stand-in for the DevExtreme ASP.NET server libraries, written from this program's callers:
// the JSON shapes that the browser's DevExpress.data.AspNet store reads back.
using System.Collections;
using System.Text.Json.Serialization;

namespace DevExtreme.AspNet.Data.ResponseModel
{
    public class LoadResult
    {
        [JsonPropertyName("data")]
        public IEnumerable data { get; set; }

        /// <summary>-1 (left out of the JSON) unless asked for.</summary>
        [JsonIgnore]
        public int totalCount { get; set; } = -1;

        /// <summary>-1 (left out of the JSON) unless asked for.</summary>
        [JsonIgnore]
        public int groupCount { get; set; } = -1;

        [JsonPropertyName("summary"), JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
        public object[] summary { get; set; }

        [JsonInclude, JsonPropertyName("totalCount"), JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
        private int? TotalCountJson => totalCount < 0 ? null : totalCount;

        [JsonInclude, JsonPropertyName("groupCount"), JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
        private int? GroupCountJson => groupCount < 0 ? null : groupCount;
    }

    /// <summary>A group's key with its rows or subgroups, or with items null and only the row count.</summary>
    public class Group
    {
        [JsonPropertyName("key")]
        public object key { get; set; }

        [JsonPropertyName("items")]
        public IList items { get; set; }

        [JsonPropertyName("count"), JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
        public int? count { get; set; }
    }
}
