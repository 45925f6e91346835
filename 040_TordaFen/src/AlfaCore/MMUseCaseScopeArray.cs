using System.Collections.Generic;

namespace AlfaCore
{
    /// <summary>
    /// Коллекция контроллеров действий
    /// </summary>
    public class MMUseCaseScopeArray : List<MMUseCaseScope>
    {
        /// <summary>
        /// конструктор
        /// </summary>
        public MMUseCaseScopeArray() : base() {}
    }

}
