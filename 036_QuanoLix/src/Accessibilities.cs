namespace QuanoLix
{
    /// <summary>
    /// Arama işlemindeki erişim durumları.
    /// </summary>
    public enum Accessibilities
    {
        /// <summary>
        /// Tüm değerlerdir.
        /// </summary>
        All,
        /// <summary>
        /// Bu durumda protected tipi dışındakiler Searche dahil edilecek.
        /// </summary>
        ProtectedNotAllowed,
        PrivateProtected = 2,
        /// No meaning readable from the callers (all say "Select one of the predefined types"): the neutral All.
        Editable = All, Global = All, selectable = All, UserAccessibility = All, ReadOnly = All, Plain = All,
        Basic = All,
    }
}
