// Stand-in for the DevExtreme ASP.NET server libraries, written from this program's callers:
// turns the client's filter arrays (["field", "op", value], groups joined by "and"/"or", ["!", ...])
// and group keys into LINQ expressions.
using System;
using System.Collections;
using System.Globalization;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;

namespace DevExtreme.AspNet.Data
{
    static class FilterBuilder
    {
        static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

        // The browser store writes dates as M/d/yyyy[ HH:mm:ss.fff] in its local time.
        static readonly string[] DateFormats =
        {
            "M/d/yyyy", "M/d/yyyy HH:mm:ss.fff", "M/d/yyyy HH:mm:ss", "M/d/yyyy H:mm",
            "yyyy/M/d", "yyyy/M/d HH:mm:ss", "yyyy/M/d HH:mm:ss.fff",
        };

        public static Expression Build(ParameterExpression p, IList filter)
        {
            if (filter == null || filter.Count == 0) return null;
            if (filter[0] is string head)
            {
                if (head == "!" && filter.Count == 2 && filter[1] is IList inner)
                    return Expression.Not(Build(p, inner));
                if (filter.Count == 2) return Condition(p, head, "=", filter[1]);
                return Condition(p, head, Convert.ToString(filter[1], Inv), filter[2]);
            }
            // A group: conditions joined by "and"/"or"; two conditions side by side mean "and".
            Expression result = null;
            bool or = false;
            foreach (var item in filter)
            {
                if (item is string join) { or = join.Equals("or", StringComparison.OrdinalIgnoreCase); continue; }
                if (item is not IList part) continue;
                var e = Build(p, part);
                if (e == null) continue;
                result = result == null ? e : or ? Expression.OrElse(result, e) : Expression.AndAlso(result, e);
                or = false;
            }
            return result;
        }

        public static Expression Condition(ParameterExpression p, string field, string op, object value)
        {
            var m = Member(p, field);
            var type = Nullable.GetUnderlyingType(m.Type) ?? m.Type;
            op = (op ?? "=").ToLowerInvariant();
            if (op is "contains" or "notcontains" or "startswith" or "endswith")
            {
                Expression s = type == typeof(string) ? m : Expression.Call(m, m.Type.GetMethod("ToString", Type.EmptyTypes));
                var text = Param(Convert.ToString(value, Inv) ?? "", typeof(string));
                var method = op == "startswith" ? "StartsWith" : op == "endswith" ? "EndsWith" : "Contains";
                Expression call = Expression.Call(s, typeof(string).GetMethod(method, new[] { typeof(string) }), text);
                if (!m.Type.IsValueType || m.Type != type)
                {
                    var isNull = Expression.Equal(m, Expression.Constant(null, m.Type));
                    return op == "notcontains" ? Expression.OrElse(isNull, Expression.Not(call)) : Expression.AndAlso(Expression.Not(isNull), call);
                }
                return op == "notcontains" ? Expression.Not(call) : call;
            }
            if (!TryConvert(value, type, out var converted))
                return Expression.Constant(op == "<>");
            Expression left = m;
            if (converted == null && m.Type.IsValueType && m.Type == type)
                left = Expression.Convert(m, typeof(Nullable<>).MakeGenericType(type));
            var right = Param(converted, left.Type);
            if (type == typeof(string) && op is "<" or ">" or "<=" or ">=")
            {
                left = Expression.Call(typeof(string).GetMethod("Compare", new[] { typeof(string), typeof(string) }), left, right);
                right = Expression.Constant(0);
            }
            return op switch
            {
                "=" => Expression.Equal(left, right),
                "<>" => Expression.NotEqual(left, right),
                "<" => Expression.LessThan(left, right),
                ">" => Expression.GreaterThan(left, right),
                "<=" => Expression.LessThanOrEqual(left, right),
                ">=" => Expression.GreaterThanOrEqual(left, right),
                _ => throw new NotSupportedException($"Filter operation '{op}' is not supported."),
            };
        }

        // A captured value, so the provider sends it as a query parameter.
        static Expression Param(object value, Type type)
        {
            var box = Activator.CreateInstance(typeof(Box<>).MakeGenericType(type));
            box.GetType().GetField("Value").SetValue(box, value);
            return Expression.Field(Expression.Constant(box), "Value");
        }

        sealed class Box<T> { public T Value; }

        static bool TryConvert(object value, Type type, out object result)
        {
            result = null;
            if (value == null) return true;
            var text = Convert.ToString(value, Inv);
            try
            {
                if (type == typeof(string)) result = text;
                else if (type == typeof(DateTime)) result = value is string s ? ParseDate(s) : Convert.ToDateTime(value, Inv);
                else if (type == typeof(DateTimeOffset)) result = new DateTimeOffset(ParseDate(text));
                else if (type == typeof(Guid)) result = Guid.Parse(text);
                else if (type == typeof(bool)) result = value is bool b ? b : bool.Parse(text);
                else if (type.IsEnum) result = value is string ? Enum.Parse(type, text, true) : Enum.ToObject(type, Convert.ToInt64(value, Inv));
                else if (text.Length == 0) return false;
                else result = Convert.ChangeType(value, type, Inv);
                return true;
            }
            catch (Exception e) when (e is FormatException or InvalidCastException or OverflowException or ArgumentException)
            {
                return false;
            }
        }

        static DateTime ParseDate(string s)
        {
            if (DateTime.TryParseExact(s, DateFormats, Inv, DateTimeStyles.AllowWhiteSpaces, out var d)) return d;
            // ISO 8601 ("2024-01-05T10:00:00", with or without "Z"): the clock time as written.
            var iso = DateTime.Parse(s, Inv, DateTimeStyles.RoundtripKind);
            return DateTime.SpecifyKind(iso, DateTimeKind.Unspecified);
        }

        /// <summary>A member path such as "Name" or "Vendor.Name", matched without regard to case.</summary>
        public static Expression Member(Expression p, string path)
        {
            Expression e = p;
            foreach (var name in path.Split('.'))
            {
                var prop = e.Type.GetProperty(name, BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase)
                    ?? throw new ArgumentException($"'{name}' is not a member of {e.Type.Name}.");
                e = Expression.Property(e, prop);
            }
            return e;
        }

        public static bool IsSimple(Type t)
        {
            t = Nullable.GetUnderlyingType(t) ?? t;
            return t.IsPrimitive || t.IsEnum || t == typeof(string) || t == typeof(decimal) || t == typeof(DateTime) || t == typeof(DateTimeOffset) || t == typeof(Guid);
        }

        /// <summary>The key a group level sorts and groups by: the member, a date part of it, or it rounded down to a step.</summary>
        public static Expression GroupKey(ParameterExpression p, GroupingInfo g)
        {
            var m = Member(p, g.Selector);
            var interval = g.GroupInterval;
            if (string.IsNullOrEmpty(interval)) return m;
            var type = Nullable.GetUnderlyingType(m.Type) ?? m.Type;
            if (decimal.TryParse(interval, NumberStyles.Number, Inv, out var step))
                return Expression.Subtract(m, Expression.Modulo(m, Expression.Constant(Convert.ChangeType(step, type, Inv), m.Type)));
            Expression d = m.Type == type ? m : Expression.Property(m, "Value");
            Expression part = interval.ToLowerInvariant() switch
            {
                "year" => Expression.Property(d, "Year"),
                "quarter" => Expression.Divide(Expression.Add(Expression.Property(d, "Month"), Expression.Constant(2)), Expression.Constant(3)),
                "month" => Expression.Property(d, "Month"),
                "day" => Expression.Property(d, "Day"),
                "dayofweek" => Expression.Convert(Expression.Property(d, "DayOfWeek"), typeof(int)),
                "hour" => Expression.Property(d, "Hour"),
                "minute" => Expression.Property(d, "Minute"),
                "second" => Expression.Property(d, "Second"),
                _ => throw new NotSupportedException($"Group interval '{interval}' is not supported."),
            };
            if (m.Type == type) return part;
            return Expression.Condition(Expression.Equal(m, Expression.Constant(null, m.Type)),
                Expression.Constant(null, typeof(int?)), Expression.Convert(part, typeof(int?)));
        }
    }
}
