using QuanoLix;
using PrideRen;

namespace ZendeLin
{
    /// <summary>
    /// Member template for an object view workspace. Every member is read-only in the grid.
    /// </summary>
    public class ClassObjectViewWorkspaceSettingsTemplate
    {
        [TorlafenDMember("Name", "Name", ShowInExpand = true, EditInExpand = ExpandEditModes.Design, IsReadOnly = true, Description = "")]
        public string name;

        [TorlafenDMember("Caption", "Caption", ShowInExpand = true, EditInExpand = ExpandEditModes.Design, IsReadOnly = true, Description = "")]
        public string caption;

        [TorlafenDMember("Access in User Interface", "AccessRight", ShowInExpand = true,
            EditInExpand = ExpandEditModes.Design, IsReadOnly = true, Description = "")]
        public ViewAccessRight access;
    }

    /// <summary>
    /// Descriptor for an object view workspace, with the class settings as extra context.
    /// </summary>
    public class ClassObjectViewSettingsDescriptor : TorlafenObjDescriptor
    {
        public ClassObjectViewSettingsDescriptor(ITorlafenPropertyGrid aGrid, TorlafenClassSettings clsSet, ClassContentAreaSettings caSet, ClassObjectViewWorkspaceSettings cwSet)
            : base(aGrid, cwSet, "Object View Workspace Configuration", "ZendeLin.ClassObjectViewWorkspaceSettingsTemplate,ZendeLin", false, clsSet)
		{

        }
    }
}
