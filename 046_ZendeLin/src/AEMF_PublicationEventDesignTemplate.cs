/*
 * Defines the property-grid layout for a publication event and the descriptor that edits it. The
 * design template's fields carry only attributes: each attribute's second argument is the member
 * name that the descriptor's overrides compare against `md.Name`. The descriptor hides the
 * connection query members when it is constructed. It fills drop-down lists for the publication
 * and the IDOC folder. It checks new values in `ChangeMember` before handing them to the base
 * class. The three base-object query members are switched together by
 * `AlfaObjDescriptorHelpers.EnableQueryMembers`, both at construction and after every accepted
 * query edit.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Drawing.Design;
using System.Linq;
using QuanoLix;
using AlfaCore;
using AlfaCore.Events;
using PrideRen;

namespace ZendeLin
{
    /// <summary>
    /// Holds no logic; the descriptor below names this class by type name, and the grid reads the
    /// attributed fields to build its rows.
    /// </summary>
    public class AEMF_PublicationEventDesignTemplate : EventDesignTemplate
    {
        [AlfaDMember("Publication Name", "Publication", IsEditable = false, HasConverter = true, EditInExpand = ExpandEditModes.ReadOnly, Description = "Name of the publication to generate.")]
        public string publication;

        [AlfaDMember("Base Objects via Briritor Query", "BaseObjectsAlfaSql_Design", IsEditable = true, DesignEditorType = AlfaPropGridEditorTypes.AQLEditor, EditInExpand = ExpandEditModes.ReadOnly, Description = "")]
        public string baseAlfaSql;

        [AlfaDMember("Base Objects via Native Query", "BaseObjectsNativeSql_Design", IsEditable = true, DesignEditorType = AlfaPropGridEditorTypes.SQLEditor, EditInExpand = ExpandEditModes.ReadOnly, Description = "")]
        public string baseNativeSql;

        [AlfaDMember("Base Objects via Query as Text", "BaseObjectsSql", DesignEditorType = AlfaPropGridEditorTypes.TextEditor, EditInExpand = ExpandEditModes.ReadOnly, Description = "")]
        public string baseSqlAsText;

        /// <summary>
        /// Not editable as free text and marked with a converter, so its value comes from the list
        /// built in `GetMemberCollection`; that list starts with a blank entry for the default
        /// folder described here.
        /// </summary>
        [AlfaDMember("IDOC Folder", "IDocFolderName", IsEditable = false, Group = "File Name", HasConverter = true, EditInExpand = ExpandEditModes.ReadOnly, Description = "Select IDOC Folder to store the publication. (When no folder is selected the document will be stored by default in 'IDOC:\\PUBLICATION_EVT)' ")]
        public string iDocFolderName;

        /// <summary>
        /// `ChangeMember` enforces the rules for this value: it must not be empty, it must have a
        /// .zip extension if it contains a dot, and it must not contain invalid file-name
        /// characters.
        /// </summary>
        [AlfaDMember("Publication File Name", "OutputFileName", Group = "File Name", EditInExpand = ExpandEditModes.ReadOnly, Description = "Publication File Name (extension must be .zip) .")]
        public string outputFileName;

        [AlfaDMember("Concatenate Generation Date", "ConcatenateDate", Group = "File Name", EditInExpand = ExpandEditModes.ReadOnly, Description = "Concatenate the datetime to the file name.")]
        public bool concatenateGenerationDate = true;
    }
    /// <summary>
    /// Property-grid descriptor for `AEMF_PublicationEventTemplate`, with the grid layout taken
    /// from `AEMF_PublicationEventDesignTemplate`.
    /// </summary>
    public class AEMF_PublicationEventDescriptor : EventDesignDescriptor
    {
        readonly AEMF_PublicationEventTemplate template;
        /// <summary>
        /// The design template is identified by a string made of its full type name, a comma and
        /// its namespace.
        /// </summary>
        public AEMF_PublicationEventDescriptor(IAlfaPropertyGrid aGrid, AEMF_PublicationEventTemplate anObj) :
            base(aGrid, anObj, "Publication Event Template", typeof(AEMF_PublicationEventDesignTemplate).FullName + ',' + typeof(AEMF_PublicationEventDesignTemplate).Namespace, true)
        {
            template = anObj;
            // The three connection query members are hidden here, so only the base-object query
            // members stay visible.
            SetMemberVisible("ConnectionSql", false);
            SetMemberVisible("ConnectionAlfaSql_Design", false);
            SetMemberVisible("ConnectionNativeSql_Design", false);

            // Uses the current `BaseObjectsSql` and whether the object is in the Plan state;
            // `ChangeMember` repeats this call with the new text whenever a query member changes.
            AlfaObjDescriptorHelpers.EnableQueryMembers(this, true, anObj.State == DefStates.Plan, anObj.BaseObjectsSql,
                "BaseObjectsSql", "BaseObjectsAlfaSql_Design", "BaseObjectsNativeSql_Design");
        }

        /// <summary>
        /// These two member names must match those handled in `GetMemberCollection`; any other name
        /// falls through to the base class.
        /// </summary>
        public override bool HasMemberCollection(AlfaMemberDescriptor md)
        {
            if (md.Name == "Publication") return true;
            if (md.Name == "IDocFolderName") return true;
            return base.HasMemberCollection(md);
        }

        /// <summary>
        /// Returns false for the same two members that receive lists in `GetMemberCollection`, and
        /// defers to the base class for all others.
        /// </summary>
        public override bool IsMemberCollectionExclusive(AlfaMemberDescriptor md)
        {
            if (md.Name == "Publication") return false;
            if (md.Name == "IDocFolderName") return false;
            return base.IsMemberCollectionExclusive(md);
        }

        public override System.ComponentModel.TypeConverter.StandardValuesCollection GetMemberCollection(AlfaMemberDescriptor md)
        {
            if (md.Name == "IDocFolderName")
            {
                AlfaStrArray arr = new AlfaStrArray();
                // Reads the PATH column of every row in ALFA_IDOC_FOLDER; when the query returns
                // no rows, the empty array created above is kept, so the list still holds the
                // blank entry.
                AlfaDataSet folders = ms.GetDataSetSql("SELECT PATH FROM ALFA_IDOC_FOLDER");
                if (folders.Count > 0)
                {
                    arr = folders.GetColumnStrArray("PATH", false);
                }

                // The blank entry is inserted before sorting and represents "no folder selected",
                // which the field description maps to the default location.
                arr.Insert(0, "");
                arr.Sort();
                System.ComponentModel.TypeConverter.StandardValuesCollection svc = new System.ComponentModel.TypeConverter.StandardValuesCollection(arr);
                return svc;

            }
            if (md.Name == "Publication")
            {
                AlfaStrArray pubArr = new AlfaStrArray();
                // Lists the name of every publication known to the publication manager, plus a
                // leading blank entry added before the sort.
                foreach (var pub in this.MS.PublicationManager.Publications)
                {                    
                    pubArr.Add(pub.Name);
                }
                pubArr.Insert(0, "");
                pubArr.Sort();
                System.ComponentModel.TypeConverter.StandardValuesCollection svcPub = new System.ComponentModel.TypeConverter.StandardValuesCollection(pubArr);
                return svcPub;
            }
            return base.GetMemberCollection(md);
        }

        /// <summary>
        /// Every check throws before `base.ChangeMember` runs, so a rejected value is never stored.
        /// </summary>
        public override bool ChangeMember(AlfaMemberDescriptor md, object aVal)
        {
            switch (md.Name)
            {
                case "Publication":
                    string pubName = (string)aVal;
                    if (string.IsNullOrEmpty(pubName)) throw new ArgumentException(Tr.Translate("Publication Name is mandatory."), pubName);
                    break;

                case "OutputFileName":
                    string outputFileName = (string)aVal;
                    if (string.IsNullOrEmpty(outputFileName)) throw new ArgumentException(Tr.Translate("Output file name is mandatory."), outputFileName);
                    // Examples: "report" passes because it has no dot; " Report.ZIP " passes
                    // because of the Trim and the upper-casing; "report.txt" is rejected;
                    // "a.b.zip" passes because only the ending is tested.
                    if (outputFileName.Contains(".") && !outputFileName.Trim().ToUpperInvariant().EndsWith(".ZIP")) throw new ArgumentException(Tr.Translate("Output file must have file extension .zip."), outputFileName);
                    // This runs on the untrimmed value after the extension test, so an extension
                    // error is reported ahead of a character error.
                    if (outputFileName.IndexOfAny(System.IO.Path.GetInvalidFileNameChars()) >= 0) throw new ArgumentException(Tr.Translate("The output file name contains invalid characters."), outputFileName);
                    break;

                case "BaseObjectsSql":
                case "BaseObjectsAlfaSql_Design":
                case "BaseObjectsNativeSql_Design":
                    // An edit is refused when the member cannot be changed in its current state,
                    // before the query text is checked.
                    if (!((AlfaObjPropDescriptor)md).IsEditable_CanChange) throw new Exception(string.Format(Tr.Translate("Member '{0}' cannot be changed."), md.DisplayName));
                    AlfaSql.CheckSql(ms, (string)aVal, false);
                    // Passes the new text from `aVal`, not the stored value, because
                    // `base.ChangeMember` has not yet written it when this line runs.
                    AlfaObjDescriptorHelpers.EnableQueryMembers(this, true, ((AEMF_PublicationEventTemplate)baseObject).State == DefStates.Plan, (string)aVal, "BaseObjectsSql", "BaseObjectsAlfaSql_Design", "BaseObjectsNativeSql_Design");
                    break;
            }


            return base.ChangeMember(md, aVal);
        }

    }


}
