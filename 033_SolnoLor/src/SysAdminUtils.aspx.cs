using SolnoLor.Common;

namespace SolnoLor 
{
    public partial class SysAdminUtils : HtmlPage { }
}
