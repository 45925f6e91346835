namespace Briritor.Extensions.Helpers
{
    /// <summary>
    /// Letter case of generated true/false texts: TRUE, true or True; or Yes/No.
    /// </summary>
    public enum CaseStyles
    {
        AllCaps,
        AllSmall,
        PascalCase,
        YesNo
    }
}
