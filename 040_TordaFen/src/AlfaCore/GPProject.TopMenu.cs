using System.IO;
using System.Text;

namespace AlfaCore
{
    public partial class GPProject
    {
        /// <summary>
        /// The current project as its top menu, start pages and start views are read from it: the
        /// stored xml only, its pictures are not written out; null when no project is stored.
        /// </summary>
        public static GPProject GetProjectForTopMenu(AlfaModelSource ms)
        {
            string sXml = GetProjectXml(GetProjectInstance(ms));
            if (sXml == null)
                return null;
            GPProject prj = new GPProject();
            using (MemoryStream stream = new MemoryStream(Encoding.UTF8.GetBytes(sXml)))
                prj.ReadXml(stream);
            prj.IsLoaded = true;
            return prj;
        }
    }
}
