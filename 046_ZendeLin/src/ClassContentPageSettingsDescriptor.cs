/*
 * Defines the members shown when a class's content page is configured, which are name, caption and
 * access right, all read-only in the expanded view. The descriptor ties page settings to that
 * template through its type-name string and passes the class settings on to the base. It adds no
 * behaviour of its own.
 */
using QuanoLix;
using PrideRen;

namespace ZendeLin
{
    public class ClassContentPageSettingsTemplate
    {
        [AlfaDMember("Name", "Name", ShowInExpand = true, EditInExpand = ExpandEditModes.ReadOnly, Description = "")]
        public string name;

        [AlfaDMember("Caption", "Caption", ShowInExpand = true, EditInExpand = ExpandEditModes.ReadOnly, Description = "")]
        public string caption;

        [AlfaDMember("Access in User Interface", "AccessRight", ShowInExpand = true,
            EditInExpand = ExpandEditModes.ReadOnly, Description = "")]
        public ViewAccessRight access;

    }

    public class ClassContentPageSettingsDescriptor : AlfaObjDescriptor
    {
        public ClassContentPageSettingsDescriptor(IAlfaPropertyGrid aGrid, AlfaClassSettings clsSet, ClassContentAreaSettings caSet, ClassContentPageSettings cpSet)
            : base(aGrid, cpSet, "Content Page Configuration", "ZendeLin.ClassContentPageSettingsTemplate,ZendeLin", false, clsSet)
		{

        }
    }
}
