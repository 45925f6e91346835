/*
 * Defines the members shown when an object view workspace of a class is configured, which are
 * name, caption and access right, all read-only in the expanded view and also marked IsReadOnly.
 * The descriptor ties the workspace settings to that template and passes the class settings on to
 * the base. The template is found by the string
 * "ZendeLin.ClassObjectViewWorkspaceSettingsTemplate,ZendeLin", which differs from the
 * descriptor's own name, so renaming the template means changing that string.
 */
using QuanoLix;
using PrideRen;

namespace ZendeLin
{
    public class ClassObjectViewWorkspaceSettingsTemplate
    {
        [AlfaDMember("Name", "Name", ShowInExpand = true, EditInExpand = ExpandEditModes.ReadOnly, IsReadOnly = true, Description = "")]
        public string name;

        [AlfaDMember("Caption", "Caption", ShowInExpand = true, EditInExpand = ExpandEditModes.ReadOnly, IsReadOnly = true, Description = "")]
        public string caption;

        [AlfaDMember("Access in User Interface", "AccessRight", ShowInExpand = true,
            EditInExpand = ExpandEditModes.ReadOnly, IsReadOnly = true, Description = "")]
        public ViewAccessRight access;
    }

    public class ClassObjectViewSettingsDescriptor : AlfaObjDescriptor
    {
        public ClassObjectViewSettingsDescriptor(IAlfaPropertyGrid aGrid, AlfaClassSettings clsSet, ClassContentAreaSettings caSet, ClassObjectViewWorkspaceSettings cwSet)
            : base(aGrid, cwSet, "Object View Workspace Configuration", "ZendeLin.ClassObjectViewWorkspaceSettingsTemplate,ZendeLin", false, clsSet)
		{

        }
    }
}
