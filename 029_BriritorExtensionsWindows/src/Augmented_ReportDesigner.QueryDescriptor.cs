using PrideRen;
using QuanoLix;

namespace Briritor.Extensions.Windows
{
    public partial class Augmented_ReportDesigner
    {
        private partial class ReportQueryDescriptor
        {
            /// <summary>
            /// The grid edits a query object holding the designer's report query; a changed query
            /// is written back to the designer's definition (ChangeMember).
            /// </summary>
            public ReportQueryDescriptor(Augmented_ReportDesigner parent, IAlfaPropertyGrid aGrid)
                : base(aGrid, new ReportQueryDef { Query = parent.reportDef?.Query })
            {
                _parent = parent;
            }
        }
    }
}
