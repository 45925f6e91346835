namespace Briritor.Extensions.Core.DCT
{
    /// <summary>
    /// An enum item with its native value and its value translated into one culture.
    /// </summary>
    public class AlfaCustomEnumItem
    {
        public string NativeValue { get; set; }

        public string TranslatedValue { get; set; }
    }
}
