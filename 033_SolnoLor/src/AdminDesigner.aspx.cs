using SolnoLor.Common;

namespace SolnoLor
{
    public partial class AdminDesigner : HtmlPage 
    {
    }
}
