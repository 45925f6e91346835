using AlfaCore;

namespace PrideRen.DataWorkbench
{
    /// <summary>
    /// Класс обработки круговых диаграмм
    /// </summary>
    internal class DataWorkbench_PieChartHandler : AlfaExecutable
    {
        /// <summary>
        /// Конструктор по умолчанию 
        /// </summary>
        public DataWorkbench_PieChartHandler() : base()
        {

        }

    }
}
