// Stand-in for General SQL Parser's EDbVendor (gudusoft, not served by NuGet): only the members this product calls.
namespace gudusoft.gsqlparser
{
    /// <summary>
    /// The SQL dialect a parser reads.
    /// </summary>
    public enum EDbVendor
    {
        dbvmssql,
        dbvoracle,
    }
}
