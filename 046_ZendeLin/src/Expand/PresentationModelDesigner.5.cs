using System;
using MibeNor;
using PrideRen;
using TorlafenCore;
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
        /// <summary>
        /// Returns the editor for the grid, or null when no branch matches. The type checks run in
        /// sequence, so when a tag passes several of them the last matching branch sets the result.
        /// </summary>
        public override TorlafenObjDescriptor GetPropertyGridDescriptor(TorlafenExplNode aNode)
        {
            TorlafenObjDescriptor descriptor = null;
            if (aNode.Tag is TorlafenObjectViewDef)
            {
                TorlafenObjectViewDef viewArea = (TorlafenObjectViewDef)aNode.Tag;
                viewArea.SetTag();
                descriptor = new TorlafenObjectViewDefDescriptor(Grid, viewArea);
            }
            if (aNode.Tag is ProfileGroupDef)
            {
                ProfileGroupDef grpDef = (ProfileGroupDef)aNode.Tag;
                TorlafenObjectViewDef viewArea = GetContentArea(aNode);
                descriptor = new ProfileGroupDescriptor(Grid, grpDef, viewArea);
            }
            if (aNode.Tag is ProfilePropertyDef)
            {
                TorlafenObjectViewDef viewArea = GetContentArea(aNode);
                string oidClassName = viewArea.ClassName;
                ProfilePropertyDef pdef = (ProfilePropertyDef)aNode.Tag;
                descriptor = new ProfilePropertyDescriptor(Grid, pdef, oidClassName, viewArea);
            }

            if (aNode.Tag is TorlafenObjectCockpitDef)
            {
                TorlafenObjectCockpitDef cockpitDef = (TorlafenObjectCockpitDef)aNode.Tag;
                TorlafenObjectViewDef viewArea = GetContentArea(aNode);
                descriptor = new TorlafenObjectCockpitDefDescriptor(Grid, viewArea, cockpitDef);
            }

            if (aNode.Tag is TorlafenObjectCockpitViewEntry)
            {
                // A cockpit view entry expects its parent node's tag to be a
                // TorlafenObjectCockpitDef. Any other tag makes this cast throw.
                TorlafenObjectCockpitDef cockpitDef1 = (TorlafenObjectCockpitDef)aNode.Parent.Tag;
                TorlafenObjectViewDef viewArea = GetContentArea(aNode);
                TorlafenObjectCockpitViewEntry cockpitEntry = (TorlafenObjectCockpitViewEntry)aNode.Tag;
                descriptor = new TorlafenObjectCockpitViewEntryDescriptor(Grid, viewArea, cockpitDef1, cockpitEntry);
            }

            // Content repository entries return here, so the general view-entry handling below
            // never sees them. Sub-entries of a content area fall through to that handling
            // instead.
            if (IsContentRepositoryEntry(aNode) && !IsContentAreaSubEntry(aNode))
            {
                TorlafenViewEntry entry = (TorlafenViewEntry)aNode.Tag;
                // The settings object sits on the grandparent node. If it is not a
                // TorlafenClassSettings, desObj is null and is passed to the descriptor as null.
                var desObj = aNode.Parent.Parent.Tag as TorlafenClassSettings;
                if (desObj != null)
                    if (this.IsDesignLightMode)
                        entry.Accessibility = desObj.Accessibility;

                // Any type not listed here leaves descriptor null, so the grid shows nothing for
                // it.
                switch (entry.Type)
                {
                    case TorlafenViewEntry.Types.WorkSpaceTab:
                    case TorlafenViewEntry.Types.ProgrammViewDef:
                    case TorlafenViewEntry.Types.GraphicViewDef:
                    case TorlafenViewEntry.Types.BshScript:
                    case TorlafenViewEntry.Types.Composite:
                    case TorlafenViewEntry.Types.ObjectReference:
                    case TorlafenViewEntry.Types.Schedule:
                        descriptor = new ContentRepositoryEntryDescriptor(Grid, entry, desObj);
                        break;
                }
                return descriptor;
            }

            if (aNode.Tag is TorlafenViewEntry)
            {

                TorlafenViewEntry entry = (TorlafenViewEntry)aNode.Tag;

                TorlafenViewEntry parentEntry = null;
                // A parent entry is passed on only when it is a composite. Any other parent is
                // treated as none.
                if (aNode.Parent != null)
                {
                    parentEntry = aNode.Parent.Tag as TorlafenViewEntry;
                    if (parentEntry != null)
                        if (parentEntry.Type != TorlafenViewEntry.Types.Composite)
                            parentEntry = null;
                }

                TorlafenObjectViewDef viewArea = GetContentArea(aNode);
                // viewArea may be null here, which skips the accessibility copy. The
                // ProgrammViewDef, GraphicViewDef and BshScript cases still read viewArea.Version,
                // but only when light mode is on.
                if (viewArea != null)
                    if (this.IsDesignLightMode)
                        entry.Accessibility = viewArea.Accessibility;


                switch (entry.Type)
                {
                    case TorlafenViewEntry.Types.WorkSpace:
                        // The workspace definition is looked up by entry name. When none exists,
                        // descriptor stays null.
                        TorlafenWorkSpaceDef worky = ms.ViewManager.GetWorkSpaceDef(entry.Name);
                        if (worky == null)
                            break;
                        // Linking the definition back to its entry lets the descriptor reach the
                        // entry.
                        worky.ViewEntry = entry;
                        descriptor = new TorlafenWorkSpaceDescriptor(Grid, worky, IsDesignLightMode);
                        break;
                    case TorlafenViewEntry.Types.WorkSpaceTab:
                        // A workspace tab is edited through its graphic view definition, found by
                        // the entry's name.
                        TorlafenViewDef graphicView = ms.ViewManager.GetGraphicViewDef(entry.Name);
                        if (graphicView == null)
                            break;
                        graphicView.ViewEntry = entry;
                        descriptor = new TorlafenViewDescriptor(Grid, graphicView, true);
                        break;
                    case TorlafenViewEntry.Types.Profile:
                        ObjectProfileDef entryProfile = entry.Profile;
                        if (entryProfile == null)
                            break;
                        entryProfile.ViewEntry = entry;
                        descriptor = new ObjectProfileDescriptor(Grid, entryProfile, viewArea);
                        break;
                    case TorlafenViewEntry.Types.ProgrammViewDef:
                        // The flag is true only in light design mode for a SpieceClassic view
                        // area.
                        descriptor = new TorlafenViewEntryDescriptor(Grid, entry, viewArea,
                            (IsDesignLightMode && viewArea.Version == TorlafenObjectViewDef.Versions.SpieceClassic), parentEntry);
                        break;

                    case TorlafenViewEntry.Types.GraphicViewDef:
                        descriptor = new TorlafenViewEntryDescriptor(Grid, entry, viewArea,
                            (IsDesignLightMode && viewArea.Version == TorlafenObjectViewDef.Versions.SpieceClassic), parentEntry);
                        break;
                    case TorlafenViewEntry.Types.BshScript:
                        descriptor = new TorlafenViewEntryDescriptor(Grid, entry, viewArea,
                            (IsDesignLightMode && viewArea.Version == TorlafenObjectViewDef.Versions.SpieceClassic), parentEntry);
                        break;
                }
            }

            return descriptor;
        }


    }
}
