using SolnoLor.Common;

namespace SolnoLor
{
    public partial class DGRMDesigner : HtmlPage 
    {
    }
}
