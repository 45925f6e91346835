using AlfaCore;
using QuanoLix;
using PrideRen;

namespace ITPlanSolution
{
    ///<summary>
    ///EditorHandler for the ExternReport class
    /// <summary>
    ///</summary>

    [AlfaClass("EditorHandler")]
    public class ExternReportEditorHandler : SqlJobEditorHandler
    {
        //<summary>ExternReportEditorHandler constructor</summary>
        public ExternReportEditorHandler()
            : base()
        {
        }
    }
}
