// Stand-in for the DevExtreme ASP.NET server libraries, written from this program's callers:
// the action parameter type that MVC binds from the query string or form of a grid load request.
using System.Threading.Tasks;
using DevExtreme.AspNet.Data;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.ModelBinding;

namespace DevExtreme.AspNet.Mvc
{
    [ModelBinder(BinderType = typeof(DataSourceLoadOptionsBinder))]
    public class DataSourceLoadOptions : DataSourceLoadOptionsBase
    {
    }

    public class DataSourceLoadOptionsBinder : IModelBinder
    {
        public Task BindModelAsync(ModelBindingContext bindingContext)
        {
            var options = new DataSourceLoadOptions();
            DataSourceLoadOptionsBase.Parse(options, name => bindingContext.ValueProvider.GetValue(name).FirstValue);
            bindingContext.Result = ModelBindingResult.Success(options);
            return Task.CompletedTask;
        }
    }
}
