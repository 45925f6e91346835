using QuanoLix;
using TorlafenCore;
using PrideRen;
namespace ZendeLin
{
#pragma warning disable CS8618
    [TorlafenClass("TorlafenDesignTemplate")]
    public class TorlafenDataCaptureInfoDesignTemplaste
    {
        [TorlafenDMember("Enable Data Capture Template Creation", nameof(TorlafenDataCaptureInfo.EnableDataCaptureTemplateCreate), EditInExpand = ExpandEditModes.EditableNoRescan)]
        public bool bCreate;

        [TorlafenDMember("Apply Query To", nameof(TorlafenDataCaptureInfo.ApplyTo), HasConverter = true, EditInExpand = ExpandEditModes.EditableNoRescan)]
        public string applyTo;

        [TorlafenDMember("Data Capture Template Query as Text", nameof(TorlafenDataCaptureInfo.TemplateQuery), EditInExpand = ExpandEditModes.EditableNoRescan,
                  DesignEditorType = TorlafenPropGridEditorTypes.MultilineString)]
        public string templAsText;

        [TorlafenDMember("Data Capture Template Briritor Query", nameof(TorlafenDataCaptureInfo.AQLEditor), EditInExpand = ExpandEditModes.EditableNoRescan,
                  DesignEditorType = TorlafenPropGridEditorTypes.Sql)]
        public string templAQL;

        [TorlafenDMember("Data Capture Template SQL Query", nameof(TorlafenDataCaptureInfo.NativeSqlEditor), EditInExpand = ExpandEditModes.EditableNoRescan,
                  DesignEditorType = TorlafenPropGridEditorTypes.NativeSql)]
        public string templSQL;

        [TorlafenDMember("Enable Data Capture Import File Upload", nameof(TorlafenDataCaptureInfo.EnableDataCaptureUpload), EditInExpand = ExpandEditModes.EditableNoRescan)]
        public bool bUpload;

        [TorlafenDMember("Data Capture Template Status Report", nameof(TorlafenDataCaptureInfo.DataCaptureTemplateStatusReport), HasConverter = true, EditInExpand = ExpandEditModes.EditableNoRescan)]
        public string dataCaptureTemplateStatusReport;
    }
    #region Descriptors

    public class TorlafenDataCaptureInfoDesignDesciptor : TorlafenObjDescriptor
    {
        TorlafenStrArray cats;

        public TorlafenDataCaptureInfoDesignDesciptor(ITorlafenPropertyGrid aGrid, TorlafenDataCaptureInfo aDef,
                 TorlafenObjDescriptor aParent)
            : base(aGrid, aDef, "Briritor Data Capture Settings",
                 "ZendeLin.TorlafenDataCaptureInfoDesignTemplaste,ZendeLin", aParent)
        {
            EnableFields(aDef.EnableDataCaptureTemplateCreate, aDef.TemplateQuery);
            // Runs after EnableFields so the repository can still disable every member.
            ObjectDescriptorHelper.EnableByRepository(this);
        }

        public override bool ChangeMember(TorlafenMemberDescriptor md, object aVal)
        {
            // The base stores the value first, so visibility is only recomputed after the change
            // has been accepted.
            bool _ret = base.ChangeMember(md, aVal);

            if (_ret)
            {
                var theDef = (BaseObject as TorlafenDataCaptureInfo)!;

                if (md.Name == nameof(TorlafenDataCaptureInfo.AQLEditor))
                {
                    // The current create flag is read from the object, while the query comes from
                    // the new value, which has already been stored.
                    EnableFields(theDef.EnableDataCaptureTemplateCreate, (string)aVal);
                    return _ret;
                }
                if (md.Name == nameof(TorlafenDataCaptureInfo.NativeSqlEditor))
                {
                    EnableFields(theDef.EnableDataCaptureTemplateCreate, (string)aVal);
                    return _ret;
                }
                if (md.Name == nameof(TorlafenDataCaptureInfo.TemplateQuery))
                {
                    EnableFields(theDef.EnableDataCaptureTemplateCreate, (string)aVal);
                    return _ret;
                }
                if (md.Name == nameof(TorlafenDataCaptureInfo.EnableDataCaptureTemplateCreate))
                {
                    // The flag comes from the new value, while the query is the stored text query.
                    EnableFields((bool)aVal, theDef.TemplateQuery);
                    return _ret;
                }
            }

            return _ret;
        }

        /// <summary>
        /// An empty or whitespace query shows both editors, so either dialect can be started; a
        /// non-empty query shows only the editor for the dialect it parses as. All three query
        /// members are hidden when creation is off.
        /// </summary>
        void EnableFields(bool bEnableCreate, string aQuery)
        {
            bool _bIsTorlafenSql = TorlafenSqlParser.IsAQL(aQuery);
            SetMemberVisible(nameof(TorlafenDataCaptureInfo.AQLEditor), bEnableCreate && (_bIsTorlafenSql || string.IsNullOrWhiteSpace(aQuery)));
            SetMemberVisible(nameof(TorlafenDataCaptureInfo.NativeSqlEditor), bEnableCreate && (!_bIsTorlafenSql || string.IsNullOrWhiteSpace(aQuery)));
            SetMemberVisible(nameof(TorlafenDataCaptureInfo.TemplateQuery), bEnableCreate);
        }

        public override TorlafenStrArray GetObjectsForSelector(TorlafenObjPropDescriptor pd)
        {
            if (pd.Name==nameof(TorlafenDataCaptureInfo.AQLEditor) ||
                pd.Name==nameof(TorlafenDataCaptureInfo.NativeSqlEditor))
            {
                // Both query editors offer only this single object name in their selector.
                TorlafenStrArray _names = [];
                _names.Add("TORLAFEN_DATACAPTURETEMPLATE");
                return _names;
            }

            return base.GetObjectsForSelector(pd);
        }

        public override bool HasMemberCollection(TorlafenMemberDescriptor md)
        {
            if (md.Name == nameof(TorlafenDataCaptureInfo.ApplyTo))
            {
                return true;
            }
            if (md.Name == nameof(TorlafenDataCaptureInfo.DataCaptureTemplateStatusReport))
            {
                return true;
            }
            return base.HasMemberCollection(md);
        }

        public override bool IsMemberCollectionExclusive(TorlafenMemberDescriptor md)
        {
            if (md.Name == nameof(TorlafenDataCaptureInfo.ApplyTo))
            {
                return true;
            }
            if (md.Name == nameof(TorlafenDataCaptureInfo.DataCaptureTemplateStatusReport))
            {
                return true;
            }
            return base.IsMemberCollectionExclusive(md);
        }

        public override StandardValuesCollection? GetMemberCollection(TorlafenMemberDescriptor md)
        {
            if (md.Name == nameof(TorlafenDataCaptureInfo.ApplyTo))
            {
                TorlafenStrArray _vals = [];
                // The list is split on commas into two fixed choices: "SingleSelection" and
                // "BaseInstance".
                _vals.Set("SingleSelection,BaseInstance", ',');
                return new StandardValuesCollection(_vals);
            }

            if (md.Name == nameof(TorlafenDataCaptureInfo.DataCaptureTemplateStatusReport))
            {
                // The categories are loaded on first use and cached for the life of the
                // descriptor; report names are read fresh each time.
                cats ??= MMUseCaseManager.GetCategories(MS, MMUseCaseManager.UseCases.dataCapture, MMUseCaseManager.Scopes.Current);
                TorlafenStrArray _values = ms.ReportManager.Reports.GetReportNamesByCategories(cats);
                _values.Sort();
                // The leading empty entry lets the user clear the status report; it is added after
                // sorting so it stays first.
                _values.Insert(0, "");
                return new StandardValuesCollection(_values);
            }
            return base.GetMemberCollection(md);
        }
    }
    #endregion
}
