using TordaFen.ModelSource;

namespace TordaFen
{
    /// <summary>
    /// Контекст подключения к базе данных в процессе подготовки файла миграции
    /// </summary>
    public class TorlafenExpandModelSource : TorlafenModelSource
    {
        /// <summary>
        /// Uses the base parameterless constructor, so it has no parent context or restricted
        /// credentials.
        /// </summary>
        public TorlafenExpandModelSource() : base()
        {
        }
    }
}
