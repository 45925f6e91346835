namespace Briritor.Extensions.Helpers
{
    /// <summary>
    /// Letter case of generated true/false texts: TRUE, true or True.
    /// </summary>
    public enum CaseStyles
    {
        AllCaps,
        AllSmall,
        PascalCase
    }
}
