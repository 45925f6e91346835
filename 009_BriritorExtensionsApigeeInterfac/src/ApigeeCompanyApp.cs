namespace Briritor.Extensions.ApigeeInterface
{
    /// <summary>
    /// A company app as the import writes it: the same record as a developer app (ApigeeApp).
    /// </summary>
    public class ApigeeCompanyApp : ApigeeApp
    {
    }
}
