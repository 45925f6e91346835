namespace TordaFen
{
    /// <summary>
    /// Тип сервера
    /// </summary>
    public enum TorlafenMsAliasTypes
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
