// Stand-in for DevExtreme.AspNet.Data.ResponseModel.Group (not served by NuGet): one group of a grouped load result.
using System.Collections;

namespace DevExtreme.AspNet.Data.ResponseModel
{
    public class Group
    {
        public object key;

        public IList items;

        public int? count;

        public object[] summary;
    }
}
