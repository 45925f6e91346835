namespace Briritor.Extensions.CentraSiteInterface.Common
{
    /// <summary>
    /// Columns of the service registry's data set (ServiceDataSet) beyond the ones it builds itself.
    /// </summary>
    public static class ServiceDataSetColumn
    {
        public static class Organization
        {
            /// <summary>
            /// The Column Header, translated where it is shown
            /// </summary>
            public const string Header = "Organization";
        }
    }
}
