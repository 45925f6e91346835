using QuanoLix;
using AlfaCore;
using PrideRen;

namespace ITPlanSolution
{
    //▲GetExplorerSubNodes
    /// <summary>
    /// Представляет обработчик внутреннего обозревателя для определений данных
    /// </summary>
    [AlfaClassAttribute("ExplorerHandler")]
    public class QUESY_DataDefinition_ExplorerHandler : GenericExplorerHandler_Ex
    {
        /// <summary>
        /// Конструктор
        /// </summary>
        public QUESY_DataDefinition_ExplorerHandler()
        {
        }
    }
}
