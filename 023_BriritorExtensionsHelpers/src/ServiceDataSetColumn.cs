namespace Briritor.Extensions.Helpers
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

        public static class Environment
        {
            /// <summary>
            /// The Column Header, translated where it is shown
            /// </summary>
            public const string Header = "Environment";
        }
    }
}
