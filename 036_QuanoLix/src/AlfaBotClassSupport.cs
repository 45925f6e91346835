namespace QuanoLix
{
    /// <summary>
    /// None = 0 is the default value when nothing is set.
    /// </summary>
    public enum AlfaBotClassSupport
    {
        /// <summary>
        ///  Düzenleme modunda diğer elemanlar gibi fareyle sınıf tutulamaz ve konumu değiştirilemez.
        /// </summary>
        None = 0,
        /// <summary>
        /// Sadece sayısal verilerle örtüşecek dataflowlar eklenir.Birebir eşleşmesede izin verilir.(DateTime=>Date,DateTime=>Time)
        /// </summary>
        ContextDependent = 1,
        /// <summary>
        /// Tüm sınıflar dataflowlar eklenebilir.
        /// </summary>
        Full =2,
    }
}
