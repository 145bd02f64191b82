// Stand-in for the DevExtreme ASP.NET server libraries, written from this program's callers:
// applies the grid's filter, sort, paging, grouping and total summaries to an IQueryable by building
// expression trees, so a LINQ provider such as EF Core runs them in the database.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading;
using System.Threading.Tasks;
using DevExtreme.AspNet.Data.ResponseModel;

namespace DevExtreme.AspNet.Data
{
    public static class DataSourceLoader
    {
        public static LoadResult Load<T>(IEnumerable<T> source, DataSourceLoadOptionsBase options)
            => LoadAsync(source.AsQueryable(), options).GetAwaiter().GetResult();

        public static async Task<LoadResult> LoadAsync<T>(IQueryable<T> source, DataSourceLoadOptionsBase options, CancellationToken cancellationToken = default)
        {
            var o = options ?? new DataSourceLoadOptionsBase();
            var p = Expression.Parameter(typeof(T), "x");
            var q = source;
            var where = FilterBuilder.Build(p, o.Filter);
            if (o.SearchExpr?.Length > 0 && o.SearchValue != null)
            {
                var search = o.SearchExpr.Select(s => FilterBuilder.Condition(p, s, o.SearchOperation ?? "contains", o.SearchValue)).Aggregate(Expression.OrElse);
                where = where == null ? search : Expression.AndAlso(where, search);
            }
            if (where != null)
                q = q.Where(Expression.Lambda<Func<T, bool>>(where, p));

            var result = new LoadResult();
            if (o.IsCountQuery)
            {
                result.data = Array.Empty<object>();
                result.totalCount = q.Count();
                return result;
            }
            if (o.RequireTotalCount)
                result.totalCount = q.Count();
            if (o.TotalSummary?.Length > 0)
                result.summary = o.TotalSummary.Select(s => Summary(q, p, s)).ToArray();

            var groups = o.Group ?? Array.Empty<GroupingInfo>();
            int collapsed = Array.FindIndex(groups, g => g.IsExpanded == false);
            if (collapsed >= 0)
            {
                await LoadGroupCounts(q, p, groups.Take(Math.Min(collapsed + 1, 4)).ToArray(), o, result, cancellationToken);
                return result;
            }

            var keys = groups.Select(g => FilterBuilder.GroupKey(p, g)).ToArray();
            IOrderedQueryable<T> ordered = null;
            for (int i = 0; i < groups.Length; i++)
                ordered = OrderBy(q, ordered, Expression.Lambda(keys[i], p), groups[i].Desc);
            var sort = (o.Sort ?? Array.Empty<SortingInfo>()).Where(s => !string.IsNullOrEmpty(s.Selector)).ToList();
            foreach (var s in sort)
                ordered = OrderBy(q, ordered, Expression.Lambda(FilterBuilder.Member(p, s.Selector), p), s.Desc);
            if (o.Skip > 0 || o.Take > 0)
            {
                // A stable order so pages neither repeat nor skip rows.
                foreach (var k in StableKeys(typeof(T), o.PrimaryKey, ordered == null))
                    if (!sort.Any(s => string.Equals(s.Selector, k, StringComparison.OrdinalIgnoreCase)))
                        ordered = OrderBy(q, ordered, Expression.Lambda(FilterBuilder.Member(p, k), p), false);
            }
            q = ordered ?? q;
            if (o.Skip > 0) q = q.Skip(o.Skip);
            if (o.Take > 0) q = q.Take(o.Take);
            var rows = await ToListAsync(q, cancellationToken);

            if (groups.Length == 0)
            {
                result.data = rows;
                return result;
            }
            if (o.RequireGroupCount)
                result.groupCount = source.Provider.Execute<int>(Expression.Call(typeof(Queryable), "Count", new[] { keys[0].Type },
                    Expression.Call(typeof(Queryable), "Distinct", new[] { keys[0].Type },
                        Expression.Call(typeof(Queryable), "Select", new[] { typeof(T), keys[0].Type }, Where(source, where, p).Expression, Expression.Quote(Expression.Lambda(keys[0], p))))));
            var getters = keys.Select(k => Expression.Lambda<Func<T, object>>(Expression.Convert(k, typeof(object)), p).Compile()).ToArray();
            result.data = GroupRows(rows, getters, 0);
            return result;
        }

        static IQueryable<T> Where<T>(IQueryable<T> q, Expression where, ParameterExpression p)
            => where == null ? q : q.Where(Expression.Lambda<Func<T, bool>>(where, p));

        static IEnumerable<string> StableKeys(Type t, string[] primaryKey, bool unsorted)
        {
            if (primaryKey?.Length > 0) return primaryKey;
            var props = t.GetProperties();
            var id = props.FirstOrDefault(x => string.Equals(x.Name, "Id", StringComparison.OrdinalIgnoreCase));
            if (id != null) return new[] { id.Name };
            var first = props.FirstOrDefault(x => FilterBuilder.IsSimple(x.PropertyType));
            return unsorted && first != null ? new[] { first.Name } : Array.Empty<string>();
        }

        static IOrderedQueryable<T> OrderBy<T>(IQueryable<T> q, IOrderedQueryable<T> ordered, LambdaExpression key, bool desc)
        {
            var name = (ordered == null ? "OrderBy" : "ThenBy") + (desc ? "Descending" : "");
            var src = ordered ?? q;
            return (IOrderedQueryable<T>)src.Provider.CreateQuery<T>(Expression.Call(typeof(Queryable), name,
                new[] { typeof(T), key.ReturnType }, src.Expression, Expression.Quote(key)));
        }

        static List<Group> GroupRows<T>(IEnumerable<T> rows, Func<T, object>[] getters, int level)
        {
            var list = new List<Group>();
            foreach (var run in Runs(rows, getters[level]))
                list.Add(new Group
                {
                    key = run.Key,
                    items = level + 1 < getters.Length ? GroupRows(run.Value, getters, level + 1) : run.Value,
                });
            return list;
        }

        // Consecutive rows with equal keys (the rows are already ordered by the keys).
        static IEnumerable<KeyValuePair<object, List<T>>> Runs<T>(IEnumerable<T> rows, Func<T, object> key)
        {
            List<T> run = null;
            object current = null;
            foreach (var row in rows)
            {
                var k = key(row);
                if (run == null || !Equals(k, current))
                {
                    if (run != null) yield return new(current, run);
                    run = new List<T>();
                    current = k;
                }
                run.Add(row);
            }
            if (run != null) yield return new(current, run);
        }

        /// <summary>Key-and-count groups: GROUP BY in the query, then nested in memory; paging applies to the top level.</summary>
        static async Task LoadGroupCounts<T>(IQueryable<T> q, ParameterExpression p, GroupingInfo[] levels, DataSourceLoadOptionsBase o, LoadResult result, CancellationToken ct)
        {
            var keys = levels.Select(g => FilterBuilder.GroupKey(p, g)).ToArray();
            var slots = Enumerable.Range(0, 4).Select(i => keys[Math.Min(i, keys.Length - 1)]).ToArray();
            var keyType = typeof(GroupKey<,,,>).MakeGenericType(slots.Select(k => k.Type).ToArray());
            var keyInit = Expression.MemberInit(Expression.New(keyType),
                slots.Select((k, i) => Expression.Bind(keyType.GetProperty("K" + i), k)));
            var grouping = typeof(IGrouping<,>).MakeGenericType(keyType, typeof(T));
            var grouped = Expression.Call(typeof(Queryable), "GroupBy", new[] { typeof(T), keyType }, q.Expression, Expression.Quote(Expression.Lambda(keyInit, p)));

            var countType = typeof(GroupCount<>).MakeGenericType(keyType);
            var g = Expression.Parameter(grouping, "g");
            var counted = Expression.Call(typeof(Queryable), "Select", new[] { grouping, countType }, grouped, Expression.Quote(Expression.Lambda(
                Expression.MemberInit(Expression.New(countType),
                    Expression.Bind(countType.GetProperty("Key"), Expression.Property(g, "Key")),
                    Expression.Bind(countType.GetProperty("Count"), Expression.Call(typeof(Enumerable), "Count", new[] { typeof(T) }, g))), g)));

            var c = Expression.Parameter(countType, "c");
            Expression query = counted;
            for (int i = 0; i < keys.Length; i++)
            {
                var k = Expression.Property(Expression.Property(c, "Key"), "K" + i);
                query = Expression.Call(typeof(Queryable), (i == 0 ? "OrderBy" : "ThenBy") + (levels[i].Desc ? "Descending" : ""),
                    new[] { countType, k.Type }, query, Expression.Quote(Expression.Lambda(k, c)));
            }
            bool pageInQuery = keys.Length == 1;
            if (o.RequireGroupCount && pageInQuery)
                result.groupCount = q.Provider.Execute<int>(Expression.Call(typeof(Queryable), "Count", new[] { countType }, counted));
            if (pageInQuery && o.Skip > 0) query = Expression.Call(typeof(Queryable), "Skip", new[] { countType }, query, Expression.Constant(o.Skip));
            if (pageInQuery && o.Take > 0) query = Expression.Call(typeof(Queryable), "Take", new[] { countType }, query, Expression.Constant(o.Take));
            var row = Expression.MemberInit(Expression.New(typeof(GroupRow)),
                Enumerable.Range(0, keys.Length).Select(i => Expression.Bind(typeof(GroupRow).GetProperty("K" + i),
                    Expression.Convert(Expression.Property(Expression.Property(c, "Key"), "K" + i), typeof(object))))
                .Append(Expression.Bind(typeof(GroupRow).GetProperty("Count"), Expression.Property(c, "Count"))));
            query = Expression.Call(typeof(Queryable), "Select", new[] { countType, typeof(GroupRow) }, query, Expression.Quote(Expression.Lambda(row, c)));
            var rows = await ToListAsync(q.Provider.CreateQuery<GroupRow>(query), ct);

            var top = Nest(rows, keys.Length, 0);
            if (!pageInQuery)
            {
                if (o.RequireGroupCount) result.groupCount = top.Count;
                IEnumerable<Group> page = top.Skip(o.Skip);
                top = (o.Take > 0 ? page.Take(o.Take) : page).ToList();
            }
            result.data = top;
        }

        static List<Group> Nest(IEnumerable<GroupRow> rows, int depth, int level)
        {
            var list = new List<Group>();
            foreach (var run in Runs(rows, r => r.Get(level)))
            {
                var last = level + 1 == depth;
                list.Add(new Group
                {
                    key = run.Key,
                    items = last ? null : Nest(run.Value, depth, level + 1),
                    count = last ? run.Value[0].Count : run.Value.Sum(r => r.Count),
                });
            }
            return list;
        }

        static object Summary<T>(IQueryable<T> q, ParameterExpression p, SummaryInfo s)
        {
            var type = (s.SummaryType ?? "count").ToLowerInvariant();
            if (type == "count" || string.IsNullOrEmpty(s.Selector))
                return q.Count();
            var m = FilterBuilder.Member(p, s.Selector);
            var name = type switch { "sum" => "Sum", "min" => "Min", "max" => "Max", "avg" => "Average", _ => null };
            if (name == null) return null;
            if (!q.Any()) return name == "Sum" ? 0 : null;
            var typeArgs = name is "Min" or "Max" ? new[] { typeof(T), m.Type } : new[] { typeof(T) };
            return q.Provider.Execute(Expression.Call(typeof(Queryable), name, typeArgs, q.Expression, Expression.Quote(Expression.Lambda(m, p))));
        }

        static async Task<List<T>> ToListAsync<T>(IQueryable<T> q, CancellationToken ct)
        {
            if (q is not IAsyncEnumerable<T> asyncRows)
                return q.ToList();
            var list = new List<T>();
            await foreach (var row in asyncRows.WithCancellation(ct))
                list.Add(row);
            return list;
        }
    }

    /// <summary>Composite group key; unused slots repeat the first key.</summary>
    public sealed class GroupKey<T0, T1, T2, T3>
    {
        public T0 K0 { get; set; }
        public T1 K1 { get; set; }
        public T2 K2 { get; set; }
        public T3 K3 { get; set; }
    }

    public sealed class GroupCount<TKey>
    {
        public TKey Key { get; set; }
        public int Count { get; set; }
    }

    public sealed class GroupRow
    {
        public object K0 { get; set; }
        public object K1 { get; set; }
        public object K2 { get; set; }
        public object K3 { get; set; }
        public int Count { get; set; }
        internal object Get(int i) => i switch { 0 => K0, 1 => K1, 2 => K2, _ => K3 };
    }
}
