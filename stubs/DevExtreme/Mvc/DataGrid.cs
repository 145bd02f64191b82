// Stand-in for the DevExtreme ASP.NET server libraries, written from this program's callers:
// Html.DevExtreme().DataGrid<T>() gathers the grid's options with a fluent builder and renders a
// <div> plus a <script> that creates the dxDataGrid widget over a DevExpress.data.AspNet store.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq.Expressions;
using System.Text.Encodings.Web;
using System.Text.Json;
using Microsoft.AspNetCore.Html;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Rendering;
using Microsoft.AspNetCore.Mvc.Routing;
using Microsoft.Extensions.DependencyInjection;

namespace DevExtreme.AspNet.Mvc
{
    /// <summary>A JavaScript expression, written into the options as it is.</summary>
    public sealed class JS
    {
        public JS(string expression) => Expression = expression;
        public string Expression { get; }
    }

    // Enum values are written as their lower-case names ("multiple", "datetime", "popup").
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
        /// <summary>
        /// Unlike the real DevExtreme factory, which creates many widgets, this stub offers only
        /// DataGrid.
        /// </summary>
        public DataGridBuilder<T> DataGrid<T>() => new DataGridBuilder<T>(_context);
    }

    /// <summary>Each call sets one option of the widget's configuration object.</summary>
    public abstract class OptionsBuilder<TSelf> : IOptions where TSelf : OptionsBuilder<TSelf>
    {
        internal readonly Dictionary<string, object> Options = new();
        object IOptions.Value => Value;
        internal virtual object Value => Options;

        protected TSelf Set(string name, object value)
        {
            Options[name] = value;
            return (TSelf)this;
        }

        protected TSelf Nested<TBuilder>(string name, TBuilder builder, Action<TBuilder> configure) where TBuilder : OptionsBuilder<TBuilder>
        {
            configure(Options.TryGetValue(name, out var old) && old is TBuilder same ? builder = same : builder);
            return Set(name, builder);
        }

        internal static void Write(TextWriter w, object value)
        {
            switch (value)
            {
                case JS js: w.Write(js.Expression); break;
                case IOptions builder: Write(w, builder.Value); break;
                case Enum e: w.Write(JsonSerializer.Serialize(e.ToString().ToLowerInvariant())); break;
                case IDictionary<string, object> dict:
                    var sep = "{";
                    foreach (var kv in dict) { w.Write(sep + JsonSerializer.Serialize(kv.Key) + ":"); Write(w, kv.Value); sep = ","; }
                    w.Write(dict.Count == 0 ? "{}" : "}");
                    break;
                case IEnumerable list when value is not string:
                    w.Write('[');
                    sep = "";
                    foreach (var item in list) { w.Write(sep); Write(w, item); sep = ","; }
                    w.Write(']');
                    break;
                default: w.Write(JsonSerializer.Serialize(value)); break;
            }
        }
    }

    interface IOptions { object Value { get; } }

    /// <summary>
    /// Only the options listed below have methods in this stub, while the real DevExtreme builder
    /// has a method for each dxDataGrid option.
    /// </summary>
    public sealed class DataGridBuilder<T> : OptionsBuilder<DataGridBuilder<T>>, IHtmlContent
    {
        readonly ViewContext _context;
        string _id = "dxDataGrid" + Guid.NewGuid().ToString("N")[..8];

        internal DataGridBuilder(ViewContext context) => _context = context;

        public DataGridBuilder<T> ID(string id) { _id = id; return this; }
        public DataGridBuilder<T> DataSource(Func<DataSourceFactory, MvcDataSourceBuilder> configure) => Set("dataSource", configure(new DataSourceFactory(_context)));
        public DataGridBuilder<T> RemoteOperations(bool v) => Set("remoteOperations", v);
        public DataGridBuilder<T> ShowBorders(bool v) => Set("showBorders", v);
        public DataGridBuilder<T> ShowColumnLines(bool v) => Set("showColumnLines", v);
        public DataGridBuilder<T> AllowColumnResizing(bool v) => Set("allowColumnResizing", v);
        public DataGridBuilder<T> AllowColumnReordering(bool v) => Set("allowColumnReordering", v);
        public DataGridBuilder<T> Paging(Action<GridOptionsBuilder> c) => Part("paging", c);
        public DataGridBuilder<T> Pager(Action<GridOptionsBuilder> c) => Part("pager", c);
        public DataGridBuilder<T> Selection(Action<GridOptionsBuilder> c) => Part("selection", c);
        public DataGridBuilder<T> FilterRow(Action<GridOptionsBuilder> c) => Part("filterRow", c);
        public DataGridBuilder<T> HeaderFilter(Action<GridOptionsBuilder> c) => Part("headerFilter", c);
        public DataGridBuilder<T> GroupPanel(Action<GridOptionsBuilder> c) => Part("groupPanel", c);
        public DataGridBuilder<T> Grouping(Action<GridOptionsBuilder> c) => Part("grouping", c);
        public DataGridBuilder<T> SearchPanel(Action<GridOptionsBuilder> c) => Part("searchPanel", c);
        public DataGridBuilder<T> Editing(Action<EditingBuilder> c) => Nested("editing", new EditingBuilder(), c);
        DataGridBuilder<T> Part(string name, Action<GridOptionsBuilder> c) => Nested(name, new GridOptionsBuilder(), c);

        public DataGridBuilder<T> Columns(Action<ColumnsFactory<T>> configure)
        {
            var factory = new ColumnsFactory<T>();
            configure(factory);
            return Set("columns", factory.Columns);
        }

        public void WriteTo(TextWriter writer, HtmlEncoder encoder)
        {
            // jQuery and dx.all.js may be loaded after this markup (at the end of the layout's body).
            writer.Write($"<div id=\"{encoder.Encode(_id)}\"></div>\n<script>\n(function (init) {{\n" +
                "    if (window.jQuery && jQuery.fn.dxDataGrid) jQuery(init);\n" +
                "    else document.addEventListener(\"DOMContentLoaded\", function () { jQuery(init); });\n" +
                $"}})(function () {{\n    jQuery({JsonSerializer.Serialize("#" + _id)}).dxDataGrid(");
            Write(writer, Options);
            writer.Write(");\n});\n</script>");
        }
    }

    /// <summary>Options of the grid's parts: paging, pager, selection, filter row, header filter, group panel, grouping, search panel.</summary>
    public sealed class GridOptionsBuilder : OptionsBuilder<GridOptionsBuilder>
    {
        public GridOptionsBuilder Visible(bool v) => Set("visible", v);
        public GridOptionsBuilder PageSize(int v) => Set("pageSize", v);
        public GridOptionsBuilder ShowPageSizeSelector(bool v) => Set("showPageSizeSelector", v);
        public GridOptionsBuilder AllowedPageSizes(params int[] v) => Set("allowedPageSizes", v);
        public GridOptionsBuilder ShowInfo(bool v) => Set("showInfo", v);
        public GridOptionsBuilder Mode(SelectionMode v) => Set("mode", v);
        public GridOptionsBuilder AutoExpandAll(bool v) => Set("autoExpandAll", v);
        public GridOptionsBuilder HighlightCaseSensitive(bool v) => Set("highlightCaseSensitive", v);
    }

    public sealed class EditingBuilder : OptionsBuilder<EditingBuilder>
    {
        public EditingBuilder Mode(GridEditMode v) => Set("mode", v);
        public EditingBuilder AllowAdding(bool v) => Set("allowAdding", v);
        public EditingBuilder AllowUpdating(bool v) => Set("allowUpdating", v);
        public EditingBuilder AllowDeleting(bool v) => Set("allowDeleting", v);
        public EditingBuilder Popup(Action<PopupBuilder> c) => Nested("popup", new PopupBuilder(), c);
    }

    public sealed class PopupBuilder : OptionsBuilder<PopupBuilder>
    {
        public PopupBuilder Title(string v) => Set("title", v);
        public PopupBuilder ShowTitle(bool v) => Set("showTitle", v);
        public PopupBuilder Width(int v) => Set("width", v);
        public PopupBuilder Height(int v) => Set("height", v);
        public PopupBuilder Position(Action<PositionBuilder> c) => Nested("position", new PositionBuilder(), c);
    }

    public sealed class PositionBuilder : OptionsBuilder<PositionBuilder>
    {
        public PositionBuilder My(HorizontalAlignment h, VerticalAlignment v) => Set("my", $"{h} {v}".ToLowerInvariant());
        public PositionBuilder At(HorizontalAlignment h, VerticalAlignment v) => Set("at", $"{h} {v}".ToLowerInvariant());
        public PositionBuilder Of(JS target) => Set("of", target);
    }

    public sealed class ColumnsFactory<T>
    {
        internal readonly List<ColumnBuilder> Columns = new();

        /// <summary>A column bound to a member; its data type comes from the member's type unless set.</summary>
        public ColumnBuilder AddFor<TValue>(Expression<Func<T, TValue>> member)
        {
            var path = new List<string>();
            for (var e = member.Body is UnaryExpression u ? u.Operand : member.Body; e is MemberExpression m; e = m.Expression)
                path.Insert(0, m.Member.Name);
            var type = Nullable.GetUnderlyingType(typeof(TValue)) ?? typeof(TValue);
            var dataType = type == typeof(string) || type == typeof(char) || type == typeof(Guid) ? "string"
                : type == typeof(bool) ? "boolean"
                : type == typeof(DateTime) || type == typeof(DateTimeOffset) || type == typeof(DateOnly) ? "date"
                : type.IsPrimitive || type == typeof(decimal) ? "number" : null;
            // Unlike the real AddFor, this stub reads no data annotations such as [Display] or
            // [Required] from the member, so no caption or validation rules are set. Only
            // dataField and, for known types, dataType are set.
            var column = new ColumnBuilder().DataField(string.Join(".", path));
            if (dataType != null) column.Options["dataType"] = dataType;
            Columns.Add(column);
            return column;
        }
    }

    public sealed class ColumnBuilder : OptionsBuilder<ColumnBuilder>
    {
        public ColumnBuilder DataField(string v) => Set("dataField", v);
        public ColumnBuilder Caption(string v) => Set("caption", v);
        public ColumnBuilder Visible(bool v) => Set("visible", v);
        public ColumnBuilder DataType(GridColumnDataType v) => Set("dataType", v);
        public ColumnBuilder Alignment(HorizontalAlignment v) => Set("alignment", v);
    }

    public sealed class DataSourceFactory
    {
        readonly ViewContext _context;
        internal DataSourceFactory(ViewContext context) => _context = context;
        /// <summary>A store that calls this application's controller actions.</summary>
        public MvcDataSourceBuilder Mvc() => new MvcDataSourceBuilder(_context);
    }

    /// <summary>Written as DevExpress.data.AspNet.createStore({ key, loadUrl, insertUrl, updateUrl, deleteUrl }).</summary>
    public sealed class MvcDataSourceBuilder : OptionsBuilder<MvcDataSourceBuilder>
    {
        readonly ViewContext _context;
        string _controller;
        readonly Dictionary<string, string> _actions = new();

        internal MvcDataSourceBuilder(ViewContext context) => _context = context;

        public MvcDataSourceBuilder Controller(string name) { _controller = name; return this; }
        public MvcDataSourceBuilder LoadAction(string name) { _actions["loadUrl"] = name; return this; }
        public MvcDataSourceBuilder InsertAction(string name) { _actions["insertUrl"] = name; return this; }
        public MvcDataSourceBuilder UpdateAction(string name) { _actions["updateUrl"] = name; return this; }
        public MvcDataSourceBuilder DeleteAction(string name) { _actions["deleteUrl"] = name; return this; }
        public MvcDataSourceBuilder Key(params string[] names) => Set("key", names.Length == 1 ? names[0] : names);

        internal override object Value
        {
            get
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
        }

        // The action's URL from the app's routes (which include its PathBase); /api/{controller}/{action} if none matches.
        string Url(string action)
        {
            var http = _context?.HttpContext;
            var url = http?.RequestServices?.GetService<IUrlHelperFactory>()?.GetUrlHelper(_context).Action(action, _controller, new { area = "" });
            return url ?? $"{http?.Request.PathBase.Value}/api/{_controller}/{action}";
        }
    }
}
