using System.Collections.Generic;

namespace PrideRen.DataWorkbench
{

    /// <summary>
    /// Класс управляющий коллекцией перспектив
    /// </summary>
    internal class DataWorkbenchPerspectives : List<IDataWorkbenchPerspective>
    {
        /// <summary>
        /// Конструктор по умолчанию 
        /// </summary>
        public DataWorkbenchPerspectives() : base()
        {

        }
    }
}
