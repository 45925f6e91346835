 
/*
 * Maps a designer node to the property-grid descriptor object that edits it. GetDescriptorObject
 * checks the node's runtime type against a fixed chain of node classes and builds the matching
 * descriptor subclass, passing on the grid, the node and the designer. The base constructor keeps
 * the designer and its Project in protected fields for subclasses to use. A node of any unlisted
 * type gets no descriptor, so callers must handle a null result.
 */
using AlfaCore;
using QuanoLix;
using PrideRen;

namespace ZendeLin
{
    public class DesignerNodeDescriptor : AlfaObjDescriptor
    {
        /// <summary>
        /// Read from the designer once, at construction; if the designer's Project is later
        /// replaced, this field still refers to the earlier object.
        /// </summary>
        protected GPProject project;
        protected GPDesigner designer;

        /// <summary>
        /// aDesigner must not be null, because the body reads aDesigner.Project; the grid, node,
        /// name and template string go straight to AlfaObjDescriptor.
        /// </summary>
        public DesignerNodeDescriptor(IAlfaPropertyGrid aGrid, GPDesignerNode aNode, GPDesigner aDesigner,
            string aName, string aTempl) :
            base(aGrid, aNode, aName, aTempl)
        {
            designer = aDesigner;
            project = aDesigner.Project;
        }
        /// <summary>
        /// The first type test that matches decides the result, and null comes back when none does;
        /// a null aNode also yields null because the is operator is false for null. The chain is
        /// order-sensitive: if one listed node class derives from another, its test must come
        /// earlier, otherwise the base test catches it and the base descriptor is built instead.
        /// </summary>
        public static DesignerNodeDescriptor GetDescriptorObject(GPDesigner aDesigner, IAlfaPropertyGrid aGrid, GPDesignerNode aNode)
        {
            DesignerNodeDescriptor desc = null;
            if (aNode is GPTopMenuItem)
            {
                desc = new TopMenuItemDescriptor(aGrid, aNode, aDesigner);
            }
            else
            if (aNode is GPTopMenu)
            {
                desc = new TopMenuDescriptor(aGrid, aNode, aDesigner);
            }
            else
            if (aNode is GPExternalLink)
            {
                desc = new ExternalLinkDescriptor(aGrid, aNode, aDesigner);
            }
            else
            if (aNode is GPSearch)
            {
                desc = new SearchDescriptor(aGrid, aNode, aDesigner);
            }
            else
            if (aNode is GPAppLink)
            {
                desc = new AppLinkDescriptor(aGrid, aNode, aDesigner);
            }
            else
            if (aNode is GPInternalLink)
            {
                desc = new InternalLinkDescriptor(aGrid, aNode, aDesigner);
            }
            else
            if (aNode is GPHelpLink)
            {
                desc = new HelpLinkDescriptor(aGrid, aNode, aDesigner);
            }
            else
            if (aNode is GPIDocLink)
            {
                desc = new IDocLinkDescriptor(aGrid, aNode, aDesigner);
            }
            else
            if (aNode is GPWelcomePane)
            {
                desc = new WelcomePaneDescriptor(aGrid, aNode, aDesigner);
            }
            else
            if (aNode is GPTopic)
            {
                desc = new TopicDescriptor(aGrid, aNode, aDesigner);
            }
            else
            if (aNode is GPPersonalInfoTopic)
            {
                desc = new PersInfoTopicDescriptor(aGrid, aNode, aDesigner);
            }
            else
            if (aNode is GPNavigatorAppLink)
            {
                desc = new NavigatorAppLinkDescriptor(aGrid, aNode, aDesigner);
            }
            else
            if (aNode is GPNavigatorItem)
            {
                desc = new NavigatorItemDescriptor(aGrid, aNode, aDesigner);
            }
            else
            if (aNode is GPNavigator)
            {
                desc = new NavigatorDescriptor(aGrid, aNode, aDesigner);
            }
            else
            if (aNode is GPStartPage)
            {
                desc = new StartPageDescriptor(aGrid, aNode,aDesigner);                
            }
            else
            if (aNode is GPStartView)
            {
                desc = new StartViewDescriptor(aGrid, aNode,aDesigner);                
            }
            else
            if (aNode is GPProject)
            {
                // ProjectDescriptor takes the designer as its first argument, unlike the other
                // descriptors here, which take the grid first.
                desc = new ProjectDescriptor(aDesigner, aGrid, aNode);
            }
            else
            if (aNode is GPstylesContainer)
            {
                desc = new StylesDescriptor(aGrid, aNode, aDesigner);
            }
            else
            if (aNode is GPStyle)
            {
                desc = new StyleDescriptor(aGrid, aNode, aDesigner);
            }
            return desc;
        }
    }
}
