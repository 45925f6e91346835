/*
 * Grid descriptor for a guide page project that checks a new Name before passing the change on.
 * The name must contain more than whitespace. It must also not match, ignoring case under the
 * invariant culture, the name of any other project in the manager's design project list. A failed
 * check throws AlfaSolutionException with a translated message, and the base change does not run.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using AlfaCore;
using QuanoLix;
using PrideRen;

namespace ZendeLin
{
    /**
    * ProjectDescriptor is the meta-object of a Project object and
    * contains the descriptors of the member properties.
    *
    */
    public class ProjectDescriptor : DesignerNodeDescriptor
    {
        /// <summary>
        /// Takes the designer first, unlike the other descriptors, and reorders the arguments for
        /// the base constructor.
        /// </summary>
        public ProjectDescriptor(GPDesigner aDesigner, IAlfaPropertyGrid aGrid, GPDesignerNode aNode) :
            base(aGrid, aNode, aDesigner, "Project", "ZendeLin.ProjectTemplate,ZendeLin")
        {
        }

        public override bool ChangeMember(AlfaMemberDescriptor md, Object aVal)
        {
            if (md.Name == "Name")
            {
                string newName = (string) aVal;
                if (newName.Trim() == "")
                {
                    throw new AlfaSolutionException(Tr.Translate("A name is required for the guide page project."));
                }
                for (int i = 0; i < ms.GPManager.DesignProjects.Count; i++)
                {
                    // The designer's own project is skipped, so renaming "Guide" to "GUIDE" is
                    // allowed while taking another project's name is not.
                    if (ms.GPManager.DesignProjects[i] != this.designer.Project
                        && ms.GPManager.DesignProjects[i].Name.Equals(newName, StringComparison.InvariantCultureIgnoreCase))
                    {
                        throw new AlfaSolutionException(Tr.Translate("A guide page project with this name already exists."));
                    }
                }
            }
            return base.ChangeMember(md, aVal);
        }
    }
}
