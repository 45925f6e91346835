namespace AlfaCore
{
    /// <summary>
    /// Тип сервера
    /// </summary>
    public enum AlfaMsAliasTypes
    {
        /// <summary>
        /// Сервер приложений
        /// </summary>
        AppServer,
        /// <summary>
        /// Удаленные клиенты
        /// </summary>
        RemoteClient
    };
}
