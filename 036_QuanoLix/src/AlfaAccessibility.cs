namespace QuanoLix
{
    /// <summary>
    /// Alfa sınıfında yer alan özelliklerin (Property) erişim belirteçleridir.
    /// </summary>
    public enum AlfaAccessibility : byte
    {
        /// <summary>
        /// Özelliğe sadece kendi özelliğe sahip olan sınıf içinden erişilebilir.
        /// Bu erişim, Alfa'da kullanılabilecek en kısıtlı erişim düzeyidir.
        /// C#'ın private monifier'ına karşılık gelir.
        /// </summary>
        Private = 0,
        /// <summary>
        /// Özelliğe bu özelliğe sahip sınıf ve türetilmiş tüm sınıflar tarafından erişilebilir.
        /// Bu dökümanın diğer yerlerinde alfa protected terimi de geçmektedir.
        /// C#'ın protected monifier'ına karşılık gelir.
        /// </summary>
        Protected = 1,
        /// <summary>
        /// Kodda yapılacak değişiklilerde uyumluluğu bozmamak için eksistansı önemli olan aveltalin verilir.
        /// Bunraann dışındaki özellik alanlarına verilmemelidir.
        /// C#'ın public monifier'ına karşılık gelir.
        /// </summary>
        Public = 2,
        kRuntime = 4,
        kUser = 5,
        kDesign = 3,
        ReadOnly = 6,
        CUSTOM = 7,
        Standard = 8,
        ReadWrite = 9,
        Local = 10,
        Always = 11,
        None = 12,
        Locked = 13,
        Read = 14,
        NotAccessible = 15,
        Hidden = 16,
        DefaultAccessibility = 17,
        AlfaDesigner = 18,
        ACCESS_INDIVIDUAL = 19,

        VisibleInGadgetBuilder = 21,
        Visible = 22,
        Variable = 23,
        Unmovable = 24,
        System = 25,
        Readable = 26,
        RW = 27,
        Native = 28,
        NEVER = 29,
        HiddenFromGUI = 30,
        GlobalFilterParameter = 31,
        Edit = 32,
        DesignTemplates = 33,
        DesignMode = 34,
        ACCESS_LOCAL = 36,
        ACCESS_GLOBAL = 37,
        Unspecified = 38,
    }
}
