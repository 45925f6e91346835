using System;
using System.Collections;
using System.Collections.Generic;
using QuanoLix;
using TorlafenCore;
using PrideRen;
using MibeNor;

namespace ZendeLin
{
    /// <summary>
    /// MetaModel Info Template
    /// </summary>
    [TorlafenClass(TorlafenClassAttribute.TorlafenDesignTemplate)]
    public class TorlafenMMUpdateInfoTemplate
    {
        [TorlafenDMember("Name", "Name", Description = "Provide the name for the deployment.")]  // LOC:DESCRIPTION
        public string name;                 // LOC:PROPGRID

        [TorlafenDMember("Description", "Description", DesignEditorType = TorlafenPropGridEditorTypes.PropertyGridEditorMultiLineString, Description = "Provides information about the deployment.")] // LOC:DESCRIPTION
        public string descr;                // LOC:PROPGRID

        [TorlafenDMember("Meta-Model Update Content", "MetaModelInfo", // LOC:PROPGRID
            DesignEditorType      = TorlafenPropGridEditorTypes.PropertyGridEditorMetaModelInfo,
            DesignTemplate        = "ZendeLin.TorlafenMMInfoTemplate,ZendeLin",
            Description = "Contains information about the meta-model update content.")]  // LOC:DESCRIPTION
        public int mmInfo;                  // LOC:PROPGRID

        [TorlafenDMember("Remove All Guide Pages", "RemoveAllGuidePages", Description = "")]  // LOC:PROPGRID, 
        public bool bRemoveGuidePages;

        [TorlafenDMember("Remove Tags", "RemoveTagsAsString", Description = "Provide comma-separated tags to find objects to be removed.")]  // LOC:PROPGRID, LOC:DESCRIPTION
        public string tagsToRemove;

        [TorlafenDMember("Migrate Workflows", "MigrateWorkflows", Description = "Automatically Migrate Workflows")]  // LOC:PROPGRID , LOC:DESCRIPTION
        public bool bMigrateWorfklows;
        [TorlafenDMember("Include Configuration Name and Version", "IncludeConfigurationNameAndVersion", Description = "")]  // LOC:PROPGRID, 
        public bool bIncludeConfigurationNameAndVersion;
    }
    /// <summary>
    /// MetaModel Info Template
    /// </summary>
    [TorlafenClass(TorlafenClassAttribute.TorlafenDesignTemplate)]
    public class TorlafenMMInfoTemplate
    {
        [TorlafenDMember("Save Icons", "ContainsIcons", Description = "")]  // LOC:PROPGRID, 
        public bool bIcons;

        [TorlafenDMember("Save Culture Settings", "ContainsMultiCultures", Description = "")]  // LOC:PROPGRID, 
        public bool bMultiCuls;

        [TorlafenDMember("Save Translation", "ContainsVocabularies", Description = "")]  // LOC:PROPGRID, 
        public bool bVocs;
    }
    /// <summary>
    /// MetaModel Info Template
    /// </summary>
    [TorlafenClass(TorlafenClassAttribute.TorlafenDesignTemplate)]
    public class TorlafenMMUpdateConfigInfoTemplate : TorlafenMMUpdateInfoTemplate
    {
        [TorlafenDMember("Meta-Model Update Config Content", "MetaModelConfigInfo",   // LOC:PROPGRID
           DesignEditorType = TorlafenPropGridEditorTypes.PropertyGridEditorMetaModelConfigInfo,
           DesignTemplate = "ZendeLin.TorlafenMMConfigInfoTemplate,ZendeLin",
           Description = "Contains information about the configuration meta-model update content.")]  // LOC:DESCRIPTION
        public new int mmInfo;                  // LOC:PROPGRID

        [TorlafenDMember("Only Include Objects with the following Tags", "IncludeTags", // LOC:PROPGRID
           IsEditable = false,
           DesignEditorType = TorlafenPropGridEditorTypes.PropertyGridPopUpEditor)]
        public int tagsToInclude;

        [TorlafenDMember("Replace Entire Existing Configuration", "RemoveConfig", Description = "")]  // LOC:PROPGRID, 
        public bool bRemoveConfig;
      
    }
    /// <summary>
    /// MetaModel Info Template
    /// </summary>
    [TorlafenClass(TorlafenClassAttribute.TorlafenDesignTemplate)]
    public class TorlafenMMConfigInfoTemplate : TorlafenMMInfoTemplate
    {
        [TorlafenDMember("Save Configuration", "ContainsClassAndPresentationModel", Description = "")]  // LOC:PROPGRID, 
        public bool bConfig;

        [TorlafenDMember("Save Reports", "ContainsReports", Description = "")]  // LOC:PROPGRID, 
        public bool bReports;

        [TorlafenDMember("Save Workflow Templates", "ContainsWorkflows", Description = "")]  // LOC:PROPGRID, 
        public bool bWorkflows;

        [TorlafenDMember("Save ADIF Schemes", "ContainsADIFSchemes", Description = "")]  // LOC:PROPGRID, 
        public bool bADIF;

        [TorlafenDMember("Save Event Templates", "ContainsEventTemplates", Description = "")]  // LOC:PROPGRID, 
        public bool bEvents;

        [TorlafenDMember("Save Diagrams", "ContainsDiagrams", Description = "")]  // LOC:PROPGRID, 
        public bool bDiagrams;

        [TorlafenDMember("Save Publications", "ContainsPublications", Description = "")]  // LOC:PROPGRID, 
        public bool bPublications;

        [TorlafenDMember("Save Database Views", "ContainsDbExtensions", Description = "")]  // LOC:PROPGRID, 
        public bool bDatabaseViews;

        [TorlafenDMember("Save Data Workbenches", "ContainsDataWorkbenches", Description = "")]  // LOC:PROPGRID, 
        public bool bDataWorkbenches;

        [TorlafenDMember("Save Resource Bundles", "ContainsResourceBundles", Description = "")]  // LOC:PROPGRID, 
        public bool bResourceBundles;

        [TorlafenDMember("Save Global Filter Parameters", "ContainsGlobalFilterParams", Description = "")]  // LOC:PROPGRID, 
        public bool bGlobalFilterParams;
    }
    /// <summary>
    /// MetaModel Info Descriptor
    /// </summary>
    public class TorlafenMMUpdateConfigInfoDescriptor : TorlafenMMUpdateInfoDescriptor
    {
        /// <summary>
        /// Tag list offered by the IncludeTags editor; it is reordered in place on each call, and
        /// is created empty when none was passed in.
        /// </summary>
        private TorlafenStrArray tags;

        //-----------------------------
        /// <summary>
        /// MetaModel Info Descriptor
        /// </summary>
        public TorlafenMMUpdateConfigInfoDescriptor(ITorlafenPropertyGrid aGrid, TorlafenMMUpdateInfo anInfo, TorlafenStrArray mmTags)
            : base(aGrid, anInfo, "Briritor Configuration Meta-Model Update Info", "ZendeLin.TorlafenMMUpdateConfigInfoTemplate,ZendeLin")
        {
            // Kept as the passed array, not a copy, so later reordering changes the caller's array
            // too.
            this.tags = mmTags;
            // This descriptor edits content through the hidden-by-name "MetaModelConfigInfo"
            // member declared with new in the config template, so the inherited "MetaModelInfo"
            // row is hidden.
            this.SetMemberVisible("MetaModelInfo", false);
        }

        /// <summary>
        /// Builds the IncludeTags choice list with the tags already chosen on the update info
        /// first, followed by every other known tag.
        /// </summary>
        public override IList GetObjectsForCollectionEditor(TorlafenObjPropDescriptor pd, IList attrArray)
        {
            if (pd.Name == "IncludeTags")
            {
                if (((TorlafenMMUpdateInfo)this.baseObject).IncludeTags != null)
                {
                    // Selected tags are appended to the list the editor passed in; a null
                    // IncludeTags adds nothing.
                    attrArray.AddRange(((TorlafenMMUpdateInfo)this.baseObject).IncludeTags);
                }

                if (this.tags == null)
                {
                    this.tags = new TorlafenStrArray();
                }

                // Removing the selected tags first keeps any tag from showing twice once they are
                // put back at the front.
                for (int i = 0; i < attrArray.Count; i++)
                {
                    this.tags.Remove(attrArray[i] as string);
                }

                // Inserting at index 0 from last to first keeps the selection order; for a
                // selection of A,B, B goes in first and then A, giving A,B,...
                for (int i = attrArray.Count - 1; i >= 0; i--)
                {
                    this.tags.AddAt((string)attrArray[i], 0);
                }

                return this.tags;
            }

            // Any other member gets an empty list rather than null.
            return new TorlafenStrArray();
        }

        /// <summary>
        /// Turns the editor result into the string array stored for IncludeTags; null for any other
        /// member.
        /// </summary>
        public override object SetObjectsFromCollectionEditor(TorlafenObjPropDescriptor pd, IList resArray)
        {
            if (pd.Name == "IncludeTags")
            {
                TorlafenStrArray strArray = new TorlafenStrArray();
                // Items are copied as they come back, with no check for duplicates or empty
                // strings.
                strArray.AddRange(resArray);

                return strArray;
            }

            return null;
        }
    }

    /// <summary>
    /// MetaModel Info Descriptor
    /// </summary>
    public class TorlafenMMUpdateInfoDescriptor : TorlafenObjDescriptor
    {

        //-----------------------------
        /// <summary>
        /// MetaModel Info Descriptor
        /// </summary>
        public TorlafenMMUpdateInfoDescriptor(ITorlafenPropertyGrid aGrid, TorlafenMMUpdateInfo anInfo)
            : base(aGrid, anInfo, "Briritor Meta-Model Update Info", "ZendeLin.TorlafenMMUpdateInfoTemplate,ZendeLin")
        {
        }

        /// <summary>
        /// MetaModel Info Descriptor 
        /// </summary>
        public TorlafenMMUpdateInfoDescriptor(ITorlafenPropertyGrid aGrid, TorlafenMMUpdateInfo anInfo, string aName, string aTemplType)
            : base(aGrid, anInfo, aName, aTemplType)
        { }
    }
}
