// Stand-in for the DevExtreme ASP.NET server libraries, written from this program's callers:
// turns the client's filter arrays (["field", "op", value], lists joined by "and"/"or", ["!", [...]])
// and group keys into LINQ expressions.
using System;
using System.Collections;
using System.Globalization;
using System.Linq.Expressions;
using System.Reflection;

namespace DevExtreme.AspNet.Data
{
    static class FilterBuilder
    {
        static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

        public static Expression Build(ParameterExpression p, IList filter)
        {
            if (filter == null || filter.Count == 0) return null;
            if (filter[0] is string head)
                return head == "!" && filter[1] is IList inner ? Expression.Not(Build(p, inner))
                    : filter.Count == 2 ? Condition(p, head, "=", filter[1])
                    : Condition(p, head, Convert.ToString(filter[1], Inv), filter[2]);
            // Conditions joined by "and"/"or"; two side by side mean "and".
            Expression result = null;
            bool or = false;
            foreach (var item in filter)
            {
                if (item is string join) or = join.Equals("or", StringComparison.OrdinalIgnoreCase);
                else if (item is IList part && Build(p, part) is Expression e)
                {
                    result = result == null ? e : or ? Expression.OrElse(result, e) : Expression.AndAlso(result, e);
                    or = false;
                }
            }
            return result;
        }

        public static Expression Condition(ParameterExpression p, string field, string op, object value)
        {
            var m = Member(p, field);
            var type = Nullable.GetUnderlyingType(m.Type) ?? m.Type;
            bool canBeNull = !m.Type.IsValueType || m.Type != type;
            op = (op ?? "=").ToLowerInvariant();
            if (op is "contains" or "notcontains" or "startswith" or "endswith")
            {
                Expression s = type == typeof(string) ? m : Expression.Call(m, m.Type.GetMethod("ToString", Type.EmptyTypes));
                var method = op == "startswith" ? "StartsWith" : op == "endswith" ? "EndsWith" : "Contains";
                Expression call = Expression.Call(s, typeof(string).GetMethod(method, new[] { typeof(string) }), Param(Convert.ToString(value, Inv) ?? "", typeof(string)));
                var isNull = canBeNull ? Expression.Equal(m, Expression.Constant(null, m.Type)) : null;
                if (op == "notcontains")
                    return isNull == null ? Expression.Not(call) : Expression.OrElse(isNull, Expression.Not(call));
                return isNull == null ? call : Expression.AndAlso(Expression.Not(isNull), call);
            }
            if (!TryConvert(value, type, out var converted))
                return Expression.Constant(op == "<>");
            Expression left = converted == null && !canBeNull ? Expression.Convert(m, typeof(Nullable<>).MakeGenericType(type)) : m;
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

        // A captured value, which the provider sends as a query parameter.
        static Expression Param(object value, Type type)
        {
            var box = Activator.CreateInstance(typeof(Box<>).MakeGenericType(type));
            box.GetType().GetField("Value").SetValue(box, value);
            return Expression.Field(Expression.Constant(box), "Value");
        }

#pragma warning disable CS0649 // set by reflection
        sealed class Box<T> { public T Value; }
#pragma warning restore CS0649

        static bool TryConvert(object value, Type type, out object result)
        {
            result = null;
            var text = Convert.ToString(value, Inv);
            try
            {
                if (value == null) return true;
                result = type == typeof(string) ? text
                    : type == typeof(DateTime) ? (value is string ? ParseDate(text) : Convert.ToDateTime(value, Inv))
                    : type == typeof(DateTimeOffset) ? new DateTimeOffset(ParseDate(text))
                    : type == typeof(Guid) ? Guid.Parse(text)
                    : type == typeof(bool) ? bool.Parse(text)
                    : type.IsEnum ? (value is string ? Enum.Parse(type, text, true) : Enum.ToObject(type, Convert.ToInt64(value, Inv)))
                    : Convert.ChangeType(value, type, Inv);
                return true;
            }
            catch (Exception e) when (e is FormatException or InvalidCastException or OverflowException or ArgumentException)
            {
                return false;
            }
        }

        // The browser store writes dates as M/d/yyyy[ HH:mm:ss.fff] in local time, or as the data's own
        // ISO 8601 text ("2024-01-05T10:00:00", maybe with "Z"), which is taken as the clock time written.
        static DateTime ParseDate(string s)
            => DateTime.TryParseExact(s, new[] { "M/d/yyyy", "M/d/yyyy HH:mm:ss.fff", "M/d/yyyy HH:mm:ss" }, Inv, DateTimeStyles.None, out var d) ? d
                : DateTime.SpecifyKind(DateTime.Parse(s, Inv, DateTimeStyles.RoundtripKind), DateTimeKind.Unspecified);

        /// <summary>A member path such as "Name" or "Vendor.Name", in any case.</summary>
        public static Expression Member(Expression p, string path)
        {
            foreach (var name in path.Split('.'))
                p = Expression.Property(p, p.Type.GetProperty(name, BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase)
                    ?? throw new ArgumentException($"'{name}' is not a member of {p.Type.Name}."));
            return p;
        }

        public static bool IsSimple(Type t)
        {
            t = Nullable.GetUnderlyingType(t) ?? t;
            return t.IsPrimitive || t.IsEnum || t == typeof(string) || t == typeof(decimal) || t == typeof(DateTime) || t == typeof(DateTimeOffset) || t == typeof(Guid);
        }

        /// <summary>What a group level groups by: the member, a date part of it, or it rounded down to a step.</summary>
        public static Expression GroupKey(ParameterExpression p, GroupingInfo g)
        {
            var m = Member(p, g.Selector);
            var interval = g.GroupInterval;
            if (string.IsNullOrEmpty(interval)) return m;
            var type = Nullable.GetUnderlyingType(m.Type) ?? m.Type;
            if (decimal.TryParse(interval, NumberStyles.Number, Inv, out var step))
                return Expression.Subtract(m, Expression.Modulo(m, Expression.Constant(Convert.ChangeType(step, type, Inv), m.Type)));
            Expression d = m.Type == type ? m : Expression.Property(m, "Value");
            Expression Part(string name) => Expression.Property(d, name);
            var part = interval.ToLowerInvariant() switch
            {
                "quarter" => Expression.Divide(Expression.Add(Part("Month"), Expression.Constant(2)), Expression.Constant(3)),
                "dayofweek" => Expression.Convert(Part("DayOfWeek"), typeof(int)),
                "year" or "month" or "day" or "hour" or "minute" or "second" => Part(char.ToUpperInvariant(interval[0]) + interval[1..].ToLowerInvariant()),
                _ => throw new NotSupportedException($"Group interval '{interval}' is not supported."),
            };
            return m.Type == type ? part : Expression.Condition(Expression.Equal(m, Expression.Constant(null, m.Type)),
                Expression.Constant(null, typeof(int?)), Expression.Convert(part, typeof(int?)));
        }
    }
}
