using QuanoLix;
using TorlafenCore;
using PrideRen;
using System;
using System.ComponentModel;
using System.Windows.Forms;

namespace ZalsaLio.ExternalSourceDescriptors
{
    /// <summary>
    /// Property-grid template for a source pool. The descriptor refers to it by its
    /// assembly-qualified name string, so renaming or moving the class breaks that link.
    /// </summary>
    [TorlafenClassAttribute("ZalsaLioTemplate")]
    public class PoolTemplate
    {
        [TorlafenDMember("Name", "Name", EditInExpand = ExpandEditModes.aTorlafenOn, Description = "Enter a technical name for the external source pool.")]
        public string? name;
    }

    public class PoolDescriptor : TorlafenObjDescriptor
    {
        public PoolDescriptor(ITorlafenPropertyGrid aGrid, TorlafenExternalSourcePool anObj)
            : base(aGrid, anObj, "External Source Pool", "ZalsaLio.ExternalSourceDescriptors.PoolTemplate,ZalsaLio", true, null)
        {
        }
    }

    [TorlafenClassAttribute("ZalsaLioTemplate")]
    public class SourceTemplate
    {
        [TorlafenDMember("Name", "Name", EditInExpand = ExpandEditModes.aTorlafenOn, Description = "Enter a technical name for the external source.")]
        public string? name;

        [TorlafenDMember("Caption", "Caption", EditInExpand = ExpandEditModes.aTorlafenOn, Description = "")]
        public string? caption;


        /// <summary>
        /// Read-only in the grid, because the source type decides which design handler is created.
        /// </summary>
        [TorlafenDMember("Type", "Type", IsReadOnly = true, Description = "")]
        public TorlafenExternalSource.Types type;

        [TorlafenDMember("Assembly Name", "AssemblyName", EditInExpand = ExpandEditModes.aTorlafenOn, Description = "")]
        public string? assemblyName;

        [TorlafenDMember("Assembly Class", "AssemblyClass", EditInExpand = ExpandEditModes.aTorlafenOn, Description = "")]
        public string? assemblyClass;

        [TorlafenDMember("Records Max. Count", "RecordsMaxCount", EditInExpand = ExpandEditModes.aTorlafenOn, Description = "")]
        public int recordsMaxCount;

        [TorlafenDMember("Ignore Auto Wildcard", "IgnoreAutoWildCard", EditInExpand = ExpandEditModes.aTorlafenOn, Description = "")]
        public bool bIgnoreAutoWildCard;

        [TorlafenDMember("Active", "IsActive", EditInExpand = ExpandEditModes.aTorlafenOn, Description = "")]
        public bool bActive;
    }

    /// <summary>
    /// Binds a source to SourceTemplate by its type name string. The namespace, class and assembly
    /// name must match exactly.
    /// </summary>
    public class SourceDescriptor : TorlafenObjDescriptor
    {
        public SourceDescriptor(ITorlafenPropertyGrid aGrid, TorlafenExternalSource anObj)
            : base(aGrid, anObj, "External Source", "ZalsaLio.ExternalSourceDescriptors.SourceTemplate,ZalsaLio", true, null)
        {
        }
    }
}
