namespace AlfaCore
{
    /// <summary>
    /// Extension forms of the translation calls of <see cref="Tr"/>, so that a text can be
    /// translated as <c>"Caption".Translate()</c> or <c>aClass.Caption.TranslateMM()</c>.
    /// </summary>
    public static class TrExtensions
    {
        /// <summary>
        /// Translates a platform text (vocabulary source PLATFORM) into the current culture.
        /// </summary>
        public static string Translate(this string anOriginal)
        {
            return Tr.Translate(anOriginal);
        }

        /// <summary>
        /// Translates a text of the meta-model (captions of classes, properties, views ...;
        /// vocabulary source METAMODEL) into the current culture.
        /// </summary>
        public static string TranslateMM(this string anOriginal)
        {
            return Tr.TranslateMM(anOriginal);
        }
    }
}
