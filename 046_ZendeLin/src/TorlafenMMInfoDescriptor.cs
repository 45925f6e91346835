/*
 * Describes how a meta-model update deployment is shown and edited in the property grid. The
 * attributed template classes declare the grid rows: each AlfaDMember gives a label and the member
 * name that the descriptors use to find a row, and a DesignTemplate string points a row at another
 * template for its nested content. AlfaMMUpdateInfoDescriptor binds an AlfaMMUpdateInfo to the
 * plain update template. AlfaMMUpdateConfigInfoDescriptor binds it to the config template instead,
 * hides the inherited content row, and fills the IncludeTags list editor from the object's tags
 * and a tag list passed in by the caller.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using QuanoLix;
using AlfaCore;
using PrideRen;
using MibeNor;

namespace ZendeLin
{
    /// <summary>
    /// MetaModel Info Template
    /// </summary>
    [AlfaClass(AlfaClassAttribute.DesignTemplate)]
    public class AlfaMMUpdateInfoTemplate
    {
        [AlfaDMember("Name", "Name", Description = "Provide the name for the deployment.")]  // LOC:DESCRIPTION
        public string name;                 // LOC:PROPGRID

        [AlfaDMember("Description", "Description", DesignEditorType = AlfaPropGridEditorTypes.TextEditor, Description = "Provides information about the deployment.")] // LOC:DESCRIPTION
        public string descr;                // LOC:PROPGRID

        /// <summary>
        /// Expands into the rows of AlfaMMInfoTemplate, which is named here in the
        /// assembly-qualified form Namespace.Type,Assembly.
        /// </summary>
        [AlfaDMember("Meta-Model Update Content", "MetaModelInfo", // LOC:PROPGRID
            DesignEditorType      = AlfaPropGridEditorTypes.ValueEditor,
            DesignTemplate        = "ZendeLin.AlfaMMInfoTemplate,ZendeLin",
            Description = "Contains information about the meta-model update content.")]  // LOC:DESCRIPTION
        public int mmInfo;                  // LOC:PROPGRID

        [AlfaDMember("Remove All Guide Pages", "RemoveAllGuidePages", Description = "")]  // LOC:PROPGRID, 
        public bool bRemoveGuidePages;

        [AlfaDMember("Remove Tags", "RemoveTagsAsString", Description = "Provide comma-separated tags to find objects to be removed.")]  // LOC:PROPGRID, LOC:DESCRIPTION
        public string tagsToRemove;

        [AlfaDMember("Migrate Workflows", "MigrateWorkflows", Description = "Automatically Migrate Workflows")]  // LOC:PROPGRID , LOC:DESCRIPTION
        public bool bMigrateWorfklows;
        [AlfaDMember("Include Configuration Name and Version", "IncludeConfigurationNameAndVersion", Description = "")]  // LOC:PROPGRID, 
        public bool bIncludeConfigurationNameAndVersion;
    }
    /// <summary>
    /// MetaModel Info Template
    /// </summary>
    [AlfaClass(AlfaClassAttribute.DesignTemplate)]
    public class AlfaMMInfoTemplate
    {
        [AlfaDMember("Save Icons", "ContainsIcons", Description = "")]  // LOC:PROPGRID, 
        public bool bIcons;

        [AlfaDMember("Save Culture Settings", "ContainsMultiCultures", Description = "")]  // LOC:PROPGRID, 
        public bool bMultiCuls;

        [AlfaDMember("Save Translation", "ContainsVocabularies", Description = "")]  // LOC:PROPGRID, 
        public bool bVocs;
    }
    /// <summary>
    /// MetaModel Info Template
    /// </summary>
    [AlfaClass(AlfaClassAttribute.DesignTemplate)]
    public class AlfaMMUpdateConfigInfoTemplate : AlfaMMUpdateInfoTemplate
    {
        /// <summary>
        /// Hides the inherited mmInfo so that this row points at AlfaMMConfigInfoTemplate, which
        /// adds the configuration flags to the three inherited ones;
        /// AlfaMMUpdateConfigInfoDescriptor hides the inherited MetaModelInfo row.
        /// </summary>
        [AlfaDMember("Meta-Model Update Config Content", "MetaModelConfigInfo",   // LOC:PROPGRID
           DesignEditorType = AlfaPropGridEditorTypes.MMDeployEditor,
           DesignTemplate = "ZendeLin.AlfaMMConfigInfoTemplate,ZendeLin",
           Description = "Contains information about the configuration meta-model update content.")]  // LOC:DESCRIPTION
        public new int mmInfo;                  // LOC:PROPGRID

        /// <summary>
        /// Not editable as text; the descriptor handles this row under the member name IncludeTags
        /// in GetObjectsForCollectionEditor and SetObjectsFromCollectionEditor.
        /// </summary>
        [AlfaDMember("Only Include Objects with the following Tags", "IncludeTags", // LOC:PROPGRID
           IsEditable = false,
           DesignEditorType = AlfaPropGridEditorTypes.TextEditor)]
        public int tagsToInclude;

        [AlfaDMember("Replace Entire Existing Configuration", "RemoveConfig", Description = "")]  // LOC:PROPGRID, 
        public bool bRemoveConfig;
      
    }
    /// <summary>
    /// MetaModel Info Template
    /// </summary>
    [AlfaClass(AlfaClassAttribute.DesignTemplate)]
    public class AlfaMMConfigInfoTemplate : AlfaMMInfoTemplate
    {
        [AlfaDMember("Save Configuration", "ContainsClassAndPresentationModel", Description = "")]  // LOC:PROPGRID, 
        public bool bConfig;

        [AlfaDMember("Save Reports", "ContainsReports", Description = "")]  // LOC:PROPGRID, 
        public bool bReports;

        [AlfaDMember("Save Workflow Templates", "ContainsWorkflows", Description = "")]  // LOC:PROPGRID, 
        public bool bWorkflows;

        [AlfaDMember("Save ADIF Schemes", "ContainsADIFSchemes", Description = "")]  // LOC:PROPGRID, 
        public bool bADIF;

        [AlfaDMember("Save Event Templates", "ContainsEventTemplates", Description = "")]  // LOC:PROPGRID, 
        public bool bEvents;

        [AlfaDMember("Save Diagrams", "ContainsDiagrams", Description = "")]  // LOC:PROPGRID, 
        public bool bDiagrams;

        [AlfaDMember("Save Publications", "ContainsPublications", Description = "")]  // LOC:PROPGRID, 
        public bool bPublications;

        [AlfaDMember("Save Database Views", "ContainsDbExtensions", Description = "")]  // LOC:PROPGRID, 
        public bool bDatabaseViews;

        [AlfaDMember("Save Data Workbenches", "ContainsDataWorkbenches", Description = "")]  // LOC:PROPGRID, 
        public bool bDataWorkbenches;

        [AlfaDMember("Save Resource Bundles", "ContainsResourceBundles", Description = "")]  // LOC:PROPGRID, 
        public bool bResourceBundles;

        [AlfaDMember("Save Global Filter Parameters", "ContainsGlobalFilterParams", Description = "")]  // LOC:PROPGRID, 
        public bool bGlobalFilterParams;
    }
    /// <summary>
    /// MetaModel Info Descriptor
    /// </summary>
    public class AlfaMMUpdateConfigInfoDescriptor : AlfaMMUpdateInfoDescriptor
    {
        /// <summary>
        /// Candidate tags offered in the IncludeTags editor. The list starts as the one passed to
        /// the constructor and may be null. Each editor call reorders it in place, so its order
        /// carries over from one call to the next.
        /// </summary>
        private AlfaStrArray tags;

        //-----------------------------
        /// <summary>
        /// MetaModel Info Descriptor
        /// </summary>
        public AlfaMMUpdateConfigInfoDescriptor(IAlfaPropertyGrid aGrid, AlfaMMUpdateInfo anInfo, AlfaStrArray mmTags)
            : base(aGrid, anInfo, "Briritor Configuration Meta-Model Update Info", "ZendeLin.AlfaMMUpdateConfigInfoTemplate,ZendeLin")
        {
            this.tags = mmTags;
            // The config template inherits the base template's MetaModelInfo row; hiding it leaves
            // only the MetaModelConfigInfo row for the content.
            this.SetMemberVisible("MetaModelInfo", false);
        }

        /// <summary>
        /// For IncludeTags, returns the candidate list with the object's current IncludeTags moved
        /// to the front in their own order, followed by the remaining candidates. Example:
        /// candidates [A, B, C] and IncludeTags [C, X] with an empty attrArray give attrArray [C,
        /// X]; removal then leaves candidates [A, B], and the inserts produce [X, A, B] and then
        /// [C, X, A, B].
        /// </summary>
        public override IList GetObjectsForCollectionEditor(AlfaObjPropDescriptor pd, IList attrArray)
        {
            if (pd.Name == "IncludeTags")
            {
                if (((AlfaMMUpdateInfo)this.baseObject).IncludeTags != null)
                {
                    attrArray.AddRange(((AlfaMMUpdateInfo)this.baseObject).IncludeTags);
                }

                if (this.tags == null)
                {
                    this.tags = new AlfaStrArray();
                }

                // Selected tags are removed first so that the front inserts below do not list them
                // twice.
                for (int i = 0; i < attrArray.Count; i++)
                {
                    this.tags.Remove(attrArray[i] as string);
                }

                // Inserting at index 0 while walking backwards keeps attrArray's order at the head
                // of the list.
                for (int i = attrArray.Count - 1; i >= 0; i--)
                {
                    this.tags.AddAt((string)attrArray[i], 0);
                }

                return this.tags;
            }

            // Any other member gets a fresh empty list rather than the shared candidate list.
            return new AlfaStrArray();
        }

        /// <summary>
        /// Turns the editor's result for IncludeTags into a new AlfaStrArray in the same order; for
        /// any other member it returns null.
        /// </summary>
        public override object SetObjectsFromCollectionEditor(AlfaObjPropDescriptor pd, IList resArray)
        {
            if (pd.Name == "IncludeTags")
            {
                AlfaStrArray strArray = new AlfaStrArray();
                strArray.AddRange(resArray);

                return strArray;
            }

            return null;
        }
    }

    /// <summary>
    /// MetaModel Info Descriptor
    /// </summary>
    public class AlfaMMUpdateInfoDescriptor : AlfaObjDescriptor
    {

        //-----------------------------
        /// <summary>
        /// MetaModel Info Descriptor
        /// </summary>
        public AlfaMMUpdateInfoDescriptor(IAlfaPropertyGrid aGrid, AlfaMMUpdateInfo anInfo)
            : base(aGrid, anInfo, "Briritor Meta-Model Update Info", "ZendeLin.AlfaMMUpdateInfoTemplate,ZendeLin")
        {
        }

        /// <summary>
        /// MetaModel Info Descriptor 
        /// </summary>
        public AlfaMMUpdateInfoDescriptor(IAlfaPropertyGrid aGrid, AlfaMMUpdateInfo anInfo, string aName, string aTemplType)
            : base(aGrid, anInfo, aName, aTemplType)
        { }
    }
}
