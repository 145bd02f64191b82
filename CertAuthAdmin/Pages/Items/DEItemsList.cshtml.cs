/*
 * Renders an inventory page: it sets the title, writes a heading, then emits a DevExtreme data
 * grid of CertAuth.Domain.Items rows whose load, insert, update and delete requests go to the
 * Items controller's Get, Post, Put and Delete actions. Because RemoteOperations is on, paging,
 * filtering, sorting and grouping are handed to the server, not done in the browser. The injected
 * helpers, above all Html, must be set before ExecuteAsync runs, because the grid is built through
 * Html.DevExtreme().
 */
#pragma warning disable 1591
[assembly: global::Microsoft.AspNetCore.Razor.Hosting.RazorCompiledItemAttribute(typeof(CertAuthAdmin.Pages.Items.Pages_Items_DEItemsList), @"mvc.1.0.razor-page", @"/Pages/Items/DEItemsList.cshtml")]

namespace CertAuthAdmin.Pages.Items
{
    using DevExtreme.AspNet.Mvc;

    [global::Microsoft.AspNetCore.Razor.Hosting.RazorSourceChecksumAttribute(@"SHA1", @"da32bb9b6637bc9ceb350e97e1a3710459cbf50c", @"/Pages/Items/DEItemsList.cshtml")]
    [global::Microsoft.AspNetCore.Razor.Hosting.RazorSourceChecksumAttribute(@"SHA1", @"50f483da0fef7a838fd37f9fd575d3d3edcb8734", @"/Pages/_ViewImports.cshtml")]
    public class Pages_Items_DEItemsList : global::Microsoft.AspNetCore.Mvc.RazorPages.Page
    {
        #pragma warning disable 1998
        /// <summary>
        /// Contains no await, so everything is written in order into the page output: the heading
        /// literal, then the grid markup, then a trailing newline.
        /// </summary>
        public override async global::System.Threading.Tasks.Task ExecuteAsync()
        {
            ViewData["Title"] = "ItemsList";
            WriteLiteral("\r\n<div class=\"text-center\">\r\n    <h2>Inventory</h2>\r\n</div>\r\n\r\n");
            // Key("Id") tells the grid which field identifies a row, so the Put and Delete actions
            // must accept that same key value.
            Write((Html.DevExtreme().DataGrid<CertAuth.Domain.Items>()
      .DataSource(ds => ds.Mvc()
          .Controller("Items")
          .LoadAction("Get")
          .InsertAction("Post")
          .UpdateAction("Put")
          .DeleteAction("Delete")
     .Key("Id"))
      .RemoteOperations(true)
      .ShowBorders(true)
      .ShowColumnLines(true)
      .AllowColumnResizing(true)
      .AllowColumnReordering(true)
      .Paging(p => p.PageSize(10))
      .Pager(pager =>
      {
          pager.ShowPageSizeSelector(true);
          // The default page size of 10 set by Paging is one of these options, so the selector
          // starts on a size it offers.
          pager.AllowedPageSizes(new int[] { 5, 10, 20 });
          pager.ShowInfo(true);
      })
      .Selection(slct => slct.Mode(DevExtreme.AspNet.Mvc.SelectionMode.Multiple))
      .FilterRow(f => f.Visible(true))
      .HeaderFilter(f => f.Visible(true))
      .GroupPanel(p => p.Visible(true))
      .Grouping(g => g.AutoExpandAll(false))
      .SearchPanel(s => s.Visible(true).HighlightCaseSensitive(true))
      .Columns(columns =>
      {
          // Id is hidden from view but still present in the row data, where the data source key
          // relies on it.
          columns.AddFor(c => c.Id).Visible(false);
          columns.AddFor(c => c.Category).Caption("Category");
          columns.AddFor(c => c.SubCategory).Caption("Sub Cat").Visible(false);
          columns.AddFor(c => c.Team).Caption("Team");
          columns.AddFor(c => c.InitialVendorKey).Caption("Initial Authent");
          // Setting DateTime makes the filter row and header filter treat these values as dates
          // rather than plain text.
          columns.AddFor(c => c.InitialDate).Caption("Auth Date").DataType(GridColumnDataType.DateTime);
          columns.AddFor(c => c.ItemName).Caption("Item");
          columns.AddFor(c => c.Description).Caption("Description");
          columns.AddFor(c => c.ItemSubType).Visible(false);
          columns.AddFor(c => c.ItemType).Visible(false);
          columns.AddFor(c => c.Status).Caption("Status");
          // Left alignment is set explicitly only on this date column; the Auth Date column keeps
          // the grid's default alignment.
          columns.AddFor(c => c.TimeStamp).Caption("Last Update").DataType(GridColumnDataType.DateTime).Alignment(HorizontalAlignment.Left);
      })
      .Editing(e => e
          .Mode(GridEditMode.Popup)
          .AllowAdding(true)
          .AllowUpdating(true)
          .AllowDeleting(true)
          .Popup(p => p
              .Title("Edit Inventory")
              .ShowTitle(true)
              .Width(700)
              .Height(450)
              .Position(pos => pos
                  .My(HorizontalAlignment.Left, VerticalAlignment.Top)
                  .At(HorizontalAlignment.Left, VerticalAlignment.Top)
                  .Of(new DevExtreme.AspNet.Mvc.JS("window")))))));
            WriteLiteral("\r\n");
        }
        #pragma warning restore 1998
        /// <summary>
        /// These RazorInject properties have private setters and are filled in by the framework
        /// before the page executes.
        /// </summary>
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.ViewFeatures.IModelExpressionProvider ModelExpressionProvider { get; private set; }
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.IUrlHelper Url { get; private set; }
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.IViewComponentHelper Component { get; private set; }
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.Rendering.IJsonHelper Json { get; private set; }
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.Rendering.IHtmlHelper<Pages_Items_DEItemsList> Html { get; private set; }
        /// <summary>
        /// This evaluates to null when PageContext is null, because of the ?. operator; otherwise
        /// it casts the context's ViewData to the page-typed dictionary.
        /// </summary>
        public global::Microsoft.AspNetCore.Mvc.ViewFeatures.ViewDataDictionary<Pages_Items_DEItemsList> ViewData => (global::Microsoft.AspNetCore.Mvc.ViewFeatures.ViewDataDictionary<Pages_Items_DEItemsList>)PageContext?.ViewData;
        /// <summary>
        /// Reads through ViewData, so it throws when PageContext is null; its type is this page
        /// class itself.
        /// </summary>
        public Pages_Items_DEItemsList Model => ViewData.Model;
    }
}
#pragma warning restore 1591
