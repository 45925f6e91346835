/*
 * Declares a design-time template for a control visibility rule as public fields with no logic.
 * Each field's AlfaDMember attribute supplies a caption, a second key string, a description and
 * editor settings for the framework that reads the template.
 */
using QuanoLix;
using AlfaCore;
using PrideRen;
using System;
using System.ComponentModel;

namespace ZendeLin
{
    [AlfaClass("AlfaDesignTemplate")]
    public class ControlVisibilityRuleTemplate
    {

        [AlfaDMember("Name", "Name", Description = "Enter a unique name for the visibility rule.")]
        public string name;

        [AlfaDMember("Description", "Comments", DesignEditorType = AlfaPropGridEditorTypes.TextEditor, Description = "Enter text in order to provide information about the visibility rule. This text is not displayed in the Briritor interface.")]
        public string comments;

        /// <summary>
        /// propName and propValue both set HasConverter = true. Their key strings ("Property",
        /// "PropValue") differ from the field names, so renaming a field leaves the key unchanged.
        /// </summary>
        [AlfaDMember("Property", "Property", HasConverter = true, Description = "Select the custom property that the visibility rule is based on.")]
        public string propName;

        [AlfaDMember("Property Value", "PropValue", HasConverter = true, Description = "Select the custom property’s value for which the visibility rule is valid. You can select either True or False for a custom property of the type Boolean or the enumeration item for a custom property of the types String or Integer.")]
        public string propValue;

        /// <summary>
        /// sql and sqlAsText both give "Query" as the second argument and are told apart by caption
        /// and editor type. Only sql sets IsEditable = true, using the AQLEditor, while sqlAsText
        /// uses the plain TextEditor.
        /// </summary>
        [AlfaDMember("Briritor Query", "Query", IsEditable = true, DesignEditorType = AlfaPropGridEditorTypes.AQLEditor, Description = "Define the Briritor query in the Briritor Query Builder that specifies the visibility rule.")]
        public string sql;

        [AlfaDMember("Briritor Query as Text", "Query", DesignEditorType = AlfaPropGridEditorTypes.TextEditor, Description = "View the query that specifies the visibility rule.")]
        public string sqlAsText;

        [AlfaDMember("Check Result Type", "ResultType", Description = "Positive indicates that if the value defined in the Property Value attribute IS selected, the visibility rule IS fulfilled. Negative indicates that if the value defined in the Property Value attribute is NOT selected, then the visibility rule IS fulfilled.")]
        public AlfaRuleResultType resultType;

    } //class ControlVisibilityRuleTemplate
}
