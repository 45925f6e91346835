/*
 * Chooses the property-grid descriptor for a selected explorer node by testing the node's Tag
 * against a series of definition types and wrapping the match, usually together with the content
 * area from GetContentArea, in a descriptor bound to Grid. The type checks run one after another
 * without else, so a later matching branch would overwrite an earlier result. Content repository
 * entries that are not content-area sub-entries return early. Other view entries are resolved
 * through ms.ViewManager or through the entry's own profile. In design light mode, accessibility
 * is copied onto the entry before its descriptor is built.
 */
using System;
using MibeNor;
using PrideRen;
using AlfaCore;
using PrideRen.Expand;
using QuanoLix;
using Point = System.Drawing.Point;
using Microsoft.CodeAnalysis;
using System.Drawing;
using System.Security.Cryptography;
using System.Xml.Schema;
using FlexCel.XlsAdapter;
using System.Net.Security;


using static ZendeLin.Expand.PresentationModelDesigner;

namespace ZendeLin.Expand
{
    public partial class PresentationModelDesigner : ExpandDesigner, IPresentationModelDesigner
    {
        public override AlfaObjDescriptor GetPropertyGridDescriptor(AlfaExplNode aNode)
        {
            // Stays null unless a branch below assigns it, and the method returns it as is, so
            // callers get null for unrecognised tags.
            AlfaObjDescriptor descriptor = null;
            if (aNode.Tag is AlfaObjectViewDef)
            {
                AlfaObjectViewDef viewArea = (AlfaObjectViewDef)aNode.Tag;
                viewArea.SetTag();
                descriptor = new AlfaObjectViewDefDescriptor(Grid, viewArea);
            }
            if (aNode.Tag is ProfileGroupDef)
            {
                ProfileGroupDef grpDef = (ProfileGroupDef)aNode.Tag;
                AlfaObjectViewDef viewArea = GetContentArea(aNode);
                descriptor = new ProfileGroupDescriptor(Grid, grpDef, viewArea);
            }
            if (aNode.Tag is ProfilePropertyDef)
            {
                AlfaObjectViewDef viewArea = GetContentArea(aNode);
                // The property descriptor needs the class name of the enclosing content area, so
                // the content area is looked up before the tag is cast.
                string oidClassName = viewArea.ClassName;
                ProfilePropertyDef pdef = (ProfilePropertyDef)aNode.Tag;
                descriptor = new ProfilePropertyDescriptor(Grid, pdef, oidClassName, viewArea);
            }

            if (aNode.Tag is AlfaObjectCockpitDef)
            {
                AlfaObjectCockpitDef cockpitDef = (AlfaObjectCockpitDef)aNode.Tag;
                AlfaObjectViewDef viewArea = GetContentArea(aNode);
                descriptor = new AlfaObjectCockpitDefDescriptor(Grid, viewArea, cockpitDef);
            }

            if (aNode.Tag is AlfaObjectCockpitViewEntry)
            {
                // A cockpit view entry expects its parent node's tag to be a
                // TorlafenObjectCockpitDef. Any other tag makes this cast throw.
                AlfaObjectCockpitDef cockpitDef1 = (AlfaObjectCockpitDef)aNode.Parent.Tag;
                AlfaObjectViewDef viewArea = GetContentArea(aNode);
                AlfaObjectCockpitViewEntry cockpitEntry = (AlfaObjectCockpitViewEntry)aNode.Tag;
                descriptor = new AlfaObjectCockpitViewEntryDescriptor(Grid, viewArea, cockpitDef1, cockpitEntry);
            }

            // This check comes before the general view-entry branch and returns from it directly,
            // so repository entries never reach the ViewManager lookups below.
            if (IsContentRepositoryEntry(aNode) && !IsContentAreaSubEntry(aNode))
            {
                AlfaViewEntry entry = (AlfaViewEntry)aNode.Tag;
                // The settings object sits on the grandparent node. If it is not a
                // TorlafenClassSettings, desObj is null and is passed to the descriptor as null.
                var desObj = aNode.Parent.Parent.Tag as AlfaClassSettings;
                // Accessibility is inherited from the grandparent settings only when those
                // settings exist and the designer is in light mode; otherwise the entry keeps its
                // own value.
                if (desObj != null)
                    if (this.IsDesignLightMode)
                        entry.Accessibility = desObj.Accessibility;

                // Profile and Workspace types are not listed, so such entries return the
                // descriptor as left by the checks above.
                switch (entry.Type)
                {
                    case AlfaViewEntry.Types.WorkSpaceTab:
                    case AlfaViewEntry.Types.Program:
                    case AlfaViewEntry.Types.GraphicView:
                    case AlfaViewEntry.Types.BshScript:
                    case AlfaViewEntry.Types.Composite:
                    case AlfaViewEntry.Types.ObjectReference:
                    case AlfaViewEntry.Types.Schedule:
                        descriptor = new ContentRepositoryEntryDescriptor(Grid, entry, desObj);
                        break;
                }
                return descriptor;
            }

            if (aNode.Tag is AlfaViewEntry)
            {

                AlfaViewEntry entry = (AlfaViewEntry)aNode.Tag;

                // A parent entry is kept only when the parent node holds a Composite view entry.
                // For example, a Program entry under a Composite entry gets that Composite, while
                // one under a non-composite entry gets null.
                AlfaViewEntry parentEntry = null;
                if (aNode.Parent != null)
                {
                    parentEntry = aNode.Parent.Tag as AlfaViewEntry;
                    if (parentEntry != null)
                        if (parentEntry.Type != AlfaViewEntry.Types.Composite)
                            parentEntry = null;
                }

                AlfaObjectViewDef viewArea = GetContentArea(aNode);
                // In light mode the entry takes its accessibility from the content area, which
                // mirrors the repository branch above.
                if (viewArea != null)
                    if (this.IsDesignLightMode)
                        entry.Accessibility = viewArea.Accessibility;


                switch (entry.Type)
                {
                    case AlfaViewEntry.Types.Workspace:
                        // The workspace definition is found by the entry's name. If none exists,
                        // break leaves no descriptor. Otherwise the definition is linked back to
                        // the entry before it is wrapped.
                        AlfaWorkSpaceDef worky = ms.ViewManager.GetWorkSpaceDef(entry.Name);
                        if (worky == null)
                            break;
                        worky.ViewEntry = entry;
                        descriptor = new AlfaWorkSpaceDescriptor(Grid, worky, IsDesignLightMode);
                        break;
                    case AlfaViewEntry.Types.WorkSpaceTab:
                        // A workspace tab is described through the graphic view definition of the
                        // same name, and true is passed as the view descriptor's flag.
                        AlfaViewDef graphicView = ms.ViewManager.GetGraphicViewDef(entry.Name);
                        if (graphicView == null)
                            break;
                        graphicView.ViewEntry = entry;
                        descriptor = new AlfaViewDescriptor(Grid, graphicView, true);
                        break;
                    case AlfaViewEntry.Types.Profile:
                        ObjectProfileDef entryProfile = entry.Profile;
                        if (entryProfile == null)
                            break;
                        entryProfile.ViewEntry = entry;
                        descriptor = new ObjectProfileDescriptor(Grid, entryProfile, viewArea);
                        break;
                    case AlfaViewEntry.Types.Program:
                        // The flag is true only in design light mode with a V100 content area.
                        // With light mode off it is false, and because of short-circuit evaluation
                        // viewArea.Version is then not read.
                        descriptor = new AlfaViewEntryDescriptor(Grid, entry, viewArea,
                            (IsDesignLightMode && viewArea.Version == AlfaObjectViewDef.Versions.V100), parentEntry);
                        break;

                    case AlfaViewEntry.Types.GraphicView:
                        descriptor = new AlfaViewEntryDescriptor(Grid, entry, viewArea,
                            (IsDesignLightMode && viewArea.Version == AlfaObjectViewDef.Versions.V100), parentEntry);
                        break;
                    case AlfaViewEntry.Types.BshScript:
                        descriptor = new AlfaViewEntryDescriptor(Grid, entry, viewArea,
                            (IsDesignLightMode && viewArea.Version == AlfaObjectViewDef.Versions.V100), parentEntry);
                        break;
                }
            }

            // Reached for non-repository tags; it returns the last descriptor assigned, or null if
            // no branch matched or a name lookup found nothing.
            return descriptor;
        }


    }
}
