// Stand-in for DevExtreme.AspNet.Mvc's DataSourceLoadOptions (not served by NuGet): load options that
// ASP.NET Core binds from the query values the DevExtreme client sends.
using DevExtreme.AspNet.Data;
using Microsoft.AspNetCore.Mvc;

namespace DevExtreme.AspNet.Mvc
{
    [ModelBinder(BinderType = typeof(DataSourceLoadOptionsBinder))]
    public class DataSourceLoadOptions : DataSourceLoadOptionsBase
    {
    }
}
