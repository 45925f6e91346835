/*
 * Fallback presentation object whose Type and client type are both "NotImplemented", recording a
 * type name plus control type, subtype and presentation type strings.
 */
namespace TalleRia.Models.PresentationObjectsClientModels
{
    public class NotImplementedPresentationObjectClientModel : PresentationObjectClientModelBase
    {
        public NotImplementedPresentationObjectClientModel() : base()
        {

            Type = "NotImplemented";
        }

        /// <summary>
        /// Chains to the default constructor to set the type tag, then stores the given type's full
        /// name; a null argument throws.
        /// </summary>
        public NotImplementedPresentationObjectClientModel(System.Type notImplementedType) : this()
        {
            NotImplementedTypeName = notImplementedType.FullName;
        }

        public string NotImplementedTypeName { get; set; }
        public string ControlType { get; set; }
        public string ControlSubtype { get; set; }

        public string PresentationType { get; set; }

        public override string ClientPresentationType => "NotImplemented";
    }
}
