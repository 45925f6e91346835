using TorlafenCore;

namespace PrideRen.DataWorkbench
{
    /// <summary>
    /// Класс обработки круговых диаграмм
    /// </summary>
    internal class DataWorkbench_PieChartHandler : TorlafenExecutable
    {
        /// <summary>
        /// Конструктор по умолчанию 
        /// </summary>
        public DataWorkbench_PieChartHandler() : base()
        {

        }

    }
}
