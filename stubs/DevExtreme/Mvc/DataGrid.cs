// Stand-in for the DevExtreme ASP.NET server libraries, written from this program's callers:
// Html.DevExtreme().DataGrid<T>() collects the grid's options with a fluent builder and renders a
// <div> plus a <script> that creates the dxDataGrid widget over a DevExpress.data.AspNet store.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.IO;
using System.Linq.Expressions;
using System.Reflection;
using System.Text.Encodings.Web;
using System.Text.Json;
using Microsoft.AspNetCore.Html;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Rendering;
using Microsoft.AspNetCore.Mvc.Routing;
using Microsoft.Extensions.DependencyInjection;

namespace DevExtreme.AspNet.Mvc
{
    /// <summary>A JavaScript expression written into the options as it is.</summary>
    public sealed class JS
    {
        public JS(string expression) => Expression = expression;
        public string Expression { get; }
        public override string ToString() => Expression;
    }

    public enum SelectionMode { None, Single, Multiple }
    public enum GridColumnDataType { String, Number, Date, Boolean, Object, DateTime }
    public enum HorizontalAlignment { Left, Center, Right }
    public enum VerticalAlignment { Top, Center, Bottom }
    public enum GridEditMode { Batch, Cell, Row, Form, Popup }

    public static class HtmlHelperExtensions
    {
        public static WidgetFactory DevExtreme(this IHtmlHelper html) => new WidgetFactory(html.ViewContext);
    }

    public sealed class WidgetFactory
    {
        readonly ViewContext _context;
        internal WidgetFactory(ViewContext context) => _context = context;
        public DataGridBuilder<T> DataGrid<T>() => new DataGridBuilder<T>(_context);
    }

    /// <summary>Base of the option builders: each call sets one option of the widget's configuration object.</summary>
    public abstract class OptionsBuilder<TSelf> : IJsValue where TSelf : OptionsBuilder<TSelf>
    {
        internal readonly Dictionary<string, object> Options = new();

        object IJsValue.ToJsValue() => ToJsValue();
        internal virtual object ToJsValue() => Options;

        protected TSelf Set(string name, object value)
        {
            Options[name] = value;
            return (TSelf)this;
        }

        protected TSelf Nested<TBuilder>(string name, TBuilder builder, Action<TBuilder> configure) where TBuilder : OptionsBuilder<TBuilder>
        {
            if (Options.TryGetValue(name, out var existing) && existing is TBuilder same) builder = same;
            configure?.Invoke(builder);
            return Set(name, builder);
        }

        internal static void Write(TextWriter w, object value)
        {
            switch (value)
            {
                case null: w.Write("null"); break;
                case JS js: w.Write(js.Expression); break;
                case IJsValue v: Write(w, v.ToJsValue()); break;
                case Enum e: w.Write(JsonSerializer.Serialize(e.ToString().ToLowerInvariant())); break;
                case IDictionary<string, object> dict:
                    w.Write('{');
                    var first = true;
                    foreach (var kv in dict)
                    {
                        if (!first) w.Write(',');
                        first = false;
                        w.Write(JsonSerializer.Serialize(kv.Key));
                        w.Write(':');
                        Write(w, kv.Value);
                    }
                    w.Write('}');
                    break;
                case string s: w.Write(JsonSerializer.Serialize(s)); break;
                case IEnumerable list:
                    w.Write('[');
                    var sep = "";
                    foreach (var item in list) { w.Write(sep); Write(w, item); sep = ","; }
                    w.Write(']');
                    break;
                default: w.Write(JsonSerializer.Serialize(value, value.GetType())); break;
            }
        }
    }

    interface IJsValue { object ToJsValue(); }

    public sealed class DataGridBuilder<T> : OptionsBuilder<DataGridBuilder<T>>, IHtmlContent
    {
        readonly ViewContext _context;
        string _id = "dxDataGrid" + Guid.NewGuid().ToString("N").Substring(0, 8);

        internal DataGridBuilder(ViewContext context) => _context = context;

        public DataGridBuilder<T> ID(string id) { _id = id; return this; }
        public DataGridBuilder<T> DataSource(Func<DataSourceFactory, MvcDataSourceBuilder> configure)
            => Set("dataSource", configure(new DataSourceFactory(_context)));
        public DataGridBuilder<T> RemoteOperations(bool value) => Set("remoteOperations", value);
        public DataGridBuilder<T> ShowBorders(bool value) => Set("showBorders", value);
        public DataGridBuilder<T> ShowColumnLines(bool value) => Set("showColumnLines", value);
        public DataGridBuilder<T> ShowRowLines(bool value) => Set("showRowLines", value);
        public DataGridBuilder<T> AllowColumnResizing(bool value) => Set("allowColumnResizing", value);
        public DataGridBuilder<T> AllowColumnReordering(bool value) => Set("allowColumnReordering", value);
        public DataGridBuilder<T> KeyExpr(string value) => Set("keyExpr", value);
        public DataGridBuilder<T> Paging(Action<GridOptionsBuilder> configure) => Nested("paging", new GridOptionsBuilder(), configure);
        public DataGridBuilder<T> Pager(Action<GridOptionsBuilder> configure) => Nested("pager", new GridOptionsBuilder(), configure);
        public DataGridBuilder<T> Selection(Action<GridOptionsBuilder> configure) => Nested("selection", new GridOptionsBuilder(), configure);
        public DataGridBuilder<T> FilterRow(Action<GridOptionsBuilder> configure) => Nested("filterRow", new GridOptionsBuilder(), configure);
        public DataGridBuilder<T> HeaderFilter(Action<GridOptionsBuilder> configure) => Nested("headerFilter", new GridOptionsBuilder(), configure);
        public DataGridBuilder<T> GroupPanel(Action<GridOptionsBuilder> configure) => Nested("groupPanel", new GridOptionsBuilder(), configure);
        public DataGridBuilder<T> Grouping(Action<GridOptionsBuilder> configure) => Nested("grouping", new GridOptionsBuilder(), configure);
        public DataGridBuilder<T> SearchPanel(Action<GridOptionsBuilder> configure) => Nested("searchPanel", new GridOptionsBuilder(), configure);
        public DataGridBuilder<T> Editing(Action<EditingBuilder> configure) => Nested("editing", new EditingBuilder(), configure);

        public DataGridBuilder<T> Columns(Action<ColumnsFactory<T>> configure)
        {
            var factory = new ColumnsFactory<T>();
            configure(factory);
            return Set("columns", factory.Columns);
        }

        public void WriteTo(TextWriter writer, HtmlEncoder encoder)
        {
            writer.Write("<div id=\"");
            writer.Write(encoder.Encode(_id));
            writer.Write("\"></div>\n<script>\n(function (init) {\n" +
                "    if (window.jQuery && jQuery.fn.dxDataGrid) jQuery(init);\n" +
                "    else document.addEventListener(\"DOMContentLoaded\", function () { jQuery(init); });\n" +
                "})(function () {\n    jQuery(");
            writer.Write(JsonSerializer.Serialize("#" + _id));
            writer.Write(").dxDataGrid(");
            Write(writer, Options);
            writer.Write(");\n});\n</script>");
        }
    }

    /// <summary>Options of the grid's parts (paging, pager, selection, filter row, header filter, group panel, grouping, search panel).</summary>
    public sealed class GridOptionsBuilder : OptionsBuilder<GridOptionsBuilder>
    {
        public GridOptionsBuilder Visible(bool value) => Set("visible", value);
        public GridOptionsBuilder Enabled(bool value) => Set("enabled", value);
        public GridOptionsBuilder PageSize(int value) => Set("pageSize", value);
        public GridOptionsBuilder ShowPageSizeSelector(bool value) => Set("showPageSizeSelector", value);
        public GridOptionsBuilder AllowedPageSizes(params int[] value) => Set("allowedPageSizes", value);
        public GridOptionsBuilder ShowInfo(bool value) => Set("showInfo", value);
        public GridOptionsBuilder Mode(SelectionMode value) => Set("mode", value);
        public GridOptionsBuilder AutoExpandAll(bool value) => Set("autoExpandAll", value);
        public GridOptionsBuilder HighlightCaseSensitive(bool value) => Set("highlightCaseSensitive", value);
        public GridOptionsBuilder Width(int value) => Set("width", value);
        public GridOptionsBuilder Placeholder(string value) => Set("placeholder", value);
    }

    public sealed class EditingBuilder : OptionsBuilder<EditingBuilder>
    {
        public EditingBuilder Mode(GridEditMode value) => Set("mode", value);
        public EditingBuilder AllowAdding(bool value) => Set("allowAdding", value);
        public EditingBuilder AllowUpdating(bool value) => Set("allowUpdating", value);
        public EditingBuilder AllowDeleting(bool value) => Set("allowDeleting", value);
        public EditingBuilder Popup(Action<PopupBuilder> configure) => Nested("popup", new PopupBuilder(), configure);
    }

    public sealed class PopupBuilder : OptionsBuilder<PopupBuilder>
    {
        public PopupBuilder Title(string value) => Set("title", value);
        public PopupBuilder ShowTitle(bool value) => Set("showTitle", value);
        public PopupBuilder Width(int value) => Set("width", value);
        public PopupBuilder Height(int value) => Set("height", value);
        public PopupBuilder Position(Action<PositionBuilder> configure) => Nested("position", new PositionBuilder(), configure);
    }

    public sealed class PositionBuilder : OptionsBuilder<PositionBuilder>
    {
        static string Align(HorizontalAlignment h, VerticalAlignment v) => $"{h} {v}".ToLowerInvariant();
        public PositionBuilder My(HorizontalAlignment h, VerticalAlignment v) => Set("my", Align(h, v));
        public PositionBuilder At(HorizontalAlignment h, VerticalAlignment v) => Set("at", Align(h, v));
        public PositionBuilder Of(JS target) => Set("of", target);
        public PositionBuilder Of(string selector) => Set("of", selector);
    }

    public sealed class ColumnsFactory<T>
    {
        internal readonly List<ColumnBuilder> Columns = new();

        public ColumnBuilder Add()
        {
            var column = new ColumnBuilder();
            Columns.Add(column);
            return column;
        }

        /// <summary>A column bound to a member; its data type and caption come from the member unless set.</summary>
        public ColumnBuilder AddFor<TValue>(Expression<Func<T, TValue>> member)
        {
            var path = new List<string>();
            MemberInfo info = null;
            for (var e = member.Body is UnaryExpression u ? u.Operand : member.Body; e is MemberExpression m; e = m.Expression)
            {
                path.Insert(0, m.Member.Name);
                info ??= m.Member;
            }
            var column = Add().DataField(string.Join(".", path));
            var type = Nullable.GetUnderlyingType(typeof(TValue)) ?? typeof(TValue);
            var dataType = type == typeof(string) || type == typeof(char) || type == typeof(Guid) ? "string"
                : type == typeof(bool) ? "boolean"
                : type == typeof(DateTime) || type == typeof(DateTimeOffset) || type == typeof(DateOnly) ? "date"
                : type.IsPrimitive || type == typeof(decimal) ? "number" : null;
            if (dataType != null) column.Options["dataType"] = dataType;
            var display = info?.GetCustomAttribute<DisplayAttribute>()?.GetName();
            if (display != null) column.Caption(display);
            return column;
        }
    }

    public sealed class ColumnBuilder : OptionsBuilder<ColumnBuilder>
    {
        public ColumnBuilder DataField(string value) => Set("dataField", value);
        public ColumnBuilder Caption(string value) => Set("caption", value);
        public ColumnBuilder Visible(bool value) => Set("visible", value);
        public ColumnBuilder DataType(GridColumnDataType value) => Set("dataType", value);
        public ColumnBuilder Alignment(HorizontalAlignment value) => Set("alignment", value);
        public ColumnBuilder Width(int value) => Set("width", value);
        public ColumnBuilder Format(string value) => Set("format", value);
        public ColumnBuilder AllowEditing(bool value) => Set("allowEditing", value);
    }

    public sealed class DataSourceFactory
    {
        readonly ViewContext _context;
        internal DataSourceFactory(ViewContext context) => _context = context;
        /// <summary>A store that calls this application's controller actions.</summary>
        public MvcDataSourceBuilder Mvc() => new MvcDataSourceBuilder(_context);
    }

    /// <summary>Renders DevExpress.data.AspNet.createStore({ key, loadUrl, insertUrl, updateUrl, deleteUrl }).</summary>
    public sealed class MvcDataSourceBuilder : OptionsBuilder<MvcDataSourceBuilder>
    {
        readonly ViewContext _context;
        string _controller, _area;
        readonly Dictionary<string, string> _actions = new();

        internal MvcDataSourceBuilder(ViewContext context) => _context = context;

        public MvcDataSourceBuilder Controller(string name) { _controller = name; return this; }
        public MvcDataSourceBuilder Area(string name) { _area = name; return this; }
        public MvcDataSourceBuilder LoadAction(string name) => Action("loadUrl", name);
        public MvcDataSourceBuilder InsertAction(string name) => Action("insertUrl", name);
        public MvcDataSourceBuilder UpdateAction(string name) => Action("updateUrl", name);
        public MvcDataSourceBuilder DeleteAction(string name) => Action("deleteUrl", name);
        public MvcDataSourceBuilder Key(params string[] names) => Set("key", names.Length == 1 ? names[0] : names);
        public MvcDataSourceBuilder LoadParams(object value) => Set("loadParams", value);

        MvcDataSourceBuilder Action(string option, string name) { _actions[option] = name; return this; }

        internal override object ToJsValue()
        {
            var options = new Dictionary<string, object>(Options);
            foreach (var (option, action) in _actions)
                options[option] = Url(action);
            var w = new StringWriter();
            w.Write("DevExpress.data.AspNet.createStore(");
            Write(w, options);
            w.Write(')');
            return new JS(w.ToString());
        }

        // The action's URL from the app's routes (which include its PathBase); /api/{controller}/{action} if none matches.
        string Url(string action)
        {
            var http = _context?.HttpContext;
            var factory = http?.RequestServices?.GetService<IUrlHelperFactory>();
            var url = factory?.GetUrlHelper(_context).Action(action, _controller, new { area = _area ?? "" });
            return url ?? $"{http?.Request.PathBase.Value}/api/{_controller}/{action}";
        }
    }
}
