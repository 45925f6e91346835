namespace Briritor.Extensions.Core.DCT
{
    /// <summary>
    /// One class and stereotype a reference column may point to ("Class:Stereotype" of the
    /// column's ReferenceClassStereotype).
    /// </summary>
    public class RefClassStereotypeInfo
    {
        public string RefClass { get; set; }

        public string RefClassSterteotype { get; set; }
    }
}
