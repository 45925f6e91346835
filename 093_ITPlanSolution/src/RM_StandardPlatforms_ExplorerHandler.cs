using AlfaCore;
using PrideRen;
using QuanoLix;

namespace ITPlanSolution
{
    //▲GetExplorerSubNodes
    /// <summary>
    /// Представляет обработчик внутреннего обозревателя для StandardPlatforms
    /// </summary>
    [AlfaClassAttribute("ExplorerHandler")]
    public class RM_StandardPlatforms_ExplorerHandler : RM_Base_ExplorerHandler
    {
        /// <summary>
        /// Конструктор
        /// </summary>
        public RM_StandardPlatforms_ExplorerHandler()
        {
        }
    }
}
