// Stand-in for DevExtreme.AspNet.Data.ResponseModel.LoadResult (not served by NuGet): what a load returns to the client.
using System.Collections;

namespace DevExtreme.AspNet.Data.ResponseModel
{
    public class LoadResult
    {
        public IEnumerable data;

        public int totalCount = -1;

        public int groupCount = -1;

        public object[] summary;
    }
}
