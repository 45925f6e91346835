using QuanoLix;
using AlfaCore;
using PrideRen;

namespace ITPlanSolution
{
    //▲GetExplorerSubNodes
    /// <summary>
    /// Представляет обработчик внутреннего обозревателя для группы проектов
    /// </summary>
    [AlfaClassAttribute("ExplorerHandler")]
    public class PRJG_ExplorerHandler : GenericGroupExplorerHandler
    {
        /// <summary>
        /// Конструктор
        /// </summary>
        public PRJG_ExplorerHandler()
        {
        }
    }
}
