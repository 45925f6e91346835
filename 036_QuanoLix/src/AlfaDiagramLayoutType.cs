namespace QuanoLix
{
    /// <summary>
    /// Alfa diagramın çalışma zamanında görüntülerken nasıl çizileceğiyle ilgili belirteci içerir.
    /// </summary>
    public enum AlfaDiagramLayoutType : byte
    {
        /// <summary>
        /// Çizgiler tasarım zamanındaki orandan bağımsız olarak her zaman sabit uzunluktadır
        /// </summary>
        Anchored = 2,
        /// <summary>
        /// Çizgiler tasarım zamanındaki orana göre ölçeklenir.
        /// </summary>
        Scalable = 1
    }
}
