/*
 * Declares the property-grid templates and descriptors for external source pools and external
 * sources. Each template field carries an AlfaDMember attribute with a display label, a second
 * name, edit options and a description. Each descriptor hands the grid, the object, a caption and
 * the template's assembly-qualified type name to AlfaObjDescriptor.
 */
using QuanoLix;
using AlfaCore;
using PrideRen;
using System;
using System.ComponentModel;
using System.Windows.Forms;

namespace AlfaDesign.ExternalSourceDescriptors
{
    [AlfaClassAttribute("AlfaDesignTemplate")]
    public class PoolTemplate
    {
        /// <summary>
        /// The pool template exposes only the name, marked read-only in expand edit mode.
        /// </summary>
        [AlfaDMember("Name", "Name", EditInExpand = ExpandEditModes.ReadOnly, Description = "Enter a technical name for the external source pool.")]
        public string? name;
    }

    public class PoolDescriptor : AlfaObjDescriptor
    {
        /// <summary>
        /// The template string is "namespace.type,assembly", so renaming PoolTemplate, its
        /// namespace or the assembly requires updating it.
        /// </summary>
        public PoolDescriptor(IAlfaPropertyGrid aGrid, AlfaExternalSourcePool anObj)
            : base(aGrid, anObj, "External Source Pool", "AlfaDesign.ExternalSourceDescriptors.PoolTemplate,AlfaDesign", true, null)
        {
        }
    }

    [AlfaClassAttribute("AlfaDesignTemplate")]
    public class SourceTemplate
    {
        [AlfaDMember("Name", "Name", EditInExpand = ExpandEditModes.ReadOnly, Description = "Enter a technical name for the external source.")]
        public string? name;

        [AlfaDMember("Caption", "Caption", EditInExpand = ExpandEditModes.ReadOnly, Description = "")]
        public string? caption;


        /// <summary>
        /// Type alone uses IsReadOnly; every other field sets EditInExpand to ReadOnly instead.
        /// </summary>
        [AlfaDMember("Type", "Type", IsReadOnly = true, Description = "")]
        public AlfaExternalSource.Types type;

        [AlfaDMember("Assembly Name", "AssemblyName", EditInExpand = ExpandEditModes.ReadOnly, Description = "")]
        public string? assemblyName;

        [AlfaDMember("Assembly Class", "AssemblyClass", EditInExpand = ExpandEditModes.ReadOnly, Description = "")]
        public string? assemblyClass;

        [AlfaDMember("Records Max. Count", "RecordsMaxCount", EditInExpand = ExpandEditModes.ReadOnly, Description = "")]
        public int recordsMaxCount;

        [AlfaDMember("Ignore Auto Wildcard", "IgnoreAutoWildCard", EditInExpand = ExpandEditModes.ReadOnly, Description = "")]
        public bool bIgnoreAutoWildCard;

        [AlfaDMember("Active", "IsActive", EditInExpand = ExpandEditModes.ReadOnly, Description = "")]
        public bool bActive;
    }

    public class SourceDescriptor : AlfaObjDescriptor
    {
        /// <summary>
        /// Works like PoolDescriptor but points at SourceTemplate, with its type-name string tied
        /// to that class's name and namespace.
        /// </summary>
        public SourceDescriptor(IAlfaPropertyGrid aGrid, AlfaExternalSource anObj)
            : base(aGrid, anObj, "External Source", "AlfaDesign.ExternalSourceDescriptors.SourceTemplate,AlfaDesign", true, null)
        {
        }
    }
}
