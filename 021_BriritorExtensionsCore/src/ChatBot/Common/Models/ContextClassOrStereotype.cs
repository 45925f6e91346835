/*
 * Holds class name, stereotype name, view name and caption as settable strings; the copy
 * constructor copies all four from another instance, which must not be null.
 */
namespace Briritor.Extensions.Core.ChatBot.Common.Models
{
    public class ContextClassOrStereotype
    {
        public string ClassName { get; set; }
        public string StereotypeName { get; set; }
        public string ViewName { get; set; }
        public string Caption { get; set; }
        public ContextClassOrStereotype()
        {
        }
        public ContextClassOrStereotype(ContextClassOrStereotype contextClass)
        {
            ClassName = contextClass.ClassName;
            StereotypeName = contextClass.StereotypeName;
            ViewName = contextClass.ViewName;
            Caption = contextClass.Caption;
        }
    }
}
