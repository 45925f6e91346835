using AlfaCore.ModelSource;

namespace AlfaCore
{
    /// <summary>
    /// Контекст подключения к базе данных в процессе подготовки файла миграции
    /// </summary>
    public class AlfaExpandModelSource : AlfaModelSource
    {
        /// <summary>
        /// Uses the base parameterless constructor, so it has no parent context or restricted
        /// credentials.
        /// </summary>
        public AlfaExpandModelSource() : base()
        {
        }
    }
}
