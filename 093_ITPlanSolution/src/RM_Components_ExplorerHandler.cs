using AlfaCore;
using PrideRen;
using QuanoLix;

namespace ITPlanSolution
{
    //▲GetExplorerSubNodes
    /// <summary>
    /// Представляет обработчик внутреннего обозревателя для Components
    /// </summary>
    [AlfaClassAttribute("ExplorerHandler")]
    public class RM_Components_ExplorerHandler : RM_Base_ExplorerHandler
    {
        /// <summary>
        /// Конструктор
        /// </summary>
        public RM_Components_ExplorerHandler()
        {
        }
    }
}
