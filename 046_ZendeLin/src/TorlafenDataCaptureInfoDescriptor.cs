/*
 * Presents data capture settings in a property grid: whether a capture template can be created,
 * its query in three editor forms, file upload, the apply target and a status report. The
 * descriptor keeps the query editors' visibility in step with the create flag and the query's
 * dialect. It calls EnableFields once in the constructor and again after each accepted change to
 * one of those members. It also applies the repository edit state at construction, and it supplies
 * the fixed selector name and the drop-down lists for ApplyTo and the status report.
 */
using QuanoLix;
using AlfaCore;
using PrideRen;
namespace ZendeLin
{
#pragma warning disable CS8618
    [AlfaClass("AlfaDesignTemplate")]
    public class AlfaDataCaptureInfoDesignTemplaste
    {
        [AlfaDMember("Enable Data Capture Template Creation", nameof(AlfaDataCaptureInfo.EnableDataCaptureTemplateCreate), EditInExpand = ExpandEditModes.All)]
        public bool bCreate;

        [AlfaDMember("Apply Query To", nameof(AlfaDataCaptureInfo.ApplyTo), HasConverter = true, EditInExpand = ExpandEditModes.All)]
        public string applyTo;

        [AlfaDMember("Data Capture Template Query as Text", nameof(AlfaDataCaptureInfo.TemplateQuery), EditInExpand = ExpandEditModes.All,
                  DesignEditorType = AlfaPropGridEditorTypes.TextEditor)]
        public string templAsText;

        [AlfaDMember("Data Capture Template Briritor Query", nameof(AlfaDataCaptureInfo.AQLEditor), EditInExpand = ExpandEditModes.All,
                  DesignEditorType = AlfaPropGridEditorTypes.SQLEditor)]
        public string templAQL;

        [AlfaDMember("Data Capture Template SQL Query", nameof(AlfaDataCaptureInfo.NativeSqlEditor), EditInExpand = ExpandEditModes.All,
                  DesignEditorType = AlfaPropGridEditorTypes.SQLEditor)]
        public string templSQL;

        [AlfaDMember("Enable Data Capture Import File Upload", nameof(AlfaDataCaptureInfo.EnableDataCaptureUpload), EditInExpand = ExpandEditModes.All)]
        public bool bUpload;

        [AlfaDMember("Data Capture Template Status Report", nameof(AlfaDataCaptureInfo.DataCaptureTemplateStatusReport), HasConverter = true, EditInExpand = ExpandEditModes.All)]
        public string dataCaptureTemplateStatusReport;
    }
    #region Descriptors

    public class AlfaDataCaptureInfoDesignDesciptor : AlfaObjDescriptor
    {
        /// <summary>
        /// Report categories for data capture templates, looked up on the first request for the
        /// status report list and reused afterwards.
        /// </summary>
        AlfaStrArray cats;

        public AlfaDataCaptureInfoDesignDesciptor(IAlfaPropertyGrid aGrid, AlfaDataCaptureInfo aDef,
                 AlfaObjDescriptor aParent)
            : base(aGrid, aDef, "Briritor Data Capture Settings",
                 "ZendeLin.AlfaDataCaptureInfoDesignTemplaste,ZendeLin", aParent)
        {
            EnableFields(aDef.EnableDataCaptureTemplateCreate, aDef.TemplateQuery);
            // Enables or disables the members according to the repository edit state of the
            // definition or of its parent.
            ObjectDescriptorHelper.EnableByRepository(this);
        }

        public override bool ChangeMember(AlfaMemberDescriptor md, object aVal)
        {
            // Visibility is recalculated only after the base has accepted the change, using the
            // new value for the member that changed and the stored value for the other input.
            bool _ret = base.ChangeMember(md, aVal);

            if (_ret)
            {
                var theDef = (BaseObject as AlfaDataCaptureInfo)!;

                if (md.Name == nameof(AlfaDataCaptureInfo.AQLEditor))
                {
                    EnableFields(theDef.EnableDataCaptureTemplateCreate, (string)aVal);
                    return _ret;
                }
                if (md.Name == nameof(AlfaDataCaptureInfo.NativeSqlEditor))
                {
                    EnableFields(theDef.EnableDataCaptureTemplateCreate, (string)aVal);
                    return _ret;
                }
                if (md.Name == nameof(AlfaDataCaptureInfo.TemplateQuery))
                {
                    EnableFields(theDef.EnableDataCaptureTemplateCreate, (string)aVal);
                    return _ret;
                }
                // Toggling the create flag re-evaluates the editors against the stored template
                // query.
                if (md.Name == nameof(AlfaDataCaptureInfo.EnableDataCaptureTemplateCreate))
                {
                    EnableFields((bool)aVal, theDef.TemplateQuery);
                    return _ret;
                }
            }

            return _ret;
        }

        void EnableFields(bool bEnableCreate, string aQuery)
        {
            // With create enabled, an empty or blank query shows both dialect editors, an AQL
            // query shows only the AQL editor, and any other text shows only the native SQL
            // editor; with create disabled, all three query rows are hidden.
            bool _bIsAlfaSql = AlfaSqlParser.IsAQL(aQuery);
            SetMemberVisible(nameof(AlfaDataCaptureInfo.AQLEditor), bEnableCreate && (_bIsAlfaSql || string.IsNullOrWhiteSpace(aQuery)));
            SetMemberVisible(nameof(AlfaDataCaptureInfo.NativeSqlEditor), bEnableCreate && (!_bIsAlfaSql || string.IsNullOrWhiteSpace(aQuery)));
            SetMemberVisible(nameof(AlfaDataCaptureInfo.TemplateQuery), bEnableCreate);
        }

        public override AlfaStrArray GetObjectsForSelector(AlfaObjPropDescriptor pd)
        {
            // Both query editors are offered the single object name ALFA_DATACAPTURETEMPLATE to
            // select from.
            if (pd.Name==nameof(AlfaDataCaptureInfo.AQLEditor) ||
                pd.Name==nameof(AlfaDataCaptureInfo.NativeSqlEditor))
            {
                AlfaStrArray _names = [];
                _names.Add("ALFA_DATACAPTURETEMPLATE");
                return _names;
            }

            return base.GetObjectsForSelector(pd);
        }

        public override bool HasMemberCollection(AlfaMemberDescriptor md)
        {
            // ApplyTo and the status report get drop-down lists, and IsMemberCollectionExclusive
            // requires their values to come from those lists.
            if (md.Name == nameof(AlfaDataCaptureInfo.ApplyTo))
            {
                return true;
            }
            if (md.Name == nameof(AlfaDataCaptureInfo.DataCaptureTemplateStatusReport))
            {
                return true;
            }
            return base.HasMemberCollection(md);
        }

        public override bool IsMemberCollectionExclusive(AlfaMemberDescriptor md)
        {
            if (md.Name == nameof(AlfaDataCaptureInfo.ApplyTo))
            {
                return true;
            }
            if (md.Name == nameof(AlfaDataCaptureInfo.DataCaptureTemplateStatusReport))
            {
                return true;
            }
            return base.IsMemberCollectionExclusive(md);
        }

        public override StandardValuesCollection? GetMemberCollection(AlfaMemberDescriptor md)
        {
            if (md.Name == nameof(AlfaDataCaptureInfo.ApplyTo))
            {
                AlfaStrArray _vals = [];
                // Splits the comma-separated text into the two choices SingleSelection and
                // BaseInstance.
                _vals.Set("SingleSelection,BaseInstance", ',');
                return new StandardValuesCollection(_vals);
            }

            if (md.Name == nameof(AlfaDataCaptureInfo.DataCaptureTemplateStatusReport))
            {
                // The ??= operator fetches the categories only while cats is still null.
                cats ??= MMUseCaseManager.GetCategories(MS, MMUseCaseManager.UseCases.DataCaptureTemplates, MMUseCaseManager.Scopes.Unspecified);
                // Report names in those categories are sorted, and an empty entry is then inserted
                // at index 0.
                AlfaStrArray _values = ms.ReportManager.Reports.GetReportNamesByCategories(cats);
                _values.Sort();
                _values.Insert(0, "");
                return new StandardValuesCollection(_values);
            }
            return base.GetMemberCollection(md);
        }
    }
    #endregion
}
