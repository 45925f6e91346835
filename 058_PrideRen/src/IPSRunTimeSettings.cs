using QuanoLix;

namespace PrideRen
{
    /// <summary>
    /// Настройки инлайн-селектора времени выполнения
    /// </summary>
    public class IPSRunTimeSettings
    {
        /// <summary>
        /// Both fields start non-null, so a new instance can be read or appended to without checks.
        /// The setters do accept null.
        /// </summary>
        private string operation = "";
        private AlfaObjectArray viewSettings = new AlfaObjectArray();

        /// <summary>
        /// Конструктор
        /// </summary>
        public IPSRunTimeSettings()
        {
        }

        /// <summary>
        /// Имя текущей операции
        /// </summary>
        public string Operation
        {
            get { return operation; }
            set { operation = value; }
        }

        /// <summary>
        /// Настройки представлений селектора
        /// </summary>
        public AlfaObjectArray ViewSettings
        {
            get { return viewSettings; }
            set { viewSettings = value; }
        }
    }
}
