namespace AlfaCore
{
    /// <summary>
    /// Режим разрабоки, используеться для разделения функций.
    /// </summary>
    public enum DeveloperModules
    {
        /// <summary>
        /// Режим использования всех модулей установленных на сервере.
        /// </summary>
        AllLicensed,
        /// <summary>
        /// Ограниченый режим. Дает возможность использовать только основной модуль(даже если на сервере установленны другие)
        /// </summary>
        GPDesignerOnly
    };
}
