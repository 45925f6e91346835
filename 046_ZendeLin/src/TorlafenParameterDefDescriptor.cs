/*
 * Edits a single parameter definition in a property grid and checks each change before passing it
 * on to the base descriptor. The template exposes name, description, type, mandatory flag, default
 * value, value query and access settings, with the value query bound twice: once to an SQL editor
 * and once to a text editor. Name changes are checked against naming rules and the other
 * parameters in allParams. Changes to Mandatory and to the parameter type decide whether the
 * default value row is shown.
 */
using System;
using QuanoLix;
using AlfaCore;
using PrideRen;
namespace ZendeLin
{
#pragma warning disable CS8618
    [AlfaClass("AlfaDesignTemplate")]
    public class AlfaParameterDefTemplate
    {
        [AlfaDMember("Name", nameof(AlfaParameterDef.Name), EditInExpand = ExpandEditModes.All)]
        public string name;

        [AlfaDMember("Description", nameof(AlfaParameterDef.Comment), DesignEditorType = AlfaPropGridEditorTypes.TextEditor, EditInExpand = ExpandEditModes.All,
                  Description = "Specifies a description of the parameter.")]
        public string comment;

        [AlfaDMember("Parameter Type", nameof(AlfaParameterDef.CustomValueType), EditInExpand = ExpandEditModes.All,
                  Description = "")]
        public AlfaParamDefValueType customValType;

        [AlfaDMember("Mandatory", nameof(Mandatory), EditInExpand = ExpandEditModes.All)]
        public bool Mandatory;

        [AlfaDMember("Default Value", nameof(AlfaParameterDef.DefaultValueString), EditInExpand = ExpandEditModes.All, IsEditable = false,
                  DesignEditorType = AlfaPropGridEditorTypes.ValueEditor,
                  Description = "")]
        public AlfaValue deafultValue;

        [AlfaDMember("Value for Parameter via Query", nameof(AlfaParameterDef.VarSql), IsReadOnly = false,
                  DesignEditorType = AlfaPropGridEditorTypes.SQLEditor, EditInExpand = ExpandEditModes.ReadOnly,
                  Description = "")]
        public string VarQuery;

        [AlfaDMember("Value for Parameter via Query as Text", nameof(AlfaParameterDef.VarSql), IsReadOnly = false,
                  EditInExpand = ExpandEditModes.ReadOnly,
                  DesignEditorType = AlfaPropGridEditorTypes.TextEditor,
                  Description = "")]
        public string VarQueryAsText;

        [AlfaDMember("Accessibility", nameof(AlfaParameterDef.Accessibility), ShowInExpand = false,
                  Description = "Select one of the predefined types.")]
        public AlfaAccessibility accessibility;

        [AlfaDMember("Visibility", nameof(AlfaParameterDef.Visibility), ShowInExpand=false,
                  Description = "Select one of the predefined types.")]
        public Visibility visibility;
    }
    #region Descriptors

    public class AlfaParameterDefDescriptor : AlfaObjDescriptor
    {

        /// <summary>
        /// Parameters searched for duplicate names; a match that is the edited object itself is
        /// allowed.
        /// </summary>
        protected AlfaParameterDefArray allParams;

        public AlfaParameterDefDescriptor(IAlfaPropertyGrid aGrid, AlfaParameterDef aDef,
              AlfaParameterDefArray allParams, bool bAllowValueQueries, bool bReadOnly)
            : base(aGrid, aDef, "Briritor Parameter Definition",
                  "ZendeLin.AlfaParameterDefTemplate,ZendeLin")
        {
            this.allParams = allParams;

            // A mandatory parameter has no visible default value row.
            SetMemberVisible(nameof(AlfaParameterDef.DefaultValueString), !aDef.Mandatory);

            // The value-query rows appear only when value queries are allowed.
            SetMemberVisible(nameof(AlfaParameterDef.VarSql), bAllowValueQueries);
            // VarSql is enabled after the disabling call, so its setting is the last one applied
            // in read-only mode.
            if (bReadOnly)
            {
                SetMemberEnabled("", false);
                SetMemberEnabled(nameof(AlfaParameterDef.VarSql), true);
            }
        }

        public override bool ChangeMember(AlfaMemberDescriptor md, object aVal)
        {
            if (md.Name.Equals("Name"))
            {
                // The name must pass the general name check with a limit of 128 and must begin
                // with '@': "@From" is accepted, while "From" throws.
                MMDesignUtils.CheckName((string)aVal, false, 128);

                if (!((string)aVal).StartsWith("@"))
                {
                    throw new Exception("Parameter name must begin with '@'");
                }
                // Names are compared exactly, so "@from" and "@From" count as different
                // parameters.
                AlfaParameterDef? p = allParams.Find(p => p.Name == (string)aVal)!;

                if ((p != null) && (p != baseObject))
                {
                    throw new Exception(string.Format(Tr.Translate("Parameter '{0}' already exists."), aVal));
                }
            }
            else if (md.Name == nameof(AlfaParameterDef.Mandatory))
            {
                // The default value row is toggled from the incoming value before the base change
                // is applied.
                SetMemberVisible(nameof(AlfaParameterDef.DefaultValueString), !((bool)aVal));
                grid.Refresh();
            }
            else if (md.Name == nameof(AlfaParameterDef.CustomValueType))
            {
                AlfaParamDefValueType theType = (AlfaParamDefValueType)aVal;
                // Shows the default value row only for the value types listed in
                // EnableDefaultValue.
                EnableDefaultValue(theType);
            }
            else if (md.Name == nameof(AlfaParameterDef.VarSql))
            {
                // A value query is checked against the model only when the member can change;
                // otherwise the change is refused.
                if (md.IsEditable_CanChange)
                {
                    AlfaSql.CheckSql(ms, (string)aVal, false);
                }
                else
                {
                    // Cannot change member
                    throw new Exception(string.Format(Tr.Translate("Member '{0}' cannot be changed."), md.DisplayName));
                }
            }
            return base.ChangeMember(md, aVal);
        }

        protected void EnableDefaultValue(AlfaParamDefValueType aType)
        {//Bool, Integer, Double, DateTime, String, Command, Language
            AlfaMemberDescriptor? d = FindMember("DefaultValueString");
            if (d != null)
            {
                switch (aType)
                {
                    case AlfaParamDefValueType.Boolean:
                    case AlfaParamDefValueType.Integer:
                    case AlfaParamDefValueType.Real:
                    case AlfaParamDefValueType.DateTime:
                    case AlfaParamDefValueType.String:
                    case AlfaParamDefValueType.CommandT:
                    case AlfaParamDefValueType.LanguageT:
                    case AlfaParamDefValueType.OLEDocT:
                    case AlfaParamDefValueType.Reference:
                    case AlfaParamDefValueType.AlfaCrypt:
                        {
                            d.Visible = true;
                            break;
                        }
                    // Any type not in the list above hides the default value row.
                    default:
                        {
                            d.Visible = false;
                            break;
                        }
                }
                // The grid is refreshed only when the DefaultValueString member exists.
                grid.Refresh();
            }
        }
    }
    #endregion
}
