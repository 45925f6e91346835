namespace AlfaApplicationServerInterface.MMStorageServices
{
    /// <summary>
    /// Where report definitions are kept (resource file or database, chosen by
    /// MMStorageServiceConfigurator). ReadAll loads every stored report definition.
    /// </summary>
    public interface IReportStorage
    {
        void ReadAll();
    }
}
