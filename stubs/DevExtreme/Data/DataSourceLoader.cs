// Stand-in for the DevExtreme ASP.NET server libraries, written from this program's callers:
// applies the grid's filter, search, sort, paging and grouping to an IQueryable as
// expression trees, so that a LINQ provider such as EF Core runs them in the database.
using System;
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
        public static async Task<LoadResult> LoadAsync<T>(IQueryable<T> source, DataSourceLoadOptionsBase options, CancellationToken cancellationToken = default)
        {
            var o = options ?? new DataSourceLoadOptionsBase();
            var p = Expression.Parameter(typeof(T), "x");
            var where = FilterBuilder.Build(p, o.Filter);
            if (o.SearchExpr?.Length > 0 && o.SearchValue != null)
            {
                var search = o.SearchExpr.Select(s => FilterBuilder.Condition(p, s, o.SearchOperation ?? "contains", o.SearchValue)).Aggregate(Expression.OrElse);
                where = where == null ? search : Expression.AndAlso(where, search);
            }
            var q = where == null ? source : source.Where(Expression.Lambda<Func<T, bool>>(where, p));

            // Unlike the real DevExtreme loader, this stub never computes total or group summaries
            // and never fills a summary.
            var result = new LoadResult { data = Array.Empty<object>() };
            if (o.RequireTotalCount || o.IsCountQuery)
                result.totalCount = q.Count();
            if (o.IsCountQuery)
                return result;

            var groups = o.Group ?? Array.Empty<GroupingInfo>();
            var keys = groups.Select(g => FilterBuilder.GroupKey(p, g)).ToArray();
            int collapsed = Array.FindIndex(groups, g => g.IsExpanded == false);
            if (collapsed >= 0)
            {
                result.data = await GroupCounts(q, p, keys.Take(Math.Min(collapsed + 1, 8)).ToArray(), groups, o, result, cancellationToken);
                return result;
            }

            var ordered = q;
            for (int i = 0; i < groups.Length; i++)
                ordered = OrderBy(ordered, Expression.Lambda(keys[i], p), groups[i].Desc, i == 0);
            var sort = (o.Sort ?? Array.Empty<SortingInfo>()).Where(s => !string.IsNullOrEmpty(s.Selector)).ToList();
            foreach (var s in sort)
                ordered = OrderBy(ordered, Expression.Lambda(FilterBuilder.Member(p, s.Selector), p), s.Desc, ordered == q);
            if (o.Skip > 0 || o.Take > 0)
            {
                // A unique last sort key, so that pages neither repeat nor skip rows.
                foreach (var k in StableKeys(typeof(T), o.PrimaryKey).Where(k => !sort.Any(s => s.Selector.Equals(k, StringComparison.OrdinalIgnoreCase))))
                    ordered = OrderBy(ordered, Expression.Lambda(FilterBuilder.Member(p, k), p), false, ordered == q);
                if (o.Skip > 0) ordered = ordered.Skip(o.Skip);
                if (o.Take > 0) ordered = ordered.Take(o.Take);
            }
            var rows = await ToListAsync(ordered, cancellationToken);
            if (groups.Length == 0)
            {
                result.data = rows;
                return result;
            }
            if (o.RequireGroupCount)
                result.groupCount = q.Provider.Execute<int>(Call("Count", new[] { keys[0].Type },
                    Call("Distinct", new[] { keys[0].Type }, Call("Select", new[] { typeof(T), keys[0].Type }, q.Expression, Expression.Lambda(keys[0], p)))));
            var getters = keys.Select(k => Expression.Lambda<Func<T, object>>(Expression.Convert(k, typeof(object)), p).Compile()).ToArray();
            result.data = Nest(rows, 0, getters.Length, (row, level) => getters[level](row), run => run, null);
            return result;
        }

        static MethodCallExpression Call(string method, Type[] types, Expression source, LambdaExpression lambda = null)
            => lambda == null ? Expression.Call(typeof(Queryable), method, types, source)
                : Expression.Call(typeof(Queryable), method, types, source, Expression.Quote(lambda));

        static IQueryable<T> OrderBy<T>(IQueryable<T> q, LambdaExpression key, bool desc, bool first)
            => q.Provider.CreateQuery<T>(Call((first ? "OrderBy" : "ThenBy") + (desc ? "Descending" : ""), new[] { typeof(T), key.ReturnType }, q.Expression, key));

        static IEnumerable<string> StableKeys(Type t, string[] primaryKey)
        {
            var props = t.GetProperties();
            var key = props.FirstOrDefault(x => x.Name.Equals("Id", StringComparison.OrdinalIgnoreCase)) ?? props.FirstOrDefault(x => FilterBuilder.IsSimple(x.PropertyType));
            return primaryKey?.Length > 0 ? primaryKey : key == null ? Array.Empty<string>() : new[] { key.Name };
        }

        /// <summary>Groups consecutive rows (already ordered by the keys) level by level.</summary>
        static List<Group> Nest<T>(IEnumerable<T> rows, int level, int depth, Func<T, int, object> key, Func<List<T>, System.Collections.IList> leaf, Func<List<T>, int?> count)
        {
            var groups = new List<Group>();
            List<T> run = null;
            void Close()
            {
                var last = level + 1 == depth;
                var g = groups[^1];
                g.items = last ? leaf(run) : Nest(run, level + 1, depth, key, leaf, count);
                g.count = count?.Invoke(run);
            }
            foreach (var row in rows)
            {
                var k = key(row, level);
                if (run == null || !Equals(k, groups[^1].key))
                {
                    if (run != null) Close();
                    groups.Add(new Group { key = k });
                    run = new List<T>();
                }
                run.Add(row);
            }
            if (run != null) Close();
            return groups;
        }

        /// <summary>Keys and row counts: GROUP BY in the query, nested in memory; paging counts top-level groups.</summary>
        static async Task<List<Group>> GroupCounts<T>(IQueryable<T> q, ParameterExpression p, Expression[] keys, GroupingInfo[] groups, DataSourceLoadOptionsBase o, LoadResult result, CancellationToken ct)
        {
            // The composite key has eight slots; unused ones repeat the first key.
            var slots = Enumerable.Range(0, 8).Select(i => keys[Math.Min(i, keys.Length - 1)]).ToArray();
            var keyType = typeof(GroupKey<,,,,,,,>).MakeGenericType(slots.Select(k => k.Type).ToArray());
            var keyInit = Expression.MemberInit(Expression.New(keyType), slots.Select((k, i) => Expression.Bind(keyType.GetProperty("K" + i), k)));
            var grouped = Call("GroupBy", new[] { typeof(T), keyType }, q.Expression, Expression.Lambda(keyInit, p));

            var countType = typeof(GroupCount<>).MakeGenericType(keyType);
            var g = Expression.Parameter(typeof(IGrouping<,>).MakeGenericType(keyType, typeof(T)), "g");
            var counted = Call("Select", new[] { g.Type, countType }, grouped, Expression.Lambda(Expression.MemberInit(Expression.New(countType),
                Expression.Bind(countType.GetProperty("Key"), Expression.Property(g, "Key")),
                Expression.Bind(countType.GetProperty("Count"), Expression.Call(typeof(Enumerable), "Count", new[] { typeof(T) }, g))), g));

            var c = Expression.Parameter(countType, "c");
            Expression Slot(int i) => Expression.Property(Expression.Property(c, "Key"), "K" + i);
            Expression query = counted;
            for (int i = 0; i < keys.Length; i++)
                query = Call((i == 0 ? "OrderBy" : "ThenBy") + (groups[i].Desc ? "Descending" : ""), new[] { countType, keys[i].Type }, query, Expression.Lambda(Slot(i), c));
            bool single = keys.Length == 1;
            if (single && o.RequireGroupCount)
                result.groupCount = q.Provider.Execute<int>(Call("Count", new[] { countType }, counted));
            if (single && o.Skip > 0) query = Expression.Call(typeof(Queryable), "Skip", new[] { countType }, query, Expression.Constant(o.Skip));
            if (single && o.Take > 0) query = Expression.Call(typeof(Queryable), "Take", new[] { countType }, query, Expression.Constant(o.Take));
            var row = Expression.MemberInit(Expression.New(typeof(GroupRow)),
                Expression.Bind(typeof(GroupRow).GetProperty("Keys"), Expression.NewArrayInit(typeof(object), keys.Select((_, i) => Expression.Convert(Slot(i), typeof(object))))),
                Expression.Bind(typeof(GroupRow).GetProperty("Count"), Expression.Property(c, "Count")));
            var rows = await ToListAsync(q.Provider.CreateQuery<GroupRow>(Call("Select", new[] { countType, typeof(GroupRow) }, query, Expression.Lambda(row, c))), ct);

            var top = Nest(rows, 0, keys.Length, (r, level) => r.Keys[level], run => null, run => run.Sum(r => r.Count));
            if (single) return top;
            if (o.RequireGroupCount) result.groupCount = top.Count;
            var page = top.Skip(o.Skip);
            return (o.Take > 0 ? page.Take(o.Take) : page).ToList();
        }

        static async Task<List<T>> ToListAsync<T>(IQueryable<T> q, CancellationToken ct)
        {
            if (q is not IAsyncEnumerable<T> rows)
                return q.ToList();
            var list = new List<T>();
            await foreach (var row in rows.WithCancellation(ct))
                list.Add(row);
            return list;
        }
    }

    public sealed class GroupKey<T0, T1, T2, T3, T4, T5, T6, T7>
    {
        public T0 K0 { get; set; }
        public T1 K1 { get; set; }
        public T2 K2 { get; set; }
        public T3 K3 { get; set; }
        public T4 K4 { get; set; }
        public T5 K5 { get; set; }
        public T6 K6 { get; set; }
        public T7 K7 { get; set; }
    }

    public sealed class GroupCount<TKey>
    {
        public TKey Key { get; set; }
        public int Count { get; set; }
    }

    public sealed class GroupRow
    {
        public object[] Keys { get; set; }
        public int Count { get; set; }
    }
}
