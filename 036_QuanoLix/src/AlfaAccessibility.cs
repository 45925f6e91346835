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
        Public = 2
    }
}
