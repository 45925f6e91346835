using System;
using QuanoLix;
using TorlafenCore;
using PrideRen;
using static QuanoLix.TorlafenParameterDefStructs;
namespace ZendeLin
{
#pragma warning disable CS8618
    [TorlafenClass("TorlafenDesignTemplate")]
    public class TorlafenParameterDefTemplate
    {
        [TorlafenDMember("Name", nameof(TorlafenParameterDef.Name), EditInExpand = ExpandEditModes.EditableNoRescan)]
        public string name;

        [TorlafenDMember("Description", nameof(TorlafenParameterDef.Comment), DesignEditorType = TorlafenPropGridEditorTypes.MultilineString, EditInExpand = ExpandEditModes.EditableNoRescan,
                  Description = "Specifies a description of the parameter.")]
        public string comment;

        [TorlafenDMember("Parameter Type", nameof(TorlafenParameterDef.CustomValueType), EditInExpand = ExpandEditModes.EditableNoRescan,
                  Description = "")]
        public TorlafenParamDefValueType customValType;

        [TorlafenDMember("Mandatory", nameof(Mandatory), EditInExpand = ExpandEditModes.EditableNoRescan)]
        public bool Mandatory;

        [TorlafenDMember("Default Value", nameof(TorlafenParameterDef.DefaultValueString), EditInExpand = ExpandEditModes.EditableNoRescan, IsEditable = false,
                  DesignEditorType = TorlafenPropGridEditorTypes.TorlafenValue,
                  Description = "")]
        public TorlafenValue deafultValue;

        [TorlafenDMember("Value for Parameter via Query", nameof(TorlafenParameterDef.VarSql), IsReadOnly = false,
                  DesignEditorType = TorlafenPropGridEditorTypes.Sql, EditInExpand = ExpandEditModes.NonEditable,
                  Description = "")]
        public string VarQuery;

        [TorlafenDMember("Value for Parameter via Query as Text", nameof(TorlafenParameterDef.VarSql), IsReadOnly = false,
                  EditInExpand = ExpandEditModes.NonEditable,
                  DesignEditorType = TorlafenPropGridEditorTypes.MultilineString,
                  Description = "")]
        public string VarQueryAsText;

        [TorlafenDMember("Accessibility", nameof(TorlafenParameterDef.Accessibility), ShowInExpand = false,
                  Description = "Select one of the predefined types.")]
        public TorlafenAccessibility accessibility;

        [TorlafenDMember("Visibility", nameof(TorlafenParameterDef.Visibility), ShowInExpand=false,
                  Description = "Select one of the predefined types.")]
        public Visibility visibility;
    }
    #region Descriptors

    public class TorlafenParameterDefDescriptor : TorlafenObjDescriptor
    {

        protected TorlafenParameterDefArray allParams;

        public TorlafenParameterDefDescriptor(ITorlafenPropertyGrid aGrid, TorlafenParameterDef aDef,
              TorlafenParameterDefArray allParams, bool bAllowValueQueries, bool bReadOnly)
            : base(aGrid, aDef, "Briritor Parameter Definition",
                  "ZendeLin.TorlafenParameterDefTemplate,ZendeLin")
        {
            this.allParams = allParams;

            // The default value is shown only for optional parameters; a mandatory parameter is
            // always supplied, so it gets no default.
            SetMemberVisible(nameof(TorlafenParameterDef.DefaultValueString), !aDef.Mandatory);

            // Both query members share the VarSql name, so this call shows or hides the query
            // editor and its text view together.
            SetMemberVisible(nameof(TorlafenParameterDef.VarSql), bAllowValueQueries);
            if (bReadOnly)
            {
                // An empty member name disables every member; the value query is then turned back
                // on, so in read-only mode it is the only editable member.
                SetMemberEnabled("", false);
                SetMemberEnabled(nameof(TorlafenParameterDef.VarSql), true);
            }
        }

        public override bool ChangeMember(TorlafenMemberDescriptor md, object aVal)
        {
            if (md.Name.Equals("Name"))
            {
                // The name check runs first with a limit of 128 characters, before the '@' prefix
                // and uniqueness are checked.
                MMDesignUtils.CheckName((string)aVal, false, 128);

                if (!((string)aVal).StartsWith("@"))
                {
                    throw new Exception("Parameter name must begin with '@'");
                }
                TorlafenParameterDef? p = allParams.Find(p => p.Name == (string)aVal)!;

                // Finding the edited parameter itself under the same name is not a clash; only a
                // different definition with that name is rejected.
                if ((p != null) && (p != baseObject))
                {
                    throw new Exception(string.Format(Tr.Translate("Parameter '{0}' already exists."), aVal));
                }
            }
            else if (md.Name == nameof(TorlafenParameterDef.Mandatory))
            {
                // This mirrors the constructor rule: setting Mandatory to true hides the default
                // value, and false shows it again.
                SetMemberVisible(nameof(TorlafenParameterDef.DefaultValueString), !((bool)aVal));
                grid.Refresh();
            }
            else if (md.Name == nameof(TorlafenParameterDef.CustomValueType))
            {
                TorlafenParamDefValueType theType = (TorlafenParamDefValueType)aVal;
                EnableDefaultValue(theType);
            }
            else if (md.Name == nameof(TorlafenParameterDef.VarSql))
            {
                // The query is only syntax-checked when the member may change; otherwise the edit
                // is refused before the base stores it.
                if (md.IsEditable_CanChange)
                {
                    TorlafenSql.CheckSql(ms, (string)aVal, false);
                }
                else
                {
                    // Cannot change member
                    throw new Exception(string.Format(Tr.Translate("Member '{0}' cannot be changed."), md.DisplayName));
                }
            }
            // Every branch that does not throw falls through to the base, which stores the value.
            return base.ChangeMember(md, aVal);
        }

        /// <summary>
        /// Types listed here can hold a default value; any other type hides the default value
        /// member.
        /// </summary>
        protected void EnableDefaultValue(TorlafenParamDefValueType aType)
        {//Bool, Integer, Double, DateTime, String, Command, Language
            TorlafenMemberDescriptor? d = FindMember("DefaultValueString");
            if (d != null)
            {
                switch (aType)
                {
                    case TorlafenParamDefValueType.BooleanT:
                    case TorlafenParamDefValueType.IntegerT:
                    case TorlafenParamDefValueType.DoubleT:
                    case TorlafenParamDefValueType.DateTimeT:
                    case TorlafenParamDefValueType.StringT:
                    case TorlafenParamDefValueType.CommandT:
                    case TorlafenParamDefValueType.LanguageT:
                    case TorlafenParamDefValueType.OLEDocT:
                    case TorlafenParamDefValueType.NamedObjectT:
                    case TorlafenParamDefValueType.TorlafenCrypt:
                        {
                            d.Visible = true;
                            break;
                        }
                    default:
                        {
                            d.Visible = false;
                            break;
                        }
                }
                grid.Refresh();
            }
        }
    }
    #endregion
}
